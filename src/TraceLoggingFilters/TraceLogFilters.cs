using Torrimex.Obdatra.Logging;

namespace Torrimex.Obdatra.TraceLoggingFilters
{
    /// <summary>
    /// The trace filters of the server's parts.
    /// </summary>
    public static class TraceLogFilters
    {
        public static readonly TraceLogFilter Alarm = new TraceLogFilter("Alarm");
    }
}
