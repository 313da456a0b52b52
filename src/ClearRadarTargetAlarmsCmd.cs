using System;

using Torrimex.Obdatra.CommandQueue;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Alarm.Common;

namespace Torrimex.Obdatra.AlarmManagement
{
	/// <summary>
	/// Clears target-based radar alarms.
	/// </summary>
	[Serializable]
	public class ClearRadarTargetAlarmsCmd : ICommand
	{
		// This holds the radar target's ID; the field keeps its name for the command's
		// serialized form.
		string _AlarmID;
		public ClearRadarTargetAlarmsCmd(string targetId)
		{
			_AlarmID = targetId;
		}

		#region ICommand Members

		public object Execute()
		{
			// This call runs even when the alarm manager is switched off in the app settings.
			AlarmManager.Instance.ClearRadarTargetAlarms(_AlarmID);
			return null;
		}
		#endregion
	}
}
