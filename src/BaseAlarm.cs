/*
 * Shared core of an alarm: channel events and commands are passed to the current state object, and
 * the state objects call back into Trigger and Acknowledge, which change the alarm flag, log the
 * change and publish it through the event mediator. Two kinds of state are kept side by side: the
 * state object that decides how each event is handled, and the NotAlarming/Triggered flag that
 * Trigger and Acknowledge check under a lock. The constructor builds the TriggeredNoData,
 * AcknowledgedNoData, Triggered and Acknowledged objects. A subclass must supply the Monitoring
 * object, make it the current state and call InitialiseTimer, which subscribes to the channel
 * after a wait.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Collections.Generic;


using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.CommandQueue;
using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.ChannelManager;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.EventMediator;

namespace Torrimex.Obdatra.AlarmManagement
{
    internal abstract class BaseAlarm : IAlarm
    {
        /// <summary>
        /// Compared against fixed IDs such as "Anchor" and "Nav.Waypoint.Next.XTE" to pick special
        /// handling, and appended to AlarmManager.ALARM_MESSAGE to form the default message ID.
        /// </summary>
        protected readonly string _AlarmID = string.Empty;
        private AttributeSetting _ClearsAfterTimeout = AttributeSetting.NotSet;
        /// <summary>
        /// In seconds; InitialiseTimer waits this long before subscribing to the channel.
        /// </summary>
        private int _AlarmIfNoDataTimeToWaitBeforeMonitoring;
        /// <summary>
        /// In seconds; read by the Acknowledged constructor, where 0 means no stand-down timer.
        /// </summary>
        private int _AlarmAcknowledgedStandDownPeriod;
        protected string _AlarmValuesString = string.Empty;
        protected string _AlarmUnits = string.Empty;
        private NauticalFormatProvider _Fmt = NauticalFormatProvider.Instance;

        protected IUnitConversionInformation _AlarmUnitInfo;

        private string _ChannelName = string.Empty;

        protected Guid _AlarmEventID = Guid.Empty;

        protected AttributeSetting _MajorVisualNotification = AttributeSetting.NotSet;
        protected AttributeSetting _MinorVisualNotification = AttributeSetting.NotSet;
        protected readonly string _AlarmName = string.Empty;
        protected AttributeSetting _UserSettable = AttributeSetting.N;

        /// <summary>
        /// One-shot timer that delays the channel subscription; ShutDown stops and disposes it.
        /// </summary>
        private Timer _Timer;
        private AlarmLogger _AlarmLogger;
        private IInternalAlarmState _TriggeredNoData;
        private IInternalAlarmState _AcknowledgedNoData;
        protected IInternalAlarmState _Triggered;
        protected IInternalAlarmState _Acknowledged;
        protected int _TimeoutInSeconds;
        protected AlarmLevel _AlarmLevel;
        protected long _TimeStamp;
        protected AttributeSetting _ClearsWhenConditionClears = AttributeSetting.N;
        protected Audible _AudibleSetting;
        protected AttributeSetting _AlarmIfNoData = AttributeSetting.N;
        /// <summary>
        /// In this class only Trigger and Acknowledge change it after construction. It can differ
        /// from the state object, so those two methods return early when the flag already holds the
        /// value they would set.
        /// </summary>
        protected State _AlarmState;
        protected IChannel _Channel;
        /// <summary>
        /// Holds the values from the latest DoRaiseAlarm(params) call and keeps them across raises
        /// until they are replaced.
        /// </summary>
        protected string[] _AlarmValues;
        /// <summary>
        /// Trigger fills in the default only while this is empty, so a message ID set beforehand
        /// survives into the raise.
        /// </summary>
        protected string _AlarmMessageID = string.Empty;
        /// <summary>
        /// Serialises Trigger and Acknowledge. These can be reached from the channel-wait timer
        /// callback as well as from other callers.
        /// </summary>
        protected object _LockObject = new object();
        /// <summary>
        /// Not assigned here. A subclass must set it, and _CurrentAlarmState, before any event is
        /// dispatched, or the Do methods dereference a null state.
        /// </summary>
        protected IInternalAlarmState _Monitoring;

        protected IInternalAlarmState _CurrentAlarmState;

        /// <summary>
        /// Cleared by DoAlarmSwitchedOn and set after each publish, so it tells whether a raise has
        /// gone out since the alarm was switched on.
        /// </summary>
        protected bool _HasTriggeredAfterSwitchOn;
        protected bool _ClearedCondition = true;

        internal BaseAlarm(string alarmID, string alarmName, AttributeSetting majorVisualNotification, AttributeSetting minorVisualNotification, AttributeSetting clearsAfterTimeout, int timeoutInSeconds, AttributeSetting clearsWhenConditionClears, AlarmLevel alarmLevel, IChannel channel, Audible audibleSetting, AttributeSetting alarmIfNoData, int alarmIfNoDataTimeToWaitBeforeMonitoring, int alarmAcknowledgedStandDownPeriod)
        {
            _AlarmID = alarmID;
            _AlarmName = alarmName;
            _MajorVisualNotification = majorVisualNotification;
            _MinorVisualNotification = minorVisualNotification;
            _ClearsAfterTimeout = clearsAfterTimeout;
            _TimeoutInSeconds = timeoutInSeconds;
            _ClearsWhenConditionClears = clearsWhenConditionClears;
            _AlarmLevel = alarmLevel;
            _AudibleSetting = audibleSetting;
            // With no channel, _Channel stays null and _ChannelName stays empty, and
            // CheckChannelReceivingData then treats the alarm as not receiving data.
            if (channel != null)
            {
                _Channel = channel;
                _ChannelName = channel.ChannelName;
            }
            _AlarmIfNoData = alarmIfNoData;
            // Ticks of local time at creation; Acknowledge refreshes this value.
            _TimeStamp = DateTime.Now.Ticks;

            _AlarmIfNoDataTimeToWaitBeforeMonitoring = alarmIfNoDataTimeToWaitBeforeMonitoring;
            // The Acknowledged constructor reads AlarmAcknowledgedStandDownPeriod, so this field
            // must be assigned before the state objects below are built.
            _AlarmAcknowledgedStandDownPeriod = alarmAcknowledgedStandDownPeriod;

            _AlarmLogger = AlarmLogger.Instance;
            _TriggeredNoData = new TriggeredNoData(this);
            _AcknowledgedNoData = new AcknowledgedNoData(this);
            _Triggered = new Triggered(this);
            _Acknowledged = new Acknowledged(this);
            _AlarmState = State.NotAlarming;
        }

        public virtual AttributeSetting MajorVisualNotification
        {
            get { return _MajorVisualNotification; }
        }

        public virtual AttributeSetting MinorVisualNotification
        {
            get { return _MinorVisualNotification; }
        }

        public virtual AttributeSetting ClearsWhenConditionClears
        {
            get
            {
                return _ClearsWhenConditionClears;
            }
            set
            {
                _ClearsWhenConditionClears = value;
            }
        }

        public virtual AttributeSetting ClearsAfterTimeout
        {
            get
            {
                return _ClearsAfterTimeout;
            }
            set
            {
                _ClearsAfterTimeout = value;
            }
        }

        public virtual int TimeoutInSeconds
        {
            get
            {
                return _TimeoutInSeconds;
            }
            set
            {
                _TimeoutInSeconds = value;
            }
        }

        public virtual AlarmLevel AlarmLevel
        {
            get
            {
                return _AlarmLevel;
            }
        }

        public virtual AttributeSetting AlarmIfNoData
        {
            get
            {
                return _AlarmIfNoData;
            }
            set
            {
                _AlarmIfNoData = value;
            }
        }

        public virtual int AlarmIfNoDataTimeToWaitBeforeMonitoring
        {
            get { return _AlarmIfNoDataTimeToWaitBeforeMonitoring; }
            set { _AlarmIfNoDataTimeToWaitBeforeMonitoring = value; }
        }

        public void DoClearCondition()
        {
            _ClearedCondition = true;
        }

        public string AlarmID
        {
            get { return _AlarmID; }
        }

        public string AlarmName
        {
            get { return _AlarmName; }
        }

        public AttributeSetting UserSettable
        {
            get { return _UserSettable; }
		}

        /// <summary>
        /// Gets the Alarm State.
        /// </summary>
        public State AlarmState
        {
            get { return _AlarmState; }
        }

        /// <summary>
        /// Gets or sets if the alarm is audible or not.
        /// </summary>
        public Audible AudibleSetting
        {
            get
            {
                return _AudibleSetting;
            }
            set
            {
                _AudibleSetting = value;
            }
        }


        public int AlarmAcknowledgedStandDownPeriod
        {
            get { return _AlarmAcknowledgedStandDownPeriod; }
        }

        public virtual IInternalAlarmState CurrentAlarmState
        {
            get
            {
                return _CurrentAlarmState;
            }
            set
            {
                // The trace below calls GetType on the previous state, so the setter needs a
                // non-null current state. Subclasses therefore assign the first state straight to
                // the field.
                IInternalAlarmState prevStateObj = _CurrentAlarmState;
                _CurrentAlarmState = value;
                // Entering Triggered marks the condition as not yet cleared; DoClearCondition and
                // switching a user alarm on or off set it back.
                if (_CurrentAlarmState == _Triggered)
                {
                    _ClearedCondition = false;
                }
                AlarmManager.TraceLogFilter.WriteLine(TraceLevel.Info, "AlarmID [{0}] state changed to {1} from {2}", _AlarmID, _CurrentAlarmState.GetType().FullName, prevStateObj.GetType().FullName);
            }
        }

        public IInternalAlarmState Monitoring
        {
            get { return _Monitoring; }
        }

        public IInternalAlarmState TriggeredNoData
        {
            get { return _TriggeredNoData; }
        }

        public IInternalAlarmState Triggered
        {
            get { return _Triggered; }
        }

        public IInternalAlarmState Acknowledged
        {
            get { return _Acknowledged; }
        }

        public IInternalAlarmState AcknowledgedNoData
        {
            get { return _AcknowledgedNoData; }
        }

        protected void InitialiseTimer()
        {
            // The due time is in milliseconds and the period is Timeout.Infinite, so the callback
            // runs once: a wait of 10 seconds subscribes the channel after 10000 ms. Until then no
            // channel event reaches the alarm.
            _Timer = new Timer(OnTimerCallback, null, _AlarmIfNoDataTimeToWaitBeforeMonitoring * 1000, Timeout.Infinite);
        }

        /// <summary>
        /// Intializes the attached channel
        /// </summary>
        private void InitialiseChannel()
        {
            if (_Channel != null)
            {
                _Channel.CurrentValueChanged += new EventHandler(_Channel_CurrentValueChanged);
                _Channel.IsAvailableChanged += new EventHandler(_Channel_IsAvailableChanged);
                _Channel.ChannelUnitInfoChanged += new EventHandler(_Channel_ChannelUnitInfoChanged);
                // Availability is checked once here, so a channel that is already unavailable at
                // subscription is dispatched as missing data without waiting for a change event.
                if (!_Channel.IsAvailable)
                {
                    DoNotReceivingData();
                }
            }
        }

        protected virtual void _Channel_ChannelUnitInfoChanged(object sender, EventArgs e)
        {
            // The XTE alarm takes its units from the formatter's "DistanceSmall" unit instead of
            // the channel's display unit.
            if (_AlarmID == "Nav.Waypoint.Next.XTE")
            {
                _AlarmUnits = _Fmt.GetUnitInfo("DistanceSmall").CurrentDisplayUnit;
            }
            else
            {
                _AlarmUnits = _Channel.ChannelUnitInfo.CurrentDisplayUnit;
            }
        }

        /// <summary>
        /// Chanel value change event handler
        /// </summary>
        /// <param name="sender">The channel raising the event</param>
        /// <param name="e">The event details</param>
        private void _Channel_CurrentValueChanged(object sender, EventArgs e)
        {
            // Every new value re-checks availability, so each value that arrives while the channel
            // is available is dispatched to the state as ReceivingData.
            CheckChannelReceivingData();
        }

        private void _Channel_IsAvailableChanged(object sender, EventArgs e)
        {
            if (_Channel != null && _Channel.IsAvailable)
            {
                DoReceivingData();
            }
            else
            {
                DoNotReceivingData();
            }
        }

        /// <summary>
        /// A null channel counts as not receiving, so a check after ShutDown has cleared _Channel
        /// dispatches NotReceivingData.
        /// </summary>
        public void CheckChannelReceivingData()
        {
            if (_Channel != null && _Channel.IsAvailable)
            {
                DoReceivingData();
            }
            else
            {
                DoNotReceivingData();
            }
        }

        private void DoReceivingData()
        {
            // For the Anchor alarm, data never reaches the state object; each data event only
            // resets the message ID to the default.
            if (_AlarmID == "Anchor")
            {
                _AlarmMessageID = AlarmManager.ALARM_MESSAGE + _AlarmID;
            }
            else
            {
                _CurrentAlarmState.ReceivingData();
            }
        }

        private void DoNotReceivingData()
        {
            _CurrentAlarmState.NotReceivingData();
        }

        /// <summary>
        /// Goes through the state object, so the state decides whether Acknowledge is called and
        /// which state follows; calling Acknowledge directly changes only the flag.
        /// </summary>
        public void DoAcknowledgeAlarm()
        {
            _CurrentAlarmState.Acknowledge();
        }

        public void DoRaiseAlarm()
        {
            _CurrentAlarmState.RaiseAlarm();
        }

        public virtual void DoAlarmSwitchedOn()
        {
            // Reset before dispatch, so a raise that the state triggers during switch-on counts as
            // after switch-on.
            _HasTriggeredAfterSwitchOn = false;
            _CurrentAlarmState.AlarmSwitchedOn();
        }

        public virtual void DoAlarmSwitchedOff()
        {
            _CurrentAlarmState.AlarmSwitchedOff();
        }

        public void DoAlarmIfNoDataSwitchedOn()
        {
            _CurrentAlarmState.AlarmIfNoDataSwitchedOn();
        }

        public void DoAlarmIfNoDataSwitchedOff()
        {
            _CurrentAlarmState.AlarmIfNoDataSwitchedOff();
        }

        public virtual void DoRaiseAlarm(params string[] alarmValues)
        {
            // The values are only stored here. They are used only if the current state goes on to
            // call Trigger; otherwise they stay for the next raise.
            _AlarmValues = alarmValues;
            DoRaiseAlarm();
        }

        /// <summary>
        /// The whole trigger runs under the lock, so when two callers trigger at once only one
        /// raises, logs and publishes the alarm.
        /// </summary>
        public void Trigger()
        {
            lock (_LockObject)
            {
                // A raise while the alarm is already Triggered publishes nothing, but the calling
                // state's change of state still follows.
                if (_AlarmState != State.NotAlarming)
                {
                    return;
                }
                AlarmManager.TraceLogFilter.WriteLine(TraceLevel.Verbose, "BaseAlarm::Trigger->EventID {0} AlarmID {1} MessageID {2}", _AlarmEventID, _AlarmID, _AlarmMessageID);

                if (_AlarmMessageID == string.Empty)
                {
                    _AlarmMessageID = AlarmManager.ALARM_MESSAGE + _AlarmID;
                }
                _AlarmState = State.Triggered;
                // Each raise gets a new event ID, which Acknowledge reuses so that the clear
                // matches this raise.
                _AlarmEventID = Guid.NewGuid();
                // Built before the null check below, so a raise with no values logs an empty
                // string while it publishes a single empty string.
                _AlarmValuesString = BuildAlarmValuesString();
                if (_AlarmValues == null)
                {
                    _AlarmValues = new string[] { string.Empty };
                }

                LogAlarm();

                PublishAlarm();

                AlarmManager.TraceLogFilter.WriteLine(TraceLevel.Info, "Raised Alarm EventID {0} AlarmID {1} MessageID {2}", _AlarmEventID, _AlarmID, _AlarmMessageID);
            }
        }

        /// <summary>
        /// Publishes the alarm command via the Obdatra event mediator
        /// </summary>
        private void PublishAlarm()
        {
            // Message IDs containing "_NoData" are published without units.
            string alarmUnits = _AlarmMessageID.Contains("_NoData") ? string.Empty : _AlarmUnits;
            EventMediatorFacade.Publish(new AlarmEventArgs(_AlarmEventID, _AlarmID, _MajorVisualNotification, _MinorVisualNotification, _ClearsAfterTimeout, _TimeoutInSeconds, _AlarmLevel, _AudibleSetting, _AlarmState, _AlarmMessageID, _AlarmValues, alarmUnits, _UserSettable));
            _HasTriggeredAfterSwitchOn = true;
        }

        /// <summary>
        /// Logs the Alarm
        /// </summary>
        private void LogAlarm()
        {
            _AlarmLogger.LogTriggered(_AlarmEventID.ToString(), _AlarmID, _AlarmMessageID, _AlarmLevel.ToString(), _ChannelName, string.Empty, _AlarmValuesString, DateTime.Now, _AlarmState.ToString(), _AlarmUnits);
        }

        /// <summary>
        /// Acknowledge the alarm
        /// </summary>
        public virtual void Acknowledge()
        {
            // Only the flag check and change are locked. Logging and publishing run after the lock
            // is released and still use the event ID from the matching Trigger.
            lock (_LockObject)
            {
                // Returns when the alarm is not Triggered, so a repeated acknowledgement neither
                // logs nor publishes.
                if (_AlarmState != State.Triggered)
                {
                    return;
                }
                _AlarmState = State.NotAlarming;
                _TimeStamp = DateTime.Now.Ticks;
                if (_AlarmValues == null)
                {
                    _AlarmValues = new string[] { string.Empty };
                }
            }
            _AlarmLogger.LogCleared(_AlarmEventID.ToString(), _AlarmID);

            // Unlike PublishAlarm, this passes _AlarmUnits even for no-data message IDs.
            EventMediatorFacade.Publish(new AlarmEventArgs(_AlarmEventID, _AlarmID, _MajorVisualNotification, _MinorVisualNotification, _ClearsAfterTimeout, _TimeoutInSeconds, _AlarmLevel, _AudibleSetting, _AlarmState, _AlarmMessageID, _AlarmValues, _AlarmUnits, _UserSettable));
            AlarmManager.TraceLogFilter.WriteLine(TraceLevel.Info, "Cleared Alarm EventID {0} AlarmID {1}", _AlarmEventID, _AlarmID);
        }

        /// <summary>
        /// Builds the string a represenation of the alarm values
        /// </summary>
        private string BuildAlarmValuesString()
        {
            // Joins the values with "|": {"12", "3.4"} gives "12|3.4". An empty first value yields
            // an empty string whatever follows, while a later empty value is kept, so {"a", ""}
            // gives "a|".
            if (_AlarmValues == null || _AlarmValues.Length == 0 || _AlarmValues[0] == string.Empty)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            foreach (string s in _AlarmValues)
            {
                sb.Append(s);
                sb.Append("|");
            }

            //remove the last |
            return sb.Remove(sb.Length - 1, 1).ToString();
        }

        /// <summary>
        /// Runs on a thread-pool thread once the wait set in InitialiseTimer has passed.
        /// </summary>
        private void OnTimerCallback(object state)
        {
            InitialiseChannel();
        }

        public void ShutDown()
        {
            // Acknowledges through the state object, so the alarm moves to Acknowledged or
            // AcknowledgedNoData and the clear is logged and published.
            if (_AlarmState == State.Triggered)
            {
                DoAcknowledgeAlarm();
            }

            // Disposing the Acknowledged object stops its stand-down timer, so that timer cannot
            // move the alarm back to Monitoring after shutdown.
            if (_Acknowledged != null)
            {
                (_Acknowledged as Acknowledged).Dispose();
            }

            if (_Channel != null)
            {
                // Only the value handler is detached before the channel is disposed and cleared.
                _Channel.CurrentValueChanged -= new EventHandler(_Channel_CurrentValueChanged);

                ((IDisposable)_Channel).Dispose();

                _Channel = null;
            }

            if (_Timer != null)
            {
                // Stops any pending callback before the timer is disposed.
                _Timer.Change(Timeout.Infinite, 1000);
                _Timer.Dispose();
                _Timer = null;
            }
        }
    }
}
