using System;
using System.Diagnostics;

using Torrimex.Obdatra.Logging;

namespace Torrimex.Toolkit.ExceptionManagement
{
    public static class ExceptionManager
    {
        /// <summary>
        /// Traces the exception as an error.
        /// </summary>
        public static void Publish(Exception exception)
        {
            TraceLogFilter.Default.WriteLine(TraceLevel.Error, "{0}", exception);
        }
    }
}
