using System;
using System.Configuration;
using System.IO;

namespace Torrimex.Obdatra.Common
{
    /// <summary>
    /// Reads the server's settings from the appSettings of the program's configuration file.
    /// </summary>
    public static class AppSettingsHelper
    {
        public static FixQualitySource FixQualitySource
        {
            get { return (FixQualitySource)Enum.Parse(typeof(FixQualitySource), ConfigurationManager.AppSettings["FixQualitySource"]); }
        }

        public static bool UseAIS
        {
            get { return bool.Parse(ConfigurationManager.AppSettings["UseAIS"]); }
        }

        public static bool AlarmManagerOn
        {
            get { return bool.Parse(ConfigurationManager.AppSettings["AlarmManagerOn"]); }
        }

        /// <summary>
        /// The folder of the data files, relative to the program's folder.
        /// </summary>
        public static string DataFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, ConfigurationManager.AppSettings["DataFolder"]); }
        }
    }
}
