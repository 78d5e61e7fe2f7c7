using System;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.AppPowerConsumption
{
    /// <summary>
    /// Battery power drawn by one app, or the screen brightness kept longest, on one day
    /// </summary>
    public class AppPowerConsumptionDataClass
    {
        /// <summary>
        /// Gets or sets the day (or time stamp) of the usage.
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Gets or sets the duration of the usage in seconds.
        /// </summary>
        public long? Duration { get; set; }

        /// <summary>
        /// Gets or sets the type of the usage instance.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the app's name, null for a brightness entry.
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// Gets or sets the total power consumption.
        /// </summary>
        public long? TotalPowerConsumption { get; set; }

        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the CPU power consumption.
        /// </summary>
        public long? CpuPowerConsumption { get; set; }

        /// <summary>
        /// Gets or sets the display power consumption.
        /// </summary>
        public long? DisplayPowerConsumption { get; set; }

        /// <summary>
        /// Gets or sets the disk power consumption.
        /// </summary>
        public long? DiskPowerConsumption { get; set; }

        /// <summary>
        /// Gets or sets the mobile broadband power consumption.
        /// </summary>
        public long? MbbPowerConsumption { get; set; }

        /// <summary>
        /// Gets or sets the network power consumption.
        /// </summary>
        public long? NetworkPowerConsumption { get; set; }

        /// <summary>
        /// Gets or sets the system on chip power consumption.
        /// </summary>
        public long? SocPowerConsumption { get; set; }

        /// <summary>
        /// Gets or sets the loss power consumption.
        /// </summary>
        public long? LossPowerConsumption { get; set; }

        /// <summary>
        /// Gets or sets the other power consumption.
        /// </summary>
        public long? OtherPowerConsumption { get; set; }

        /// <summary>
        /// Gets or sets the screen brightness level, null for an app entry.
        /// </summary>
        public string BrightnessLevel { get; set; }

        /// <summary>
        /// Gets or sets the seconds the brightness level was kept.
        /// </summary>
        public long? BrightnessDurationInSec { get; set; }
    }
}
