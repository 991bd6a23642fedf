/*
 * Specializes the MXG adjustment driver so that its maximum frequency depends on which option
 * codes are present, falling back to 20000 MHz.
 */
using Agilent.Etms.Drivers.Interfaces;

namespace Agilent.Etms.MeasurementDrivers.SS
{
    public class MxgMWAdjustmentDriver : MxgAdjustmentDriver
    {
        private string mOptionString;

        public MxgMWAdjustmentDriver(IDirectIO directIO)
            : base(directIO)
        {
        }

        //Propery added to read the Maximum Frequency based on the Option string
        public override double MaxFrequency_MHz {
            get
            {
                // Option 540 is tested first, so when both options are present the 40000 MHz limit
                // wins.
                if (OptionPresent("540"))
                    return 40000.0;
                else if (OptionPresent("532"))
                    return 31800.0;
                else
                    return 20000.0;
            }
        }
    }
}
