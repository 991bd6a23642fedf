using System;
using Agilent.Etms.Drivers.Interfaces;
using System.ComponentModel;
using System.Globalization;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using System.Collections.Generic;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.Etms.MeasurementDrivers.SS
{
	public class InstrumentBase : IInstrument
	{
		private string mModelNumber;
		private string mSerialNumber;
		private string mFWRev;
		private string mIdnString;

		private IDirectIO mDirectIO;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		private string IdnString
		{
			get
			{
				// The identity reply is queried once and cached, so model, serial and firmware all
				// come from the same reply without further I/O.
				if (mIdnString == null) mIdnString = QueryDevice("*IDN?");
				return mIdnString;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string ModelNumber
		{
			get
			{
				// The identity reply is comma separated as maker, model, serial, firmware; a
				// missing field yields "0" instead of an exception.
				string[] s = IdnString.Split(',');
				try
				{
					mModelNumber = s[1].Trim();
				}
				catch
				{
					mModelNumber = "0";
				}// end catch
				return mModelNumber;
			}// end get
		}// end ModelNumber

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string SerialNumber
		{
			get
			{
				string[] s = IdnString.Split(',');
				try
				{
					mSerialNumber = s[2].Trim();
				}
				catch
				{
					mSerialNumber = "0";
				}// end catch
				return mSerialNumber;
			}// end get
		}// end SerialNumber

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual string FWRev
		{
			get
			{
				string[] s = IdnString.Split(',');
				try
				{
					mFWRev = s[3].Trim();
				}
				catch
				{
					mFWRev = "0";
				}// end catch
				return mFWRev;

			}// end get
		}// end FWRev

		// This version directly accesses the DirectIO.TimeOutmSec property
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int TimeOut_ms
		{
			get { return Convert.ToInt32(DirectIO.TimeOutmSec); }
			set { DirectIO.TimeOutmSec = value; }
		}

		#region Common Instrument Interface

		public virtual void ClearStatus()
		{
			WriteDevice("*CLS");
		}// end ClearStatus

		public virtual void Reset()
		{
			WriteDevice("*RST");
			// Waits for the reset to finish before returning; the reply itself is discarded.
			WriteDevice("*OPC?");
			ReadDevice();
		}


		public virtual string GetError()
		{
			return QueryDevice(":SYST:ERR?");
		}// end GetError

		public virtual string GetErrorText()
		{
			string errReading = "";
			string errText = "";
			
			errReading = GetError();
			try
			{
				// Returns the text after the first comma, or an empty string when the reply has no
				// comma.
				errText = errReading.Split(',')[1];
			}
			catch
			{
			}// end try/catch				

			return errText;
		}// end GetErrorText

		public virtual int GetErrorNumber()
		{
			string errReading = "";
			int errNumber = 0;

			errReading = GetError();
			try
			{
				// A reply without a numeric first field gives 0, the same as no error.
				errNumber = Convert.ToInt32(errReading.Split(',')[0]);
			}
			catch
			{
			}// end try/catch				

			return errNumber;
		}// end GetErrorNumber

		public virtual void ClearErrorQueue()
		{
			string errReading;
			int errNumber = 0;

			// Reads until the instrument reports error number 0; an unparsable reply also counts
			// as 0, so the loop stops instead of spinning.
			do
			{
				errReading = GetError();
				try
				{
					errNumber = Convert.ToInt32(errReading.Split(',')[0]);
				}
				catch
				{					
					errNumber = 0;
				}// end try/catch				

			} while (errNumber != 0);	// end while
		}// end ClearErrorQueue



		public virtual bool OperationComplete()
		{
					try
					{
						// Any exception from the query, not only a timeout, is logged as a timeout
						// and gives false.
						QueryDevice("*OPC?");
						return true;
					}
					catch
					{
						LoggingUtils.logErrorMessage("InstrumentDriverBase.cs",
							ModelNumber + " timeout occured in *OPC? query");
						return false;
					}// end try/catch

		}

		/// <summary>
		/// Uses *OPC? to determine when the scope is operation complete. Use this to wait until the sweep is done.
		/// </summary>
		/// <param name="timeout_ms">Amount of time for the wait before indicating an error</param>
		public virtual bool OperationComplete(int timeout_ms)
		{
			DateTime startTime = DateTime.Now;
			TimeSpan elapsedTime = new TimeSpan();

			// change the timeout
			int timeoutStore;
			bool opcSent = false;
			bool opcResult = false;

			// The caller's timeout is saved here and restored after the loop, but an exception
			// outside the loop body would leave it at 100 ms.
			timeoutStore = TimeOut_ms;
			TimeOut_ms = 100;

			// The per-read timeout is dropped to 100 ms so each failed read returns quickly and
			// the elapsed time is rechecked; the query is written only once, so later passes just
			// retry the read.
			while (!opcResult && (elapsedTime.TotalMilliseconds < timeout_ms ))
			{
				try
				{
					// send the OPC
					// if it is not sent, then send it
					// else if it is sent, then check the read
					if (!opcSent)
					{
						WriteDevice("*OPC?");
						opcSent = true;
					}

					ReadDevice();
					opcResult = true;
				}
				catch
				{
				}// end try/catch
				elapsedTime = DateTime.Now - startTime;
			}// end while


			// reset the timeout
			TimeOut_ms = timeoutStore;

			// The log only fires when time ran out; a reply that arrives on the last pass still
			// returns true.
			if (elapsedTime.TotalMilliseconds > timeout_ms)
			{
				LoggingUtils.logErrorMessage("InstrumentDriverBase.cs",
					ModelNumber + " timeout occured in *OPC? query");
			}
			return opcResult;
		}

		#endregion


		#region DirectIO

		public virtual void WriteDevice(string command)
		{
			DirectIO.WriteDevice(command);
		}// end WriteDevice

		public virtual string ReadDevice()
		{
			string readBuf = "";
			DirectIO.ReadDevice(ref readBuf);
			return readBuf;
		}// end ReadDevice

		public virtual byte[] ReadBytes(int length)
		{
			byte[] bin = DirectIO.ReadBytes(length);
			return bin;
		}// end ReadBytes

		public virtual string QueryDevice(string command)
		{
			string readBuf = "";
			DirectIO.WriteDevice(command);
			DirectIO.ReadDevice(ref readBuf);
			return readBuf;
		} // end QueryDevice

		public virtual void QueryDevice(string command, out int readBuf)
		{
			readBuf = Convert.ToInt32(QueryDevice(command));
		} // end QueryDevice

		public virtual void QueryDevice(string command, out double readBuf)
		{

			// Invariant culture so a decimal point parses the same on any machine locale.
			readBuf = Convert.ToDouble(QueryDevice(command), CultureInfo.InvariantCulture);
		} // end QueryDevice

		public virtual void QueryDevice(string command, ref List<double> readBuf)
		{
			string tmpBuf;
			tmpBuf = QueryDevice(command);
			int count = 0;
			// The list must already hold at least as many entries as the reply has fields; entries
			// are overwritten by index, not added.
			foreach (string str in tmpBuf.Split(','))
			{
				readBuf[count] = Convert.ToDouble(str, CultureInfo.InvariantCulture);
				count++;
			}
		} // end QueryDevice        


		#endregion



		public InstrumentBase(IDirectIO directIO)
		{
			DirectIO = directIO;
		}

		public IDirectIO DirectIO
		{
			get { return mDirectIO; }
			set { mDirectIO = value; }
		}


	}



}//end Agilent.Etms.MeasurementDrivers.SS
