/*
 * Writes alarm activity into the cached AlarmLog data set by handing accessor objects to
 * DataCache.Instance.AccessDataCache. The static constructor builds the one instance and tells
 * SingletonRegistry before and after construction, and the private constructor asks the cache for
 * the AlarmLog data set. Triggered and cleared events go through the instance, while resetting
 * outstanding alarms and the triggered-alarm check are static. Each method catches any exception
 * and publishes it through ExceptionManager instead of rethrowing it.
 */
using System;
using System.Diagnostics;
using System.Reflection;

using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.Common.DateTimeProvider;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.SingletonManagement;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Obdatra.AlarmManagement
{
    public class AlarmLogger
    {
        #region Singleton Creation Members
        /// <summary>
        /// Set once by the static constructor, so it is non-null once type initialization succeeds.
        /// </summary>
        private static AlarmLogger _Instance;

        public static AlarmLogger Instance
        {
            [DebuggerStepThrough]
            get { return _Instance; }
        }

        static AlarmLogger()
        {
            // The registry sees the type as currently instantiating while the private constructor
            // runs, and as instantiated only after the assignment returns; if construction throws,
            // the second call is not reached.
            SingletonRegistry.SetInstantiationState(MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.CURRENTLY_INSTANTIATING);
            _Instance = new AlarmLogger();
            SingletonRegistry.SetInstantiationState(MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.INSTANTIATED);
        }
        #endregion // Singleton Creation Members

        #region Member Variables
        /// <summary>
        /// The most rows the alarm log keeps; the oldest are dropped first.
        /// </summary>
        private const int MAX_LOG_ROWS = 1000;
        #endregion // Member Variables

        #region Ctor
        private AlarmLogger()
        {
            // The returned data set is discarded; the call only makes the cache obtain the
            // AlarmLog data set when the singleton is built.
            DataCache.Instance.GetDataSet (typeof (AlarmLog));
        }
        #endregion // Ctor

        public void LogTriggered(string alarmEventID,
                                 string alarmID,
                                 string alarmMessageID,
                                 string alarmLevel,
                                 string alarmChannelName,
                                 string alarmAction,
                                 string alarmValues,
                                 DateTime alarmEventDateTime,
                                 string alarmState,
                                 string alarmUnits)
        {
            // The values are positional, so their order must match what AddAlarmCacheAccessor
            // reads. The time slot takes NSDateTime.Instance.Now at the moment of logging, the
            // next slot is DBNull.Value, and MAX_LOG_ROWS goes along as the row cap.
            var cacheAccessor = new AddAlarmCacheAccessor(new object[]{
                    alarmEventID,
                    alarmID,
                    alarmMessageID,
                    alarmLevel,
                    alarmChannelName,
                    alarmAction,
                    alarmValues,
                    NSDateTime.Instance.Now,
                    DBNull.Value,
                    alarmState,
                    alarmUnits
                },MAX_LOG_ROWS);
            try
            {
                DataCache.Instance.AccessDataCache (cacheAccessor);
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(e);
            }
        }

        public void LogCleared(string alarmEventID, string alarmID)
        {
            try
            {
                DataCache.Instance.AccessDataCache(new AcknowledgeAlarmCacheAccessor(alarmID));
            }
            catch(Exception e)
            {
                ExceptionManager.Publish(e);
            }
        }

        public static void ResetOutstandingAlarms()
        {
            try
            {
                DataCache.Instance.AccessDataCache(new ResetUnacknowledgedAlarmsCacheAccessor());
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(e);
            }
        }

        public static bool CheckIfAlarmWithParametersIsTriggered(string alarmId, string parameters)
        {
            try
            {
                // The accessor's result is unboxed to bool; a failing cast lands in the catch like
                // any cache error.
                return (bool)DataCache.Instance.AccessDataCache(new CheckIfAlarmWithParametersIsTriggeredCacheAccessor(alarmId, parameters));
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(e);
                // False covers both an untriggered alarm and a failed check; callers cannot tell
                // the two apart.
                return false;
            }
        }
    }
}
