using Jalterex.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    /// <summary>
    /// A count of frames to follow: u8, u16 or u32, big-endian (as AckResponse reads it)
    /// </summary>
    public static class AdvancedResponsePacketCountParser
    {
        public static Result<int> Parse(byte[] payload)
        {
            switch (payload == null ? 0 : payload.Length)
            {
                case 1:
                    return Result.Ok<int>(payload[0]);
                case 2:
                    return Result.Ok<int>(EndianBitConverter.ToUInt16(payload, 0));
                case 4:
                    return Result.Ok((int)EndianBitConverter.ToUInt32(payload, 0));
                default:
                    return Result.Fail<int>("The response does not hold a packet count");
            }
        }
    }
}
