/*
 * Unit tests that drive PsgAdjustmentDriver against a SimulatedInstrument and check the exact
 * command strings it sends, in order, along with the values it returns from canned replies. Each
 * test builds a simulator with a model string and optional option codes, registers replies for the
 * queries the driver will make, and then calls driver members. The tests often clear io.Sent
 * between phases so that each assertion covers only one phase. The sequences they pin down include
 * which members query the instrument and which return cached results, and which members are gated
 * by model, option codes or firmware.
 */
using System;
using System.Collections.Generic;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.SS;
using Stubs;
using Xunit;

namespace Tests
{
    public class PsgTests
    {
        /// <summary>
        /// PowerOnPreset must send the four commands in this order, ending with an *OPC? wait, and
        /// must leave the configured timeout at 3000 afterwards.
        /// </summary>
        [Fact]
        public void PowerOnPreset_PsgPresetsAndPollsUntilOnline()
        {
            SimulatedInstrument io = Sim.Instrument("E8257D");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);
            psg.TimeOut_ms = 3000;

            psg.PowerOnPreset();

            Assert.Equal(new[] { "SYST:PON:TYPE PRESET", "SYST:PRES:TYPE NORMAL", "SERV:PRODUCTION:PUP", "*OPC?" }, io.Sent);
            Assert.Equal(3000, psg.TimeOut_ms);
        }

        [Fact]
        public void Output_SetsAndReadsTheSource()
        {
            // Each Answer call pairs a query string with the reply the simulator returns for it.
            // The option string enables the option-gated members that are exercised at the end of
            // the test.
            SimulatedInstrument io = Sim.Instrument("E8257D", "1EH,H18,HTS");
            io.Answer("source:pow?", "-5");
            io.Answer("output:stat?", "1");
            io.Answer("OUTput:MODulation:STATe?", "0");
            io.Answer(":POW:ALC:LEV?", "2.5");
            io.Answer(":POW:ATT?", "20");
            io.Answer("pow:alc:stat?", "0");
            io.Answer("pow:att:auto?", "0");
            io.Answer("DIAGnostic:BLOCk:ATTenuation:TRIP?", "12.5");
            io.Answer("freq? max", "20E9");
            io.Answer("freq? min", "250E3");
            io.Answer("source:lbfilter?", "1");
            io.Answer("Freq:LBP?", "WIDE");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.Frequency_MHz = 2000;
            Assert.Equal(2000, psg.Frequency_MHz);
            psg.Amplitude_dBm = -5;
            Assert.Equal(-5, psg.Amplitude_dBm);
            psg.RFState = true;
            Assert.True(psg.RFState);
            psg.ModulationState = false;
            Assert.False(psg.ModulationState);
            // Clears the log so that the next assertion lists only the commands from the level and
            // attenuator block.
            io.Sent.Clear();

            // The getter returns the instrument's reply, not the value just set, so setting 2
            // reads back 2.5. Both level setters send "pow:att:auto 0" before their level command.
            psg.AlcLevel_dBm = 2;
            Assert.Equal(2.5, psg.AlcLevel_dBm);
            psg.AttenLevel_dB = 20;
            Assert.Equal(20, psg.AttenLevel_dB);
            psg.AlcOpen = true;
            Assert.True(psg.AlcOpen);
            // The hold state is the inverse of auto attenuation. Setting false sends "pow:att:auto
            // 1", and the reply "0" to "pow:att:auto?" reads back as true.
            psg.AttenHoldState = false;
            Assert.True(psg.AttenHoldState);
            Assert.Equal(12.5, psg.AttenTripPoint);
            psg.InternalFrequencyReference = true;
            Assert.True(psg.InternalFrequencyReference);
            Assert.Equal(new[] { "pow:att:auto 0", ":POW:ALC:LEV 2 dBm", ":POW:ALC:LEV?", "pow:att:auto 0", ":POW:ATT 20 DB", ":POW:ATT?",
                "POW:ALC:STATe 0", "pow:alc:stat?", "pow:att:auto 1", "pow:att:auto?", "DIAGnostic:BLOCk:ATTenuation:TRIP?",
                "ROSC:SOUR INT", "ROSC:SOUR?" }, io.Sent);
            io.Sent.Clear();

            // Each limit is queried only once even though it is read twice, so the value is
            // cached. Replies in Hz become MHz, so 20E9 gives 20000 and 250E3 gives 0.25.
            Assert.Equal(20000, psg.MaxFrequency_MHz);
            Assert.Equal(20000, psg.MaxFrequency_MHz);
            Assert.Equal(0.25, psg.MinFrequency_MHz);
            Assert.Equal(0.25, psg.MinFrequency_MHz);
            Assert.False(psg.IsDigital);
            Assert.Equal(PsgProductVintageEnum.Current, psg.ProductVintage);
            // The expected list holds a single "diag:info:opt?", so the option codes are read once
            // and reused by the later gated members.
            psg.LBFilterOn = true;
            Assert.True(psg.LBFilterOn);
            psg.H18DownConvOn = true;
            Assert.True(psg.H18DownConvOn);
            // Setting false sends "freq:lbp norm", but the reply to "Freq:LBP?" is still "WIDE",
            // so the getter reports true.
            psg.HTSWideFMPathOn = false;
            Assert.True(psg.HTSWideFMPathOn);
            // HarOn reads back through "FREQ:LBP?", which is cased differently from the answered
            // "Freq:LBP?"; the test expects false after the last write.
            psg.HarOn = true;
            psg.HarOn = false;
            Assert.False(psg.HarOn);
            psg.BBFreqOffset = 5;
            Assert.Equal(new[] { "freq? max", "freq? min", "diag:info:opt?", "SOURCE:LBFILTER ON", "source:lbfilter?",
                "freq:lbp wide", "Freq:LBP?", "freq:lbp norm", "Freq:LBP?", "FREQ:LBP LNO", "FREQ:LBP NORM", "FREQ:LBP?",
                "SERVice:PRODuction:CALibrate:SOURce:FREQuency:OFFSet 5" }, io.Sent);
        }

