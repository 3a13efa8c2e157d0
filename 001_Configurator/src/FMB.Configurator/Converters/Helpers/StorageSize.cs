using System;

namespace FMB.Configurator.Converters.Helpers
{
    /// <summary>
    /// Simple class implementing storage values conversion
    /// </summary>
    internal class StorageSize
    {
        #region Constants
        /// <summary>
        /// Number of bytes in one megabyte
        /// </summary>
        private const double BytesInMegaByte = 1048576.0;
        #endregion

        /// <summary>
        /// Storage value in bytes
        /// </summary>
        public ulong Bytes { get; private set; }

        private StorageSize(ulong value)
        {
            Bytes = value;
        }

        /// <summary>
        /// Binary megabytes: 1572864 bytes gives 1.5.
        /// </summary>
        public double MegaBytes
        {
            get
            {
                return Bytes / BytesInMegaByte;
            }
        }

        /// <summary>
        /// Create <see cref="StorageSize"/> instance from storage value in bytes
        /// </summary>
        /// <param name="value">Bytes value</param>
        /// <returns>Constructed <see cref="StorageSize"/></returns>
        public static StorageSize FromBytes(ulong value)
        {
            return new StorageSize(value);
        }

        /// <summary>
        /// Get storage value with highest non-zero unit
        /// </summary>
        /// <param name="expendMegaBytes">Show fractional part starting from MB instead of GB</param>
        /// <returns>Storage value with highest non-zero unit</returns>
        public string GetHighestUnitValue(bool expendMegaBytes = false)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            // Units below this index are floored to whole numbers. Units at or above it keep up to
            // two decimals, so MB gets decimals only when expendMegaBytes is set.
            int maxSizeValue = expendMegaBytes ? 2 : 3;
            for (int i = 0; i < sizes.Length; i++)
            {
                // Picks the first unit whose next step is larger than the value. For example, 1536
                // bytes stops at KB with num 1.5 and shows "1 KB" by default.
                if (Bytes < Math.Pow(1024, i + 1))
                {
                    double num = Bytes / (Math.Pow(1024, i));
                    if (i < maxSizeValue)
                        return string.Format("{0} {1}", Math.Floor(num), sizes[i]);

                    return string.Format("{0} {1}", num.ToString("0.##"), sizes[i]);
                }
            }

            // Reached only for values of 1024^5 bytes or more, which fit no unit above.
            return 0 + "B";
        }
    }
}
