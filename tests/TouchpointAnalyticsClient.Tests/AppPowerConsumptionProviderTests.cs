/*
 * Tests run the AppPowerConsumption provider end to end and check the data classes it hands to
 * this class, which is its collector. Each test writes a powercfg-style XML report into a fresh
 * temporary folder, points the stubs at it through environment variables, then calls Run, which
 * builds a new provider on the same provider folder. Because of that shared folder,
 * ReportGenerated.dat and the state file carry over between runs within one test. Expected rows
 * are compared as JSON, since the data class has no equality of its own.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.AppPowerConsumption;
using IXVEVO.TouchpointAnalyticsClient.Providers.AppPowerConsumption;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    /// <summary>
    /// Runs the provider as Program joins it, on the stubs' cmd.exe and powercfg and a report the test writes.
    /// One class, so that these tests, which set the process environment, never run in parallel.
    /// </summary>
    public class AppPowerConsumptionProviderTests : IDisposable, IDataClassCollector
    {
        private static readonly string StubsFolder = FindStubsFolder();
        private static readonly string AppAssembly = typeof(Provider).Assembly.Location;
        /// <summary>
        /// The kind is set to Unspecified so expected rows serialize without a UTC offset, as
        /// timestamps parsed from the report's LocalTimestamp do; a Local kind would add one and
        /// the JSON comparison would fail.
        /// </summary>
        private static readonly DateTime Today = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified);
        private const string Explorer = @"\Device\HarddiskVolume3\Windows\explorer.exe";

        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly List<object> _collected = new List<object>();

        public AppPowerConsumptionProviderTests()
        {
            // The stubs folder goes first on PATH, so the stubs' cmd.exe is the one found; Dispose
            // strips that same prefix again.
            Environment.SetEnvironmentVariable("PATH", StubsFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("POWERCFG_SOURCE", Path.Combine(_folder, "report.xml"));
            // Cleared so that only the Theory case that sets a version gets an old Windows.
            Environment.SetEnvironmentVariable("WINDOWS_VERSION", null);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH").Replace(StubsFolder + Path.PathSeparator, ""));
            Directory.Delete(_folder, true);
        }

        void IDataClassCollector.Collect(object dataClass) => _collected.Add(dataClass);

        private string ProviderFolder => Path.Combine(_folder, "AppPowerConsumption");

        [Fact]
        public void CollectsPerDaySumsOfKeptAppsAndLongestBrightnessOfBatteryDays()
        {
            // Traced expectations: on day1 Explorer appears in both battery instances, so its row
            // sums durations 3600 + 1800 = 5400 and totals 500 + 250 = 750, with CPU 752. The
            // assembly's own path appears only at 9h, so its row gets 3600 seconds under the name
            // TouchpointAnalyticsClient. idle.exe has 0 power and yields no row. Brightness 70 is
            // held 3000 + 1500 = 4500 seconds, the longest. The day2 10h instance is on AC (Ac=1)
            // and is left out, and today's instance yields nothing.
            DateTime day1 = Today.AddDays(-3), day2 = Today.AddDays(-2);
            WriteReport(
                Instance(day1.AddHours(9), 3600, 0, App(Explorer, 500) + App(AppAssembly, 200) + App("idle.exe", 0), Brightness("40", 600) + Brightness("70", 3000)),
                Instance(day1.AddHours(14), 1800, 0, App(Explorer, 250), Brightness("70", 1500) + Brightness("100", 300)),
                Instance(day2.AddHours(10), 7200, 1, App("charger.exe", 900), Brightness("50", 7000)),
                Instance(day2.AddHours(18), 3600, 0, App(AppAssembly, 400), Brightness("30", 3600)),
                Instance(Today, 3600, 0, App("today.exe", 700), Brightness("20", 3600)));

            Run();

            Assert.Equal(new[]
            {
                AppRow(day1, 5400, Explorer, 500, 250),
                AppRow(day1, 3600, "TouchpointAnalyticsClient", 200),
                BrightnessRow(day1, 5400, "70", 4500),
                AppRow(day2, 3600, "TouchpointAnalyticsClient", 400),
                BrightnessRow(day2, 3600, "30", 3600),
            }.Select(Json), _collected.Select(Json));
        }

        [Fact]
        public void CollectsOnlyWhatNeitherReportGeneratedDatNorTheStateFileHolds()
        {
            // The first run collects three rows: the app and brightness rows of day -2, plus
            // yesterday's app row, which has an empty histogram. The second run, with an empty
            // state file, proves the .dat timestamp alone filters everything. The third run,
            // without the .dat, proves the state file alone does.
            DateTime lastTimestamp = Today.AddDays(-1).AddHours(18);
            WriteReport(
                Instance(Today.AddDays(-2), 3600, 0, App(Explorer, 500), Brightness("70", 3000)),
                Instance(lastTimestamp, 3600, 0, App(Explorer, 300), ""));
            Run();
            Assert.Equal(3, _collected.Count);
            Assert.Equal(lastTimestamp, DateTime.Parse(File.ReadAllText(Path.Combine(ProviderFolder, "ReportGenerated.dat"))));

            _collected.Clear();
            Run(stateFileName: "fresh.state");
            Assert.Empty(_collected);

            File.Delete(Path.Combine(ProviderFolder, "ReportGenerated.dat"));
            Run();
            Assert.Empty(_collected);
        }

        [Fact]
        public void CollectsNothingAndKeepsNoDateWhenTheReportCannotBeParsed()
        {
            // The second BrightnessData lacks Level. The test expects the whole report to be
            // dropped, including the first instance, and no date to be stored.
            WriteReport(
                Instance(Today.AddDays(-2), 3600, 0, App(Explorer, 500), Brightness("70", 3000)),
                Instance(Today.AddDays(-1), 3600, 0, App(Explorer, 300), "<BrightnessData DurationSec=\"3000\"/>"));

            Run();

            Assert.Empty(_collected);
            Assert.False(File.Exists(Path.Combine(ProviderFolder, "ReportGenerated.dat")));
        }

        [Fact]
        public void KeepsTheTenAppsWithMostPowerAndTheFiveBrightnessLevelsHeldLongestPerDay()
        {
            DateTime day = Today.AddDays(-1);
            // Instance i lasts 600 seconds and holds brightness level i for i * 100 seconds. Only
            // instance 1 lists 11 apps, with power 10 to 110. The test expects app11 down to app2,
            // dropping app1, which has the least power. It also expects level6 down to level2,
            // dropping level1, held 100 seconds.
            WriteReport(Enumerable.Range(1, 6).Select(i => Instance(day.AddHours(i), 600, 0,
                i == 1 ? string.Concat(Enumerable.Range(1, 11).Select(app => App("app" + app, app * 10))) : "",
                Brightness("level" + i, i * 100))).ToArray());

            Run();

            List<AppPowerConsumptionDataClass> collected = _collected.Cast<AppPowerConsumptionDataClass>().ToList();
            Assert.Equal(Enumerable.Range(2, 10).Reverse().Select(app => "app" + app), collected.Where(c => c.AppName != null).Select(c => c.AppName));
            Assert.Equal(Enumerable.Range(2, 5).Reverse().Select(i => "level" + i), collected.Where(c => c.AppName == null).Select(c => c.BrightnessLevel));
        }

        [Theory]
        [InlineData(false, null)]
        [InlineData(true, "6.3.9600")]
        public void CollectsNothingWhenPowercfgFailsOrWindowsIsOlderThan10(bool reportSourceSet, string windowsVersion)
        {
            WriteReport(Instance(Today.AddDays(-1), 3600, 0, App(Explorer, 500), Brightness("70", 3000)));
            // With no report source the stub powercfg is meant to fail. The Theory case keeps the
            // source but reports 6.3.9600, whose major version 6 is below 10. In both cases no
            // report file and no date may remain.
            Environment.SetEnvironmentVariable("POWERCFG_SOURCE", reportSourceSet ? Environment.GetEnvironmentVariable("POWERCFG_SOURCE") : null);
            Environment.SetEnvironmentVariable("WINDOWS_VERSION", windowsVersion);

            Run();

            Assert.Empty(_collected);
            Assert.False(File.Exists(Path.Combine(ProviderFolder, "ReportGenerated.dat")));
            Assert.False(File.Exists(Path.Combine(ProviderFolder, "AppPowerConsumptionReport.xml")));
        }

        private void Run(string stateFileName = "AppPowerConsumption.state")
        {
            AppPowerConsumptionProvider provider = new AppPowerConsumptionProvider { AdditionalDataFolder = ProviderFolder };
            provider.CollectNewDataClasses(new ProviderStateFile(Path.Combine(_folder, stateFileName)), this);
        }

        private void WriteReport(params string[] instances)
        {
            File.WriteAllText(Path.Combine(_folder, "report.xml"),
                "<PowerReport xmlns=\"http://schemas.microsoft.com/2004/10/sleepstudy/ses\"><ScenarioInstances>" + string.Concat(instances) + "</ScenarioInstances></PowerReport>");
        }

        private static string Instance(DateTime localTimestamp, long seconds, int ac, string apps, string brightness) =>
            $"<RecentUsageInstance LocalTimestamp=\"{localTimestamp:s}\" Duration=\"{seconds * TimeSpan.TicksPerSecond}\" Type=\"Active\" Ac=\"{ac}\">" +
            $"<SrumData><PowerEstimationData>{apps}</PowerEstimationData></SrumData><ScreenBrightnessHistogram>{brightness}</ScreenBrightnessHistogram></RecentUsageInstance>";

        /// <summary>An app entry whose power figures, CPU to other, are total + 1 to total + 8.</summary>
        private static string App(string appId, long total) =>
            $"<Entry AppId=\"{appId}\" UserId=\"S-1-5-21-1\" TotalPowerConsumption=\"{total}\" CpuPowerConsumption=\"{total + 1}\" DisplayPowerConsumption=\"{total + 2}\" DiskPowerConsumption=\"{total + 3}\" " +
            $"MbbPowerConsumption=\"{total + 4}\" NetworkPowerConsumption=\"{total + 5}\" SocPowerConsumption=\"{total + 6}\" LossPowerConsumption=\"{total + 7}\" OtherPowerConsumption=\"{total + 8}\"/>";

        private static string Brightness(string level, long seconds) => $"<BrightnessData Level=\"{level}\" DurationSec=\"{seconds}\"/>";

        private static AppPowerConsumptionDataClass AppRow(DateTime day, long seconds, string appName, params long[] totals)
        {
            // Each entry's figure at a given offset is its total + offset, so a sum over n entries
            // is the sum of the totals + offset * n. For example, 500 and 250 at offset 1 give 750
            // + 2 = 752.
            long Sum(int offset) => totals.Sum() + offset * totals.Length;
            return new AppPowerConsumptionDataClass
            {
                DateTime = day, Duration = seconds, Type = "Active", AppName = appName, UserId = "S-1-5-21-1", TotalPowerConsumption = Sum(0),
                CpuPowerConsumption = Sum(1), DisplayPowerConsumption = Sum(2), DiskPowerConsumption = Sum(3), MbbPowerConsumption = Sum(4),
                NetworkPowerConsumption = Sum(5), SocPowerConsumption = Sum(6), LossPowerConsumption = Sum(7), OtherPowerConsumption = Sum(8)
            };
        }

        private static AppPowerConsumptionDataClass BrightnessRow(DateTime day, long seconds, string level, long levelSeconds) =>
            new AppPowerConsumptionDataClass { DateTime = day, Duration = seconds, Type = "Active", BrightnessLevel = level, BrightnessDurationInSec = levelSeconds };

        private static string Json(object dataClass) => JsonSerializer.Serialize(dataClass);

        /// <summary>
        /// Walks up from the test binaries' folder to the first ancestor that has stubs/cmd.exe.
        /// </summary>
        private static string FindStubsFolder()
        {
            DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "stubs", "cmd.exe")))
            {
                folder = folder.Parent;
            }
            return Path.Combine(folder.FullName, "stubs");
        }
    }
}
