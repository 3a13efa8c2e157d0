using System;

namespace UI.Core.Helpers.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Runs <paramref name="action"/> on <paramref name="value"/> unless it is null.
        /// </summary>
        public static void IfNotNull<T>(this T value, Action<T> action) where T : class
        {
            if (value != null)
            {
                // Action is not checked. A null action throws only when value is non-null.
                action(value);
            }
        }
    }
}
