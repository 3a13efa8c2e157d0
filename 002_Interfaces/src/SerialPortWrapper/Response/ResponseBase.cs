/*
 * Keeps a reply's raw bytes and never holds null, since null becomes an empty array, and reads
 * them as ASCII text.
 */
using System.Text;

namespace SerialPortWrapper.Response
{
    public class ResponseBase
    {
        public ResponseBase(byte[] bytes)
        {
            Bytes = bytes ?? new byte[0];
        }

        public byte[] Bytes { get; }

        public string ResponseText => Encoding.ASCII.GetString(Bytes);

        public string GetString()
        {
            return ResponseText;
        }
    }
}
