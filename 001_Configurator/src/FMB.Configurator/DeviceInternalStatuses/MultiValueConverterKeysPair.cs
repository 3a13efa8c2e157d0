/*
 * Pairs a multi-value converter with an ordered list of status ids, whose values are passed to it
 * in that order.
 */
using System.Windows.Data;

namespace FMB.Configurator.DeviceInternalStatuses
{
    public class MultiValueConverterKeysPair
    {
        public ushort[] Keys { get; set; }

        public IMultiValueConverter Converter { get; set; }

        public MultiValueConverterKeysPair(IMultiValueConverter converter, params ushort[] keys)
        {
            Keys = keys;
            Converter = converter;
        }
    }
}
