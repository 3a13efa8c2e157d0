using System.Collections.Generic;
using SerialPortWrapper.Response;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// A BLE scan page: the same layout as BleServicesParser reads
    /// </summary>
    internal sealed class BleDevicesParser : IResponseParser<List<ResponseValue>>
    {
        private readonly AdvancedResponse _response;

        public BleDevicesParser(AdvancedResponse response)
        {
            _response = response;
        }

        public List<ResponseValue> GetValue()
        {
            // Device pages are decoded entirely by BleServicesParser, so any change to its layout
            // changes these results too.
            return new BleServicesParser(_response).GetValue();
        }
    }
}
