/*
 * Filters trace lines by severity against one threshold read from the TraceLevel appSetting; each
 * instance labels its lines with its category and the level.
 */
using System;
using System.Configuration;
using System.Diagnostics;

namespace Torrimex.Obdatra.Logging
{
    /// <summary>
    /// Writes to System.Diagnostics.Trace the lines at or under the appSetting TraceLevel.
    /// </summary>
    public class TraceLogFilter
    {
        /// <summary>
        /// Parsed once per process; a missing or unknown setting makes Enum.Parse throw during
        /// static initialisation.
        /// </summary>
        private static readonly TraceLevel _Threshold = (TraceLevel)Enum.Parse(typeof(TraceLevel), ConfigurationManager.AppSettings["TraceLevel"]);

        private static readonly TraceLogFilter _Default = new TraceLogFilter("Default");

        private readonly string _Category;

        public TraceLogFilter(string category)
        {
            _Category = category;
        }

        public static TraceLogFilter Default
        {
            get { return _Default; }
        }

        public void WriteLine(TraceLevel level, string format, params object[] args)
        {
            // Lower TraceLevel values are more severe: with threshold Warning, Error passes and
            // Info doesn't.
            if (level <= _Threshold)
            {
                Trace.WriteLine(string.Format(format, args), _Category + " " + level);
            }
        }
    }
}
