using System;
using UI.Core.Helpers;

namespace FMB.Configurator.Converters.DeviceStatusConverters
{
    /// <summary>
    /// The SIM card's state as the device names it (<see cref="SimStatus"/>), in words.
    /// </summary>
    public class SimStateConverter : StatusConverterBase
    {
        protected override string ConvertValue(object value)
        {
            var status = (SimStatus)value.ToString();
            if (status == SimStatus.Init)
            {
                return "Initializing";
            }
            if (status == SimStatus.Entering)
            {
                return "Entering PIN";
            }
            if (status == SimStatus.PinNeed)
            {
                return "PIN needed";
            }
            return status.Name;
        }
    }
}
