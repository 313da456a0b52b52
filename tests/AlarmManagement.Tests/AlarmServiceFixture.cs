using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;

using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.AlarmManagement;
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
    /// The alarm manager is a process-wide singleton that cannot start again after Shutdown: the
    /// tests share one, started on the shipped data, and record every published alarm event.
    /// </summary>
    [CollectionDefinition("AlarmService")]
    public class AlarmServiceFixture : ICollectionFixture<AlarmServiceFixture>, IDisposable
    {
        public class AlarmEvent
        {
            public string AlarmID;
            public State State;
            public string MessageID;
            public string Values;
            public string Units;
        }

        private readonly List<AlarmEvent> _Events = new List<AlarmEvent>();

        public AlarmServiceFixture()
        {
            File.Delete(Path.Combine(AppSettingsHelper.DataFolder, "AlarmLog.xml"));
            EventMediatorFacade.Subscribe(this);
            AlarmManager.Instance.Start();
            // GPS has the longest wait before its channel is hooked; its no-data alarm marks that
            // every channel is watched.
            WaitFor("GPS", State.Triggered, since: 0);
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
            for (int waited = 0; waited < 10000; waited += 50)
            {
                AlarmEvent found = EventsSince(since, alarmID).FirstOrDefault(e => e.State == state);
                if (found != null)
                {
                    return found;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException(string.Format("no {0} event for {1}", state, alarmID));
        }

        public static Channel GetChannel(string id)
        {
            return (Channel)ChannelManager.ChannelManager.Instance.GetUserChannelByID(id);
        }

        public static DataRow[] LogRows(string filter)
        {
            return DataCache.Instance.GetDataSet(typeof(AlarmLog)).Tables[0].Select(filter);
        }

        public void Dispose()
        {
            AlarmManager.Instance.Shutdown();
            EventMediatorFacade.Unsubscribe(this);
        }
    }
}
