using System;
using System.Windows.Media;

namespace MelroRiaMCEChannelCfg
{
    class Constants
    {
        // Color codes for the tuners
        public static Color Tuner1Color = Colors.Red;
        public static Color Tuner2Color = Colors.Blue;
        public static Color Tuner3Color = Colors.Green;
        public static Color Tuner4Color = Colors.Yellow;

        // GroupBox header texts
        public const string AllGroup = "All";
        public const string OldGroup = "Old";
        public const string NewGroup = "New";
        public const string ChangeGroup = "Changed";
        public const string DelGroup = "Deleted";

        // The number of seconds for EPG background scan  
        public const int EPGEnableBackgroundScan = 12 * 60 * 60;
        /// <summary>
        /// The enable value is 12 * 60 * 60 = 43200 seconds, twelve hours; -1 switches the scan
        /// off.
        /// </summary>
        public const int EPGDisableBackgroundScan = -1;

        // If channel number == SystemChannelNumber, then channel is a system channel
        // and shouldn't be visible in MCE EPG
        public const int SystemChannelNumber = -1;

        // Registry value name of the MCE EPG scan period
        public const string MCEEPGScanPeriodName = "MCEEPGScanPeriod";

        // Progress dialog step texts
        public const string ProgressStep1 = "Collecting information about MelroRia channels...";
        public const string ProgressStep2 = "Synchronizing MelroRia channels. Please wait...";

        /// <summary>
        /// Name of the combined lineup that ServiceMapper builds from every service.
        /// </summary>
        public const string AllLineup = "All";

        /// <summary>
        /// Zero-based indexes for the four tuners.
        /// </summary>
        public const int Tuner1 = 0;
        public const int Tuner2 = 1;
        public const int Tuner3 = 2;
        public const int Tuner4 = 3;

        /// <summary>
        /// Private so the class is never instantiated; all members are static.
        /// </summary>
        private Constants()
        {
        }
    }
}
