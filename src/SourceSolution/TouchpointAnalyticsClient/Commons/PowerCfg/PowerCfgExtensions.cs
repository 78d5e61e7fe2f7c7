using IXVEVO.TouchpointAnalyticsClient.Commons.Helpers.Process;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using System;
using System.Globalization;
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.PowerCfg
{
    /// <summary>
    /// Makes powercfg reports and keeps the date of the last one in a .dat file
    /// </summary>
    public static class PowerCfgExtensions
    {
        /// <summary>
        /// The most days powercfg's system power report covers.
        /// </summary>
        private const int MAX_DURATION_DAYS = 28;

        /// <summary>
        /// The days powercfg's system power report covers by default.
        /// </summary>
        private const int DEFAULT_DURATION_DAYS = 3;

        /// <summary>
        /// Gets the date stored in the .dat file.
        /// </summary>
        /// <param name="powerCfg">The report maker.</param>
        /// <param name="log">The log.</param>
        /// <param name="datFile">The .dat file.</param>
        /// <param name="date">The stored date.</param>
        /// <returns>False when the file is missing or unreadable.</returns>
        public static bool GetLastCollectionDate(this IPowerCfg powerCfg, ILog log, FileInfo datFile, out DateTime? date)
        {
            date = null;
            try
            {
                if (!File.Exists(datFile.FullName))
                {
                    return false;
                }
                date = DateTime.Parse(File.ReadAllText(datFile.FullName).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return true;
            }
            catch (Exception ex)
            {
                log?.Error("Exception occurred in GetLastCollectionDate(). Exception :: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Calculates the days the next report covers: from the stored date to today, at most 28; 3 when no date is stored yet.
        /// </summary>
        /// <param name="powerCfg">The report maker.</param>
        /// <param name="log">The log.</param>
        /// <param name="datFile">The .dat file.</param>
        /// <param name="durationInDays">The days.</param>
        /// <returns>False when the stored date is not before today.</returns>
        public static bool CalculateDurationInDays(this IPowerCfg powerCfg, ILog log, FileInfo datFile, out int durationInDays)
        {
            durationInDays = DEFAULT_DURATION_DAYS;
            if (!powerCfg.GetLastCollectionDate(log, datFile, out DateTime? date))
            {
                return true;
            }

            int days = (DateTime.Today - date.Value.Date).Days;
            if (days <= 0)
            {
                log?.Info("The last report covers today already.");
                return false;
            }
            durationInDays = Math.Min(days, MAX_DURATION_DAYS);
            return true;
        }

        /// <summary>
        /// Runs cmd.exe with a command line that makes a report.
        /// </summary>
        /// <param name="powerCfg">The report maker.</param>
        /// <param name="log">The log.</param>
        /// <param name="cmdLine">The argument line of cmd.exe.</param>
        /// <returns>True when it exits 0.</returns>
        public static bool CreateReport(this IPowerCfg powerCfg, ILog log, string cmdLine)
        {
            try
            {
                int exitCode = ProcessHelper.RunCmd(cmdLine, out string output);
                log?.Debug($"cmd.exe {cmdLine} :: exit code {exitCode} :: {output.Trim()}");
                return exitCode == 0;
            }
            catch (Exception ex)
            {
                log?.Error("Exception occurred in CreateReport(). Exception :: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Stores a date in the .dat file.
        /// </summary>
        /// <param name="powerCfg">The report maker.</param>
        /// <param name="log">The log.</param>
        /// <param name="datFile">The .dat file.</param>
        /// <param name="date">The date.</param>
        /// <returns>True when written.</returns>
        public static bool SaveStateInDatFile(this IPowerCfg powerCfg, ILog log, FileInfo datFile, DateTime date)
        {
            try
            {
                File.WriteAllText(datFile.FullName, date.ToString("o", CultureInfo.InvariantCulture));
                return true;
            }
            catch (Exception ex)
            {
                log?.Error("Exception occurred in SaveStateInDatFile(). Exception :: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Converts a report's duration in 100-nanosecond ticks to seconds.
        /// </summary>
        /// <param name="powerCfg">The report maker.</param>
        /// <param name="log">The log.</param>
        /// <param name="ticks">The duration in ticks.</param>
        /// <returns>The seconds, 0 when it is not a number.</returns>
        public static double GetDurationInSeconds(this IPowerCfg powerCfg, ILog log, string ticks)
        {
            if (double.TryParse(ticks, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                return value / TimeSpan.TicksPerSecond;
            }
            log?.Error("Duration is not a number :: " + ticks);
            return 0;
        }
    }
}
