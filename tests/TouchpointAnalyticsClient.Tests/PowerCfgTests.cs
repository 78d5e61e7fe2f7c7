/*
 * Tests that a power-configuration extractor, given a state file holding a past date, reports how
 * many days to cover.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.PowerCfg;
using IXVEVO.TouchpointAnalyticsClient.Providers.AppPowerConsumption;
using System;
using System.IO;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class PowerCfgTests
    {
        [Theory]
        [InlineData(null, true, 3)]
        [InlineData(5, true, 5)]
        [InlineData(40, true, 28)]
        [InlineData(0, false, null)]
        public void CalculateDurationInDaysCoversTheDaysSinceTheStoredDate(int? storedDaysAgo, bool expected, int? expectedDays)
        {
            IPowerCfg powerCfg = new AppPowerConsumptionDataExtractor(null, null, Path.GetTempPath());
            FileInfo datFile = new FileInfo(Path.GetTempFileName());
            // Deleting the new temp file leaves a unique path with no file, so the null case
            // starts with no stored state.
            datFile.Delete();
            if (storedDaysAgo != null)
            {
                powerCfg.SaveStateInDatFile(null, datFile, DateTime.Now.AddDays(-storedDaysAgo.Value));
            }

            Assert.Equal(expected, powerCfg.CalculateDurationInDays(null, datFile, out int days));
            if (expected)
            {
                Assert.Equal(expectedDays, days);
            }
            datFile.Delete();
        }
    }
}
