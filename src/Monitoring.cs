/*
 * Monitoring is the idle state: missing data triggers the alarm and moves it to TriggeredNoData,
 * and a raise triggers it and moves it to Triggered, with Trigger always called before the state
 * changes. Switching either switch on keeps Monitoring and re-checks the channel, which dispatches
 * the current data condition back to this state. UserAlarmMonitoring adds the user alarm's gates,
 * treats incoming data as a raise request and raises only on a positive condition whose delay is
 * met, except for the Anchor alarm.
 */
using System.Diagnostics;

using Torrimex.Obdatra.Alarm.Common;
namespace Torrimex.Obdatra.AlarmManagement
{
    class Monitoring : IInternalAlarmState
    {
        protected IAlarm _Alarm;
        internal Monitoring(IAlarm alarm)
        {
            _Alarm = alarm;
        }

        public virtual void Acknowledge()
        {
            // An acknowledgement while idle is traced as an error and otherwise ignored.
            AlarmManager.TraceLogFilter.WriteLine(TraceLevel.Error, "Alarm [{0}] error - Acknowledged a monitoring alarm", _Alarm.AlarmID);
        }

        public virtual void ReceivingData()
        {
            // nothing to do
        }

        public virtual void NotReceivingData()
        {
            // If the alarm flag is already Triggered, Trigger returns early, but the state below
            // still changes.
            _Alarm.Trigger();
            _Alarm.CurrentAlarmState = _Alarm.TriggeredNoData;
        }

        public virtual void RaiseAlarm()
        {
            _Alarm.Trigger();
            _Alarm.CurrentAlarmState = _Alarm.Triggered;
        }

        public virtual void AlarmSwitchedOn()
        {
            // Setting the same state only writes a trace; the channel check then dispatches
            // ReceivingData or NotReceivingData to this state.
            _Alarm.CurrentAlarmState = _Alarm.Monitoring;
            _Alarm.CheckChannelReceivingData();
        }

        public virtual void AlarmSwitchedOff()
        {
            // nothing to do
        }

        public virtual void AlarmIfNoDataSwitchedOn()
        {
            _Alarm.CurrentAlarmState = _Alarm.Monitoring;
            _Alarm.CheckChannelReceivingData();
        }

        public virtual void AlarmIfNoDataSwitchedOff()
        {
            // nothing to do
        }
    }

    class UserAlarmMonitoring : Monitoring
    {
        internal UserAlarmMonitoring(IUserAlarm alarm)
            : base(alarm)
        {
        }

        protected IUserAlarm UserAlarm
        {
            get
            {
                return (IUserAlarm)_Alarm;
            }
        }

        public override void Acknowledge()
        {
            AlarmManager.TraceLogFilter.WriteLine(TraceLevel.Error, "Alarm [{0}] error - Acknowledged a monitoring alarm", this.UserAlarm.AlarmID);
        }

        public override void ReceivingData()
        {
            // For every alarm except Anchor, each data event becomes a raise request, filtered by
            // the conditions in RaiseAlarm.
            if (_Alarm.AlarmID != "Anchor")
            {
                RaiseAlarm();
            }
        }

        public override void NotReceivingData()
        {
            // The AlarmOn value of Y is the gate used throughout the user states before anything
            // is raised.
            if (this.UserAlarm.AlarmOn == AttributeSetting.Y)
            {
                // No-data raising here depends on AlarmIfNoData being Y and never applies to
                // XTE.
                if (this.UserAlarm.AlarmIfNoData == AttributeSetting.Y && this.UserAlarm.AlarmID != "Nav.Waypoint.Next.XTE")
                {
                    // Called before the base call so that its settings are in place when Trigger
                    // runs.
                    this.UserAlarm.SetNoDataConditions();
                    base.NotReceivingData();
                }
            }
        }

        public override void RaiseAlarm()
        {
            if (this.UserAlarm.AlarmOn == AttributeSetting.Y)
            {
                // Anchor raises whenever it is switched on; other alarms need a positive condition
                // and a met delay.
                if (_Alarm.AlarmID == "Anchor" || (this.UserAlarm.AlarmMeetsConditionToBeTriggered() == AlarmCondition.Positive && this.UserAlarm.DelayConditionMet()))
                {
                    base.RaiseAlarm();
                }
            }
        }
    }
}
