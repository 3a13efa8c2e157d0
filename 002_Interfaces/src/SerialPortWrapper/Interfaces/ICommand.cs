/*
 * A command is given as the raw bytes a link writes to its stream.
 */
namespace SerialPortWrapper.Interfaces
{
    public interface ICommand
    {
        byte[] Bytes { get; }
    }
}
