using System;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;


namespace Agilent.Etms.MeasurementDrivers.SS
{
    /// <summary>
    /// Source adjustment driver for instruments with the RFOUT, RFIO1 and RFIO2 output paths.
    /// </summary>
    public class EXTSourceAdjustmentDriver : SlugAdjustmentDriver, IEXTSourceAdjustment
    {
       


        #region Extention of SlugAdjustmentDriver

        /// <summary>
        /// Choose the Source Adjustment special FCA ports
        /// Throws exception if an invalid port is given.
        /// </summary>
        /// <param name="port">RFIO1, RFIO2, or RFOUT</param>
        public void SelectRfioPath(RFPATH port)
        {
            // Exactly one output path command is sent per call; an enum value outside the three
            // listed sends nothing and throws.
            if (port == RFPATH.RFOUT)
            {
                WriteDevice(@"SENS:FEED:RF:PORT:OUTP RFOUT");
            }
            else if (port == RFPATH.RFIO1)
            {
                WriteDevice(@"SENS:FEED:RF:PORT:OUTP RFIO1");
            }
            else if (port == RFPATH.RFIO2)
            {
                WriteDevice(@"SENS:FEED:RF:PORT:OUTP RFIO2");
            }
            else
            {
                throw new Exception("INVALID RF PORT SELECTED");
            }
        }

        ///<summary>
        ///Returns the array field to be used when writing source adjustment
        ///data to the instrument. Different cal fixtures have different
        ///port numbers for the same array, so the field depends on which
        ///port is measured.
        ///Throws exception for an unknown array name.
        ///</summary>
        ///<param name="ArrayName">Name of the calibration array.</param>
        ///<returns>The array field.</returns>
        public string CalArrayField(string ArrayName)
        {
            string ReturnString;
            // Matching is case-insensitive, so "SRCINSTR_MATCH_ADJUST_RFO" and the lowercase
            // spelling give the same field. A null name throws here before any lookup.
            switch (ArrayName.ToLower())
            {
                // Field numbers do not follow port order: flatness for RFIO1 is 3020 while RFO and
                // RFIO2 are 3042 and 3041, so a new entry must be checked against its port rather
                // than inferred.
                case "srcinstr_system_flatness_rfo":
                    ReturnString = "3042";
                    break;
                case "srcinstr_system_flatness_rfio1":
                    ReturnString = "3020";
                    break;
                case "srcinstr_system_flatness_rfio2":
                    ReturnString = "3041";
                    break;
                case "srcinstr_match_adjust_rfo":
                    ReturnString = "3051";
                    break;
                case "srcinstr_match_adjust_rfio1":
                    ReturnString = "3052";
                    break;
                case "srcinstr_match_adjust_rfio2":
                    ReturnString = "3053";
                    break;

                // An unknown name throws instead of returning a default, so no data is ever
                // written to an unintended field.
                default:
                    throw new Exception("Bad array selected in EXTSourceAdjustmentDriverImplement.CalArrayField");
            }
            return ReturnString;
        }

        #endregion Extention of SlugAdjustmentDriver

        #region Ctor / Dtor

        /// <summary>
        /// Construct a new instance of the EXTSourceAdjustmentDriver.
        /// </summary>
        /// <param name="directIO">IDirectIO transport for communicating with the instrument</param>
        public EXTSourceAdjustmentDriver(IDirectIO directIO) : base(directIO) { }

        #endregion Ctor / Dtor
    }
}
