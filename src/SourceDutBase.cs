/*
 * Extends InstrumentBase into a signal-source device under test. Amplitude, frequency, vernier,
 * modulation and RF state are kept in fields, and their setters never send anything to the
 * instrument. The installed options are queried from the instrument on first use and cached.
 * PowerOnPreset writes a preset sequence and then waits for the instrument to report it has
 * finished.
 */
using System.Collections.Generic;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Interfaces;
using System;
using System.Threading;
using Agilent.Etms.MeasurementDrivers.Interfaces;


namespace Agilent.Etms.MeasurementDrivers.SS
{
	public class SourceDutBase : InstrumentBase, ISourceDut
	{
		private List<string> mOptions = null;
		private string mOptionString = null;
		private double mAmplitude_dBm = 0.0;
		private double mFrequency_MHz = 0.0;
		private VernierLevelEnum mVernier;
		private bool mModulationState = false;
		private bool mRFState = false;



		public SourceDutBase(IDirectIO directIO) : base(directIO) { }


		#region Options

		// OPTIONS
		public bool OptionPresent(string option) { return Options.Contains(option); }

		public List<string> Options
		{
			get
			{
				// The option query runs only on first access, and that list is reused afterwards.
				// OptionPresent goes through this getter, so its first call also triggers the
				// query.
				if (mOptions == null)
				{
					mOptions = new List<string>();
					DirectIO.ReadDevice("diag:info:opt?", ref mOptions);
				}
				return mOptions;
			}

		}// end Options

		/// <summary>
		/// Keeps the raw option reply in its own cache, apart from the Options list, so each cache
		/// fills on its own first call.
		/// </summary>
		public string GetOptionString()
		{
			if (mOptionString == null)
			{
				mOptionString = QueryDevice("DIAG:INFO:OPT?");
			}
			return mOptionString;
		}
		#endregion // end OPTIONS

		#region Power

		// ISource requirements
		public virtual double Amplitude_dBm
		{
			get
			{
				return mAmplitude_dBm;
			}
			set
			{
				mAmplitude_dBm = value;
			}
		}

		public void ApplyDutState(Dictionary<string, string> state)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual double Frequency_MHz
		{
			get
			{
				return mFrequency_MHz;
			}
			set
			{
				mFrequency_MHz = value;
			}
		}

		public virtual double GetVernier(VernierLevelEnum vernier)
		{
			return (int)mVernier;
		}

		public virtual void SetVernier(VernierLevelEnum vernier)
		{
			mVernier = vernier;
		}

		public virtual double MaxFrequency_MHz
		{
			get { return 0.0; }
		}

		public virtual double MinFrequency_MHz
		{
			get { return 0.0; }
		}
		#endregion

		#region Modulation

		public virtual bool ModulationState
		{
			get
			{
				return mModulationState;
			}
			set
			{
				mModulationState = value;
			}
		}

		#endregion

		public virtual void PowerOnPreset()
		{
			LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH,
				"Presetting DUT ...",
				30);

			try
			{
				WriteDevice("SYST:PON:TYPE PRESET");
				WriteDevice("SYST:PRES:TYPE NORMAL");
				WriteDevice("SERV:PRODUCTION:PUP");
				// Sleeps 30 s before polling. OperationComplete then polls *OPC? with a 100 ms
				// read timeout for up to 90 s, and a false result is turned into an exception.
				System.Threading.Thread.Sleep(30000);
				if (!OperationComplete(90000))
					throw new Exception("Instrument never returned from PowerOnPreset");
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH,
					"DUT Preset");

			}
			catch (Exception ex)
			{
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.HIGH,
					String.Format("DUT Preset Failed Exception:{0}",
					ex.Message));
				// The failure is logged first and then passed on to the caller.
				throw ex;
			}// end try/catch

		}

		public virtual bool RFState
		{
			get
			{
				return mRFState;
			}
			set
			{
				mRFState = value;
			}
		}
	}

}// end namespace Agilent.Etms.MeasurementDrivers.SS
