/*
 * Triggered is the raised state. Acknowledging clears the alarm and moves it to Acknowledged,
 * missing data clears it and re-raises it as no-data, and turning either switch off clears it back
 * to Monitoring. For a switched-on user alarm, each data event re-evaluates the condition and may
 * clear or re-raise the alarm. A further raise is ignored except for the Nav.Dest.Arrived alarm,
 * which is cleared and raised again.
 */
using Torrimex.Obdatra.Alarm.Common;
namespace Torrimex.Obdatra.AlarmManagement
{
    class Triggered : IInternalAlarmState
    {
        private IAlarm _Alarm;
        internal Triggered(IAlarm alarm)
        {
            _Alarm = alarm;
        }

        public void Acknowledge()
        {
            _Alarm.Acknowledge();
            _Alarm.CurrentAlarmState = _Alarm.Acknowledged;
        }

        public void ReceivingData()
        {
            IUserAlarm alarm = _Alarm as IUserAlarm;
            if (alarm == null)
            {
                return;
            }
            if (alarm.AlarmOn != AttributeSetting.Y)
            {
                return;
            }
            AlarmCondition alarmCondition = alarm.AlarmMeetsConditionToBeTriggered();
            // A negative condition clears the alarm only when ClearsWhenConditionClears is Y.
            if (alarmCondition == AlarmCondition.Negative && alarm.ClearsWhenConditionClears == AttributeSetting.Y)
			{
				// DoAcknowledgeAlarm goes through this state's Acknowledge and moves to
				// Acknowledged; the next line replaces that with Monitoring, so no stand-down
				// applies.
				alarm.DoAcknowledgeAlarm();
                alarm.CurrentAlarmState = alarm.Monitoring;
			}
			else if (alarmCondition > AlarmCondition.Positive)
			{
				// The alarm must be cleared first, because Trigger does nothing unless the alarm
				// flag is NotAlarming; SetAlarmMessageID receives true only for PositiveUp.
				alarm.DoAcknowledgeAlarm();
                alarm.CurrentAlarmState = alarm.Monitoring;
                alarm.SetAlarmMessageID(alarmCondition == AlarmCondition.PositiveUp);
				alarm.Trigger();
                alarm.CurrentAlarmState = alarm.Triggered;
			}
		}

        public void NotReceivingData()
        {
            _Alarm.Acknowledge();
            _Alarm.CurrentAlarmState = _Alarm.Monitoring;
            _Alarm.CurrentAlarmState.NotReceivingData();
        }

        public void RaiseAlarm()
        {
            if (_Alarm.AlarmID == "Nav.Dest.Arrived")
            {
                _Alarm.Acknowledge();
                _Alarm.CurrentAlarmState = _Alarm.Monitoring;
                _Alarm.CurrentAlarmState.RaiseAlarm();
            }
        }

        public void AlarmSwitchedOn()
        {
            // nothing to do
        }

        public void AlarmSwitchedOff()
        {
            _Alarm.Acknowledge();
            _Alarm.CurrentAlarmState = _Alarm.Monitoring;
        }

        public void AlarmIfNoDataSwitchedOn()
        {
            // nothing to do
        }

        public void AlarmIfNoDataSwitchedOff()
        {
            _Alarm.Acknowledge();
            _Alarm.CurrentAlarmState = _Alarm.Monitoring;
        }
    }
}
