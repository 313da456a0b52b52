/*
 * Holds an alarm that was acknowledged while its data was missing. Further missing-data and raise
 * events are ignored, returning data moves it straight back to Monitoring, and turning either
 * switch off clears the alarm and returns it to Monitoring.
 */
using Torrimex.Obdatra.Alarm.Common;
namespace Torrimex.Obdatra.AlarmManagement
{
    class AcknowledgedNoData : IInternalAlarmState
    {
        private IAlarm _Alarm;
        internal AcknowledgedNoData(IAlarm alarm)
        {
            _Alarm = alarm;
        }

        public void Acknowledge()
        {
            // nothing to do
        }

        public void ReceivingData()
        {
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
            // For a BaseAlarm this has an effect only while its alarm state is still Triggered.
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
