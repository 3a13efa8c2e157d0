/*
 * Invariant culture, so formatted request text does not change with the machine's locale.
 */
using System;
using System.Globalization;

namespace Jalterex.Firmware.Conventions
{
    internal class Globalization
    {
        public static readonly IFormatProvider FormatProvider = CultureInfo.InvariantCulture;
    }
}
