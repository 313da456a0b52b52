/*
 * Keeps the alarm set for the master node. Start rebuilds the shared static alarm collection: it
 * copies the persisted radar guard zone and AIS on/off switches into the cached alarm
 * configuration, then builds one user or system alarm for each configuration row. Callers raise,
 * acknowledge and clear alarms by ID, and dynamic alarms are copied per target under the template
 * ID followed by the target number, then removed when cleared. Event mediator handlers write
 * on/off changes back to the cached configuration, and when that dataset is reported updated,
 * changed user-alarm attributes are pushed into the live alarms. A one-second timer re-checks
 * delayed user alarms, and most methods return early while the collection is null, before Start or
 * after Shutdown.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using System.Data;
using System.Diagnostics;
using System.Reflection;

using Torrimex.Obdatra.ChannelManager;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.SingletonManagement;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.TraceLoggingFilters;
using Torrimex.Obdatra.Alarm.Common;

using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Obdatra.EventMediatorPublishableEvents;

using Torrimex.Toolkit.Collections;
using Torrimex.Toolkit.ExceptionManagement;

using System.Timers;

namespace Torrimex.Obdatra.AlarmManagement
{
    /// <summary>
    /// Singleton whose only instance is created by the static constructor, so the first touch of
    /// the type throws unless this node is the master.
    /// </summary>
    public class AlarmManager
    {
        public const string ALARM_MESSAGE = "_alarmMessage_";
        public const string ALARM_NAME = "_alarmName_";
        public const string ALARM_NODATA = "_alarmMessage_Alarm_NoData";

        /// <summary>
        /// Chooses which rows AddAlarms reads; the member name is formatted into a DataTable
        /// filter, so it must match the AlarmType column text exactly, e.g. 'User' or 'System'.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public enum AlarmType
        {
            User,
            System,
        };

        /// <summary>
        /// Used for the start and stop Info messages; verbose and error notes in this class go
        /// through TraceLogFilter.Default instead.
        /// </summary>
        public static TraceLogFilter TraceLogFilter = TraceLogFilters.Alarm;

        /// <summary>
        /// Fetched in Start and locked by AddAlarms, so it must be set before AddAlarms runs, since
        /// lock throws on a null reference.
        /// </summary>
        static AlarmConfiguration _AlarmConfiguration = null;

        /// <summary>
        /// Live alarms, including per-target dynamic copies; null before Start and after Shutdown,
        /// which most methods test before use. The timer handler locks on this object while it
        /// walks the values.
        /// </summary>
        static AlarmsCollection _Alarms = null;

        /// <summary>
        /// Assigned once by the static constructor and never replaced.
        /// </summary>
        static AlarmManager _Instance;
        
        static object syncRoot = new object();
        /// <summary>
        /// Captured when the type is initialised; RaiseAlarm reads the next-waypoint name channel
        /// through it.
        /// </summary>
        static ChannelManager.ChannelManager _CM = ChannelManager.ChannelManager.Instance;

        /// <summary>
        /// Evaluated once at type initialisation, so a later change to the fix quality source is
        /// not seen by RaiseAlarm; when it is not GPS, the "GPS" alarm is never raised.
        /// </summary>
        static bool _CheckGPSChannel = AppSettingsHelper.FixQualitySource == FixQualitySource.GPS;

        //used to check alarms after a delay
        Timer _DelayTimer;

        /// <summary>
        /// Returns the one instance made by the static constructor; no lazy creation happens here.
        /// </summary>
        public static AlarmManager Instance
        {
            [DebuggerStepThrough]
            get { return _Instance; }
        }

        /// <summary>
        /// Marks the type as instantiating in the singleton registry around construction. If the
        /// constructor throws, INSTANTIATED is never set and the type initializer fails, so every
        /// later use of AlarmManager throws TypeInitializationException.
        /// </summary>
        static AlarmManager()
        {
            SingletonRegistry.SetInstantiationState(MethodInfo.GetCurrentMethod().DeclaringType, InstantiationState.CURRENTLY_INSTANTIATING);
            _Instance = new AlarmManager();
            SingletonRegistry.SetInstantiationState(MethodInfo.GetCurrentMethod().DeclaringType, InstantiationState.INSTANTIATED);
        }

        /// <summary>
        /// Creates the delay timer but does not start it; Start does that last, once the collection
        /// exists.
        /// </summary>
        AlarmManager()
        {
            // AlarmManager is NEVER supposed to run on the Slave.
            if (!NodeConfigHelper.Instance.IsMaster)
                throw new ApplicationException("AlarmManager should only run on the master machine");

            // check whether any alarms are delayed once per second
            _DelayTimer = new Timer(1000);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler can run
            // at the same time as calls from other threads.
            _DelayTimer.Elapsed += new ElapsedEventHandler(_DelayTimer_Elapsed);
        }

        /// <summary>
        /// Runs once a second after Start. While holding the lock on the collection, it passes
        /// every alarm value to DoActionPerItems, which applies CheckAlarmCondition to those that
        /// IsDelayedAlarm selects.
        /// </summary>
        private void _DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_Alarms)
            {
                DoActionPerItems<IAlarm>.Execute(_Alarms.Values, IsDelayedAlarm, CheckAlarmCondition);
            }
        }

        /// <summary>
        /// Selects only user alarms with a positive Delay; system alarms and a Delay of 0 or below
        /// are skipped on every tick.
        /// </summary>
        private bool IsDelayedAlarm(IAlarm alarm)
        {
            IUserAlarm userAlarm = alarm as IUserAlarm;
            return userAlarm != null && userAlarm.Delay > 0;
        }

        /// <summary>
        /// Pushes a delayed alarm back to receiving data only when it is not alarming, switched on
        /// and its delay is settable.
        /// </summary>
        private void CheckAlarmCondition(IAlarm alarm)
        {
            // The cast cannot fail here, because only alarms that passed IsDelayedAlarm reach this
            // action.
            IUserAlarm userAlarm = (IUserAlarm)alarm;

            // check to see that the alarm can be enabled and it's not already raised or raised by mistake
            if (userAlarm.AlarmState == State.NotAlarming &&
                userAlarm.AlarmOn == AttributeSetting.Y &&
                userAlarm.DelaySettable == AttributeSetting.Y)
                userAlarm.CurrentAlarmState.ReceivingData();
        }

        /// <summary>
        /// Must run before any raise or clear, since it replaces the collection with an empty one
        /// and discards any dynamic copies already held. The persisted switches are written first,
        /// before the configuration is fetched and alarms are built from it.
        /// </summary>
        public void Start()
        {
            // Set up all the alarms
          _Alarms = new AlarmsCollection();
          // A failure in either update is swallowed so that startup continues with whatever
          // configuration is cached.
          try
          {
              UpdateRadarGuardZoneAlarms();
          }
          catch
          {
            }

            try
            {
              UpdateAISAlarms();
            }
            catch (Exception)
            {
            }

            AlarmLogger.ResetOutstandingAlarms();

            // Fetched after the two updates above and kept in the static field that AddAlarms
            // locks and filters.
            _AlarmConfiguration = DataCache.Instance.GetDataSet(typeof(AlarmConfiguration), true) as AlarmConfiguration;

            // User alarms are added before system alarms, one for each configuration row of that
            // type.
            AddAlarms(AlarmType.User);
            AddAlarms(AlarmType.System);
            
            // Subscribing only after the collection is filled means the handlers below find the
            // alarms in place.
            EventMediatorFacade.Subscribe(this);

            TraceLogFilter.WriteLine(TraceLevel.Info, "Started Alarm Manager");

            // Started last, so the first delay pass sees a fully built collection.
            _DelayTimer.Start();
        }

        /// <summary>
        /// Update Radar Guard Zone On/Off states according to persisted states
        /// </summary>
        /// <returns>whether the update was successful</returns>
        private bool UpdateRadarGuardZoneAlarms()
        {
            // Returns false only when the radar settings dataset is missing. A missing setting row
            // is skipped and a failed cache update is published, and both cases still return true.
            RadarSettingsData radarSettings = DataCache.Instance.GetDataSet(typeof(RadarSettingsData), true) as RadarSettingsData;
            if (radarSettings == null)
            {
                return false;
            }

            // Guard zone 2 is handled first, then guard zone 1; the two blocks are independent and
            // share only the gzRow variable.
            RadarSettingsData.SettingRow gzRow = radarSettings.Setting.FindBySettingName("GZ2On");
            if (gzRow != null)
            {
                IDictionary updates = new ListDictionary();
                // The value is lower-cased before the comparison, so "True" gives "Y", while any
                // other text, such as "1" or "on", gives "N".
                string newState = gzRow.SettingLastSetValue.ToLower() == "true" ? "Y" : "N";
                updates.Add("AlarmOn", newState);

                try
                {
                    // Sets only the AlarmOn column of the Alarm row whose key is
                    // "Radar.GuardZone2" in the cached AlarmConfiguration.
                    DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { "Radar.GuardZone2" }, updates));
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                }
            }

            // The same update for guard zone 1, keyed "Radar.GuardZone1", which matches the name
            // OnRadarGZOnOffChanged builds for id 1.
            gzRow = radarSettings.Setting.FindBySettingName("GZ1On");
            if (gzRow != null)
            {
                IDictionary updates = new ListDictionary();
                string newState = gzRow.SettingLastSetValue.ToLower() == "true" ? "Y" : "N";
                updates.Add("AlarmOn", newState);

                try
                {
                    DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { "Radar.GuardZone1" }, updates));
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                }
            }

            return true;
        }

        /// <summary>
        /// Update AIS alarm states according to persisted states
        /// </summary>
        /// <returns>whether the update was successful</returns>
        private bool UpdateAISAlarms()
        {
            // Like the radar update, but it reads the SettingValue column of the global settings,
            // and it returns false only when that dataset is missing.
            ObdatraGlobalSettings obdatraSettings = DataCache.Instance.GetDataSet(typeof(ObdatraGlobalSettings), true) as ObdatraGlobalSettings;
            if (obdatraSettings == null)
            {
                return false;
            }

            // Each of the three AIS settings maps to one alarm row: lost ship to
            // AIS.LostAISObject, proximity to AIS.Proximity and dangerous ship to
            // AIS.DangerousAISObject.
            ObdatraGlobalSettings.GlobalSettingsRow gsRow = obdatraSettings.GlobalSettings.FindBySettingName("AISLostShipAlarmOn");
            if (gsRow != null)
            {
                IDictionary updates = new ListDictionary();
                string newState = gsRow.SettingValue.ToLower() == "true" ? "Y" : "N";
                updates.Add("AlarmOn", newState);

                try
                {
                    DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { "AIS.LostAISObject" }, updates));
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                }
            }

            gsRow = obdatraSettings.GlobalSettings.FindBySettingName("AISProximityAlarmOn");
            if (gsRow != null)
            {
                IDictionary updates = new ListDictionary();
                string newState = gsRow.SettingValue.ToLower() == "true" ? "Y" : "N";
                updates.Add("AlarmOn", newState);

                try
                {
                    DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { "AIS.Proximity" }, updates));
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                }
            }

            // This setting name has no "On" suffix, unlike the other two, so the lookup must use
            // it exactly as written.
            gsRow = obdatraSettings.GlobalSettings.FindBySettingName("AISDangerousShipAlarm");
            if (gsRow != null)
            {
                IDictionary updates = new ListDictionary();
                string newState = gsRow.SettingValue.ToLower() == "true" ? "Y" : "N";
                updates.Add("AlarmOn", newState);

                try
                {
                    DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { "AIS.DangerousAISObject" }, updates));
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                }
            }

            return true;
        }


        /// <summary>
        /// Builds alarms of one type from the cached configuration, each row in its own try block.
        /// A row whose string columns do not parse, because GetSetting or Enum.Parse throws, is
        /// logged and skipped while the rest still load.
        /// </summary>
        static void AddAlarms(AlarmType alarmType)
        {
            lock (_AlarmConfiguration)
            {
                // For AlarmType.User the filter becomes "AlarmType = 'User'".
                string filter = string.Format("AlarmType = '{0}'", alarmType);
                AlarmConfiguration.AlarmRow[] rows = _AlarmConfiguration.Alarm.Select(filter) as AlarmConfiguration.AlarmRow[];

                BaseAlarm alarm = null;

                foreach (AlarmConfiguration.AlarmRow row in rows)
                {
                    try
                    {
                        IChannel alarmChannel = null;

                        // A ChannelID of "NA" leaves the channel null. Any other ID is looked up
                        // in the channel manager, and if it is still not found the alarm is built
                        // with a null channel.
                        if (row.ChannelID != "NA") //read the value from the cache
                        {
                            alarmChannel = ChannelManager.ChannelManager.Instance.GetUserChannelByID(row.ChannelID);
                            if (alarmChannel == null)
                            {
                                alarmChannel = ChannelManager.ChannelManager.Instance.GetUserChannelByID(row.ChannelID);
                            }
                        }
                        switch (alarmType)
                        {
                            case AlarmType.User:
                                // User alarms carry the settable attributes (on/off, upper and
                                // lower limits, delay, no-data monitoring), each taken straight
                                // from the row.
                                alarm = new UserAlarm(row.AlarmID,
                                                      row.AlarmName,
                                                      GetSetting(row.MajorVisualNotication),
                                                      GetSetting(row.MinorVisualNotification),
                                                      GetSetting(row.ClearsAfterTimeout),
                                                      row.TimeoutInSeconds,
                                                      GetSetting(row.ClearsWhenConditionClears),
                                                      (AlarmLevel)Enum.Parse(typeof(AlarmLevel), row.AlarmLevel),
                                                      alarmChannel,
                                                      (Audible)Enum.Parse(typeof(Audible), row.AudibleSetting),
                                                      GetSetting(row.AlarmOn),
                                                      GetSetting(row.UpperSettable),
                                                      row.InvariantUpperLimit,
                                                      GetSetting(row.LowerSettable),
                                                      row.InvariantLowerLimit,
                                                      GetSetting(row.DelaySettable),
                                                      row.Delay,
                                                      GetSetting(row.AlarmIfNoDataSettable),
                                                      GetSetting(row.AlarmIfNoData),
                                                      row.AlarmIfNoDataTimeToWaitBeforeMonitoring,
                                                      row.AlarmAcknowledgedStandDownPeriod,
                                                      GetSetting(row.UpperAndLowerMessages),
                                                      GetSetting(row.RaiseOnlyOnClearedCondition));
                                break;
                            case AlarmType.System:
                                // System alarms take fewer attributes, with no on/off, limits or
                                // delay, and add RadarClientActionRequired.
                                alarm = new SystemAlarm(row.AlarmID,
                                                        row.AlarmName,
                                                        GetSetting(row.MajorVisualNotication),
                                                        GetSetting(row.MinorVisualNotification),
                                                        GetSetting(row.ClearsAfterTimeout),
                                                        row.TimeoutInSeconds,
                                                        GetSetting(row.ClearsWhenConditionClears),
                                                        (AlarmLevel)Enum.Parse(typeof(AlarmLevel), row.AlarmLevel),
                                                        alarmChannel,
                                                        (Audible)Enum.Parse(typeof(Audible), row.AudibleSetting),
                                                        GetSetting(row.AlarmIfNoData),
                                                        row.AlarmIfNoDataTimeToWaitBeforeMonitoring,
                                                        row.AlarmAcknowledgedStandDownPeriod,
                                                        GetSetting(row.RadarClientActionRequired));
                                break;
                        }
                        if (alarm != null)
                        {
                            // When AIS is not in use, alarms whose ID starts with "AIS." are left
                            // out, so a later RaiseAlarm for them only logs that the alarm was not
                            // found.
                            if (!AppSettingsHelper.UseAIS && alarm.AlarmID.StartsWith("AIS."))
                            {
                                TraceLogFilter.Default.WriteLine(TraceLevel.Verbose, "Not addings AIS alarm {0}", row.AlarmID);
                                continue;
                            }
                            _Alarms.Add(alarm);
                        }
                    }
                    catch (Exception e)
                    {
                        // Only the exception message is logged; the row's alarm is not added.
                        TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Error reading alarm {0}: {1}", row.AlarmID, e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Hands out the live collection itself, which is null outside the Start to Shutdown span.
        /// </summary>
        internal static IAlarms GetAlarms()
        {
            return _Alarms;
        }

        public void RaiseAlarm(string alarmID, params string[] alarmStringValues)
        {
            // An empty values array is replaced by one empty string, so the alarm always gets at
            // least one message value.
            if (alarmStringValues.Length == 0)
                alarmStringValues = new string[] { string.Empty };

            // For the leg-switch alarm the first message value is replaced with the live name of
            // the next waypoint, but only while that channel is available. This writes into the
            // caller's array; the empty-array substitution above guarantees element 0 exists.
            if (alarmID == "Vessel.SwitchingToNextLeg" && _CM.GetUserChannelByID("Nav.Waypoint.Next.Name").IsAvailable)
            {
                alarmStringValues[0] = _CM.GetUserChannelByID("Nav.Waypoint.Next.Name").CurrentValue.ToString();
            }

            // The waypoint substitution above runs even before Start; only the lookup and raise
            // below need the collection.
            if (_Alarms == null)
                return;

            IAlarm alarm = _Alarms.GetAlarm(alarmID);
            if (alarm != null )
            {
                // The "GPS" alarm is dropped when fix quality does not come from GPS, as fixed at
                // type initialisation.
                if (alarmID == "GPS" && !_CheckGPSChannel)
                {
                    TraceLogFilter.Default.WriteLine(TraceLevel.Verbose, "Ignoring GPS alarm, not checking quality");
                    return;
                }
                alarm.DoRaiseAlarm(alarmStringValues);
            }
            else
            {
                // An unknown ID is logged, not thrown, so callers get no signal that nothing was
                // raised.
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Raise Alarm could not find Alarm {0}", alarmID);
            }
        }

        /// <summary>
        /// Returns false when the collection is missing, the ID is not in the dynamic list, the
        /// template is missing, the copy cannot be found after adding it, or the template is
        /// neither a SystemAlarm nor a UserAlarm. Returns true when a copy was raised now or
        /// already existed; in that last case nothing is raised again and the new message values
        /// are not used.
        /// </summary>
        public bool RaiseDynamicAlarm(string alarmID, int targetId, params string[] alarmStringValues)
        {
            if (_Alarms == null)
                return false;

            if (!AlarmDynamicList.IsDynamic(alarmID))
                return false;

            if (alarmStringValues.Length == 0)
                alarmStringValues = new string[] { string.Empty };

            // Per-target key: for alarmID "AIS.Proximity" and targetId 42 the copy is stored as
            // "AIS.Proximity42". Because the number is appended directly, targetId 4 and
            // targetId 42 of different base IDs must not produce the same string.
            string dynamicalarmid = alarmID + targetId.ToString();
            // An existing key means this target already has its own copy, so the else branch
            // returns true without raising it again.
            if (_Alarms.GetAlarm(dynamicalarmid) == null)
            {
                IAlarm alarm = _Alarms.GetAlarm(alarmID);

                if (alarm == null)
                {
                    TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Can not find Dynamic Alarm {0}", alarmID);
                    return false;
                }

                // The template's concrete class decides which copy is built, and SystemAlarm is
                // tried first.
                SystemAlarm systemalarm = alarm as SystemAlarm;

                if (systemalarm != null)
                {
                    // The copy keeps the template's own ID and name and gets a null channel, so
                    // only the key given to Add below tells copies for different targets apart.
                    SystemAlarm sysAlarm = new SystemAlarm(
                            systemalarm.AlarmID,
                            systemalarm.AlarmName,
                            systemalarm.MajorVisualNotification,
                            systemalarm.MinorVisualNotification,
                            systemalarm.ClearsAfterTimeout,
                            systemalarm.TimeoutInSeconds,
                            systemalarm.ClearsWhenConditionClears,
                            systemalarm.AlarmLevel,
                            null,
                            systemalarm.AudibleSetting,
                            systemalarm.AlarmIfNoData,
                            systemalarm.AlarmIfNoDataTimeToWaitBeforeMonitoring,
                            systemalarm.AlarmAcknowledgedStandDownPeriod,
                            systemalarm.RadarClientActionRequired);

                    // The copy is registered under the extra key targetId, so it is looked up below
                    // as alarmID + targetId; the template alarm stays in the collection untouched
                    // and can be copied again for other targets.
                    _Alarms.Add(sysAlarm, targetId.ToString());
                    // now try get again the created alarm else return false
                    if (_Alarms.GetAlarm(dynamicalarmid) != null)
                    {
                        // The copy is raised right after it is created, so the first call for a
                        // target both creates and raises it.
                        _Alarms.GetAlarm(dynamicalarmid).DoRaiseAlarm(alarmStringValues);
                        return true;
                    }
                    else
                        return false;
                }

                UserAlarm useralarm = alarm as UserAlarm;
                if (useralarm != null)
                {
                    // The copy is built with a null channel and UpperAndLowerMessages forced to
                    // N; every other attribute is taken from the template as it stands
                    // now.
                    UserAlarm usrAlarm = new UserAlarm(
                            useralarm.AlarmID,
                            useralarm.AlarmName,
                            useralarm.MajorVisualNotification,
                            useralarm.MinorVisualNotification,
                            useralarm.ClearsAfterTimeout,
                            useralarm.TimeoutInSeconds,
                            useralarm.ClearsWhenConditionClears,
                            useralarm.AlarmLevel,
                            null,
                            useralarm.AudibleSetting,
                            useralarm.AlarmOn,
                            useralarm.UpperSettable,
                            useralarm.InvariantUpperLimit,
                            useralarm.LowerSettable,
                            useralarm.InvariantLowerLimit,
                            useralarm.DelaySettable,
                            useralarm.Delay,
                            useralarm.AlarmIfNoDataSettable,
                            useralarm.AlarmIfNoData,
                            useralarm.AlarmIfNoDataTimeToWaitBeforeMonitoring,
                            useralarm.AlarmAcknowledgedStandDownPeriod,
                            AttributeSetting.N,
                            useralarm.RaiseOnlyOnClearedCondition);

                    // Registered under the target key just as the system copy is, so
                    // ClearDynamicAlarm can find it with the same concatenation.
                    _Alarms.Add(usrAlarm, targetId.ToString());
                    // now try get again the created alarm else return false
                    if (_Alarms.GetAlarm(dynamicalarmid) != null)
                    {
                        _Alarms.GetAlarm(dynamicalarmid).DoRaiseAlarm(alarmStringValues);
                        return true;
                    }
                    else
                        return false;
                }

                // Reached only when the template is neither a SystemAlarm nor a UserAlarm; nothing
                // is added to the collection.
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Can not raise Dynamic Alarm {0}", alarmID);
                return false;
            }
            else // already alarm raised! return true
            {
                return true;
            }
        }

        public void ClearDynamicAlarm(string alarmID, string targetId)
        {
            if (_Alarms == null)
                return;

            if (!AlarmDynamicList.IsDynamic(alarmID))
                return;

            // Unlike RaiseDynamicAlarm, targetId arrives here already as a string, so it must be
            // formatted exactly as targetId.ToString() was there, or the copy is not found.
            string dynamicalarmid = alarmID + targetId;
            // if the alarm exist then clear the alarm if it is raised

            IAlarm alarm = _Alarms.GetAlarm(dynamicalarmid);
            // A copy is acknowledged while Triggered and removed in any state, since
            // RaiseDynamicAlarm returns early while the key exists. An empty targetId names the
            // template itself, which stays so that targets can still be copied from it.
            if (alarm != null && alarm.AlarmState == State.Triggered)
            {
                // Acknowledging is needed only while Triggered; in other states the copy is simply
                // removed below.
                alarm.DoAcknowledgeAlarm();
            }
            if (alarm != null && dynamicalarmid != alarmID)
            {
                // Drop this "one-off" version of the row
                _Alarms.Remove(dynamicalarmid);
            }
        }

        /// <summary>
        /// Clears the condition for the alarm with the given ID.
        /// </summary>
        /// <param name="key">The unique ID for the alarm.</param>
        public void ClearConditionForTheAlarm(string key)
        {
            // Does nothing when the collection is missing or the ID is unknown, and unlike
            // ClearAlarm it logs nothing.
            if (_Alarms != null)
            {
                IAlarm alarm = _Alarms.GetAlarm(key);
                if (alarm != null)
                    alarm.DoClearCondition();
            }
        }

        public void ClearRadarTargetAlarms(string targetId)
        {
            if (_Alarms == null)
                return;

            // A per-target copy is keyed as its dynamic alarm's ID followed by the target number, so
            // only IDs that are such an ID plus exactly targetId are removed: a targetId of "1"
            // does not match target "12", and the template alarms never match.
            Predicate<object> selectTargetRelatedAlarms = delegate(object name) // ID contains "Target" and ends with targetId
                {
                    string id = name.ToString();
                    return id.Contains("Radar") &&
						   id.Contains("Target") &&
						   id.EndsWith(targetId) && !AlarmDynamicList.IsDynamic(id) &&
						   AlarmDynamicList.IsDynamic(id.Substring(0, id.Length - targetId.Length));
                };
            // Each matched copy is acknowledged whatever its state and then removed, unlike
            // ClearDynamicAlarm, which acknowledges only when Triggered.
            DoActionPerItems.DoActionCallback clear = delegate(object name)
                {
                    string id = name.ToString();
                    _Alarms.GetAlarm(id).DoAcknowledgeAlarm();
                    // Drop this "one-off" version of the row
                    _Alarms.Remove(id);
                };

            // Runs over the collection's ID list; the selection is made per ID and the callback
            // removes each match.
            DoActionPerItems.Execute(_Alarms.IDs, selectTargetRelatedAlarms, clear);
        }

        /// <summary>
        /// Acknowledges only a Triggered alarm and leaves it in the collection; other states are
        /// left as they are, and an unknown ID is logged.
        /// </summary>
        public void ClearAlarm(string alarmID)
        {
            if (_Alarms == null)
                return;

            IAlarm alarm = _Alarms.GetAlarm(alarmID);

            if (alarm != null)
            {
                if (alarm.AlarmState == State.Triggered)
                {
                    alarm.DoAcknowledgeAlarm();
                }
            }
            else
            {
                TraceLogFilter.Default.WriteLine(TraceLevel.Error, "Clear Alarm could not find Alarm {0}", alarmID);
            }
        }
        /// <summary>
        /// Called from the dataset-updated handler only for rows that are not System rows and only
        /// when the value differs, so the IUserAlarm cast is expected to succeed.
        /// </summary>
        private void UpdateAlarmOnOff(string alarmID, AttributeSetting newSetting)
        {
            if (_Alarms == null)
                return;

            if (_Alarms.GetAlarm(alarmID) != null)
            {
                IUserAlarm alarm = _Alarms.GetAlarm(alarmID) as IUserAlarm;
                alarm.AlarmOn = newSetting;
            }
        }
        /// <summary>
        /// A Delay above zero makes the alarm one of those the one-second timer pass selects; a
        /// Delay of 0 takes it out of that pass.
        /// </summary>
        private void UpdateAlarmDelay(string alarmID, int newSetting)
        {
            if (_Alarms == null)
                return;

            if (_Alarms.GetAlarm(alarmID) != null)
            {
                IUserAlarm alarm = _Alarms.GetAlarm(alarmID) as IUserAlarm;
                alarm.Delay = newSetting;
            }
        }
        /// <summary>
        /// Same pattern as UpdateAlarmOnOff, for the no-data alarm switch.
        /// </summary>
        private void UpdateAlarmIfNoData(string alarmID, AttributeSetting newSetting)
        {
            if (_Alarms == null)
                return;

            if (_Alarms.GetAlarm(alarmID) != null)
            {
                IUserAlarm alarm = _Alarms.GetAlarm(alarmID) as IUserAlarm;
                alarm.AlarmIfNoData = newSetting;
            }
        }
        /// <summary>
        /// AudibleSetting belongs to IAlarm, so this works for any alarm type without a cast.
        /// </summary>
        private void UpdateAlarmAudibleSetting(string alarmID, Audible newSetting)
        {
            if (_Alarms == null)
                return;

            if (_Alarms.GetAlarm(alarmID) != null)
            {
                IAlarm alarm = _Alarms.GetAlarm(alarmID);
                alarm.AudibleSetting = newSetting;
            }
        }
        /// <summary>
        /// ConvertUpperAndLowerLimits is called after each change to an invariant limit, in this
        /// setter and in the lower-limit setter alike.
        /// </summary>
        private void UpdateAlarmUpperLimit(string alarmID, double newSetting)
        {
            if (_Alarms == null)
                return;

            if (_Alarms.GetAlarm(alarmID) != null)
            {
                IUserAlarm alarm = _Alarms.GetAlarm(alarmID) as IUserAlarm;
                alarm.InvariantUpperLimit = newSetting;
                alarm.ConvertUpperAndLowerLimits();
            }
        }
        private void UpdateAlarmLowerLimit(string alarmID, double newSetting)
        {
            if (_Alarms == null)
                return;

            if (_Alarms.GetAlarm(alarmID) != null)
            {
                IUserAlarm alarm = _Alarms.GetAlarm(alarmID) as IUserAlarm;
                alarm.InvariantLowerLimit = newSetting;
                alarm.ConvertUpperAndLowerLimits();
            }
        }

        /// <summary>
        /// Returns null when the collection is missing, the ID is unknown or the alarm does not
        /// implement IUserAlarmDelayControl.
        /// </summary>
        public IUserAlarmDelayControl GetUserAlarm(string id)
        {
            if (_Alarms == null)
                return null;

            return _Alarms.GetAlarm(id) as IUserAlarmDelayControl;
        }

        /// <summary>
        /// Marks the singleton as spent, stops and discards the timer and unsubscribes from events
        /// before it shuts down and nulls the collection; after that, the public methods return
        /// early.
        /// </summary>
        public void Shutdown()
        {
            TraceLogFilter.WriteLine(TraceLevel.Info, "Shutting down Alarm Manager");

            SingletonRegistry.SetInstantiationState(MethodInfo.GetCurrentMethod().DeclaringType, InstantiationState.SPENT);

            //stop the timer
            _DelayTimer.Stop();
            _DelayTimer.Dispose();
            _DelayTimer = null;

            EventMediatorFacade.Unsubscribe(this);
            
            if (_Alarms != null)
            {
                _Alarms.ShutDown();
                _Alarms = null;
            }
        }

        /// <summary>
        /// Enum.Parse is case-sensitive, so "Y" gives AttributeSetting.Y, while an unknown name
        /// throws ArgumentException; AddAlarms catches this per row, but the dataset-updated
        /// handler does not.
        /// </summary>
        private static AttributeSetting GetSetting(string setting)
        {
            return (AttributeSetting)Enum.Parse(typeof(AttributeSetting), setting);
        }

        /// <summary>
        /// Removes per-target copies of one AIS alarm. For cat "AIS.Proximity", "AIS.Proximity42"
        /// matches, while "AIS.Proximity" itself does not because the length test fails, so the
        /// template stays and can be copied again.
        /// </summary>
        private void ClearAISAlarmInCategory(string cat)
        {
            if (_Alarms == null)
                return;

            Predicate<object> selectSubCategory = delegate(object name)
                 {
                     string corename = name.ToString();
                     return corename.Contains(cat) && corename.Length > cat.Length;
                 };
            // Each matched copy is acknowledged and then removed.
            DoActionPerItems.DoActionCallback clear = delegate(object name)
                {
                    string id = name.ToString();
                    _Alarms.GetAlarm(id).DoAcknowledgeAlarm();
                    // Drop this "one-off" version of the row
                    _Alarms.Remove(id);
                };

            DoActionPerItems.Execute(_Alarms.IDs, selectSubCategory, clear);
        }

        /// <summary>
        /// Unlike ClearAISAlarmInCategory, the selector has no length test, so an ID equal to key,
        /// or one that only contains it, matches as well and is acknowledged and removed.
        /// </summary>
        private void ClearAISAlarm(string key)
        {
            if (_Alarms == null)
                return;

            Predicate<object> select = delegate(object name)
                {
                    return name.ToString().Contains(key);
                };
            DoActionPerItems.DoActionCallback clear = delegate(object name)
                {
                    string id = name.ToString();
                    _Alarms.GetAlarm(id).DoAcknowledgeAlarm();
                    // Drop this "one-off" version of the row
                    _Alarms.Remove(id);
                };

            DoActionPerItems.Execute(_Alarms.IDs, select, clear);
        }


        /// <summary>
        /// Changes only the AlarmOn column of the cached configuration row; the live alarm picks up
        /// the new value in OnCachedDataSetUpdatedEventArgs when that dataset is reported updated.
        /// </summary>
        [EventHandler(typeof(RadarGuardZoneOnOffChanged), false)]
        protected void OnRadarGZOnOffChanged(int id, string set)
        {
            if (_Alarms == null)
                return;

            IDictionary updates = new ListDictionary();
            string newState = set.ToLower() == "true" ? "Y" : "N";
            updates.Add("AlarmOn", newState);

            // For id 2 the row key is "Radar.GuardZone2", the same key Start updates from the
            // persisted GZ2On setting.
            string alarmName = "Radar.GuardZone" + id.ToString();

            try
            {
                DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { alarmName }, updates));
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(e);
            }
        }

        /// <summary>
        /// Switching off first acknowledges and removes every per-target lost-ship copy, then
        /// records the new state in the cached configuration; switching on only records it.
        /// </summary>
        [EventHandler(typeof(AISLostShipAlarmOnChangedEventArgs))]
        private void OnAISLostShipAlarmChanged(bool alarmOn)
        {
            if (!alarmOn)
                ClearAISAlarmInCategory("AIS.LostAISObject");

            IDictionary updates = new ListDictionary();
            string newState = alarmOn ? "Y" : "N";
            updates.Add("AlarmOn", newState);

            string alarmName = "AIS.LostAISObject";

            try
            {
                DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { alarmName }, updates));
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(e);
            }
        }

        /// <summary>
        /// Same sequence as the lost-ship handler, for the dangerous-ship alarm and its per-target
        /// copies.
        /// </summary>
        [EventHandler(typeof(AISDangerousShipAlarmChangedEventArgs))]
        private void OnAISDangerousShipAlarmChanged(bool alarmOn)
        {
            if (!alarmOn)
                ClearAISAlarmInCategory("AIS.DangerousAISObject");

            IDictionary updates = new ListDictionary();
            string newState = alarmOn ? "Y" : "N";
            updates.Add("AlarmOn", newState);

            string alarmName = "AIS.DangerousAISObject";

            try
            {
                DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { alarmName }, updates));
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(e);
            }
        }

        /// <summary>
        /// Same sequence again, for the proximity alarm; copies such as "AIS.Proximity42" are
        /// cleared when it is switched off.
        /// </summary>
        [EventHandler(typeof(AISProximityAlarmOnChangedEventArgs))]
        private void OnAISProximityAlarmOnChanged(bool alarmOn)
        {
            if (!alarmOn)
                ClearAISAlarmInCategory("AIS.Proximity");

            IDictionary updates = new ListDictionary();
            string newState = alarmOn ? "Y" : "N";
            updates.Add("AlarmOn", newState);

            string alarmName = "AIS.Proximity";

            try
            {
                DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { alarmName }, updates));
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(e);
            }
        }

        /// <summary>
        /// Reacts only to the AlarmConfiguration dataset. For each non-System row whose ID is in
        /// the collection, it compares six attributes with the live alarm and applies only those
        /// that differ. Per-target copies are not updated, since they are keyed by template ID plus
        /// target.
        /// </summary>
        [EventHandler(typeof(CachedDataSetUpdatedEventArgs), false)]
        public void OnCachedDataSetUpdatedEventArgs(string datasetName)
        {
            if (datasetName == typeof(AlarmConfiguration).FullName)
            {
                AlarmConfiguration ds = (AlarmConfiguration)DataCache.Instance.GetDataSet(typeof(AlarmConfiguration));
                
                foreach (AlarmConfiguration.AlarmRow row in ds.Alarm)
                {
                    if (row.AlarmType == "System") //Don't need to do an update
                        continue;

                    string alarmID = row.AlarmID;

                    // Looks up the template by the row's own ID, so a row whose alarm was left
                    // out, such as an AIS alarm when AIS is off, gives null and is skipped.
                    IUserAlarm alarm = (IUserAlarm)_Alarms.GetAlarm(alarmID);
                    if (alarm != null)
                    {
                        if (GetSetting(row.AlarmOn) != alarm.AlarmOn)
                        {
                            UpdateAlarmOnOff(alarmID, GetSetting(row.AlarmOn));
                        }
                        if (row.Delay != alarm.Delay)
                        {
                            UpdateAlarmDelay(alarmID, row.Delay);
                        }
                        if (GetSetting(row.AlarmIfNoData) != alarm.AlarmIfNoData)
                        {
                            UpdateAlarmIfNoData(alarmID, GetSetting(row.AlarmIfNoData));
                        }
                        // The audible text is parsed with Enum.Parse, so a value that names no
                        // Audible member throws out of this handler.
                        if ((Audible)Enum.Parse(typeof(Audible), row.AudibleSetting) != alarm.AudibleSetting)
                        {
                            UpdateAlarmAudibleSetting(alarmID, (Audible)Enum.Parse(typeof(Audible), row.AudibleSetting));
                        }
                        // Each limit change goes through its own setter, and each setter
                        // recalculates the limits after the change.
                        if (row.InvariantLowerLimit != alarm.InvariantLowerLimit)
                        {
                            UpdateAlarmLowerLimit(alarmID, row.InvariantLowerLimit);
                        }
                        if (row.InvariantUpperLimit != alarm.InvariantUpperLimit)
                        {
                            UpdateAlarmUpperLimit(alarmID, row.InvariantUpperLimit);
                        }
                    }
                }
            }
        }
    }
}
