namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
	/// <summary>
	/// The instrument interfaces the drivers implement. Members are declared only where code calls
	/// through the interface.
	/// </summary>
	public interface IInstrument { }

	public interface ISourceDut { }

	public interface IPsgAdjustment
	{
		void WriteLatch(string latchName, double value);
	}

	public interface IMxgAdjustment { }

	public interface IEXTSourceAdjustment { }

	public interface IModInputStimulus { }

	public interface IPowerMeter { }

	public interface IDigitalModulationAnalyzer { }

	public interface IAnalogModulationAnalyzer { }
}

namespace Agilent.Etms.MeasurementDrivers.SS.Interfaces
{
	public interface ISlugAdjustment { }
}
