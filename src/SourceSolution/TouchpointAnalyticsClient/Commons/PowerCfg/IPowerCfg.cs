namespace IXVEVO.TouchpointAnalyticsClient.Commons.PowerCfg
{
    /// <summary>
    /// Marks a class that makes powercfg reports (see <see cref="PowerCfgExtensions"/>)
    /// </summary>
    public interface IPowerCfg
    {
    }
}
