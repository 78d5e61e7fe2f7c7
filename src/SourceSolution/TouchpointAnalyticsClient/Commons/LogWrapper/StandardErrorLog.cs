using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    /// <summary>
    /// Writes "time level type-name - message" lines to standard error (standard output is for the collected data)
    /// </summary>
    public class StandardErrorLog : ILog
    {
        private readonly string _typeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardErrorLog"/> class.
        /// </summary>
        /// <param name="typeName">The name of the type that logs.</param>
        public StandardErrorLog(string typeName)
        {
            _typeName = typeName;
        }

        /// <inheritdoc/>
        public void Debug(string message) => Write("DEBUG", message);

        /// <inheritdoc/>
        public void Info(string message) => Write("INFO", message);

        /// <inheritdoc/>
        public void Warn(string message) => Write("WARN", message);

        /// <inheritdoc/>
        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_typeName} - {message}");
        }
    }
}
