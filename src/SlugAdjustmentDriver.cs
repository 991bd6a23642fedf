/*
 * Drives a signal source in a service calibration mode, turning named latches, calibration arrays,
 * analog bus nodes and state flags into service commands sent through the base class I/O. Some
 * latch names map to dedicated commands, while the rest go through a generic integer latch write.
 * Two latch values are cached locally because ReadLatch answers them from fields. Four calibration
 * array names are scaled by 1000 on write and divided back on read, so callers see the same units
 * both ways. Some getters return fields set only by their setters, while others query the
 * instrument on every read.
 */
using System;
using System.Collections.Generic;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using System.Threading;
using System.Globalization;
using Agilent.Etms.MeasurementDrivers.SS.Interfaces;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.Etms.MeasurementDrivers.SS
{
    public class SlugAdjustmentDriver : InstrumentBase, ISlugAdjustment
    {
        /// <summary>
        /// Last bus node read by ReadAbus; a read naming a different node adds an extra switching
        /// query and a longer wait.
        /// </summary>
        string mAbusNode = "";
        /// <summary>
        /// Reusable receive buffer for GetCalRow; it only grows, so it can hold more entries than
        /// the current row length.
        /// </summary>
        List<double> m_buffer = new List<double>();
        
        /// <summary>
        /// Cached *OPT? reply; empty means not yet queried, so OptionPresent asks the instrument
        /// once and reuses the answer.
        /// </summary>
        string mOptionString = "";

        #region Members

        bool FMState = false;
        bool AMState = false;
        bool PMState = false;
        bool PulseModState = false;
        string mCarrierSerialNum = null;
        string mSlugSerialNum = null;
        string mIQVirtualGain;
        string mIQGainImbalance;
        double m_MaxFreqMHz;
        double mFrequency_MHz;
        double mSynthFrequency_MHz;
        double mAmplitude_dBm;
        bool mRFState;
        bool mAlcOpen;
        bool mAttenHoldState;
        bool mDigModState;
        bool mInternalFrequencyReference;
        #endregion

        /// <summary>
        /// Turns off continuous sweeping during construction, so creating the driver already sends
        /// a command to the instrument.
        /// </summary>
        public SlugAdjustmentDriver(IDirectIO directIO) : base(directIO)
        {
            WriteDevice("INIT:CONT OFF");
        }

        #region ISlugAdjustment interface

        public bool AlcHold
        {
            get
            {
                throw new Exception("feature not implemented");
            }
            set
            {
                throw new Exception("feature not implemented");
            }
        }

        public string AlcPowerSearchRef
        {
            get
            {
                throw new Exception("feature not implemented");
            }
            set
            {
                throw new Exception("feature not implemented");
            }
        }

        public double BBFreqOffset
        {
            get
            {
                throw new Exception("feature not implemented");
            }
            set
            {
                // Only the setter works; the value is sent in invariant culture and no local copy
                // is kept.
                WriteDevice("SERVice:PRODuction:CALibrate:SOURce:FREQuency:OFFSet " + value.ToString(CultureInfo.InvariantCulture));   //Online
            }
        }

        public string HWRev
        {
            get
            {
                return (QueryDevice("SERVice:CALibrate:SOURce:HWRevision?"));
            }
        }

        public double Frequency_MHz
        {
            get
            {
                string freqString = QueryDevice("SERVice:CALibrate:SOURce:FREQuency?");
                // The instrument reports Hz, so dividing by 1E6 gives MHz: a reply of 1.5E9
                // returns 1500.
                return Convert.ToDouble(freqString, CultureInfo.InvariantCulture) / 1E6;
            }
            set
            {
                // Converted to Hz before sending, so 2400 MHz becomes 2.4E9. The field is written
                // only after the write succeeds, and the getter ignores it because it always
                // queries.
                double freq_Hz = value * 1E6;
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "SERVice:CALibrate:SOURce:FREQuency {0}", freq_Hz));
                mFrequency_MHz = value;
            }
        }

        public double SynthFrequency_MHz
        {
            get
            {
                return mSynthFrequency_MHz;
            }
            set
            {
                // Unlike Frequency_MHz, the value is sent as given with no Hz conversion, and the
                // getter returns only this cached value.
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "SERVice:CALibrate:SOURce:SFREQuency {0}", value));
                mSynthFrequency_MHz = value;
            }
        }

        public double Amplitude_dBm
        {
            get
            {
                return mAmplitude_dBm;
            }
            set
            {
                // Sent as given in invariant culture; the getter returns the cached value and
                // never queries.
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "SERVice:CALibrate:SOURce:AMPLitude {0}", value));
                mAmplitude_dBm = value;
            }
        }

        public void WriteLatch(string latchName, string value)
        {
            // The string is parsed with the invariant culture and routed through the double
            // overload, so the specially named latches still get their own commands.
            WriteLatch(latchName, Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }

        public void WriteLatch(string latchName, int value)
        {
            // Integer writes always use the generic latch command, even for names the double
            // overload handles specially, and then call OperationComplete.
            WriteDevice(string.Format("SERVice:CALibrate:SOURce:LATCh:WRITe:INTeger \"{0}\",{1}", latchName, value));
            OperationComplete();
        }

        public void WriteLatch(string latchName, double value)
        {
            // Each listed latch name maps to its own service command that takes the value as a
            // decimal; any other name falls through to the generic integer latch write at the end.
            if (latchName == "SRCC ARB_I_DATA")
                WriteDevice("SERVice:CAL:SOURce:ARB:IDATa " + value.ToString(CultureInfo.InvariantCulture));
            else if (latchName == "SRCC ARB_Q_DATA")
                WriteDevice("SERVice:CAL:SOURce:ARB:QDATa " + value.ToString(CultureInfo.InvariantCulture));
            else if (latchName == "SRCC OFFSET_DAC_I")
                WriteDevice("SERVice:CAL:SOURce:IOFFset " + value.ToString(CultureInfo.InvariantCulture));
            else if (latchName == "SRCC OFFSET_DAC_Q")
                WriteDevice("SERVice:CAL:SOURce:QOFFset " + value.ToString(CultureInfo.InvariantCulture));
            else if (latchName == "SRCC FELDSPAR_GAIN_RATIO")
            {
                double iValue = ReadLatch("SRCC OFFSET_DAC_I");
                double qValue = ReadLatch("SRCC OFFSET_DAC_Q");
                WriteDevice("SERVice:CAL:SOURce:IMBalance " + value.ToString(CultureInfo.InvariantCulture));
                WriteLatch("SRCC OFFSET_DAC_I", iValue);
                WriteLatch("SRCC OFFSET_DAC_Q", qValue);
                mIQGainImbalance = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else if (latchName == "SRCC IQ_I_GAIN_DAC")
                WriteDevice("SERVice:CAL:SOURce:DAC:IGAin " + value.ToString(CultureInfo.InvariantCulture));
            else if (latchName == "SRCC IQ_Q_GAIN_DAC")
                WriteDevice("SERVice:CAL:SOURce:DAC:QGAin " + value.ToString(CultureInfo.InvariantCulture));
            else if (latchName == "SRCC VIRTUAL_GAIN")
            {
                WriteDevice("SERVice:CAL:SOURce:VGAin " + value.ToString(CultureInfo.InvariantCulture));
                mIQVirtualGain = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else if (latchName == "SRCC FELDSPAR_I_GAIN")
                WriteDevice("SERVice:CAL:SOURce:FELDspar:IGAin " + value.ToString(CultureInfo.InvariantCulture));
            else if (latchName == "SRCC FELDSPAR_Q_GAIN")
                WriteDevice("SERVice:CAL:SOURce:FELDspar:QGAin " + value.ToString(CultureInfo.InvariantCulture));
            else
            {
                // The cast truncates toward zero, so 3.9 is written as 3 and -2.7 as -2.
                WriteDevice(string.Format("SERVice:CALibrate:SOURce:LATCh:WRITe:INTeger \"{0}\",{1}", latchName, (int) value));
            }
            // Every branch ends here; in the gain ratio branch, the nested WriteLatch calls each
            // run their own OperationComplete as well.
            OperationComplete();
        }


        public void LockLatch(string latchName)
        {
            // Lock and unlock first select the latch by name, and the lock command then acts on
            // that selection, so the two writes must stay in this order.
            WriteDevice(string.Format("serv:prod:latch:select \"{0}\"", latchName));
            WriteDevice("SERV:PROD:LATC:LOCK 1");
        }
        public void UnlockLatch(string latchName)
        {
            WriteDevice(string.Format("serv:prod:latch:select \"{0}\"", latchName));
            WriteDevice("SERV:PROD:LATC:LOCK 0");
        }
        public bool LockLatchState(string latchName)
        {
            WriteDevice(string.Format("serv:prod:latch:select \"{0}\"", latchName));
            // Returns true only when the reply equals "1" exactly; any other reply gives false.
            return (QueryDevice("SERV:PROD:LATC:LOCK?")=="1");
        }


        public double ReadLatch(string latchName)
        {

            string readLatch = "";
            // The gain ratio and virtual gain names are answered from the cached fields rather
            // than the instrument. Every other listed name has its own query, and unknown names
            // use the generic latch query.
            if (latchName == "SRCC ARB_I_DATA")
                readLatch = QueryDevice("SERVice:CAL:SOURce:ARB:IDATa?");
            else if (latchName == "SRCC ARB_Q_DATA")
                readLatch = QueryDevice("SERVice:CAL:SOURce:ARB:QDATa?");
            else if (latchName == "SRCC OFFSET_DAC_I")
                readLatch = QueryDevice("SERVice:CAL:SOURce:IOFFset?");
            else if (latchName == "SRCC OFFSET_DAC_Q")
                readLatch = QueryDevice("SERVice:CAL:SOURce:QOFFset?");
            else if (latchName == "SRCC FELDSPAR_GAIN_RATIO")
                readLatch = mIQGainImbalance;
            else if (latchName == "SRCC VIRTUAL_GAIN")
                readLatch = mIQVirtualGain;
            else if (latchName == "SRCC IQ_I_GAIN_DAC")
                readLatch = QueryDevice("SERVice:CAL:SOURce:DAC:IGAin?");
            else if (latchName == "SRCC IQ_Q_GAIN_DAC")
                readLatch = QueryDevice("SERVice:CAL:SOURce:DAC:QGAin?");
            else if (latchName == "SRCC FELDSPAR_I_GAIN")
                readLatch = QueryDevice("SERVice:CAL:SOURce:FELDspar:IGAin?");
            else if (latchName == "SRCC FELDSPAR_Q_GAIN")
                readLatch = QueryDevice("SERVice:CAL:SOURce:FELDspar:QGAin?");
            else
            {
                string qStr = string.Format("SERVice:CALibrate:SOURce:LATCh? \"{0}\"", latchName);
                readLatch = QueryDevice(qStr);
            }
            // Every reply, cached or queried, is parsed as an invariant-culture double; a
            // non-numeric reply throws here.
            return Convert.ToDouble(readLatch, CultureInfo.InvariantCulture);
        }

        public double ReadAbus(string abusName, int numSamples, double period, double delayMs)
        {
            // Returned as is when the reply cannot be parsed, after the bad reply is logged.
            double retVal = -999;
            int minDelay = 10;

            string read_val;
            if (abusName != mAbusNode)
            {

                // One-sample query with period 0 that switches to the new node; its reply is
                // discarded.
                QueryDevice(string.Format("SERVice:CALibrate:SOURce:ABUS? \"{0}\",{1},{2},1",
                                        abusName, 1, 0));
                // On a node change the wait is at least 10 ms, so delayMs 3 waits 10 ms here but
                // only 3 ms on a repeat read of the same node; delayMs is truncated to whole
                // milliseconds.
                MiscUtils.sleep(Math.Max((int)delayMs, minDelay));
            }
            else
            {
                MiscUtils.sleep((int)delayMs);
            }
            read_val = QueryDevice(string.Format(CultureInfo.InvariantCulture, "SERVice:CALibrate:SOURce:ABUS? \"{0}\",{1},{2},1",
                                    abusName, numSamples, period));
            // Recorded even if parsing fails below, so the next read of this node skips the
            // switching query.
            mAbusNode = abusName;
            try
            {
                retVal = double.Parse(read_val, CultureInfo.InvariantCulture);
            }
            catch
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.ERROR, string.Format("Error: DUT returned {0} from Abus read.  The test was really hoping for a double!", read_val));
            }
            return retVal;
        }

        public void WriteCal(string calArrayName, int index, double value)
        {
            // Four array names are stored at 1000 times the caller's value, so 1.25 is sent as
            // 1250; ReadCal and GetCalRow divide them back.
            if (calArrayName == "SRC_ATTEN_FLATNESS")
            {
                value *= 1000;
            }
            else if (calArrayName == "SRC_NOM_VERNIER_POWER")
            {
                value *= 1000;
            }
            else if ((calArrayName == "SRC_FREQUENCY_INDEX") || (calArrayName == "SRC_IQ_FREQUENCY_INDEX"))
            {
                value *= 1000;
            }
            int maxTries = 10;
            // The counter advances only on a failed write, and a successful write breaks out at
            // once. After the tenth failure the exception is rethrown; before that, each failure
            // is logged and followed by a 1 s pause, so a persistent failure takes about 9 s to
            // surface.
            for (int writeTries = 0; writeTries < maxTries; )
            {
                try
                {
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "SERVice:CALibrate:SOURce:CAL:WRITe \"{0}\",{1},{2}", calArrayName, index, value));
                }
                catch (System.Exception e)
                {
                    writeTries++;
                    if (writeTries >= maxTries) throw e;
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.RESTRICTED, string.Format("Error writing {0} row at {1}.\nAttempt {2} of {3}", calArrayName, index, writeTries, maxTries));
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                break;
            }
        }
        /// <summary>
        /// Writes the whole row in one command as "name",start,v1,v2,... with the same x1000
        /// scaling as WriteCal.
        /// </summary>
        private void WriteCalRow(string calArrayName, int startIndex, List<double> calArrayRow)
        {
            // Same scaling rule as WriteCal, chosen once for the whole row.
            double multiplier = 1;
            if ((calArrayName == "SRC_ATTEN_FLATNESS") || (calArrayName == "SRC_NOM_VERNIER_POWER") ||
                (calArrayName == "SRC_FREQUENCY_INDEX") || (calArrayName == "SRC_IQ_FREQUENCY_INDEX"))
            {
                multiplier = 1000;
            }
            string valueStr = "";
            // Each value gets a leading comma, so values 1 and 2 for SRC_ATTEN_FLATNESS yield
            // ",1000,2000" right after the start index; an empty row sends only the name and the
            // start index.
            foreach (double value in calArrayRow)
            {

                valueStr += "," + (value * multiplier).ToString(CultureInfo.InvariantCulture);
            }
            int maxTries = 10;
            for (int writeTries = 0; writeTries < maxTries; )
            {
                try
                {
                    WriteDevice(string.Format("SERVice:CALibrate:SOURce:CAL:WRITe:ROW \"{0}\",{1}{2}",
                                    calArrayName, startIndex, valueStr));
                    // Both the write and the completion wait sit inside the retry, so a failure in
                    // either resends the whole row.
                    OperationComplete();
                }
                catch (System.Exception e)
                {
                    writeTries++;
                    if (writeTries >= maxTries) throw e;
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.AGGRESSIVE, string.Format("Error writing {0} row at {1}.\nAttempt {2} of {3}", calArrayName, startIndex, writeTries, maxTries));
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            // Logged once after the loop succeeds, with the already scaled values.
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.AGGRESSIVE, "WRITE:ROW " + calArrayName + " " + valueStr);
        }
        public void WriteCalArray(string calArrayName, List<double> calArray)
        {
            // Writes the whole list as a single row starting at index 0.
            WriteCalRow(calArrayName, 0, calArray);
        }

        public void InitAndWriteCalArray(string calArrayName, List<double> calArray, double value)
        {
            // Writes the same value to every index with one command per element; only the list's
            // length is used, not its contents.
            for (int index = 0; index < calArray.Count; index++)
            {
                WriteCal(calArrayName, index, value);
            }
        }

        public void WriteCalArray(string calArrayName, List<List<double>> calArray)
        {
            for (int index = 0; index < calArray.Count; index++)
            {
                // A row's start offset is its row number times that row's own length, so rows of 5
                // start at 0, 5 and 10. The offsets line up with the array only when every row has
                // the same length.
                WriteCalRow(calArrayName, index * calArray[index].Count, calArray[index]);
            }
        }

        public void StoreCalToEeprom()
        {
            WriteDevice("SERVice:CALibrate:SOURce:WRITe:EEPRom:CAL");
        }

        public void StoreCal(string calArrayName)
        {
            // "ALL" sends the store command with -1; any other name is sent unquoted.
            if (calArrayName == "ALL") WriteDevice("SERVice:CALibrate:STORe -1");
            else WriteDevice(string.Format("SERV:CAL:STOR {0}", calArrayName));
        }

        public double ReadCal(string calArrayName, int index)
        {
            string read_val = QueryDevice(string.Format("SERVice:CALibrate:SOURce:CAL? \"{0}\",{1}", calArrayName, 
                                                            index.ToString()));
            // A non-numeric reply throws from double.Parse; the four scaled arrays are then
            // divided by 1000, so 1250 reads back as 1.25.
            double retVal = double.Parse(read_val, CultureInfo.InvariantCulture);
            if (calArrayName == "SRC_ATTEN_FLATNESS")
            {
                retVal = retVal / 1000;
            }
            else if (calArrayName == "SRC_NOM_VERNIER_POWER")
            {
                retVal = retVal / 1000;
            }
            else if ((calArrayName == "SRC_FREQUENCY_INDEX")|| (calArrayName == "SRC_IQ_FREQUENCY_INDEX"))
            {
                retVal = retVal / 1000;
            }
            return retVal;
        }

        /// <summary>
        /// The timeout is raised to 50 s for the row query and then restored, also when the query
        /// throws.
        /// </summary>
        public List<double> GetCalRow(string calArrayName, int start, int length)
        {
            List<double> calArray = new List<double>();
            int myTimeout = TimeOut_ms;
            TimeOut_ms = 50000;
            // The buffer is padded with zeros up to the requested length so the ref query has
            // enough slots. It is never shrunk, so entries left over from an earlier, longer read
            // stay in it but are ignored below.
            int listCount = m_buffer.Count;
            for (; listCount < length; listCount++)
            {
                m_buffer.Add(0.0);
            }
            try
            {
                QueryDevice(string.Format("SERVice:CALibrate:SOURce:CAL:ROW? \"{0}\",{1},{2}", calArrayName, start, length), ref m_buffer);
            }
            finally
            {
                TimeOut_ms = myTimeout;
            }
            // Only the first length entries are copied, each divided by 1000 for the four scaled
            // arrays.
            for (listCount = 0; listCount < length; listCount++)
            {
                double retVal = m_buffer[listCount];
                if (calArrayName == "SRC_ATTEN_FLATNESS")
                {
                    retVal = retVal / 1000;
                }
                else if (calArrayName == "SRC_NOM_VERNIER_POWER")
                {
                    retVal = retVal / 1000;
                }
                else if ((calArrayName == "SRC_FREQUENCY_INDEX") || (calArrayName == "SRC_IQ_FREQUENCY_INDEX"))
                {
                    retVal = retVal / 1000;
                }
                calArray.Add(retVal);
            }
            return calArray; 
        }

        public List<double> GetCalArray(string calArrayName)
        {
            // The array size comes from a separate size query, then the whole array is read as one
            // row.
            List<double> calArray = GetCalRow(calArrayName, 0, GetCalArraySize(calArrayName));
            return calArray;
        }
        public List<List<double>> GetTwoDimCalArray(string calArrayName)
        {
            List<List<double>> calArray = new List<List<double>>();
            // The row length comes from the size of SRC_FREQUENCY_INDEX, whichever array is named.
            // The row count uses integer division, so a size of 23 with rows of 5 gives 4 rows
            // covering 20 entries; a row length of 0 throws DivideByZeroException.
            int rowLength = GetCalArraySize("SRC_FREQUENCY_INDEX");
            int numRows = GetCalArraySize(calArrayName)/rowLength;
            for (int row=0; row<numRows; row++)
            {
                List<double> calArrayRow = GetCalRow(calArrayName, row * rowLength, rowLength);
                calArray.Add(calArrayRow);
            }
            return calArray;
        }

        public void RestoreCalArray(string calArrayName)
        {
            WriteDevice("SERVice:CALibrate:SOURce:CAL:ARRay:RESTore");
        }
        public void RefreshCals()
        {
            WriteDevice("SERVice:CALibrate:SOURce:CAL:REFResh");
        }

        public int GetCalArraySize(string calArrayName)
        {
            string query = string.Format("SERVice:CALibrate:SOURce:CAL:ARRay:SIZE? \"{0}\"", calArrayName);
            string retVal = QueryDevice(query);
            // int.Parse uses the current culture and throws on a reply that is not an integer.
            int nextInt = int.Parse(retVal);
            return nextInt;
        }

        public bool RFState
        {
            get
            {
                return (mRFState);
            }
            set
            {
                // Sent as 1 or 0; the getter reports only this cached value and never queries.
                WriteDevice(string.Format("SERVice:CALibrate:SOURce:RF:STATe {0}", (value ? 1 : 0)));
                mRFState = value;
            }

        }

        public bool AlcOpen
        {
            get
            {
                WriteDevice("SERVice:CALibrate:SOURce:ALC:STATe?");
                // The reply is inverted: "0" means ALC off, so the getter returns true for an open
                // loop, and setting true sends "off".
                mAlcOpen = (ReadDevice() == "0");
                return mAlcOpen;
            }
            set
            {
                WriteDevice("SERVice:CALibrate:SOURce:ALC:STATe " + (value ? "off" : "on"));    
                mAlcOpen = value;
            }
        }

        public bool AttenHoldState
        {
            get
            {
                return (mAttenHoldState);
            }
            set
            {
                WriteDevice(string.Format("SERVice:CALibrate:SOURce:AHOLd:STATe {0}", (value ? 1 : 0)));
                mAttenHoldState = value;
            }
        }

        public bool DigModState
        {
            get
            {
                WriteDevice(":SOURce:RADio:ARB:STATe?");
                // Queries on every read and returns true only for the exact reply "1"; the setter
                // sends on or off.
                mDigModState = (ReadDevice() == "1");
                return mDigModState;

            }
            set
            {
                WriteDevice (":SOURce:RADio:ARB:STATe " + (value ? "on" : "off"));
                mDigModState = value;
            } 
        }
        
        public double MaxFrequency_MHz
        {
            get
            {

                // Option 503 gives 3600 MHz, otherwise 504 gives 3900.1, otherwise 6000. H28 is
                // checked last and overrides any of these with 2800.
                if (OptionPresent("503")) 
                    m_MaxFreqMHz = 3600; 
                else if (OptionPresent("504")) 
                    m_MaxFreqMHz = 3900.10;
                else 
                    m_MaxFreqMHz = 6000;

                if (OptionPresent("H28")) m_MaxFreqMHz = 2800;

                return m_MaxFreqMHz;
            }
        }


        public int AttenStep
        {
            set
            {
                // Both latches are unlocked before writing and locked again afterwards, whichever
                // branch runs.
                UnlockLatch("CRFS OUTPUT_ATTEN_0");
                UnlockLatch("CRFS OUTPUT_ATTEN_ROUTING_0");
                // -1 writes routing value 7 and leaves the attenuator latch unchanged; any other
                // value writes routing 9 and then a code from the table.
                if (value == -1)
                {
                    WriteLatch("CRFS OUTPUT_ATTEN_ROUTING_0", 7);
                }
                else
                {
                    WriteLatch("CRFS OUTPUT_ATTEN_ROUTING_0", 9);
                    // The step is halved with integer division, so 0 and 1 both use the first
                    // entry and 20 uses the eleventh. The table has 61 entries, so only values 0
                    // to 121 index it; 122 or more, or a negative value other than -1, throws
                    // IndexOutOfRangeException.
                    int index = value / 2;
                    int[] attenCodes = { 0x3FF, 0x3FE, 0x3DE, 0x3FC, 0x3DC, 0x3BC,
                                        0x39C, 0x3F8, 0x3D8, 0x3B8, 0x398, 0x378,
                                        0x358, 0x338, 0x318, 0x3F0, 0x3D0, 0x3B0,
                                        0x390, 0x370, 0x350, 0x330, 0x1F8, 0x1D8,
                                        0x1B8, 0x198, 0x178, 0x158, 0x138, 0x118,
                                        0x1F0, 0x1D0, 0x1B0, 0x190, 0x170, 0x150,
                                        0x130, 0x110, 0xF0, 0xD0, 0xB0, 0x90,
                                        0x70, 0x50, 0x30, 0x1E0, 0x1C0, 0x1A0, 
                                        0x180, 0x160, 0x140, 0x120, 0x100, 0xE0,
                                        0xC0, 0xA0, 0x80, 0x60, 0x40, 0x20, 0x0 };
                    WriteLatch("CRFS OUTPUT_ATTEN_0", attenCodes[index]);
                }
                LockLatch("CRFS OUTPUT_ATTEN_0");
                LockLatch("CRFS OUTPUT_ATTEN_ROUTING_0");

            }
        }

        public void SetArbIqDcLevel(double iValue, double qValue)
        {

        }

        public int StatusRegister
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public bool unleveled
        {
            get
            {

                // Reads one sample of the ALC loop node with period 0 and a 3 ms delay, and counts
                // a magnitude above 10 as unleveled: -12 is unleveled, 9.5 is not. An unparsable
                // reply gives -999 from ReadAbus, which also reads as unleveled.
                double deltaV = ReadAbus("ABUS_ALC_LOOP_INT", 1, 0, 3);
                return Math.Abs(deltaV) > 10;

            }
        }

        public bool InternalFrequencyReference
        {
            get
            {
                string response = QueryDevice("ROSC:SOUR?");

                // Only the exact reply INT counts as internal; any other reply counts as external.
                if (response == "INT")
                    mInternalFrequencyReference = true;
                else
                    mInternalFrequencyReference = false;

                return mInternalFrequencyReference;
            }
            set
            {
                // Cached before the write, so the field holds the new value even if the write
                // throws; the getter overwrites it on each read.
                mInternalFrequencyReference = value;
                if (value) WriteDevice("ROSC:SOUR INT");
                else WriteDevice("ROSC:SOUR EXT");
            }

        }

        public string ReadCardHeader(int bus, int slot, int sub)
        {
            string query = "SERV:CARD? " + bus + "," + slot + "," + sub;
            string response = QueryDevice(query);
            return response;
        }


        public void WriteCardHeader(int bus, int slot, int sub, string header)
        {
            string address = bus + "," + slot + "," + sub;
            // The address is bus,slot,sub, and the header text follows inside single quotes after
            // a comma and a space.
            string command = "SERV:CARD " + address + ", '" + header + "'";
            WriteDevice(command);
        }
        

        public void Write64bitLatch(string latch, UInt64 value)
        {
            WriteDevice("SERV:LATCH:SEL \"" + latch + "\"");
            
            // The value is sent as upper-case hex zero-padded to 16 digits after #H, so 255
            // becomes #H00000000000000FF; the latch is selected first.
            string hex = value.ToString("X");
            string header = "#H" + hex.PadLeft(16, '0');
            string cmd = "SERV:LATCH:VAL " + header;
            WriteDevice(cmd);
        }


        public void HostAlignmentsOff()
        {
            WriteDevice("CAL:AUTO OFF");
        }
        public void HostPreset()
        {
            WriteDevice("*RST");
        }
        public void HostTakeSweep()
        {
            WriteDevice("INIT");
        }
        
        public void HostSingleSweep()
        {
            WriteDevice("INIT:CONT OFF");
        }
        public string CarrierSerialNumber
        {
            get
            {
                // Each read of either serial number rescans the card headers, costing 18 header
                // queries.
                SourceDetailsSet();
                return (mCarrierSerialNum);
            }
        }
        public string SlugSerialNumber
        {
            get
            {
                SourceDetailsSet();
                return (mSlugSerialNum);
            }
        }

        /// <summary>
        /// Scans slots 0-6 for a header containing SOURCE CARRIER, keeping the last match. It then
        /// scans sub-slots 0-8 of that slot for SOURCE, again keeping the last match. Sub-slot 0 is
        /// the carrier header itself and contains SOURCE, so it is chosen when no later sub-slot
        /// matches. Each serial number is the fourth comma-separated field, and a header with fewer
        /// fields throws. If no carrier matches, -1 is passed as the slot. Neither getter uses the
        /// returned text.
        /// </summary>
        string SourceDetailsSet()
        {
            string header;

            int carrierSlot = -1;

            for (int slot = 0; slot < 7; slot++)
            {

                header = ReadCardHeader(0, slot, 0);

                if (header.ToUpper().Contains("SOURCE CARRIER")) { carrierSlot = slot; }
            }


            int slugSlot = -1;

            for (int sub = 0; sub < 9; sub++)
            {

                header = ReadCardHeader(0, carrierSlot, sub);

                if (header.ToUpper().Contains("SOURCE")) { slugSlot = sub; }
            }

            string carrierheader = ReadCardHeader(0, carrierSlot, 0);

            string slugheader = ReadCardHeader(0, carrierSlot, slugSlot);

            mSlugSerialNum = (slugheader.Split(','))[3];
            mCarrierSerialNum = (carrierheader.Split(','))[3];

            header = slugheader + "\n" + carrierheader;

            return header;

        }

        public void ClearCalOverride()
        {
            WriteDevice("SERV:CAL:SOUR:CAL:OVER:CLE");
        }
        #endregion

        #region IBase members
        public bool OptionPresent(string optionName)
        {
            // A plain substring test, so a name matches inside any longer option code that
            // contains it.
            if (mOptionString == "") mOptionString = QueryDevice("*OPT?");
            return (mOptionString.Contains(optionName));
        }
        #endregion

        #region ISlugAdjustment Members

        public void CalAbusNode(string abusNode, int numAverage, int period)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void DoPowerSearch()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public double GetVernier(VernierLevelEnum vernier)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool IsDigital
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public double MinFrequency_MHz
        {
            get
            {
                // H28 raises the lower limit to 350 MHz; otherwise it is 10 MHz.
                if (OptionPresent("H28"))
                    return 350;
                else
                    return 10;
            }
        }

        public void SetVernier(VernierLevelEnum vernier)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ZeroAbusNode()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
