/*
 * Pairs a single-value converter with every status id it handles, so one converter instance can
 * serve several ids.
 */
using System.Windows.Data;

namespace FMB.Configurator.DeviceInternalStatuses
{
    public class ValueConverterKeysPair
    {
        public ushort[] Keys { get; set; }

        public IValueConverter Converter { get; set; }

        public ValueConverterKeysPair(IValueConverter converter, params ushort[] keys)
        {
            Keys = keys;
            Converter = converter;
        }
    }
}
