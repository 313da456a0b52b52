using System;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.CommandQueue;
using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.ChannelManager;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.EventMediator;

namespace Torrimex.Obdatra.AlarmManagement
{
	/// <summary>
	/// Represents a generic Alarm Command
	/// </summary>
    [Serializable]
    public abstract class BaseAlarmCmd : ICommand
	{
        /// <summary>
        /// Derived commands identify their target alarm only by this ID.
        /// </summary>
        protected string _AlarmID = string.Empty;
	
        /// <summary>
        /// Creates a new instance of a Alarm Command
        /// </summary>
        /// <param name="alarmID">The Alarm to Raise</param>
        public BaseAlarmCmd(string alarmID)
		{
			_AlarmID = alarmID;
		}
		
		#region ICommand Members

        /// <summary>
        /// Executes the command
        /// </summary>
        /// <returns></returns>
		public abstract object Execute();

		#endregion
	}

    /// <summary>
    /// Wraps a call to the AlarmManager so that it can be executed in a queued 
    /// environment
    /// </summary>
    [Serializable]
    public class RaiseAlarmCmd : ICommand
    {
        private string[] _AlarmValues;
        private string _AlarmID = string.Empty;

        /// <summary>
        /// Creates a new instance of a Raise Alarm Command
        /// </summary>
        /// <param name="alarmID">The Alarm to Raise</param>
        /// <param name="alarmValues">The values to display in the alarm message</param>
        public RaiseAlarmCmd(string alarmID, string[] alarmValues)
        {
            // Both values are stored as given; a null value array is tolerated later when the
            // alarm is triggered.
            _AlarmID = alarmID;
            _AlarmValues = alarmValues;
        }

        #region ICommand Members

        /// <summary>
        /// Executes the command
        /// </summary>
        /// <returns></returns>
        public object Execute()
        {
            // Nothing is raised while the alarm manager is switched off in settings; the command
            // still completes and returns null.
            if (AppSettingsHelper.AlarmManagerOn)
            {
                AlarmManager.Instance.RaiseAlarm(_AlarmID, _AlarmValues);
            }
            return null;
        }

        #endregion
    }

}
