using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.EventMediatorPublishableEvents;

namespace Torrimex.Obdatra.AlarmManagement
{
	/// <summary>
	/// AlarmMeetsConditionToBeTriggered returns one of these values. Negative is -1 and
	/// Neutral is 0, so the numeric values are not array indexes.
	/// </summary>
	internal enum AlarmCondition
	{ 
		Negative = -1,
		Neutral = 0,
		Positive = 1,
		PositiveUp = 2,
		PositiveDown = 3
	}
	/// <summary>
	/// IAlarm is the abstraction of the Alarm class, with methods that the monitor can call.
	/// </summary>
	internal interface IAlarm
	{
		/// <summary>
		/// The unique identifier for this alarm.
		/// </summary>
		string
					AlarmID {get;}

		/// <summary>
		/// The name of this alarm.
		/// </summary>
		string 
					AlarmName {get;}

		/// <summary>
		/// A caller can read this and determine if an alarm instance supports user settable attributes.
		/// </summary>
		AttributeSetting
					UserSettable {get;}

		/// <summary>
		/// The alarm state
		/// </summary>
		State 
					AlarmState {get;}

		/// <summary>
		/// Gets or sets the alarms audible setting.
		/// </summary>
		Audible 
					AudibleSetting {get;set;}

		/// <summary>
		/// Gets how long an acknowledged alarm will stay acknowledged for if no data is received.
		/// </summary>
		int			AlarmAcknowledgedStandDownPeriod {get;}

		// We will switch between these alarm states.
		IInternalAlarmState	
					Monitoring {get;}

		/// <summary>
		/// Monitoring, Triggered, TriggeredNoData, Acknowledged and AcknowledgedNoData are the
		/// fixed state objects. CurrentAlarmState is switched among them.
		/// </summary>
		IInternalAlarmState	
					Triggered {get;}

		IInternalAlarmState	
					TriggeredNoData {get;}

		IInternalAlarmState	
					Acknowledged {get;}

		IInternalAlarmState	
					AcknowledgedNoData {get;}

		/// <summary>
		/// The setter lets the state objects move the alarm to another state.
		/// </summary>
		IInternalAlarmState
					CurrentAlarmState {get;set;}

		/// <summary>
		/// Take the appropriate action to deal with the alarm being triggered.
		/// </summary>
		void		Trigger();

		/// <summary>
		/// Tell this alarm that it has been acknowledged.
		/// </summary>
		void		Acknowledge();

		/// <summary>
		/// Acknowledge the alarm - asynchronously via the Command Queue.
		/// </summary>
		void		DoAcknowledgeAlarm();

		/// <summary>
		/// Raise the alarms - asynchronously via the Command Queue.
		/// </summary>
		void		DoRaiseAlarm(params string[] alarmValues);

		/// <summary>
		/// This overload raises the alarm without passing any alarm values.
		/// </summary>
		void		DoRaiseAlarm();

		/// <summary>
		/// This checks whether the alarm's channel is receiving data.
		/// </summary>
		void		CheckChannelReceivingData();

		/// <summary>
		/// Clear the condition.
		/// </summary>
		void		DoClearCondition();

		/// <summary>
		/// Tell the Alarm to shut itself down.
		/// </summary>
		void		ShutDown();
	}
	
	/// <summary>
	/// A user alarm adds settable limits, a delay and no-data behaviour on top of IAlarm.
	/// </summary>
	internal interface IUserAlarm : IAlarm, IUserAlarmDelayControl
	{
		AttributeSetting 
			AlarmOn {get;set;}

		AttributeSetting
			UpperSettable {get;}

		/// <summary>
		/// The limits are held in the invariant unit (m, m/s, degrees). ConvertUpperAndLowerLimits
		/// converts them to the display unit.
		/// </summary>
		double
			InvariantUpperLimit {get;set;}

		AttributeSetting
			LowerSettable {get;}
	
		double
			InvariantLowerLimit {get;set;}

		AttributeSetting
			DelaySettable {get;}

		AttributeSetting
			AlarmIfNoDataSettable {get;}

		AttributeSetting
			AlarmIfNoData {get;set;}
	
		AttributeSetting
			ClearsWhenConditionClears {get;}

		AttributeSetting
			RaiseOnlyOnClearedCondition {get;}

		void SetNoDataConditions();

		/// <summary>
		/// The message ID depends on whether the upper limit or the lower limit was breached.
		/// </summary>
		void SetAlarmMessageID(bool upper);

		AlarmCondition AlarmMeetsConditionToBeTriggered();

		void ConvertUpperAndLowerLimits();

	}
	
	/// <summary>
	/// This is public, unlike the other alarm interfaces, so the delay control can be used outside
	/// this assembly.
	/// </summary>
	public interface IUserAlarmDelayControl
	{
		/// <summary>
		/// Reset variables used to calculate if an alarm is true for duration of delay.
		/// </summary>
		void ResetCondition();

		int Delay {get;set;}

		/// <summary>
		/// This reports whether the condition has held for the whole Delay period. ResetCondition
		/// restarts that timing.
		/// </summary>
		bool DelayConditionMet();
	}

	/// <summary>
	/// IAlarms provides a way to enumerate existing alarms.
	/// </summary>
	internal interface IAlarms : System.Collections.IEnumerable
	{
		/// <summary>
		/// Gets the collection of alarm IDs.
		/// </summary>
		System.Collections.ICollection
					IDs { get; }

		/// <summary>
		/// This looks up one alarm by ID. The IDs property lists the valid keys.
		/// </summary>
		IAlarm GetAlarm(string id);
	}
	
	/// <summary>
	/// Each state object handles the same events in its own way. This is how the alarm reacts
	/// differently to data arriving, data stopping, being acknowledged or being switched on and
	/// off.
	/// </summary>
	internal interface IInternalAlarmState
	{
		void Acknowledge();

		void ReceivingData();

		void NotReceivingData();

		/// <summary>
		/// Raise an alarm for a channel that relies on other channels to call this method when certain conditions are met.
		/// </summary>
		void RaiseAlarm();

		/// <summary>
		/// When the alarm is alarmed, signifying trigger is true and alarm is switched on.
		/// </summary>
		void AlarmSwitchedOn();

		/// <summary>
		/// When the alarm is untriggered, off, or untriggered by no data or alarm is monitoring
		/// </summary>
		void AlarmSwitchedOff();

		/// <summary>
		/// AlarmIfNoData is set to On, so if data is still absent execute alarm, otherwise go back to monitoring
		/// </summary>
		void AlarmIfNoDataSwitchedOn();

		/// <summary>
		/// AlarmIfNoData is set to Off, so go back to monitoring
		/// </summary>
		void AlarmIfNoDataSwitchedOff();
	}
}
