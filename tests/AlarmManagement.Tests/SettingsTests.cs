/*
 * Checks how alarm configuration reaches the running alarm manager: the alarms built at start,
 * live edits to the AlarmConfiguration data set, guard zone switches published on the event
 * mediator, and the alarm log's row limit. The tests run against the shared AlarmService fixture,
 * take its Mark before acting, and restore what they change so that later tests see the configured
 * limits and switches.
 */
using System;
using System.Data;
using System.Linq;

using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.ChannelManager;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Xunit;

namespace Torrimex.Obdatra.AlarmManagement.Tests
{
    [Collection("AlarmService")]
    public class SettingsTests
    {
        private readonly AlarmServiceFixture _Service;

        public SettingsTests(AlarmServiceFixture service)
        {
            _Service = service;
        }

        [Fact]
        public void TheStartBuildsTheConfiguredAlarmsAppliesTheSwitchesAndResetsTheOldLog()
        {
            AlarmConfiguration config = (AlarmConfiguration)DataCache.Instance.GetDataSet(typeof(AlarmConfiguration));
            foreach (AlarmConfiguration.AlarmRow row in config.Alarm)
            {
                // Every configuration row yields an alarm except the row the fixture made
                // unparsable, which is skipped while the other rows are still built.
                Assert.Equal(row.AlarmID != AlarmServiceFixture.UNPARSABLE_ALARM_ID, AlarmManager.GetAlarms().GetAlarm(row.AlarmID) != null);
            }
            // GPS is built as a SystemAlarm, the kind that GetUserAlarm does not return.
            Assert.IsType<SystemAlarm>(AlarmManager.GetAlarms().GetAlarm("GPS"));

            Assert.Equal(AttributeSetting.Y, AlarmServiceFixture.GetUserAlarm("Radar.GuardZone1").AlarmOn);
            Assert.Equal(AttributeSetting.N, AlarmServiceFixture.GetUserAlarm("AIS.DangerousAISObject").AlarmOn);
            // The one log row with EARLIER_RUN_EVENT_ID has its state set to Reset by the start.
            Assert.Equal("Reset", AlarmServiceFixture.LogRows("AlarmEventId = '" + AlarmServiceFixture.EARLIER_RUN_EVENT_ID + "'").Single()["AlarmState"]);
        }

        [Fact]
        public void ASettingsChangeReachesTheLiveAlarm()
        {
            Channel depth = AlarmServiceFixture.GetChannel("Vessel.Depth");
            depth.SetValue(5.0);
            int mark = _Service.Mark;
            // Raising the lower limit from 2 to 3 makes 2.5 a breach, and the values report the
            // new limit, 3.
            AlarmServiceFixture.UpdateAlarmConfiguration("Vessel.Depth", "InvariantLowerLimit", 3.0);
            depth.SetValue(2.5);
            Assert.Equal("3", _Service.WaitFor("Vessel.Depth", State.Triggered, mark).Values);

            // Switching AlarmOn to N clears the raised alarm, and a later reading of 1.0 raises
            // nothing.
            AlarmServiceFixture.UpdateAlarmConfiguration("Vessel.Depth", "AlarmOn", "N");
            _Service.WaitFor("Vessel.Depth", State.NotAlarming, mark);
            mark = _Service.Mark;
            depth.SetValue(1.0);
            Assert.Empty(_Service.EventsSince(mark, "Vessel.Depth"));

            // This restores the reading, the switch and the limit of 2 that the limit tests
            // expect.
            depth.SetValue(5.0);
            AlarmServiceFixture.UpdateAlarmConfiguration("Vessel.Depth", "AlarmOn", "Y");
            AlarmServiceFixture.UpdateAlarmConfiguration("Vessel.Depth", "InvariantLowerLimit", 2.0);
        }

        [Fact]
        public void AGuardZoneSwitchReachesTheConfigurationAndTheAlarm()
        {
            // Publishing the switch for zone 2 writes Y into that zone's AlarmOn in the cached
            // configuration.
            EventMediatorFacade.Publish(new RadarGuardZoneOnOffChanged(2, "true"));
            AlarmConfiguration config = (AlarmConfiguration)DataCache.Instance.GetDataSet(typeof(AlarmConfiguration));
            Assert.Equal("Y", config.Alarm.Rows.Find("Radar.GuardZone2")["AlarmOn"]);

            int mark = _Service.Mark;
            // Once the guard zone is switched on, its alarm is raised by command, with no channel
            // value.
            new RaiseAlarmCmd("Radar.GuardZone2", new string[0]).Execute();
            _Service.WaitFor("Radar.GuardZone2", State.Triggered, mark);

            // This clears the alarm and switches the zone off again for later tests.
            new ClearAlarmCmd("Radar.GuardZone2").Execute();
            EventMediatorFacade.Publish(new RadarGuardZoneOnOffChanged(2, "false"));
        }

        [Fact]
        public void TheLogDropsItsOldestRowsPastItsLimit()
        {
            AlarmLog log = new AlarmLog();
            DateTime start = DateTime.Now;
            foreach (int minutes in new[] { 2, 0, 3, 1 })
            {
                // The rows get event ids 2, 0, 3 and 1, and times of start plus that many minutes,
                // with a limit of 3. When the fourth row arrives, the oldest by time, 0, is
                // dropped even though it was added second. Age decides which row goes, not
                // insertion order.
                new AddAlarmCacheAccessor(new object[] { minutes.ToString(), "Anchor", "", "High", "", "", "", start.AddMinutes(minutes), DBNull.Value, "Triggered", "" }, 3).AccessCache(log);
            }
            // Deleted rows stay in the DataTable until changes are accepted, so they are filtered
            // out here; the surviving rows keep their insertion order.
            Assert.Equal(new[] { "2", "3", "1" }, log.AlarmEventLog.Rows.Cast<DataRow>().Where(row => row.RowState != DataRowState.Deleted).Select(row => (string)row["AlarmEventId"]));
        }
    }
}
