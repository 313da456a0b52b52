using Torrimex.Obdatra.CommandQueue;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Alarm.Common;

namespace Torrimex.Obdatra.AlarmManagement
{
	[System.Serializable]
	public class ClearAlarmCmd : ICommand
	{
        string _AlarmID = string.Empty;

		public ClearAlarmCmd(string alarmID)
		{
			_AlarmID = alarmID;
		}

		#region ICommand Members

		public object Execute()
		{
			if (AppSettingsHelper.AlarmManagerOn)
			{
				// Alarms on the dynamic list are cleared as dynamic alarms with an empty target
				// id, which names the template alarm itself; its per-target copies stay.
				if (AlarmDynamicList.IsDynamic(_AlarmID))
				{
					AlarmManager.Instance.ClearDynamicAlarm(_AlarmID, string.Empty);
				}
				else
				{
					AlarmManager.Instance.ClearAlarm(_AlarmID);
				}
			}
			return null;
		}
		#endregion
	}
}
