/*
 * Builds keyword security status from exactly five strings: four flags in fixed positions followed
 * by a retry count.
 */
using System;

namespace UI.Core.Communication
{
    public sealed class KeywordInfo
    {
        public bool ResultSuccess { get; set; }

        public bool IsSecured { get; set; }

        public bool IsAuthorized { get; set; }

        public bool IsLocked { get; set; }

        public int RetryLeft { get; set; }

        public KeywordInfo(string[] strings)
        {
            // Any other count throws ArgumentOutOfRangeException.
            if (strings.Length != 5)
            {
                throw new ArgumentOutOfRangeException();
            }

            // A flag is true only for the exact string "1", so "true", " 1" or "01" all read as
            // false.
            ResultSuccess = string.Equals(strings[0], "1", StringComparison.Ordinal);
            IsSecured = string.Equals(strings[1], "1", StringComparison.Ordinal);
            IsAuthorized = string.Equals(strings[2], "1", StringComparison.Ordinal);
            IsLocked = string.Equals(strings[3], "1", StringComparison.Ordinal);

            int val;
            // A count that doesn't parse leaves RetryLeft at its default of 0.
            if (int.TryParse(strings[4], out val))
            {
                RetryLeft = val;
            }
        }
    }
}
