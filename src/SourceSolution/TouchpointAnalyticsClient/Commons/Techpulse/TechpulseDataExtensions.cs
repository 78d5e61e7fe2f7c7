using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Techpulse
{
    /// <summary>
    /// Reads the device's TechPulse data
    /// </summary>
    public static class TechpulseDataExtensions
    {
        /// <summary>
        /// Gets the device's TechPulse tenant ID from the configuration key techpulse.TenantID.
        /// </summary>
        /// <param name="techpulseData">The reader.</param>
        /// <param name="log">The log.</param>
        /// <param name="eventLog">The event log.</param>
        /// <returns>The tenant ID, empty when it is not set.</returns>
        public static string GetTenantID(this ITechpulseData techpulseData, ILog log, IEventLog eventLog)
        {
            string tenantID = TaConfigurationFile.Instance.ReadString("techpulse.TenantID") ?? String.Empty;
            if (tenantID.Length == 0)
            {
                log?.Warn("TechPulse tenant ID is not set.");
            }
            return tenantID;
        }
    }
}
