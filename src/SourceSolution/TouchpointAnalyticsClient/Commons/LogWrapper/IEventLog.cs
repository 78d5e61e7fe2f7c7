using IXVEVO.TouchpointAnalyticsClient.Commons.Enumerations;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper
{
    /// <summary>
    /// Writes event log entries with their event codes
    /// </summary>
    public interface IEventLog
    {
        /// <summary>Writes an error entry.</summary>
        /// <param name="message">The message.</param>
        /// <param name="eventCode">The event code.</param>
        void LogWindowsEventError(string message, WindowsEventCodes eventCode);

        /// <summary>Writes an information entry.</summary>
        /// <param name="message">The message.</param>
        /// <param name="eventCode">The event code.</param>
        void LogWindowsEventInformation(string message, WindowsEventCodes eventCode);
    }
}
