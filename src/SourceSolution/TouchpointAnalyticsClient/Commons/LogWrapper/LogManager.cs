using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    /// <summary>
    /// Hands out the logs of the types
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Gets the log of a type.
        /// </summary>
        /// <param name="type">The type that logs.</param>
        /// <returns>A log writing to standard error.</returns>
        public static ILog GetLogger(Type type)
        {
            return new StandardErrorLog(type.Name);
        }
    }
}
