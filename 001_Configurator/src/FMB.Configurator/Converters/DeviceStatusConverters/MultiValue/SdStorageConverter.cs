/*
 * Combines the SD card state with its free and total space, given in kB. A missing state hides the
 * status; a state of 0 or a missing size shows "Not inserted"; otherwise both sizes are shown in
 * their highest unit.
 */
using System.Globalization;
using FMB.Configurator.Converters.Helpers;

namespace FMB.Configurator.Converters.DeviceStatusConverters.MultiValue
{
    /// <summary>
    /// The SD card: its state (0 not inserted), free and total space in kB.
    /// </summary>
    public class SdStorageConverter : StatusMultiValueConverterBase
    {
        protected override string Name
        {
            get { return "status.sd_card"; }
        }

        protected override string ConvertValues(object[] values)
        {
            if (values[0] == null)
            {
                return null;
            }
            if (System.Convert.ToInt32(values[0], CultureInfo.InvariantCulture) == 0 || values[1] == null || values[2] == null)
            {
                return "Not inserted";
            }
            return string.Format("{0} free of {1}", Size(values[1]), Size(values[2]));
        }

        private static string Size(object kiloBytes)
        {
            // kB are turned into bytes by multiplying by 1024, so 2048 becomes 2097152 bytes
            // before StorageSize picks the unit.
            return StorageSize.FromBytes(System.Convert.ToUInt64(kiloBytes, CultureInfo.InvariantCulture) * 1024).GetHighestUnitValue();
        }
    }
}
