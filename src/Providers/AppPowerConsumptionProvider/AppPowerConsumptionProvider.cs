using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enumerations;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.AppPowerConsumption;
using System;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.AppPowerConsumption
{
    /// <summary>
    /// PowerConsumption Provider 
    /// </summary>
    public class AppPowerConsumptionProvider : Provider
    {


        /// <summary>
        /// The LOG
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AppPowerConsumptionProvider));

        /// <summary>
        /// Gets the Name of the Provider
        /// </summary>
        /// <value>
        /// Provider Name.
        /// </value>
        public override string Name => "AppPowerConsumption";

        /// <summary>
        /// Gets the type of the data class.
        /// </summary>
        /// <value>
        /// The type of the data class.
        /// </value>
        public override Type DataClassType => typeof(AppPowerConsumptionDataClass);
        
        /// <summary>
        /// Gets the default error code.
        /// </summary>
        /// <value>
        /// The default error code.
        /// </value>
        public override WindowsEventCodes DefaultErrorCode => WindowsEventCodes.APPPOWERCONSUMPTION_DEFAULT_ERROR;

        ///<inheritdoc/>
        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassColector)
        {
            List<AppPowerConsumptionDataClass> appPowerComsumptionDataclasses = null;
            try
            {
                bool outcome = GetAppPowerConsumptionData(new AppPowerConsumptionDataExtractor(LOG, this, AdditionalDataFolder), out appPowerComsumptionDataclasses);
                // The extractor may leave the out list null, so it is replaced with an empty list
                // before Count is logged, which would otherwise throw.
                appPowerComsumptionDataclasses = appPowerComsumptionDataclasses ?? new List<AppPowerConsumptionDataClass>();

                LOG.Info($"Total AppPowerConsumption instance count :: {appPowerComsumptionDataclasses.Count}");

                // On a failed extraction the list is still logged but nothing is passed to the
                // collector or provider state, even when some items came back.
                if (outcome)
                {
                    CollectOnlyNewAndStoreOldDataClasses(appPowerComsumptionDataclasses, providerStateFile, dataClassColector);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as a Windows event instead of being
                // rethrown, so a failure here never stops the caller.
                LOG.Error($"Exception occurred in CollectNewDataClasses() method.");                
                LogWindowsEventError($"Exception occurred in CollectNewDataClasses() method." + ex.Message, WindowsEventCodes.CollectNewDataClassesError);
            }
        }

        /// <summary>
        /// Gets the App PowerConsumption data.
        /// </summary>
        /// <param name="instance">The data extractor.</param>
        /// <param name="dataclasses">The power consumption dataclasses.</param>
        /// <returns></returns>
        public virtual bool GetAppPowerConsumptionData(IAppPowerConsumptionDataExtractor instance, out List<AppPowerConsumptionDataClass> dataclasses)
        {
            // Virtual, so a subclass can change how the data is obtained without touching
            // CollectNewDataClasses.
            return instance.ExtractData(out dataclasses);
        }

    }
}
