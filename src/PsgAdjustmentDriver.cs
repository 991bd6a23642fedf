/*
 * Drives a signal-generator instrument for adjustment work by sending SCPI-style text commands and
 * parsing numeric replies with the invariant culture. Most properties ask the instrument in their
 * getters and write a command in their setters. A few (digital modulation source, auto-attenuation
 * configuration, AM type and mode) are answered from fields their setters fill, and the analog
 * modulation path and source are recorded by TurnOnAnalogModulation. That recorded path and source
 * prefix the FM deviation, rate and coupling commands, so that call has to come first. Latch
 * access selects a latch before each read or write, cal arrays are bracketed by begin/end commands
 * and then stored, and GetMaxSpecPower turns options, frequency and live switch states into a
 * power limit for the vernier helpers.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using sd = Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.Etms.MeasurementDrivers.SS
{
    /// <summary>
    /// Implements the adjustment interface on top of SourceDutBase; members marked override, such
    /// as RFState, Frequency_MHz, Amplitude_dBm, the frequency limits, the vernier methods and
    /// PowerOnPreset, replace base members of the same name.
    /// </summary>
    public class PsgAdjustmentDriver : SourceDutBase, Agilent.Etms.MeasurementDrivers.Interfaces.IPsgAdjustment
    {

        /// <summary>
        /// Hands the instrument I/O object straight to the base constructor; nothing else is set
        /// here, so every field below starts at its declared default.
        /// </summary>
        public PsgAdjustmentDriver(IDirectIO directIO)
            : base(directIO)
        {
        }

        #region Private Members

        /// <summary>
        /// Last digital modulation source set through DigModSource. The getter returns this without
        /// asking the instrument, so it starts as Int and only tracks changes made through this
        /// driver; the setter also compares against it to decide whether the wideband state must be
        /// switched off first.
        /// </summary>
        Agilent.Etms.MeasurementDrivers.Interfaces.DigModSourceEnum mDigModSource = sd.DigModSourceEnum.Int;
        private bool mAlcOpenState = false;

        private bool mAttenHoldState = false;
        /// <summary>
        /// Overwritten by every AlcLevel_dBm get and set, so it holds the last value written or
        /// read rather than a live reading.
        /// </summary>
        private double mAlcLevel_dBm;

        private double mAttenLevel_dB;

        private bool mDigModState = false;

        private bool mModulationState = false;

        /// <summary>
        /// Cached auto-attenuation configuration; IQExtInputRms and Frequency_MHz consult this
        /// field through the property instead of querying, so a change made outside this driver is
        /// not seen.
        /// </summary>
        private Agilent.Etms.MeasurementDrivers.Interfaces.IQAutoAttenConfigEnum mIqAutoAttenConfiguration;

        private string mAbusNode = "";

        private bool mRfState;

        private bool mInternalFrequencyReference;

        private bool mLBFilterOn = false;
        /// <summary>
        /// A value of 0 means not yet read: MaxFrequency_MHz and MinFrequency_MHz query the
        /// instrument once and keep the result in MHz.
        /// </summary>
        private double mMaxFreq_MHz = 0;
        private double mMinFreq_MHz = 0;

        /// <summary>
        /// Set only by the Frequency_MHz setter; GetVernier passes it to GetMaxSpecPower for the
        /// MaxPower level, so it stays 0 until a frequency has been set through this driver.
        /// </summary>
        private double mFrequency_MHz;
        private double mAmplitude_dBm;

        sd.PsgAnalogModulationAMTypeEnum mAmType = sd.PsgAnalogModulationAMTypeEnum.Linear;
        sd.PsgAnalogModulationAMModeEnum mAmMode = sd.PsgAnalogModulationAMModeEnum.Norm;
        /// <summary>
        /// Path and source recorded by TurnOnAnalogModulation; their enum names become the command
        /// prefix for FmDeviation_kHz, InternalSourceRate_kHz and ExtInCoupling.
        /// TurnOffAnalogModulation resets only the path to None and leaves the source as it was.
        /// </summary>
        sd.PsgAnalogModulationPathEnum mModulationPath = sd.PsgAnalogModulationPathEnum.None;
        sd.PsgAnalogModulationSourceEnum mModulationSource = sd.PsgAnalogModulationSourceEnum.Int;

        #endregion

        #region Properties


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double AlcLevel_dBm
        {
            get
            {
                // The out overload parses the reply into the field, so the field is refreshed on
                // every read.
                QueryDevice(":POW:ALC:LEV?", out mAlcLevel_dBm);
                return mAlcLevel_dBm;
            }
            set
            {
                mAlcLevel_dBm = value;
                // Attenuator hold is switched on before the level is written, so every ALC level
                // set also leaves auto attenuation off, since AttenHoldState writes auto 0 for
                // true.
                AttenHoldState = true;
                // The invariant culture keeps a '.' decimal point whatever the machine locale,
                // e.g. -2.5 is sent as ':POW:ALC:LEV -2.5 dBm'.
                WriteDevice(string.Format(CultureInfo.InvariantCulture, ":POW:ALC:LEV {0} dBm", mAlcLevel_dBm));
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double AttenLevel_dB
        {
            get
            {
                QueryDevice(":POW:ATT?", out mAttenLevel_dB);
                return mAttenLevel_dB;
            }
            set
            {
                mAttenLevel_dB = value;
                // Same ordering as AlcLevel_dBm: auto attenuation is turned off before the fixed
                // attenuation goes out, e.g. 20 is sent as ':POW:ATT 20 DB'.
                AttenHoldState = true;
                WriteDevice(string.Format(CultureInfo.InvariantCulture, ":POW:ATT {0} DB", mAttenLevel_dB));
            }
        }

        // SCPI is different on PSG vs ESG
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool H18DownConvOn
        {
            get
            {
                // Without the H18 option the getter returns false and the setter sends nothing.
                // The reply comes from the same FREQ:LBP setting that HTSWideFMPathOn and HarOn
                // use, so these three properties report and change one instrument setting.
                if (OptionPresent("H18"))
                {
                    // SCPI is "ESG" style but got back 'ESG' result for to all ESG and PSG
                    return QueryDevice("Freq:LBP?").ToUpper().Contains("WIDE");
                }
                else
                    return false;
            }
            set
            {
                if (OptionPresent("H18"))
                    // SCPI is "ESG" style
                    WriteDevice(string.Format("freq:lbp {0}", value ? "wide" : "norm"));
            }
        }

        // SCPI is different on PSG vs ESG
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool HTSWideFMPathOn
        {
            get
            {
                // Same command and same WIDE test as H18DownConvOn, gated by a different option;
                // on a unit with both options the two properties read the one shared setting.
                if (OptionPresent("HTS"))
                {
                    // SCPI is "ESG" style but got back 'ESG' result for to all ESG and PSG
                    return QueryDevice("Freq:LBP?").ToUpper().Contains("WIDE");
                }
                else
                    return false;
            }
            set
            {
                if (OptionPresent("HTS"))
                    // SCPI is "ESG" style
                    WriteDevice(string.Format("freq:lbp {0}", value ? "wide" : "norm"));
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool HarOn
        {
            get
            {
                // Non-digital units only: on a digital model the getter returns false without a
                // query and the setter does nothing.
                if (!IsDigital)
                {
                    // SCPI is "ESG" style
                    string response = QueryDevice("FREQ:LBP?");
                    // True when the FREQ:LBP reply contains LNO. Setting false writes NORM, which
                    // also clears the wide setting the H18 and HTS properties look for.
                    return response.ToUpper().Contains("LNO");
                }
                else
                    return false;

            }
            set { if (!IsDigital) { if (value) WriteDevice("FREQ:LBP LNO"); else WriteDevice("FREQ:LBP NORM"); } }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public sd.DigModSourceEnum DigModSource
        {
            get { return mDigModSource; }

            set
            {
                //first clean up working state of DIG modulation source   
                if (value == sd.DigModSourceEnum.WdmPb)
                {
                    if (DigModState)
                    {
                        DigModState = false;
                    }
                }
                else if (mDigModSource == sd.DigModSourceEnum.WdmPb)
                {
                    //clean-up wdmpb setting pre-switch 
                    WriteDevice("source:wdm:state off");
                    DigModState = true;
                }
                else
                {
                    DigModState = true;
                }

                // Now we establish the new state
                if (value == sd.DigModSourceEnum.Int
                        || value == sd.DigModSourceEnum.Li
                        || value == sd.DigModSourceEnum.Pbb
                        || value == sd.DigModSourceEnum.Ext
                        || value == sd.DigModSourceEnum.Eput)
                {
                    // Step two selects the new source. These five values are sent by enum name,
                    // e.g. Pbb becomes 'source:dm:external:source Pbb'.
                    WriteDevice("source:dm:external:source " + System.Convert.ToString(value));
                }
                else if (value == sd.DigModSourceEnum.Cal)
                {
                    // Cal and Aux drive the same three IQM latches with opposite values; each
                    // WriteLatch selects its latch first, which adds a 100 ms pause whenever the
                    // selection changes.
                    WriteDevice(":SOUR:DM:SOUR CAL");
                    WriteLatch("IQM: IQ_POL_SEL", 1);
                    WriteLatch("IQM: OFFSET_CAL_ON_L", 0);
                    WriteLatch("IQM: CAL_ON", 0);  // note: asserting states
                }
                else if (value == sd.DigModSourceEnum.Aux)
                {
                    // Aux selects the external DM source, flips the three latches to the opposite
                    // of Cal, sets the calibration point, then runs the same RMS-measure and
                    // attenuation toggle that Frequency_MHz uses.
                    WriteDevice(":SOUR:DM:SOUR EXT");
                    WriteLatch("IQM: IQ_POL_SEL", 0);
                    WriteLatch("IQM: OFFSET_CAL_ON_L", 1);
                    WriteLatch("IQM: CAL_ON", 1); // note: asserting states
                    IqCirclePoint(this, 0, "IQ MUX");    // No offset term (q and i = 0)
                    IQAutoAttenConfiguration = sd.IQAutoAttenConfigEnum.Ext;  // Set EXt atten control to "on".
                    double inputRms = IQExtInputRms; // Send command to ensure proper RMS value
                    // Auto attenuation is switched off and back on after the RMS reading;
                    // Frequency_MHz repeats this same three-step sequence after a frequency
                    // change.
                    IQAttenState = sd.IQAttenEnum.Off;
                    IQAttenState = sd.IQAttenEnum.On;
                }
                else if (value == sd.DigModSourceEnum.WdmPb)
                {
                    // This source is only supported if present
                    if (OptionPresent("016")
                        || OptionPresent("HBR")
                        || OptionPresent("HBQ")
                        || OptionPresent("H16"))
                    {
                        // Enabled only when one of the four listed options is reported.
                        WriteDevice("source:wdm:stat on");
                    }
                    else
                    {
                        // Throwing here, as in the final else, happens after step one has already
                        // sent its DM state commands, while mDigModSource below keeps its old
                        // value.
                        throw new Exception("WB IQ option not present.  Invalid setting in PsgAdjustmentDriver.DigModSource property");
                    }
                }
                else
                {
                    throw new Exception(string.Format("No support for {0} in DigModSource", value.ToString()));
                }
                // reset memory variables here 
                mDigModSource = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public sd.IQAutoAttenConfigEnum IQAutoAttenConfiguration
        {
            get { return mIqAutoAttenConfiguration; }
            // Sends the enum name, then caches it; the getter never queries, so the value is only
            // as current as the last set made through this property.
            set { WriteDevice("dm:mod:att:ext " + System.Convert.ToString(value)); mIqAutoAttenConfiguration = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double IQExtInputRms
        {
            get
            {
                // Forces the external configuration first so the measurement below is always taken
                // in that mode; this also updates the cached field.
                if (mIqAutoAttenConfiguration != sd.IQAutoAttenConfigEnum.Ext)
                {
                    IQAutoAttenConfiguration = sd.IQAutoAttenConfigEnum.Ext;
                }
                // Setting does a measurement
                WriteDevice("dm:mod:att:ext:lev:meas");
                // Wait to let again sttle
                MiscUtils.sleep(500);
                // Do another measurement  
                WriteDevice("dm:mod:att:ext:lev:meas");
                // Request latest result  
                WriteDevice("dm:mod:att:ext:lev?");
                // The query is written on its own and ReadDevice then collects the reply; the
                // whole get blocks for at least the 500 ms settle pause.
                return System.Convert.ToDouble(ReadDevice(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// get the trip point of attenuator level switch 
        /// this resets the internal attenuator to provide best noise performance
        /// ensure atten hold state is false (atten is allowed to switch) and atten
        /// is set correctly before taking measumrement 
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double AttenTripPoint
        {
            get
            {
                // GetVernier adds fixed offsets to this trip point for most vernier levels, and
                // every call here is a fresh query.
                WriteDevice("DIAGnostic:BLOCk:ATTenuation:TRIP?");
                return System.Convert.ToDouble(ReadDevice(), CultureInfo.InvariantCulture);
            }

        }
        #endregion

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool RFState
        {
            // The getter always asks the instrument and treats a reply containing '1' as on; the
            // setter also keeps the written value in mRfState.
            get { return QueryDevice("output:stat?").Contains("1"); }
            set
            {
                WriteDevice(string.Format("OUTput:STATe {0}", value ? 1 : 0));
                mRfState = value;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool AlcOpen
        {
            // Open loop is the inverse of the ALC state: a reply containing '0' reads as open, and
            // setting true writes 0.
            get { return QueryDevice("pow:alc:stat?").Contains("0"); }
            set
            {
                WriteDevice(string.Format("POW:ALC:STATe {0}", value ? 0 : 1));
                mAlcOpenState = value;
            }
        }
        //CR-E8257D-0009
        //CR-E8267D-0011
        //CR - E8257D - 0011
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool AttenHoldState
        {
            // Hold means auto attenuation off: a reply containing '0' reads as held, and setting
            // true writes 'pow:att:auto 0'. SetVernier reads this to choose its path.
            get { return QueryDevice("pow:att:auto?").Contains("0"); }
            set
            {
                WriteDevice(string.Format("pow:att:auto {0}", value ? 0 : 1));
                mAttenHoldState = value;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool DigModState
        {
            get
            {
                // Non-digital units return false without a query, while the setter writes the DM
                // state command on any model.
                if (IsDigital)
                    return QueryDevice(":SOUR:DM:STAT?").Contains("1");
                else
                    return false;
            }
            set
            {
                WriteDevice(string.Format(":SOUR:DM:STAT {0}", value ? 1 : 0));
                mDigModState = value;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public override bool ModulationState
        {
            // Read back from the instrument each time; a reply containing '1' counts as on.
            get { return QueryDevice("OUTput:MODulation:STATe?").Contains("1"); }
            set
            {
                WriteDevice(string.Format("OUTput:MODulation:STATe {0}", value ? 1 : 0));
                mModulationState = value;
            }
        }


        public void SetArbIqDcLevel(double iValue, double qValue)
        {
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool unleveled
        {
            get { throw new NotImplementedException(); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool InternalFrequencyReference
        {
            get
            {
                // Only an exact 'INT' reply counts as internal; any other text, including one with
                // extra whitespace, gives false.
                string extResponse = QueryDevice("ROSC:SOUR?");
                if (extResponse == "INT")
                    mInternalFrequencyReference = true;
                else
                    mInternalFrequencyReference = false;
                // get internal 10 MHz ref flag

                return mInternalFrequencyReference;
            }
            set
            {
                mInternalFrequencyReference = value;
                // set internal 10 MHz ref flag
                if (value == true)
                    WriteDevice("ROSC:SOUR INT");
                else
                    WriteDevice("ROSC:SOUR EXT");
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool LBFilterOn
        {
            get
            {
                // Reachable only with either option; without them the getter reports false and the
                // setter sends nothing and leaves mLBFilterOn unchanged. GetMaxSpecPower reads
                // this property directly, so each read there is a separate query.
                if (OptionPresent("1EH") || OptionPresent("HEH"))
                {
                    return (QueryDevice("source:lbfilter?").Contains("1"));
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (OptionPresent("1EH") || OptionPresent("HEH"))
                {
                    WriteDevice(string.Format("SOURCE:LBFILTER {0}", value ? "ON" : "OFF"));
                    mLBFilterOn = value;
                }
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AlcHold
        {
            get { throw new Exception("feature not implemented"); }
            set { throw new Exception("feature not implemented"); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool IQModDCBias
        {
            get { throw new Exception("feature not implemented"); }
            set { throw new Exception("feature not implemented"); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double IQRunTimeScaling
        {
            get { throw new Exception("feature not implemented"); }
            set { throw new Exception("feature not implemented"); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double BBFreqOffset
        {
            get { throw new Exception("feature not implemented"); }
            set
            {
                WriteDevice("SERVice:PRODuction:CALibrate:SOURce:FREQuency:OFFSet " + value.ToString(CultureInfo.InvariantCulture));
                // PSG does not implement 
                //  from PSG SCPI doc (same doc as ESG B 0100 doc ): 
                //          Equalization: Only applicable to ESG models (not PSG) 
                //      This cal never worked correctly on the PSG. 
                //      The _CAL_OFFSET latches were part of it.
            }
        }

        // IQAttenState 
        // ( ON means IQ Atten used to handle algorithm )
        // Note (IQAttenEnum ordering has changed for this driver ) 
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public sd.IQAttenEnum IQAttenState
        {
            get
            {
                // Auto attenuation reads as On when the reply contains '1'. DigModSource and
                // Frequency_MHz write Off then On through this setter in sequence.
                WriteDevice("dm:mod:att:auto?");
                return ReadDevice().Contains("1") ? sd.IQAttenEnum.On : sd.IQAttenEnum.Off;
            }
            set
            {
                // Any value other than On sends 'auto off'.
                if (value == sd.IQAttenEnum.On)
                    WriteDevice("dm:mod:att:auto on");
                else
                    WriteDevice("dm:mod:att:auto off");
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double IQAtten
        {
            get
            {
                return System.Convert.ToDouble(QueryDevice("DM:MOD:ATT?"), CultureInfo.InvariantCulture);
            }
            set
            {
                // Clamps to 0..40 before sending, so 55 is sent as 40 and -3 as 0; out-of-range
                // input raises no error.
                double doubleValue = Math.Max(Math.Min(40, value), 0);
                WriteDevice("DM:MODulation:ATTen " + doubleValue.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override double Frequency_MHz
        {
            get
            {
                string freqString = QueryDevice("SOURce:FREQuency?");
                // The instrument reports Hz; dividing by 1E6 gives MHz, e.g. a reply of 2.5E9
                // becomes 2500.
                return System.Convert.ToDouble(freqString, CultureInfo.InvariantCulture) / 1E6;
            }
            set
            {
                // MHz to Hz, e.g. 1500 becomes 1.5E9 and is written with the invariant culture as
                // ':SOURce:FREQuency 1500000000'.
                double freq_Hz = value * 1E6;
                WriteDevice(string.Format(CultureInfo.InvariantCulture, ":SOURce:FREQuency {0}", freq_Hz));

                // Cached for GetVernier's MaxPower case, which does not query the instrument for
                // frequency.
                mFrequency_MHz = value;

                // update atten for IQ section if Algorithm requires it 

                if ((DigModState) && (IQAutoAttenConfiguration == sd.IQAutoAttenConfigEnum.Ext))
                {
                    // With digital modulation on and external auto attenuation configured, the RMS
                    // is measured again and auto attenuation toggled after every frequency change.
                    // DigModState queries the instrument here while the configuration comes from
                    // the cache, and this path adds at least 500 ms to the set.
                    double inputRms = IQExtInputRms;   // Send command to ensure proper RMS value
                    IQAttenState = sd.IQAttenEnum.Off;
                    IQAttenState = sd.IQAttenEnum.On;
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override double Amplitude_dBm
        {
            get
            {
                return System.Convert.ToDouble(QueryDevice("source:pow?"), CultureInfo.InvariantCulture);
            }
            set
            {
                // e.g. -10 is written as 'source:pow -10 dbm'; SetVernier uses this setter to
                // place the full output level.
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "source:pow {0} dbm", value));
                mAmplitude_dBm = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public override double MaxFrequency_MHz
        {
            get
            {
                // A zero cache means not yet read: the first call queries 'freq? max' and stores
                // it in MHz, later calls return the stored value. A reply that parses to 0 leaves
                // the cache at 0, so it is queried again next time.
                if (mMaxFreq_MHz == 0)
                {
                    mMaxFreq_MHz = System.Convert.ToDouble(QueryDevice("freq? max"), CultureInfo.InvariantCulture) / 1E6;
                }
                return mMaxFreq_MHz;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override double MinFrequency_MHz
        {
            get
            {
                // Same one-time caching as MaxFrequency_MHz, using the 'freq? min' query.
                if (mMinFreq_MHz == 0)
                {
                    mMinFreq_MHz = System.Convert.ToDouble(QueryDevice("freq? min"), CultureInfo.InvariantCulture) / 1E6;
                }
                return mMinFreq_MHz;
            }
        }

        // Determines if product is digital version
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsDigital
        {
            get
            {
                // Now supports 8212 or 8267 for digital
                string model = ModelNumber;
                // Digital when the model number contains either substring; DigModState, HarOn and
                // GetMaxSpecPower all branch on this result.
                return (model.Contains("8267") || model.Contains("8212")); // 8267 or 8212
            }
        }

        public sd.PsgProductVintageEnum ProductVintage
        {
            get { return sd.PsgProductVintageEnum.Current; }
        }

        #region AM
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public sd.PsgAnalogModulationAMTypeEnum AMType
        {
            get { return mAmType; }
            // The enum name becomes the command token, e.g. Linear gives 'AM:TYPE Linear'; the
            // getter returns the cached value without a query.
            set { WriteDevice("AM:TYPE " + System.Convert.ToString(value)); mAmType = value; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public sd.PsgAnalogModulationAMModeEnum AMMode
        {
            get { return mAmMode; }
            set { WriteDevice("AM:MODE " + System.Convert.ToString(value)); mAmMode = value; }
        }

        #endregion

        #region FM
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double FmDeviation_kHz
        {
            // The recorded path enum name is the command prefix, so TurnOnAnalogModulation must
            // have set it; the reply is in Hz and divided by 1000, e.g. 100000 becomes 100 kHz.
            get { return System.Convert.ToDouble(QueryDevice(System.Convert.ToString(mModulationPath) + ":DEV?"), CultureInfo.InvariantCulture) / 1000; }
            // Sent with an explicit KHZ unit, so no conversion is applied on write.
            set { WriteDevice(System.Convert.ToString(mModulationPath) + ":DEV " + value.ToString(CultureInfo.InvariantCulture) + " KHZ"); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double InternalSourceRate_kHz
        {
            get { throw new NotImplementedException(); }
            // Builds '<path>:<source>:FREQ <value> KHZ' from the path and source recorded by
            // TurnOnAnalogModulation.
            set { WriteDevice(System.Convert.ToString(mModulationPath) + ":" + System.Convert.ToString(mModulationSource) + ":FREQ " + value.ToString(CultureInfo.InvariantCulture) + " KHZ"); }
        }
        #endregion

        #region PM
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double PmDeviation_radians
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double PmInternalSourceRate_kHz
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        #endregion

        #region AM

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double AmDepth
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double AmInternalRate_kHz
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        #endregion

        #region Common
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string ExtInCoupling
        {
            get
            {
                // The getter refuses when no path is recorded, the path is Pulm, or the source is
                // Int or Li, since no external input is then in use; the setter below performs no
                // such check.
                if (mModulationPath == sd.PsgAnalogModulationPathEnum.None || mModulationPath == sd.PsgAnalogModulationPathEnum.Pulm || mModulationSource == sd.PsgAnalogModulationSourceEnum.Int || mModulationSource == sd.PsgAnalogModulationSourceEnum.Li)
                { throw new Exception("Turn on AM, FM, or PM Modulation with External Input enabled before setting External input coupling.");}
                else
                    return (QueryDevice(System.Convert.ToString(mModulationPath) + ":" + System.Convert.ToString(mModulationSource) + ":COUP?"));
            }
            set { WriteDevice(System.Convert.ToString(mModulationPath) + ":" + System.Convert.ToString(mModulationSource) + ":COUP " + value); }
        }




        #endregion

        #region Real Time Custom IQ Modulation
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool CustomIQModFilterEvmOptimize
        {
            set
            {
                // Write-only: true selects EVM, false selects ACP.
                WriteDevice(string.Format("RAD:CUST:CHAN {0}", value ? "EVM" : "ACP"));
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double CustomIQModFilterAlpha
        {
            get
            {
                return System.Convert.ToDouble(QueryDevice("RAD:CUST:ALPH?"), CultureInfo.InvariantCulture);
            }
            set
            {
                // Both bounds are inclusive, so 0.0 and 1.0 are accepted; NaN fails both tests and
                // throws.
                if (value <= 1.0 & value >= 0.0)
                {
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "RAD:CUST:ALPH {0}", value));
                }
                else
                {
                    throw new Exception("Filter Alpha out of range (0.0 to 1.0)");
                }
            }
        }

        #endregion

        #region Source Specific

        #region User Latch Specific

        /// <summary>
        /// Interface for users to set/read latch
        /// </summary>
        public void WriteLatch(string latchName, string value) { WriteLatch(latchName, System.Convert.ToDouble(value, CultureInfo.InvariantCulture)); }
        /// <summary>
        /// Selects the latch, then writes the value with invariant formatting; selection and value
        /// are separate commands, so the select has to come first. The string overload above parses
        /// its text with the invariant culture and lands here, so '1.5' works on any locale and
        /// non-numeric text throws FormatException.
        /// </summary>
        public void WriteLatch(string latchName, double value)
        {
            SelectLatch(latchName);
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "diag:latch:val {0}", value));
        }

        // selects a latch but avoids latch select is already done for current latch 
        private void SelectLatch(string latchName)
        {
            // Asks for the current selection and skips the select, and its 100 ms pause, when the
            // names match; the != comparison is ordinal and case-sensitive, so any difference in
            // how the reply is written leads to a reselect.
            string equipmentLatchName = QueryDevice("diag:latch:sel?");
            if (latchName != equipmentLatchName)
            {
                WriteDevice(string.Format("diag:latch:sel \"{0}\"", latchName));
                Thread.Sleep(100);  // At one time 20 msec was measured but needed 100 msec on slow machines.
            }
        }

        public double ReadLatch(string latchName)
        {
            SelectLatch(latchName);
            // Select-then-query, so repeated reads of one latch cost a selection query each time
            // but no pause.
            return System.Convert.ToDouble(QueryDevice("diag:latch:val?"), CultureInfo.InvariantCulture);
        }
        #endregion

        #region User ABUS

        /// <summary>
        /// Perform averaging ABUS read operation.
        /// This method allows a "more optimal" 
        /// fast read leaving the 
        /// system very close to a settled state afterwards 
        /// with regard to period changes.
        /// 
        /// More "purist" way is shown in PrecisionCapture's mabus computation.
        /// </summary>
        /// <param name="abusName">ABUS name to read</param>
        /// <param name="numSamples">number of ABUS samples</param>
        /// <param name="period_Usec">service utility period unit is usec.</param>
        /// <param name="delay_ms">added delay between beginning ABUS query and all sample reading</param>
        /// <returns></returns>
        public double ReadAbus(string abusName, int numSamples, double period_Usec, double delay_ms)
        {
            // Hardwired this command. sends zero arg.
            // Not knowing all flow of usage.
            // May need to hardwire switch event to "immediate" 
            // would make the command not set latches
            int switchEvent = 1;  // 0=Immediate 1=GateStart 2=Gateend 3=Gate

            // required delay before select, source double meas network 
            // (see SS_Spec instrument driver's ABUS.map_simple calcAvgAbusMap)
            if (period_Usec < 2) period_Usec = 2;

            // Newer firmware, by either revision comparison, takes a third switch-event argument;
            // older firmware gets the two-argument form. Both paths select the node, wait
            // delay_ms, then send the averaging query, with any period below 2 already raised to
            // 2, e.g. 0.5 is sent as 2.
            if (MiscUtils.FwRevAfter(this.FWRev, "C.XX.XX.S150") ||
                MiscUtils.FwRevAfter(this.FWRev, "C.06.00"))
            {
                this.WriteDevice(string.Format(CultureInfo.InvariantCulture, "diag:bloc:abus \"{0}\"", abusName)); //BLOC:ABUS
                // The double delay is cast to int, which truncates, so 2.9 ms sleeps 2 ms.
                MiscUtils.sleep((int)delay_ms);
                // e.g. 16 samples at period 2.5 with switch event 1 gives 'diag:bloc:abus:aver?
                // 16,2.5,1'.
                this.WriteDevice(string.Format(CultureInfo.InvariantCulture, "diag:bloc:abus:aver? {0},{1},{2}", numSamples, period_Usec, switchEvent)); //BLOC:ABUS:AVER with switch event
            }
            else
            {
                // GateStart is assumed*
                this.WriteDevice(string.Format(CultureInfo.InvariantCulture, "diag:bloc:abus \"{0}\"", abusName)); //BLOC:ABUS
                MiscUtils.sleep((int)delay_ms);
                this.WriteDevice(string.Format(CultureInfo.InvariantCulture, "diag:bloc:abus:aver? {0},{1}", numSamples, period_Usec)); //BLOC:ABUS:AVER
            }

            // Records the last node read; PowerOnPreset clears it because preset resets the ABUS.
            mAbusNode = abusName;
            // The averaging query was sent with WriteDevice, so its reply is collected and parsed
            // here.
            return System.Convert.ToDouble(this.ReadDevice(), CultureInfo.InvariantCulture);
        }

        public void CalAbusNode(string abusNode, int numAverage, int period)
        {
            // Select, pause 100 ms, start the cal, then wait on operation complete with 20000
            // passed; the trailing semicolon in the select string is part of the text sent.
            this.WriteDevice(string.Format("diag:bloc:abus \"{0}\";", abusNode));
            MiscUtils.sleep(100);
            this.WriteDevice(string.Format("diag:bloc:abus:cal {0},{1}", numAverage, period));
            this.OperationComplete(20000);
        }

        public void ZeroAbusNode()
        {
            // Selects a fixed node by name and leaves mAbusNode unchanged.
            this.WriteDevice(string.Format("diag:bloc:abus \"{0}\";", "CPU: ACOM_ABUS"));
        }

        #endregion

        #region Analog Modulation

        public void TurnOnAnalogModulation(sd.PsgAnalogModulationPathEnum modPath, sd.PsgAnalogModulationSourceEnum modSource)
        {
            // State first, then source; the fields are set only after both writes, so if either
            // write throws the previous path and source stay recorded.
            WriteDevice(System.Convert.ToString(modPath) + ":STAT ON");
            WriteDevice(System.Convert.ToString(modPath) + ":SOUR " + System.Convert.ToString(modSource));
            mModulationPath = modPath;
            mModulationSource = modSource;
        }

        public void TurnOffAnalogModulation(sd.PsgAnalogModulationPathEnum modPath, sd.PsgAnalogModulationSourceEnum modSource)
        {
            WriteDevice(System.Convert.ToString(modPath) + ":STAT OFF");
            // Only the path is reset; the source stays recorded, and with the path at None
            // ExtInCoupling's getter refuses until modulation is turned on again.
            mModulationPath = sd.PsgAnalogModulationPathEnum.None;
        }

        #endregion

        #region Real Time Custom IQ Modulation

        public void TurnOnRealTimeCustomIQMod(sd.CustomIQModDataSequenceEnum dataSequence, sd.CustomIQModFilterTypeEnum filterType, sd.CustomIQModulationType modType, double symRate_Hz)
        {
            // Filter, data, modulation type and rate are written before the state is turned on,
            // then OperationComplete waits on the instrument; enum names are sent as-is and the
            // rate uses the invariant culture, e.g. 1E6 gives 'RAD:CUST:SRATE 1000000 SPS'.
            WriteDevice(string.Format("RAD:CUST:FILT {0}", filterType.ToString()));
            WriteDevice(string.Format("RAD:CUST:DATA {0}", dataSequence.ToString()));
            WriteDevice(string.Format("RAD:CUST:MOD {0}", modType.ToString()));
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "RAD:CUST:SRATE {0} SPS", symRate_Hz));
            WriteDevice("RAD:CUST:STAT ON");
            OperationComplete();
        }
        public void TurnOffRealTimeCustomIQMod()
        {
            WriteDevice("RAD:CUST:STAT OFF");
        }
        #endregion

        #region CAL


        // Cal processing 
        //    SERViCe:PRODuction:CAL[:DATA] <cal_array_name>, <offset>, <data>S 
        public void WriteCal(string calArrayName, int index, double value)
        {
            // One point per command, e.g. array GAIN, index 3, value 0.25 writes
            // ':SERV:PRODUCTION:CAL 'GAIN',3,0.25'.
            WriteDevice(string.Format(CultureInfo.InvariantCulture, ":SERV:PRODUCTION:CAL '{0}',{1},{2}", calArrayName, index, value));
        }

        // Writes the entire array
        public void WriteCalArray(string calArrayName, List<double> calArray)
        {
            // index needs iterator - array should run from 0 to n-1

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Summary, string.Format("Storing {0} cal array ...", calArrayName), 10);
            // BEGIN and END bracket the point writes; only after END and a completed operation is
            // the array stored to cal RAM through StoreCal.
            WriteDevice("SERV:PRODUCTION:CAL:BEGIN");

            // The index runs from 0 in list order, so [1.0, 2.0, 3.0] writes indices 0, 1 and 2;
            // an empty list still sends BEGIN, END and the store.
            int kIndex = 0;
            foreach (double value in calArray)
            {
                WriteCal(calArrayName, kIndex, value);
                kIndex++;
            }

            WriteDevice("SERV:PRODUCTION:CAL:END");
            // OperationComplete is given 90000, and a false result throws before StoreCal runs, so
            // the array is not stored.
            if (!OperationComplete(90000)) throw new Exception("Instrument took too long to WriteCalArray");
            StoreCal(calArrayName);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Summary, "Cal Array Stored");

        }

        // Since it's easier for some hardware person to implement a List of double...
        //  this method may prove useful...
        public void InitAndWriteCalArray(string calArrayName, List<double> calArray, double value)
        {
            // Writes the same value at indices 0 to Count-1; only the list's Count is used, and no
            // BEGIN, END or store is sent, unlike WriteCalArray.
            for (int ii = 0; ii < calArray.Count; ii++)
            {
                WriteCal(calArrayName, ii, value);
            }
        }

        // For cals consisting of a list of lists .... 
        public void WriteCalArray(string calArrayName, List<List<double>> calArray)
        {
            WriteDevice("SERV:PRODUCTION:CAL:BEGIN");

            // Rows are flattened in order onto one running index: [[a, b], [c]] writes a at 0, b
            // at 1 and c at 2, and rows may differ in length.
            int kIndex = 0;
            foreach (List<double> xLine in calArray)
            {
                foreach (double yPoint in xLine)
                {
                    WriteCal(calArrayName, kIndex, yPoint);
                    kIndex++;
                }
            }
            WriteDevice("SERV:PRODUCTION:CAL:END");
            if (!OperationComplete(90000)) throw new Exception("Instrument took too long to WriteCalArray");
            StoreCal(calArrayName);

        }


        public void StoreCalToEeprom()
        {
            WriteDevice("SERVice:CALibrate:SOURce:CAL:EEPRom:STORe");
        }

        //    SERViCe:PRODuction:CAL:STORe<string> (place the write in volatile memory)[, operationComplete<bool>}
        public void StoreCal(string calArrayName) // Writes the array in cal RAM  
        {
            WriteDevice(string.Format("SERV:PRODUCTION:CAL:STORE \"{0}\"", calArrayName));
        }
        //    SERViCe:PRODuction:CAL[:DATA][:STORe] <cal_array_name>  (index,  [x]) 
        //       x = (double: 1 to N) dependent on calibrated link 
        //    SERViCe:PRODuction:CAL:READ? 

        //REAdback from the instrument... if needed
        public double ReadCal(string calArrayName, int index)
        {
            double value;
            // Any exception from the query or its parsing is replaced by one naming the array and
            // index.
            try
            { QueryDevice(string.Format("SERV:PRODUCTION:CAL? \"{0}\",{1}", calArrayName, index), out value); }
            catch
            {
                throw new Exception("Prolem occured while trying to read " + calArrayName + " at array index " + index + " in PsgAdjustmentIImplement.ReadCal");
            }
            return value;
        }

        public List<double> GetCalArray(string calArrayName)
        {

            List<double> calArray = new List<double>();

            double value;

            // The size is asked first, then each index from 0 to size-1 is queried one by one, so
            // the call makes size+1 queries; a size of 0 returns an empty list.
            int numberOfCalValues = GetCalArraySize(calArrayName);

            for (int ii = 0; ii < numberOfCalValues; ii++)
            {
                QueryDevice(string.Format("SERV:PRODUCTION:CAL? \"{0}\",{1}", calArrayName, ii), out value);
                calArray.Add(value);
            }
            return calArray;
        }

        // Restores the active link from NVM (EEPROM).
        // NVM = software archives (overnight or more often) 
        // yes, there is a difference between "restore" and "reset"
        public void RestoreCalArray(string calArrayName)
        {
            WriteDevice("SERVice:CALibrate:SOURce:CAL:ARRay:RESTore");
        } //'restore to NVM (non-volatile memory)

        // Refreshes the cal system
        public void RefreshCals()
        {
            WriteDevice("SERVice:CALibrate:SOURce:CAL:REFResh");
        }

        //    SERViCe:PRODuction:CAL:SIZE? <cal_array_name> 
        public int GetCalArraySize(string calArrayName)
        {
            string strCmd = string.Format("SERV:PROD:CAL:SIZE? \"{0}\"", calArrayName);
            string strArraySize = QueryDevice(strCmd);
            // Int32.Parse throws if the reply does not parse as an integer.
            int arraySize = Int32.Parse(strArraySize);
            return arraySize;
        }

        #endregion

        #region PowerVerniers
        /// <summary>
        /// Set output power vernier level
        /// </summary>
        public override void SetVernier(sd.VernierLevelEnum vernier)
        {
            // True when option 1E1 is reported or the model number contains '67'; units failing
            // both tests take the third path below.
            bool isEsg = (OptionPresent("1E1")
                            || ModelNumber.Contains("67"));

            // With hold off, the output is first set to the HighRange level, hold is switched on,
            // then the requested vernier goes to the ALC level. E.g. a trip point of 5 dBm on a
            // unit that is not very high power sets amplitude 10 dBm before the ALC write; each
            // GetVernier call queries the trip point again.
            if (isEsg & !(AttenHoldState))
            {
                Amplitude_dBm = GetVernier(sd.VernierLevelEnum.HighRange);
                AttenHoldState = true;
                AlcLevel_dBm = GetVernier(vernier);
            }
            else if (!isEsg)
            {
                // Units failing both tests take the vernier as the full output amplitude instead
                // of an ALC level.
                Amplitude_dBm = GetVernier(vernier);
            }
            else
            {
                // Hold already on: only the ALC level changes, and the AlcLevel_dBm setter writes
                // hold on again.
                AlcLevel_dBm = GetVernier(vernier);
            }
        }

        /// <summary>
        /// returns closest vernier value to trip point.
        /// * Avoids querying instrument for needed vernier value. 
        /// </summary>
        public override double GetVernier(sd.VernierLevelEnum vernier)
        {
            // "67" has higher max power.
            // "550" and "567"/"570" have different internal hardware atten.

            bool isE827 = ModelNumber.Contains("67");
            // True if any of the three options is present; it raises MedRange and HighRange and
            // removes the 5 dB drop on NoModVer.
            bool veryHighPwrUnit = ((OptionPresent("550"))
                                        || (OptionPresent("567"))
                                             || (OptionPresent("570")));  
            // Example with a trip point of 5 dBm on a unit whose model lacks '67' and that is not
            // very high power: NoModVer 0, MedRange 5, HighRange 10, NoModOff -5, LowRange -10,
            // Atten -15.
            switch (vernier)
            {
                case sd.VernierLevelEnum.NoModVer:
                    if ((isE827)||(veryHighPwrUnit)) return AttenTripPoint;
                    else return AttenTripPoint - 5.0;
                case sd.VernierLevelEnum.MedRange:
                    if (isE827) return AttenTripPoint + 2.5;
                    else if (veryHighPwrUnit) return AttenTripPoint + 5;
                    else return AttenTripPoint;
                case sd.VernierLevelEnum.HighRange:
                    if (veryHighPwrUnit) return AttenTripPoint + 10;
                    else return AttenTripPoint + 5;
                case sd.VernierLevelEnum.Atten:
                    // Fixed value, no query.
                    return -15;
                case sd.VernierLevelEnum.NoModOff:
                    // Both derived levels recurse through NoModVer, so they follow its model and
                    // option rules and cost one trip-point query each.
                    return GetVernier(sd.VernierLevelEnum.NoModVer) - 5;
                case sd.VernierLevelEnum.LowRange:
                    return GetVernier(sd.VernierLevelEnum.NoModVer) - 10;
                case sd.VernierLevelEnum.MaxPower:
                    // Uses the frequency cached by the Frequency_MHz setter, 0 if none was set,
                    // and forces the high-power assumption.
                    return GetMaxSpecPower(mFrequency_MHz, true);
                default:
                    throw new NotImplementedException("This vernier level not implimented");
            }
        }
        #endregion  

        #region PowerLevels
        // Port: FhPwrCalcMaxPower() from ssPower.c
        public double GetMaxSpecPower(double freq_MHz, bool forceHighPowerOption)
        {
            // Returns the maximum specified output power for the given
            // frequency in MHz.  Note that the limits derived from this
            // function should be used for production-only tests because
            // the user manual specs include guardband for the guarantee
            // of proper operation.

            double maxPower = -999;
            // Exact equality with one model string, unlike the '67' substring test GetVernier uses
            // for its own isE827.
            bool isE827 = (ModelNumber == "E8257N");

            bool isDgt = IsDigital;
            // A step attenuator is assumed for digital units and for that exact model as well as
            // with the option; high power is assumed when forced, with the option, or for digital
            // units.
            bool hasStepAtten = OptionPresent("1E1") || isDgt || isE827;
            bool isHighPower = forceHighPowerOption || OptionPresent("1EU") || isDgt;
            bool isDgt1EM = OptionPresent("1EM");
            bool hasH18OrHts = OptionPresent("H18") || OptionPresent("HTS");
            bool isH1K = OptionPresent("H1K");
            bool isSubHz = OptionPresent("509") || OptionPresent("503");
            bool isUpto20 = OptionPresent("520") || isSubHz || OptionPresent("HFA");
            bool isUpto31_8 = OptionPresent("521") || OptionPresent("1EW");
            bool isUpto44 = OptionPresent("532") || OptionPresent("H26");
            bool isUpto40 = OptionPresent("540");
            bool isUpto67 = OptionPresent("544");
            bool isExtndUpto67 = OptionPresent("550");
            bool isUpto70 = OptionPresent("567") || OptionPresent("570");
            bool isFreqDoubler = false;


            // Only with option 1EH does the live LB filter state count as the frequency doubler in
            // the path.
            if (OptionPresent("1EH"))
            {
                // This model feature to reduce image sidebands near dc
                isFreqDoubler = LBFilterOn;
            }

            bool isWidePathOn = false;
            // Both wide-path properties are queried only when one of the two options is present;
            // isNoWidePath marks a unit with the option whose wide path is off.
            if (hasH18OrHts) isWidePathOn = H18DownConvOn || HTSWideFMPathOn;
            bool isNoWidePath = hasH18OrHts & !isWidePathOn;

            bool isHar = OptionPresent("HAR"); // Add Harmonic Suppressor 
            bool isHarOn = false;
            // The HAR state is read from the instrument only when the option is present.
            if (isHar)
            {
                isHarOn = HarOn;
            }


            // Reads the SiHc module's header firmware field ("VUF160") and takes the three digits
            // after "VUF" as a number.
            bool fwGt150 = System.Convert.ToInt16(this.ModuleVuf(sd.PsgBoardNameEnum.SiHc).Substring(3, 3)) >= 150;

            // The first branch covers older firmware, anything above 3200 MHz, or a unit that is
            // not high power; the else branch covers high-power units with newer firmware at or
            // below 3200 MHz. In both, each applicable option block assigns maxPower and a later
            // block overwrites an earlier one; with no match the value stays -999 before the
            // adjustments at the end.
            if (!fwGt150 || (freq_MHz > 3200) || !isHighPower)
            {
                if (isUpto20)
                {
                    // Conditions are tried top-down and the first match wins, e.g. 100 MHz with
                    // the LB filter on gives 12 even on a high-power unit.
                    if ((freq_MHz <= 10) || ((freq_MHz <= 250) & LBFilterOn))
                    {
                        maxPower = 12.0;
                    }
                    else if ((freq_MHz < 60) || ((freq_MHz <= 2000) & isFreqDoubler))
                    {
                        maxPower = 14.0;
                    }
                    else if ((freq_MHz <= 250) & (isHighPower))
                    {
                        maxPower = 19.0;
                    }
                    else if ((freq_MHz <= 3200) & isHighPower)
                    {
                        maxPower = 21.0;
                    }
                    else if ((freq_MHz <= 3200) || !isHighPower)
                    {
                        // Any unit that is not high power stops here, so the 10000 and 20000 MHz
                        // cases below apply only to high-power units. E.g. 8000 MHz, high power,
                        // not digital, with a step attenuator: 22 - 1 = 21.
                        maxPower = 15.0;
                    }
                    else if ((freq_MHz <= 10000) & (isHighPower))
                    {
                        if (isDgt)
                        {
                            maxPower = 18.0;
                        }
                        else
                        {
                            maxPower = 22.0;
                            if (hasStepAtten)
                                maxPower -= 1;
                        }
                    }
                    else if ((freq_MHz <= 20000) & (isHighPower))
                    {
                        if (isDgt)
                        {
                            maxPower = 18.0;
                        }
                        else
                        {
                            maxPower = 21.0;
                            if (hasStepAtten)
                                maxPower -= 2;
                        }
                    }
                    else
                    {
                        if (hasStepAtten)
                            maxPower = 13.0;
                        else
                            maxPower = 15.0;
                    }
                }

                // Above 20000 MHz no case matches, so maxPower keeps whatever an earlier block or
                // the -999 start gave. E.g. 10000 MHz with a step attenuator gives 27.
                if (isUpto31_8)
                {
                    if ((freq_MHz <= 250) & LBFilterOn)
                    {
                        maxPower = 16.0; // This is the "rare" case the band switch is on 
                    }
                    else if (((freq_MHz <= 2000) & LBFilterOn) || (freq_MHz <= 250))
                    {
                        maxPower = 19.0;
                    }
                    else if (freq_MHz <= 1000)
                    {
                        maxPower = 24.0;
                    }
                    else if (freq_MHz <= 6000)
                    {
                        maxPower = 28.0;
                    }
                    else if ((freq_MHz <= 14000) & hasStepAtten)
                    {
                        maxPower = 27.0;
                    }
                    else if (freq_MHz <= 14000)
                    {
                        maxPower = 28.0;
                    }
                    else if ((freq_MHz <= 17500) & hasStepAtten)
                    {
                        maxPower = 25.0;
                    }
                    else if (freq_MHz <= 17500)
                    {
                        maxPower = 26.0;
                    }
                    else if ((freq_MHz <= 20000) & hasStepAtten)
                    {
                        maxPower = 23.0;
                    }
                    else if (freq_MHz <= 20000)
                    {
                        maxPower = 24.0;
                    }
                }

                if (isUpto44 || isUpto40 || isUpto67) // UCS
                {
                    // Non-high-power, non-digital units get a flat 11, or 7 for the exact-match
                    // model, less 1 dB between 3200 and 17000 MHz and less 2 dB at other
                    // frequencies up to 40000 MHz with a step attenuator; e.g. 25000 MHz with a
                    // step attenuator gives 9.
                    if (!isHighPower & !isDgt)
                    {
                        if (isE827)
                        {
                            maxPower = 7.0;
                        }
                        else
                        {
                            maxPower = 11.0;
                            if ((freq_MHz > 3200) & (freq_MHz <= 17000) & hasStepAtten)
                                maxPower -= 1;
                            else if ((freq_MHz <= 40000) & hasStepAtten)
                                maxPower -= 2;
                        }
                    }
                    else if ((freq_MHz <= 10) || ((freq_MHz <= 250) & isFreqDoubler))
                    { maxPower = 11; } // mag saturation lim 
                    else if ((freq_MHz < 60) || ((freq_MHz <= 2000) & isFreqDoubler))
                    { maxPower = 13; } // mag saturation lim 
                    else if (freq_MHz <= 250)
                    { maxPower = 18; } // mag saturation lim 
                    else if (freq_MHz <= 3200) // 3.2GHz  
                    { maxPower = 20; } // mag saturation lim 
                    else if (isDgt)
                    {
                        // Digital units above 3200 MHz: with digital modulation on, the limit
                        // steps 11, 9, 7, 5 through 20, 32, 40 and 44 GHz; otherwise 14 up to
                        // 32000 MHz, 12 up to 40000 MHz, else 10. Each test reached calls
                        // DigModState, a separate query.
                        if ((freq_MHz <= 20000) & DigModState)
                        {
                            maxPower = 11; // mag saturation lim
                        }
                        else if ((freq_MHz <= 32000) & DigModState)
                        {
                            maxPower = 9;  // mag saturation lim
                        }
                        else if ((freq_MHz <= 40000) & DigModState)
                        {
                            maxPower = 7;  // mag saturation lim
                        }
                        else if ((freq_MHz <= 44000) & DigModState)
                        {
                            maxPower = 5;  // mag saturation lim
                        }
                        else if (freq_MHz <= 32000)
                        {
                            maxPower = 14.0;
                        }
                        else if (freq_MHz <= 40000)
                        {
                            maxPower = 12.0;
                        }
                        else
                        {
                            maxPower = 10.0;
                        }
                    }
                    else
                    {
                        // Non-digital high-power units: 19, 16 and 14 through 17, 37 and 40 GHz,
                        // each 2 dB lower with a step attenuator; above 40000 MHz no case matches.
                        if (freq_MHz <= 17000)
                        {
                            maxPower = 19;
                            if (hasStepAtten)
                                maxPower = 17;
                        }
                        else if (freq_MHz <= 37000)
                        {
                            maxPower = 16;
                            if (hasStepAtten)
                                maxPower = 14;
                        }
                        else if (freq_MHz <= 40000)
                        {
                            maxPower = 14;
                            if (hasStepAtten)
                                maxPower = 12;
                        }

                    } // end of high powered
                }

                if (isExtndUpto67 || isUpto70)
                {
                    // Not high power: 5, trimmed to 4 up to 20000 MHz and to 3 up to 70000 MHz
                    // when a step attenuator is present above 3200 MHz.
                    if (!isHighPower)
                    {
                        maxPower = 5;
                        if (hasStepAtten && (freq_MHz > 3200))
                        {
                            if (freq_MHz <= 20000)
                            {
                                maxPower = 4;
                            }
                            else if (freq_MHz <= 70000)
                            {
                                maxPower = 3;
                            }
                        }

                    }
                    else if ((freq_MHz <= 10) || ((freq_MHz <= 250) & isFreqDoubler))
                    {
                        maxPower = 10.0;
                    }
                    else if ((freq_MHz < 60) || ((freq_MHz <= 2000) & (isFreqDoubler)))	// frequency duoubler in the path
                    {
                        maxPower = 12.0;
                    }
                    else if (freq_MHz <= 250) // no frequency duoubler in the path
                    {
                        maxPower = 17.0;
                    }
                    else if (freq_MHz <= 3200) // no frequency duoubler in the path, accurate part
                    {
                        maxPower = 19.0;
                    }
                    else if ((freq_MHz <= 15000) & fwGt150)
                    {
                        // With newer firmware the step attenuator raises these two limits by 1 dB,
                        // while the older-firmware and higher-frequency cases below lower them.
                        // E.g. 12000 MHz, newer firmware, step attenuator: 18.
                        maxPower = 17.0;
                        if (hasStepAtten)
                            maxPower = 18.0;
                    }
                    else if ((freq_MHz <= 30000) & fwGt150)
                    {
                        maxPower = 13.0;
                        if (hasStepAtten)
                            maxPower = 14.0;
                    }
                    else if ((freq_MHz <= 20000) & (!fwGt150))
                    {
                        maxPower = 14.0;
                        if (hasStepAtten)
                            maxPower = 13.0;
                    }
                    else if (freq_MHz <= 65000)
                    {
                        maxPower = 11.0;
                        if (hasStepAtten)
                            maxPower = 9.0;
                    }
                    else if (freq_MHz <= 67000)
                    {
                        maxPower = 10.0;
                        if (hasStepAtten)
                            maxPower = 8.0;
                    }
                    else
                    {
                        maxPower = 8.0;
                        if (hasStepAtten)
                            maxPower = 6.0;
                    }

                }

                // With the harmonic suppressor on, this overrides every earlier block: 16 for
                // isUpto31_8, otherwise 14 at or below 1 MHz and 16 above.
                if (isHarOn)
                {
                    if (isUpto31_8)
                    {
                        maxPower = 16;
                    }
                    else
                    {
                        if (freq_MHz <= 1) maxPower = 14;
                        else maxPower = 16;
                    }
                }
            }
            else
            {
                // High-power, newer-firmware table for 3200 MHz and below: HAR on sets a flat
                // limit, otherwise the frequency doubler and then frequency decide. E.g. isUpto20
                // at 300 MHz with no doubler or HAR gives 20.
                if (isUpto20)
                {
                    if (isHarOn)
                    {
                        if (isFreqDoubler) maxPower = 11;
                        else maxPower = 16;
                    }
                    else if (isFreqDoubler & (freq_MHz <= 250)) maxPower = 15;
                    else if (isFreqDoubler & (freq_MHz <= 2000)) maxPower = 16;
                    else if (freq_MHz <= 10) maxPower = 14;
                    else if (freq_MHz < 60) maxPower = 16;
                    else if (freq_MHz <= 400) maxPower = 20;
                    else if (freq_MHz <= 3200) maxPower = 21;
                }

                // The cases reach 6000 MHz, and this branch is entered only at or below 3200 MHz,
                // so every frequency here gets a value.
                if (isUpto31_8)
                {
                    if (isHarOn)
                    {
                        if (isFreqDoubler) maxPower = 11;
                        else maxPower = 16;
                    }
                    else if (isFreqDoubler & (freq_MHz <= 250)) maxPower = 16;
                    else if (isFreqDoubler & (freq_MHz <= 2000)) maxPower = 18;
                    else if (freq_MHz <= 250) maxPower = 21;
                    else if (freq_MHz <= 1000) maxPower = 24;
                    else if (freq_MHz <= 6000) maxPower = 28;
                }

                if (isUpto44 || isUpto40 || isUpto67)
                {
                    if (isHarOn)
                    {
                        if (isFreqDoubler) maxPower = 10;
                        else maxPower = 15;
                    }
                    else if (isFreqDoubler & (freq_MHz <= 250)) maxPower = 14;
                    else if (isFreqDoubler & (freq_MHz <= 2000)) maxPower = 15;
                    else if (freq_MHz <= 10) maxPower = 13;
                    else if (freq_MHz < 60) maxPower = 15;
                    else if (freq_MHz <= 400) maxPower = 19;
                    else if (freq_MHz <= 3200) maxPower = 20;
                }

                if (isExtndUpto67 || isUpto70)
                {
                    if (isHarOn)
                    {
                        if (isFreqDoubler) maxPower = 9;
                        else maxPower = 14;
                    }
                    else if (isFreqDoubler & (freq_MHz <= 250)) maxPower = 13;
                    else if (isFreqDoubler & (freq_MHz <= 2000)) maxPower = 14;
                    else if (freq_MHz <= 10) maxPower = 12;
                    else if (freq_MHz < 60) maxPower = 14;
                    else if (freq_MHz <= 400) maxPower = 18;
                    else if (freq_MHz <= 3200) maxPower = 19;
                }
            }

            // Below 0.250 MHz on high-power units without isUpto31_8, the limit comes from a
            // recursive call at 0.250 MHz with high power forced, less 4 for sub-Hz options or 3
            // otherwise, or 7 with H1K, capped at 10. E.g. isUpto20, newer firmware, no HAR,
            // doubler or wide-path options: the call returns 14, so 0.1 MHz gives min(11, 10) =
            // 10.
            if ((freq_MHz < 0.250) & !isUpto31_8 & isHighPower) // Fixup to be higher power level for the 10 MHz branch directions
            {
                if (isSubHz) maxPower = GetMaxSpecPower(0.250, true) - 4;
                else
                {
                    if (isH1K)
                        maxPower = 7;
                    else
                        maxPower = GetMaxSpecPower(0.250, true) - 3;
                }

                maxPower = Math.Min(maxPower, 10);
            }

            // With the wide path on at or below 3200 MHz these values replace all earlier results:
            // 14.5 or 16 for isUpto20, else 14 or 15, split at 100 MHz.
            if (isWidePathOn & (freq_MHz <= 3200))
            {
                if (isUpto20)
                {
                    if (freq_MHz < 100) maxPower = 14.5;
                    else maxPower = 16;
                }
                else
                {
                    if (freq_MHz < 100) maxPower = 14;
                    else maxPower = 15;
                }
            }

            // With the option fitted but the wide path off, either branch takes 3 dB off at or
            // below 3200 MHz, including off a capped low-frequency result.
            if (isNoWidePath & (freq_MHz <= 2000))
            {
                maxPower -= 3;
            }
            else if (isNoWidePath & (freq_MHz <= 3200))
            {
                maxPower -= 3;
            }

            // With H18 or HTS plus 1EM, a further 0.5, 1, 1.5 or 2 dB is removed up to 10, 20, 32
            // and 44 GHz; above 44000 MHz nothing more is removed.
            if (hasH18OrHts & isDgt1EM)
            {
                if (freq_MHz <= 10000) maxPower -= 0.5;
                else if (freq_MHz <= 20000) maxPower -= 1;
                else if (freq_MHz <= 32000) maxPower -= 1.5;
                else if (freq_MHz <= 44000) maxPower -= 2;
            }

            return maxPower;
        }
        #endregion

        #region Model and Module methods 
        // Get model module number from an opt 550
        public string ModulePartNumber(sd.PsgBoardNameEnum moduleName)
        {
            // Maps the board to its card ID, reads the comma-separated header and returns field 1;
            // ModuleSerialNumber and ModuleVuf do the same for fields 2 and 3.
            string cardID = LookupModuleCardID(moduleName);
            string[] headerInfo = ReturnModuleHeaderInfo(cardID);
            // A header with fewer fields throws IndexOutOfRangeException when the field is
            // indexed.
            return headerInfo[1];
        }

        // Get model serial # from an opt 550
        public string ModuleSerialNumber(sd.PsgBoardNameEnum moduleName)
        {
            string cardID = LookupModuleCardID(moduleName);
            string[] headerInfo = ReturnModuleHeaderInfo(cardID);
            return headerInfo[2];
        }

        // Get SCPI module part number version (used for FW ver)
        public string ModuleVuf(sd.PsgBoardNameEnum moduleName)
        {
            string cardID = LookupModuleCardID(moduleName);
            string[] headerInfo = ReturnModuleHeaderInfo(cardID);
            return headerInfo[3];
        }
        #endregion

        #region HelpFunctions
        // Does a power search on demand (this puts a power offset into the cal array)
        public void DoPowerSearch()
        {
            // Runs one power search and waits on operation complete before returning.
            WriteDevice("pow:alc:sear once");
            OperationComplete();
        }

        public void PerformUserClampAdjustment()
        {
            WriteDevice(":SERVICE:PROD:ADJUSTMENT:LIMIT");
        }

        public void Perform521DetectorAdjustment()
        {
            WriteDevice(":SERV:ADJ:OPT:DET");
        }

        // Multi-module support
        // Returns the module header info
        //  element[0] = option ("OPT 113")
        //  element[1] = model (E8267D-113 (E8267C))
        //  element[2] = serial
        //  element[3] = Firmware (VUF000)
        // Private helper function
        private string[] ReturnModuleHeaderInfo(string cardID)
        {
            string[] headerItem;

            // get the header info for this module
            try
            {
                // Any failure in the query is replaced by an exception naming the card ID.
                string queryResponse = QueryDevice("serv:prod:card:data? \"" + cardID + "\"");

                // Surrounding double quotes are trimmed before splitting on commas; the fields
                // themselves are not trimmed, so a reply of "A, B,C,D" keeps the space in ' B'.
                headerItem = queryResponse.Trim('\"').Split(',');
            }
            catch
            {
                throw new Exception("problem during read of \"" + cardID + "\" header info.");
            }

            return headerItem;
        }

        // Returns the Name for the cardID
        // Private helper function
        private string LookupModuleCardID(sd.PsgBoardNameEnum moduleName)
        {
            string moduleCardName;
            // Maps each board enum to the card name the header query expects; any board without a
            // case throws.
            switch (moduleName)
            {
                case sd.PsgBoardNameEnum.Connector:
                    moduleCardName = "MOTHERBOARD";
                    break;
                case sd.PsgBoardNameEnum.Cpu:
                    moduleCardName = "CPU";
                    break;
                case sd.PsgBoardNameEnum.Serial0:
                    moduleCardName = "SER SLOT 0";
                    break;
                case sd.PsgBoardNameEnum.Serial1:
                    moduleCardName = "SER SLOT 1";
                    break;
                case sd.PsgBoardNameEnum.Serial2:
                    moduleCardName = "SER SLOT 2";
                    break;
                case sd.PsgBoardNameEnum.Serial3:
                    moduleCardName = "SER SLOT 3";
                    break;
                case sd.PsgBoardNameEnum.MonoLoop:
                    moduleCardName = "PAR SLOT 9";
                    break;
                case sd.PsgBoardNameEnum.SiSw:
                    moduleCardName = "PAR SLOT 0";
                    break;
                case sd.PsgBoardNameEnum.SiLo:
                    moduleCardName = "PAR SLOT 1";
                    break;
                case sd.PsgBoardNameEnum.SiDr:
                    moduleCardName = "PAR SLOT 2";
                    break;
                case sd.PsgBoardNameEnum.SiRc:
                    moduleCardName = "PAR SLOT 4";
                    break;
                case sd.PsgBoardNameEnum.SiRt:
                    moduleCardName = "PAR SLOT 5";
                    break;
                case sd.PsgBoardNameEnum.SiHc:
                    moduleCardName = "PAR SLOT 3";
                    break;
                default:
                    throw new Exception("No Case for " + moduleName.ToString() + " in \"ModuleCardIDLookup\"");
            }
            return moduleCardName;
        }

        #region PsgUtilities
        // Uses fractional frequency to draw a circle - do not touch - (old style does not need to be updated)
        // this method is specitic to PSG I/Q line lengths.
        public void IqCirclePoint(sd.IPsgAdjustment instrument, int iqPosition, string calSource, int delayTimeMsec, double scale)
        {
            string callingFunction = "PsgUtils.IqCirclePoint";

            double ROOT2ON2 = Math.Sqrt(2.0) / 2.0;  // sin(45) or cos(45)
            const double MAX_SCALE = 2.0; // Function requires point values ranging from -2.4 to +2.4  This value is good that the calculations wouldn't get over-ranged.
            const double MIN_SCALE = -2.0; // Function requires point values ranging from -2.4 to +2.4  This value is good that the calculations wouldn't get over-ranged.
            const double hw2047 = 2047.0;  // points are -4095 to +4095, calculations based on center 
            const double hw4095 = 4095.0;  // points are -4095 to +4095, calculations based on center 

            double reqPt_I, reqPt_Q;
            string cal_I_mux, cal_I_dac_polSlct, cal_Q_mux, cal_Q_dac_polSlct;

            // Make sure we have scale between -2 and +2
            if ((scale < MIN_SCALE) || (scale > MAX_SCALE))
            {
                LoggingUtils.logErrorMessage(callingFunction, "IQ circle scale factor out of range.");
                // An out-of-range scale is logged and passed through MiscUtils.clip with the -2
                // and 2 limits instead of being rejected.
                scale = MiscUtils.clip(scale, MIN_SCALE, MAX_SCALE);
            }

            // Initializations to stop compiler warnings.
            double origin_I = 0.0;
            double origin_Q = 0.0;
            double halfWidth = 0.0;

            // Dependent on path the values of 0.0 and 2047 or 4095 depend on the path recieved
            //   in the case of the MUX calibration lines are consistent 
            //   but in the case of aux input SDUF is present and the latches are all assumed to be zero
            //   watch out for this special case.
            //
            //  NOTE THERE ARE NO USER CALIBRATED VALUES USED FOR THE CAL_MUX LINES  
            //       the IQ COMPENSATION is a "hardware" path and not under test 
            //       therefore the values are static for all instruments so far
            switch (calSource)
            {
                // Only these two source names set a half width; any other string leaves halfWidth
                // at 0, so every position becomes the origin, and since the latch block below
                // matches only these same names, just the delay runs.
                case "IQ MUX":
                    halfWidth = hw2047;
                    origin_I = 0.0;  // essentially these 0.0's are the latch offset terms
                    origin_Q = 0.0;  // essentially these 0.0's are the latch offset terms
                    break;
                case "IQ MUX I":
                    halfWidth = hw4095;
                    origin_I = 0.0;  // essentially these 0.0's are the latch offset terms
                    origin_Q = 0.0;  // essentially these 0.0's are the latch offset terms
                    break;
            }

            // Assume all is well, convert fraction to int for each reqPt

            switch (iqPosition)
            {

                case 0:
                    reqPt_I = origin_I + halfWidth * scale;
                    reqPt_Q = origin_Q;
                    break;
                case 1:
                    reqPt_I = (origin_I + halfWidth * scale * ROOT2ON2);
                    reqPt_Q = reqPt_I;
                    break;
                case 2:
                    reqPt_I = origin_I;
                    reqPt_Q = (origin_Q + halfWidth * scale);
                    break;
                case 3:
                    reqPt_I = origin_I - halfWidth * scale * ROOT2ON2;
                    reqPt_Q = origin_Q + halfWidth * scale * ROOT2ON2;
                    break;
                case 4:
                    reqPt_I = (origin_I - halfWidth * scale);
                    reqPt_Q = origin_Q;
                    break;
                case 5:
                    reqPt_I = (origin_I - halfWidth * scale * ROOT2ON2);
                    reqPt_Q = reqPt_I;
                    break;
                case 6:
                    reqPt_I = origin_I;
                    reqPt_Q = (origin_Q - halfWidth * scale);
                    break;
                case 7:
                    reqPt_I = origin_I + halfWidth * scale * ROOT2ON2;
                    reqPt_Q = origin_Q - halfWidth * scale * ROOT2ON2;
                    break;
                case 8:
                    reqPt_I = origin_I;
                    reqPt_Q = origin_Q;
                    break;
                case 9:
                    reqPt_I = origin_I + halfWidth * scale * 0.3162;
                    reqPt_Q = origin_Q;
                    break;
                default:
                    throw new Exception("Invalid point passed into SlugUtilities.IqCirclePoint Algorithm");
            }

            // Math.Round rounds half to even by default, so an exact .5 goes to the even
            // neighbour, e.g. 1446.5 becomes 1446.
            reqPt_I = Math.Round(reqPt_I);
            reqPt_Q = Math.Round(reqPt_Q);

            // PSG section 
            // Non SCPI commands 
            if ((calSource == "IQ MUX") || (calSource == "IQ MUX I"))
            {
                // Each signed coordinate is split into a magnitude for the DAC latch and a
                // polarity code: 0 for zero, 1 for negative, 2 for positive. E.g. position 4 at IQ
                // MUX scale 1 sends I DAC 2047 with polarity 1 and Q DAC 0 with polarity 0.
                double cal_I_pol = 0.0;
                double cal_Q_pol = 0.0;

                // I-side
                if (reqPt_I == 0)
                {
                    cal_I_pol = 0.0;
                }
                else if (reqPt_I < 0)
                {
                    cal_I_pol = 1.0;
                    reqPt_I = -reqPt_I;
                }
                else if (reqPt_I > 0)
                {
                    cal_I_pol = 2.0;
                }

                // Q-side
                if (reqPt_Q == 0)
                {
                    cal_Q_pol = 0.0;
                }
                else if (reqPt_Q < 0)
                {
                    cal_Q_pol = 1.0;
                    reqPt_Q = -reqPt_Q;
                }
                else if (reqPt_Q > 0)
                {
                    cal_Q_pol = 2.0;
                }

                cal_I_mux = "IQM: CAL_I_DAC";
                cal_I_dac_polSlct = "IQM: CAL_I_POL_SELECT";
                cal_Q_mux = "IQM: CAL_Q_DAC";
                cal_Q_dac_polSlct = "IQM: CAL_Q_POL_SELECT";
                instrument.WriteLatch(cal_I_mux, reqPt_I);
                instrument.WriteLatch(cal_I_dac_polSlct, cal_I_pol);
                instrument.WriteLatch(cal_Q_mux, reqPt_Q);
                instrument.WriteLatch(cal_Q_dac_polSlct, cal_Q_pol);
            }

            // A delay of 0 or less skips the wait.
            if (delayTimeMsec > 0)
            {
                MiscUtils.sleep(delayTimeMsec);
            }

        }

        /// <summary>
        /// Same computation with scale fixed at 1 and a 40 ms delay; DigModSource uses this form
        /// for its Aux source. Position 9 here leaves out scale, which gives the same point since
        /// scale is 1.
        /// </summary>
        public void IqCirclePoint(sd.IPsgAdjustment instrument, int iqPosition, string calSource)
        {
            string callingFunction = "PsgUtils.IqCirclePoint";

            double ROOT2ON2 = Math.Sqrt(2.0) / 2.0;  // sin(45) or cos(45)
            const double MAX_SCALE = 2.0; // Function requires point values ranging from -2.4 to +2.4  This value is good that the calculations wouldn't get over-ranged.
            const double MIN_SCALE = -2.0; // Function requires point values ranging from -2.4 to +2.4  This value is good that the calculations wouldn't get over-ranged.
            const double hw2047 = 2047.0;  // points are -4095 to +4095, calculations based on center 
            const double hw4095 = 4095.0;  // points are -4095 to +4095, calculations based on center 

            double reqPt_I, reqPt_Q;
            string cal_I_mux, cal_I_dac_polSlct, cal_Q_mux, cal_Q_dac_polSlct;

            double scale = 1.0;
            int delayTimeMsec = 40;

            // Make sure we have scale between -2 and +2
            if ((scale < MIN_SCALE) || (scale > MAX_SCALE))
            {
                LoggingUtils.logErrorMessage(callingFunction, "IQ circle scale factor out of range.");
                scale = MiscUtils.clip(scale, MIN_SCALE, MAX_SCALE);
            }

            // Initializations to stop compiler warnings.
            double origin_I = 0.0;
            double origin_Q = 0.0;
            double halfWidth = 0.0;

            // Dependent on path the values of 0.0 and 2047 or 4095 depend on the path recieved
            //   in the case of the MUX calibration lines are consistent 
            //   but in the case of aux input SDUF is present and the latches are all assumed to be zero
            //   watch out for this special case.
            switch (calSource)
            {
                case "IQ MUX":
                    halfWidth = hw2047;
                    origin_I = 0.0;
                    origin_Q = 0.0;
                    break;
                case "IQ MUX I":
                    halfWidth = hw4095;
                    origin_I = 0.0;
                    origin_Q = 0.0;
                    break;
            }


            // Assume all is well, convert fraction to int for each reqPt
            switch (iqPosition)
            {

                case 0:
                    reqPt_I = origin_I + halfWidth * scale;
                    reqPt_Q = origin_Q;
                    break;
                case 1:
                    reqPt_I = origin_I + halfWidth * scale * ROOT2ON2;
                    reqPt_Q = reqPt_I;
                    break;
                case 2:
                    reqPt_I = origin_I;
                    reqPt_Q = origin_Q + halfWidth * scale;
                    break;
                case 3:
                    reqPt_I = origin_I - halfWidth * scale * ROOT2ON2;
                    reqPt_Q = origin_Q + halfWidth * scale * ROOT2ON2;
                    break;
                case 4:
                    reqPt_I = origin_I - halfWidth * scale;
                    reqPt_Q = origin_Q;
                    break;
                case 5:
                    reqPt_I = origin_I - halfWidth * scale * ROOT2ON2;
                    reqPt_Q = reqPt_I;
                    break;
                case 6:
                    reqPt_I = origin_I;
                    reqPt_Q = origin_Q - halfWidth * scale;
                    break;
                case 7:
                    reqPt_I = origin_I + halfWidth * scale * ROOT2ON2;
                    reqPt_Q = origin_Q - halfWidth * scale * ROOT2ON2;
                    break;
                case 8:
                    reqPt_I = origin_I;
                    reqPt_Q = origin_Q;
                    break;
                case 9:
                    reqPt_I = origin_I + halfWidth * 0.3162;
                    reqPt_Q = origin_Q;
                    break;
                default:
                    throw new Exception("Invalid point passed into SlugUtilities.IqCirclePoint Algorithm");
            }

            reqPt_I = Math.Round(reqPt_I);
            reqPt_Q = Math.Round(reqPt_Q);

            // PSG section 
            // Non SCPI commands 
            if ((calSource == "IQ MUX") || (calSource == "IQ MUX I"))
            {
                double cal_I_pol = 0.0;
                double cal_Q_pol = 0.0;

                // I-side
                if (reqPt_I == 0)
                {
                    cal_I_pol = 0.0;
                }
                else if (reqPt_I < 0)
                {
                    cal_I_pol = 1.0;
                    reqPt_I = -reqPt_I;
                }
                else if (reqPt_I > 0)
                {
                    cal_I_pol = 2.0;
                }

                // Q-side
                if (reqPt_Q == 0)
                {
                    cal_Q_pol = 0.0;
                }
                else if (reqPt_Q < 0)
                {
                    cal_Q_pol = 1.0;
                    reqPt_Q = -reqPt_Q;
                }
                else if (reqPt_Q > 0)
                {
                    cal_Q_pol = 2.0;
                }

                cal_I_mux = "IQM: CAL_I_DAC";
                cal_I_dac_polSlct = "IQM: CAL_I_POL_SEL";
                cal_Q_mux = "IQM: CAL_Q_DAC";
                cal_Q_dac_polSlct = "IQM: CAL_Q_POL_SEL";
                instrument.WriteLatch(cal_I_mux, reqPt_I);
                instrument.WriteLatch(cal_I_dac_polSlct, cal_I_pol);
                instrument.WriteLatch(cal_Q_mux, reqPt_Q);
                instrument.WriteLatch(cal_Q_dac_polSlct, cal_Q_pol);
            }

            if (delayTimeMsec > 0)
            {
                MiscUtils.sleep(delayTimeMsec);
            }

        }

        public override void PowerOnPreset()
        {
            // The caller's timeout is saved so both exits, success and the 120 s failure, can put
            // it back.
            int timeout = TimeOut_ms;

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Summary, "Presetting DUT ...", 30);

            // we want to make sure we proceed even if power failed.
            TimeOut_ms = 500;
            // Power-on and preset types are written before the production power-up command that
            // restarts the unit.
            this.WriteDevice("SYST:PON:TYPE PRESET");
            this.WriteDevice("SYST:PRES:TYPE NORMAL");

            // "serv:prod:pup" changes attenuator hold since it will be lowering the power
            // after preset.
            this.WriteDevice("SERV:PRODUCTION:PUP");

            // ABUS is reset on preset power on.
            mAbusNode = "";

            bool isOnLine = false;
            DateTime startTime = System.DateTime.Now;
            // Fixed 10 s wait before polling; the 120 s limit below is measured from startTime,
            // taken before this wait, so polling gets about 110 s at most.
            MiscUtils.sleep(10000); // this device takes some time to come back after present power on 
            while (!isOnLine)
            {
                try
                {
                    // Any exception from *OPC? counts as still offline, and the loop retries with
                    // no pause of its own.
                    this.QueryDevice("*OPC?");
                    isOnLine = true;
                }
                catch
                { }

                if ((DateTime.Now - startTime).TotalMilliseconds > 120000)
                {
                    string errMsg = "Error during DUT Power On Preset.  Failed to reestablish connection to DUT.";
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Summary, errMsg);
                    TimeOut_ms = timeout;
                    throw new Exception(errMsg);
                }
            }
            // The extra 3 s lets the instrument settle after it first answers, then the caller's
            // timeout is put back, as it is when the poll times out and throws.
            MiscUtils.sleep(3000);
            TimeOut_ms = timeout;

            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Summary, "DUT Preset");
        }
        #endregion

        #endregion

        #endregion
    }
}
