/*
 * Checks the measurement drivers against a SimulatedInstrument: each test scripts replies with
 * Answer, drives one driver through its public members, then compares the results and the exact
 * command sequence in Sent. Queries with no scripted reply follow the simulator's rules: *OPC?
 * reads 1, and any other query echoes the argument of the last command with its header, so a
 * setter followed by its getter round-trips without a script. The classes cover the base identity,
 * status and raw I/O members, the source base, the function generator, the power meter and the two
 * modulation analyzers.
 */
using System;
using System.Collections.Generic;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.SS;
using Stubs;
using Xunit;

namespace Tests
{
    public class InstrumentBaseTests
    {
        [Fact]
        public void Identify_ReadsModelSerialAndFirmwareFromOneCachedIdn()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("*IDN?", "Maker, N5182B, MY1234, B.01.02");
            InstrumentBase instrument = new InstrumentBase(io);

            // The reply has spaces after its commas, yet each field comes back trimmed; a single
            // *IDN? in Sent for three properties shows the identity is read once and kept.
            Assert.Equal("N5182B", instrument.ModelNumber);
            Assert.Equal("MY1234", instrument.SerialNumber);
            Assert.Equal("B.01.02", instrument.FWRev);
            Assert.Equal(new[] { "*IDN?" }, io.Sent);
        }

        [Fact]
        public void Identify_MissingFieldsGiveZero()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("*IDN?", "Maker,N5182B");
            InstrumentBase instrument = new InstrumentBase(io);

