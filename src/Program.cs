using System;
using System.Diagnostics;

namespace Torrimex.Obdatra.AlarmManagement
{
    /// <summary>
    /// Starts the alarm service, hands the console to the stand-in for the instruments and the
    /// client apps, and shuts the service down when the input ends.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener(true));
            AlarmManager.Instance.Start();
            new ConsoleStandIn(Console.In, Console.Out).Run();
            AlarmManager.Instance.Shutdown();
        }
    }
}
