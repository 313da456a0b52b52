using System;
using System.Data;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.Data.GlobalData;

namespace Torrimex.Obdatra.AlarmManagement
{
	/// <summary>
	/// This is the accessor for marking alarms 'Reset' 
	/// </summary>
	[Serializable]
	public class ResetUnacknowledgedAlarmsCacheAccessor : BaseCacheAccessor
	{
		/// <summary>
		/// There are no parameters, because the accessor acts on every triggered row in the log.
		/// </summary>
		public ResetUnacknowledgedAlarmsCacheAccessor()
		{
			// Set the required Dataset Name property.
			_RequiredDataSetName = "Torrimex.Obdatra.Data.GlobalData.AlarmLog";
		}

		/// <summary>
		/// Stop an alarm from running by updating its State to Reset
		/// </summary>
		/// <param name="dataSet">The Alarm Log</param>
		/// <returns>Returns no value.</returns>
		public override object AccessCache(DataSet dataSet)
		{
			// Get the Alarm Log.
			AlarmLog aLog = dataSet as AlarmLog;

			// Find all the unacknowledged alarms.
			AlarmLog.AlarmEventLogRow[] aRows = ((aLog.Tables[0].Select("AlarmState = 'Triggered'")) as AlarmLog.AlarmEventLogRow[]);

			// Mark each alarm as reset.
			foreach (AlarmLog.AlarmEventLogRow row in aRows)
			{
				// Every row still 'Triggered' is reset in one pass, whatever its AlarmId. Rows
				// already Acknowledged or Monitoring keep their state.
				row["AlarmState"] = "Reset";
                // The cleared time is taken from local time, not UTC, so it matches the other
                // accessors that stamp this column.
                row["AlarmClearedDateTime"] = DateTime.Now;
			}

			// Return nothing.
			return null;
		}
	}
}
