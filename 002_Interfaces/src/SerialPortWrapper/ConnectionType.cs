/*
 * Names the two kinds of link a connection can go over.
 */
namespace SerialPortWrapper
{
    public enum ConnectionType
    {
        Cable,
        BLUETOOTH
    }
}
