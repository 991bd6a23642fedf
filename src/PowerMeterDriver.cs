/*
 * Drives a power meter by sending text commands through the base class's WriteDevice, ReadDevice
 * and QueryDevice calls. Each setting property stores its value in a field and then sends the
 * matching command. That command is built from the current mChannel, so Channel must be set before
 * the other properties to reach the intended channel. Calibration and zeroing send a command, wait
 * a fixed time, then block on an *OPC? reply. Power readings are parsed with the invariant
 * culture, so a decimal point is read the same way under any local culture.
 */
using System;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using System.Threading;
using System.Globalization;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.Etms.MeasurementDrivers.SS
{
    public class PowerMeterDriver : InstrumentBase, IPowerMeter
    {
        /// <summary>
        /// Channel number spliced into every command string; the Channel setter only stores it and
        /// sends nothing to the meter.
        /// </summary>
        int mChannel = 1;
        string mTriggerMode = "FreeRun";
        int mResolution = 3;
        int mReadingsPerSecond = 20;
        /// <summary>
        /// -1 stands for automatic averaging; the NumAverages setter turns that value into a call
        /// to SetAveragingToAuto.
        /// </summary>
        int mNumAverages = -1;
        string mSensorRange = "Auto";
        double mFrequency_MHz = 50;
        /// <summary>
        /// Model name taken from the *IDN? reply; it is filled in only when Resolution is set.
        /// </summary>
        string mModel;

        #region properties
        public int Channel
        {
            get
            {
                return (mChannel);
            }
            set
            {
                mChannel = value;
            }
        }

        public string TriggerMode
        {
            get
            {
                return (mTriggerMode);
            }
            set
            {
                // The field is updated before the command is sent, so the getter reports the new
                // mode even if the write throws. A name other than the three listed ones is stored
                // but sends nothing.
                mTriggerMode = value;
                try
                {
                    switch (mTriggerMode)
                    {
                        case "FreeRun":
                            WriteDevice("init" + mChannel + ":cont on");
                            break;
                        case "Immediate":
                            WriteDevice("init" + mChannel + ":imm");
                            break;
                        case "WithDelay":
                            WriteDevice("init" + mChannel + ":delay:auto on");
                            break;
                        default:
                            break;
                    }
                }
                catch
                {
                    // Any failure from the write is replaced by this general exception, so the
                    // caller sees this message instead of the original error.
                    throw new Exception("Unable to set Power Meter Trigger Mode");
                }
            }
        }

        public int Resolution
        {
            get
            {
                return (mResolution);
            }
            set
            {
                // Asks the meter for its identity on every set; the reply is split on commas and
                // the second field is taken as the model.
                string idn = QueryDevice("*IDN?");
                string [] idnFields = idn.Split(',');
                try
                {
                    // If the reply has fewer than two fields, the index throws and the model falls
                    // back to "0", which then selects the shorter display command below.
                    mModel = idnFields[1].Trim();
                }
                catch
                {
                    mModel = "0";
                }
                
                
                // Caps the resolution at 4: a request of 6 stores and sends 4, while values of 4
                // or less pass unchanged.
                mResolution = Math.Min(4, value);
                
                // Models whose name contains N19 take a display command with an extra numeric
                // part; all others use the shorter form.
                if(mModel.Contains("N19"))
                    WriteDevice("display:window" + mChannel + ":numeric" + mChannel + ":resolution " + mResolution);
                else
                    WriteDevice("display:window" + mChannel + ":resolution " + mResolution);
            }
        }

        public int ReadingsPerSecond
        {
            get
            {
                return (mReadingsPerSecond);
            }
            set
            {
                mReadingsPerSecond = value;
                WriteDevice("sense" + mChannel + ":speed " + mReadingsPerSecond);
            }
        }
        public int NumAverages
        {
            get
            {
                return (mNumAverages);
            }
            set
            {
                mNumAverages = value;
                // -1 sends the auto-averaging command instead of a count; any other value,
                // including 0, is sent as a fixed count.
                if (mNumAverages == -1)
                    SetAveragingToAuto();
                else
                {
                    try
                    {
                        WriteDevice("sense" + mChannel + ":aver:count " + mNumAverages);
                    }
                    catch
                    {
                        throw new Exception("could not set number of averages on power meter");
                    }
                }
            }
        }

        public string SensorRange
        {
            get
            {
                return (mSensorRange);
            }

            set
            {
                // Auto turns on automatic ranging, while Low and High select range 0 and range 1;
                // an unknown name is stored but not sent.
                mSensorRange = value;
                try
                {
                    switch (mSensorRange)
                    {
                        case "Auto":
                            WriteDevice("sense" + mChannel + ":pow:ac:range:auto on");
                            break;
                        case "Low":
                            WriteDevice("sense" + mChannel + ":pow:ac:range 0");
                            break;
                        case "High":
                            WriteDevice("sense" + mChannel + ":pow:ac:range 1");
                            break;
                        default:
                            break;
                    }
                }
                catch
                {
                    throw new Exception("Could not set sensor range");
                }
            }
        }

        public double Frequency_MHz
        {
            get
            {
                return (mFrequency_MHz);
            }
            set
            {
                mFrequency_MHz = value;
                // Formatted with the invariant culture, so 50.5 is sent as "50.5 MHZ" even on a
                // machine whose culture uses a decimal comma.
                WriteDevice("SENSE" + mChannel + ":FREQ " + mFrequency_MHz.ToString(CultureInfo.InvariantCulture) + " MHZ");
            }
        }
        #endregion

        public void SetAveragingToAuto()
        {
            WriteDevice("sense" + mChannel + ":aver:count:auto on");
        }

        /// <summary>
        /// Clears status, starts a one-time automatic calibration, then sleeps 10 s before sending
        /// *OPC? and reading the reply, so the call blocks for at least that long. Any exception in
        /// the sequence becomes a false return.
        /// </summary>
        public bool CalMeter()
        {
            try
            {
                WriteDevice("*CLS");  // Clear Status
                WriteDevice("CAL" + mChannel + ":AUTO ONCE");
                System.Threading.Thread.Sleep(10000);
                WriteDevice("*OPC?");  // Wait till power meter is ready
                ReadDevice();
                return (true);
            }
            catch
            {
                return (false);
            }
        }

        /// <summary>
        /// Same sequence as CalMeter but for zeroing, with a 15 s wait; any exception gives false
        /// rather than propagating.
        /// </summary>
        public bool ZeroMeter()
        {
            try
            {
                WriteDevice("*CLS");  // Clear Status
                WriteDevice("cal" + mChannel + ":zero:auto once"); // Zero
                System.Threading.Thread.Sleep(15000);
                WriteDevice("*OPC?");  // Wait till power meter is ready
                ReadDevice();
                return (true);
            }
            catch
            {
                return (false);
            }
        }

        public double ReadPower()
        {
            WriteDevice("meas" + mChannel + "?");
            return Convert.ToDouble(ReadDevice(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Uses the fetc query, which asks for the last acquired reading instead of starting a
        /// measurement.
        /// </summary>
        public double FetchPower()
        {
            WriteDevice("fetc" + mChannel + "?");
            return Convert.ToDouble(ReadDevice(), CultureInfo.InvariantCulture);
        }

        public double MeasPower()
        {
            WriteDevice("meas" + mChannel + "?");
            return Convert.ToDouble(ReadDevice(), CultureInfo.InvariantCulture);
        }

        public bool IsDualRange
        {

            get
            {
                string model = "";
                // The sensor type on the current channel is queried each time. A reply starting
                // with A, B, D or H (upper-cased first), or containing CFT (checked
                // case-sensitively), counts as single range. Any other reply, including an empty
                // one, counts as dual range.
                WriteDevice("SERV:SENS" + mChannel + ":TYPE?");
                model = ReadDevice();

                if (model.ToUpper().StartsWith("A") || model.ToUpper().StartsWith("B") || model.ToUpper().StartsWith("D") || model.ToUpper().StartsWith("H") || model.Contains("CFT"))
                    return false;
                else
                    return true;

            }
        }

        /// <summary>
        /// Only passes the I/O object to the base class; no commands are sent, so the fields hold
        /// their defaults until the properties are set.
        /// </summary>
        public PowerMeterDriver(IDirectIO directIO) : base(directIO) { }
    }
}
