/*
 * Drives an analyzer's analog demodulation mode by writing SCPI command strings through the base
 * class's WriteDevice and QueryDevice. The field mModulationType holds AM, FM or PM and prefixes
 * most setup commands and queries, so it must match the mode the instrument is actually in.
 * InitializeReceiver resets the instrument and sets that field. Each Setup*Demod method calls it
 * first when the stored mode differs, and CleanupRecieverSettings clears it. Measure methods read
 * one comma-separated result line and pick fields 9, 5 and 4 from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.Etms.MeasurementDrivers.SS
{
    public class XSeriesAnalogModulationAnalyzer : InstrumentBase, IAnalogModulationAnalyzer
    {
        /// <summary>
        /// Filter fragments for the demod filter setter; both off constants have the same text, so
        /// either one matches the off test.
        /// </summary>
        private abstract class XSeriesAnalogModulationAnalyzerDemodFilter
        {
            public const string HighPassOff   = "OFF";
            public const string LowPassOff    = "OFF";
            public const string HighPass_20_Hz  = "HPF 20";
            public const string HighPass_50_Hz  = "HPF 50";
            public const string LowPass_300_Hz  = "LPF 300";
            public const string LowPass_3_kHz   = "LPF 3K";
            public const string LowPass_15_kHz  = "LPF 15K";
            public const string LowPass_30_kHz  = "LPF 30K";
            public const string LowPass_80_kHz  = "LPF 80K";
            public const string LowPass_300_kHz = "LPF 300K";
        }

        /// <summary>
        /// Starts as AM without any command being sent, so until InitializeReceiver runs it only
        /// names a mode and does not confirm one.
        /// </summary>
        private string mModulationType = "AM";

        public XSeriesAnalogModulationAnalyzer(IDirectIO directIO)
            : base(directIO)
        { }

        private string AnalogDemodFilter
        {
            set
            {
                // The first three characters of the value decide the command form, and a value
                // starting with OFF is written whole after the mode prefix.
                string prefix = value.Remove(3);
                if (prefix == XSeriesAnalogModulationAnalyzerDemodFilter.HighPassOff)
                {
                    WriteDevice(mModulationType + ":" + value);
                }
                else
                {
                    WriteDevice(mModulationType + ":" + prefix + " " + value);
                }
            }
        }

        public void InitializeReceiver(string modulationType)
        {
            // Reset and mode selection happen before validation, so an invalid type still leaves
            // the instrument reset in ADEMOD while mModulationType keeps its old value.
            WriteDevice("*RST");
            WriteDevice("inst:sel ADEMOD");
            if (modulationType == "FM" || modulationType == "AM" || modulationType == "PM")
            {
                WriteDevice("conf:" + modulationType);
                mModulationType = modulationType;
            }
            else
                throw new System.Exception("Invalid Modulation Type " + modulationType + " passed to InitializeReciever() in XSeriesAnalogModulationAnalyzer.cs");
            // Continuous initiation is turned off, so each READ or MEAS query in this class drives
            // its own acquisition.
            WriteDevice("init:cont off");
        }

        public void SetCenterFrequency(double frequency_MHz)
        {
            // Invariant culture keeps a period as the decimal separator whatever the host locale.
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "FREQ:CENT {0} MHz", frequency_MHz));
        }

        public void SetupAmplitudeRange(double amplitude_dBm)
        {
            // Attenuation is half the level, rounded, plus 12 dB, floored at 0. For example, 10
            // dBm gives 17, 5 dBm gives 14 because Math.Round rounds 2.5 to the even 2, and -30
            // dBm gives -3, which is clamped to 0.
            double attenuation = Math.Max( Math.Round(amplitude_dBm / 2.0, 0) + 12.0, 0.0);

            WriteDevice(string.Format(CultureInfo.InvariantCulture, "pow:att {0}", attenuation));
            
            // The reference level sits 10 dB above the expected amplitude, on window 1 of the
            // current mode's display.
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "disp:{0}:wind1:trac:y:rlev {1}", mModulationType, amplitude_dBm + 10.0));
        }

        public void SetupAMDemod(double rate_kHz, double depth)
        {
            // A mode change goes through InitializeReceiver, which sends *RST, so center frequency
            // and amplitude settings made earlier are lost and must be repeated after this call.
            if (mModulationType != "AM")
            {
                InitializeReceiver("AM");
            }

            // Bandwidths scale from the rate: 1 kHz gives a 4 kHz channel, 0.04 kHz resolution and
            // a 4.8 kHz span.
            double span_kHz = rate_kHz * 4.0;
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:BAND:CHAN {1} kHz", mModulationType, span_kHz));
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:BAND:RES {1} kHz", mModulationType, span_kHz / 100.0));

            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:FREQ:SPAN {1} kHz", mModulationType, (span_kHz * 1.2)));

            WriteDevice(string.Format(CultureInfo.InvariantCulture, "disp:{0}:wind3:trac:y:rlev {1}", mModulationType, depth));
            
            // rate_kHz * 3000 is three times the rate expressed in Hz, so 1 kHz stops the audio
            // spectrum at 3000.
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:afsp:freq:stop {1}", mModulationType, rate_kHz * 3000.0));
        }

        public void SetupFMDemod(double rate_kHz, double deviation_kHz)
        {
            if (mModulationType != "FM")
            {
                InitializeReceiver("FM");
            }

            // FM example with rate 1 kHz and deviation 5 kHz: 30 kHz channel, 36 kHz span, 0.06
            // kHz resolution and a reference level of 7500.
            double span_kHz = 5.0 * (rate_kHz + deviation_kHz);
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:BAND:CHAN {1} kHz", mModulationType, span_kHz));
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:FREQ:SPAN {1} kHz", mModulationType, (span_kHz * 1.2)));
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:BAND:RES {1} kHz", mModulationType, span_kHz / 500.0));
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "disp:{0}:wind3:trac:y:rlev {1}", mModulationType, deviation_kHz * 1500.0));
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:afsp:freq:stop {1}", mModulationType, rate_kHz * 3000.0));
            // Dwell time covers three periods of the rate, 0.003 s at 1 kHz; a zero rate makes it
            // infinite.
            double time = (1 / (rate_kHz * 1000.0)) * 3.0;
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:dwsw:time {1}", mModulationType, time));
        }

        public void SetupPMDemod(double rate_kHz, double deviation_rad)
        {
            if (mModulationType != "PM")
            {
                InitializeReceiver("PM");
            }

            // PM example with rate 1 kHz and 2 rad: 20 kHz channel, 24 kHz span, 0.04 kHz
            // resolution and a reference level of 3. A zero deviation gives zero bandwidths.
            double span_kHz = 10.0 * rate_kHz * deviation_rad;
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:BAND:CHAN {1} kHz", mModulationType, span_kHz));
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:FREQ:SPAN {1} kHz", mModulationType, (span_kHz * 1.2)));
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:BAND:RES {1} kHz", mModulationType, span_kHz / 500.0));
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "disp:{0}:wind3:trac:y:rlev {1}", mModulationType, deviation_rad * 1.5));
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:afsp:freq:stop {1}", mModulationType, rate_kHz * 3000.0));
            double time = (1 / (rate_kHz * 1000.0)) * 3.0;
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "{0}:dwsw:time {1}", mModulationType, time));
        }

        public void CleanupRecieverSettings()
        {
            WriteDevice("inst:sel SA");
            // ADEMOD is left before the reset. mModulationType is cleared, so the next Setup call
            // initializes its mode again.
            WriteDevice("*rst");
            mModulationType = "";
        }

        public double MeasureAMDepth()
        {
            // Uses MEAS rather than READ and returns field 9 unscaled; a response with fewer than
            // ten fields throws.
            string response = QueryDevice("MEAS:" + mModulationType + "?");
            return Convert.ToDouble(response.Split(',')[9], CultureInfo.InvariantCulture);
        }

        public void MeasureAMDemod(out double depth, out double distortion, out double sinad_dB, ref double rate_Hz)
        {
            string response = QueryDevice("READ:" + mModulationType + "?");
            // Fields 9, 5 and 4 give depth, distortion and SINAD; rate_Hz is passed through
            // untouched.
            depth = Convert.ToDouble(response.Split(',')[9], CultureInfo.InvariantCulture);
            distortion = Convert.ToDouble(response.Split(',')[5], CultureInfo.InvariantCulture);
            sinad_dB = Convert.ToDouble(response.Split(',')[4], CultureInfo.InvariantCulture);
        }
        public double MeasureFMDeviation_kHz()
        {
            string response = QueryDevice("READ:" + mModulationType + "?");
            // Field 9 is divided by 1000, so a field of 5000 returns 5.
            return Convert.ToDouble(response.Split(',')[9], CultureInfo.InvariantCulture) / 1000.0;
        }

        public void MeasureFMDemod(out double deviation_kHz, out double distortion, out double sinad_dB, ref double rate_Hz)
        {
            string response = QueryDevice("READ:" + mModulationType + "?");
            deviation_kHz = Convert.ToDouble(response.Split(',')[9], CultureInfo.InvariantCulture) / 1000.0;
            distortion = Convert.ToDouble(response.Split(',')[5], CultureInfo.InvariantCulture);
            sinad_dB = Convert.ToDouble(response.Split(',')[4], CultureInfo.InvariantCulture);
        }
        public double MeasurePMDeviation_rad()
        {
            string response = QueryDevice("READ:" + mModulationType + "?");
            // Returned without scaling, unlike the FM deviation.
            return Convert.ToDouble(response.Split(',')[9], CultureInfo.InvariantCulture);
        }

        public void MeasurePMDemod(out double deviation_rad, out double distortion, out double sinad_dB, ref double rate_Hz)
        {
            string response = QueryDevice("READ:" + mModulationType + "?");
            deviation_rad = Convert.ToDouble(response.Split(',')[9], CultureInfo.InvariantCulture);
            distortion = Convert.ToDouble(response.Split(',')[5], CultureInfo.InvariantCulture);
            sinad_dB = Convert.ToDouble(response.Split(',')[4], CultureInfo.InvariantCulture);
        }
    }
}
