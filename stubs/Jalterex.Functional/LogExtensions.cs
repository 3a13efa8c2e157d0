using log4net;

namespace Jalterex.Functional
{
    public static class LogExtensions
    {
        public static T DebugResult<T>(this ILog log, T value)
        {
            log.Debug(value);
            return value;
        }
    }
}