        /// <summary>
        /// With a different model and none of the relevant option codes, every gated setter sends
        /// nothing and every getter reports false. Only one options query and one identity query
        /// appear for all eight calls.
        /// </summary>
        [Fact]
        public void Output_OptionAndModelGatedMembersDoNothingWithout()
        {
            SimulatedInstrument io = Sim.Instrument("E8267D", "UNT");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.LBFilterOn = true;
            psg.H18DownConvOn = true;
            psg.HTSWideFMPathOn = true;
            psg.HarOn = true;

            Assert.False(psg.LBFilterOn);
            Assert.False(psg.H18DownConvOn);
            Assert.False(psg.HTSWideFMPathOn);
            Assert.False(psg.HarOn);
            Assert.Equal(new[] { "diag:info:opt?", "*IDN?" }, io.Sent);
        }

        /// <summary>
        /// Only the row with the digital model, DM state "1" and the Ext configuration re-measures
        /// the external level. That row also brackets the measurement with auto attenuation off and
        /// ends with it back on as the last command sent.
        /// </summary>
        [Theory]
        [InlineData("E8257D", "1", IQAutoAttenConfigEnum.Ext, false)]
        [InlineData("E8267D", "0", IQAutoAttenConfigEnum.Ext, false)]
        [InlineData("E8267D", "1", IQAutoAttenConfigEnum.IQ, false)]
        [InlineData("E8267D", "1", IQAutoAttenConfigEnum.Ext, true)]
        public void Output_FrequencyReattenuatesOnlyWhenDigitalAndExternal(string model, string dmState, IQAutoAttenConfigEnum config, bool reattenuated)
        {
            SimulatedInstrument io = Sim.Instrument(model);
            io.Answer(":SOUR:DM:STAT?", dmState);
            io.Answer("dm:mod:att:ext:lev?", "0.5");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);
            psg.IQAutoAttenConfiguration = config;
            io.Sent.Clear();

            psg.Frequency_MHz = 1000;