            // With only two fields in the reply, the absent serial number and firmware revision
            // read as the text 0 instead of failing.
            Assert.Equal("N5182B", instrument.ModelNumber);
            Assert.Equal("0", instrument.SerialNumber);
            Assert.Equal("0", instrument.FWRev);
        }

        [Fact]
        public void ResetAndWait_SendsResetAndWaitsForOperationComplete()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            InstrumentBase instrument = new InstrumentBase(io);
            instrument.TimeOut_ms = 2000;

            // Reset waits on *OPC? after *RST but ClearStatus sends only *CLS, so the last two
            // *OPC? come from the two OperationComplete calls; TimeOut_ms still reads 2000 after
            // the call that takes 500.
            instrument.Reset();
            instrument.ClearStatus();
            Assert.True(instrument.OperationComplete());
            Assert.True(instrument.OperationComplete(500));

            Assert.Equal(new[] { "*RST", "*OPC?", "*CLS", "*OPC?", "*OPC?" }, io.Sent);
            Assert.Equal(2000, instrument.TimeOut_ms);
        }

        [Fact]
        public void ResetAndWait_SilentInstrumentGivesFalseAndRestoresTimeout()
        {
            SimulatedInstrument io = Sim.Instrument("N5182B");
            // Answer with no replies leaves an empty queue under *opc?, which the simulator looks
            // up before its default of 1, so no bytes are pending and the read times out;
            // OperationComplete reports that as false instead of throwing.
            io.Answer("*OPC?");
            InstrumentBase instrument = new InstrumentBase(io);
            instrument.TimeOut_ms = 2000;

            Assert.False(instrument.OperationComplete());
            io.Sent.Clear();
            Assert.False(instrument.OperationComplete(200));

            // The query is written once; later passes only retry the read.
            Assert.Equal(new[] { "*OPC?" }, io.Sent);
            Assert.Equal(2000, instrument.TimeOut_ms);
        }

        [Fact]
        public void ErrorQueue_ReadsErrorsAndClearsUntilZero()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer(":SYST:ERR?", "-113,\"Undefined header\"", "-222,\"Data out of range\"", "0,\"No error\"");
            InstrumentBase instrument = new InstrumentBase(io);

            // The three scripted replies come out in turn, the last repeating: GetError takes the
            // -113 entry whole, GetErrorText takes the -222 entry and keeps only the part after
            // the comma, quotes included, and GetErrorNumber then sees the repeating 0 entry.
            Assert.Equal("-113,\"Undefined header\"", instrument.GetError());
            Assert.Equal("\"Data out of range\"", instrument.GetErrorText());
            Assert.Equal(0, instrument.GetErrorNumber());

            io.Answer(":SYST:ERR?", "-113,\"Undefined header\"", "-222,\"Data out of range\"", "0,\"No error\"");
            io.Sent.Clear();
            // Re-scripting refills the queue; ClearErrorQueue keeps querying until it reads error
            // number 0, which here is the third reply.
            instrument.ClearErrorQueue();
            Assert.Equal(new[] { ":SYST:ERR?", ":SYST:ERR?", ":SYST:ERR?" }, io.Sent);
        }

        [Fact]
        public void ErrorQueue_UnparsableReplyCountsAsNoError()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer(":SYST:ERR?", "garbled");
            InstrumentBase instrument = new InstrumentBase(io);

            // A reply with no number reads as error 0 with empty text, so ClearErrorQueue stops
            // after its first query.
            Assert.Equal(0, instrument.GetErrorNumber());
            Assert.Equal("", instrument.GetErrorText());
            io.Sent.Clear();
            instrument.ClearErrorQueue();
            Assert.Single(io.Sent);
        }

        [Fact]
        public void RawIO_WritesReadsAndConvertsQueries()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("TEXT?", "hello");
            io.Answer("INT?", "42");
            io.Answer("DBL?", "1.5E3");
            io.Answer("LIST?", "1.5,2");
            io.Answer("BIN?", "abcdef");
            InstrumentBase instrument = new InstrumentBase(io);

            instrument.WriteDevice("CMD 1");
            Assert.Equal("hello", instrument.QueryDevice("TEXT?"));
            int integer;
            instrument.QueryDevice("INT?", out integer);
            Assert.Equal(42, integer);
            double number;
            // The double overload parses exponent notation: 1.5E3 becomes 1500.
            instrument.QueryDevice("DBL?", out number);
            Assert.Equal(1500, number);
            // Entries are overwritten by index; the rest of the list stays.
            List<double> list = new List<double> { 9, 9, 9 };
            instrument.QueryDevice("LIST?", ref list);
            Assert.Equal(new List<double> { 1.5, 2, 9 }, list);
            // WriteDevice leaves abcdef and a newline pending; ReadBytes takes three bytes and
            // ReadDevice returns the rest with the newline trimmed.
            instrument.WriteDevice("BIN?");
            Assert.Equal(new byte[] { (byte)'a', (byte)'b', (byte)'c' }, instrument.ReadBytes(3));
            Assert.Equal("def", instrument.ReadDevice());
            // TimeOut_ms passes its value to the transport's TimeOutmSec.
            instrument.TimeOut_ms = 1500;

            Assert.Equal(1500, io.TimeOutmSec);
            Assert.Equal(new[] { "CMD 1", "TEXT?", "INT?", "DBL?", "LIST?", "BIN?" }, io.Sent);
        }

        [Fact]
        public void RawIO_ConversionErrors()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("INT?", "3000000000");
            io.Answer("LIST?", "1,2,3");
            InstrumentBase instrument = new InstrumentBase(io);

            int integer;
            // 3000000000 exceeds int.MaxValue, 2147483647, so the int overload throws
            // OverflowException.
            Assert.Throws<OverflowException>(() => instrument.QueryDevice("INT?", out integer));
            List<double> list = new List<double> { 0, 0 };
            // Three values into a two-entry list index past its end.
            Assert.Throws<ArgumentOutOfRangeException>(() => instrument.QueryDevice("LIST?", ref list));
            // An unscripted query with no earlier command of its header gets no pending bytes, so
            // the read times out.
            Assert.Throws<TimeoutException>(() => instrument.QueryDevice("SILENT?"));
        }
    }

    public class SourceDutBaseTests
    {
        [Fact]
        public void Options_ListIsReadOnceAndCached()
        {
            SimulatedInstrument io = Sim.Instrument("E8257D", "1E1, UNT,520");
            SourceDutBase source = new SourceDutBase(io);

            // The option reply has a space after a comma, and each entry of Options comes back
            // trimmed.
            Assert.Equal(new List<string> { "1E1", "UNT", "520" }, source.Options);
            Assert.True(source.OptionPresent("UNT"));
            // OptionPresent matches whole entries only, so 52 is not found though 520 is.
            Assert.False(source.OptionPresent("52"));
            // GetOptionString keeps the quoted reply unchanged.
            Assert.Equal("\"1E1, UNT,520\"", source.GetOptionString());
            Assert.Equal("\"1E1, UNT,520\"", source.GetOptionString());

            // Options asks once in lower case and GetOptionString once in upper case over two
            // calls, so each keeps its own answer.
            Assert.Equal(new[] { "diag:info:opt?", "DIAG:INFO:OPT?" }, io.Sent);
        }

        [Fact]
        public void PowerOnPreset_PresetsAndWaitsForTheInstrument()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            SourceDutBase source = new SourceDutBase(io);
            source.TimeOut_ms = 3000;

            // PowerOnPreset sends the three preset commands and waits on *OPC?; TimeOut_ms still
            // reads 3000 after the wait.
            source.PowerOnPreset();

            Assert.Equal(new[] { "SYST:PON:TYPE PRESET", "SYST:PRES:TYPE NORMAL", "SERV:PRODUCTION:PUP", "*OPC?" }, io.Sent);
            Assert.Equal(3000, source.TimeOut_ms);
        }

        [Fact]
        public void SettingsHeldInMemory_SendNothing()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            SourceDutBase source = new SourceDutBase(io);

            // Each of these setters is held by the driver: the getters return what was set and
            // nothing reaches the instrument.
            source.Amplitude_dBm = -5;
            source.Frequency_MHz = 1000;
            source.SetVernier(VernierLevelEnum.HighRange);
            source.ModulationState = true;
            source.RFState = true;

            Assert.Equal(-5, source.Amplitude_dBm);
            Assert.Equal(1000, source.Frequency_MHz);
            // The stored level is returned whatever level is asked for.
            Assert.Equal((int)VernierLevelEnum.HighRange, source.GetVernier(VernierLevelEnum.Atten));
            Assert.True(source.ModulationState);
            Assert.True(source.RFState);
            Assert.Empty(io.Sent);
        }
    }

    public class FunctionGeneratorTests
    {
        [Fact]
        public void FunctionGenerator_SetsWaveformAndLevels()
        {
            SimulatedInstrument io = Sim.Instrument("33250A");
            FG33XXXModInputStimulus generator = new FG33XXXModInputStimulus(io);

            // Reset sends *RST, waits on *OPC?, asks *IDN? for the model and then turns the output
            // on.
            generator.Reset();
            generator.WaveformType = ModInputWaveFormType.DC;
            generator.WaveformType = ModInputWaveFormType.Sin;
            // The frequency is given in kHz and sent in Hz: 2.5 kHz goes out as FREQuency 2500.
            generator.WaveformFrequency_kHz = 2.5;
            generator.WaveformAmplitude_Vpp = 1.5;
            // The two voltage setters send the same command with VPP or VRMS after the value.
            generator.WaveformAmplitude_Vrms = 0.5;
            generator.DcOffset_Volts = 0.1;
            // Dc_Volts and ApplDc_Volts use different commands, VOLT and APPL:DC with two DEF
            // fields.
            generator.Dc_Volts = 2;
            generator.ApplDc_Volts = 3;

            Assert.Equal(new[] { "*RST", "*OPC?", "*IDN?", "OUTPUT ON", "FUNCtion DC", "FUNCtion SIN", "FREQuency 2500",
                "VOLTage 1.5 VPP", "VOLTage 0.5 VRMS", "VOLTage:OFFSet 0.1", "VOLT 2", "APPL:DC DEF,DEF, 3" }, io.Sent);
            io.Sent.Clear();

            // 0.0025 kHz is 2.5 Hz; under Sim.WithDecimalComma both commands still carry a point
            // as decimal separator.
            Sim.WithDecimalComma(() => { generator.WaveformFrequency_kHz = 0.0025; generator.WaveformAmplitude_Vpp = 1.5; });
            Assert.Equal(new[] { "FREQuency 2.5", "VOLTage 1.5 VPP" }, io.Sent);
        }

        [Theory]
        [InlineData("33250A", true)]
        [InlineData("33220A", true)]
        [InlineData("33210A", true)]
        [InlineData("33120A", false)]
        public void FunctionGenerator_ResetTurnsOutputOnOnlyForThreeModels(string model, bool outputOn)
        {
            SimulatedInstrument io = Sim.Instrument(model);
            new FG33XXXModInputStimulus(io).Reset();

            // Reset sends OUTPUT ON for the first three models in the data and not for the fourth.
            Assert.Equal(outputOn, io.Sent.Contains("OUTPUT ON"));
        }
    }

    public class PowerMeterTests
    {
        [Fact]
        public void PowerMeterSetup_SendsEachSettingForTheChannel()
        {
            SimulatedInstrument io = Sim.Instrument("N1914A");
            PowerMeterDriver meter = new PowerMeterDriver(io);

            // The channel is set first because each later command carries it, as in init2, window2
            // and sense2.
            meter.Channel = 2;
            meter.TriggerMode = "FreeRun";
            // The resolution setter asks *IDN? to pick its command form; this model gets the
            // numeric2 window form.
            meter.Resolution = 3;
            meter.ReadingsPerSecond = 40;
            meter.NumAverages = 8;
            // The range name Low goes out as range 0.
            meter.SensorRange = "Low";
            meter.Frequency_MHz = 50;
            // Frequency_MHz appends MHZ, and 50.5 keeps its decimal point under
            // Sim.WithDecimalComma.
            Sim.WithDecimalComma(() => meter.Frequency_MHz = 50.5);

            Assert.Equal(new[] { "init2:cont on", "*IDN?", "display:window2:numeric2:resolution 3", "sense2:speed 40",
                "sense2:aver:count 8", "sense2:pow:ac:range 0", "SENSE2:FREQ 50 MHZ", "SENSE2:FREQ 50.5 MHZ" }, io.Sent);
            Assert.Equal(3, meter.Resolution);
            Assert.Equal("Low", meter.SensorRange);
        }

        [Fact]
        public void PowerMeterSetup_ResolutionCapAndModelForm()
        {
            SimulatedInstrument io = Sim.Instrument("E4418B");
            PowerMeterDriver meter = new PowerMeterDriver(io);

            // On this model a resolution of 6 is capped at 4, sent through the window1 command
            // form, and the getter returns the capped 4.
            meter.Resolution = 6;

            Assert.Equal(4, meter.Resolution);
            Assert.Equal(new[] { "*IDN?", "display:window1:resolution 4" }, io.Sent);
        }

        [Fact]
        public void PowerMeterSetup_AutoAveragingAndUnknownNames()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            PowerMeterDriver meter = new PowerMeterDriver(io);

            // A count of -1 turns on automatic averaging, on the default channel 1.
            meter.NumAverages = -1;
            // A trigger mode or sensor range name the driver does not know sends nothing, though
            // the trigger mode still reads back as given.
            meter.TriggerMode = "Sometimes";
            meter.SensorRange = "Middle";

            Assert.Equal(new[] { "sense1:aver:count:auto on" }, io.Sent);
            Assert.Equal("Sometimes", meter.TriggerMode);
        }

        [Fact]
        public void PowerMeterCal_CalibratesAndZeroes()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            PowerMeterDriver meter = new PowerMeterDriver(io);

            // Each call clears status, sends its one-shot command for channel 1 and waits on
            // *OPC?; both return true because the simulator answers 1.
            Assert.True(meter.CalMeter());
            Assert.True(meter.ZeroMeter());

            Assert.Equal(new[] { "*CLS", "CAL1:AUTO ONCE", "*OPC?", "*CLS", "cal1:zero:auto once", "*OPC?" }, io.Sent);
        }

        [Fact]
        public void PowerMeterReadings_ReadFetchAndMeasure()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("meas1?", "-3.5");
            io.Answer("fetc1?", "-3.25");
            io.Answer("SERV:SENS1:TYPE?", "E9301A");
            PowerMeterDriver meter = new PowerMeterDriver(io);

            // ReadPower and MeasPower both use meas1? while FetchPower uses fetc1?, so each
            // returns its own scripted reading.
            Assert.Equal(-3.5, meter.ReadPower());
            Assert.Equal(-3.25, meter.FetchPower());
            Assert.Equal(-3.5, meter.MeasPower());
            // IsDualRange asks the sensor type of channel 1.
            Assert.True(meter.IsDualRange);

            Assert.Equal(new[] { "meas1?", "fetc1?", "meas1?", "SERV:SENS1:TYPE?" }, io.Sent);
        }

        [Theory]
        [InlineData("E9301A", true)]
        [InlineData("h9300", false)]
        [InlineData("N8485A CFT", false)]
        public void PowerMeterReadings_DualRangeBySensorType(string sensor, bool dualRange)
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("SERV:SENS1:TYPE?", sensor);

            // Only the first sensor type in the data counts as dual range; the one in lower case
            // and the one with a suffix do not.
            Assert.Equal(dualRange, new PowerMeterDriver(io).IsDualRange);
        }
    }

    public class DigitalModulationAnalyzerTests
    {
        [Fact]
        public void DigitalAnalyzer_SetsUpAndMeasuresAcpr()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer(":READ:ACP?", "0,1,-45.5,-46");
            XSeriesDigitalModulationAnalyzer analyzer = new XSeriesDigitalModulationAnalyzer(io);

            analyzer.InitializeReceiver();
            analyzer.SetCenterFrequency(1000.5);
            // An amplitude range of 10 sends pow:att 17; the last test shows -30 sending pow:att
            // 0.
            analyzer.SetupAmplitudeRange(10);
            Sim.WithDecimalComma(() => analyzer.ModFilterRnyq = 0.5);
            // The STD measurement returns the third field of the :READ:ACP? reply, -45.5 from
            // 0,1,-45.5,-46.
            Sim.WithDecimalComma(() => Assert.Equal(-45.5, analyzer.MeasureAcpr(DigitalModulationWaveFormType.STD)));
            analyzer.CleanupRecieverSettings();

            // With no span, resolution bandwidth or reference level set, the measurement sends
            // ACP:BAND:RES:AUTO ON, no span or level command, and an average count of 10.
            Assert.Equal(new[] { "*RST", "init:cont off", "FREQ:CENT 1000.5 MHz", "pow:att 17", "ACP:CARR1:LIST:FILT:ALPH 0.5",
                "inst:sel SA", ":CONFigure:ACP", "ACP:CARR1:LIST:WIDT 1500000", "ACP:CARR1:LIST:BAND 500000",
                "ACP:OFFS1:LIST 1500000", "ACP:OFFS1:LIST:BAND 500000", "ACP:BAND:RES:AUTO ON", "ACPR:AVER:COUN 10",
                "power:range:auto on", ":READ:ACP?", "inst:sel SA", "*rst" }, io.Sent);
        }

        [Fact]
        public void DigitalAnalyzer_StdSetupWithSpanBandwidthAndReferenceLevel()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer(":READ:ACP?", "0,1,-50");
            XSeriesDigitalModulationAnalyzer analyzer = new XSeriesDigitalModulationAnalyzer(io);
            // A symbol rate of 2 doubles the carrier width and bandwidth, from 1500000 and 500000
            // in the previous test to 3000000 and 1000000.
            analyzer.ModSymbolRateMHz = 2;
            // The span, resolution bandwidth and reference level each add a command, the explicit
            // bandwidth taking the place of ACP:BAND:RES:AUTO ON, and the count of 20 replaces 10.
            analyzer.SpanAcprMHz = 5;
            analyzer.ResBwAcprMHz = 0.03;
            analyzer.RefLevelAcprDbm = -10;
            analyzer.TraceAverageCountAcpr = 20;

            Sim.WithDecimalComma(() => Assert.Equal(-50, analyzer.MeasureAcpr(DigitalModulationWaveFormType.STD)));

            Assert.Equal(new[] { "inst:sel SA", ":CONFigure:ACP", "ACP:CARR1:LIST:WIDT 3000000", "ACP:CARR1:LIST:BAND 1000000",
                "ACP:OFFS1:LIST 3000000", "ACP:OFFS1:LIST:BAND 1000000", "ACP:FREQ:SPAN 5 MHz", "ACP:BAND:RES 0.03 MHZ",
                "DISP:ACP:VIEW:WIND:TRACE:Y:RLEV -10 dBm", "ACPR:AVER:COUN 20", "power:range:auto on", ":READ:ACP?" }, io.Sent);
        }

        [Fact]
        public void DigitalAnalyzer_DefaultSetupAutoRangesOnce()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer(":READ:ACP?", "0,1,-60");
            XSeriesDigitalModulationAnalyzer analyzer = new XSeriesDigitalModulationAnalyzer(io);

            // The Default type skips the carrier and offset setup and asks for one-time auto
            // ranging before reading; -60 is again the third field.
            Assert.Equal(-60, analyzer.MeasureAcpr(DigitalModulationWaveFormType.Default));
            analyzer.SetupAmplitudeRange(-30);

            Assert.Equal(new[] { "inst:sel SA", ":CONFigure:ACP", "power:range:auto once", ":READ:ACP?", "pow:att 0" }, io.Sent);
        }
    }

    public class AnalogModulationAnalyzerTests
    {
        [Fact]
        public void AnalogAnalyzer_SetsUpAndMeasuresEachDemodulation()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("READ:FM?", "0,0,0,0,40.5,1.25,0,0,0,5000");
            io.Answer("MEAS:AM?", "0,0,0,0,35,2.5,0,0,0,30");
            io.Answer("READ:AM?", "0,0,0,0,36,2.25,0,0,0,31");
            io.Answer("READ:PM?", "0,0,0,0,38,0.5,0,0,0,1.5");
            XSeriesAnalogModulationAnalyzer analyzer = new XSeriesAnalogModulationAnalyzer(io);
            double value = 0, distortion = 0, sinad = 0, rate = 0;

            // InitializeReceiver resets, selects ADEMOD and configures FM, so the later FM setup
            // sends no further reset.
            analyzer.InitializeReceiver("FM");
            analyzer.SetCenterFrequency(100);
            analyzer.SetupAmplitudeRange(10);
            analyzer.SetupFMDemod(1, 5);
            // The deviation is the tenth field of READ:FM? in Hz divided by 1000: 5000 gives 5
            // kHz.
            Assert.Equal(5, analyzer.MeasureFMDeviation_kHz());
            // MeasureFMDemod reads again and takes SINAD from the fifth field, 40.5, and
            // distortion from the sixth, 1.25.
            Sim.WithDecimalComma(() => analyzer.MeasureFMDemod(out value, out distortion, out sinad, ref rate));
            Assert.Equal(new[] { 5, 1.25, 40.5 }, new[] { value, distortion, sinad });
            Assert.Equal(new[] { "*RST", "inst:sel ADEMOD", "conf:FM", "init:cont off", "FREQ:CENT 100 MHz", "pow:att 17",
                "disp:FM:wind1:trac:y:rlev 20", "FM:BAND:CHAN 30 kHz", "FM:FREQ:SPAN 36 kHz", "FM:BAND:RES 0.06 kHz",
                "disp:FM:wind3:trac:y:rlev 7500", "FM:afsp:freq:stop 3000", "FM:dwsw:time 0.003", "READ:FM?", "READ:FM?" }, io.Sent);

            io.Sent.Clear();
            // Switching from FM to AM re-initializes with *RST, mode select, conf:AM and init:cont
            // off before the AM settings.
            analyzer.SetupAMDemod(10, 50);
            // MeasureAMDepth uses MEAS:AM? and returns its tenth field, 30, unscaled, while
            // MeasureAMDemod reads READ:AM? and gets 31, 2.25 and 36.
            Assert.Equal(30, analyzer.MeasureAMDepth());
            analyzer.MeasureAMDemod(out value, out distortion, out sinad, ref rate);
            Assert.Equal(new[] { 31, 2.25, 36 }, new[] { value, distortion, sinad });
            Assert.Equal(new[] { "*RST", "inst:sel ADEMOD", "conf:AM", "init:cont off", "AM:BAND:CHAN 40 kHz", "AM:BAND:RES 0.4 kHz",
                "AM:FREQ:SPAN 48 kHz", "disp:AM:wind3:trac:y:rlev 50", "AM:afsp:freq:stop 30000", "MEAS:AM?", "READ:AM?" }, io.Sent);

            io.Sent.Clear();
            analyzer.SetupPMDemod(1, 2);
            // The PM deviation is the tenth field unscaled, 1.5 rad.
            Assert.Equal(1.5, analyzer.MeasurePMDeviation_rad());
            analyzer.MeasurePMDemod(out value, out distortion, out sinad, ref rate);
            Assert.Equal(new[] { 1.5, 0.5, 38 }, new[] { value, distortion, sinad });
            // CleanupRecieverSettings selects SA mode again and resets the analyzer.
            analyzer.CleanupRecieverSettings();
            Assert.Equal(new[] { "*RST", "inst:sel ADEMOD", "conf:PM", "init:cont off", "PM:BAND:CHAN 20 kHz", "PM:FREQ:SPAN 24 kHz",
                "PM:BAND:RES 0.04 kHz", "disp:PM:wind3:trac:y:rlev 3", "PM:afsp:freq:stop 3000", "PM:dwsw:time 0.003",
                "READ:PM?", "READ:PM?", "inst:sel SA", "*rst" }, io.Sent);
        }

        [Fact]
        public void AnalogAnalyzer_BadTypeIsRefusedAfterResetAndModeSelect()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            XSeriesAnalogModulationAnalyzer analyzer = new XSeriesAnalogModulationAnalyzer(io);

            // The reset and the mode select go out before the type is checked, so a bad type still
            // leaves the analyzer in ADEMOD mode.
            Exception error = Assert.Throws<Exception>(() => analyzer.InitializeReceiver("XM"));

            Assert.Contains("Invalid Modulation Type XM", error.Message);
            Assert.Equal(new[] { "*RST", "inst:sel ADEMOD" }, io.Sent);
        }

        [Fact]
        public void AnalogAnalyzer_SetupReinitializesOnlyOnAModeChange()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            XSeriesAnalogModulationAnalyzer analyzer = new XSeriesAnalogModulationAnalyzer(io);

            // A fresh analyzer's first AM setup sends no reset; the change to FM sends one and
            // repeating FM none; after cleanup FM resets again, two in all.
            analyzer.SetupAMDemod(10, 50);
            Assert.DoesNotContain("*RST", io.Sent);
            analyzer.SetupFMDemod(1, 5);
            analyzer.SetupFMDemod(1, 5);
            Assert.Single(io.Sent, "*RST");
            analyzer.CleanupRecieverSettings();
            analyzer.SetupFMDemod(1, 5);

            Assert.Equal(2, io.Sent.FindAll(command => command == "*RST").Count);
        }
    }
}
