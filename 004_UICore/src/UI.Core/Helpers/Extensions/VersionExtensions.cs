namespace UI.Core.Helpers.Extensions
{
    public static class VersionExtensions
    {
        /// <summary>
        /// True when the dotted version <paramref name="version"/> ("03.27.07") is not above <paramref name="other"/>;
        /// versions that are not numbers must be equal.
        /// </summary>
        public static bool IsLowerOrEqualThan(this string version, string other)
        {
            // Version.TryParse needs two to four numeric parts: "03.27.07" compares as 3.27.7,
            // while "3" falls back to exact text equality. Two nulls count as equal.
            return System.Version.TryParse(version, out var left) && System.Version.TryParse(other, out var right)
                ? left <= right
                : string.Equals(version, other, System.StringComparison.Ordinal);
        }
    }
}
