/*
 * Drives a signal source for production adjustment by sending SCPI-style text commands through the
 * WriteDevice, ReadDevice and QueryDevice members inherited from SourceDutBase, and by moving raw
 * byte blocks through DirectIO. Properties map settings such as frequency, power, output state,
 * ALC, attenuation and ARB playback to single commands, converting MHz to Hz where needed and
 * formatting numbers with the invariant culture. Methods reach below that level: diagnostic
 * latches, ABUS voltage readings, calibration arrays, module header fields, and latches on an
 * external component addressed through a name-to-address table. Several caches are shared across
 * calls: the last selected latch and ABUS node let repeat accesses skip a select command, a cal
 * array name-to-size map is filled on first need and checked before each cal read or write, and
 * the external latch table is built on first lookup. Reset and PowerOnPreset clear the cached ABUS
 * node so the next reading selects its node again.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
namespace Agilent.Etms.MeasurementDrivers.SS
{
    /// <summary>
    /// Implements IMxgAdjustment on top of SourceDutBase. The cached selections held below reflect
    /// only commands sent through this object, so they match the instrument only as long as its
    /// latch and ABUS selections are changed through these methods.
    /// </summary>
    public class MxgAdjustmentDriver : SourceDutBase, IMxgAdjustment
    {
        #region Members

        private string mOptionString;
        /// <summary>
        /// Name of the last ABUS node selected by ReadAbus, CalAbusNode or ZeroAbusNode. It starts
        /// null, and Reset and PowerOnPreset set it to empty, so the first ReadAbus after
        /// construction or after either reset always sends the select command and waits at least
        /// the minimum settling delay.
        /// </summary>
        private string mAbusNode;
        /// <summary>
        /// Last frequency written through the Frequency_MHz setter, in MHz. GetVernier passes it to
        /// GetMaxSpecPower. Reading Frequency_MHz queries the instrument and leaves this field
        /// unchanged, so it holds 0 until the first write.
        /// </summary>
        protected double mFrequency_MHz;
        /// <summary>
        /// Last amplitude written through the Amplitude_dBm setter, which includes writes made by
        /// SetVernier.
        /// </summary>
        protected double mAmplitude_dBm;
        /// <summary>
        /// Latch name last sent in a select command. SelectLatch compares against it to skip a
        /// repeat select, and the lock methods set it after their own select. It starts empty, so
        /// the first latch access with a nonempty name always selects.
        /// </summary>
        string mLastAccessedLatchName = "";
        /// <summary>
        /// Mirror of the reference oscillator source. Every read of InternalFrequencyReference
        /// refreshes it from the instrument, and the setter updates it before sending the command.
        /// </summary>
        bool mInternalFrequencyReference;
        /// <summary>
        /// Last ALC level read or written through AlcLevel_dBm. The getter fills it through the out
        /// parameter of QueryDevice.
        /// </summary>
        double mAlcLevel_dBm;
        /// <summary>
        /// Last attenuation read or written through AttenLevel_dB, filled the same way as the ALC
        /// level.
        /// </summary>
        double mAttenLevel_dB;
        /// <summary>
        /// Last configuration written through IQAutoAttenConfiguration. IQExtInputRms compares
        /// against this field, not against the instrument, to decide whether the configuration must
        /// be sent again.
        /// </summary>
        IQAutoAttenConfigEnum mIqAutoAttenConfiguration;
        /// <summary>
        /// Cached upper frequency limit in MHz. Zero means it has not been read yet, so
        /// MaxFrequency_MHz queries the instrument until it holds a nonzero value.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        private double mFrequencyMax_MHz = 0;
        /// <summary>
        /// Cached lower frequency limit in MHz, with zero as the not-yet-read marker, used by
        /// MinFrequency_MHz the same way as the upper limit.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private double mFrequencyMin_MHz = 0;
        /// <summary>
        /// Value reported by the DigModSource getter; no code in this class assigns it after this
        /// initializer.
        /// </summary>
        private DigModSourceEnum mDigModSource = DigModSourceEnum.InternalIQ;
        #endregion

        #region Constructor

        /// <summary>
        /// Hands the I/O channel to the base class. Text commands go through the inherited device
        /// calls, and the SCPI block methods use the DirectIO member for raw bytes.
        /// </summary>
        public MxgAdjustmentDriver(IDirectIO directIO)
            : base(directIO)
        {
        }

        #endregion

        #region Attributes

        /// <summary>
        /// 
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool AlcHold
        {
            get
            {
                WriteDevice(":POW:ATT:AUTO?");
                return ReadDevice() == "1";
            }
            set
            {
                if (value == true)
                    WriteDevice(":POW:ATT:AUTO 1");
                else
                    WriteDevice(":POW:ATT:AUTO 0");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool IQModDCBias { get { throw new Exception("feature not implemented"); } set { throw new Exception("feature not implemented"); } }

        /// <summary>
        /// 
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double IQRunTimeScaling { get { throw new Exception("feature not implemented"); } set { throw new Exception("feature not implemented"); } }

        /// <summary>
        /// 
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double BBFreqOffset { get { throw new Exception("feature not implemented"); } set { WriteDevice(string.Format(CultureInfo.InvariantCulture, "SERVice:PRODuction:CALibrate:SOURce:FREQuency:OFFSet {0}", value)); } }

        /// <summary>
        /// 
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IQAttenEnum IQAttenState
        {
            // A reply of exactly "1" maps to Auto; any other reply, including "0" or error text,
            // maps to Manual.
            get
            {
                WriteDevice("dm:mod:att:auto?");
                return (ReadDevice() == "1" ? IQAttenEnum.Auto : IQAttenEnum.Manual);
            }
            // Auto sends "on"; every other enum value sends "off".
            set
            {
                if (value == IQAttenEnum.Auto)
                    WriteDevice("dm:mod:att:auto on");
                else
                    WriteDevice("dm:mod:att:auto off");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double IQAtten { get { throw new Exception("feature not implemented"); } set { throw new Exception("feature not implemented"); } }

        /// <summary>
        /// 
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override double Frequency_MHz
        {
            // The instrument replies in Hz, parsed with the invariant culture and divided by 1e6.
            // For example, a reply of "1.5E+09" gives 1500 MHz. The cached mFrequency_MHz is not
            // touched here.
            get { string freqString = QueryDevice("SOURce:FREQuency?"); return (Convert.ToDouble(freqString, CultureInfo.InvariantCulture) / 1e6); }
            set
            {
                // Converts MHz to Hz before formatting. For example, 1500 becomes 1.5e9, written
                // as ":SOURce:FREQuency 1500000000". The cache is updated only after the write
                // returns, so a failed write leaves the previous value in place.
                double freq = value * 1e6;
                WriteDevice(string.Format(CultureInfo.InvariantCulture, ":SOURce:FREQuency {0}", freq));
                mFrequency_MHz = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public override double Amplitude_dBm
        {
            // The reply is taken as dBm with no conversion. The setter appends the unit, so -10 is
            // sent as "source:pow -10 dbm", and it records the value in mAmplitude_dBm after the
            // write.
            get { return (Convert.ToDouble(QueryDevice("source:pow?"), CultureInfo.InvariantCulture)); }
            set { WriteDevice(string.Format(CultureInfo.InvariantCulture, "source:pow {0} dbm", value));   
	        mAmplitude_dBm = value; }
        }

        ///<summary>
        /// 
        /// </summary>
        public override double MaxFrequency_MHz
        {
            get
            {
                // Zero works as the unread marker. The query runs on the first read and again on
                // any later read while the cached value is still zero.
                if (mFrequencyMax_MHz == 0)
                {
                    // Asks for the maximum center frequency in Hz and stores it in MHz, so it
                    // stays valid for the life of this object and later reads send nothing.
                    string retString = QueryDevice(":SOURce:FREQuency:CENTer? MAX");
                    mFrequencyMax_MHz = Convert.ToDouble(retString, CultureInfo.InvariantCulture) / 1e6;
                }
                return mFrequencyMax_MHz;
            }
        }

        ///<summary>
        /// 
        /// </summary>
        public override double MinFrequency_MHz
        {
            get
            {
                // Same lazy scheme as the maximum: zero means unread, and a nonzero result is kept
                // for the life of the object.
                if (mFrequencyMin_MHz == 0)
                {
                    string retString = QueryDevice(":SOURce:FREQuency:CENTer? MIN");
                    mFrequencyMin_MHz = Convert.ToDouble(retString, CultureInfo.InvariantCulture) / 1e6;
                }
                return mFrequencyMin_MHz;
            }
        }

        ///<summary>
        /// 
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool IsDigital
        {
            // Exact comparison against two model strings. Any other model, including one with
            // extra characters, counts as not digital, which makes DigModState read false and
            // ignore writes.
            get { return (ModelNumber == "N5182B" || ModelNumber == "N5172B"); }
        }

        ///<summary>
        /// 
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsSingleLoop
        {
            get
            {
                // Each read queries the RF card header and parses field 0 as an integer. Type 2 or
                // 3 counts as single loop. A non-numeric field makes Convert.ToInt32 throw, and a
                // failed query surfaces as the exception raised by ReturnModuleHeaderInfo.
                int modTypeNumber = Convert.ToInt32(this.ReturnModuleHeaderInfo("RF")[0]);               
                return (modTypeNumber == 2 || modTypeNumber == 3);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool IsTripleLoop
        {
            // Plain negation, so any module type other than 2 or 3 counts as triple loop, and each
            // read costs one header query.
            get { return !IsSingleLoop; }
        }

        public bool IsuWave
        {
            // A substring match on the model number. When true, SetALCSpeedUp, SetAtten, unleveled
            // and GetTwoDimCalArray use the MW-prefixed latch, ABUS and cal array names instead of
            // the RF-prefixed ones.
            get { return ModelNumber.Contains("N5183") || ModelNumber.Contains("N5173"); }
        }

        #endregion

        #region New Attributes
        ///<summary>
        /// Set Arb waveform run time scaling parameter value in % (double)
        ///</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double ArbRunTimeScalingPercent
        {
            get
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Query Arb Run Time Scaling factor in %");
                // The percentage passes through unchanged in both directions; only the number text
                // is made culture-invariant.
                return Convert.ToDouble(QueryDevice(":RAD:ARB:RSCALING?"), CultureInfo.InvariantCulture);
            }
            set
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Set Arb Run Time Scaling factor in %");
                WriteDevice(string.Format(CultureInfo.InvariantCulture, ":RAD:ARB:RSCALING {0}", value));
            }
        }

        /// <summary>
        /// Dual Arb waveform state where the state can be on or off. (Enumeration)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public MxgRfSrcArbState DualArbState
        {
            get
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Query status of Dual Arb waveform play back state");
                // The reply is tested for "0" before "1", and a reply containing neither gives
                // NOTVALID instead of throwing.
                string retString = QueryDevice(":RAD:ARB:STAT?");
                if (retString.Contains("0"))
                {
                    return MxgRfSrcArbState.OFF;
                }
                else if (retString.Contains("1"))
                {
                    return MxgRfSrcArbState.ON;
                }
                else
                {
                    return MxgRfSrcArbState.NOTVALID;
                }
            }
            set
            {
                // Starts from "ON" and switches only for OFF, so any other value, including
                // NOTVALID, sends ON.
                string stateString = "ON";
                switch (value)
                {
                    case MxgRfSrcArbState.ON:
                        break;
                    case MxgRfSrcArbState.OFF:
                        stateString = "OFF";
                        break;

                }
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Set state of Dual Arb waveform play back state");
                WriteDevice(":RAD:ARB:STAT " + stateString);
            }
        }
        /// <summary>
        /// Query source for its baseband frequency offset in MHz. (double)
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double BaseBandFreqOffsetMHz
        {
            get
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Query source for its baseband frequency offset in MHz.");
                // The reply is in Hz and is divided by 1e6. The setter appends an explicit MHz
                // unit, so callers use MHz both ways; for example, 2.5 is written as "... OFFSET
                // 2.5 MHz".
                return Convert.ToDouble(QueryDevice(":RAD:ARB:BAS:FREQ:OFFSET?"), CultureInfo.InvariantCulture) / 1e6;
            }
            set
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Set baseband frequency offset value in MHz.");
                WriteDevice(string.Format(CultureInfo.InvariantCulture, ":RAD:ARB:BAS:FREQ:OFFSET {0} MHz", value));
            }
        }
        /// <summary>
        ///DC bias for Spitfire IQ modulator (Enumeration)
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MxgRfSrcSpitfireIQModBias IQModBias
        {
            set
            {
                // Write-only. Starts from "ON" and switches only for Off, so any value other than
                // Off sends ON.
                string biasStateString = "ON";
                switch (value)
                {

                    case MxgRfSrcSpitfireIQModBias.On:
                        break;
                    case MxgRfSrcSpitfireIQModBias.Off:
                        biasStateString = "OFF";
                        break;
                }
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Set DC bias to Spitfire IQ modulator");
                WriteDevice("DIAG:POW:ALC:SEARCH:BIAS " + biasStateString);
            }
        }

        /// <summary>
        ///Digital modulation Arb clock rate in MHz
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double ArbClockRateMHz
        {
            get
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Query source for for current Arb clock rate in MHz.");
                // Same pattern as the baseband offset: the Hz reply is divided by 1e6, and the
                // setter sends the value with an MHz unit. This property uses the DMOD ARB command
                // path.
                return Convert.ToDouble(QueryDevice(":RAD:DMOD:ARB:SCLOCK:RATE?"), CultureInfo.InvariantCulture) / 1e6;
            }
            set
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Set Arb clock rate in MHz.");
                WriteDevice(string.Format(CultureInfo.InvariantCulture, ":RAD:DMOD:ARB:SCLOCK:RATE {0} MHz", value));
            }
        }




        /// <summary>
        ///Dual Arb source clock rate in MHz
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double DualArbSampleClockRateMHz
        {
            get
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Query source for for current Dual Arb Sample clock rate in MHz.");
                // Same conversion as ArbClockRateMHz, but on the dual ARB command path, so the two
                // rates are set independently.
                return Convert.ToDouble(QueryDevice(":RAD:ARB:SCLOCK:RATE?"), CultureInfo.InvariantCulture) / 1e6;
            }
            set
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Set Dual Arb sample clock rate in MHz.");
                WriteDevice(string.Format(CultureInfo.InvariantCulture, ":RAD:ARB:SCLOCK:RATE {0} MHz", value));
            }
        }

        #endregion

        #region Virtual Methods

        #region Method - Latch & ABUS
        /// <summary>
        /// 
        /// </summary>
        public void WriteLatch(string latchName, string value) { WriteLatch(latchName, Convert.ToDouble(value, CultureInfo.InvariantCulture)); }
        /// <summary>
        /// Selects the latch through the cache, then writes the value as invariant text. The string
        /// overload above parses its argument with the invariant culture before calling this one,
        /// so a decimal separator there must be '.'.
        /// </summary>
        public virtual void WriteLatch(string latchName, double value)
        {
            SelectLatch(latchName);
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "diag:latch:val {0}", value));
        }
        //  WriteLatch

        /// <summary>
        /// 
        /// </summary>
        private void SelectLatch(string latchName)
        {
            // The select command is sent only when the name differs from the last one sent
            // (ordinal compare). This saves a bus write per repeated latch access.
            if (latchName.CompareTo(mLastAccessedLatchName) != 0)
            {
                // The name is sent in double quotes. The cache is updated only after the write
                // returns, so if the write throws, the old name stays and the next access retries
                // the select.
                WriteDevice(string.Format("diag:latch:sel \"{0}\"", latchName));
                mLastAccessedLatchName = latchName;
            }
        }
        // SelectLatch

        /// <summary>
        /// 
        /// </summary>
        public virtual double ReadLatch(string latchName)
        {
            // Select and read are two separate commands; the select is skipped when the same latch
            // was the last one selected. The reply is parsed as an invariant-culture double.
            SelectLatch(latchName);
            return Convert.ToDouble(QueryDevice("diag:latch:val?"), CultureInfo.InvariantCulture);
        }
        // ReadLatch

        /// <summary>
        /// 
        /// </summary>
        public virtual double ReadAbus(string abusName, int numSamples, double period, double delayMs)
        {
            //minimum time needed in ms to switch both nodes and get the next reading.
            int minDelayThreshold = 10;

            //if the same node is being read, it requires less(or 0) delay to read!
            if (abusName != mAbusNode)
            {
                // A new node is selected and then given time to settle: the sleep is the larger of
                // delayMs truncated to an int and 10. For example, delayMs 3 sleeps 10, and
                // delayMs 25 sleeps 25.
                WriteDevice(string.Format("diag:bloc:abus \"{0}\"", abusName));
                MiscUtils.sleep(Math.Max((int)delayMs, minDelayThreshold));
            }
            else
            {
                // For the node already selected, only the caller's delay applies, truncated to an
                // int. A delay of 0 reads immediately, and 2.7 sleeps 2.
                MiscUtils.sleep((int)delayMs);
            }

            // Requests an averaged reading with the sample count and period in invariant text; for
            // example, 100 samples and period 1 send "diag:bloc:abus:aver? 100,1". The reply is
            // collected by the ReadDevice call below.
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "diag:bloc:abus:aver? {0},{1}", numSamples, period));

            //save current abusNode, to avoid the settling time in next readABUS if the same node is being read.
            mAbusNode = abusName;

            // The node is recorded before the reply is parsed, so a reply that fails to parse
            // still leaves the node cached as selected.
            return Convert.ToDouble(ReadDevice(), CultureInfo.InvariantCulture);
        }
        // ReadABus
        #endregion Method - Latch & ABUS

        #region Methods - Latch Lock & Unlock & Check State

        public void LockLatch(string latchName)
        {
            // Sends its own select command instead of calling SelectLatch, so the select always
            // goes out. It then records the name, so a WriteLatch or ReadLatch on the same latch
            // right after skips its select.
            WriteDevice(string.Format("diag:latch:select \"{0}\"", latchName));
            mLastAccessedLatchName = latchName;
            // Sets the lock flag on the latch just selected; the select must come first because
            // this command names no latch.
            WriteDevice("SERV:PROD:LATC:LOCK 1");
        }

        public void UnlockLatch(string latchName)
        {
            // Same select-and-record sequence as LockLatch, followed by clearing the lock flag.
            WriteDevice(string.Format("diag:latch:select \"{0}\"", latchName));
            mLastAccessedLatchName = latchName;
            WriteDevice("SERV:PROD:LATC:LOCK 0");
        }

        public bool LockLatchState(string latchName)
        {
            WriteDevice(string.Format("diag:latch:select \"{0}\"", latchName));
            mLastAccessedLatchName = latchName;
            // True only for an exact "1" reply; any other text reads as unlocked.
            return (QueryDevice("SERV:PROD:LATC:LOCK?") == "1");            
        }
        #endregion Methods - Latch Lock & Unlock & Check State

        #region Methods - Cal Array

        /// <summary>
        /// Writes a value to a cal array element.
        /// Make sure you know what calibration values you are changing!
        /// </summary>
        public virtual void WriteCal(string calArrayName, int index, double value)
        {
            string msg;
            // The existence check loads the name-to-size cache on first use. It must come before
            // the element check, which indexes the cache directly and would throw
            // KeyNotFoundException for an unknown name.
            if (!CheckCalArrayExist(calArrayName))
            {
                msg = string.Format("ERROR!!!  Attempting to write to non-existent cal array {0}.", calArrayName);
                throw new Exception(msg);
            }
            // Accepts 0 <= index < cached size. For example, with size 4, index 3 passes and index
            // 4 throws before anything is sent.
            if (!CheckCalArrayElementExist(calArrayName, index))
            {
                msg = string.Format("ERROR!!!  Attempting to write to non-existent index {0} within cal array {1}.", index, calArrayName);
                throw new Exception(msg);
            }

            // The array name goes in single quotes and the numbers in invariant text; for example,
            // array X, index 3 and value 0.25 send ":SERV:PRODUCTION:CAL 'X',3,0.25".
            WriteDevice(string.Format(CultureInfo.InvariantCulture, ":SERV:PRODUCTION:CAL '{0}',{1},{2}", calArrayName, index, value));

        }

        /// <summary>
        /// Writes a cal array of doubles
        /// array must already exist in dst
        /// ordering must match (generic)
        /// </summary>
        public void WriteCalArray(string calArrayName, List<double> calArray)
        {
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, string.Format("Storing {0} cal array ...", calArrayName), 10);
            int y = 0;
            // Writes elements in list order starting at index 0. An element past the cached size
            // throws partway through, leaving the earlier elements written. An empty list sends no
            // writes but still waits for completion.
            foreach (double value in calArray)
            {
                WriteCal(calArrayName, y, value);
                y++;
            }

            // Waits through OperationComplete with 90000 and throws if it reports false. Unlike
            // the two-dimensional overload, this one does not call FlushCal.
            if (!this.OperationComplete(90000))
                throw new Exception("Instrument took too long to WriteCalArray");

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Cal Array Stored");
        }

        /// <summary>
        /// intializes a cal array, writting it with a static value
        /// </summary>
        public void InitAndWriteCalArray(string calArrayName, List<double> calArray, double value)
        {
            // The list supplies only its Count; every index from 0 to Count-1 receives the same
            // value, each going through the checks in WriteCal.
            for (int x = 0; x < calArray.Count; x++)
                WriteCal(calArrayName, x, value);
        }

        /// <summary>
        /// Writes a cal array of 2 List<double>.
        /// array must already exist in dst
        /// ordering must match
        /// </summary>
        public void WriteCalArray(string calArrayName, List<List<double>> calArray)
        {
            //array must already exist in dst
            int i = 0;
            // Flattens rows in order into consecutive indexes, so rows [a,b] and [c] go to indexes
            // 0, 1 and 2. Rows may differ in length; only the total count has to fit the cached
            // size.
            foreach (List<double> sublist in calArray)
            {
                foreach (double dbl in sublist)
                {
                    WriteCal(calArrayName, i, dbl);
                    i++;
                }
            }
            if (!this.OperationComplete(90000))
                throw new Exception("Instrument took too long to WriteCalArray");
            // Flushing happens only after the completion wait succeeds; a timeout throws first and
            // the flush is skipped.
            FlushCal();
        }

        /// <summary>
        /// Stores cals to Eeprom making it persistent
        /// </summary>
        public void StoreCalToEeprom()
        {
            // Persists the current cal data with one command and no completion wait.
            WriteDevice("SERV:CAL:SOUR:WRIT:EEPR:CAL");
        }

        /// <summary>
        /// stores cal to instruments cal array specified
        /// </summary>
        public void StoreCal(string calArrayName)
        {
            // Unlike WriteCal, the array name goes in double quotes here.
            WriteDevice(string.Format("SERV:PRODUCTION:CAL:STORE \"{0}\"", calArrayName));
        }

        /// <summary>
        /// changes from test to normal cal mode.
        /// </summary>
        public void FlushCal()
        {
            // The command carries its own newline inside the string.
            WriteDevice("SERVice:CALibrate:FLUS\n");
        }

        /// <summary>
        /// reads the cal value of a specified element in a cal array
        /// </summary>
        public virtual double ReadCal(string calArrayName, int index)
        {
            string msg;
            // Same two checks and the same ordering reason as WriteCal; both run before anything
            // is sent.
            if (!CheckCalArrayExist(calArrayName))
            {
                msg = string.Format("ERROR!!!  Attempting to read from non-existent cal array {0}.", calArrayName);
                throw new Exception(msg);
            }
            if (!CheckCalArrayElementExist(calArrayName, index))
            {
                msg = string.Format("ERROR!!!  Attempting to read from non-existent index {0} within cal array {1}.", index, calArrayName);
                throw new Exception(msg);
            }

            // The query is sent and then read as two calls, and the reply is parsed as an
            // invariant-culture double.
            WriteDevice(string.Format(CultureInfo.InvariantCulture, ":SERV:PRODUCTION:CAL? '{0}',{1}", calArrayName, index));
            return (Convert.ToDouble(ReadDevice(), CultureInfo.InvariantCulture));

        }

        /// <summary>
        /// Retrieves a cal array a list of a doubles.
        /// </summary>
        public List<double> GetCalArray(string calArrayName)
        {
            List<double> retVal = new List<double>();
            double retValue;

            // The size is queried live instead of taken from the cache, and the elements are read
            // without ReadCal's checks. A size of 0 returns an empty list.
            int calSize = GetCalArraySize(calArrayName);
            for (int idx = 0; idx < calSize; idx++)
            {
                // The name goes in double quotes, and the out overload of QueryDevice parses each
                // reply straight into a double.
                QueryDevice(string.Format("SERV:PRODUCTION:CAL? \"{0}\",{1}", calArrayName, idx), out retValue);
                retVal.Add(retValue);
            }
            return retVal;
        }

        /// <summary>
        /// Restores the cal arrays
        /// </summary>
        public void RestoreCalArray(string calArrayName)
        {
            WriteDevice("SERVice:CALibrate:SOURce:CAL:ARRay:RESTore");
        }

        /// <summary>
        /// Backup Cal arrays to an implementation specific location.
        /// </summary>
        public void BackupCals()
        {
            WriteDevice("SERVice:CALibrate:BACKup");
        }

        /// <summary>
        /// Restore Cal array
        /// </summary>
        public void RestoreCals()
        {
            WriteDevice("SERVice:CALibrate:RESTore");
        }

        /// <summary>
        /// Refresh Cal arrays
        /// This command cannot be used if a user mod(s) is loaded into the non-volatile memory.
        /// </summary>
        public void RefreshCals()
        {

            WriteDevice("SERVice:CALibrate:REFResh");
        }

        public int GetCalArraySize(string calArrayName)
        {
            // Queries the live size, not the cache used by the element checks.
            string writeString = string.Format("SERV:PROD:CAL:SIZE? \"{0}\"", calArrayName);
            string retStr = QueryDevice(writeString);
            // int.Parse uses the current culture and accepts only plain integer text; a reply such
            // as "12.0" throws FormatException.
            int retVal = int.Parse(retStr);
            return retVal;
        }

        public virtual void SetCalArraySize(string calArrayName, int numberOfElements)
        {
            // Does nothing for an array name the cache does not know, so no command is sent for
            // it.
            if (CheckCalArrayExist(calArrayName))
            {
                string commandStr = string.Format("SERV:PROD:CAL:SIZE \"{0}\", {1}", calArrayName, numberOfElements);
                WriteDevice(commandStr);
                // Keeps the cache in step with the new size so later WriteCal and ReadCal checks
                // accept the new index range.
                mCalArrays[calArrayName] = numberOfElements; //keep dictionary accurate in case we read it again.
            }
        }

        /// <summary>
        /// Gets a two dimensional array of calibration values from the source
        /// </summary>
        /// <param name="arrayName">Name of the instrument cal array to read</param>
        /// <returns>A two dimensional list of doubles</returns>
        public List<List<double>> GetTwoDimCalArray(string arrayName)
        {
            //******************************************
            // This method gets a two dimensional array
            // of calibration values from the source 
            // and returns it as a two dimensional list
            // of double.  The way the instrument returns
            // the two dimensional cal array is by index.
            // So the you have to query the the array's
            // dimensions and compute the two dimensional
            // array based on the flat instrument returned
            // array.
            //******************************************
            List<List<double>> returnCalArray = new List<List<double>>();
            List<double> tempCalArray = new List<double>();
            // The number of columns is the size of the chain index array, which is MW- or
            // RF-prefixed depending on IsuWave. A size of 0 makes the division below throw
            // DivideByZeroException.
            int xDimension = IsuWave ? GetCalArraySize("MW: RF CHAIN INDEX") : GetCalArraySize("RF: RF CHAIN INDEX");
            int arraySize = GetCalArraySize(arrayName);
            // Integer division drops a partial last row. For example, a size of 10 with 4 columns
            // gives 2 rows and reads indexes 0 to 7; indexes 8 and 9 are skipped.
            int yDimension = arraySize / xDimension;

            for (int y = 0; y < yDimension; y++)
            {
                for (int x = 0; x < xDimension; x++)
                {
                    // The element in row y and column x comes from flat index y*xDimension+x, and
                    // each read goes through ReadCal's existence checks.
                    tempCalArray.Add(ReadCal(arrayName, y * xDimension + x));
                }
                // Each row is added as a copy, so clearing the scratch list for the next row
                // leaves the stored rows intact.
                returnCalArray.Add(new List<double>(tempCalArray));
                tempCalArray.Clear();
            }
            return returnCalArray;
        }
        #endregion Methods - Cal Array

        #region Methods - Src HW Control

        /// <summary>
        /// 
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public override bool RFState
        {
            // True only for an exact "1" reply. The setter sends 1 or 0.
            get { return (QueryDevice("output:stat?") == "1"); }
            set { WriteDevice(string.Format("OUTput:STATe {0}", (value ? 1 : 0))); }
        }

        /// <summary>
        /// 
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool ModulationState
        {
            get { return (QueryDevice("OUTput:MODulation:STATe?") == "1"); }
            // Same 1/0 mapping as RFState, applied to the modulation output switch.
            set { WriteDevice(string.Format("OUTput:MODulation:STATe {0}", (value ? 1 : 0))); }
        }

        /// <summary>
        /// 
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool AlcOpen
        {
            // Inverted mapping: open means ALC state 0. Setting true sends 0, and a "0" reply
            // reads as true.
            get { return (QueryDevice("pow:alc:stat?") == "0"); }
            set { WriteDevice(string.Format("POW:ALC:STATe {0}", (value ? 0 : 1))); }
        }

        /// <summary>
        /// 
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AttenHoldState
        {
            // Inverted mapping: holding means auto attenuation off. Setting true sends 0, and a
            // "0" reply reads as true.
            get { return (QueryDevice("pow:att:auto?") == "0"); }
            set { WriteDevice(string.Format("pow:att:auto {0}", (value ? 0 : 1))); }
        }

        /// <summary>
        /// 
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool AttenBypassState
        {
            // Inverted mapping: true corresponds to 0 in both directions.
            get { return (QueryDevice("pow:att:bypass?") == "0"); }
            set { WriteDevice(string.Format("pow:att:bypass {0}", (value ? 0 : 1))); }
        }

        ///<summary>
        /// 
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DigModState
        {
            get
            {
                // Only models recognized by IsDigital are queried. On any other model the getter
                // returns false and the setter sends nothing.
                if (IsDigital)
                    return (QueryDevice(":SOUR:DM:STAT?") == "1");
                return false;
            }
            set { if (IsDigital) WriteDevice(string.Format(":SOUR:DM:STAT {0}", (value ? 1 : 0))); }
        }

        ///<summary>
        /// 
        /// </summary>
        public void SetArbIqDcLevel(double iValue, double qValue)
        {
        }
        #endregion Method - Src HW Control

        #region Methods - Misc

        /// <summary>
        /// 
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool unleveled
        {
            get
            {
                double ALCCtrl;
                // Reads the ALC integrator node for the module type with 100 samples, period 1 and
                // no extra delay. If a different node was selected last, ReadAbus still waits its
                // 10 ms minimum.
                if (IsuWave)
                    ALCCtrl = ReadAbus("MW: INT_OUT", 100, 1, 0);
                else
                    ALCCtrl = ReadAbus("RF: ALC_LOOP_INT", 100, 1, 0);
                // A magnitude below 9 counts as leveled. For example, -9.5 or 9 give true
                // (unleveled), and 8.9 gives false.
                if (Math.Abs(ALCCtrl) < 9)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool InternalFrequencyReference
        {
            get
            {
                // Each read queries the instrument and refreshes the cached field. Only an exact
                // "INT" reply counts as internal; anything else reads as external.
                string freqReference = this.QueryDevice("ROSC:SOUR?");

                if (freqReference == "INT")
                    mInternalFrequencyReference = true;
                else
                    mInternalFrequencyReference = false;

                return mInternalFrequencyReference;
            }
            set
            {
                // The cache is set before the write, so it holds the requested value even if the
                // write throws.
                mInternalFrequencyReference = value;

                if (value == true)
                    WriteDevice("ROSC:SOUR INT");
                else
                    WriteDevice("ROSC:SOUR EXT");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual bool OptionPresent(string option)
        {
            // A plain substring test on the option string from the base class, so a short option
            // code also matches any longer code that contains it.
            return GetOptionString().Contains(option);
        }

        /// <summary>
        /// 
        /// </summary>
        public override void SetVernier(VernierLevelEnum vernier)
        {
            // Writes through the Amplitude_dBm setter, so the chosen level is also cached in
            // mAmplitude_dBm.
            Amplitude_dBm = GetVernier(vernier);
        }

        /// <summary>
        /// 
        /// </summary>
        public override double GetVernier(VernierLevelEnum vernier)
        {
            double LevelAdjust;
            // The step used by two of the cases depends on the model number: 5 when it contains
            // "67", otherwise 10.
            if (ModelNumber.Contains("67"))
                LevelAdjust = 5;//temp fix for N5166A vernier levels
            else
                LevelAdjust = 10;
            // Most cases offset the trip point, which is queried fresh from the instrument on each
            // call. For example, with a trip point of -5 and a step of 10, TripMinus2dB gives 0,
            // TripMinus1dB gives 5, and TripMinus10dB gives -15.
            switch (vernier)
            {
                case VernierLevelEnum.TripMinus3dB:
                    return AttenTripPoint + .01;
                case VernierLevelEnum.TripMinus2dB:
                    return AttenTripPoint + LevelAdjust / 2;
                case VernierLevelEnum.TripMinus1dB:
                    return AttenTripPoint + LevelAdjust;
                case VernierLevelEnum.TripMinus13dB:
                    return -15;
                case VernierLevelEnum.TripMinus5dB:
                    return AttenTripPoint - 5;
                case VernierLevelEnum.TripMinus10dB:
                    return AttenTripPoint - 10;
                // Passes the cached last-written frequency, not a fresh query, so it uses 0 if
                // Frequency_MHz has never been set on this object.
                case VernierLevelEnum.MaxSpecPower:
                    return GetMaxSpecPower(mFrequency_MHz);
                // Any other enum value throws, so adding a level to VernierLevelEnum needs a
                // matching case here.
                default:
                    throw new NotImplementedException("This vernier level not implimented");
            }
        }

        /// <summary>
        /// This method maximum power level for the specification.
        /// </summary>
        /// <param name="freq_MHz">The meause frequency</param>
        public double GetMaxSpecPower(double freq_MHz)
        {
            double maxLevelPwr = 20;
            return maxLevelPwr;
        }

        /// <summary>
        /// Perfrom calibration of the ABUS  node in the RF board [diagnostic coupler], power search.
        /// </summary>
        /// <param name="abusNode"> this value should be "N" nodes in the RF module [e.g. RF: EXT_PWR_IN]</param>
        /// <param name="numAverage">The number of measurement point average.</param>
        /// <param name="period">Measurement integration period.</param>
        public void CalAbusNode(string abusNode, int numAverage, int period)
        {
            // Selects the node, records it so a later ReadAbus on it skips the select, and allows
            // 100 ms to settle before the calibration command.
            WriteDevice(string.Format("diag:bloc:abus \"{0}\";", abusNode));
            mAbusNode = abusNode;
            MiscUtils.sleep(100);
            WriteDevice(string.Format("diag:bloc:abus:cal {0},{1}", numAverage, period));
            // Waits for completion with 20000; the result of OperationComplete is not checked
            // here.
            OperationComplete(20000);
        }

        /// <summary>
        /// Zero the external power meter
        /// </summary>
        public void ZeroAbusNode()
        {
            // Selects the ground reference node and records it. Unlike CalAbusNode, it does not
            // sleep or wait for completion.
            WriteDevice(string.Format("diag:bloc:abus \"{0}\";", "RF: REF_GND"));
            mAbusNode = "RF: REF_GND";
        }

        /// <summary>
        /// 
        /// </summary>
        public void DoPowerSearch()
        {
            // A single search followed by a completion wait, so the search has finished before the
            // next command is sent.
            WriteDevice("pow:alc:sear once");
            OperationComplete();
        }

        /// <summary>
        /// 
        /// </summary>
        public void PowerSearchMode(bool state)
        {
            // Turns the search mode on or off and waits for completion afterwards.
            if (state == true)
                WriteDevice(":DIAGnostic:POWer:ALC:SEARch ON");
            else
                WriteDevice(":DIAGnostic:POWer:ALC:SEARch OFF");
            OperationComplete();
        }

        /// <summary>
        /// changes the modulator's ALC loop between high and low speed
        /// </summary>
        /// <param name="highBw">true = high, false = low</param>
        public void SetALCSpeedUp(bool highBw)
        {
            int highBwEn;

            // Microwave modules use one control latch, where 0 selects high bandwidth and 1
            // selects low.
            if (IsuWave)
            {
                if (highBw == true)
                    WriteLatch("MW: ALC_INT_BW_CNTL", 0);
                else
                    WriteLatch("MW: ALC_INT_BW_CNTL", 1);
            }
            else
            {
                if (highBw)
                {
                    // The RF path sets the integrator bandwidth latch to 4 for high speed, then
                    // clears the low three bits of the drive control latch (mask 248). For
                    // example, 13 & 248 = 8 is written back.
                    WriteLatch("RF: ALC_INT_BW_CTL", 4);
                    highBwEn = (int)ReadLatch("RF: ALC_MOD_DRV_CTL");
                    highBwEn = highBwEn & 248;   //clear the speed up and modulator selection bits
                    WriteLatch("RF: ALC_MOD_DRV_CTL", highBwEn);
                }
                else
                {
                    WriteLatch("RF: ALC_INT_BW_CTL", 2);
                    // The low-speed path writes 2 to the bandwidth latch, then masks the drive
                    // control the same way and adds 2. For example, 13 & 248 = 8, so 10 is
                    // written.
                    highBwEn = (int)ReadLatch("RF: ALC_MOD_DRV_CTL");
                    highBwEn = highBwEn & 248;   //clear the speed up and modulator selection bits
                    WriteLatch("RF: ALC_MOD_DRV_CTL", highBwEn + 2);
                }
            }
        }

        public virtual void SetAtten(int atten_dB)
        {
            double latchValue;
            string latchName;
            // Accepts only whole multiples of 5 dB from a fixed table: 0 to 115 on microwave
            // modules and 0 to 130 on RF modules. The latch values are taken from the table as
            // listed.
            if (IsuWave)
            {
                latchName = "MW: ATTEN";
                switch (atten_dB)
                {
                    case 0:
                        latchValue = 0.0;
                        break;
                    case 5:
                        latchValue = 1.0;
                        break;
                    case 10:
                        latchValue = 2.0;
                        break;
                    case 15:
                        latchValue = 3.0;
                        break;
                    case 20:
                        latchValue = 4.0;
                        break;
                    case 25:
                        latchValue = 5.0;
                        break;
                    case 30:
                        latchValue = 6.0;
                        break;
                    case 35:
                        latchValue = 7.0;
                        break;
                    case 40:
                        latchValue = 16.0;
                        break;
                    case 45:
                        latchValue = 17.0;
                        break;
                    case 50:
                        latchValue = 18.0;
                        break;
                    case 55:
                        latchValue = 19.0;
                        break;
                    case 60:
                        latchValue = 20.0;
                        break;
                    case 65:
                        latchValue = 21.0;
                        break;
                    case 70:
                        latchValue = 22.0;
                        break;
                    case 75:
                        latchValue = 23.0;
                        break;
                    case 80:
                        latchValue = 24.0;
                        break;
                    case 85:
                        latchValue = 25.0;
                        break;
                    case 90:
                        latchValue = 26.0;
                        break;
                    case 95:
                        latchValue = 27.0;
                        break;
                    case 100:
                        latchValue = 28.0;
                        break;
                    case 105:
                        latchValue = 29.0;
                        break;
                    case 110:
                        latchValue = 30.0;
                        break;
                    case 115:
                        latchValue = 31.0;
                        break;
                    // On microwave modules, any unlisted value throws, including negative values.
                    default:
                        throw new Exception("bad atten value in MxgAdjustmentDriver.SetAtten");
                }
            }
            else
            {
                latchName = "RF: ATTEN";
                switch (atten_dB)
                {
                    case 0:
                        latchValue = 255.0;
                        break;
                    case 5:
                        latchValue = 253.0;
                        break;
                    case 10:
                        latchValue = 125.0;
                        break;
                    case 15:
                        latchValue = 249.0;
                        break;
                    case 20:
                        latchValue = 121.0;
                        break;
                    case 25:
                        latchValue = 185.0;
                        break;
                    case 30:
                        latchValue = 57.0;
                        break;
                    case 35:
                        latchValue = 233.0;
                        break;
                    case 40:
                        latchValue = 105.0;
                        break;
                    case 45:
                        latchValue = 169.0;
                        break;
                    case 50:
                        latchValue = 41.0;
                        break;
                    case 55:
                        latchValue = 217.0;
                        break;
                    case 60:
                        latchValue = 89.0;
                        break;
                    case 65:
                        latchValue = 153.0;
                        break;
                    case 70:
                        latchValue = 25.0;
                        break;
                    case 75:
                        latchValue = 201.0;
                        break;
                    case 80:
                        latchValue = 73.0;
                        break;
                    case 85:
                        latchValue = 137.0;
                        break;
                    case 90:
                        latchValue = 9.0;
                        break;
                    case 95:
                        latchValue = 209.0;
                        break;
                    case 100:
                        latchValue = 81.0;
                        break;
                    case 105:
                        latchValue = 145.0;
                        break;
                    case 110:
                        latchValue = 17.0;
                        break;
                    case 115:
                        latchValue = 193.0;
                        break;
                    case 120:
                        latchValue = 65.0;
                        break;
                    case 125:
                        latchValue = 129.0;
                        break;
                    case 130:
                        latchValue = 1.0;
                        break;
                    default:
                        // On RF modules, any negative value maps to a single fixed latch value; a
                        // positive value not in the table throws.
                        if (atten_dB < 0)
                            latchValue = 254.0;
                        else
                            throw new Exception("bad atten value in MxgAdjustmentDriver.SetAtten");
                        break;
                }
            }
            // Goes through WriteLatch, so the attenuator latch select is skipped when it was the
            // last latch selected.
            this.WriteLatch(latchName, latchValue);
        }
        #endregion Methods - Misc

        #region Methods - Device Info/Reset/Preset (Base)
        ///<summary>
        /// 
        /// </summary>
        public override void Reset()
        {
            // Clears the cached ABUS node after the base reset, so the next ReadAbus selects its
            // node again and waits the minimum settling delay.
            base.Reset();
            mAbusNode = "";
        }

        /// <summary>
        /// 
        /// </summary>
        public override void PowerOnPreset()
        {
            // Saves the caller's timeout so it can be restored on both the success and the failure
            // path.
            int tempTimeOut = TimeOut_ms;
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Presetting DUT ...", 30);
            // The short 500 timeout bounds each command sent while the instrument is presetting
            // and each poll in the reconnect loop below.
            TimeOut_ms = 500;  //first one will timeout because passport cancel is issued during this command execution.
            WriteDevice("SYST:PON:TYPE PRESET");
            WriteDevice("SYST:PRES:TYPE NORMAL");
            WriteDevice("SERV:PRODUCTION:PUP");
            mAbusNode = "";

            //Sleep for a hardcoded time and wait for the points to reset.
            bool connectionGood = false;
            // The start time is taken before the 10000 sleep, so that sleep counts against the
            // 120000 ms limit checked in the loop.
            DateTime startTime = DateTime.Now;

            MiscUtils.sleep(10000);
            // Polls "*OPC?" until a query succeeds. Every exception from the query is swallowed
            // and the loop tries again at once.
            while (!connectionGood)
            {
                try
                {
                    QueryDevice("*OPC?");
                    connectionGood = true;
                }
                catch
                {
                }
                // After more than 120000 ms since the start, the loop logs the failure, restores
                // the timeout and throws.
                if ((DateTime.Now - startTime).TotalMilliseconds > 120000)
                {
                    string msg = "Error during DUT Power On Preset.  Failed to reestablish connection to DUT.";
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, msg);
                    TimeOut_ms = tempTimeOut;
                    throw new Exception(msg);
                }
            }
            // After the connection comes back, waits a further 3000 before restoring the timeout
            // and returning.
            MiscUtils.sleep(3000); //sleep for buffer.          
            TimeOut_ms = tempTimeOut;
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "DUT Preset");
        }
        #endregion Methods - Device Info/Reset/Preset (Base)

        #region Methods - Card Header Info

        ///<summary>
        /// Access to the RF module part number.
        ///</summary>
        public string ModulePartNumber(MxgBoardNameEnum moduleName)
        {
            // Header accessors share one scheme: map the enum to a card ID, fetch that card's
            // comma-separated header, and return one field. Field 0 is used by ModuleHwid, 1 by
            // this method, 2 by ModuleSerialNumber, 3 by ModuleVuf and 4 by ModuleOfRev.
            string moduleID = LookupModuleCardID(moduleName);
            string[] retStrArray;
            retStrArray = ReturnModuleHeaderInfo(moduleID);
            // Indexing happens outside ReturnModuleHeaderInfo's try block, so a header with fewer
            // fields throws IndexOutOfRangeException here.
            return retStrArray[1];
        }

        ///<summary>
        /// Access to the RF module seral number.
        ///</summary>
        public string ModuleSerialNumber(MxgBoardNameEnum moduleName)
        {
            string moduleID = LookupModuleCardID(moduleName);
            string[] retStrArray;
            retStrArray = ReturnModuleHeaderInfo(moduleID);
            return retStrArray[2];
        }

        ///<summary>
        /// Access to the RF module vector upconvertor frequency number.
        ///</summary>
        public string ModuleVuf(MxgBoardNameEnum moduleName)
        {
            string moduleID = LookupModuleCardID(moduleName);
            string[] retStrArray;
            retStrArray = ReturnModuleHeaderInfo(moduleID);
            return retStrArray[3];
        }

        ///<summary>
        /// Access to hardware ID information
        ///</summary>
        public string ModuleHwid(MxgBoardNameEnum moduleName)
        {
            string moduleID = LookupModuleCardID(moduleName);
            string[] retStrArray;
            retStrArray = ReturnModuleHeaderInfo(moduleID);
            return retStrArray[0];
        }

        ///<summary>
        /// Access to Orginal revision information
        ///</summary>
        public string ModuleOfRev(MxgBoardNameEnum moduleName)
        {
            string moduleID = LookupModuleCardID(moduleName);
            string[] retStrArray;
            retStrArray = ReturnModuleHeaderInfo(moduleID);
            return retStrArray[4];
        }
        #endregion Methods - Card Header Info

        #region attributes - added for MDGs

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double AlcLevel_dBm
        {
            // Queries the level straight into the cached field through the out overload and
            // returns it.
            get { QueryDevice(":POW:ALC:LEV?", out mAlcLevel_dBm); return mAlcLevel_dBm; }
            // Caches the value, turns on attenuator hold (which sends auto 0), then writes the
            // level in dBm. The hold is turned on before every level write.
            set { mAlcLevel_dBm = value; AttenHoldState = true; WriteDevice(string.Format(CultureInfo.InvariantCulture, ":POW:ALC:LEV {0} dBm", mAlcLevel_dBm)); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double AttenLevel_dB
        {
            get { QueryDevice(":POW:ATT?", out mAttenLevel_dB); return mAttenLevel_dB; }
            // Same order as the ALC setter: cache, hold the attenuator, then write the value in
            // dB.
            set { mAttenLevel_dB = value; AttenHoldState = true; WriteDevice(string.Format(CultureInfo.InvariantCulture, ":POW:ATT {0} DB", mAttenLevel_dB)); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DigModSourceEnum DigModSource
        {
            get { return mDigModSource; }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IQAutoAttenConfigEnum IQAutoAttenConfiguration
        {
            get { return mIqAutoAttenConfiguration; }
            // The enum value is sent as its member name through Convert.ToString. The cache is
            // updated only after the write returns.
            set { WriteDevice("dm:mod:att:ext " + Convert.ToString(value)); mIqAutoAttenConfiguration = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double IQExtInputRms
        {
            get
            {
                // Compares against the cached configuration and sends IQ only when the cache
                // differs.
                if (mIqAutoAttenConfiguration != IQAutoAttenConfigEnum.IQ)
                    IQAutoAttenConfiguration = IQAutoAttenConfigEnum.IQ;

                // The measure command is sent twice with a 500 ms pause between, and then the
                // level is queried and parsed as a double.
                WriteDevice("dm:mod:att:ext:lev:meas");
                MiscUtils.sleep(500);
                WriteDevice("dm:mod:att:ext:lev:meas");
                WriteDevice("dm:mod:att:ext:lev?");

                return Convert.ToDouble(ReadDevice(), CultureInfo.InvariantCulture);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double AttenTripPoint
        {
            get
            {
                // Read fresh on every access; GetVernier depends on this for its trip-relative
                // levels.
                WriteDevice("DIAGnostic:BLOCk:ATTenuation:TRIP?");
                return Convert.ToDouble(ReadDevice(), CultureInfo.InvariantCulture);
            }
        }
        #endregion attributes - added for MDGs

        #region Methods-New Methods

        /// <summary>
        /// Method allow you to query the source and check if the waveform in the memory.
        /// </summary>
        /// <returns>True/False</returns>
        public bool IsWaveformInMemory(string waveformName)
        {
            //  :MEM:SIZE? "TestWave2"
            int returned = 0;
            string retString = "";
            string fullSrcString = "MEM:SIZE? \"";
            fullSrcString += waveformName;
            fullSrcString += "\"";
            // The waveform name is sent in double quotes. The reply must be an integer, or
            // Convert.ToInt32 throws.
            retString = QueryDevice(fullSrcString);
            returned = Convert.ToInt32(retString);
            // Only -1 means the waveform is absent; any other integer, including 0, counts as
            // present.
            if (returned == -1)
                return false;
            else
                return true;
        }

        ///<summary>
        ///Method allow you to load an arb waveform into BBG memory for playback.
        ///</summary>
        public void LoadArbWaveform(string WaveformName)
        {
            string fullSrcString = null;
            // The exact name "NONE" selects the generated test waveform instead of a named file;
            // any other name is sent in double quotes.
            if (WaveformName == "NONE")
            {
                fullSrcString = ":RAD:ARB:GEN:TEST:WAV";
                WriteDevice(fullSrcString);
            }
            else
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Load selected Arb waveform into BBG memory for playback.");
                fullSrcString = ":RAD:ARB:WAV ";
                fullSrcString += "\"";
                fullSrcString += WaveformName;
                fullSrcString += "\"";
                WriteDevice(fullSrcString);
            }
        }
        /// <summary>
        /// This method allow you to reset phase on test signal when source is using BBG ARB playback.
        /// </summary>
        public void BaseBandFreqOffsetPhaseReset()
        {
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, "Resets baseband frequency offset phase");
            // Issues the reset as a single command with no completion wait.
            WriteDevice(":RAD:ARB:BAS:FREQ:OFFSET:PHAS:RES");
        }
        #endregion Methods-New Methods

        #region Methods - Device Model specific

        /// <summary>
        /// 
        /// </summary>
        string[] ReturnModuleHeaderInfo(string cardID)
        {
            try
            {
                // Queries the card's header, strips surrounding double quotes and splits on
                // commas. For example, "\"a,b,c\"" gives three fields.
                string returnString = QueryDevice("serv:prod:card:data? \"" + cardID + "\"");
                returnString = returnString.Trim('"');
                return returnString.Split(',');
            }
            catch
            {
                // Any failure in the query or the parsing is replaced by one exception naming the
                // card, and the original exception is not attached.
                throw new Exception("problem during read of \"" + cardID + "\" header info.");
            }

        }

        /// <summary>
        /// 
        /// </summary>
        string LookupModuleCardID(MxgBoardNameEnum moduleName)
        {
            string cardID;
            // Maps the three known board enums to their card ID strings; any other value throws.
            switch (moduleName)
            {
                case MxgBoardNameEnum.RF:
                    cardID = "RF";
                    break;
                case MxgBoardNameEnum.BB:
                    cardID = "BB";
                    break;
                case MxgBoardNameEnum.MW:
                    cardID = "MW";
                    break;
                default:
                    throw new Exception("No Case for " + moduleName + " in \"ModuleCardIDLookup\"");
            }
            return cardID;
        }

        /// <summary>
        /// 
        /// </summary>
        bool CheckCalArrayExist(string calArrayName)
        {
            // Loads the name-to-size cache on first use. An empty cache triggers a reload on every
            // call, and a reload adds names again.
            if (mCalArrays.Count == 0)
                GetCalArrayNames();
            return mCalArrays.ContainsKey(calArrayName);
        }

        /// <summary>
        /// 
        /// </summary>
        bool CheckCalArrayElementExist(string calArrayName, int element)
        {
            // Negative indexes are rejected before the cache is consulted.
            if (element < 0)
                return false;

            if (mCalArrays.Count == 0)
                GetCalArrayNames();

            // Valid indexes satisfy index + 1 <= size. This indexes the cache directly, so callers
            // must first confirm the name exists.
            return element + 1 <= mCalArrays[calArrayName];
        }

        /// <summary>
        /// 
        /// </summary>
        private void GetCalArrayNames()
        {

            // Reads the array count, then starts the list, then repeats the list query once per
            // array, taking each reply as the next name.
            WriteDevice("SERV:PROD:CAL:COUNT?");
            int caCount = Convert.ToInt32(ReadDevice());

            WriteDevice("SERV:PROD:CAL:LIST");
            for (int x = 0; x < caCount; x++)
            {
                WriteDevice("SERV:PROD:CAL:LIST?");
                string calArrayName = ReadDevice();

                // Queries each array's size by name in single quotes and stores it. Dictionary.Add
                // throws if a name is already present.
                WriteDevice("SERV:PROD:CAL:SIZE? '" + calArrayName + "'");
                int size = Convert.ToInt32(ReadDevice());

                mCalArrays.Add(calArrayName, size);
            }
        }


        /// <summary>
        /// This method allows the user to write SCPI defined Arbitrary Block.
        /// </summary>
        /// <param name="scpiCommand">This is the write SCPI command with an ommited size number.</param>
        /// <param name="data">Byte array of data</param>
        public void WriteScpiBlock(string scpiCommand, byte[] data, bool flushAndEnd)
        {
            ASCIIEncoding encoder = new ASCIIEncoding();
            // count is the number of decimal digits in the data length. For example, 1500 bytes
            // gives count 4 and the header " #41500".
            int count = data.Length.ToString(CultureInfo.InvariantCulture).Length;

            byte[] finalData;
            if (flushAndEnd)
            {
                // The buffer holds the command, the 3 characters for space, '#' and the digit
                // count, the length digits, the data, and one newline when flushAndEnd is set. For
                // a 1-character command and 1500 bytes that is 1+3+4+1500+1 = 1509.
                finalData = new byte[scpiCommand.Length + 3 + count + data.Length + 1]; // 3 is "<space>#<number of digits>", 1 is for newline
                finalData[finalData.Length - 1] = Convert.ToByte('\n');
            }
            else
                finalData = new byte[scpiCommand.Length + 3 + count + data.Length]; // 3 is "<space>#<number of digits>", 1 is for newline

            // Add the Arb block header to the scpi command.
            scpiCommand += String.Format(" #{0}{1}", count, data.Length);

            // The ASCII-encoded command and header fill the front of the buffer. The data starts
            // right after them because scpiCommand has had the header appended at this point.
            encoder.GetBytes(scpiCommand).CopyTo(finalData, 0);
            data.CopyTo(finalData, scpiCommand.Length);
            // The whole block goes out in one raw write through DirectIO.
            DirectIO.WriteBytes(finalData);
        }

        /// <summary>
        /// This method allows the user to read SCPI defined Arbitrary Block. Intended for use with instruments that
        /// support reading data through SCPI commands.
        /// After this method, the user should used the port parameters to know the number of bytes that are being read and
        /// read returned data from the port.
        /// </summary>
        public virtual byte[] ReadScpiBlock()
        {
            ASCIIEncoding encoder = new ASCIIEncoding();
            // Reads two bytes: the '#' marker and a single digit giving how many length digits
            // follow. Any other first byte throws.
            byte[] readData = DirectIO.ReadBytes(2);
            if (readData[0] != '#')
            {
                throw new Exception("Block data read not recognized.");
            }
            int i = Convert.ToInt32(encoder.GetString(readData, 1, 1));
            readData = DirectIO.ReadBytes(i);
            // Parses the length digits. For example, "#41500" reads "1500", so 1501 bytes are then
            // read.
            int numBytesToFollow = Convert.ToInt32(encoder.GetString(readData, 0, i));
            // Reads one byte beyond the declared length, and only the declared bytes are copied
            // into the result.
            readData = DirectIO.ReadBytes(numBytesToFollow + 1);

            byte[] waveformData = new byte[numBytesToFollow];
            Array.Copy(readData, waveformData, numBytesToFollow);

            return waveformData;
        }


        /// <summary>
        /// Writes the double value to the latch seletected.
        /// Unlike the WriteLatch for PSG, this version does no VECT boardLatch selection.
        /// </summary>
        public void WriteHermesLatch(string latchName, double value)
        {
            // Picks the target component from the full name: an FX prefix naming the test register
            // or slot ID selects UONE, any other FX prefix selects BBFX, and every other name
            // selects BBSX.
            if (latchName.StartsWith("FX"))
                if (latchName.Contains("U1_TEST_REG") || latchName.Contains("FX_SLOTID"))
                    WriteDevice(":diag:ext:comp:type UONE");
                else
                    WriteDevice(":diag:ext:comp:type BBFX");
            else
                WriteDevice(":diag:ext:comp:type BBSX");

            // The table key is the text two characters past the first colon; for example, "FX:
            // FX_SLOTID" gives "FX_SLOTID". With no colon, IndexOf gives -1 and the key starts at
            // the second character.
            string shortName = latchName.Substring(latchName.IndexOf(':') + 2);
            // The value is cast to uint and written as eight uppercase hex digits; for example,
            // 255 becomes "000000FF".
            string writeString = string.Format("diag:ext:latch \"{0}\", \"{1:X8}\"",
                getHermesLatchAddress(shortName), (uint)value);

            WriteDevice(writeString);
        }



        /// <summary>
        /// Not supported; does nothing.
        ///  Note: This methods should not be used in converted test case or mdgs
        /// </summary>
        public void WriteHermesLatch(string latchName, double value, string registerMap)
        {
        }


        /// <summary>
        /// Reads the double value from the latch selected.
        /// Unlike the ReadLatch for PSG, this version does no VECT boardLatch selection.
        /// </summary>
        public double ReadHermesLatch(string latchName)
        {
            // Uses the same component selection and table key rules as WriteHermesLatch.
            if (latchName.StartsWith("FX"))
                if (latchName.Contains("U1_TEST_REG") || latchName.Contains("FX_SLOTID"))
                    WriteDevice(":diag:ext:comp:type UONE");
                else
                    WriteDevice(":diag:ext:comp:type BBFX");
            else
                WriteDevice(":diag:ext:comp:type BBSX");

            string shortName = latchName.Substring(latchName.IndexOf(':') + 2);
            string writeString = string.Format("diag:ext:latch? \"{0}\"", getHermesLatchAddress(shortName));
            // The reply is parsed as hex. For example, "000000FF" returns 255.
            string readString = QueryDevice(writeString);
            double retVal;
            try
            {
                // The reply is parsed as hex. A reply that cannot be parsed is logged and the
                // exception passed on.
                retVal = uint.Parse(readString, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Any, "Exception occurred while reading a Hermes latch.");
                throw;
            }

            return retVal;
        }


        /// <summary>
        /// Not supported; always returns 0.
        /// Note: This methods should not be used in converted test case or mdgs
        /// </summary>
        public double ReadHermesLatch(string latchName, string registerMap)
        {
            return 0;
        }

        /// <summary>
        /// Writes the target FPGA with the image at the file path specified.
        /// </summary>
        public void programHermesFpga(int position, string filename)
        {
            // Only positions 1 and 2 are accepted: 1 selects BBFX and 2 selects BBSX before the
            // file path is sent in double quotes.
            if (position < 1 || position > 2)
                throw new ArgumentOutOfRangeException("position", "Needs to be either '1' or '2'");

            if (position == 1)
                WriteDevice(":diag:ext:comp:type BBFX");
            else if (position == 2)
                WriteDevice(":diag:ext:comp:type BBSX");

            WriteDevice(":diag:ext:comp:fpga \"" + filename + "\"");
        }

        /// <summary>
        /// Writes the target FPGA with the image at the file path specified.
        /// </summary>
        public void programHermesFpga(int position, byte[] fpgaImage)
        {
            // Unlike the file overload, this one does not validate the position: 1 selects BBFX
            // and any other value selects BBSX.
            if (position == 1)
                WriteDevice(":diag:ext:comp:type BBFX");
            else
                WriteDevice(":diag:ext:comp:type BBSX");

            // Sends the image as a length-prefixed block ending in a newline, built by
            // WriteScpiBlock.
            WriteScpiBlock(":diag:ext:comp:boot", fpgaImage, true);
        }

        /// <summary>
        /// Method to map the input latch to its dispatch table value.
        /// </summary>
        /// <param name="latch"></param>
        /// <returns></returns>
        private string getHermesLatchAddress(string latch)
        {
            // Builds the table on the first lookup.
            if (mHermesLatches.Count == 0)
                initializeHermesLatches();
            string hexAddress;
            try
            {
                // An unknown key throws from the dictionary indexer; the exception is logged and
                // passed on, so no write or read goes ahead.
                hexAddress = mHermesLatches[latch];
            }
            catch
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Any, "Exception occurred retrieving the Hermes latch address!  Latch probably is not defined.");
                // An unknown latch name is logged and the exception passed on, so no write or
                // read goes ahead.
                throw;
            }
            return hexAddress;
        }

        /// <summary>
        /// Cal array name to element count. Filled by GetCalArrayNames, updated by SetCalArraySize,
        /// and read by the existence checks in WriteCal and ReadCal.
        /// </summary>
        Dictionary<string, int> mCalArrays = new Dictionary<string, int>();
        /// <summary>
        /// External latch name to hex address text, filled on first lookup and used as the address
        /// in the external latch commands.
        /// </summary>
        Dictionary<string, string> mHermesLatches = new Dictionary<string, string>();

        /// <summary>
        /// This function should load the 'hermesLatches' dictionary with 'all' the known latches for Hermes.
        /// </summary>
        private void initializeHermesLatches()
        {
            // Adds every name-to-address pair in sequence. Dictionary.Add throws if a key repeats,
            // while different names may share an address value.
            mHermesLatches.Add("FX_FPGA_VERSION", "100");
            mHermesLatches.Add("FX_FPGA_VERSION_STAMP", "108");
            mHermesLatches.Add("FX_FPGA_VERSION_SUMCHK", "110");
            mHermesLatches.Add("FX_RESET_CNTRL", "118");
            mHermesLatches.Add("FX_USE_BITSLIP", "138");
            mHermesLatches.Add("FX_SAP", "140");
            mHermesLatches.Add("FX_SERDES_RESET_L", "120");
            mHermesLatches.Add("FX_SYNC_RESET", "158");
            mHermesLatches.Add("FX_TRAIN_PAT[31:0]", "128");
            mHermesLatches.Add("FX_TRAIN_PAT[43:32]", "130");
            mHermesLatches.Add("FX_AUX_RESET", "260");
            mHermesLatches.Add("FX_STR_FIFO_RESET", "268");
            mHermesLatches.Add("FX_BB_EVEN_L_ODD_H", "178");
            mHermesLatches.Add("FX_BTBRX_STATUS", "200");
            mHermesLatches.Add("FX_FROMSX1_STATUS", "208");
            mHermesLatches.Add("FX_FROMSX2_STATUS", "210");
            mHermesLatches.Add("FX_SAUX_STATUS", "218");
            mHermesLatches.Add("FX_RMB0_STATUS", "220");
            mHermesLatches.Add("FX_RMB1_STATUS", "228");
            mHermesLatches.Add("FX_FIFO_SELECT", "170");
            mHermesLatches.Add("FX_LP_SELECT", "278");
            mHermesLatches.Add("FX_LP1_RESET_N", "2C0");
            mHermesLatches.Add("FX_LP2_RESET_N", "2C8");
            mHermesLatches.Add("FX_LP1_TRANSFER_SIZE", "2A0");
            mHermesLatches.Add("FX_LP2_TRANSFER_SIZE", "2A8");
            mHermesLatches.Add("FX_LP1_LP_RESET_N", "2B0");
            mHermesLatches.Add("FX_LP2_LP_RESET_N", "2B8");
            mHermesLatches.Add("FX_LP1_TX_CLEAR", "230");
            mHermesLatches.Add("FX_LP1_RX_CLEAR", "238");
            mHermesLatches.Add("FX_LP2_TX_CLEAR", "248");
            mHermesLatches.Add("FX_LP2_RX_CLEAR", "250");
            mHermesLatches.Add("FX_LP1_TRANSFER_STATUS", "240");
            mHermesLatches.Add("FX_LP2_TRANSFER_STATUS", "258");
            mHermesLatches.Add("FX_TS_FLAG", "2E0");
            mHermesLatches.Add("FX_TS_IRQ", "2E8");
            mHermesLatches.Add("FX_SPI1_I", "290");
            mHermesLatches.Add("FX_SPI2_I", "298");
            mHermesLatches.Add("FX_SYNC_REF10_CTRL", "280");
            mHermesLatches.Add("FX_SYNC_REF10_STATUS", "288");
            mHermesLatches.Add("FX_TO_SX1_SEL", "180");
            mHermesLatches.Add("FX_TO_SX2_SEL", "188");
            mHermesLatches.Add("FX_TO_BB1_SEL", "190");
            mHermesLatches.Add("FX_TO_BB2_SEL", "198");
            mHermesLatches.Add("FX_TO_DRAM_P1_SEL", "1A0");
            mHermesLatches.Add("FX_TO_DRAM_P3_SEL", "1A8");
            mHermesLatches.Add("FX_TO_HOST_SEL", "1B0");
            mHermesLatches.Add("FX_HOST_FIFO_SEL", "4E0");
            mHermesLatches.Add("FX_HOST_FIFO_STATUS", "4E8");
            mHermesLatches.Add("FX_TO_ADJ_SEL", "1F8");
            mHermesLatches.Add("FX_DRQ_IC_BB1_SEL", "1B8");
            mHermesLatches.Add("FX_DRQ_IC_BB2_SEL", "1C0");
            mHermesLatches.Add("FX_DRQ_SX1_SEL", "1C8");
            mHermesLatches.Add("FX_DRQ_SX2_SEL", "1D0");
            mHermesLatches.Add("FX_DRQ_DRAM2_SEL", "1D8");
            mHermesLatches.Add("FX_DRQ_DRAM3_SEL", "1E0");
            mHermesLatches.Add("FX_DRQ_HOST_SEL", "1E8");
            mHermesLatches.Add("FX_DRQ_ADJ_SEL", "1F0");
            mHermesLatches.Add("FX_PM1_HOLDOFF", "300");
            mHermesLatches.Add("FX_PM1_MODE", "308");
            mHermesLatches.Add("FX_PM1_N", "310");
            mHermesLatches.Add("FX_PM1_THRESHOLD", "318");
            mHermesLatches.Add("FX_PM1_TRIG_DELAY", "320");
            mHermesLatches.Add("FX_PM1_COUNT[31:0]", "630");
            mHermesLatches.Add("FX_PM1_COUNT[39:32]", "638");
            mHermesLatches.Add("FX_PM1_LATCHED_COUNT_OUT[31:0]", "328");
            mHermesLatches.Add("FX_PM1_LATCHED_COUNT_OUT[38:32]", "348");
            mHermesLatches.Add("FX_PM1_LATCHED_PEAK_OUT", "600");
            mHermesLatches.Add("FX_PM1_IMM_IQ", "338");
            mHermesLatches.Add("FX_PM1_POWER_IN", "340");
            mHermesLatches.Add("FX_PM1_LATCHED_POWER_OUT[31:0]", "610");
            mHermesLatches.Add("FX_PM1_LATCHED_POWER_OUT[39:32]", "618");
            mHermesLatches.Add("FX_PM2_HOLDOFF", "360");
            mHermesLatches.Add("FX_PM2_MODE", "368");
            mHermesLatches.Add("FX_PM2_N", "370");
            mHermesLatches.Add("FX_PM2_THRESHOLD", "378");
            mHermesLatches.Add("FX_PM2_TRIG_DELAY", "380");
            mHermesLatches.Add("FX_PM2_COUNT[31:0]", "640");
            mHermesLatches.Add("FX_PM2_COUNT[39:32]", "648");
            mHermesLatches.Add("FX_PM2_LATCHED_COUNT_OUT[31:0]", "388");
            mHermesLatches.Add("FX_PM2_LATCHED_COUNT_OUT[38:32]", "3a8");
            mHermesLatches.Add("FX_PM2_LATCHED_PEAK_OUT", "608");
            mHermesLatches.Add("FX_PM2_IMM_IQ", "398");
            mHermesLatches.Add("FX_PM2_POWER_IN", "3A0");
            mHermesLatches.Add("FX_PM2_LATCHED_POWER_OUT[31:0]", "620");
            mHermesLatches.Add("FX_PM2_LATCHED_POWER_OUT[39:32]", "628");
            mHermesLatches.Add("FX_PM_REVISION", "350");
            mHermesLatches.Add("FX_PM1_SEL", "3B0");
            mHermesLatches.Add("FX_PM2_SEL", "3B8");
            mHermesLatches.Add("FX_DIAG_LATCH", "458");
            mHermesLatches.Add("FX_FROMSX1_DATA[31:0]", "470");
            mHermesLatches.Add("FX_FROMSX1_DATA[43:32]", "478");
            mHermesLatches.Add("FX_FROMSX2_DATA[31:0]", "480");
            mHermesLatches.Add("FX_FROMSX2_DATA[43:32]", "488");
            mHermesLatches.Add("FX_BTBRX_DATA[31:0]", "490");
            mHermesLatches.Add("FX_BTBRX_DATA[43:32]", "498");
            mHermesLatches.Add("FX_SAUX2_DATA[31:0]", "4A0");
            mHermesLatches.Add("FX_SAUX2_DATA[35:32]", "4A8");
            mHermesLatches.Add("FX_SAUX3_DATA[31:0]", "4B0");
            mHermesLatches.Add("FX_RMB0_DATA[31:0]", "4C0");
            mHermesLatches.Add("FX_RMB0_DATA[35:32]", "4C8");
            mHermesLatches.Add("FX_RMB1_DATA[31:0]", "4D0");
            mHermesLatches.Add("FX_RMB1_DATA[35:32]", "4D8");
            mHermesLatches.Add("FX_capture_count", "3F0");
            mHermesLatches.Add("FX_TRIG_DIAG", "3E0");
            mHermesLatches.Add("FX_MARK_DIAG", "3E8");
            mHermesLatches.Add("FX_FBI_DIAG", "3F8");
            mHermesLatches.Add("FX_FBI_CH0_BITSLIP", "568");
            mHermesLatches.Add("FX_FBI_CH1_BITSLIP", "570");
            mHermesLatches.Add("FX_DCM_STATUS[2:0]", "5D8");
            mHermesLatches.Add("FX_SLOTID", "5C");
            mHermesLatches.Add("U1_TEST_REG", "40");
            mHermesLatches.Add("FX_PPC_RESET", "5E0");
            mHermesLatches.Add("FX_PPC_ADDR", "5E8");
            mHermesLatches.Add("FX_PPC_DATA_W", "5F0");
            mHermesLatches.Add("FX_PPC_DATA_R", "5F8");
            mHermesLatches.Add("FX_TEST_RESET_L", "3C0");
            mHermesLatches.Add("FX_TEST_START", "3C8");
            mHermesLatches.Add("FX_TEST_MODE", "3D0");
            mHermesLatches.Add("FX_TEST_DONE", "3D8");
            mHermesLatches.Add("FX_DRAM2_ERR[31:0]", "500");
            mHermesLatches.Add("FX_DRAM2_ERR[35:32]", "508");
            mHermesLatches.Add("FX_DRAM3_ERR[31:0]", "510");
            mHermesLatches.Add("FX_FROMSX1_ERR[31:0]", "518");
            mHermesLatches.Add("FX_FROMSX1_ERR[43:32]", "520");
            mHermesLatches.Add("FX_FROMSX2_ERR[31:0]", "528");
            mHermesLatches.Add("FX_FROMSX2_ERR[43:32]", "530");
            mHermesLatches.Add("FX_RMB0_ERR[31:0]", "538");
            mHermesLatches.Add("FX_RMB0_ERR[35:32]", "540");
            mHermesLatches.Add("FX_RMB1_ERR[31:0]", "548");
            mHermesLatches.Add("FX_RMB1_ERR[35:32]", "550");
            mHermesLatches.Add("FX_BTBRX_ERR[31:0]", "558");
            mHermesLatches.Add("FX_BTBRX_ERR[43:32]", "560");
            mHermesLatches.Add("FX_DYNAMIC_CHECK", "4B8");
            mHermesLatches.Add("FX_DELAY_ADJUST_SEL[2:0]", "578");
            mHermesLatches.Add("FX_DELAY_ADJUST[0]", "580");
            mHermesLatches.Add("FX_DELAY_ADJUST[1]", "588");
            mHermesLatches.Add("FX_DELAY_ADJUST[2]", "590");
            mHermesLatches.Add("FX_DELAY_ADJUST[3]", "598");
            mHermesLatches.Add("FX_DELAY_ADJUST[4]", "5A0");
            mHermesLatches.Add("FX_DELAY_ADJUST[5]", "5A8");
            mHermesLatches.Add("FX_DELAY_ADJUST[6]", "5B0");
            mHermesLatches.Add("FX_DELAY_ADJUST[7]", "5B8");
            mHermesLatches.Add("FX_DELAY_ADJUST[8]", "5C0");
            mHermesLatches.Add("FX_DELAY_ADJUST[9]", "5C8");
            mHermesLatches.Add("FX_DELAY_ADJUST[10]", "5D0");
            mHermesLatches.Add("FX_DIFF[31:0]", "5E0");
            mHermesLatches.Add("FX_DIFF[43:32]", "5E8");
            mHermesLatches.Add("FX_SX_FLAG_SEL[3:0]", "2D0");
            mHermesLatches.Add("FX_APP_SIG_IN", "460");
            mHermesLatches.Add("FX_APP_SIG_OUT", "468");
            mHermesLatches.Add("FX_IO_CLK_COUNT", "160");
            mHermesLatches.Add("FX_USER_CLK_ENABLE", "4F0");
            mHermesLatches.Add("INT_STATUS", "1");
            mHermesLatches.Add("INT_ENABLE", "2");
            mHermesLatches.Add("INT_CLEAR", "3");
            mHermesLatches.Add("STATUS", "4");
            mHermesLatches.Add("FELD_MRK_DELAY", "5");
            mHermesLatches.Add("GASKET_CTRL", "6");
            mHermesLatches.Add("BB_RX_TRAIN_L", "7");
            mHermesLatches.Add("BB_RX_DIAG_DATA_L", "7");
            mHermesLatches.Add("BB_RX_TRAIN_H", "8");
            mHermesLatches.Add("BB_RX_DIAG_DATA_H", "8");
            mHermesLatches.Add("BB_TX_TRAIN_L", "A");
            mHermesLatches.Add("BB_TX_TRAIN_H", "9");
            mHermesLatches.Add("SCRATCH_PAD", "1E");
            mHermesLatches.Add("VERSION", "1F");
            mHermesLatches.Add("NO_OP", "FFFF");
            mHermesLatches.Add("FELD_GATEA", "80");
            mHermesLatches.Add("FELD_GATEB", "81");
            mHermesLatches.Add("FELD_FILT1", "82");
            mHermesLatches.Add("FELD_FILT2", "83");
            mHermesLatches.Add("FELD_FMODE1", "84");
            mHermesLatches.Add("FELD_FMODE2", "85");
            mHermesLatches.Add("FELD_OFDM", "86");
            mHermesLatches.Add("FELD_MODEA", "87");
            mHermesLatches.Add("FELD_MF1A", "88");
            mHermesLatches.Add("FELD_FF1A", "89");
            mHermesLatches.Add("FELD_CF1A", "8A");
            mHermesLatches.Add("FELD_DF1A", "8B");
            mHermesLatches.Add("FELD_MF2A", "8C");
            mHermesLatches.Add("FELD_FF2A", "8D");
            mHermesLatches.Add("FELD_CF2A", "8E");
            mHermesLatches.Add("FELD_DF2A", "8F");
            mHermesLatches.Add("FELD_PNA", "90");
            mHermesLatches.Add("FELD_MTA", "91");
            mHermesLatches.Add("FELD_FTA", "92");
            mHermesLatches.Add("FELD_CTA", "93");
            mHermesLatches.Add("FELD_RTA", "94");
            mHermesLatches.Add("FELD_DTA", "95");
            mHermesLatches.Add("FELD_SQA", "96");
            mHermesLatches.Add("FELD_SIA", "97");
            mHermesLatches.Add("FELD_MAG0A", "98");
            mHermesLatches.Add("FELD_MAG1A", "99");
            mHermesLatches.Add("FELD_DCQ1A", "9A");
            mHermesLatches.Add("FELD_DCI1A", "9B");
            mHermesLatches.Add("FELD_DCQ2A", "9C");
            mHermesLatches.Add("FELD_DCI2A", "9D");
            mHermesLatches.Add("FELD_MODEB", "9E");
            mHermesLatches.Add("FELD_MF1B", "9F");
            mHermesLatches.Add("FELD_FF1B", "A0");
            mHermesLatches.Add("FELD_CF1B", "A1");
            mHermesLatches.Add("FELD_DF1B", "A2");
            mHermesLatches.Add("FELD_MF2B", "A3");
            mHermesLatches.Add("FELD_FF2B", "A4");
            mHermesLatches.Add("FELD_CF2B", "A5");
            mHermesLatches.Add("FELD_DF2B", "A6");
            mHermesLatches.Add("FELD_PNB", "A7");
            mHermesLatches.Add("FELD_MTB", "A8");
            mHermesLatches.Add("FELD_FTB", "A9");
            mHermesLatches.Add("FELD_CTB", "AA");
            mHermesLatches.Add("FELD_RTB", "AB");
            mHermesLatches.Add("FELD_DTB", "AC");
            mHermesLatches.Add("FELD_SQB", "AD");
            mHermesLatches.Add("FELD_SIB", "AE");
            mHermesLatches.Add("FELD_MAG0B", "AF");
            mHermesLatches.Add("FELD_MAG1B", "B0");
            mHermesLatches.Add("FELD_DCQ1B", "B1");
            mHermesLatches.Add("FELD_DCI1B", "B2");
            mHermesLatches.Add("FELD_DCQ2B", "B3");
            mHermesLatches.Add("FELD_DCI2B", "B4");
            mHermesLatches.Add("FELD_MTC", "B5");
            mHermesLatches.Add("FELD_FTC", "B6");
            mHermesLatches.Add("FELD_CTC", "B7");
            mHermesLatches.Add("FELD_RTC", "B8");
            mHermesLatches.Add("FELD_DTC", "B9");
            mHermesLatches.Add("FELD_CLOCK", "BA");
            mHermesLatches.Add("FELD_NOISE/CONFIG", "BB");
            mHermesLatches.Add("FELD_SEED", "BC");
            mHermesLatches.Add("FELD_MARK0", "BD");
            mHermesLatches.Add("FELD_MARK1", "BE");
            mHermesLatches.Add("FELD_TRIG", "BF");
            mHermesLatches.Add("FELD_CorePLL", "C0");
            mHermesLatches.Add("FELD_LvdsPLL", "C1");
            mHermesLatches.Add("FELD_DefaultsPLL", "C2");
            mHermesLatches.Add("FELD_STATUS_OVLD", "C0");
            mHermesLatches.Add("FELD_STATUS_P2B", "C1");
            mHermesLatches.Add("FELD_STATUS_DB", "C2");
            mHermesLatches.Add("FELD_STATUS_TB", "C3");
            mHermesLatches.Add("FELD_STATUS_P1B", "C4");
            mHermesLatches.Add("FELD_STATUS_P2A", "C5");
            mHermesLatches.Add("FELD_STATUS_DA", "C6");
            mHermesLatches.Add("FELD_STATUS_TA", "C7");
            mHermesLatches.Add("FELD_STATUS_P1A", "C8");
            mHermesLatches.Add("FELD_STATUS_FI", "C9");
            mHermesLatches.Add("FELD_STATUS_FO", "CA");
            mHermesLatches.Add("FELD_STATUS_U", "CB");
            mHermesLatches.Add("FELD_STATUS_BC", "CC");
            mHermesLatches.Add("FELD_STATUS_J", "CD");
            mHermesLatches.Add("DIAG_SRAM_TEST", "0B");
            mHermesLatches.Add("DIAG_FELD_TEST", "0C");
            mHermesLatches.Add("DIAG_LP_TEST", "0D");
            mHermesLatches.Add("DIAG_SRAM0_ERR_CNT", "10");
            mHermesLatches.Add("DIAG_SRAM1_ERR_CNT", "11");
            mHermesLatches.Add("DIAG_SRAM2_ERR_CNT", "12");
            mHermesLatches.Add("DIAG_FELD_ERR_CNT", "13");
            mHermesLatches.Add("DIAG_SRAM_WRITE_ADDR", "14");
            mHermesLatches.Add("DIAG_SRAM_WRITE_DATAL", "15");
            mHermesLatches.Add("DIAG_SRAM_WRITE_DATAH", "16");
            mHermesLatches.Add("DIAG_SRAM_WRITE_DATA_UPPER", "17");
            mHermesLatches.Add("DIAG_SRAM_READ_ADDR", "18");
            mHermesLatches.Add("DIAG_SRAM_READ_DATAL", "19");
            mHermesLatches.Add("DIAG_SRAM_READ_DATAH", "1A");
            mHermesLatches.Add("DIAG_SRAM_READ_DATA_UPPER", "1B");
        }

        /// <summary>
        /// Gets or sets the number of user-defined power flatness correction points.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int numUserFlatnessPoints
        {
            get
            {
                // The point count reply is parsed with Convert.ToInt32; the setter sends the count
                // as a plain integer.
                return Convert.ToInt32(QueryDevice(":CORR:FLAT:POIN?"));
            }
            set
            {
                WriteDevice(string.Format(":CORR:FLAT:POIN {0}", value));
            }
        }

        /// <summary>
        /// Gets the frequency for a flatness calibration point in Hertz.
        /// Point numbers range from 1 to maximum.
        /// </summary>
        public double getFlatnessCalFreq(int point)
        {
            // Points are numbered from 1. The reply is in Hz and is returned without conversion.
            return Convert.ToDouble(QueryDevice(string.Format(":CORR:FLAT:FREQ? {0}", point)), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds a user-defined power flatness correction point.
        /// Frequency is in Hertz, and the correction is relative to the uncorrected power in dB.
        /// </summary>
        public void FlatnessCalPair(double freq_hz, double correction_dB)
        {
            // Frequency in Hz and correction in dB are written as one invariant-culture pair; for
            // example, 1e9 and -0.5 send ":CORR:FLAT:PAIR 1000000000,-0.5".
            WriteDevice(string.Format(CultureInfo.InvariantCulture, ":CORR:FLAT:PAIR {0},{1}", freq_hz, correction_dB));
        }

        #endregion Methods - Device Model specific

        #endregion Virtual Methods
    }
}
