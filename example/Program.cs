using System;
using Agilent.Etms.MeasurementDrivers.SS;
using Stubs;

// The instrument here is the stand-in from stubs/, told what a signal source and a power meter
// answer; the drivers are the library's own.
SimulatedInstrument instrument = new SimulatedInstrument();
instrument.Answer("*IDN?", "Maker,E8257D,US12345678,C.06.10");
instrument.Answer("diag:info:opt?", "\"1E1,520,UNT\"");
instrument.Answer("meas1?", "-3.25");

PsgAdjustmentDriver source = new PsgAdjustmentDriver(instrument);
source.Frequency_MHz = 1000;
source.Amplitude_dBm = -3;
Console.WriteLine("Source model:     " + source.ModelNumber);
Console.WriteLine("Option 520:       " + source.OptionPresent("520"));
Console.WriteLine("Frequency (MHz):  " + source.Frequency_MHz);

PowerMeterDriver meter = new PowerMeterDriver(instrument);
meter.Frequency_MHz = 1000;
Console.WriteLine("Power (dBm):      " + meter.ReadPower());

Console.WriteLine("Commands sent:");
foreach (string command in instrument.Sent)
    Console.WriteLine("  " + command);
