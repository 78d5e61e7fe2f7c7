using IXVEVO.TouchpointAnalyticsClient.Commons.Helpers.Process;
using System;
using System.Text.RegularExpressions;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper
{
    /// <summary>
    /// Reads the device's operating system
    /// </summary>
    public static class DeviceOperatingSystemExtensions
    {
        /// <summary>
        /// Reads the Windows version from the output of "cmd.exe /C ver".
        /// </summary>
        /// <param name="deviceOperatingSystem">The reader.</param>
        /// <returns>The version, null when no version can be read.</returns>
        public static Version GetWindowsVersion(this IDeviceOperatingSystem deviceOperatingSystem)
        {
            ProcessHelper.RunCmd("/C ver", out string output);
            Match match = Regex.Match(output, @"\[Version (\d+(\.\d+)+)\]");
            return match.Success ? Version.Parse(match.Groups[1].Value) : null;
        }
    }
}
