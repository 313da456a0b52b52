using System;

namespace Torrimex.Obdatra.Alarm.Common
{
    /// <summary>
    /// The per-target alarms: AlarmManager.RaiseDynamicAlarm copies these for each target.
    /// </summary>
    public static class AlarmDynamicList
    {
        private static readonly string[] _DynamicAlarmIDs = { "AIS.LostAISObject", "AIS.Proximity", "AIS.DangerousAISObject", "Radar.TargetLost" };

        public static bool IsDynamic(string alarmID)
        {
            return Array.IndexOf(_DynamicAlarmIDs, alarmID) >= 0;
        }
    }
}
