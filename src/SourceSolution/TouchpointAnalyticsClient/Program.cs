using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Providers.AppPowerConsumption;
using System;
using System.IO;
using System.Text.Json;

namespace IXVEVO.TouchpointAnalyticsClient
{
    /// <summary>
    /// Runs the AppPowerConsumption provider once: TouchpointAnalyticsClient [dataFolder]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Collects the new data classes into standard output, one JSON line each; logs go to standard error.
        /// </summary>
        /// <param name="args">The data folder, by default "Data" in the current directory.</param>
        public static void Main(string[] args)
        {
            string dataFolder = args.Length > 0 ? args[0] : "Data";
            AppPowerConsumptionProvider provider = new AppPowerConsumptionProvider();
            provider.AdditionalDataFolder = Path.Combine(dataFolder, provider.Name);
            provider.CollectNewDataClasses(new ProviderStateFile(Path.Combine(dataFolder, provider.Name + ".state")), new StandardOutputCollector());
        }

        /// <summary>
        /// The host's collector: writes each data class as one JSON line to standard output
        /// </summary>
        private class StandardOutputCollector : IDataClassCollector
        {
            /// <inheritdoc/>
            public void Collect(object dataClass)
            {
                Console.WriteLine(JsonSerializer.Serialize(dataClass));
            }
        }
    }
}
