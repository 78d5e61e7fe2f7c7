namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// Receives the data classes a provider collects; handed in by the program that runs the provider
    /// </summary>
    public interface IDataClassCollector
    {
        /// <summary>
        /// Collects one data class.
        /// </summary>
        /// <param name="dataClass">The data class.</param>
        void Collect(object dataClass);
    }
}
