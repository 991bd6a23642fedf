/*
 * Pins down, command by command, what the slug adjustment driver sends to an instrument and how it
 * turns the replies into values: output settings, latches, the analog bus, calibration arrays,
 * card headers and host commands, plus two path and array lookups on the external source driver.
 * Each test registers canned replies on a SimulatedInstrument, builds a driver over it, clears the
 * commands the constructor sent, and then compares the driver's results and the exact list of
 * commands sent. Where an expected list has no query for a value that was read back, the driver
 * answered from a value it kept. One test swaps in a transport whose first write throws, to show
 * that a calibration write is retried.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.SS;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Most tests build the driver through Slug, so io.Sent holds only the commands the test itself
    /// causes.
    /// </summary>
    public class SlugTests
    {
        /// <summary>
        /// The constructor sends commands of its own (Output_SetsAndReadsTheSource expects
        /// "INIT:CONT OFF"), so Sent is cleared here after construction; tests that count or index
        /// Sent rely on that.
        /// </summary>
        static SlugAdjustmentDriver Slug(SimulatedInstrument io)
        {
            SlugAdjustmentDriver slug = new SlugAdjustmentDriver(io);
            io.Sent.Clear();
            return slug;
        }

        [Fact]
        public void Output_SetsAndReadsTheSource()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            // The reply is registered in a different letter case from the query the driver sends,
            // and the test relies on the simulator matching the two anyway.
            io.Answer("SERVice:CalibrATE:SOURce:FREQuency?", "2.5E9");
            io.Answer("SERVice:CALibrate:SOURce:HWRevision?", "C");
            io.Answer("SERVice:CALibrate:SOURce:ALC:STATe?", "0");
            io.Answer(":SOURce:RADio:ARB:STATe?", "1");
            io.Answer("*OPT?", "503,P03");
            SlugAdjustmentDriver slug = new SlugAdjustmentDriver(io);
            // The constructor is built directly here, not through Slug, so its one command can be
            // checked before Sent is cleared.
            Assert.Equal(new[] { "INIT:CONT OFF" }, io.Sent);
            io.Sent.Clear();

            // The setter sends the value in Hz (1000 MHz becomes 1000000000), while the getter
            // queries and scales the 2.5E9 reply to 2500 MHz, so the read does not echo the write.
            slug.Frequency_MHz = 1000;
            Assert.Equal(2500, slug.Frequency_MHz);
            // The expected list has no query for the synth frequency, amplitude, RF state or
            // attenuator hold, so those getters return the values last set.
            slug.SynthFrequency_MHz = 3000;
            Assert.Equal(3000, slug.SynthFrequency_MHz);
            slug.Amplitude_dBm = -10;
            Assert.Equal(-10, slug.Amplitude_dBm);
            Assert.Equal("C", slug.HWRev);
            slug.BBFreqOffset = 5;
            slug.RFState = true;
            Assert.True(slug.RFState);
            // Setting AlcOpen to true sends ALC state "off", and a query reply of "0" reads back
            // as open.
            slug.AlcOpen = true;
            Assert.True(slug.AlcOpen);
            slug.AttenHoldState = true;
            Assert.True(slug.AttenHoldState);
            slug.DigModState = true;
            Assert.True(slug.DigModState);
            slug.InternalFrequencyReference = true;
            Assert.True(slug.InternalFrequencyReference);
            // Limits come from "*OPT?", which is sent once, at the end of the list, even though
            // both limits and OptionPresent are read, so the option reply is kept after the first
            // query.
            Assert.Equal(3600, slug.MaxFrequency_MHz);
            Assert.Equal(10, slug.MinFrequency_MHz);
            Assert.True(slug.OptionPresent("P03"));

            // The baseband offset goes out under the PRODuction branch, unlike the other source
            // settings.
            Assert.Equal(new[] { "SERVice:CALibrate:SOURce:FREQuency 1000000000", "SERVice:CALibrate:SOURce:FREQuency?",
                "SERVice:CALibrate:SOURce:SFREQuency 3000", "SERVice:CALibrate:SOURce:AMPLitude -10",
                "SERVice:CALibrate:SOURce:HWRevision?", "SERVice:PRODuction:CALibrate:SOURce:FREQuency:OFFSet 5",
                "SERVice:CALibrate:SOURce:RF:STATe 1", "SERVice:CALibrate:SOURce:ALC:STATe off", "SERVice:CALibrate:SOURce:ALC:STATe?",
                "SERVice:CALibrate:SOURce:AHOLd:STATe 1", ":SOURce:RADio:ARB:STATe on", ":SOURce:RADio:ARB:STATe?",
                "ROSC:SOUR INT", "ROSC:SOUR?", "*OPT?" }, io.Sent);
        }

        /// <summary>
        /// Options map to limits as 503 gives 3600 MHz, 504 gives 3900.1, P03 gives 6000, and 503
        /// with H28 gives 2800 with a minimum raised from 10 to 350.
        /// </summary>
        [Theory]
        [InlineData("503", 3600, 10)]
        [InlineData("504", 3900.1, 10)]
        [InlineData("P03", 6000, 10)]
        [InlineData("503,H28", 2800, 350)]
        public void Output_FrequencyLimitsByOptions(string options, double maxFrequency, double minFrequency)
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("*OPT?", options);
            SlugAdjustmentDriver slug = Slug(io);

            Assert.Equal(maxFrequency, slug.MaxFrequency_MHz);
            Assert.Equal(minFrequency, slug.MinFrequency_MHz);
            // Reading both limits sends just one command, the option query.
            Assert.Single(io.Sent);
        }

        [Fact]
        public void Latches_WriteReadLockAndAttenuate()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("SERVice:CALibrate:SOURce:LATCh? \"X\"", "7");
            io.Answer("SERV:PROD:LATC:LOCK?", "0");
            SlugAdjustmentDriver slug = Slug(io);

            slug.WriteLatch("X", 5);
            // A double is truncated before an integer latch write: 3.7 goes out as 3. Each integer
            // write is followed by "*OPC?".
            slug.WriteLatch("X", 3.7);
            slug.WriteLatch("X", "2");
            Assert.Equal(7, slug.ReadLatch("X"));
            // Lock and unlock first select the latch by name, and then send LOCK 1 or 0.
            slug.LockLatch("X");
            slug.UnlockLatch("X");
            Assert.False(slug.LockLatchState("X"));
            // A 64-bit latch value is written as a 16-digit hex literal: 255 becomes
            // #H00000000000000FF, after selecting the latch under the shorter SERV:LATCH prefix.
            slug.Write64bitLatch("L", 255);
            Assert.Equal(new[] { "SERVice:CALibrate:SOURce:LATCh:WRITe:INTeger \"X\",5", "*OPC?",
                "SERVice:CALibrate:SOURce:LATCh:WRITe:INTeger \"X\",3", "*OPC?", "SERVice:CALibrate:SOURce:LATCh:WRITe:INTeger \"X\",2",
                "*OPC?", "SERVice:CALibrate:SOURce:LATCh? \"X\"", "serv:prod:latch:select \"X\"", "SERV:PROD:LATC:LOCK 1",
                "serv:prod:latch:select \"X\"", "SERV:PROD:LATC:LOCK 0", "serv:prod:latch:select \"X\"", "SERV:PROD:LATC:LOCK?",
                "SERV:LATCH:SEL \"L\"", "SERV:LATCH:VAL #H00000000000000FF" }, io.Sent);
            io.Sent.Clear();

            // Setting AttenStep unlocks both attenuator latches, writes routing before
            // attenuation, and then locks both again. A step of 10 writes 9 and 956.
            slug.AttenStep = 10;
            Assert.Equal(new[] { "serv:prod:latch:select \"CRFS OUTPUT_ATTEN_0\"", "SERV:PROD:LATC:LOCK 0",
                "serv:prod:latch:select \"CRFS OUTPUT_ATTEN_ROUTING_0\"", "SERV:PROD:LATC:LOCK 0",
                "SERVice:CALibrate:SOURce:LATCh:WRITe:INTeger \"CRFS OUTPUT_ATTEN_ROUTING_0\",9", "*OPC?",
                "SERVice:CALibrate:SOURce:LATCh:WRITe:INTeger \"CRFS OUTPUT_ATTEN_0\",956", "*OPC?",
                "serv:prod:latch:select \"CRFS OUTPUT_ATTEN_0\"", "SERV:PROD:LATC:LOCK 1",
                "serv:prod:latch:select \"CRFS OUTPUT_ATTEN_ROUTING_0\"", "SERV:PROD:LATC:LOCK 1" }, io.Sent);
        }

        /// <summary>
        /// Step -1 writes routing 7 and no attenuation value. Steps 0 and 121 write routing 9 with
        /// attenuation 1023 and 0.
        /// </summary>
        [Theory]
        [InlineData(-1, "SERVice:CALibrate:SOURce:LATCh:WRITe:INTeger \"CRFS OUTPUT_ATTEN_ROUTING_0\",7", null)]
        [InlineData(0, "SERVice:CALibrate:SOURce:LATCh:WRITe:INTeger \"CRFS OUTPUT_ATTEN_ROUTING_0\",9", "SERVice:CALibrate:SOURce:LATCh:WRITe:INTeger \"CRFS OUTPUT_ATTEN_0\",1023")]
        [InlineData(121, "SERVice:CALibrate:SOURce:LATCh:WRITe:INTeger \"CRFS OUTPUT_ATTEN_ROUTING_0\",9", "SERVice:CALibrate:SOURce:LATCh:WRITe:INTeger \"CRFS OUTPUT_ATTEN_0\",0")]
        public void Latches_AttenStepRoutingAndTable(int step, string routing, string attenuation)
        {
            SimulatedInstrument io = new SimulatedInstrument();
            SlugAdjustmentDriver slug = Slug(io);

            slug.AttenStep = step;

            // Only the latch writes are compared; the lock commands around them are covered by the
            // test above.
            List<string> writes = io.Sent.FindAll(command => command.Contains("WRITe"));
            Assert.Equal(attenuation == null ? new[] { routing } : new[] { routing, attenuation }, writes);
        }

        [Theory]
        [InlineData("SRCC ARB_I_DATA", "SERVice:CAL:SOURce:ARB:IDATa")]
        [InlineData("SRCC ARB_Q_DATA", "SERVice:CAL:SOURce:ARB:QDATa")]
        [InlineData("SRCC OFFSET_DAC_I", "SERVice:CAL:SOURce:IOFFset")]
        [InlineData("SRCC OFFSET_DAC_Q", "SERVice:CAL:SOURce:QOFFset")]
        [InlineData("SRCC IQ_I_GAIN_DAC", "SERVice:CAL:SOURce:DAC:IGAin")]
        [InlineData("SRCC IQ_Q_GAIN_DAC", "SERVice:CAL:SOURce:DAC:QGAin")]
        [InlineData("SRCC FELDSPAR_I_GAIN", "SERVice:CAL:SOURce:FELDspar:IGAin")]
        [InlineData("SRCC FELDSPAR_Q_GAIN", "SERVice:CAL:SOURce:FELDspar:QGAin")]
        public void Latches_NamedIqLatchesUseTheirOwnCommands(string latch, string command)
        {
            SimulatedInstrument io = new SimulatedInstrument();
            SlugAdjustmentDriver slug = Slug(io);

            // These names bypass the generic latch commands: 0.5 is sent unscaled to the latch's
            // own command, followed by "*OPC?", and is read back with that command plus "?".
            slug.WriteLatch(latch, 0.5);
            double value = slug.ReadLatch(latch);

            Assert.Equal(0.5, value);
            Assert.Equal(new[] { command + " 0.5", "*OPC?", command + "?" }, io.Sent);
        }

        [Fact]
        public void Latches_GainValuesAreCachedAndOffsetsKeptAcrossTheRatioWrite()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("SERVice:CAL:SOURce:IOFFset?", "12");
            io.Answer("SERVice:CAL:SOURce:QOFFset?", "-4");
            SlugAdjustmentDriver slug = Slug(io);

            // Virtual gain is read as 0 before any write and as 1.5 after one, with no query
            // either time, so the driver keeps the last value written.
            Assert.Equal(0, slug.ReadLatch("SRCC VIRTUAL_GAIN"));
            slug.WriteLatch("SRCC VIRTUAL_GAIN", 1.5);
            Assert.Equal(1.5, slug.ReadLatch("SRCC VIRTUAL_GAIN"));
            slug.WriteLatch("SRCC FELDSPAR_GAIN_RATIO", 0.9);
            Assert.Equal(0.9, slug.ReadLatch("SRCC FELDSPAR_GAIN_RATIO"));

            Assert.Equal(new[] { "SERVice:CAL:SOURce:VGAin 1.5", "*OPC?", "SERVice:CAL:SOURce:IOFFset?", "SERVice:CAL:SOURce:QOFFset?",
                "SERVice:CAL:SOURce:IMBalance 0.9", "SERVice:CAL:SOURce:IOFFset 12", "*OPC?", "SERVice:CAL:SOURce:QOFFset -4", "*OPC?",
                "*OPC?" }, io.Sent);
        }

        [Fact]
        public void Abus_SettlesOnANewNodeAndReads()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("SERVice:CALibrate:SOURce:ABUS?", "0.25");
            SlugAdjustmentDriver slug = Slug(io);

            // The first read on node "N" sends one extra query on channel 1,0 before the requested
            // one, and the second read of the same node does not. The last argument 0 still goes
            // out as 1.
            Assert.Equal(0.25, slug.ReadAbus("N", 5, 2, 0));
            Assert.Equal(0.25, slug.ReadAbus("N", 5, 2, 0));
            io.Answer("SERVice:CALibrate:SOURce:ABUS?", "ERR");
            // A reply that does not parse is read as -999.
            Assert.Equal(-999, slug.ReadAbus("N", 5, 2, 0));

            Assert.Equal(new[] { "SERVice:CALibrate:SOURce:ABUS? \"N\",1,0,1", "SERVice:CALibrate:SOURce:ABUS? \"N\",5,2,1",
                "SERVice:CALibrate:SOURce:ABUS? \"N\",5,2,1", "SERVice:CALibrate:SOURce:ABUS? \"N\",5,2,1" }, io.Sent);
        }

        /// <summary>
        /// A reply of 10.5 counts as unleveled, -10 does not, and a reply that does not parse
        /// counts as unleveled.
        /// </summary>
        [Theory]
        [InlineData("10.5", true)]
        [InlineData("-10", false)]
        [InlineData("ERR", true)]
        public void Abus_UnleveledBeyondTenOrOnABadRead(string reading, bool unleveled)
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("SERVice:CALibrate:SOURce:ABUS?", reading);
            SlugAdjustmentDriver slug = Slug(io);

            Assert.Equal(unleveled, slug.unleveled);
            // Index 1 because reading unleveled sends a command before the ALC loop query.
            Assert.Equal("SERVice:CALibrate:SOURce:ABUS? \"ABUS_ALC_LOOP_INT\",1,0,1", io.Sent[1]);
        }

        [Fact]
        public void CalArrays_WriteReadStoreAndRefresh()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("SERVice:CALibrate:SOURce:CAL? \"SRC_NOM_VERNIER_POWER\",1", "1500");
            io.Answer("SERVice:CALibrate:SOURce:CAL? \"SRC_GAIN\",1", "1500");
            io.Answer("SERVice:CALibrate:SOURce:CAL:ARRay:SIZE? \"SRC_FREQUENCY_INDEX\"", "2");
            io.Answer("SERVice:CALibrate:SOURce:CAL:ROW? \"SRC_FREQUENCY_INDEX\",0,2", "1000,2000");
            SlugAdjustmentDriver slug = Slug(io);
            // The timeout is set before the calls and is checked again at the end, so none of
            // these calls leaves it changed.
            slug.TimeOut_ms = 2000;

            // SRC_ATTEN_FLATNESS values are scaled by 1000 (1.25 becomes 1250), while SRC_GAIN
            // goes out as given.
            slug.WriteCal("SRC_ATTEN_FLATNESS", 2, 1.25);
            slug.WriteCal("SRC_GAIN", 2, 1.25);
            // A one-dimensional array is sent as one row starting at index 0, unscaled, followed
            // by "*OPC?".
            slug.WriteCalArray("SRC_DETECTOR_POWER", new List<double> { 1, 2 });
            // Each row of a two-dimensional array is written at its starting index, which steps by
            // the row length (0, then 2), with values scaled by 1000.
            slug.WriteCalArray("SRC_ATTEN_FLATNESS", new List<List<double>> { new List<double> { 1, 2 }, new List<double> { 3, 4 } });
            // Every index of the given list is written with the fill value 5, without "*OPC?".
            slug.InitAndWriteCalArray("SRC_GAIN", new List<double> { 0, 0 }, 5);
            // The same reply of 1500 reads as 1.5 for the vernier power array and as 1500 for the
            // gain array, so scaling depends on the array name.
            Assert.Equal(1.5, slug.ReadCal("SRC_NOM_VERNIER_POWER", 1));
            Assert.Equal(1500, slug.ReadCal("SRC_GAIN", 1));
            // GetCalRow sends only the row query, GetCalArray asks for the size before the row,
            // and GetCalArraySize asks only for the size. That explains the alternating ROW?,
            // SIZE? order in the expected list.
            Assert.Equal(new List<double> { 1, 2 }, slug.GetCalRow("SRC_FREQUENCY_INDEX", 0, 2));
            Assert.Equal(new List<double> { 1, 2 }, slug.GetCalArray("SRC_FREQUENCY_INDEX"));
            Assert.Equal(2, slug.GetCalArraySize("SRC_FREQUENCY_INDEX"));
            // "ALL" stores with -1, while a named array is stored under the shorter SERV:CAL:STOR
            // form.
            slug.StoreCal("ALL");
            slug.StoreCal("SRC_GAIN");
            slug.StoreCalToEeprom();
            slug.RestoreCalArray("SRC_GAIN");
            slug.RefreshCals();
            slug.ClearCalOverride();

            Assert.Equal(2000, slug.TimeOut_ms);
            Assert.Equal(new[] { "SERVice:CALibrate:SOURce:CAL:WRITe \"SRC_ATTEN_FLATNESS\",2,1250",
                "SERVice:CALibrate:SOURce:CAL:WRITe \"SRC_GAIN\",2,1.25", "SERVice:CALibrate:SOURce:CAL:WRITe:ROW \"SRC_DETECTOR_POWER\",0,1,2",
                "*OPC?", "SERVice:CALibrate:SOURce:CAL:WRITe:ROW \"SRC_ATTEN_FLATNESS\",0,1000,2000", "*OPC?",
                "SERVice:CALibrate:SOURce:CAL:WRITe:ROW \"SRC_ATTEN_FLATNESS\",2,3000,4000", "*OPC?", "SERVice:CALibrate:SOURce:CAL:WRITe \"SRC_GAIN\",0,5",
                "SERVice:CALibrate:SOURce:CAL:WRITe \"SRC_GAIN\",1,5", "SERVice:CALibrate:SOURce:CAL? \"SRC_NOM_VERNIER_POWER\",1",
                "SERVice:CALibrate:SOURce:CAL? \"SRC_GAIN\",1", "SERVice:CALibrate:SOURce:CAL:ROW? \"SRC_FREQUENCY_INDEX\",0,2",
                "SERVice:CALibrate:SOURce:CAL:ARRay:SIZE? \"SRC_FREQUENCY_INDEX\"", "SERVice:CALibrate:SOURce:CAL:ROW? \"SRC_FREQUENCY_INDEX\",0,2",
                "SERVice:CALibrate:SOURce:CAL:ARRay:SIZE? \"SRC_FREQUENCY_INDEX\"", "SERVice:CALibrate:STORe -1", "SERV:CAL:STOR SRC_GAIN",
                "SERVice:CALibrate:SOURce:WRITe:EEPRom:CAL", "SERVice:CALibrate:SOURce:CAL:ARRay:RESTore",
                "SERVice:CALibrate:SOURce:CAL:REFResh", "SERV:CAL:SOUR:CAL:OVER:CLE" }, io.Sent);
        }

        /// <summary>
        /// A transport whose first write fails, as a busy instrument's might.
        /// </summary>
        class FirstWriteFails : IDirectIO
        {
            /// <summary>
            /// The wrapped simulator records only the writes that get through, so the failed first
            /// write never shows up in Sent.
            /// </summary>
            public SimulatedInstrument Instrument = new SimulatedInstrument();
            bool mFailed;

            /// <summary>
            /// Only the first call throws. Every later call, and every read, passes straight to the
            /// wrapped instrument.
            /// </summary>
            public void WriteDevice(string command)
            {
                if (!mFailed) { mFailed = true; throw new IOException("busy"); }
                Instrument.WriteDevice(command);
            }

            public void WriteBytes(byte[] data) { Instrument.WriteBytes(data); }
            public void ReadDevice(ref string readBuf) { Instrument.ReadDevice(ref readBuf); }
            public void ReadDevice(string command, ref List<string> readList) { Instrument.ReadDevice(command, ref readList); }
            public byte[] ReadBytes(int length) { return Instrument.ReadBytes(length); }
            public double TimeOutmSec { get; set; }
        }

        [Fact]
        public void CalArrays_WriteCalRetriesAFailedWrite()
        {
            FirstWriteFails io = new FirstWriteFails();
            SlugAdjustmentDriver slug = new SlugAdjustmentDriver(new SimulatedInstrument());
            // The transport is swapped in after construction, so the constructor's commands go to
            // a different simulator and the wrapped one starts empty.
            slug.DirectIO = io;

            slug.WriteCal("SRC_IQ_FREQUENCY_INDEX", 0, 2);

            // Exactly one write arrives, after the thrown one, so WriteCal sent the command again.
            // The value 2 goes out as 2000.
            Assert.Equal(new[] { "SERVice:CALibrate:SOURce:CAL:WRITe \"SRC_IQ_FREQUENCY_INDEX\",0,2000" }, io.Instrument.Sent);
        }

        [Fact]
        public void CalArrays_TwoDimArrayRowsFollowTheFrequencyIndexSize()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("SERVice:CALibrate:SOURce:CAL:ARRay:SIZE? \"SRC_FREQUENCY_INDEX\"", "2");
            io.Answer("SERVice:CALibrate:SOURce:CAL:ARRay:SIZE? \"SRC_ATTEN_FLATNESS\"", "5");
            io.Answer("SERVice:CALibrate:SOURce:CAL:ROW? \"SRC_ATTEN_FLATNESS\",0,2", "1000,2000");
            io.Answer("SERVice:CALibrate:SOURce:CAL:ROW? \"SRC_ATTEN_FLATNESS\",2,2", "3000,4000");
            SlugAdjustmentDriver slug = Slug(io);

            // The row length comes from the SRC_FREQUENCY_INDEX size (2). The test expects a
            // stored size of 5 to give two rows, fetched from indexes 0 and 2 and scaled down by
            // 1000.
            List<List<double>> rows = slug.GetTwoDimCalArray("SRC_ATTEN_FLATNESS");

            Assert.Equal(2, rows.Count);
            Assert.Equal(new List<double> { 1, 2 }, rows[0]);
            Assert.Equal(new List<double> { 3, 4 }, rows[1]);
        }

        [Fact]
        public void Cards_ReadWriteHeadersAndSerialNumbers()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("SERV:CARD?", "EMPTY,0,0,0");
            io.Answer("SERV:CARD? 0,3,0", "SOURCE CARRIER,N9000-1,A,CAR123");
            io.Answer("SERV:CARD? 0,3,2", "SOURCE SLUG,N9000-2,A,SLG456");
            SlugAdjustmentDriver slug = Slug(io);

            Assert.Equal("SOURCE SLUG,N9000-2,A,SLG456", slug.ReadCardHeader(0, 3, 2));
            slug.WriteCardHeader(0, 1, 2, "H");
            // The header text is sent in single quotes after a comma and a space.
            Assert.Equal(new[] { "SERV:CARD? 0,3,2", "SERV:CARD 0,1,2, 'H'" }, io.Sent);
            io.Sent.Clear();
            // The serial number is the last comma-separated field of the slug's header. Any card
            // not given its own reply answers EMPTY.
            Assert.Equal("SLG456", slug.SlugSerialNumber);

            // Slots 0 to 6, then subslots 0 to 8 of the carrier, then both headers again.
            Assert.Equal(18, io.Sent.Count);
            Assert.Equal(new[] { "SERV:CARD? 0,3,0", "SERV:CARD? 0,3,2" }, io.Sent.GetRange(16, 2));
        }

        [Fact]
        public void Cards_CarrierSerialNumberScansTheCardsOnItsOwn()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("SERV:CARD?", "EMPTY,0,0,0");
            io.Answer("SERV:CARD? 0,3,0", "SOURCE CARRIER,N9000-1,A,CAR123");
            io.Answer("SERV:CARD? 0,3,2", "SOURCE SLUG,N9000-2,A,SLG456");
            SlugAdjustmentDriver slug = Slug(io);

            // Reading the carrier serial number works without first reading the slug's, and it
            // takes the last field of the carrier header.
            Assert.Equal("CAR123", slug.CarrierSerialNumber);
        }

        [Fact]
        public void Host_SendsHostCommands()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            SlugAdjustmentDriver slug = Slug(io);

            slug.HostAlignmentsOff();
            slug.HostPreset();
            slug.HostTakeSweep();
            slug.HostSingleSweep();

            // Each host call sends one command.
            Assert.Equal(new[] { "CAL:AUTO OFF", "*RST", "INIT", "INIT:CONT OFF" }, io.Sent);
        }

        [Fact]
        public void ExtSource_SelectsPathAndArrayField()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            EXTSourceAdjustmentDriver ext = new EXTSourceAdjustmentDriver(io);
            io.Sent.Clear();

            ext.SelectRfioPath(RFPATH.RFIO1);
            ext.SelectRfioPath(RFPATH.RFOUT);
            ext.SelectRfioPath(RFPATH.RFIO2);

            Assert.Equal(new[] { "SENS:FEED:RF:PORT:OUTP RFIO1", "SENS:FEED:RF:PORT:OUTP RFOUT", "SENS:FEED:RF:PORT:OUTP RFIO2" }, io.Sent);
            // Array names are looked up regardless of letter case, since the lower-case name
            // resolves too.
            Assert.Equal("3020", ext.CalArrayField("SRCINSTR_SYSTEM_FLATNESS_RFIO1"));
            Assert.Equal("3051", ext.CalArrayField("srcinstr_match_adjust_rfo"));
        }

        [Fact]
        public void ExtSource_UnknownPathAndArrayNameThrow()
        {
            SimulatedInstrument io = new SimulatedInstrument();
            EXTSourceAdjustmentDriver ext = new EXTSourceAdjustmentDriver(io);
            io.Sent.Clear();

            // A path value outside the enum throws a plain Exception rather than sending anything.
            Exception path = Assert.Throws<Exception>(() => ext.SelectRfioPath((RFPATH)7));
            Exception field = Assert.Throws<Exception>(() => ext.CalArrayField("SRCINSTR_SYSTEM_FLATNESS_RFIO3"));

            Assert.Equal("INVALID RF PORT SELECTED", path.Message);
            Assert.Contains("Bad array selected", field.Message);
            // Both failures are raised before any command is sent.
            Assert.Empty(io.Sent);
        }
    }
}
