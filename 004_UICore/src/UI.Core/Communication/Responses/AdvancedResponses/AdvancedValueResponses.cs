using System.Collections.Generic;
using System.Text;
using SerialPortWrapper.Response;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    /// <summary>
    /// A reply whose payload is ASCII text (the captured log): one value, key = ResponseId, data = the text
    /// </summary>
    public class LogStringResponse : AdvancedResponse
    {
        public LogStringResponse(byte[] bytes)
            : base(bytes)
        {
        }

        public List<ResponseValue> GetValues()
        {
            return new List<ResponseValue> { new ResponseValue(ResponseId, Encoding.ASCII.GetString(Payload)) };
        }
    }

    /// <summary>
    /// A reply whose payload is ASCII text (file and certificate lists): one value, key = ResponseId, data = the text
    /// </summary>
    public class HexaStringResponse : LogStringResponse
    {
        public HexaStringResponse(byte[] bytes)
            : base(bytes)
        {
        }
    }

    /// <summary>
    /// A reply whose payload is raw data: one value, key = ResponseId, data = the payload bytes
    /// </summary>
    public class RawDataResponse : AdvancedResponse
    {
        public RawDataResponse(byte[] bytes)
            : base(bytes)
        {
        }

        public List<ResponseValue> GetValues()
        {
            return new List<ResponseValue> { new ResponseValue(ResponseId, Payload) };
        }
    }

    /// <summary>
    /// A BLE scan reply: u16 (sub-command or page), then [u16 property][u8 type][u8 length if string][value]… as BleServicesParser reads
    /// </summary>
    public class BleDiscoverResponse : AdvancedResponse
    {
        public BleDiscoverResponse(byte[] bytes)
            : base(bytes)
        {
        }

        public List<ResponseValue> GetValues()
        {
            return new BleServicesParser(this).GetValue();
        }
    }

    /// <summary>
    /// A frame by which the device asks the host to keep waiting
    /// </summary>
    public sealed class WaitSignal : AdvancedResponse
    {
        public WaitSignal(byte[] bytes)
            : base(bytes)
        {
        }
    }
}
