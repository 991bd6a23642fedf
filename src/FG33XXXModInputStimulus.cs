using System;
using System.Globalization;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;


namespace Agilent.Etms.MeasurementDrivers.SS
{
    /// <summary>
    /// The FG33XX Driver Class.
    /// </summary>
    public class FG33XXXModInputStimulus : InstrumentBase, IModInputStimulus
    {

        #region Constructor

        /// <summary>
        /// Constructor for the FG33XXXModInputStimulus.
        /// </summary>
        /// <param name="directIO">The direct IO instance.</param>
        public FG33XXXModInputStimulus(IDirectIO directIO)
            : base(directIO)
        { }



        public override void Reset()
        {
            base.Reset();
            // Only models whose number contains 250A, 220A or 210A get their output switched on
            // after the base reset; other models keep whatever output state the reset leaves.
            if (ModelNumber.Contains("250A") || ModelNumber.Contains("220A") || ModelNumber.Contains("210A"))
            {
                WriteDevice(@"OUTPUT ON");
            }


        }
        #endregion


        #region IModInputStimulusProperties


        /// <summary>
        /// Sets the type of waveform.
        /// </summary>
        public ModInputWaveFormType WaveformType
        {
            set
            {
                // Any waveform type other than DC or Sin falls back to SIN, so the command is
                // always sent with a valid function name.
                string formType = "SIN";
                switch (value)
                {
                    case ModInputWaveFormType.DC:
                        formType = "DC";
                        break;
                    case ModInputWaveFormType.Sin:
                        formType = "SIN";
                        break;
                }

                WriteDevice(@"FUNCtion " + formType);

            }
        }

        /// <summary>
        /// Sets the waveform frequency KHz.
        /// </summary>
        /// <value>The waveform frequency_kHz.</value>
        public double WaveformFrequency_kHz
        {
            set
            {
                // The caller gives kHz but the command takes Hz, so 2.5 kHz is sent as "FREQuency
                // 2500".
                double f = value * 1000;
                WriteDevice(@"FREQuency " + f.ToString(CultureInfo.InvariantCulture));

            }
        }
        /// <summary>
        /// Sets the waveform amplitude_ vpp.
        /// </summary>
        /// <value>The waveform amplitude_ vpp.</value>
        public double WaveformAmplitude_Vpp
        {
            set
            {
                WriteDevice(@"VOLTage " + value.ToString(CultureInfo.InvariantCulture) + " VPP");
            }
        }
        /// <summary>
        /// Sets the waveform amplitude_ vrms.
        /// </summary>
        /// <value>The waveform amplitude_ vrms.</value>
        public double WaveformAmplitude_Vrms
        {
            set
            {
                WriteDevice(@"VOLTage " + value.ToString(CultureInfo.InvariantCulture) + " VRMS");
            }
        }
        /// <summary>
        /// Sets the dc offset volts.
        /// </summary>
        /// <value>The dc offset_ volts.</value>
        public double DcOffset_Volts
        {
            set
            {

                WriteDevice(@"VOLTage:OFFSet " + value.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Sets the dc volts.
        /// </summary>
        /// <value>The dc_ volts.</value>
        public double Dc_Volts
        {
            set
            {
                WriteDevice(@"VOLT " + value.ToString(CultureInfo.InvariantCulture));
            }
        }

        public double ApplDc_Volts
        {
            set
            {
                // Both leading APPL:DC parameters stay at DEF; only the voltage is set.
                WriteDevice(@"APPL:DC DEF,DEF, "+ value.ToString(CultureInfo.InvariantCulture));
            }
        }
        #endregion

    }
}
