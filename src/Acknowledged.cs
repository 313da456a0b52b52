/*
 * Holds an alarm after the user acknowledges it, so that it does not re-raise at once. With a
 * stand-down period of zero, any data, raise or switch-off event moves the alarm back to
 * Monitoring and replays the event there; both switch-off events are replayed as RaiseAlarm. With
 * a non-zero period, those events only start a one-shot timer, and the alarm returns to Monitoring
 * when the timer elapses. The owning alarm creates one instance, reuses it for every
 * acknowledgement and disposes it at shutdown.
 */
using System.Threading;

using Torrimex.Obdatra.Alarm.Common;
namespace Torrimex.Obdatra.AlarmManagement
{
    class Acknowledged : IInternalAlarmState
    {
        private const double MILLISECSPERSECOND = 1000;

        IAlarm _Alarm;
        System.Timers.Timer _Timer;
        bool _Disposed;

        internal Acknowledged(IAlarm alarm)
        {
            _Alarm = alarm;
            // A period of 0 leaves _Timer null. Every event handler tests that null to choose
            // between an immediate return to Monitoring and starting the timer.
            if (_Alarm.AlarmAcknowledgedStandDownPeriod != 0)
            {
                // Converts the period from seconds to milliseconds, so a period of 30 gives an
                // interval of 30000 ms.
                _Timer = new System.Timers.Timer(_Alarm.AlarmAcknowledgedStandDownPeriod * MILLISECSPERSECOND);
                _Timer.Elapsed += new System.Timers.ElapsedEventHandler(TimerElapsed);
            }
        }

        /// <summary>
        /// No synchronizing object is set, so this runs on a thread-pool thread. Stopping the timer
        /// here makes it fire once per start, although System.Timers.Timer repeats by default.
        /// </summary>
        private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _Alarm.CurrentAlarmState = _Alarm.Monitoring;
            _Timer.Stop();
        }

        public void Acknowledge()
        {
            // nothing to do
        }

        public void ReceivingData()
        {
            if (_Timer == null)
            {
                _Alarm.CurrentAlarmState = _Alarm.Monitoring;
                _Alarm.CurrentAlarmState.ReceivingData();
            }
            else
            {
                TurnOnTimer();
            }
        }

        public void NotReceivingData()
        {
            if (_Timer == null)
            {
                _Alarm.CurrentAlarmState = _Alarm.Monitoring;
                _Alarm.CurrentAlarmState.NotReceivingData();
            }
            else
            {
                TurnOnTimer();
            }
        }

        public void RaiseAlarm()
        {
            if (_Timer == null)
            {
                _Alarm.CurrentAlarmState = _Alarm.Monitoring;
                _Alarm.CurrentAlarmState.RaiseAlarm();
            }
            else
            {
                TurnOnTimer();
            }
        }

        public void AlarmSwitchedOn()
        {
            // nothing to do
        }

        public void AlarmSwitchedOff()
        {
            if (_Timer == null)
            {
                _Alarm.CurrentAlarmState = _Alarm.Monitoring;
                _Alarm.CurrentAlarmState.RaiseAlarm();
            }
            else
            {
                TurnOnTimer();
            }
        }

        public void AlarmIfNoDataSwitchedOn()
        {
            // nothing to do
        }

        public void AlarmIfNoDataSwitchedOff()
        {
            if (_Timer == null)
            {
                _Alarm.CurrentAlarmState = _Alarm.Monitoring;
                _Alarm.CurrentAlarmState.RaiseAlarm();
            }
            else
            {
                TurnOnTimer();
            }
        }

        private void TurnOnTimer()
        {
            // After Dispose the timer is never started again.
            if (_Disposed)
            {
                return;
            }
            // A running timer is not restarted, so the stand-down counts from the first event
            // after acknowledgement, not from the latest one.
            if (!_Timer.Enabled)
            {
                _Timer.Start();
            }
        }

        public void Dispose()
        {
            _Disposed = true;
            if (_Timer != null)
            {
                _Timer.Elapsed -= new System.Timers.ElapsedEventHandler(TimerElapsed);
                _Timer.Enabled = false;
                _Timer.Dispose();
            }
        }
    }
}
