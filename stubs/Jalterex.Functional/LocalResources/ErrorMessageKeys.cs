// Stand-in for the maker's Jalterex.Functional library (see Result.cs).
namespace Jalterex.Functional.LocalResources
{
    public enum ErrorMessageKeys
    {
        FileSendingRetryFailed,
        DeviceSendFileMissingPacketMessage
    }

    public static class ErrorMessageKeysExtensions
    {
        public static string ToLocalizedString(this ErrorMessageKeys key)
        {
            switch (key)
            {
                case ErrorMessageKeys.FileSendingRetryFailed:
                    return "Resending the file packet failed";
                case ErrorMessageKeys.DeviceSendFileMissingPacketMessage:
                    return "The device reported a missing file packet";
                default:
                    return key.ToString();
            }
        }
    }
}
