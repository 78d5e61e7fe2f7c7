namespace IXVEVO.TouchpointAnalyticsClient.Commons.Enumerations
{
    /// <summary>
    /// Event codes written with the providers' event log entries
    /// </summary>
    public enum WindowsEventCodes
    {
        /// <summary>A provider's collection failed.</summary>
        CollectNewDataClassesError = 1000,

        /// <summary>The AppPowerConsumption provider's default error.</summary>
        APPPOWERCONSUMPTION_DEFAULT_ERROR = 3400,

        /// <summary>AppPowerConsumption information.</summary>
        PERFORMANCE_APPPOWERCONSUMPTION_INFORMATION = 3401,

        /// <summary>AppPowerConsumption warning.</summary>
        PERFORMANCE_APPPOWERCONSUMPTION_WARNING = 3402,

        /// <summary>AppPowerConsumption exception.</summary>
        PERFORMANCE_APPPOWERCONSUMPTION_EXCEPTION = 3403
    }
}
