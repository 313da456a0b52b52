/*
 * An alarm raised by the system rather than configured by the user. It is never user-settable,
 * uses the plain Monitoring state as its idle state and carries a flag for radar clients. The
 * constructor sets the current state before it starts the channel-wait timer and copies the
 * channel's display units. The radar helpers classify the alarm by its ID.
 */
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
    internal class SystemAlarm : BaseAlarm
    {
        private AttributeSetting _RadarClientActionRequired = AttributeSetting.NotSet;

        public AttributeSetting RadarClientActionRequired
        {
            get { return _RadarClientActionRequired; }
        }

        internal SystemAlarm(string alarmID, string alarmName, AttributeSetting majorVisualNotification, AttributeSetting minorVisualNotification, AttributeSetting clearsAfterTimeout, int timeoutInSeconds, AttributeSetting clearsWhenConditionClears, AlarmLevel alarmLevel, IChannel channel, Audible audibleSetting, AttributeSetting alarmIfNoData, int alarmIfNoDataTimeToWaitBeforeMonitoring, int alarmAcknowledgedStandDownPeriod, AttributeSetting radarClientActionRequired)
            : base(alarmID, alarmName, majorVisualNotification, minorVisualNotification, clearsAfterTimeout, timeoutInSeconds, clearsWhenConditionClears, alarmLevel, channel, audibleSetting, alarmIfNoData, alarmIfNoDataTimeToWaitBeforeMonitoring, alarmAcknowledgedStandDownPeriod)
        {
            _UserSettable = AttributeSetting.N;
            _RadarClientActionRequired = radarClientActionRequired;
            _Monitoring = new Monitoring(this);
            // Assigned to the field, not through CurrentAlarmState, whose setter needs a previous
            // state. This must come before InitialiseTimer, because the timer callback can
            // dispatch to this state.
            _CurrentAlarmState = _Monitoring;
            InitialiseTimer();
            if (_Channel != null)
            {
                _AlarmUnits = _Channel.ChannelUnitInfo.CurrentDisplayUnit;
                _AlarmUnitInfo = _Channel.ChannelUnitInfo;
            }
        }

        public bool IsRadarTargetAlarm()
        {
            if (_AlarmID.StartsWith("Radar") && _AlarmID.Contains("Target"))
            {
                return true;
            }
            return false;
        }

        public bool IsRadarAlarmForSpecifiedTarget(int targetId)
        {
            // Matches when the first alarm value is the target ID as decimal text: targetId 7
            // matches values {"7", ...} but not {"07"}.
            if (_AlarmID.StartsWith("Radar") && _AlarmID.Contains("Target") && _AlarmValues != null && _AlarmValues.Length > 0 && _AlarmValues[0].Equals(targetId.ToString()))
            {
                return true;
            }
            return false;
        }

        public bool IsRadarAlarm()
        {
            if (_AlarmID.StartsWith("Radar"))
            {
                return true;
            }
            return false;
        }
    }
}
