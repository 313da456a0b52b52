using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.ChannelManager;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Xunit;

namespace Torrimex.Obdatra.AlarmManagement.Tests
{
    /// <summary>
    /// The alarm manager is a process-wide singleton that cannot start again after Shutdown: it is
    /// started once, on the shipped data, and every published alarm event is recorded. Before the
    /// start, the log gets a row left 'Triggered' by an earlier run and the configuration a row
    /// that does not parse.
    /// </summary>
    [CollectionDefinition("AlarmService")]
    public class AlarmServiceFixture : ICollectionFixture<AlarmServiceFixture>
    {
        public const string EARLIER_RUN_EVENT_ID = "earlier-run";
        public const string UNPARSABLE_ALARM_ID = "Unparsable.Level";

        public class AlarmEvent
        {
            public string AlarmID;
            public State State;
            public string MessageID;
            public string Values;
            public string Units;
        }

        private static readonly List<AlarmEvent> _Events = new List<AlarmEvent>();
        private static bool _Started;

        public AlarmServiceFixture()
        {
            lock (_Events)
            {
                if (_Started)
                {
                    return;
                }
                _Started = true;
            }
            AlarmLog log = new AlarmLog();
            log.AlarmEventLog.Rows.Add(EARLIER_RUN_EVENT_ID, "Anchor", "_alarmMessage_Anchor", "High", "Anchor.Distance", "", "", DateTime.Now.AddDays(-1), DBNull.Value, "Triggered", "");
            log.WriteXml(Path.Combine(AppSettingsHelper.DataFolder, "AlarmLog.xml"));

            string configFile = Path.Combine(AppSettingsHelper.DataFolder, "AlarmConfiguration.xml");
            XDocument config = XDocument.Load(configFile);
            XElement unparsable = new XElement(config.Root.Elements().First());
            unparsable.SetAttributeValue("AlarmID", UNPARSABLE_ALARM_ID);
            unparsable.SetAttributeValue("AlarmLevel", "Severe");
            config.Root.Elements().Where(e => (string)e.Attribute("AlarmID") == UNPARSABLE_ALARM_ID).Remove();
            config.Root.Add(unparsable);
            config.Save(configFile);

            EventMediatorFacade.Subscribe(this);
            AlarmManager.Instance.Start();
            // GPS has the longest wait before its channel is hooked; its no-data alarm marks that
            // every channel is watched.
            WaitFor("GPS", State.Triggered, 0);
        }

        [EventHandler(typeof(AlarmEventArgs), false)]
        private void OnAlarmEvent(Guid alarmEventID, string alarmID, AttributeSetting majorVisualNotification, AttributeSetting minorVisualNotification, AttributeSetting clearsAfterTimeout, int timeoutInSeconds, AlarmLevel alarmLevel, Audible audibleSetting, State alarmState, string alarmMessageID, string[] alarmValues, string alarmUnits, AttributeSetting userSettable)
        {
            lock (_Events)
            {
                _Events.Add(new AlarmEvent { AlarmID = alarmID, State = alarmState, MessageID = alarmMessageID, Values = string.Join("|", alarmValues), Units = alarmUnits });
            }
        }

        /// <summary>
        /// The number of events so far, to look only at the ones that follow.
        /// </summary>
        public int Mark
        {
            get { lock (_Events) { return _Events.Count; } }
        }

        public List<AlarmEvent> EventsSince(int mark, string alarmID)
        {
            lock (_Events)
            {
                return _Events.Skip(mark).Where(e => e.AlarmID == alarmID).ToList();
            }
        }

        /// <summary>
        /// Polls, for at most ten seconds, for an event of the alarm in that state after the mark.
        /// </summary>
        public AlarmEvent WaitFor(string alarmID, State state, int since)
        {
            AlarmEvent found = null;
            Until(() => (found = EventsSince(since, alarmID).FirstOrDefault(e => e.State == state)) != null);
            return found;
        }

        /// <summary>
        /// Polls the condition for at most ten seconds.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            for (int waited = 0; !condition(); waited += 50)
            {
                if (waited > 10000)
                {
                    throw new TimeoutException();
                }
                Thread.Sleep(50);
            }
        }

        public static Channel GetChannel(string id)
        {
            return (Channel)ChannelManager.ChannelManager.Instance.GetUserChannelByID(id);
        }

        internal static IUserAlarm GetUserAlarm(string id)
        {
            return (IUserAlarm)AlarmManager.GetAlarms().GetAlarm(id);
        }

        /// <summary>
        /// A settings screen's change of one alarm's configuration.
        /// </summary>
        public static void UpdateAlarmConfiguration(string alarmID, string column, object value)
        {
            ListDictionary updates = new ListDictionary();
            updates.Add(column, value);
            DataCache.Instance.AccessDataCache(new UpdateRowAccessor(typeof(AlarmConfiguration).FullName, "Alarm", new object[] { alarmID }, updates));
        }

        public static DataRow[] LogRows(string filter)
        {
            return DataCache.Instance.GetDataSet(typeof(AlarmLog)).Tables[0].Select(filter);
        }
    }
}