            // Frequency goes out in Hz, so 1000 MHz becomes 1000000000, and it is always the first
            // command.
            Assert.Equal(":SOURce:FREQuency 1000000000", io.Sent[0]);
            Assert.Equal(reattenuated, io.Sent.Contains("dm:mod:att:ext:lev:meas"));
            Assert.Equal(reattenuated, io.Sent.Contains("dm:mod:att:auto off") && io.Sent.IndexOf("dm:mod:att:auto on") == io.Sent.Count - 1);
        }

        /// <summary>
        /// Setting an external source turns DM on first. The IQ configuration reads back without
        /// any query, so it is cached. IQExtInputRms switches the configuration to Ext itself,
        /// measures twice, then queries the level.
        /// </summary>
        [Fact]
        public void DigitalModulation_SelectsSourceAndIqAttenuation()
        {
            SimulatedInstrument io = Sim.Instrument("E8267D");
            io.Answer(":SOUR:DM:STAT?", "1");
            io.Answer("dm:mod:att:ext:lev?", "0.25");
            io.Answer("dm:mod:att:auto?", "1");
            io.Answer("DM:MOD:ATT?", "10");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.DigModSource = DigModSourceEnum.Ext;
            Assert.Equal(DigModSourceEnum.Ext, psg.DigModSource);
            Assert.True(psg.DigModState);
            psg.IQAutoAttenConfiguration = IQAutoAttenConfigEnum.IQ;
            Assert.Equal(IQAutoAttenConfigEnum.IQ, psg.IQAutoAttenConfiguration);
            Assert.Equal(0.25, psg.IQExtInputRms);
            // The getter reflects the reply "1" to "dm:mod:att:auto?", so it reports On even
            // though Off was written.
            psg.IQAttenState = IQAttenEnum.Off;
            Assert.Equal(IQAttenEnum.On, psg.IQAttenState);
            // The requested 50 goes out as 40; the getter then returns the instrument's reply of
            // 10.
            psg.IQAtten = 50;
            Assert.Equal(10, psg.IQAtten);

            Assert.Equal(new[] { ":SOUR:DM:STAT 1", "source:dm:external:source Ext", "*IDN?", ":SOUR:DM:STAT?", "dm:mod:att:ext IQ",
                "dm:mod:att:ext Ext", "dm:mod:att:ext:lev:meas", "dm:mod:att:ext:lev:meas", "dm:mod:att:ext:lev?",
                "dm:mod:att:auto off", "dm:mod:att:auto?", "DM:MODulation:ATTen 40", "DM:MOD:ATT?" }, io.Sent);
        }

        /// <summary>
        /// The Cal source sends the DM source command and then writes the three IQM latches in this
        /// order.
        /// </summary>
        [Fact]
        public void DigitalModulation_CalSourceAssertsItsLatches()
        {
            SimulatedInstrument io = Sim.Instrument("E8267D");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.DigModSource = DigModSourceEnum.Cal;

            Assert.Equal(new[] { ":SOUR:DM:STAT 1", ":SOUR:DM:SOUR CAL" }, io.Sent.GetRange(0, 2));
            Assert.Equal(new[] { "IQM: IQ_POL_SEL=1", "IQM: OFFSET_CAL_ON_L=0", "IQM: CAL_ON=0" }, Sim.LatchWrites(io));
        }

        /// <summary>
        /// The Aux source switches the DM hardware to EXT, writes the polarity, calibration and DAC
        /// latches, and finishes with an external level measurement. That measurement turns auto
        /// attenuation off and then back on.
        /// </summary>
        [Fact]
        public void DigitalModulation_AuxSourceSetsCirclePointAndMeasuresExternalLevel()
        {
            SimulatedInstrument io = Sim.Instrument("E8267D");
            io.Answer("dm:mod:att:ext:lev?", "0.25");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.DigModSource = DigModSourceEnum.Aux;

            Assert.Equal(new[] { ":SOUR:DM:STAT 1", ":SOUR:DM:SOUR EXT" }, io.Sent.GetRange(0, 2));
            Assert.Equal(new[] { "IQM: IQ_POL_SEL=0", "IQM: OFFSET_CAL_ON_L=1", "IQM: CAL_ON=1", "IQM: CAL_I_DAC=2047",
                "IQM: CAL_I_POL_SEL=2", "IQM: CAL_Q_DAC=0", "IQM: CAL_Q_POL_SEL=0" }, Sim.LatchWrites(io));
            Assert.Equal(new[] { "dm:mod:att:ext Ext", "dm:mod:att:ext:lev:meas", "dm:mod:att:ext:lev:meas", "dm:mod:att:ext:lev?",
                "dm:mod:att:auto off", "dm:mod:att:auto on" }, io.Sent.GetRange(io.Sent.Count - 6, 6));
        }

        /// <summary>
        /// Because DM reads back as on, it is switched off before the wideband option is checked
        /// and the wideband path is enabled. Leaving for Int disables wideband first and then
        /// re-enables DM.
        /// </summary>
        [Fact]
        public void DigitalModulation_WidebandSourceNeedsItsOptionAndCleansUpAfter()
        {
            SimulatedInstrument io = Sim.Instrument("E8267D", "016");
            io.Answer(":SOUR:DM:STAT?", "1");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.DigModSource = DigModSourceEnum.WdmPb;
            psg.DigModSource = DigModSourceEnum.Int;

            Assert.Equal(new[] { "*IDN?", ":SOUR:DM:STAT?", ":SOUR:DM:STAT 0", "diag:info:opt?", "source:wdm:stat on",
                "source:wdm:state off", ":SOUR:DM:STAT 1", "source:dm:external:source Int" }, io.Sent);
        }

        /// <summary>
        /// With the option string lacking the wideband option, WdmPb throws, and InternalIQ throws
        /// with a fixed message. Neither failure changes the stored source, which stays Pbb.
        /// </summary>
        [Fact]
        public void DigitalModulation_UnsupportedSourcesThrowAndKeepTheSource()
        {
            SimulatedInstrument io = Sim.Instrument("E8267D", "UNT");
            io.Answer(":SOUR:DM:STAT?", "0");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);
            psg.DigModSource = DigModSourceEnum.Pbb;

            Exception wideband = Assert.Throws<Exception>(() => psg.DigModSource = DigModSourceEnum.WdmPb);
            Exception internalIq = Assert.Throws<Exception>(() => psg.DigModSource = DigModSourceEnum.InternalIQ);

            Assert.Contains("WB IQ option not present", wideband.Message);
            Assert.Equal("No support for InternalIQ in DigModSource", internalIq.Message);
            Assert.Equal(DigModSourceEnum.Pbb, psg.DigModSource);
        }

        [Fact]
        public void LatchesAndAbus_WritesReadsAndMeasures()
        {
            SimulatedInstrument io = Sim.Instrument("E8257D");
            // Replies to the selection query are given in order. The first write sees "other" and
            // sends a select command; the later calls see the latch already selected and skip it.
            io.Answer("diag:latch:sel?", "\"other\"", "IQM: GAIN");
            io.Answer("diag:latch:val?", "7");
            io.Answer("diag:bloc:abus:aver?", "0.25");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.WriteLatch("IQM: GAIN", 5);
            psg.WriteLatch("IQM: GAIN", "1.5");
            Assert.Equal(7, psg.ReadLatch("IQM: GAIN"));
            Assert.Equal(0.25, psg.ReadAbus("RF: DET", 10, 1, 0));
            psg.CalAbusNode("RF: DET", 4, 8);
            psg.ZeroAbusNode();

            // ReadAbus(…, 10, 1, 0) produces the averaging arguments "10,2,1". The trailing ",1"
            // depends on firmware, as the next theory shows. CalAbusNode waits on *OPC?, and
            // ZeroAbusNode selects the CPU ACOM node.
            Assert.Equal(new[] { "diag:latch:sel?", "diag:latch:sel \"IQM: GAIN\"", "diag:latch:val 5", "diag:latch:sel?",
                "diag:latch:val 1.5", "diag:latch:sel?", "diag:latch:val?", "*IDN?", "diag:bloc:abus \"RF: DET\"",
                "diag:bloc:abus:aver? 10,2,1", "diag:bloc:abus \"RF: DET\";", "diag:bloc:abus:cal 4,8", "*OPC?",
                "diag:bloc:abus \"CPU: ACOM_ABUS\";" }, io.Sent);
        }

        /// <summary>
        /// Firmware is the fourth comma field of the *IDN? reply. Only C.06.10 gets the third
        /// averaging argument, while C.05.90 and B.07.00 send just two.
        /// </summary>
        [Theory]
        [InlineData("C.06.10", "diag:bloc:abus:aver? 5,3.5,1")]
        [InlineData("C.05.90", "diag:bloc:abus:aver? 5,3.5")]
        [InlineData("B.07.00", "diag:bloc:abus:aver? 5,3.5")]
        public void LatchesAndAbus_AbusCommandFormByFirmware(string firmware, string averageQuery)
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("*IDN?", "Maker,E8257D,SN0001," + firmware);
            io.Answer("diag:bloc:abus:aver?", "1");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.ReadAbus("RF: DET", 5, 3.5, 0);

            Assert.Equal(averageQuery, io.Sent[io.Sent.Count - 1]);
        }

        /// <summary>
        /// TurnOn sends the state before the source. Deviation readback converts 100000 Hz to 100
        /// kHz. The rate and coupling commands embed the current path and source, as in
        /// "FM:Ext1:FREQ". The AM type and mode read back without queries.
        /// </summary>
        [Fact]
        public void AnalogModulation_BuildsCommandsFromPathAndSource()
        {
            SimulatedInstrument io = Sim.Instrument("E8257D");
            io.Answer("FM:DEV?", "100000");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.TurnOnAnalogModulation(PsgAnalogModulationPathEnum.FM, PsgAnalogModulationSourceEnum.Ext1);
            psg.FmDeviation_kHz = 100;
            Assert.Equal(100, psg.FmDeviation_kHz);
            psg.InternalSourceRate_kHz = 1;
            psg.ExtInCoupling = "DC";
            Assert.Equal("DC", psg.ExtInCoupling);
            psg.AMType = PsgAnalogModulationAMTypeEnum.Exponential;
            psg.AMMode = PsgAnalogModulationAMModeEnum.Deep;
            psg.TurnOffAnalogModulation(PsgAnalogModulationPathEnum.FM, PsgAnalogModulationSourceEnum.Ext1);

            Assert.Equal(PsgAnalogModulationAMTypeEnum.Exponential, psg.AMType);
            Assert.Equal(PsgAnalogModulationAMModeEnum.Deep, psg.AMMode);
            Assert.Equal(new[] { "FM:STAT ON", "FM:SOUR Ext1", "FM:DEV 100 KHZ", "FM:DEV?", "FM:Ext1:FREQ 1 KHZ", "FM:Ext1:COUP DC",
                "FM:Ext1:COUP?", "AM:TYPE Exponential", "AM:MODE Deep", "FM:STAT OFF" }, io.Sent);
            // After TurnOff no external path is active, so reading the coupling throws.
            Assert.Throws<Exception>(() => psg.ExtInCoupling);
        }

        /// <summary>
        /// The coupling getter refuses the pulse path and the Int and Li sources, throwing before
        /// it sends anything.
        /// </summary>
        [Theory]
        [InlineData(PsgAnalogModulationPathEnum.Pulm, PsgAnalogModulationSourceEnum.Ext1)]
        [InlineData(PsgAnalogModulationPathEnum.AM, PsgAnalogModulationSourceEnum.Int)]
        [InlineData(PsgAnalogModulationPathEnum.PM, PsgAnalogModulationSourceEnum.Li)]
        public void AnalogModulation_CouplingRefusedWithoutExternalPath(PsgAnalogModulationPathEnum path, PsgAnalogModulationSourceEnum source)
        {
            SimulatedInstrument io = Sim.Instrument("E8257D");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);
            psg.TurnOnAnalogModulation(path, source);
            io.Sent.Clear();

            Assert.Throws<Exception>(() => psg.ExtInCoupling);
            Assert.Empty(io.Sent);
        }

        /// <summary>
        /// The filter, data, modulation and symbol rate are sent before the state is turned on, and
        /// then the driver waits on *OPC?. A rate of 1E6 is written as "1000000 SPS". The EVM
        /// optimize flag toggles the channel setting between EVM and ACP.
        /// </summary>
        [Fact]
        public void CustomIq_TurnsOnWithSettingsAndFilter()
        {
            SimulatedInstrument io = Sim.Instrument("E8267D");
            io.Answer("RAD:CUST:ALPH?", "0.35");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.TurnOnRealTimeCustomIQMod(CustomIQModDataSequenceEnum.PN9, CustomIQModFilterTypeEnum.Rnyquist, CustomIQModulationType.Qpsk, 1E6);
            psg.CustomIQModFilterAlpha = 0.35;
            Assert.Equal(0.35, psg.CustomIQModFilterAlpha);
            psg.CustomIQModFilterEvmOptimize = true;
            psg.CustomIQModFilterEvmOptimize = false;
            psg.TurnOffRealTimeCustomIQMod();

            Assert.Equal(new[] { "RAD:CUST:FILT Rnyquist", "RAD:CUST:DATA PN9", "RAD:CUST:MOD Qpsk", "RAD:CUST:SRATE 1000000 SPS",
                "RAD:CUST:STAT ON", "*OPC?", "RAD:CUST:ALPH 0.35", "RAD:CUST:ALPH?", "RAD:CUST:CHAN EVM", "RAD:CUST:CHAN ACP",
                "RAD:CUST:STAT OFF" }, io.Sent);
        }

        /// <summary>
        /// Alpha is accepted on the closed range from 0 to 1. Values outside it throw without
        /// sending.
        /// </summary>
        [Fact]
        public void CustomIq_AlphaOutsideZeroToOneIsRefused()
        {
            SimulatedInstrument io = Sim.Instrument("E8267D");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.CustomIQModFilterAlpha = 0;
            psg.CustomIQModFilterAlpha = 1;
            Assert.Throws<Exception>(() => psg.CustomIQModFilterAlpha = 1.01);
            Assert.Throws<Exception>(() => psg.CustomIQModFilterAlpha = -0.01);

            Assert.Equal(new[] { "RAD:CUST:ALPH 0", "RAD:CUST:ALPH 1" }, io.Sent);
        }

        /// <summary>
        /// A single WriteCal writes one element directly. WriteCalArray wraps zero-based element
        /// writes in BEGIN/END, waits on *OPC? and stores the array. The nested list for B is
        /// flattened, so 1, 2 and 3 land at indices 0 to 2. InitAndWriteCalArray writes the fill
        /// value 7 at each index of its two-element list without storing, so StoreCal("C") supplies
        /// the store.
        /// </summary>
        [Fact]
        public void CalArrays_WriteStoreReadAndRefresh()
        {
            SimulatedInstrument io = Sim.Instrument("E8257D");
            io.Answer("SERV:PRODUCTION:CAL?", "1.5", "2.5", "3.5");
            io.Answer("SERV:PROD:CAL:SIZE?", "2");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.WriteCal("A", 2, 1.25);
            psg.WriteCalArray("A", new List<double> { 1, 2 });
            psg.WriteCalArray("B", new List<List<double>> { new List<double> { 1, 2 }, new List<double> { 3 } });
            psg.InitAndWriteCalArray("C", new List<double> { 0, 0 }, 7);
            psg.StoreCal("C");
            psg.StoreCalToEeprom();
            // The replies 1.5, 2.5 and 3.5 are consumed in order: ReadCal takes 1.5, and
            // GetCalArray, after its own size query, takes 2.5 and 3.5. Writes quote the array
            // name with single quotes and queries use double quotes.
            Assert.Equal(1.5, psg.ReadCal("A", 1));
            Assert.Equal(2, psg.GetCalArraySize("A"));
            Assert.Equal(new List<double> { 2.5, 3.5 }, psg.GetCalArray("A"));
            psg.RestoreCalArray("A");
            psg.RefreshCals();

            Assert.Equal(new[] { ":SERV:PRODUCTION:CAL 'A',2,1.25", "SERV:PRODUCTION:CAL:BEGIN", ":SERV:PRODUCTION:CAL 'A',0,1",
                ":SERV:PRODUCTION:CAL 'A',1,2", "SERV:PRODUCTION:CAL:END", "*OPC?", "SERV:PRODUCTION:CAL:STORE \"A\"",
                "SERV:PRODUCTION:CAL:BEGIN", ":SERV:PRODUCTION:CAL 'B',0,1", ":SERV:PRODUCTION:CAL 'B',1,2", ":SERV:PRODUCTION:CAL 'B',2,3",
                "SERV:PRODUCTION:CAL:END", "*OPC?", "SERV:PRODUCTION:CAL:STORE \"B\"", ":SERV:PRODUCTION:CAL 'C',0,7",
                ":SERV:PRODUCTION:CAL 'C',1,7", "SERV:PRODUCTION:CAL:STORE \"C\"", "SERVice:CALibrate:SOURce:CAL:EEPRom:STORe",
                "SERV:PRODUCTION:CAL? \"A\",1", "SERV:PROD:CAL:SIZE? \"A\"", "SERV:PROD:CAL:SIZE? \"A\"", "SERV:PRODUCTION:CAL? \"A\",0",
                "SERV:PRODUCTION:CAL? \"A\",1", "SERVice:CALibrate:SOURce:CAL:ARRay:RESTore", "SERVice:CALibrate:SOURce:CAL:REFResh" }, io.Sent);
        }

        /// <summary>
        /// With no reply registered for the query, ReadCal throws, and the message names both the
        /// array and the index.
        /// </summary>
        [Fact]
        public void CalArrays_ReadCalFailureNamesArrayAndIndex()
        {
            SimulatedInstrument io = Sim.Instrument("E8257D");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            Exception error = Assert.Throws<Exception>(() => psg.ReadCal("A", 3));

            Assert.Contains("read A at array index 3", error.Message);
        }

        /// <summary>
        /// Builds a simulator for the power tests. It sets the trip point to 10, turns auto
        /// attenuation on, and supplies the "PAR SLOT 3" card header, whose fourth field carries
        /// the given firmware string.
        /// </summary>
        static SimulatedInstrument PowerInstrument(string model, string options, string firmware = "VUF140")
        {
            SimulatedInstrument io = Sim.Instrument(model, options);
            io.Answer("DIAGnostic:BLOCk:ATTenuation:TRIP?", "10");
            io.Answer("pow:att:auto?", "1");
            io.Answer("serv:prod:card:data? \"PAR SLOT 3\"", "\"OPT 1,E8257-60001,US1234," + firmware + "\"");
            return io;
        }

        /// <summary>
        /// For the 520 option at 5000 MHz, the vernier levels in enum order are 5, 10, 15, -15, 0,
        /// -5 and 22. SetVernier queries the auto attenuation and trip point before it sets the
        /// power. TripMinus3dB is not implemented.
        /// </summary>
        [Fact]
        public void PowerLevels_VerniersAndMaxSpecPower()
        {
            SimulatedInstrument io = PowerInstrument("E8257D", "520");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            double[] levels = new double[7];
            VernierLevelEnum[] names = { VernierLevelEnum.NoModVer, VernierLevelEnum.MedRange, VernierLevelEnum.HighRange,
                VernierLevelEnum.Atten, VernierLevelEnum.NoModOff, VernierLevelEnum.LowRange, VernierLevelEnum.MaxPower };
            psg.Frequency_MHz = 5000;
            for (int i = 0; i < names.Length; i++) levels[i] = psg.GetVernier(names[i]);
            io.Sent.Clear();
            psg.SetVernier(VernierLevelEnum.LowRange);

            Assert.Equal(new[] { "pow:att:auto?", "DIAGnostic:BLOCk:ATTenuation:TRIP?", "source:pow -5 dbm" }, io.Sent);
            Assert.Equal(new double[] { 5, 10, 15, -15, 0, -5, 22 }, levels);
            Assert.Equal(15, psg.GetMaxSpecPower(5000, false));
            Assert.Throws<NotImplementedException>(() => psg.GetVernier(VernierLevelEnum.TripMinus3dB));
        }

        /// <summary>
        /// Model and option codes change the vernier table. The digital model with no options and
        /// the 550 option give the values listed in each row.
        /// </summary>
        [Theory]
        [InlineData("E8267D", "", 10, 12.5, 15, 5, 0)]
        [InlineData("E8257D", "550", 10, 15, 20, 5, 0)]
        public void PowerLevels_VerniersByModelAndOptions(string model, string options, double noModVer, double medRange, double highRange, double noModOff, double lowRange)
        {
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(PowerInstrument(model, options));

            Assert.Equal(noModVer, psg.GetVernier(VernierLevelEnum.NoModVer));
            Assert.Equal(medRange, psg.GetVernier(VernierLevelEnum.MedRange));
            Assert.Equal(highRange, psg.GetVernier(VernierLevelEnum.HighRange));
            Assert.Equal(noModOff, psg.GetVernier(VernierLevelEnum.NoModOff));
            Assert.Equal(lowRange, psg.GetVernier(VernierLevelEnum.LowRange));
        }

        /// <summary>
        /// With the 1E1 option and auto attenuation on, the power is first set to 15 dBm before the
        /// attenuator is held and the ALC level is set to 0. With auto attenuation off, only the
        /// hold and the ALC level are sent.
        /// </summary>
        [Theory]
        [InlineData("1", new[] { "source:pow 15 dbm", "pow:att:auto 0", "pow:att:auto 0", ":POW:ALC:LEV 0 dBm" })]
        [InlineData("0", new[] { "pow:att:auto 0", ":POW:ALC:LEV 0 dBm" })]
        public void PowerLevels_SetVernierOnStepAttenuatorUnitsHoldsTheAttenuator(string autoAtten, string[] commands)
        {
            SimulatedInstrument io = PowerInstrument("E8257D", "1E1");
            io.Answer("pow:att:auto?", autoAtten);
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.SetVernier(VernierLevelEnum.NoModOff);

            // The comparison ignores the identity, option, auto attenuation and trip point
            // queries, so only the setting commands are checked.
            Assert.Equal(commands, io.Sent.Without("*IDN?", "diag:info:opt?", "pow:att:auto?", "DIAGnostic:BLOCk:ATTenuation:TRIP?"));
        }

        /// <summary>
        /// Each row fixes model, options, card firmware, frequency and the force flag. The same
        /// state string answers both the low band path query and the DM state query, so one column
        /// sets whichever of the two the row depends on.
        /// </summary>
        [Theory]
        [InlineData("E8257D", "520", "VUF140", 5000, false, "", 15)]
        [InlineData("E8257D", "521,1EU", "VUF140", 5000, false, "", 28)]
        [InlineData("E8257D", "540,1E1", "VUF140", 10000, false, "", 10)]
        [InlineData("E8257D", "567", "VUF140", 25000, true, "", 11)]
        [InlineData("E8257D", "567", "VUF160", 25000, true, "", 13)]
        [InlineData("E8257D", "550", "VUF160", 10000, true, "", 17)]
        [InlineData("E8267D", "540", "VUF140", 10000, false, "1", 11)]
        [InlineData("E8257D", "520", "VUF160", 300, true, "", 20)]
        [InlineData("E8257D", "520", "VUF140", 0.1, true, "", 9)]
        [InlineData("E8257D", "520,H1K", "VUF140", 0.1, true, "", 7)]
        [InlineData("E8257D", "520,H18", "VUF140", 50, true, "WIDE", 14.5)]
        [InlineData("E8257D", "520,H18", "VUF140", 1000, true, "NORM", 18)]
        [InlineData("E8257D", "520,HTS,1EM", "VUF140", 5000, true, "NORM", 21.5)]
        [InlineData("E8257D", "520,HAR", "VUF140", 5000, true, "LNO", 16)]
        public void PowerLevels_MaxSpecPowerByOptionsFirmwareAndPath(string model, string options, string firmware, double freq, bool force, string state, double expected)
        {
            SimulatedInstrument io = PowerInstrument(model, options, firmware);
            io.Answer("FREQ:LBP?", state);
            io.Answer(":SOUR:DM:STAT?", state);
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            Assert.Equal(expected, psg.GetMaxSpecPower(freq, force));
        }

        /// <summary>
        /// Card data fields are comma separated: the second is the part number, the third the
        /// serial number and the fourth the firmware. Each accessor queries again, giving three
        /// identical queries.
        /// </summary>
        [Fact]
        public void ModuleHeaders_ReadFieldsOfTheBoardsCard()
        {
            SimulatedInstrument io = Sim.Instrument("E8257D");
            io.Answer("serv:prod:card:data? \"CPU\"", "\"OPT 113,E8257D-113,US1234,V160\"");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            Assert.Equal("E8257D-113", psg.ModulePartNumber(PsgBoardNameEnum.Cpu));
            Assert.Equal("US1234", psg.ModuleSerialNumber(PsgBoardNameEnum.Cpu));
            Assert.Equal("V160", psg.ModuleVuf(PsgBoardNameEnum.Cpu));
            Assert.Equal(new[] { "serv:prod:card:data? \"CPU\"", "serv:prod:card:data? \"CPU\"", "serv:prod:card:data? \"CPU\"" }, io.Sent);
        }

        /// <summary>
        /// An enum value with no case throws with the number in its message. SiRt maps to "PAR SLOT
        /// 5", and with no reply the header read throws with that slot in the text.
        /// </summary>
        [Fact]
        public void ModuleHeaders_UnknownBoardAndSilentCardThrow()
        {
            SimulatedInstrument io = Sim.Instrument("E8257D");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            Exception unknown = Assert.Throws<Exception>(() => psg.ModuleVuf((PsgBoardNameEnum)99));
            Exception silent = Assert.Throws<Exception>(() => psg.ModuleVuf(PsgBoardNameEnum.SiRt));

            Assert.Contains("No Case for 99", unknown.Message);
            Assert.Equal("problem during read of \"PAR SLOT 5\" header info.", silent.Message);
        }

        /// <summary>
        /// Only the power search waits on *OPC?. The clamp and detector adjustments send their
        /// command and return.
        /// </summary>
        [Fact]
        public void Adjustments_SendTheirCommands()
        {
            SimulatedInstrument io = Sim.Instrument("E8257D");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.DoPowerSearch();
            psg.PerformUserClampAdjustment();
            psg.Perform521DetectorAdjustment();

            Assert.Equal(new[] { "pow:alc:sear once", "*OPC?", ":SERVICE:PROD:ADJUSTMENT:LIMIT", ":SERV:ADJ:OPT:DET" }, io.Sent);
        }

        /// <summary>
        /// The five-argument form writes latches named "POL_SELECT", while the position-only form
        /// at position 9 writes "POL_SEL". The "IQ MUX I" path with 3.0 and the default arguments
        /// produce different DAC values than position 3 with 1.0, and the test fixes each of them.
        /// </summary>
        [Fact]
        public void IqCirclePoint_WritesDacAndPolarityLatches()
        {
            SimulatedInstrument io = Sim.Instrument("E8267D");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.IqCirclePoint(psg, 3, "IQ MUX", 0, 1.0);
            psg.IqCirclePoint(psg, 0, "IQ MUX I", 0, 3.0);
            psg.IqCirclePoint(psg, 9, "IQ MUX");

            Assert.Equal(new[] { "IQM: CAL_I_DAC=1447", "IQM: CAL_I_POL_SELECT=1", "IQM: CAL_Q_DAC=1447", "IQM: CAL_Q_POL_SELECT=2",
                "IQM: CAL_I_DAC=8190", "IQM: CAL_I_POL_SELECT=2", "IQM: CAL_Q_DAC=0", "IQM: CAL_Q_POL_SELECT=0",
                "IQM: CAL_I_DAC=647", "IQM: CAL_I_POL_SEL=2", "IQM: CAL_Q_DAC=0", "IQM: CAL_Q_POL_SEL=0" }, Sim.LatchWrites(io));
        }

        [Theory]
        [InlineData(1, "1447,2,1447,2")]
        [InlineData(2, "0,0,2047,2")]
        [InlineData(4, "2047,1,0,0")]
        [InlineData(5, "1447,1,1447,1")]
        [InlineData(6, "0,0,2047,1")]
        [InlineData(7, "1447,2,1447,1")]
        [InlineData(8, "0,0,0,0")]
        public void IqCirclePoint_PositionsAndPolarities(int position, string latches)
        {
            SimulatedInstrument io = Sim.Instrument("E8267D");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            psg.IqCirclePoint(psg, position, "IQ MUX", 0, 1.0);

            Assert.Equal(latches, string.Join(",", Sim.LatchWrites(io).ConvertAll(write => write.Split('=')[1])));
        }

        /// <summary>
        /// Positions 10 and -1 throw before any latch is written. The other tests use positions 0
        /// through 9 without error.
        /// </summary>
        [Fact]
        public void IqCirclePoint_InvalidPositionThrowsBeforeWriting()
        {
            SimulatedInstrument io = Sim.Instrument("E8267D");
            PsgAdjustmentDriver psg = new PsgAdjustmentDriver(io);

            Assert.Throws<Exception>(() => psg.IqCirclePoint(psg, 10, "IQ MUX", 0, 1.0));
            Assert.Throws<Exception>(() => psg.IqCirclePoint(psg, -1, "IQ MUX"));
            Assert.Empty(io.Sent);
        }
    }
}
