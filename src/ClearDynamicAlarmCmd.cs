/*
 * Serializable queued command that, when AppSettingsHelper.AlarmManagerOn is set, asks
 * AlarmManager to clear the dynamic alarm for the stored alarm ID and target ID; Execute returns
 * null.
 */
using Torrimex.Obdatra.CommandQueue;
using Torrimex.Obdatra.Common;

namespace Torrimex.Obdatra.AlarmManagement
{
	[System.Serializable]
	public class ClearDynamicAlarmCmd : ICommand
	{
		string _AlarmID = string.Empty;

		string _TargetID = string.Empty;

		public ClearDynamicAlarmCmd(string alarmID, string targetId)
		{
			_AlarmID = alarmID;
			_TargetID = targetId;
		}

		#region ICommand Members

		public object Execute()
		{
			if (AppSettingsHelper.AlarmManagerOn)
			{
				AlarmManager.Instance.ClearDynamicAlarm(_AlarmID, _TargetID);
			}
			return null;
		}
		#endregion
	}
}
