namespace IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper
{
    /// <summary>
    /// Marks a class that reads the device's operating system (see <see cref="DeviceOperatingSystemExtensions"/>)
    /// </summary>
    public interface IDeviceOperatingSystem
    {
    }
}
