/*
 * Drives a spectrum analyzer through the inherited device writes and reads to measure adjacent
 * channel power ratio (ACPR) of a digitally modulated signal. InitializeReceiver resets the
 * instrument and turns continuous sweep off. The span, resolution bandwidth, reference level and
 * averaging count properties only store values, which MeasureAcpr's STD branch then sends. They
 * must therefore be set before that call. ModFilterRnyq is the one property that also writes to
 * the instrument at once.
 */
using System;
using System.Globalization;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.Etms.MeasurementDrivers.SS
{
    public class XSeriesDigitalModulationAnalyzer
        : InstrumentBase
        , IDigitalModulationAnalyzer
    {
        #region Fields

        /// <summary>
        /// NaN marks a setting as unset: MeasureAcpr then skips the span and reference level
        /// commands and switches resolution bandwidth to auto.
        /// </summary>
        private double mSpanAcprMHz = double.NaN;
        private double mResBwAcprMHz = double.NaN;
        private double mRefLevelAcprDbm = double.NaN;
        private int mTraceAverageCountAcpr = 10;
        private double mModSymbolRateMHz = 1;
        private double mModFilterRnyq = 0.5;


        #endregion

        #region Constructor(s)

        public XSeriesDigitalModulationAnalyzer(IDirectIO directIO)
            : base(directIO)
        {
        }

        #endregion


        #region IDigitalModulationAnalyzer Members

        public void InitializeReceiver()
        {
            WriteDevice("*RST");
            WriteDevice("init:cont off");
        }

        public void SetCenterFrequency(double frequency_MHz)
        {
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "FREQ:CENT {0} MHz", frequency_MHz));
        }

        /// <summary>
        /// Setup the reciever such that the range is just large enough to 
        /// measure the signal amplitude without damaging the equipment.
        /// </summary>
        /// <param name="amplitude_dBm"></param>
        public void SetupAmplitudeRange(double amplitude_dBm)
        {
            double mixerThresholdRatio = 2; //within 6dB of maximum
            double preAmpGain = 12;
            // Halves the level, rounds it, adds 12 and clamps the result at zero. For example, 10
            // dBm gives 5 + 12 = 17, while -40 dBm gives -20 + 12 = -8, which is clamped to 0.
            double attenuatorMax = Math.Max(Math.Round(amplitude_dBm / mixerThresholdRatio, 0) + preAmpGain, 0);
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "pow:att {0}", attenuatorMax));
        }

        public void CleanupRecieverSettings()
        {
            WriteDevice("inst:sel SA");
            WriteDevice("*rst");
        }

        public double SpanAcprMHz
        {
            get { return mSpanAcprMHz; }
            set { mSpanAcprMHz = value; }
        }

        public double ResBwAcprMHz
        {
            get { return mResBwAcprMHz; }
            set { mResBwAcprMHz = value; }
        }

        public double RefLevelAcprDbm
        {
            get { return mRefLevelAcprDbm; }
            set { mRefLevelAcprDbm = value; }
        }

        public int TraceAverageCountAcpr
        {
            get { return mTraceAverageCountAcpr; }
            set { mTraceAverageCountAcpr = value; }
        }

        public double ModSymbolRateMHz
        {
            get { return mModSymbolRateMHz; }
            set { mModSymbolRateMHz = value; }
        }

        public double ModFilterRnyq
        {
            get { return mModFilterRnyq; }
            set {
                mModFilterRnyq = value;
                    // The stored alpha also sets the carrier and offset widths in MeasureAcpr's
                    // STD branch, so changing it affects both the instrument and later
                    // measurements.
                    WriteDevice("ACP:CARR1:LIST:FILT:ALPH " + mModFilterRnyq.ToString(CultureInfo.InvariantCulture));
            }
        }

        public double MeasureAcpr(DigitalModulationWaveFormType modWaveFormType)
        {
            double retVal = 0;
            switch (modWaveFormType)
            {
                // Any type other than STD uses the instrument's own ACP setup with a single
                // auto-range pass, ignoring every stored ACPR setting.
                default:
                    WriteDevice("inst:sel SA");
                    WriteDevice(":CONFigure:ACP");
                    WriteDevice("power:range:auto once");
                    WriteDevice(":READ:ACP?");
                    // Takes the third comma-separated field of the reply (index 2); a reply with
                    // fewer than three fields throws here.
                    retVal = Convert.ToDouble(ReadDevice().Split(',')[2], CultureInfo.InvariantCulture);
                    break;

                case DigitalModulationWaveFormType.STD:
                    WriteDevice("inst:sel SA");
                    WriteDevice(":CONFigure:ACP");
                    // Width is symbol rate × (1 + alpha) in Hz, and the bandwidth on the next line
                    // is half the symbol rate. With the defaults of 1 MHz and 0.5 these come to
                    // 1.5E6 and 0.5E6, and the offset lines reuse the same values.
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "ACP:CARR1:LIST:WIDT {0}", mModSymbolRateMHz * (1 + mModFilterRnyq) * 1E6));
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "ACP:CARR1:LIST:BAND {0}", mModSymbolRateMHz / 2 * 1E6));
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "ACP:OFFS1:LIST {0}", mModSymbolRateMHz * (1 + mModFilterRnyq) * 1E6));
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "ACP:OFFS1:LIST:BAND {0}", mModSymbolRateMHz / 2 * 1E6));
                    if (!double.IsNaN(mSpanAcprMHz))
                        WriteDevice(string.Format(CultureInfo.InvariantCulture, "ACP:FREQ:SPAN {0} MHz", mSpanAcprMHz));
                    if (!double.IsNaN(mResBwAcprMHz))
                        WriteDevice(string.Format(CultureInfo.InvariantCulture, "ACP:BAND:RES {0} MHZ", mResBwAcprMHz));
                    else
                        WriteDevice("ACP:BAND:RES:AUTO ON");

                    if (!double.IsNaN(mRefLevelAcprDbm))
                        WriteDevice(string.Format(CultureInfo.InvariantCulture, "DISP:ACP:VIEW:WIND:TRACE:Y:RLEV {0} dBm", mRefLevelAcprDbm));
                    WriteDevice(string.Format("ACPR:AVER:COUN {0}", mTraceAverageCountAcpr));
                    WriteDevice("power:range:auto on");

                    WriteDevice(":READ:ACP?");
                    retVal = Convert.ToDouble(ReadDevice().Split(',')[2], CultureInfo.InvariantCulture);
                    break;
            }
            return retVal;
        }

        #endregion
    }
}
