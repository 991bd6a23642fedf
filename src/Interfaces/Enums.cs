/*
 * Declares the value sets the driver interfaces and drivers take and return, from RF paths and
 * waveform kinds to vernier levels, modulation settings, board names and IQ attenuation states.
 */
namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
	// Several drivers send an enum member's name to the instrument as it is, so those names are
	// the words the instrument takes.

	public enum RFPATH { RFOUT, RFIO1, RFIO2 }

	public enum ModInputWaveFormType { DC, Sin }

	public enum DigitalModulationWaveFormType { STD, Default }

	public enum VernierLevelEnum
	{
		NoModVer, MedRange, HighRange, Atten, NoModOff, LowRange, MaxPower,
		TripMinus3dB, TripMinus2dB, TripMinus1dB, TripMinus13dB, TripMinus5dB, TripMinus10dB, MaxSpecPower
	}

	public enum DigModSourceEnum { Int, Li, Pbb, Ext, Eput, Cal, Aux, WdmPb, InternalIQ }

	/// <summary>
	/// Sent by name, as in dm:mod:att:ext Ext.
	/// </summary>
	public enum IQAutoAttenConfigEnum { Ext, IQ }

	public enum IQAttenEnum { On, Off, Auto, Manual }

	/// <summary>
	/// NOTVALID is what DualArbState reports when the reply holds neither 0 nor 1.
	/// </summary>
	public enum MxgRfSrcArbState { ON, OFF, NOTVALID }

	public enum MxgRfSrcSpitfireIQModBias { On, Off }

	/// <summary>
	/// Goes quoted into the card-data query, as in serv:prod:card:data? "BB"; a value outside these
	/// makes the MxgAdjustmentDriver header reads throw.
	/// </summary>
	public enum MxgBoardNameEnum { RF, BB, MW }

	public enum PsgBoardNameEnum
	{
		Connector, Cpu, Serial0, Serial1, Serial2, Serial3, MonoLoop, SiSw, SiLo, SiDr, SiRc, SiRt, SiHc
	}

	public enum PsgProductVintageEnum { Current }

	public enum PsgAnalogModulationAMTypeEnum { Linear, Exponential }

	public enum PsgAnalogModulationAMModeEnum { Norm, Deep }

	public enum PsgAnalogModulationPathEnum { None, AM, FM, PM, Pulm }

	public enum PsgAnalogModulationSourceEnum { Int, Li, Ext1 }

	public enum CustomIQModDataSequenceEnum { PN9 }

	public enum CustomIQModFilterTypeEnum { Rnyquist }

	public enum CustomIQModulationType { Qpsk }
}
