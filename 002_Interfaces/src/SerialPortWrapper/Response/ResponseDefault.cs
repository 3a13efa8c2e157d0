namespace SerialPortWrapper.Response
{
    // What the link's reads return: the received bytes, untyped.
    public class ResponseDefault : ResponseBase
    {
        public ResponseDefault(byte[] bytes) : base(bytes)
        {
        }
    }
}
