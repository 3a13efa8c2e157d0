/*
 * An empty value type with no fields or members.
 */
namespace SerialPortWrapper.Response
{
    public struct Unit
    {
    }
}
