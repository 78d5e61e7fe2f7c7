using System;
using System.Runtime.InteropServices;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.NativePackage
{
    /// <summary>
    /// Turns Windows device paths into drive letter paths
    /// </summary>
    public static class DevicePathExtensions
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        /// <summary>
        /// Turns a path such as \Device\HarddiskVolume3\Windows\explorer.exe into C:\Windows\explorer.exe,
        /// using each drive letter's device name from kernel32's QueryDosDevice, on Windows only.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The drive letter path; any other path, and every path where there is no kernel32, unchanged.</returns>
        public static string FromDevicePath(this string path)
        {
            if (path == null || !OperatingSystem.IsWindows())
            {
                return path;
            }

            foreach (string drive in Environment.GetLogicalDrives())
            {
                string driveLetter = drive.TrimEnd('\\');
                StringBuilder deviceName = new StringBuilder(260);
                if (QueryDosDevice(driveLetter, deviceName, deviceName.Capacity) != 0 &&
                    path.StartsWith(deviceName + "\\", StringComparison.OrdinalIgnoreCase))
                {
                    return driveLetter + path.Substring(deviceName.Length);
                }
            }
            return path;
        }
    }
}
