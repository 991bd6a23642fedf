/*
 * Checks the signal-generator adjustment driver against a SimulatedInstrument, comparing results
 * with the exact Sent sequence. The tests show which readings the driver keeps and which it asks
 * for each time: identity, options, frequency limits and the cal-array table are queried once,
 * while trip points and the loop type are asked again. They also show the selection it tracks: a
 * latch or analog-bus node is selected again only when the name changes or another call has moved
 * the instrument's selection, and Reset or PowerOnPreset forgets the node.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.SS;
using Stubs;
using Xunit;

namespace Tests
{
    public class MxgTests
    {
        /// <summary>
        /// An instrument holding the cal arrays "RF: A" (3 values) and "RF: B" (4 values).
        /// </summary>
        static SimulatedInstrument CalInstrument(string model = "N5181B")
        {
            SimulatedInstrument io = Sim.Instrument(model);
            io.Answer("SERV:PROD:CAL:COUNT?", "2");
            // The two LIST? replies come out in turn, RF: A then RF: B repeating, so reading the
            // table once pairs each name with its own SIZE? query, keyed on the full command with
            // the name in single quotes.
            io.Answer("SERV:PROD:CAL:LIST?", "RF: A", "RF: B");
            io.Answer("SERV:PROD:CAL:SIZE? 'RF: A'", "3");
            io.Answer("SERV:PROD:CAL:SIZE? 'RF: B'", "4");
            return io;
        }

        /// <summary>
        /// The order in which the driver reads the cal table: the count, a LIST command without a
        /// question mark, then a LIST? and a SIZE? for each array.
        /// </summary>
        static readonly string[] CalTableRead = { "SERV:PROD:CAL:COUNT?", "SERV:PROD:CAL:LIST", "SERV:PROD:CAL:LIST?",
            "SERV:PROD:CAL:SIZE? 'RF: A'", "SERV:PROD:CAL:LIST?", "SERV:PROD:CAL:SIZE? 'RF: B'" };

        [Fact]
        public void PowerOnPreset_MxgPresetsAndForgetsTheAbusNode()
        {
            SimulatedInstrument io = Sim.Instrument("N5181B");
            io.Answer("diag:bloc:abus:aver?", "1");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);
            mxg.TimeOut_ms = 3000;
            // ReadAbus selects its node only when it changes.
            mxg.ReadAbus("RF: DET", 1, 1, 0);
            io.Sent.Clear();

            SourceDutBase source = mxg;
            // After the preset, called through a SourceDutBase reference, the same ReadAbus
            // selects RF: DET again, so the preset forgets the node; TimeOut_ms reads 3000
            // afterwards.
            source.PowerOnPreset();
            mxg.ReadAbus("RF: DET", 1, 1, 0);

            Assert.Equal(new[] { "SYST:PON:TYPE PRESET", "SYST:PRES:TYPE NORMAL", "SERV:PRODUCTION:PUP", "*OPC?",
                "diag:bloc:abus \"RF: DET\"", "diag:bloc:abus:aver? 1,1" }, io.Sent);
            Assert.Equal(3000, mxg.TimeOut_ms);
        }

        [Fact]
        public void Output_SetsAndReadsTheSource()
        {
            SimulatedInstrument io = Sim.Instrument("N5182B");
            io.Answer("source:pow?", "-10");
            io.Answer("output:stat?", "1");
            io.Answer("OUTput:MODulation:STATe?", "0");
            io.Answer("pow:alc:stat?", "0");
            io.Answer("pow:att:auto?", "0");
            io.Answer("pow:att:bypass?", "1");
            io.Answer(":POW:ALC:LEV?", "-1.5");
            io.Answer(":POW:ATT?", "30");
            io.Answer(":SOUR:DM:STAT?", "1");
            io.Answer("dm:mod:att:auto?", "1");
            io.Answer(":SOURce:FREQuency:CENTer? MAX", "6E9");
            io.Answer(":SOURce:FREQuency:CENTer? MIN", "9E3");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // 1000 MHz is sent as 1000000000 Hz; the getter's query is unscripted, so the
            // simulator echoes that argument and it reads back as 1000 MHz.
            mxg.Frequency_MHz = 1000;
            Assert.Equal(1000, mxg.Frequency_MHz);
            mxg.Amplitude_dBm = -10;
            Assert.Equal(-10, mxg.Amplitude_dBm);
            mxg.RFState = true;
            Assert.True(mxg.RFState);
            // ModulationState is read from the instrument: the scripted 0 makes it false right
            // after setting true.
            mxg.ModulationState = true;
            Assert.False(mxg.ModulationState);
            // AlcOpen true sends ALC state 0, and the scripted 0 reads back as open.
            mxg.AlcOpen = true;
            Assert.True(mxg.AlcOpen);
            mxg.AlcHold = true;
            // Both hold properties read the same auto-attenuation state, with opposite meanings.
            Assert.False(mxg.AlcHold);
            mxg.AttenHoldState = true;
            Assert.True(mxg.AttenHoldState);
            mxg.AttenBypassState = false;
            Assert.False(mxg.AttenBypassState);
            Assert.Equal(new[] { ":SOURce:FREQuency 1000000000", "SOURce:FREQuency?", "source:pow -10 dbm", "source:pow?", "OUTput:STATe 1",
                "output:stat?", "OUTput:MODulation:STATe 1", "OUTput:MODulation:STATe?", "POW:ALC:STATe 0", "pow:alc:stat?",
                ":POW:ATT:AUTO 1", ":POW:ATT:AUTO?", "pow:att:auto 0", "pow:att:auto?", "pow:att:bypass 1", "pow:att:bypass?" }, io.Sent);
            io.Sent.Clear();

            // Setting the ALC level or the attenuator level first sends pow:att:auto 0, then the
            // level.
            mxg.AlcLevel_dBm = -1.5;
            Assert.Equal(-1.5, mxg.AlcLevel_dBm);
            mxg.AttenLevel_dB = 30;
            Assert.Equal(30, mxg.AttenLevel_dB);
            // DigModState asks *IDN? once to learn whether the model is digital; here it is, so
            // the state command follows.
            mxg.DigModState = true;
            Assert.True(mxg.DigModState);
            // The reference-source query is unscripted, so it echoes EXT from the last command and
            // the property reads false.
            mxg.InternalFrequencyReference = false;
            Assert.False(mxg.InternalFrequencyReference);
            // Manual goes out as auto off, but the getter reads the scripted 1 and reports Auto.
            mxg.IQAttenState = IQAttenEnum.Manual;
            Assert.Equal(IQAttenEnum.Auto, mxg.IQAttenState);
            // Each limit is queried once over two reads and converted from Hz: 6E9 gives 6000 and
            // 9E3 gives 0.009.
            Assert.Equal(6000, mxg.MaxFrequency_MHz);
            Assert.Equal(6000, mxg.MaxFrequency_MHz);
            Assert.Equal(0.009, mxg.MinFrequency_MHz);
            Assert.Equal(0.009, mxg.MinFrequency_MHz);
            mxg.BBFreqOffset = 2.5;
            Assert.Equal(new[] { "pow:att:auto 0", ":POW:ALC:LEV -1.5 dBm", ":POW:ALC:LEV?", "pow:att:auto 0", ":POW:ATT 30 DB", ":POW:ATT?",
                "*IDN?", ":SOUR:DM:STAT 1", ":SOUR:DM:STAT?", "ROSC:SOUR EXT", "ROSC:SOUR?", "dm:mod:att:auto off", "dm:mod:att:auto?",
                ":SOURce:FREQuency:CENTer? MAX", ":SOURce:FREQuency:CENTer? MIN",
                "SERVice:PRODuction:CALibrate:SOURce:FREQuency:OFFSet 2.5" }, io.Sent);
        }

        [Fact]
        public void Output_DigitalModulationOnlyOnDigitalModels()
        {
            SimulatedInstrument io = Sim.Instrument("N5181B");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // On a model the driver finds not digital, setting DigModState sends only *IDN? and
            // the getter returns false without a query.
            mxg.DigModState = true;

            Assert.False(mxg.DigModState);
            Assert.Equal(new[] { "*IDN?" }, io.Sent);
        }

        [Fact]
        public void Model_TellsModelFamilyLoopAndOptions()
        {
            SimulatedInstrument io = Sim.Instrument("N5183B", "UNT,1EA");
            io.Answer("serv:prod:card:data? \"RF\"", "\"2,N5181-60001,US1,V1,A\"");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // IsDigital and IsuWave share one *IDN?; IsSingleLoop and IsTripleLoop each send the
            // RF card-data query; both OptionPresent calls share one option query.
            Assert.False(mxg.IsDigital);
            Assert.True(mxg.IsuWave);
            Assert.True(mxg.IsSingleLoop);
            Assert.False(mxg.IsTripleLoop);
            Assert.True(mxg.OptionPresent("1EA"));
            Assert.False(mxg.OptionPresent("1EH"));

            Assert.Equal(new[] { "*IDN?", "serv:prod:card:data? \"RF\"", "serv:prod:card:data? \"RF\"", "DIAG:INFO:OPT?" }, io.Sent);
        }

        [Theory]
        [InlineData("2", true)]
        [InlineData("3", true)]
        [InlineData("1", false)]
        public void Model_SingleLoopByModuleType(string moduleType, bool singleLoop)
        {
            SimulatedInstrument io = Sim.Instrument("N5181B");
            io.Answer("serv:prod:card:data? \"RF\"", "\"" + moduleType + ",N5181-60001,US1,V1,A\"");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // The loop type follows the first field of the RF card data: 2 or 3 gives single loop,
            // 1 triple loop.
            Assert.Equal(singleLoop, mxg.IsSingleLoop);
            Assert.Equal(!singleLoop, mxg.IsTripleLoop);
        }

        [Fact]
        public void ArbAndBaseband_SetAndQuery()
        {
            SimulatedInstrument io = Sim.Instrument("N5182B");
            io.Answer(":RAD:ARB:RSCALING?", "80");
            io.Answer(":RAD:ARB:STAT?", "1");
            io.Answer(":RAD:ARB:BAS:FREQ:OFFSET?", "2E6");
            io.Answer(":RAD:DMOD:ARB:SCLOCK:RATE?", "100E6");
            io.Answer(":RAD:ARB:SCLOCK:RATE?", "50E6");
            io.Answer("MEM:SIZE? \"W1\"", "1024");
            io.Answer("MEM:SIZE? \"W2\"", "-1");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            mxg.ArbRunTimeScalingPercent = 80;
            Assert.Equal(80, mxg.ArbRunTimeScalingPercent);
            mxg.DualArbState = MxgRfSrcArbState.OFF;
            mxg.DualArbState = MxgRfSrcArbState.ON;
            Assert.Equal(MxgRfSrcArbState.ON, mxg.DualArbState);
            // Rate and offset setters send MHz and the getters convert the Hz reply back, 2E6 to 2
            // and 100E6 to 100.
            mxg.BaseBandFreqOffsetMHz = 2;
            Assert.Equal(2, mxg.BaseBandFreqOffsetMHz);
            // IQModBias goes out as the ALC search bias command.
            mxg.IQModBias = MxgRfSrcSpitfireIQModBias.Off;
            mxg.IQModBias = MxgRfSrcSpitfireIQModBias.On;
            mxg.ArbClockRateMHz = 100;
            Assert.Equal(100, mxg.ArbClockRateMHz);
            mxg.DualArbSampleClockRateMHz = 50;
            Assert.Equal(50, mxg.DualArbSampleClockRateMHz);
            // A memory size of 1024 counts as present and -1 as absent.
            Assert.True(mxg.IsWaveformInMemory("W1"));
            Assert.False(mxg.IsWaveformInMemory("W2"));
            mxg.LoadArbWaveform("W1");
            // The name NONE loads the generated test waveform instead of a named one.
            mxg.LoadArbWaveform("NONE");
            mxg.BaseBandFreqOffsetPhaseReset();

            Assert.Equal(new[] { ":RAD:ARB:RSCALING 80", ":RAD:ARB:RSCALING?", ":RAD:ARB:STAT OFF", ":RAD:ARB:STAT ON", ":RAD:ARB:STAT?",
                ":RAD:ARB:BAS:FREQ:OFFSET 2 MHz", ":RAD:ARB:BAS:FREQ:OFFSET?", "DIAG:POW:ALC:SEARCH:BIAS OFF",
                "DIAG:POW:ALC:SEARCH:BIAS ON", ":RAD:DMOD:ARB:SCLOCK:RATE 100 MHz", ":RAD:DMOD:ARB:SCLOCK:RATE?",
                ":RAD:ARB:SCLOCK:RATE 50 MHz", ":RAD:ARB:SCLOCK:RATE?", "MEM:SIZE? \"W1\"", "MEM:SIZE? \"W2\"",
                ":RAD:ARB:WAV \"W1\"", ":RAD:ARB:GEN:TEST:WAV", ":RAD:ARB:BAS:FREQ:OFFSET:PHAS:RES" }, io.Sent);
        }

        [Theory]
        [InlineData("0", MxgRfSrcArbState.OFF)]
        [InlineData("10", MxgRfSrcArbState.OFF)]
        [InlineData("1", MxgRfSrcArbState.ON)]
        [InlineData("?", MxgRfSrcArbState.NOTVALID)]
        public void ArbAndBaseband_DualArbStateReadsZeroBeforeOne(string reply, MxgRfSrcArbState state)
        {
            SimulatedInstrument io = Sim.Instrument("N5182B");
            io.Answer(":RAD:ARB:STAT?", reply);

            // A reply of 10 holds both digits yet reads OFF, so 0 is looked for before 1; a reply
            // with neither gives NOTVALID.
            Assert.Equal(state, new MxgAdjustmentDriver(io).DualArbState);
        }

        [Fact]
        public void LatchesAndAbus_SelectOnlyOnANewName()
        {
            SimulatedInstrument io = Sim.Instrument("N5181B");
            io.Answer("diag:latch:val?", "12");
            io.Answer("SERV:PROD:LATC:LOCK?", "1");
            io.Answer("diag:bloc:abus:aver?", "0.5");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            mxg.WriteLatch("RF: A", 5);
            // The second write to RF: A sends only the value, and the string value goes out
            // unchanged.
            mxg.WriteLatch("RF: A", "6");
            Assert.Equal(12, mxg.ReadLatch("RF: A"));
            Assert.Equal(12, mxg.ReadLatch("RF: B"));
            // Lock, unlock and lock-state each select with the long select form even when RF: B is
            // already current.
            mxg.LockLatch("RF: B");
            mxg.UnlockLatch("RF: B");
            Assert.True(mxg.LockLatchState("RF: B"));
            // Two reads of one node select it once; each read carries only the first two numbers,
            // 10,2.
            Assert.Equal(0.5, mxg.ReadAbus("RF: DET", 10, 2, 0));
            Assert.Equal(0.5, mxg.ReadAbus("RF: DET", 10, 2, 0));
            // CalAbusNode and ZeroAbusNode always select, with a trailing semicolon, and the
            // calibration waits on *OPC?.
            mxg.CalAbusNode("RF: DET", 4, 8);
            mxg.ZeroAbusNode();

            Assert.Equal(new[] { "diag:latch:sel \"RF: A\"", "diag:latch:val 5", "diag:latch:val 6", "diag:latch:val?",
                "diag:latch:sel \"RF: B\"", "diag:latch:val?", "diag:latch:select \"RF: B\"", "SERV:PROD:LATC:LOCK 1",
                "diag:latch:select \"RF: B\"", "SERV:PROD:LATC:LOCK 0", "diag:latch:select \"RF: B\"", "SERV:PROD:LATC:LOCK?",
                "diag:bloc:abus \"RF: DET\"", "diag:bloc:abus:aver? 10,2", "diag:bloc:abus:aver? 10,2",
                "diag:bloc:abus \"RF: DET\";", "diag:bloc:abus:cal 4,8", "*OPC?", "diag:bloc:abus \"RF: REF_GND\";" }, io.Sent);
            io.Sent.Clear();

            // RF: B is still the driver's current latch, so this write sends only its value.
            mxg.WriteLatch("RF: B", 1);
            mxg.LockLatch("RF: C");
            // Locking RF: C moved the selection, so this write selects RF: B again with the short
            // form.
            mxg.WriteLatch("RF: B", 7);
            mxg.ReadAbus("RF: VTUNE", 1, 1, 0);
            mxg.CalAbusNode("RF: EXT_PWR_IN", 4, 8);
            // The calibration selected another node, so this read selects RF: VTUNE again; the
            // zero that follows has the same effect.
            mxg.ReadAbus("RF: VTUNE", 1, 1, 0);
            mxg.ZeroAbusNode();
            mxg.ReadAbus("RF: VTUNE", 1, 1, 0);

            Assert.Equal(new[] { "diag:latch:val 1", "diag:latch:select \"RF: C\"", "SERV:PROD:LATC:LOCK 1", "diag:latch:sel \"RF: B\"",
                "diag:latch:val 7", "diag:bloc:abus \"RF: VTUNE\"", "diag:bloc:abus:aver? 1,1", "diag:bloc:abus \"RF: EXT_PWR_IN\";",
                "diag:bloc:abus:cal 4,8", "*OPC?", "diag:bloc:abus \"RF: VTUNE\"", "diag:bloc:abus:aver? 1,1",
                "diag:bloc:abus \"RF: REF_GND\";", "diag:bloc:abus \"RF: VTUNE\"", "diag:bloc:abus:aver? 1,1" }, io.Sent);
        }

        [Theory]
        [InlineData("N5181B", "9", true, "diag:bloc:abus \"RF: ALC_LOOP_INT\"")]
        [InlineData("N5181B", "-8.9", false, "diag:bloc:abus \"RF: ALC_LOOP_INT\"")]
        [InlineData("N5183B", "-9.5", true, "diag:bloc:abus \"MW: INT_OUT\"")]
        public void LatchesAndAbus_UnleveledFromTheLoopIntegrator(string model, string reading, bool unleveled, string select)
        {
            SimulatedInstrument io = Sim.Instrument(model);
            io.Answer("diag:bloc:abus:aver?", reading);
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // Each case asks *IDN? to choose the node by model and reads it once with 100,1. On
            // the RF node 9 counts as unleveled and -8.9 does not; on the MW node -9.5 counts.
            Assert.Equal(unleveled, mxg.unleveled);
            Assert.Equal(new[] { "*IDN?", select, "diag:bloc:abus:aver? 100,1" }, io.Sent);
        }

        [Fact]
        public void CalArrays_WriteReadStoreAndSize()
        {
            SimulatedInstrument io = CalInstrument();
            io.Answer(":SERV:PRODUCTION:CAL? 'RF: A',2", "4.5");
            io.Answer("SERV:PROD:CAL:SIZE? \"RF: A\"", "2");
            io.Answer("SERV:PRODUCTION:CAL? \"RF: A\",0", "1.5");
            io.Answer("SERV:PRODUCTION:CAL? \"RF: A\",1", "2.5");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // WriteCal reads the whole cal table before its first write to check name and index;
            // index 2 is inside RF: A's size of 3.
            mxg.WriteCal("RF: A", 2, 1.25);
            Assert.Equal(CalTableRead, io.Sent.GetRange(0, 6));
            io.Sent.RemoveRange(0, 6);
            Assert.Equal(4.5, mxg.ReadCal("RF: A", 2));
            // A list write goes index by index from 0 and ends with *OPC?.
            mxg.WriteCalArray("RF: A", new List<double> { 1, 2 });
            // The two-dimensional write flattens row after row, so the four values land at indexes
            // 0 to 3, followed by *OPC? and the flush command with its newline.
            mxg.WriteCalArray("RF: B", new List<List<double>> { new List<double> { 1, 2 }, new List<double> { 3, 4 } });
            // The given value, 9, is written at every index of the list it gets, three here.
            mxg.InitAndWriteCalArray("RF: A", new List<double> { 0, 0, 0 }, 9);
            mxg.StoreCal("RF: A");
            mxg.StoreCalToEeprom();
            mxg.FlushCal();
            // GetCalArray and GetCalArraySize ask the size with the name in double quotes and get
            // 2, though the table gave RF: A three entries; GetCalArray then reads indexes 0 and
            // 1.
            Assert.Equal(new List<double> { 1.5, 2.5 }, mxg.GetCalArray("RF: A"));
            Assert.Equal(2, mxg.GetCalArraySize("RF: A"));
            mxg.SetCalArraySize("RF: A", 5);
            // Index 4 is accepted after the resize to 5, so SetCalArraySize also changes the size
            // the driver checks against.
            mxg.WriteCal("RF: A", 4, 0);
            mxg.RestoreCalArray("RF: A");
            mxg.BackupCals();
            mxg.RestoreCals();
            mxg.RefreshCals();

            Assert.Equal(new[] { ":SERV:PRODUCTION:CAL 'RF: A',2,1.25", ":SERV:PRODUCTION:CAL? 'RF: A',2", ":SERV:PRODUCTION:CAL 'RF: A',0,1",
                ":SERV:PRODUCTION:CAL 'RF: A',1,2", "*OPC?", ":SERV:PRODUCTION:CAL 'RF: B',0,1", ":SERV:PRODUCTION:CAL 'RF: B',1,2",
                ":SERV:PRODUCTION:CAL 'RF: B',2,3", ":SERV:PRODUCTION:CAL 'RF: B',3,4", "*OPC?", "SERVice:CALibrate:FLUS\n",
                ":SERV:PRODUCTION:CAL 'RF: A',0,9", ":SERV:PRODUCTION:CAL 'RF: A',1,9", ":SERV:PRODUCTION:CAL 'RF: A',2,9",
                "SERV:PRODUCTION:CAL:STORE \"RF: A\"", "SERV:CAL:SOUR:WRIT:EEPR:CAL", "SERVice:CALibrate:FLUS\n",
                "SERV:PROD:CAL:SIZE? \"RF: A\"", "SERV:PRODUCTION:CAL? \"RF: A\",0", "SERV:PRODUCTION:CAL? \"RF: A\",1",
                "SERV:PROD:CAL:SIZE? \"RF: A\"", "SERV:PROD:CAL:SIZE \"RF: A\", 5", ":SERV:PRODUCTION:CAL 'RF: A',4,0",
                "SERVice:CALibrate:SOURce:CAL:ARRay:RESTore", "SERVice:CALibrate:BACKup", "SERVice:CALibrate:RESTore",
                "SERVice:CALibrate:REFResh" }, io.Sent);
        }

        [Fact]
        public void CalArrays_UnknownArrayOrIndexIsRefusedBeforeAnythingIsSent()
        {
            SimulatedInstrument io = CalInstrument();
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            Exception unknownWrite = Assert.Throws<Exception>(() => mxg.WriteCal("RF: C", 0, 1));
            Exception badIndex = Assert.Throws<Exception>(() => mxg.WriteCal("RF: A", 3, 1));
            Exception unknownRead = Assert.Throws<Exception>(() => mxg.ReadCal("RF: C", 0));
            Exception negativeIndex = Assert.Throws<Exception>(() => mxg.ReadCal("RF: B", -1));
            // Resizing an unknown array neither throws nor sends anything: after the table read
            // only the three list writes appear.
            mxg.SetCalArraySize("RF: C", 5);
            Assert.Throws<Exception>(() => mxg.WriteCalArray("RF: A", new List<double> { 1, 2, 3, 4 }));

            Assert.Contains("non-existent cal array RF: C", unknownWrite.Message);
            Assert.Contains("non-existent index 3 within cal array RF: A", badIndex.Message);
            Assert.Contains("non-existent cal array RF: C", unknownRead.Message);
            Assert.Contains("non-existent index -1 within cal array RF: B", negativeIndex.Message);
            // The table is read once; the list write stops at the first index past the array.
            Assert.Equal(CalTableRead, io.Sent.GetRange(0, 6));
            Assert.Equal(new[] { ":SERV:PRODUCTION:CAL 'RF: A',0,1", ":SERV:PRODUCTION:CAL 'RF: A',1,2",
                ":SERV:PRODUCTION:CAL 'RF: A',2,3" }, io.Sent.GetRange(6, io.Sent.Count - 6));
        }

        [Theory]
        [InlineData("N5181B", "RF: RF CHAIN INDEX")]
        [InlineData("N5183B", "MW: RF CHAIN INDEX")]
        public void CalArrays_TwoDimArrayRowsFollowTheChainIndexSize(string model, string chainIndex)
        {
            SimulatedInstrument io = CalInstrument(model);
            io.Answer("SERV:PROD:CAL:SIZE? \"" + chainIndex + "\"", "2");
            io.Answer("SERV:PROD:CAL:SIZE? \"RF: B\"", "5");
            io.Answer(":SERV:PRODUCTION:CAL?", "10", "11", "12", "13");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // Rows are as long as the chain-index array, whose prefix follows the model, here 2.
            // Four values are read, indexes 0 to 3 of RF: B's table size of 4, though the
            // double-quoted size query answers 5. The read queries share one header, so the
            // replies come out as 10, 11, 12, then 13 repeating.
            List<List<double>> rows = mxg.GetTwoDimCalArray("RF: B");

            Assert.Equal(new List<double> { 10, 11 }, rows[0]);
            Assert.Equal(new List<double> { 12, 13 }, rows[1]);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { ":SERV:PRODUCTION:CAL? 'RF: B',0", ":SERV:PRODUCTION:CAL? 'RF: B',1", ":SERV:PRODUCTION:CAL? 'RF: B',2",
                ":SERV:PRODUCTION:CAL? 'RF: B',3" }, io.Sent.FindAll(command => command.StartsWith(":SERV:PRODUCTION:CAL?")));
        }

        [Fact]
        public void Power_VerniersSearchAndSpeedUp()
        {
            SimulatedInstrument io = Sim.Instrument("N5181B");
            io.Answer("DIAGnostic:BLOCk:ATTenuation:TRIP?", "10");
            io.Answer("diag:latch:val?", "15");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            Assert.Equal(10.01, mxg.GetVernier(VernierLevelEnum.TripMinus3dB));
            Assert.Equal(15, mxg.GetVernier(VernierLevelEnum.TripMinus2dB));
            Assert.Equal(20, mxg.GetVernier(VernierLevelEnum.TripMinus1dB));
            Assert.Equal(-15, mxg.GetVernier(VernierLevelEnum.TripMinus13dB));
            Assert.Equal(5, mxg.GetVernier(VernierLevelEnum.TripMinus5dB));
            Assert.Equal(0, mxg.GetVernier(VernierLevelEnum.TripMinus10dB));
            Assert.Equal(20, mxg.GetVernier(VernierLevelEnum.MaxSpecPower));
            Assert.Equal(20, mxg.GetMaxSpecPower(3000));
            // NoModVer has no level and throws NotImplementedException.
            Assert.Throws<NotImplementedException>(() => mxg.GetVernier(VernierLevelEnum.NoModVer));
            io.Sent.Clear();
            // SetVernier sends the trip-point query again and sets the same 5 dBm GetVernier gave
            // for TripMinus5dB.
            mxg.SetVernier(VernierLevelEnum.TripMinus5dB);
            mxg.DoPowerSearch();
            // Each search call waits on *OPC?; speed-up and attenuation go out as latch writes,
            // listed by Sim.LatchWrites.
            mxg.PowerSearchMode(true);
            mxg.PowerSearchMode(false);
            mxg.SetALCSpeedUp(true);
            mxg.SetALCSpeedUp(false);
            mxg.SetAtten(10);

            Assert.Equal(new[] { "DIAGnostic:BLOCk:ATTenuation:TRIP?", "source:pow 5 dbm", "pow:alc:sear once", "*OPC?",
                ":DIAGnostic:POWer:ALC:SEARch ON", "*OPC?", ":DIAGnostic:POWer:ALC:SEARch OFF", "*OPC?" }, io.Sent.GetRange(0, 8));
            Assert.Equal(new[] { "RF: ALC_INT_BW_CTL=4", "RF: ALC_MOD_DRV_CTL=8", "RF: ALC_INT_BW_CTL=2", "RF: ALC_MOD_DRV_CTL=10",
                "RF: ATTEN=125" }, Sim.LatchWrites(io));
        }

        [Fact]
        public void Power_SmallerStepOnModelsContaining67()
        {
            SimulatedInstrument io = Sim.Instrument("N5167A");
            io.Answer("DIAGnostic:BLOCk:ATTenuation:TRIP?", "10");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // With the same trip point of 10, a model name containing 67 places these two levels
            // at 12.5 and 15, where the other model gives 15 and 20.
            Assert.Equal(12.5, mxg.GetVernier(VernierLevelEnum.TripMinus2dB));
            Assert.Equal(15, mxg.GetVernier(VernierLevelEnum.TripMinus1dB));
        }

        [Fact]
        public void Power_MicrowaveSpeedUpAndAttenuatorTable()
        {
            SimulatedInstrument io = Sim.Instrument("N5183B");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // The MW path writes one bandwidth latch, 0 for speed-up and 1 without, and maps
            // attenuation through a table: 40 gives 16, while 120 is refused.
            mxg.SetALCSpeedUp(true);
            mxg.SetALCSpeedUp(false);
            mxg.SetAtten(40);
            Assert.Throws<Exception>(() => mxg.SetAtten(120));

            Assert.Equal(new[] { "MW: ALC_INT_BW_CNTL=0", "MW: ALC_INT_BW_CNTL=1", "MW: ATTEN=16" }, Sim.LatchWrites(io));
        }

        [Fact]
        public void Power_RfAttenuatorNegativeAndInvalidSteps()
        {
            SimulatedInstrument io = Sim.Instrument("N5181B");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // On the RF path 130 and -5 are accepted as latch values 1 and 254, while 7 is refused
            // with the message asserted below.
            mxg.SetAtten(130);
            mxg.SetAtten(-5);
            Exception error = Assert.Throws<Exception>(() => mxg.SetAtten(7));

            Assert.Equal("bad atten value in MxgAdjustmentDriver.SetAtten", error.Message);
            Assert.Equal(new[] { "RF: ATTEN=1", "RF: ATTEN=254" }, Sim.LatchWrites(io));
        }

        [Fact]
        public void Reset_ForgetsTheAbusNode()
        {
            SimulatedInstrument io = Sim.Instrument("N5181B");
            io.Answer("diag:bloc:abus:aver?", "1");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);
            mxg.ReadAbus("RF: DET", 1, 1, 0);
            io.Sent.Clear();

            // Reset sends *RST, waits on *OPC? and, like PowerOnPreset, makes the next ReadAbus
            // select its node again.
            mxg.Reset();
            mxg.ReadAbus("RF: DET", 1, 1, 0);

            Assert.Equal(new[] { "*RST", "*OPC?", "diag:bloc:abus \"RF: DET\"", "diag:bloc:abus:aver? 1,1" }, io.Sent);
        }

        [Fact]
        public void ModuleHeaders_ReadFieldsOfTheCard()
        {
            SimulatedInstrument io = Sim.Instrument("N5182B");
            io.Answer("serv:prod:card:data? \"BB\"", "\"5,N5182-60002,MY123,V2.1,A.01\"");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // The five module readers take the first to fifth comma-separated fields of the card
            // data in order, with the surrounding quotes dropped.
            Assert.Equal("5", mxg.ModuleHwid(MxgBoardNameEnum.BB));
            Assert.Equal("N5182-60002", mxg.ModulePartNumber(MxgBoardNameEnum.BB));
            Assert.Equal("MY123", mxg.ModuleSerialNumber(MxgBoardNameEnum.BB));
            Assert.Equal("V2.1", mxg.ModuleVuf(MxgBoardNameEnum.BB));
            Assert.Equal("A.01", mxg.ModuleOfRev(MxgBoardNameEnum.BB));
            Assert.All(io.Sent, command => Assert.Equal("serv:prod:card:data? \"BB\"", command));
        }

        [Fact]
        public void ModuleHeaders_UnknownBoardAndSilentCardThrow()
        {
            SimulatedInstrument io = Sim.Instrument("N5182B");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            Exception unknown = Assert.Throws<Exception>(() => mxg.ModuleVuf((MxgBoardNameEnum)9));
            // The MW card data is unscripted and no earlier command has its header, so no reply
            // comes and the read fails with this message naming the board.
            Exception silent = Assert.Throws<Exception>(() => mxg.ModuleOfRev(MxgBoardNameEnum.MW));

            Assert.Contains("No Case for 9", unknown.Message);
            Assert.Equal("problem during read of \"MW\" header info.", silent.Message);
        }

        [Fact]
        public void BinaryBlocks_WriteWithHeaderAndReadBack()
        {
            SimulatedInstrument io = Sim.Instrument("N5182B");
            io.Answer(":MEM:DATA? \"f\"", "#15HELLO");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // A block is the command, a space, #, the count of length digits, the length and the
            // bytes: 12 bytes give #212. The third argument decides whether a newline follows.
            mxg.WriteScpiBlock(":MEM:DATA \"f\"", Encoding.ASCII.GetBytes("ABCDEFGHIJKL"), true);
            mxg.WriteScpiBlock(":MEM:DATA \"g\"", Encoding.ASCII.GetBytes("AB"), false);
            mxg.WriteDevice(":MEM:DATA? \"f\"");
            // #15HELLO reads as one length digit, a length of 5 and the bytes HELLO.
            byte[] block = mxg.ReadScpiBlock();

            Assert.Equal("HELLO", Encoding.ASCII.GetString(block));
            Assert.Equal(new[] { ":MEM:DATA \"f\" #212ABCDEFGHIJKL\n", ":MEM:DATA \"g\" #12AB", ":MEM:DATA? \"f\"" }, io.Sent);
        }

        [Fact]
        public void BinaryBlocks_BadHeaderIsRefused()
        {
            SimulatedInstrument io = Sim.Instrument("N5182B");
            io.Answer(":MEM:DATA?", "X15HELLO");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);
            mxg.WriteDevice(":MEM:DATA?");

            // A reply that does not start with # is refused.
            Exception error = Assert.Throws<Exception>(() => mxg.ReadScpiBlock());

            Assert.Equal("Block data read not recognized.", error.Message);
        }

        [Fact]
        public void ExtendedLatches_ComponentByNameAndAddressFromTable()
        {
            SimulatedInstrument io = Sim.Instrument("N5182B");
            io.Answer("diag:ext:latch? \"140\"", "1F");
            io.Answer("diag:ext:latch? \"80\"", "zz");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // Each write sets the component type, then writes the table's address with the value
            // as eight hex digits; 255.7 goes out as 000000FF, so the fraction is dropped, not
            // rounded.
            mxg.WriteHermesLatch("FX: FX_SAP", 255.7);
            // FX_SLOTID maps to component UONE though its name starts with FX.
            mxg.WriteHermesLatch("FX: FX_SLOTID", 1);
            mxg.WriteHermesLatch("SX: FELD_GATEA", 2);
            // Replies are parsed as hex, 1F giving 31; zz throws FormatException.
            Assert.Equal(31, mxg.ReadHermesLatch("FX: FX_SAP"));
            Assert.Throws<FormatException>(() => mxg.ReadHermesLatch("SX: FELD_GATEA"));
            // Position 1 selects BBFX and sends a file name; position 2 selects BBSX and sends the
            // bytes as a block with a newline.
            mxg.programHermesFpga(1, "image.bit");
            mxg.programHermesFpga(2, Encoding.ASCII.GetBytes("IMG"));

            Assert.Equal(new[] { ":diag:ext:comp:type BBFX", "diag:ext:latch \"140\", \"000000FF\"", ":diag:ext:comp:type UONE",
                "diag:ext:latch \"5C\", \"00000001\"", ":diag:ext:comp:type BBSX", "diag:ext:latch \"80\", \"00000002\"",
                ":diag:ext:comp:type BBFX", "diag:ext:latch? \"140\"", ":diag:ext:comp:type BBSX", "diag:ext:latch? \"80\"",
                ":diag:ext:comp:type BBFX", ":diag:ext:comp:fpga \"image.bit\"", ":diag:ext:comp:type BBSX",
                ":diag:ext:comp:boot #13IMG\n" }, io.Sent);
        }

        [Fact]
        public void ExtendedLatches_UnknownLatchAndBadFpgaPositionThrow()
        {
            SimulatedInstrument io = Sim.Instrument("N5182B");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // An unknown latch name throws KeyNotFoundException and position 3 throws
            // ArgumentOutOfRangeException; only one component-type command goes out across both
            // calls.
            Assert.Throws<KeyNotFoundException>(() => mxg.WriteHermesLatch("FX: FX_U1_TEST_REG", 3));
            Assert.Throws<ArgumentOutOfRangeException>(() => mxg.programHermesFpga(3, "image.bit"));

            Assert.Equal(new[] { ":diag:ext:comp:type UONE" }, io.Sent);
        }

        [Fact]
        public void Flatness_PointsFrequenciesAndPairs()
        {
            SimulatedInstrument io = Sim.Instrument("N5182B");
            io.Answer(":CORR:FLAT:FREQ? 2", "2E9");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            mxg.numUserFlatnessPoints = 3;
            // The points query is unscripted, so it reads back 3 by echoing the last
            // :CORR:FLAT:POIN command.
            Assert.Equal(3, mxg.numUserFlatnessPoints);
            Assert.Equal(2E9, mxg.getFlatnessCalFreq(2));
            // The pair carries the frequency in whole Hz and the correction after a comma.
            mxg.FlatnessCalPair(1E9, -0.5);

            Assert.Equal(new[] { ":CORR:FLAT:POIN 3", ":CORR:FLAT:POIN?", ":CORR:FLAT:FREQ? 2", ":CORR:FLAT:PAIR 1000000000,-0.5" }, io.Sent);
        }

        [Fact]
        public void ExternalIq_MeasuresTheInputLevelInIqConfiguration()
        {
            SimulatedInstrument io = Sim.Instrument("N5182B");
            io.Answer("dm:mod:att:ext:lev?", "0.7");
            io.Answer("DIAGnostic:BLOCk:ATTenuation:TRIP?", "-2.5");
            MxgAdjustmentDriver mxg = new MxgAdjustmentDriver(io);

            // Ext is sent by enum name.
            mxg.IQAutoAttenConfiguration = IQAutoAttenConfigEnum.Ext;
            // The first read switches the configuration to IQ, measures twice and queries the
            // level; the second only measures twice and queries.
            Assert.Equal(0.7, mxg.IQExtInputRms);
            Assert.Equal(0.7, mxg.IQExtInputRms);
            // The configuration reads IQ with no query, as the last value the driver set.
            Assert.Equal(IQAutoAttenConfigEnum.IQ, mxg.IQAutoAttenConfiguration);
            Assert.Equal(-2.5, mxg.AttenTripPoint);

            Assert.Equal(new[] { "dm:mod:att:ext Ext", "dm:mod:att:ext IQ", "dm:mod:att:ext:lev:meas", "dm:mod:att:ext:lev:meas",
                "dm:mod:att:ext:lev?", "dm:mod:att:ext:lev:meas", "dm:mod:att:ext:lev:meas", "dm:mod:att:ext:lev?",
                "DIAGnostic:BLOCk:ATTenuation:TRIP?" }, io.Sent);
        }

        [Theory]
        [InlineData("540", 40000)]
        [InlineData("532,540", 40000)]
        [InlineData("532", 31800)]
        [InlineData("UNT", 20000)]
        public void MicrowaveMaxFrequency_ByOptions(string options, double maxFrequency)
        {
            SimulatedInstrument io = Sim.Instrument("N5183B", options);

            // The maximum follows the options: 540 gives 40000 MHz even with 532 present, 532
            // alone gives 31800, and neither gives 20000.
            Assert.Equal(maxFrequency, new MxgMWAdjustmentDriver(io).MaxFrequency_MHz);
        }
    }
}
