using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// Checks of the device's operating system
    /// </summary>
    public static class OSHelper
    {
        /// <summary>
        /// Tells whether the device runs Windows 10 or higher.
        /// </summary>
        /// <param name="deviceOperatingSystem">The reader of the operating system.</param>
        /// <param name="log">The log.</param>
        /// <returns>True when the Windows version's major number is 10 or more.</returns>
        public static bool GetOsWindows10OrHigher(IDeviceOperatingSystem deviceOperatingSystem, ILog log)
        {
            try
            {
                Version version = deviceOperatingSystem.GetWindowsVersion();
                log?.Debug("Windows version :: " + version);
                return version != null && version.Major >= 10;
            }
            catch (Exception ex)
            {
                log?.Error("Exception occurred in GetOsWindows10OrHigher(). Exception :: " + ex.Message);
                return false;
            }
        }
    }
}
