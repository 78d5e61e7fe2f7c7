namespace IXVEVO.TouchpointAnalyticsClient.Commons.Techpulse
{
    /// <summary>
    /// Marks a class that reads the device's TechPulse data (see <see cref="TechpulseDataExtensions"/>)
    /// </summary>
    public interface ITechpulseData
    {
    }
}
