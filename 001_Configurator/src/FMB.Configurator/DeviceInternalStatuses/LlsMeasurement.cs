/*
 * Holds two double values, UserValue and DeviceValue, each assigned through the inherited
 * SetProperty helper with its property name.
 */
using Jalterex.WPF.Base;

namespace FMB.Configurator.DeviceInternalStatuses
{
    public class LlsMeasurement : Model
    {
        private double _userValue;

        public double UserValue
        {
            get { return _userValue; }
            set { SetProperty(ref _userValue, value, "UserValue"); }
        }

        private double _deviceValue;

        public double DeviceValue
        {
            get { return _deviceValue; }
            set { SetProperty(ref _deviceValue, value, "DeviceValue"); }
        }
    }
}
