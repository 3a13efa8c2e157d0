/*
 * Shared protocol constants: data block sizes, the newline that ends each request, the carriage
 * return that ends responses, a CR LF pair and two wait timeouts.
 */
using System.Text;

namespace Jalterex.Firmware.Conventions
{
    public class Constants
    {
        public const int DATA_BLOCK_LENGTH_128 = 128;

        public const int DATA_BLOCK_LENGTH_1024 = 1024;

        public const int EXTRA_BYTES = 5;

        public static readonly string RequestPacketEndToken = '\n'.ToString();

        public static readonly string ResponsePacketEndToken = '\r'.ToString();

        public static readonly string CRLF = Encoding.ASCII.GetString(new byte[]{0x0D,0x0A});

        public static readonly int WaitUARTBootModeTimeout = 10000;

        public static readonly int WaitYModemPacketTimeout = 20000;
    }
}
