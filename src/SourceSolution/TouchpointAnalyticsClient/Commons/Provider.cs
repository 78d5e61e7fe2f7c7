using IXVEVO.TouchpointAnalyticsClient.Commons.Enumerations;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    /// <summary>
    /// Base of the providers
    /// </summary>
    public abstract class Provider : IEventLog
    {
        /// <summary>
        /// Gets the Name of the Provider
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the type of the data class.
        /// </summary>
        public abstract Type DataClassType { get; }

        /// <summary>
        /// Gets the default error code.
        /// </summary>
        public abstract WindowsEventCodes DefaultErrorCode { get; }

        /// <summary>
        /// Gets or sets the folder where the provider keeps its files, set by whoever starts it.
        /// </summary>
        public string AdditionalDataFolder { get; set; }

        /// <summary>
        /// Hands the data classes that are new since the last run to the collector.
        /// </summary>
        /// <param name="providerStateFile">The provider's state from the last run.</param>
        /// <param name="dataClassColector">The collector.</param>
        public abstract void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassColector);

        /// <inheritdoc/>
        public void LogWindowsEventError(string message, WindowsEventCodes eventCode)
        {
            LogManager.GetLogger(GetType()).Error($"{message} (event {eventCode})");
        }

        /// <inheritdoc/>
        public void LogWindowsEventInformation(string message, WindowsEventCodes eventCode)
        {
            LogManager.GetLogger(GetType()).Info($"{message} (event {eventCode})");
        }

        /// <summary>
        /// Hands to the collector each data class that the state file does not hold from the last run,
        /// then stores the whole current list in the state file and saves it.
        /// </summary>
        /// <typeparam name="T">The data class type.</typeparam>
        /// <param name="dataClasses">The data classes of this run.</param>
        /// <param name="providerStateFile">The provider's state file.</param>
        /// <param name="dataClassCollector">The collector.</param>
        protected void CollectOnlyNewAndStoreOldDataClasses<T>(List<T> dataClasses, ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector)
        {
            HashSet<string> oldDataClasses = new HashSet<string>(providerStateFile.DataClasses);
            List<string> currentDataClasses = dataClasses.Select(dataClass => JsonSerializer.Serialize(dataClass)).ToList();
            for (int i = 0; i < dataClasses.Count; i++)
            {
                if (!oldDataClasses.Contains(currentDataClasses[i]))
                {
                    dataClassCollector.Collect(dataClasses[i]);
                }
            }

            providerStateFile.DataClasses = currentDataClasses;
            providerStateFile.Save();
        }
    }
}
