using System;
using System.Data;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.Data.GlobalData;

namespace Torrimex.Obdatra.AlarmManagement
{
	/// <summary>
	/// This is the accessor for marking the specified alarm 'Acknowledged' 
	/// </summary>
	[Serializable]
	public class AcknowledgeAlarmCacheAccessor : BaseCacheAccessor
	{
		/// <summary>
		/// This is matched against the AlarmId column, so only triggered rows with this exact ID
		/// are affected.
		/// </summary>
		private string _alarmID;
		

		/// <summary>
		/// Any single quote in the ID is doubled when the filter is built. For example, O'Brien
		/// becomes 'O''Brien' in the expression.
		/// </summary>
		public AcknowledgeAlarmCacheAccessor(string alarmID)
		{
			// Set alarm ID
			_alarmID = alarmID;
			// Set the required Dataset Name property.
			_RequiredDataSetName = "Torrimex.Obdatra.Data.GlobalData.AlarmLog";
		}

		/// <summary>
		/// Acknowledge an alarm by updating its State to Monitoring
		/// </summary>
		/// <param name="dataSet">The Alarm Log</param>
		/// <returns>Returns no value.</returns>
		public override object AccessCache(DataSet dataSet)
		{
			// Get the Alarm Log.
			AlarmLog aLog = dataSet as AlarmLog;

			// Select command text
			string selectCmd = string.Format("AlarmState = 'Triggered' and AlarmId = '{0}'", _alarmID == null ? null : _alarmID.Replace("'", "''"));

			// Find all the triggered alarms with passed in ID.
			AlarmLog.AlarmEventLogRow[] aRows = ((aLog.Tables[0].Select(selectCmd)) as AlarmLog.AlarmEventLogRow[]);

			// Mark each alarm as monitoring again.
			foreach (AlarmLog.AlarmEventLogRow row in aRows)
			{
				// Acknowledging returns the row to 'Monitoring'. It does not set it to
				// 'Acknowledged', so any later search for 'Triggered' no longer finds it.
				row["AlarmState"] = "Monitoring";
                // Acknowledging stamps the same cleared time column as a reset does.
                row["AlarmClearedDateTime"] = DateTime.Now;
			}

			// Return nothing.
			return null;
		}
	}
}
