using Torrimex.Obdatra.Alarm.Common;
namespace Torrimex.Obdatra.AlarmManagement
{
    /// <summary>
    /// Raised because data stopped; it clears back to Monitoring when data returns or when either
    /// switch is turned off, and to AcknowledgedNoData on an acknowledge.
    /// </summary>
    class TriggeredNoData : IInternalAlarmState
    {
        private IAlarm _Alarm;
        internal TriggeredNoData(IAlarm alarm)
        {
            _Alarm = alarm;
        }

        public void Acknowledge()
        {
            // The alarm is cleared before the state changes, so the published clear carries the
            // no-data message.
            _Alarm.Acknowledge();
            _Alarm.CurrentAlarmState = _Alarm.AcknowledgedNoData;
        }

        public void ReceivingData()
        {
            _Alarm.Acknowledge();
            _Alarm.CurrentAlarmState = _Alarm.Monitoring;
        }

        public void NotReceivingData()
        {
            // nothing to do
        }

        public void RaiseAlarm()
        {
            // nothing to do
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
