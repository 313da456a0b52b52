/*
 * Decides whether a channel-bound user alarm should trigger, and builds the message ID and value
 * strings shown when it does. AlarmMeetsConditionToBeTriggered compares the channel's latest value
 * against limits in invariant units and remembers which side of the limits the previous value fell
 * on. It reports Positive, PositiveUp, PositiveDown, Neutral or Negative, while Evaluate and the
 * SetAlarmMessageID methods fill _AlarmMessageID and _AlarmValues as a side effect. The
 * CurrentAlarmState setter ties into the delay logic: entering the monitoring state restarts the
 * wake-up time that DelayConditionMet checks, and entering the triggered state marks the condition
 * uncleared.
 */
using System;
using System.Diagnostics;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.DateTimeProvider;
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Obdatra.ChannelManager;
using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.SingletonManagement;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Obdatra.AlarmManagement
{
    /// <summary>
    /// Alarm raised when a channel value crosses user-set upper and/or lower limits; either limit
    /// applies only when its Settable flag is Y.
    /// </summary>
    internal class UserAlarm : BaseAlarm, IUserAlarm
    {
    	/// <summary>
    	/// Suffixes added to the message ID when the upper and lower limits have separate messages.
    	/// </summary>
    	const string LOW = "_Low";
    	const string HIGH = "_High";
    	
        #region Member Variables

		ChannelManager.ChannelManager				_ChannelManager = ChannelManager.ChannelManager.Instance;

		NauticalFormatProvider		_Fmt = NauticalFormatProvider.Instance;

		AttributeSetting   _UpperSettable = AttributeSetting.N;

		AttributeSetting   _LowerSettable = AttributeSetting.N;

        AttributeSetting   _DelaySettable = AttributeSetting.N;

		/// <summary>
		/// Seconds of delay; -1 is only the initial value, and the constructor overwrites it.
		/// Evaluate treats 0 as no re-triggering while a limit stays crossed.
		/// </summary>
		int					_Delay = -1;

		AttributeSetting   _AlarmIfNoDataSettable = AttributeSetting.N;

		AttributeSetting	_UpperAndLowerMessages = AttributeSetting.N;
		
		AttributeSetting	_RaiseOnlyOnClearedCondition = AttributeSetting.N;

        AttributeSetting            _AlarmOn;


        /// <summary>
        /// Upper limit in the channel's display units, filled by ConvertUpperAndLowerLimits and
        /// used only in message values.
        /// </summary>
        double                      _UserVisibleUpperLimit;

        /// <summary>
        /// Upper limit in invariant units; the comparisons in AlarmMeetsConditionToBeTriggered use
        /// this value, not the display one.
        /// </summary>
        double                      _InvariantUpperLimit;

        double                      _UserVisibleLowerLimit;
		
		double                      _InvariantLowerLimit;

		/// <summary>
		/// Guards _WakeUp, which ResetCondition writes and DelayConditionMet reads.
		/// </summary>
		readonly object				_AlarmLocker = new object();

		/// <summary>
		/// Whether the previous evaluation found the value above the upper limit; kept to detect
		/// transitions and jumps from one side to the other.
		/// </summary>
		bool						_CurrentTooLarge = false;

		bool						_CurrentTooSmall = false;

		protected DateTime			_WakeUp;

		AttributeSetting			_RadarClientActionRequired = AttributeSetting.NotApplicable;

		/// <summary>
		/// Last numeric channel value parsed, before bearing normalization or sign removal; reused
		/// when the next value fails to parse, and shown by SetAlarmValues.
		/// </summary>
		double						_CurrentValue=0;

        #endregion // Member Variables
		
        #region Ctor
		public UserAlarm(	string					alarmID,
						 	string					alarmName,	
						 	AttributeSetting		majorVisualNotification,
						 	AttributeSetting		minorVisualNotification,
						 	AttributeSetting		clearsAfterTimeout,
						 	int						timeoutInSeconds,
						 	AttributeSetting		clearsWhenConditionClears,
						 	AlarmLevel				alarmLevel,
						  	IChannel				channel,
						  	Audible					audibleSetting,						
                         	AttributeSetting		alarmOn,
                            AttributeSetting        upperSettable,
                            double                  invariantUpperLimit,
                            AttributeSetting        lowerSettable,
                            double                  invariantLowerLimit,
                            AttributeSetting        delaySettable,
                            int                     delay,
                            AttributeSetting        alarmIfNoDataSettable,
                            AttributeSetting        alarmIfNoData,
                            int                     alarmIfNoDataTimeToWaitBeforeMonitoring,
                            int                     alarmAcknowledgedStandDownPeriod,
                            AttributeSetting        upperAndLowerMessages,
							AttributeSetting 		raiseOnlyOnClearedCondition) :

			base(	alarmID, alarmName, majorVisualNotification,
					minorVisualNotification, clearsAfterTimeout,
					timeoutInSeconds, clearsWhenConditionClears,
					alarmLevel, channel, audibleSetting,
					alarmIfNoData, alarmIfNoDataTimeToWaitBeforeMonitoring,
					alarmAcknowledgedStandDownPeriod)
		{
            _UserSettable = AttributeSetting.Y;

			_AlarmOn                = alarmOn;
            _UpperSettable          = upperSettable;
            _InvariantUpperLimit    = invariantUpperLimit;
			_LowerSettable          = lowerSettable;
            _InvariantLowerLimit    = invariantLowerLimit;
            _DelaySettable          = delaySettable;
			_Delay					= delay;
            _AlarmIfNoDataSettable  = alarmIfNoDataSettable;
            _UpperAndLowerMessages  = upperAndLowerMessages;
            _RaiseOnlyOnClearedCondition = raiseOnlyOnClearedCondition;

            // The alarm starts in its monitoring state. Assigning the field directly bypasses the
            // CurrentAlarmState setter, so no transition trace is written and ResetCondition does
            // not run here.
            _Monitoring = new UserAlarmMonitoring(this);
            _CurrentAlarmState = _Monitoring;

            // Add an override for the XTE
            InitialiseTimer(); // BASE AlarmTimer must be set to determine the time interval

            if (_Channel != null)
			{
				// If at New Location and Dest is not set. to some value. the value
                // of the channel will come as null. Then we can't convert it.
				if (_AlarmID == "Nav.Waypoint.Next.XTE")
				{
					// The Nav.Waypoint.Next.XTE alarm takes its units from the DistanceSmall
					// format instead of the channel, matching how its limit is converted.
					_AlarmUnits = _Fmt.GetUnitInfo("DistanceSmall").CurrentDisplayUnit;
				}
				else
				{
					_AlarmUnits = _Channel.ChannelUnitInfo.CurrentDisplayUnit;
				}
			}

            ConvertUpperAndLowerLimits();
		}

		#endregion //Ctor

		public AttributeSetting AlarmOn
		{
			get { return _AlarmOn; }
			set
			{
				_AlarmOn = value;
				// Switching the alarm on or off restarts it as cleared, which lets a
				// RaiseOnlyOnClearedCondition alarm trigger again.
				_ClearedCondition = true; // Initial condition
				if (_AlarmOn == AttributeSetting.Y)
				{
					DoAlarmSwitchedOn();
				}
				else
				{
					DoAlarmSwitchedOff();
				}
			}
		}

		public AttributeSetting UpperSettable
		{
			get { return _UpperSettable; }
		}

		public AttributeSetting LowerSettable
		{
			get { return _LowerSettable; }
		}

        public double InvariantLowerLimit
        {
            get { return _InvariantLowerLimit; }
            set { _InvariantLowerLimit = value; }
        }

        public double InvariantUpperLimit
        {
            get { return _InvariantUpperLimit; }
            set { _InvariantUpperLimit = value; }
        }
		

        public AttributeSetting DelaySettable
		{
			get { return _DelaySettable; }
		}

        public int Delay
		{
			get { return _Delay; }
			set { _Delay = value; }
		}

        public AttributeSetting AlarmIfNoDataSettable
		{
			get { return _AlarmIfNoDataSettable; }
		}

        public override AttributeSetting AlarmIfNoData
        {
            get { return _AlarmIfNoData; }
            // The matching on or off handler runs on every set, even when the value has not
            // changed.
            set
            {
                _AlarmIfNoData = value;

                if (_AlarmIfNoData == AttributeSetting.Y)
                {
                    DoAlarmIfNoDataSwitchedOn();
                }
                else
                {
                    DoAlarmIfNoDataSwitchedOff();
                }
            }
        }

		protected override void _Channel_ChannelUnitInfoChanged(object sender, EventArgs e)
		{
            ConvertUpperAndLowerLimits();
			base._Channel_ChannelUnitInfoChanged (sender, e);
		}

        public void ConvertUpperAndLowerLimits()
        {
            if (_Channel != null)
            {
                // For this alarm only the upper limit is converted; the lower display limit keeps
                // whatever it held.
                if (_AlarmID == "Nav.Waypoint.Next.XTE")
                {
                    // The XTE has conditional unit id.
                    // The positive will be the starboard limit.
                    // The negative will be the port limit.
                    // For conversion to user visible, we need to ignore the sign.
                    _UserVisibleUpperLimit = Convert.ToDouble(_Fmt.GetUnitInfo("DistanceSmall").ConvertFromInvariant(_InvariantUpperLimit));                    
                }
                else
                {
                    // Only limits in use are converted; an unused one keeps its previous display
                    // value.
                    if (_UpperSettable == AttributeSetting.Y)
                    {
                        _UserVisibleUpperLimit = Convert.ToDouble(_Channel.ChannelUnitInfo.ConvertFromInvariant(_InvariantUpperLimit));
                    }
                    if (_LowerSettable == AttributeSetting.Y)
                    {
                        _UserVisibleLowerLimit = Convert.ToDouble(_Channel.ChannelUnitInfo.ConvertFromInvariant(_InvariantLowerLimit));
                    }
                }
            }
        }

        public void SetNoDataConditions()
        {
            AlarmManager.TraceLogFilter.WriteLine(TraceLevel.Verbose, "UserAlarm::SetNoDataConditions");
            _AlarmMessageID = AlarmManager.ALARM_NODATA;
            // The single value is the translated alarm name, a space and the translated word for
            // Alarm.
            _AlarmValues = new[]{LT.Get(AlarmManager.ALARM_NAME + _AlarmID) + ' ' + LT.Get("Alarm")};
        }

        private double AdjustValue(double v)
        {
            // The sign only tells the side, so -0.3 and 0.3 both compare as 0.3 against the upper
            // limit.
            if (_AlarmID == "Nav.Waypoint.Next.XTE")
            {
                return Math.Abs(v);
            }
            return v;
        }

        public AlarmCondition AlarmMeetsConditionToBeTriggered()
        {
			// In this mode no limits are checked. The result is Positive exactly while
			// _ClearedCondition is true; entering the triggered state sets it false, and setting
			// AlarmOn sets it true.
			if(_RaiseOnlyOnClearedCondition == AttributeSetting.Y)
			{
				if(!_ClearedCondition)
					return AlarmCondition.Negative;
				
				return AlarmCondition.Positive;
			}
			
			_AlarmMessageID = string.Empty;

			// Reconverting on every check keeps the display limits in the message values in step
			// with the channel's current units.
			ConvertUpperAndLowerLimits();



			// With no limits in use the alarm has no threshold and fires whenever it is asked,
			// apart from the Nav.Dest.Arrived check below.
			if (_UpperSettable != AttributeSetting.Y && _LowerSettable != AttributeSetting.Y)
			{
				// Condition is that the alarm is, given valid parameters
			    _AlarmMessageID = AlarmManager.ALARM_MESSAGE + _AlarmID;

                // Nav.Dest.Arrived fires only when the arrived channel reads true and the next
                // waypoint name is non-empty; that name becomes the single alarm value.
                if (AlarmID == "Nav.Dest.Arrived")
			    {
			        var arrived = _ChannelManager.GetUserChannelByID("Nav.Dest.Arrived");
                    if (!Convert.ToBoolean(arrived.CurrentValue))
                    {
                        return AlarmCondition.Negative;
                    }
			        var name = _ChannelManager.GetUserChannelByID("Nav.Waypoint.Next.Name");
			        var nameValue = name.CurrentValue as string;
			        if (string.IsNullOrEmpty(nameValue))
			        {
			            return AlarmCondition.Negative;
			        }
                    _AlarmValues = new [] {nameValue};
			    }

				return AlarmCondition.Positive;
			}
		
			// An unavailable channel never triggers a limit alarm, and the stored too-large and
			// too-small flags are left untouched.
			if (!_Channel.IsAvailable) {
				return AlarmCondition.Negative;
			}

			double currentValue = AdjustValue(_CurrentValue);

			bool currentTooLarge = _CurrentTooLarge;

			bool currentTooSmall = _CurrentTooSmall;

			bool newTooLarge = false;

			bool newTooSmall = false;

			double value2Check;

		    // Limits are widened by 0.01 invariant units, so with an upper limit of 5, a value of
		    // 5.005 does not trigger but 5.02 does.
		    double upperLimit = _InvariantUpperLimit + .01; // Adjust for precision problems

		    double lowerLimit = _InvariantLowerLimit - .01; // Adjust for precision problems

            // Parsing the text form accepts any boxed numeric type; if parsing fails, the previous
            // good value is used instead.
            if(Double.TryParse(_Channel.CurrentValue.ToString(), out value2Check))
			{
                _CurrentValue = value2Check;
                // The normalization function gives us 0-360 degrees. Our bearing bounds include
                // negative bounds - detect this, by examining the upper and lower limits. If 
                // they're messed up, then swap the ranges. For example:
                // LowerInvariant = 180
                // UpperInvariant = 170

				if (_Channel.MeasurementType == "Bearing") {
					// With the limits above, the widened lower limit is 179.99 and the upper
					// 170.01. A value of 200 becomes -160 against a lower limit of -180.01 and
					// passes, while 175 stays 175 and exceeds 170.01, so only values between those
					// two limits alarm.
					value2Check = NormalizedBearing(value2Check);
					if (lowerLimit > upperLimit ) {
						if(value2Check > lowerLimit)
							value2Check -= 360;
						lowerLimit -= 360;
					}
	            }

				value2Check = AdjustValue(value2Check);

			} else {
				value2Check = currentValue;
			}

            AlarmCondition value = AlarmCondition.Neutral;

			if (_UpperSettable == AttributeSetting.Y)
			{
				newTooLarge = value2Check > upperLimit;
			    value = Evaluate(currentTooLarge, newTooLarge, true);
			}
			
			// The lower limit is tested only if the upper test gave Negative or is not in use;
			// after a Positive or Neutral upper result, newTooSmall stays false.
			if ((value == AlarmCondition.Negative || _UpperSettable != AttributeSetting.Y)
				&&_LowerSettable == AttributeSetting.Y)
			{
			    newTooSmall = value2Check < lowerLimit;
			    value = Evaluate(currentTooSmall, newTooSmall, false);
			}

		    // A Positive that jumps straight across the band is refined: previously too small and
		    // now too large gives PositiveUp, and previously too large and now too small gives
		    // PositiveDown.
		    if (value == AlarmCondition.Positive)
		    {
                if (currentTooSmall && newTooLarge)
		        {
		            value = AlarmCondition.PositiveUp;
                }
                else if (currentTooLarge)
		        {
                    if (newTooSmall)
		            {
		                value = AlarmCondition.PositiveDown;
                    }
		        }
		    }

		    // Storing both flags makes the next call compare against this result; a skipped lower
		    // test records false.
		    _CurrentTooLarge = newTooLarge;

		    _CurrentTooSmall = newTooSmall;

		    return value;
		}

        private double NormalizedBearing(double newValue)
		{
			// Values already in range return unchanged; -10 gives 350 and 370 gives 10. Inputs
			// below -360 stay negative, because % keeps the sign of the dividend.
			if (newValue < 0 || newValue >= 360) {
				return (newValue + 360) % 360;
			}
			return newValue;
		}

		private AlarmCondition Evaluate (bool currOutOfRange, bool newOutOfRange, bool upper) {
			if(!newOutOfRange) {
				return AlarmCondition.Negative;
			}
			// Test to see if the alarm is transitioning
			if (currOutOfRange) {
				// A limit that stays crossed triggers again on each check unless Delay is 0, which
				// yields Neutral instead.
				if (Delay == 0) {
					// No change - ignore
					return AlarmCondition.Neutral;
				}
			}
			SetAlarmMessageID(upper);
			return AlarmCondition.Positive;
		}
		
		private void SetUpperAlarmRaisedValues()
		{
			// With both limits in use and one shared message, the values are the current value,
			// the lower limit and the upper limit. Otherwise only the upper limit is shown,
			// rounded to two places, so 3.14159 becomes 3.14.
			if (_LowerSettable == AttributeSetting.Y
				&& _UpperAndLowerMessages == AttributeSetting.N)
			{
				SetAlarmValues();
			}
			else
			{
				_AlarmValues = new[] {Convert.ToString(Math.Round(_UserVisibleUpperLimit, 2, MidpointRounding.AwayFromZero))};
			}			
		}

		private void SetLowerAlarmRaisedValues()
		{
			// Mirror of the upper case: a shared message gets all three values, otherwise only the
			// lower limit.
			if (_UpperSettable == AttributeSetting.Y
				&& _UpperAndLowerMessages == AttributeSetting.N)
			{
				SetAlarmValues();
			}
			else
			{
				_AlarmValues = new[] {Convert.ToString(Math.Round(_UserVisibleLowerLimit, 2, MidpointRounding.AwayFromZero))};
			}
		}

        private void SetAlarmValues()
        {
            // Set real-time current values
            var neededValue = (double)_Channel.ChannelUnitInfo.ConvertFromInvariant(_CurrentValue);
            // The order is current, lower, upper, each in display units and rounded to two places
            // away from zero; the current value is converted from invariant units through the
            // channel's unit info.
            _AlarmValues = new[] { Convert.ToString(Math.Round(neededValue, 2, MidpointRounding.AwayFromZero)),
										Convert.ToString(Math.Round(_UserVisibleLowerLimit, 2, MidpointRounding.AwayFromZero)), 
										Convert.ToString(Math.Round(_UserVisibleUpperLimit, 2, MidpointRounding.AwayFromZero))};
        }

        public void SetAlarmMessageID(bool upper)
        {
            if (upper)
            {
                SetUpperAlarmRaisedValues();
            }
            else
            {
                SetLowerAlarmRaisedValues();
            }

            // A shared message uses the plain ID. Separate messages append _High or _Low, giving
            // ALARM_MESSAGE + ID + _High for an upper crossing.
            if (_UpperAndLowerMessages == AttributeSetting.N)
            {
                _AlarmMessageID = AlarmManager.ALARM_MESSAGE + _AlarmID;
            }
            else
            {
                _AlarmMessageID = AlarmManager.ALARM_MESSAGE + _AlarmID + (upper?HIGH:LOW);
            }
        }

        public bool DelayConditionMet()
        {
            if (_DelaySettable == AttributeSetting.N)
            {
                return true;
            }

            lock (_AlarmLocker)
            {
                // The condition is met while _HasTriggeredAfterSwitchOn is false, or once the
                // local time passes _WakeUp.
                return !_HasTriggeredAfterSwitchOn || DateTime.Now > _WakeUp;
            }
        }

        public void ResetCondition()
        {
            lock (_AlarmLocker)
            {
                // The wake-up is one second less than Delay: with Delay 10 it falls 9 seconds from
                // now. Runs each time the state returns to monitoring.
                _WakeUp = DateTime.Now.AddSeconds(_Delay - 1);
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
			// The target is matched by comparing the first alarm value with the ID's decimal text,
			// so target 42 matches a first value of "42".
			if (_AlarmID.StartsWith("Radar") && _AlarmID.Contains("Target") &&
				_AlarmValues != null && _AlarmValues.Length > 0 && _AlarmValues[0].Equals(targetId.ToString()))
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

		public AttributeSetting RadarClientActionRequired
		{
			get { return _RadarClientActionRequired; }
		}
		
		public AttributeSetting RaiseOnlyOnClearedCondition
		{
			get { return _RaiseOnlyOnClearedCondition; }
		}

        public override IInternalAlarmState CurrentAlarmState
        {
            get { return _CurrentAlarmState; }
            set
            {
                var oldstate = _CurrentAlarmState;
                _CurrentAlarmState = value;
                AlarmManager.TraceLogFilter.WriteLine(TraceLevel.Info, "AlarmID [{0}] state changed to {1} from {2}", _AlarmID, _CurrentAlarmState.GetType().FullName, oldstate.GetType().FullName);
                // States are compared by reference with the stored monitoring and triggered
                // objects. Entering triggered holds back a RaiseOnlyOnClearedCondition alarm until
                // _ClearedCondition is set true again.
                if (_CurrentAlarmState == _Monitoring)
                {
                    ResetCondition();
                }
                else if (_CurrentAlarmState == _Triggered)
                {
                    _ClearedCondition = false;
                }
            }
        }
    }
}
