namespace UI.Core.Communication.Interfaces
{
    /// <summary>
    /// A reply that counts the parameters the device took.
    /// </summary>
    public interface IResponseCount
    {
        int ParameterCount { get; }
    }
}
