using System;
using System.Data;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.Data.GlobalData;

namespace Torrimex.Obdatra.AlarmManagement
{
	/// <summary>
	/// A cache accessor for checking whether an alarm with certain values is triggered.
	/// </summary>
	[Serializable]
	public class CheckIfAlarmWithParametersIsTriggeredCacheAccessor : BaseCacheAccessor
	{
		private string _AlarmId;
        /// <summary>
        /// This is inserted into the filter exactly as given, without quotes or escaping. The
        /// caller must pass a complete expression operand, including any quotes it needs.
        /// </summary>
        private string _AlarmValues;

		/// <summary>
		/// Create an instance of this class.
		/// </summary>
		/// <param name="alarmId">The alarm ID used for selecting rows.</param>
		/// <param name="parameters">The alarm values used for selecting rows.</param>
		public CheckIfAlarmWithParametersIsTriggeredCacheAccessor(string alarmId, string parameters)
		{
			// Set the required Dataset Name. This is the name used by the Data Broker for identifying the holder of the data
			// that this class needs to access.
			_RequiredDataSetName = "Torrimex.Obdatra.Data.GlobalData.AlarmLog";
			// Unlike the values, the ID has its single quotes doubled later, when the filter is
			// built.
			_AlarmId = alarmId;
            _AlarmValues = parameters;
		}

		/// <summary>
		/// Check whether a triggered alarm with the specified ID and values exists.
		/// </summary>
		/// <param name="dataSet">The Alarm Log dataset</param>
		/// <returns>True if such an alarm is triggered, otherwise false.</returns>
		public override object AccessCache(DataSet dataSet)
		{
			// Get the Alarm Log.
			AlarmLog aLog = dataSet as AlarmLog;

			// return alarms that match state.
            string selectCmd = string.Format("AlarmState = '{0}' and AlarmId = '{1}' and AlarmValues = {2}", 
                                                                                        "Triggered", 
                                                                                        _AlarmId == null ? null : _AlarmId.Replace("'", "''"),
                                                                                        _AlarmValues); 
			// Only rows that are still 'Triggered' can match. Acknowledged or reset entries with
			// the same ID and values give false.
			AlarmLog.AlarmEventLogRow[] rows = ((aLog.Tables[0].Select(selectCmd)) as AlarmLog.AlarmEventLogRow[]);
            // A null result from the cast is treated the same as no matching rows. In both cases
            // the method returns false.
            if (rows != null && rows.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
		}		
	}
}
