namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    /// <summary>
    /// A log of one type
    /// </summary>
    public interface ILog
    {
        /// <summary>Writes a debug message.</summary>
        /// <param name="message">The message.</param>
        void Debug(string message);

        /// <summary>Writes an information message.</summary>
        /// <param name="message">The message.</param>
        void Info(string message);

        /// <summary>Writes a warning message.</summary>
        /// <param name="message">The message.</param>
        void Warn(string message);

        /// <summary>Writes an error message.</summary>
        /// <param name="message">The message.</param>
        void Error(string message);
    }
}
