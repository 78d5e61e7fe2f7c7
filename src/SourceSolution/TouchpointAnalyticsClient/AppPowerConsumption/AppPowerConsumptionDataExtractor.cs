/*
 * Generates a Windows powercfg system power report as XML, turns its battery-powered usage records
 * into per-day app power and screen brightness rows, and records how far it got in a small state
 * file. ExtractData runs every step in a fixed order: tenant and OS checks, config reading, report
 * generation, parsing, grouping with top-N aggregation, app name lookup, then saving the last
 * processed timestamp. Instance fields carry state between these steps. The config thresholds are
 * read once per run, and DateLastReport from the state file together with DateTodayNow, fixed at
 * construction, decides which records parsing accepts. Exceptions that reach ExtractData are
 * logged to both logs and turned into a false return rather than thrown to the caller.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Configuration;
using IXVEVO.TouchpointAnalyticsClient.Commons.Enumerations;
using IXVEVO.TouchpointAnalyticsClient.Commons.Helpers.Process;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.NativePackage;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.PowerCfg;
using IXVEVO.TouchpointAnalyticsClient.Commons.Techpulse;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.AppPowerConsumption;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.AppPowerConsumption
{
    /// <summary>
    /// Type of the extractor
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AppPowerConsumptionDataExtractor : IAppPowerConsumptionDataExtractor, IDeviceOperatingSystem, ITechpulseData, IPowerCfg
    {
        /// <summary>
        /// Receives Debug, Info, Warn and Error messages; every call goes through ?., so a null
        /// logger simply turns logging off.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// Windows event log sink for warnings, information and exceptions; it is also used
        /// null-conditionally, so it may be null.
        /// </summary>
        private readonly IEventLog _eventLog;

        /// <summary>
        /// Name of the XML report powercfg writes into the output directory; ExtractData checks
        /// that it exists after generation and then parses it.
        /// </summary>
        private const string APP_POWER_CONSUMPTION_REPORT_FILE = "AppPowerConsumptionReport.xml";
        /// <summary>
        /// State file in the same directory; it holds the timestamp read back as DateLastReport on
        /// the next run and is rewritten at the end of each run in which the report exists and
        /// parsing completes.
        /// </summary>
        private const string REPORT_GEN_FILE = "ReportGenerated.dat";


        /// <summary>
        /// Folder passed to the constructor as AdditionalDataFolder; both the XML report and the
        /// state file sit directly in it, and ExtractData creates it when it is missing.
        /// </summary>
        private DirectoryInfo _appPowerConsumptionOutputDir { get; set; }

        /// <summary>
        /// PowerEstimationData readings whose TotalPowerConsumption is below this value are dropped
        /// while parsing; with the default of 1, zero readings are discarded.
        /// </summary>
        private long TotalPowerConsumptionMinValue { get; set; }
        /// <summary>
        /// Maximum number of app rows kept per date group, ranked by summed TotalPowerConsumption.
        /// </summary>
        private long TopPayloadPerDateAppNameData { get; set; }
        /// <summary>
        /// Maximum number of brightness rows kept per date group, ranked by summed
        /// BrightnessDurationInSec.
        /// </summary>
        private long TopPayloadPerDateBrightnessData { get; set; }
        /// <summary>
        /// When true, record timestamps keep their time of day, so SplitAndAggregateData groups per
        /// exact timestamp instead of per calendar day; when false, timestamps are cut to midnight.
        /// </summary>
        private bool DateTimeStampWiseCollection { get; set; }

        /// <summary>
        /// Midnight of the day read from the state file; null when no state was read, in which case
        /// ValidateDateToBeAdded applies only the before-today rule.
        /// </summary>
        private DateTime? DateLastReport { get; set; }
        /// <summary>
        /// Midnight of the day this instance was created; records at or after it belong to the
        /// still incomplete current day and are skipped.
        /// </summary>
        private DateTime DateTodayNow { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="AppPowerConsumptionDataExtractor">AppPowerConsumptionDataExtractor</see> class.
        /// </summary>
        /// <param name="log">The log.</param>
        public AppPowerConsumptionDataExtractor(ILog log, IEventLog eventLog, string AdditionalDataFolder)
        {


            _log = log;
            _eventLog = eventLog;

            // These defaults match the fallbacks in ReadAndStoreConfigValues, so a run behaves the
            // same whether or not those keys are configured.
            TotalPowerConsumptionMinValue = 1;
            TopPayloadPerDateAppNameData = 10;
            TopPayloadPerDateBrightnessData = 5;
            DateTimeStampWiseCollection = false;

            // Set only from the state file in ExtractData; while it is null, every past day passes
            // the date filter.
            DateLastReport = null;
            // Built from the date parts only, so comparisons treat today as starting at 00:00; the
            // value is never updated afterwards, so a long-lived instance keeps comparing against
            // the day it was created.
            DateTodayNow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

            // DirectoryInfo does not check the disk here; whether the folder exists is tested
            // later, when the report path is built.
            _appPowerConsumptionOutputDir = new DirectoryInfo(AdditionalDataFolder);

        }


        /// <summary>
        /// Extracts the data.
        /// </summary>
        /// <param name="dataclasses">The AppPowerConsumption dataclasses.</param>
        /// <returns>True if successful.</returns>
        public bool ExtractData(out List<AppPowerConsumptionDataClass> dataclasses)
        {

            // Result flag; later steps reassign it, so the returned value reflects the last step
            // that set it.
            bool retValue = true;
            // Raw per-node records collected by parsing; SplitAndAggregateData reads them and
            // writes aggregated rows into dataclasses.
            List<AppPowerConsumptionDataClass> dataclassesList = new List<AppPowerConsumptionDataClass>();
            // The out list is assigned before any work, so callers get an empty, non-null list
            // even when validation fails or an exception is caught.
            dataclasses = new List<AppPowerConsumptionDataClass>();

            // Start with an assumption it will pass. If we encounter any error, we will set to false.

            try
            {

                // Step 00: Validate AppPowerConsumption Provider
                if (ValidateAppPowerConsumptionProvider() == false)
                {
                    // An ineligible tenant or OS returns false before anything touches the report
                    // or the state file.
                    return false;
                }
                _log?.Debug("AppPowerConsumption Provider Validation Passed!");

                // Step 01: Read and Store Config Values
                ReadAndStoreConfigValues();


                // Step 02: Create a report
                FileInfo appPowerConsumptionReportFile = new FileInfo(Path.Combine(_appPowerConsumptionOutputDir.FullName, APP_POWER_CONSUMPTION_REPORT_FILE));
                // FileInfo.Directory is the output folder itself, so it is created on first use,
                // before powercfg is asked to write there.
                if (!appPowerConsumptionReportFile.Directory.Exists)
                {
                    appPowerConsumptionReportFile.Directory.Create();
                }

                // Step 03: FileInfo for Report generated date storage file
                FileInfo LastGenReportFile = new FileInfo(Path.Combine(_appPowerConsumptionOutputDir.FullName, REPORT_GEN_FILE));

                // Step 04: Get last report generated date
                DateTime? reportDate;
                // GetLastCollectionDate reads the state file; DateLastReport is set only when it
                // reports success, and it is cut to midnight so the date filter compares whole
                // days.
                if (this.GetLastCollectionDate(_log, LastGenReportFile, out reportDate))
                {
                    // Successfully read the report generated date from the .dat file
                    DateLastReport = new DateTime(reportDate.Value.Year, reportDate.Value.Month, reportDate.Value.Day);
                }

                // Step 05: Determine the value of "Report Duration [In-Days]"
                int nDurationDays;
                // When CalculateDurationInDays fails, no report is generated and nothing is
                // parsed, and the method returns false.
                if (this.CalculateDurationInDays(_log, LastGenReportFile, out nDurationDays))
                {
                    _log?.Debug("AppPowerConsumption - Duration Value (In Days) - " + nDurationDays);
                    // Arguments for a command shell: /C runs the powercfg command and then exits.
                    // The report path is quoted so that folders containing spaces work, and
                    // /duration sets how many days back the report covers. Example: with 3 days,
                    // the tail reads /xml /duration 3.
                    string cmdLine = "/C powercfg /systempowerreport /output \"" + appPowerConsumptionReportFile.FullName + "\" /xml /duration " + nDurationDays;
                    retValue = this.CreateReport(_log, cmdLine);

                    // Parsing needs both a true result from CreateReport and the XML file actually
                    // present at the expected path.
                    if (retValue && FileSystemUtils.FileExist(appPowerConsumptionReportFile.FullName))
                    {
                        // Filled by parsing with the LocalTimestamp of the last accepted usage
                        // record in document order; it stays null when no record passes the
                        // filters.
                        DateTime? lastProcessedDateTime = null;

                        // Step 06: Parse the AppPowerConsumption XML Report
                        ParseAppPowerConsumptionReport(appPowerConsumptionReportFile, dataclassesList, ref lastProcessedDateTime);
                        _log?.Debug("AppPowerConsumption ParseAppPowerConsumptionReport Function executed!");


                        // Step 07: Split Data & Perform Aggregation
                        retValue = SplitAndAggregateData(dataclassesList, dataclasses);
                        _log?.Debug("AppPowerConsumption SplitAndAggregateData Function executed!");


                        // Step 08 : Update dataclasses for Proper AppName Mapping
                        retValue = UpdateDataclassesForAppNameMapping(dataclasses);
                        _log?.Debug("AppPowerConsumption UpdateDataclassesForAppNameMapping Function executed!");               

                        // Step 09: Save the State in .dat file
                        if (lastProcessedDateTime != null)
                        {
                            // This value is stored with Local Timestamp of last received records successfully ignoring the DateTimeStampWiseCollection flag config
                            // Because data is split in datewise basis and for next run, we need to adjust and decide if we treat last date as NEW or IGNORE it.
                            retValue = this.SaveStateInDatFile(_log, LastGenReportFile, lastProcessedDateTime.Value);
                        }
                        else
                        {
                            // This is a fallback scenario where if no data found then also we should not retry 
                            // so assuming data found for todays yesterday 24:00 Hrs Hence in dat file Last Generated date is set to YESTERDAY.
                            retValue = this.SaveStateInDatFile(_log, LastGenReportFile, DateTime.Now.AddDays(-1));
                        }

                        _log?.Debug("AppPowerConsumption SaveStateInDatFile() Function executed!");

                    }
                    else
                    {
                        // This branch is reached when CreateReport returns false or the XML is
                        // absent; the state file is left unchanged, so the next run starts from
                        // the same DateLastReport.
                        _log?.Warn("AppPowerConsumption Report could not generated. Error Code - " + WindowsEventCodes.PERFORMANCE_APPPOWERCONSUMPTION_WARNING);
                        _eventLog?.LogWindowsEventInformation("AppPowerConsumption Report could not generated.", WindowsEventCodes.PERFORMANCE_APPPOWERCONSUMPTION_WARNING);
                    }
                }

                else
                {
                    // A failed duration calculation is reported only through this false result;
                    // nothing is logged on this path.
                    retValue = false;
                }

            }
            catch (Exception ex)
            {
                // Exceptions from any step above end up here, including those rethrown by parsing;
                // when the failure comes before SaveStateInDatFile, the state file is not
                // rewritten and the next run covers the same period again.
                _log?.Error("Method Failure. ExtractData(). Exception - " + ex.Message);
                _eventLog?.LogWindowsEventError("Method Failure. ExtractData(). Exception - " + ex.Message, WindowsEventCodes.PERFORMANCE_APPPOWERCONSUMPTION_EXCEPTION);
                retValue = false;
            }

            return retValue;
        }



        /* Private Methods */


        /// <summary>
        /// Performs Check for Support of Provider for device's Tenant & OS Version
        /// </summary>
        private bool ValidateAppPowerConsumptionProvider()
        {
            // Check if AppPowerConsumption Provider should run on the current Tenant ID's device            
            string TenantID = this.GetTenantID(_log, _eventLog);
            _log?.Info("Tenant-ID :: " + TenantID);
            // A missing key gives null, which is replaced by an empty list so that the Contains
            // checks below still work and the provider stays disabled.
            List<string> currentTenantsList = TaConfigurationFile.Instance.ReadList<string>("providers.AppPowerConsumption.tenants") ?? new List<string>();

            // The provider is enabled only by the literal "*" or by an exact, case-sensitive match
            // of the tenant ID; for example, "abc" in the list does not match a tenant ID of
            // "ABC".
            if (!currentTenantsList.Contains("*") && !currentTenantsList.Contains(TenantID))
            {
                _log?.Info("AppPowerConsumption Provider support is not enabled for Tenant.");
                return false;
            }

            // Check if AppPowerConsumption Provider can run on device operating system
            if (OSHelper.GetOsWindows10OrHigher(this, _log) == false)
            {
                // The OS check runs only after the tenant check passes, so ineligible tenants
                // never write this information entry to the event log.
                _log?.Info("Windows 10 or Higher device is not found.");
                _eventLog?.LogWindowsEventInformation("Windows 10 or Higher device is not found.", WindowsEventCodes.PERFORMANCE_APPPOWERCONSUMPTION_INFORMATION);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read AppPowerConsumption Configuration Values for this class
        /// </summary>
        private void ReadAndStoreConfigValues()
        {
            // Each read falls back to its default when the key is absent (null). If a read throws,
            // the values assigned before it stay, the rest keep their earlier values, and
            // ExtractData carries on.
            try
            {
                // Read XPath Configurations
                TotalPowerConsumptionMinValue = TaConfigurationFile.Instance.ReadInt("providers.AppPowerConsumption.TotalPowerConsumptionMinValue") ?? 1;
                TopPayloadPerDateAppNameData = TaConfigurationFile.Instance.ReadInt("providers.AppPowerConsumption.TopPayloadPerDateAppNameData") ?? 10;
                TopPayloadPerDateBrightnessData = TaConfigurationFile.Instance.ReadInt("providers.AppPowerConsumption.TopPayloadPerDateBrightnessData") ?? 5;
                DateTimeStampWiseCollection = TaConfigurationFile.Instance.ReadBool("providers.AppPowerConsumption.DateTimeStampWiseCollection") ?? false;

                _log?.Debug("TotalPowerConsumptionMinValue = " + TotalPowerConsumptionMinValue.ToString());
                _log?.Debug("TopPayloadPerDateAppNameData = " + TopPayloadPerDateAppNameData.ToString());
                _log?.Debug("TopPayloadPerDateBrightnessData = " + TopPayloadPerDateBrightnessData.ToString());
                _log?.Debug("DateTimeStampWiseCollection = " + DateTimeStampWiseCollection.ToString());

            }
            catch (Exception ex)
            {
                _log?.Error("Exception occurred in ReadAndStoreConfigValues(). Exception :: " + ex.Message);
                _eventLog?.LogWindowsEventError("Exception occurred in ReadAndStoreConfigValues().  Exception :: " + ex.Message, WindowsEventCodes.PERFORMANCE_APPPOWERCONSUMPTION_EXCEPTION);
            }
        }


        /// <summary>
        /// Walks the RecentUsageInstance children of ScenarioInstances and keeps battery-only
        /// records inside the date window. For each, it appends one raw record per
        /// PowerEstimationData child that passes the threshold, plus one per
        /// ScreenBrightnessHistogram that yields a level. lastProcessedDateTime is updated as
        /// instances are accepted. Exceptions are logged and rethrown, so ExtractData fails and
        /// skips saving state.
        /// </summary>
        private void ParseAppPowerConsumptionReport(FileInfo appPowerConsumptionReportFile, List<AppPowerConsumptionDataClass> dataclassesList, ref DateTime? lastProcessedDateTime)
        {
            // load the xml report file with XmlDocument
            // select needed nodes using XPath expression language.
            // As <ScenarioInstances> has itself an XMLNameSpace named as 'xmlns="http://schemas.microsoft.com/2004/10/sleepstudy/ses"' 
            // so xpath expression requires usage of XMLNamespaceManager. Otherwise empty nodelist is returned on attempt of selectsinglenode

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(appPowerConsumptionReportFile.FullName);

                // Create the XMLNamespaceManager.
                XmlNode root = doc.DocumentElement;
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                // The prefix is bound to whatever namespace the root element uses, so the XPath
                // query works without hard-coding the URI.
                nsmgr.AddNamespace("ab", root.NamespaceURI);

                // SelectSingleNode returns the first match anywhere in the document, or null when
                // there is none; in that case the HasChildNodes access below throws, and the catch
                // logs and rethrows it.
                XmlNode ScenarioInstancesNode = doc.SelectSingleNode("//ab:ScenarioInstances", nsmgr);


                // When ScenarioInstances has no children, no records are produced;
                // lastProcessedDateTime then stays null, and ExtractData saves yesterday as the
                // state.
                if (ScenarioInstancesNode.HasChildNodes)
                {
                    for (int i = 0; i < ScenarioInstancesNode.ChildNodes.Count; i++)
                    {
                        // A fresh entry is created per child node and is then filled across all of
                        // that instance's power and brightness nodes, which is why
                        // AddRecordIntoDataclassList stores copies rather than this object.
                        AppPowerConsumptionDataClass appPowerConsumptionEntry = new AppPowerConsumptionDataClass();

                        // Only children named RecentUsageInstance are parsed; children with any
                        // other name are skipped.
                        if (ScenarioInstancesNode.ChildNodes[i].Name == "RecentUsageInstance")
                        {
                            String maxBrightnessLevel = "";
                            Int64 maxBrightnessDurationInSec = 0;
                            String strBrightnessDurationInSec = "";

                            XmlAttributeCollection RecentUsageInstanceAttribCollection = ScenarioInstancesNode.ChildNodes[i].Attributes;
                            // Battery = 0
                            // AC =1
                            if (RecentUsageInstanceAttribCollection["Ac"].Value.Equals("1"))
                            {
                                // Instances on AC power are skipped so that only battery usage is
                                // reported; an Ac value other than "1" is treated as battery.
                                continue;
                            }

                            foreach (XmlAttribute RecentUsageInstanceChildAttrib in RecentUsageInstanceAttribCollection)
                            {
                                // Only the LocalTimestamp, Duration and Type attributes change the
                                // entry; other attributes fall through the switch.
                                FillRecentUsageInstance(RecentUsageInstanceChildAttrib, ref appPowerConsumptionEntry);                                
                            }

                            //Ignore records which are not completed for current date i.e Current Date > Report Data
                            if (ValidateDateToBeAdded(appPowerConsumptionEntry.DateTime) == false)
                            {
                                // Rejected instances leave lastProcessedDateTime untouched, so the
                                // saved state only ever advances to accepted records.
                                continue;
                            }
                            

                            // Update new lastProcessedTime
                            if (!string.IsNullOrWhiteSpace(RecentUsageInstanceAttribCollection.GetNamedItem("LocalTimestamp").Value))
                            {
                                // Stored with its full time, unlike entry.DateTime, which may be
                                // cut to midnight. Each accepted instance overwrites it, so the
                                // last one in document order wins. Blank or unparseable stamps
                                // never get this far, because their entry date becomes the current
                                // time and the date check above rejects them.
                                lastProcessedDateTime = Convert.ToDateTime(RecentUsageInstanceAttribCollection.GetNamedItem("LocalTimestamp").Value);
                            }

                            // Each child of the usage instance is compared against both element
                            // names below; any other child is ignored.
                            foreach (XmlNode ScenarioInstanceNode in ScenarioInstancesNode.ChildNodes[i].ChildNodes)
                            {
                                // ==============================================
                                // Parse "SrumData" > "PowerEstimationData"
                                // ==============================================
                                if (ScenarioInstanceNode.Name == "SrumData")
                                {
                                    foreach (XmlNode SrumInstanceNode in ScenarioInstanceNode.ChildNodes)
                                    {
                                        if (SrumInstanceNode.Name == "PowerEstimationData")
                                        {
                                            // Each child of PowerEstimationData is treated as one
                                            // app reading and yields at most one raw record.
                                            foreach (XmlNode PowerEstimationDataNode in SrumInstanceNode.ChildNodes)
                                            {
                                                foreach (XmlAttribute PowerEstimationDataAttribute in PowerEstimationDataNode.Attributes)
                                                {
                                                    FillPowerEstimationData(PowerEstimationDataAttribute, ref appPowerConsumptionEntry);
                                                }


                                                // COMMON FUNCTION - BASED ON THRESHOLD RESTRICT TO STORE DATA TO LIST OBJECT
                                                AddRecordIntoDataclassList(dataclassesList, appPowerConsumptionEntry, null, null);

                                            }
                                        }
                                    }
                                }

                                // ==================================================
                                // Parse "ScreenBrightnessHistogram" > "BrightnessData"
                                // ==================================================
                                if (ScenarioInstanceNode.Name == "ScreenBrightnessHistogram")
                                {                                    
                                    // Picks the single brightness level with the longest
                                    // DurationSec; ties go to the later node because the
                                    // comparison is <=. Example: levels 40 and 60 at 300 s each
                                    // and level 80 at 120 s give level 60 with 300 s.
                                    foreach (XmlNode BrightnessDataNode in ScenarioInstanceNode.ChildNodes)
                                    {
                                        XmlAttributeCollection BrightnessDataNodeCollection = BrightnessDataNode.Attributes;

                                        foreach (XmlAttribute BrightnessDataNodeAttrib in BrightnessDataNodeCollection)
                                        {
                                            if (BrightnessDataNodeAttrib.Name.Equals("DurationSec"))
                                            {
                                                // Int64.Parse throws on empty or non-numeric text,
                                                // which aborts the whole parse through the rethrow
                                                // below.
                                                Int64 newBrightnessDurationInSec = Int64.Parse(BrightnessDataNodeAttrib.Value);
                                                if (maxBrightnessDurationInSec <= newBrightnessDurationInSec)
                                                {
                                                    maxBrightnessLevel = BrightnessDataNodeCollection["Level"].Value;
                                                    maxBrightnessDurationInSec = newBrightnessDurationInSec;
                                                }
                                            }
                                        }
                                    }
                                    
                                    strBrightnessDurationInSec = "";
                                    // The level stays empty only when no child had a DurationSec
                                    // attribute; a histogram whose durations are all 0 still picks
                                    // a level, because 0 <= 0 holds.
                                    if (maxBrightnessLevel.Length != 0)
                                    {
                                        strBrightnessDurationInSec = maxBrightnessDurationInSec.ToString();
                                    }

                                    // App fields are cleared so that this record groups under a
                                    // null AppName in SplitAndAggregateData and is routed to
                                    // brightness aggregation; DateTime, Duration and Type are kept
                                    // from the usage instance.
                                    appPowerConsumptionEntry.AppName = null;
                                    appPowerConsumptionEntry.TotalPowerConsumption = null;
                                    appPowerConsumptionEntry.UserId = null;
                                    appPowerConsumptionEntry.CpuPowerConsumption = null;
                                    appPowerConsumptionEntry.DisplayPowerConsumption = null;
                                    appPowerConsumptionEntry.DiskPowerConsumption = null;
                                    appPowerConsumptionEntry.MbbPowerConsumption = null;
                                    appPowerConsumptionEntry.NetworkPowerConsumption = null;
                                    appPowerConsumptionEntry.SocPowerConsumption = null;
                                    appPowerConsumptionEntry.LossPowerConsumption = null;
                                    appPowerConsumptionEntry.OtherPowerConsumption = null;
                                    appPowerConsumptionEntry.BrightnessLevel = maxBrightnessLevel;
                                    // An empty string converts to 0, so an empty level gets 0
                                    // seconds, and AddRecordIntoDataclassList then drops that
                                    // record.
                                    appPowerConsumptionEntry.BrightnessDurationInSec = ConvertStringToLongInt(strBrightnessDurationInSec);

                                    AddRecordIntoDataclassList(dataclassesList, appPowerConsumptionEntry, maxBrightnessLevel, appPowerConsumptionEntry.BrightnessDurationInSec);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Exception occurred in ParseAppPowerConsumptionReport(). Exception :: " + ex.Message);
                _eventLog?.LogWindowsEventError("Exception occurred in ParseAppPowerConsumptionReport().  Exception :: " + ex.Message, WindowsEventCodes.PERFORMANCE_APPPOWERCONSUMPTION_EXCEPTION);
                // Rethrown after logging so that ExtractData's catch returns false; one failure
                // therefore produces two event log error entries, this one and ExtractData's.
                throw;
            }
        }

        /// <summary>
        /// Stores a copy of the entry unless it fails the filter. App readings, which come with no
        /// brightness level, need a non-null TotalPowerConsumption at or above
        /// TotalPowerConsumptionMinValue. Brightness records with a non-empty level and a null
        /// total bypass the check. Example with a minimum of 1: a total of 0 is dropped and 5 is
        /// kept; level "60" with a null total is kept, while an empty level with a null total is
        /// dropped.
        /// </summary>
        private void AddRecordIntoDataclassList(List<AppPowerConsumptionDataClass> dataclassesList, AppPowerConsumptionDataClass dataClass, String BrightnessLevel, Int64? nBrightnessDurationInSec)
        {
            if ((dataClass.TotalPowerConsumption != null) || string.IsNullOrEmpty(BrightnessLevel))
            { 
                if ((dataClass.TotalPowerConsumption == null) || (dataClass.TotalPowerConsumption < this.TotalPowerConsumptionMinValue))
                {
                    return;
                }                
            }

            // A new object is needed because the caller keeps changing the same entry for later
            // nodes; the level and duration come from the parameters, not from the entry.
            AppPowerConsumptionDataClass newAppPowerConsumptionEntry = new AppPowerConsumptionDataClass
            {
                DateTime = dataClass.DateTime,
                Duration = dataClass.Duration,
                Type = dataClass.Type,
                AppName = dataClass.AppName,
                TotalPowerConsumption = dataClass.TotalPowerConsumption,
                UserId = dataClass.UserId,
                CpuPowerConsumption = dataClass.CpuPowerConsumption,
                DisplayPowerConsumption = dataClass.DisplayPowerConsumption,
                DiskPowerConsumption = dataClass.DiskPowerConsumption,
                MbbPowerConsumption = dataClass.MbbPowerConsumption,
                NetworkPowerConsumption = dataClass.NetworkPowerConsumption,
                SocPowerConsumption = dataClass.SocPowerConsumption,
                LossPowerConsumption = dataClass.LossPowerConsumption,
                OtherPowerConsumption = dataClass.OtherPowerConsumption,
                BrightnessLevel = BrightnessLevel,
                BrightnessDurationInSec  = nBrightnessDurationInSec                         
            };
            dataclassesList.Add(newAppPowerConsumptionEntry);
        }

        /// <summary>
        /// Maps one RecentUsageInstance attribute onto the entry; the entry's type is a class,
        /// since other methods assign properties through foreach variables, so the changes would
        /// reach the caller even without ref.
        /// </summary>
        private void FillRecentUsageInstance(XmlAttribute attribute, ref AppPowerConsumptionDataClass dataClass)
        {
            try
            {
                switch (attribute.Name)
                {
                    case "LocalTimestamp":
                        // A timestamp that fails to parse falls back to the current time, which
                        // ValidateDateToBeAdded then rejects because it is not before today.
                        if (ConvertDateTimeInYYYYmmDD(attribute.Value, out DateTime parsedDate))
                        {
                            dataClass.DateTime = parsedDate;
                        }
                        else
                        {
                            dataClass.DateTime = DateTime.Now;
                        }
                        break;
                    case "Duration":
                        dataClass.Duration = (long)this.GetDurationInSeconds(_log, attribute.Value);
                        break;
                    case "Type":
                        dataClass.Type = attribute.Value;
                        break;
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Exception occurred in FillRecentUsageInstance(). Exception :: " + ex.Message);
                // Rethrown, so one bad attribute abandons the whole report parse.
                throw;
            }
        }


        /// <summary>
        /// Maps one PowerEstimationData attribute onto the entry; numeric fields go through
        /// ConvertStringToLongInt, so blank values become 0 and non-numeric values throw.
        /// </summary>
        private void FillPowerEstimationData(XmlAttribute attribute, ref AppPowerConsumptionDataClass dataClass)
        {
            try
            {
                switch (attribute.Name)
                {
                    case "AppId":
                        // The AppId is kept as is here; UpdateDataclassesForAppNameMapping later
                        // passes it to GetFileDescription, which may replace it.
                        dataClass.AppName = attribute.Value;
                        break;
                    case "TotalPowerConsumption":
                        // A blank total becomes 0 rather than null, so with the default minimum of
                        // 1 the reading is still dropped.
                        dataClass.TotalPowerConsumption = ConvertStringToLongInt(attribute.Value);
                        break;
                    case "UserId":
                        dataClass.UserId = attribute.Value;
                        break;
                    case "CpuPowerConsumption":
                        dataClass.CpuPowerConsumption = ConvertStringToLongInt(attribute.Value);
                        break;
                    case "DisplayPowerConsumption":
                        dataClass.DisplayPowerConsumption = ConvertStringToLongInt(attribute.Value);
                        break;
                    case "DiskPowerConsumption":
                        dataClass.DiskPowerConsumption = ConvertStringToLongInt(attribute.Value);
                        break;
                    case "MbbPowerConsumption":
                        dataClass.MbbPowerConsumption = ConvertStringToLongInt(attribute.Value);
                        break;
                    case "NetworkPowerConsumption":
                        dataClass.NetworkPowerConsumption = ConvertStringToLongInt(attribute.Value);
                        break;
                    case "SocPowerConsumption":
                        dataClass.SocPowerConsumption = ConvertStringToLongInt(attribute.Value);
                        break;
                    case "LossPowerConsumption":
                        dataClass.LossPowerConsumption = ConvertStringToLongInt(attribute.Value);
                        break;
                    case "OtherPowerConsumption":
                        dataClass.OtherPowerConsumption = ConvertStringToLongInt(attribute.Value);
                        break;


                }
            }
            catch (Exception ex)
            {
                _log?.Error("Exception occurred in FillPowerEstimationData(). Exception :: " + ex.Message);
                throw;
            }
        }


        /// <summary>
        /// Null, empty or whitespace text yields 0. Anything Int64.Parse rejects, such as "12.5" or
        /// a value beyond Int64.MaxValue, is logged and rethrown.
        /// </summary>
        private Int64 ConvertStringToLongInt(String value)
        {
            Int64 returnValue = 0;
            try
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    returnValue = Int64.Parse(value);
                }
            }
            catch (Exception ex)
            {
                returnValue = 0;
                _log?.Error("Exception occurred in ConvertStringToLongInt(). Exception :: " + ex.Message);
                throw;
            }

            return returnValue;
        }



        /// <summary>
        /// Accepts a record only if its day is after the last reported day and its timestamp is
        /// before today's midnight. Example: with the last report two days ago, a record from
        /// yesterday at 10:00 passes, one from two days ago fails the first rule, and one from
        /// today at 08:00 fails the second.
        /// </summary>
        private bool ValidateDateToBeAdded(DateTime date)
        {
            //Validate Date must be greater than Last Generated Date
            //Validate Date must be earlier of Today's Date

            bool ret = true;

            if (DateLastReport != null)
            {
                // Only the first check strips the time; the second compares the full value, which
                // gives the same answer, because any time today is at or after DateTodayNow.
                DateTime ParsedDate = new DateTime(date.Year, date.Month, date.Day);
                if (ParsedDate <= DateLastReport)
                {
                    ret = false;
                    return ret;
                }
            }            

            if (date >= this.DateTodayNow)
            {
               ret = false;
            }

            return ret;
        }



        /// <summary>
        /// Parses with Convert.ToDateTime, which follows the current culture, and either keeps the
        /// time or cuts it to midnight depending on DateTimeStampWiseCollection. Blank input
        /// returns true with the current time; only a parse failure returns false, which also
        /// leaves the current time in date.
        /// </summary>
        private bool ConvertDateTimeInYYYYmmDD(String value, out DateTime date)
        {
            bool ret = true;
            date = DateTime.Now;

            if (!String.IsNullOrWhiteSpace(value))
            {
                try
                {
                    // Both branches parse the same way and differ only in the time part, which
                    // later decides how finely records are grouped.
                    if(this.DateTimeStampWiseCollection)
                    {
                        date = Convert.ToDateTime(value);
                    }
                    else
                    {
                        DateTime newdatetime = Convert.ToDateTime(value);
                        date = new DateTime(newdatetime.Year, newdatetime.Month, newdatetime.Day);
                    }
                }
                catch (Exception ex)
                {
                    // Set to FALSE in case only if conversion fails
                    ret = false;
                    // The error is logged but not rethrown; the caller then substitutes the
                    // current time.
                    _log?.Error("Exception occurred in ConvertDateTimeInYYYYmmDD(). Exception :: " + ex.Message);
                }                
            }

            return ret;
        }


        /// <summary>
        /// Groups raw records by DateTime, then within each group separates app readings (non-null
        /// AppName) from brightness records (null AppName) and aggregates each set into
        /// dataclasses. It returns false only if the grouping or copying throws; the two
        /// aggregation methods catch their own errors, and their results are not checked here.
        /// </summary>
        private bool SplitAndAggregateData(List<AppPowerConsumptionDataClass> dataclassesList, List<AppPowerConsumptionDataClass> dataclasses)
        {

            bool retval = true;

            try
            {
                // Loop through Splitted Data on basis of Date
                var groupDataByDate = dataclassesList.GroupBy(x => x.DateTime);
                // With DateTimeStampWiseCollection false, the keys are midnights and each group is
                // one calendar day; with it true, each distinct timestamp forms its own group, and
                // the top-N limits apply per timestamp.
                foreach (var groupDateWise in groupDataByDate)
                {
                    List<AppPowerConsumptionDataClass> SplittedDataPerDateList = new List<AppPowerConsumptionDataClass>();

                    // Prepare List of datewise splitted record        
                    foreach (var dateWiseGrouped in groupDateWise)
                    {
                        // Copies each record of the group field by field into a list that belongs
                        // only to this date group.
                        InsertDataIntoList(SplittedDataPerDateList, dateWiseGrouped.DateTime, dateWiseGrouped.Duration, dateWiseGrouped.Type, dateWiseGrouped.AppName,
                                           dateWiseGrouped.TotalPowerConsumption, dateWiseGrouped.UserId, dateWiseGrouped.CpuPowerConsumption, dateWiseGrouped.DisplayPowerConsumption,
                                           dateWiseGrouped.DiskPowerConsumption, dateWiseGrouped.MbbPowerConsumption, dateWiseGrouped.NetworkPowerConsumption, dateWiseGrouped.SocPowerConsumption,
                                           dateWiseGrouped.LossPowerConsumption, dateWiseGrouped.OtherPowerConsumption, dateWiseGrouped.BrightnessLevel, dateWiseGrouped.BrightnessDurationInSec);
                    }


                    // Create Seperate Group for "AppName" & "ScreenBrightness"
                    List<AppPowerConsumptionDataClass> AppPwrConAppNameList = new List<AppPowerConsumptionDataClass>();
                    List<AppPowerConsumptionDataClass> AppPwrConBrightnessList = new List<AppPowerConsumptionDataClass>();


                    // GroupBy accepts a null key, so all brightness records of the date land in a
                    // single group whose Key is null.
                    var groupDataByAppName = SplittedDataPerDateList.GroupBy(x => x.AppName);

                    foreach (var AppNameGroup in groupDataByAppName)
                    {
                        // App-Name Group Exists
                        if (AppNameGroup.Key != null)
                        {
                            foreach (var item in AppNameGroup)
                            {
                                InsertDataIntoList(AppPwrConAppNameList, item.DateTime, item.Duration, item.Type, item.AppName,
                                                   item.TotalPowerConsumption, item.UserId, item.CpuPowerConsumption, item.DisplayPowerConsumption,
                                                   item.DiskPowerConsumption, item.MbbPowerConsumption, item.NetworkPowerConsumption, item.SocPowerConsumption,
                                                   item.LossPowerConsumption, item.OtherPowerConsumption, item.BrightnessLevel, item.BrightnessDurationInSec);
                            }
                        }
                        else
                        {
                            foreach (var item in AppNameGroup)
                            {
                                InsertDataIntoList(AppPwrConBrightnessList, item.DateTime, item.Duration, item.Type, item.AppName,
                                                   item.TotalPowerConsumption, item.UserId, item.CpuPowerConsumption, item.DisplayPowerConsumption,
                                                   item.DiskPowerConsumption, item.MbbPowerConsumption, item.NetworkPowerConsumption, item.SocPowerConsumption,
                                                   item.LossPowerConsumption, item.OtherPowerConsumption, item.BrightnessLevel, item.BrightnessDurationInSec);
                            }
                        }
                    }

                    // Rows are appended group by group, with a date's app rows before its
                    // brightness rows.
                    AggregationOnAppNameList(AppPwrConAppNameList, dataclasses);
                    AggregationOnBrightnessList(AppPwrConBrightnessList, dataclasses);

                }
            }
            catch (Exception ex)
            {
                _log?.Error("Exception occurred in SplitAndAggregateData(). Exception :: " + ex.Message);
                _eventLog?.LogWindowsEventError("Exception occurred in SplitAndAggregateData().  Exception :: " + ex.Message, WindowsEventCodes.PERFORMANCE_APPPOWERCONSUMPTION_EXCEPTION);
                // Its not a check, immidiate software or data error
                retval = false;
            }
            return retval;        
        }


        /// <summary>
        /// Sums app readings that share date, type, app and user, keeps the
        /// TopPayloadPerDateAppNameData groups with the highest summed total, and appends them.
        /// Example: app A for the same user appears in two usage instances with totals 120 and 80,
        /// giving one row of 200; with a limit of 10 and 14 distinct groups, the 4 lowest are
        /// dropped.
        /// </summary>
        private bool AggregationOnAppNameList(List<AppPowerConsumptionDataClass> AppPwrConAppNameList, List<AppPowerConsumptionDataClass> dataclasses)
        {
            bool retval = true;
            try
            {
                // The query runs lazily, when the foreach enumerates it, and Sum over nullable
                // values skips nulls. Convert.ToInt32 is evaluated immediately and throws for
                // limits outside the int range; both happen inside this try.
                var topPayloadListOnAppName = AppPwrConAppNameList
                                    .GroupBy(dataclass => new { dataclass.DateTime, dataclass.Type, dataclass.AppName, dataclass.UserId })
                                    .Select(AppNameGroup => new
                                    {
                                        AppNameGroup.Key.DateTime,
                                        DurationSum = AppNameGroup.Sum(x => x.Duration),
                                        AppNameGroup.Key.Type,
                                        AppNameGroup.Key.AppName,
                                        TotalPowerConsumptionSum = AppNameGroup.Sum(x => x.TotalPowerConsumption),
                                        AppNameGroup.Key.UserId,
                                        CpuPowerConsumptionSum = AppNameGroup.Sum(x => x.CpuPowerConsumption),
                                        DisplayPowerConsumptionSum = AppNameGroup.Sum(x => x.DisplayPowerConsumption),
                                        DiskPowerConsumptionSum = AppNameGroup.Sum(x => x.DiskPowerConsumption),
                                        MbbPowerConsumptionSum = AppNameGroup.Sum(x => x.MbbPowerConsumption),
                                        NetworkPowerConsumptionSum = AppNameGroup.Sum(x => x.NetworkPowerConsumption),
                                        SocPowerConsumptionSum = AppNameGroup.Sum(x => x.SocPowerConsumption),
                                        LossPowerConsumptionSum = AppNameGroup.Sum(x => x.LossPowerConsumption),
                                        OtherPowerConsumptionSum = AppNameGroup.Sum(x => x.OtherPowerConsumption),
                                    })
                                    .OrderByDescending(AppNameGroup => AppNameGroup.TotalPowerConsumptionSum)
                                    .Take(Convert.ToInt32(this.TopPayloadPerDateAppNameData));


                // Rows are written with null brightness fields, so each output row is either an
                // app row or a brightness row, never both.
                foreach (var rowdata in topPayloadListOnAppName)
                {
                   InsertDataIntoList(dataclasses, rowdata.DateTime, rowdata.DurationSum, rowdata.Type, rowdata.AppName,
                                      rowdata.TotalPowerConsumptionSum, rowdata.UserId, rowdata.CpuPowerConsumptionSum, rowdata.DisplayPowerConsumptionSum,
                                      rowdata.DiskPowerConsumptionSum, rowdata.MbbPowerConsumptionSum, rowdata.NetworkPowerConsumptionSum, rowdata.SocPowerConsumptionSum,
                                      rowdata.LossPowerConsumptionSum, rowdata.OtherPowerConsumptionSum, null, null);
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Exception occurred in AggregationOnAppNameList(). Exception :: " + ex.Message);
                _eventLog?.LogWindowsEventError("Exception occurred in AggregationOnAppNameList().  Exception :: " + ex.Message, WindowsEventCodes.PERFORMANCE_APPPOWERCONSUMPTION_EXCEPTION);
                // Its not a check, immidiate software or data error
                retval = false;
            }
            return retval;
        }


        /// <summary>
        /// Same pattern for brightness: records sharing date, type and level are summed, and the
        /// TopPayloadPerDateBrightnessData groups with the longest total duration are kept.
        /// Example: level 60 with 300 s and 200 s from two instances gives 500 s and ranks above
        /// level 40 with 450 s.
        /// </summary>
        private bool AggregationOnBrightnessList(List<AppPowerConsumptionDataClass> AppPwrConBrightnessList, List<AppPowerConsumptionDataClass> dataclasses)
        {
            bool retval = true;
            try
            {
                // A limit of 0 or less makes Take return no rows, so no brightness data is emitted
                // for the date.
                var topPayloadListOnBrightnessLevel = AppPwrConBrightnessList                                        
                                        .GroupBy(dataclass => new { dataclass.DateTime, dataclass.Type, dataclass.BrightnessLevel })                                                                            
                                        .Select(ScreenBrightnessGroup => new
                                        {
                                            ScreenBrightnessGroup.Key.DateTime,
                                            DurationSum = ScreenBrightnessGroup.Sum(x => x.Duration),
                                            ScreenBrightnessGroup.Key.Type,
                                            ScreenBrightnessGroup.Key.BrightnessLevel,
                                            BrightnessDurationInSecSum = ScreenBrightnessGroup.Sum(x => x.BrightnessDurationInSec),
                                        })
                                        .OrderByDescending(ScreenBrightnessGroup => ScreenBrightnessGroup.BrightnessDurationInSecSum)
                                        .Take((int)this.TopPayloadPerDateBrightnessData);

                foreach (var rowdata in topPayloadListOnBrightnessLevel)
                {
                    // App and power fields are written as null; only the date, summed duration,
                    // type, level and summed brightness seconds carry values.
                    InsertDataIntoList(dataclasses, rowdata.DateTime, rowdata.DurationSum, rowdata.Type, null,
                                       null, null, null, null,
                                       null, null, null, null,
                                       null, null, rowdata.BrightnessLevel, rowdata.BrightnessDurationInSecSum);
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Exception occurred in AggregationOnBrightnessList(). Exception :: " + ex.Message);
                _eventLog?.LogWindowsEventError("Exception occurred in AggregationOnBrightnessList().  Exception :: " + ex.Message, WindowsEventCodes.PERFORMANCE_APPPOWERCONSUMPTION_EXCEPTION);
                // Its not a check, immidiate software or data error
                retval = false;
            }
            return retval;
        }


        /// <summary>
        /// Builds a new record from individual values and appends it, so output rows never share
        /// objects with their source records.
        /// </summary>
        private void InsertDataIntoList(List<AppPowerConsumptionDataClass> AppPwrConList, DateTime DateTime, Int64? Duration, String Type, String AppName,
                                        Int64? TotalPowerConsumption, String UserId, Int64? CpuPowerConsumption, Int64? DisplayPowerConsumption,
                                        Int64? DiskPowerConsumption, Int64? MbbPowerConsumption, Int64? NetworkPowerConsumption, Int64? SocPowerConsumption,
                                        Int64? LossPowerConsumption, Int64? OtherPowerConsumption, String BrightnessLevel, Int64? BrightnessDurationInSec)
        {
            AppPowerConsumptionDataClass newAppPowerConsumptionEntry = new AppPowerConsumptionDataClass();
            newAppPowerConsumptionEntry.DateTime = DateTime;
            newAppPowerConsumptionEntry.Duration = Duration;
            newAppPowerConsumptionEntry.Type = Type;
            newAppPowerConsumptionEntry.AppName = AppName;
            newAppPowerConsumptionEntry.TotalPowerConsumption = TotalPowerConsumption;
            newAppPowerConsumptionEntry.UserId = UserId;
            newAppPowerConsumptionEntry.CpuPowerConsumption = CpuPowerConsumption;
            newAppPowerConsumptionEntry.DisplayPowerConsumption = DisplayPowerConsumption;
            newAppPowerConsumptionEntry.DiskPowerConsumption = DiskPowerConsumption;
            newAppPowerConsumptionEntry.MbbPowerConsumption = MbbPowerConsumption;
            newAppPowerConsumptionEntry.NetworkPowerConsumption = NetworkPowerConsumption;
            newAppPowerConsumptionEntry.SocPowerConsumption = SocPowerConsumption;
            newAppPowerConsumptionEntry.LossPowerConsumption = LossPowerConsumption;
            newAppPowerConsumptionEntry.OtherPowerConsumption = OtherPowerConsumption;
            newAppPowerConsumptionEntry.BrightnessLevel = BrightnessLevel;
            newAppPowerConsumptionEntry.BrightnessDurationInSec = BrightnessDurationInSec;

            AppPwrConList.Add(newAppPowerConsumptionEntry);
        }

        /// <summary>
        /// Replaces each row's AppName with the executable's file description when one is found;
        /// brightness rows carry a null AppName and go through the same lookup. An exception stops
        /// the loop, leaving the remaining rows with their original names.
        /// </summary>
        private bool UpdateDataclassesForAppNameMapping(List<AppPowerConsumptionDataClass> dataclasses)
        {
            bool retval = true;
            try
            {
                foreach (var rowdata in dataclasses)
                {
                    string FileDescriptionFromPath = GetFileDescription(rowdata.AppName);
                    // A result other than String.Empty replaces the name; GetFileDescription
                    // returns String.Empty on a missing file or any failure, and then the AppId
                    // stays.
                    if (FileDescriptionFromPath != String.Empty)
                    {
                        rowdata.AppName = FileDescriptionFromPath;
                    }
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Exception occurred in UpdateDataclassesForAppNameMapping(). Exception :: " + ex.Message);
                _eventLog?.LogWindowsEventError("Exception occurred in UpdateDataclassesForAppNameMapping().  Exception :: " + ex.Message, WindowsEventCodes.PERFORMANCE_APPPOWERCONSUMPTION_EXCEPTION);
            }
            return retval;
        }

        /// <summary>
        /// Turns the stored name into a path with FromDevicePath and, when that file exists,
        /// returns the FileDescription from its version resource. A missing file or any exception
        /// gives String.Empty.
        /// </summary>
        private string GetFileDescription(string filePath)
        {
            string ret = String.Empty;
            try
            {
                string AppPath = filePath.FromDevicePath();
                if (File.Exists(AppPath))
                {
                    var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(AppPath);
                    ret = versionInfo.FileDescription;
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Exception occurred in GetFileDescription(). Exception :: " + ex.Message);
            }
            return ret;
        }
    }
}
