using IXVEVO.TouchpointAnalyticsClient.DataClasses.AppPowerConsumption;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.AppPowerConsumption
{
    /// <summary>
    /// Extracts the AppPowerConsumption data classes
    /// </summary>
    public interface IAppPowerConsumptionDataExtractor
    {
        /// <summary>
        /// Extracts the data.
        /// </summary>
        /// <param name="dataclasses">The AppPowerConsumption dataclasses.</param>
        /// <returns>True if successful.</returns>
        bool ExtractData(out List<AppPowerConsumptionDataClass> dataclasses);
    }
}
