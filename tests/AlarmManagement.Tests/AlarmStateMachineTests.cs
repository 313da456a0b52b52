/*
 * Drives alarms through their states by writing channel readings and commands, then checks the
 * events the shared fixture recorded after a mark and the rows in the alarm log. Most tests put
 * their channels at a quiet reading before taking the mark and restore what they changed, since
 * the whole collection shares one running alarm manager whose state carries over between tests.
 */
using System.Linq;

using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.ChannelManager;
using Xunit;

namespace Torrimex.Obdatra.AlarmManagement.Tests
{
    [Collection("AlarmService")]
    public class AlarmStateMachineTests
    {
        private readonly AlarmServiceFixture _Service;

        public AlarmStateMachineTests(AlarmServiceFixture service)
        {
            _Service = service;
        }

        [Fact]
        public void AnOngoingBreachRaisesOnceAndAJumpAcrossTheBandRaisesTheOtherSide()
        {
            var depth = AlarmServiceFixture.GetChannel("Vessel.Depth");
            // 5 lies inside the depth band, so the mark is taken from a non-alarming state.
            depth.SetValue(5.0);
            int mark = _Service.Mark;

            depth.SetValue(120.0);
            // A second reading still above the band must not raise again; Assert.Single checks
            // that only one event followed the mark.
            depth.SetValue(130.0);
            var high = Assert.Single(_Service.EventsSince(mark, "Vessel.Depth"));
            Assert.Equal(State.Triggered, high.State);
            Assert.Equal("_alarmMessage_Vessel.Depth_High", high.MessageID);
            // The event's value is 100 although the reading was 120, so the alarm reports its
            // limit rather than the reading.
            Assert.Equal("100", high.Values);
            // Exactly one Triggered log row for the high message, so the repeated breach did not
            // log either.
            Assert.Single(AlarmServiceFixture.LogRows("AlarmId = 'Vessel.Depth' and AlarmMessageId = '_alarmMessage_Vessel.Depth_High' and AlarmState = 'Triggered'"));

            // Jumping from 130 straight to 1 crosses the whole band: the high alarm goes
            // NotAlarming, then the low alarm triggers, three events in all.
            depth.SetValue(1.0);
            var events = _Service.EventsSince(mark, "Vessel.Depth");
            Assert.Equal(new[] { State.Triggered, State.NotAlarming, State.Triggered }, events.Select(e => e.State));
            Assert.Equal("_alarmMessage_Vessel.Depth_Low", events[2].MessageID);
            Assert.Equal("2", events[2].Values);

            // Back inside the band so later tests start without a depth alarm.
            depth.SetValue(5.0);
        }

        [Fact]
        public void AnAcknowledgedNoDataAlarmStaysQuietUntilTheDataReturns()
        {
            int mark = _Service.Mark;
            // Clears the GPS no-data alarm that the fixture waited for at start-up.
            new ClearAlarmCmd("GPS").Execute();
            _Service.WaitFor("GPS", State.NotAlarming, mark);

            // Position data is still missing, yet the raise of the acknowledged alarm yields no
            // Triggered event.
            new RaiseAlarmCmd("GPS", new string[0]).Execute();
            Assert.DoesNotContain(_Service.EventsSince(mark, "GPS"), e => e.State == State.Triggered);

            int rows = AlarmServiceFixture.LogRows("AlarmId = 'GPS'").Length;
            // The returning data adds no GPS log row: the counts before and after must be equal.
            AlarmServiceFixture.GetChannel("Nav.Position").SetValue("59.9 10.7");
            Assert.Equal(rows, AlarmServiceFixture.LogRows("AlarmId = 'GPS'").Length);

            // Once data has returned, the same raise triggers again; the clear afterwards leaves
            // GPS quiet for other tests.
            new RaiseAlarmCmd("GPS", new string[0]).Execute();
            _Service.WaitFor("GPS", State.Triggered, mark);
            new ClearAlarmCmd("GPS").Execute();
        }

        [Fact]
        public void ALostChannelRaisesTheNoDataAlarmAndReturningDataClearsIt()
        {
            Channel depth = AlarmServiceFixture.GetChannel("Vessel.Depth");
            depth.SetValue(5.0);
            int mark = _Service.Mark;

            // Losing the channel raises the generic no-data message, whose value is the alarm's
            // display name rather than a reading.
            depth.SetUnavailable();
            AlarmServiceFixture.AlarmEvent raised = _Service.WaitFor("Vessel.Depth", State.Triggered, mark);
            Assert.Equal("_alarmMessage_Alarm_NoData", raised.MessageID);
            Assert.Equal("Depth Alarm", raised.Values);

            // A fresh reading clears it; WaitFor polls rather than asserting at once.
            depth.SetValue(5.0);
            _Service.WaitFor("Vessel.Depth", State.NotAlarming, mark);
        }

        [Fact]
        public void NoNoDataAlarmForTheCrossTrackErrorOrWhileAlarmIfNoDataIsOff()
        {
            AlarmServiceFixture.GetChannel("Nav.Heading").SetValue(0.0);
            // Readings end a stand-down that an earlier clear of the cross-track error started.
            IUserAlarm xte = AlarmServiceFixture.GetUserAlarm("Nav.Waypoint.Next.XTE");
            // Polled for up to ten seconds, writing a reading on each pass, until the alarm is
            // back in Monitoring.
            AlarmServiceFixture.Until(() =>
            {
                AlarmServiceFixture.GetChannel("Nav.Waypoint.Next.XTE").SetValue(0.0);
                return xte.CurrentAlarmState == xte.Monitoring;
            });
            // AlarmIfNoData is switched on for the cross-track error, so its silence below is not
            // due to that setting.
            AlarmServiceFixture.UpdateAlarmConfiguration("Nav.Waypoint.Next.XTE", "AlarmIfNoData", "Y");
            Assert.Equal(AttributeSetting.Y, xte.AlarmIfNoData);
            int mark = _Service.Mark;

            AlarmServiceFixture.GetChannel("Nav.Heading").SetUnavailable();
            AlarmServiceFixture.GetChannel("Nav.Waypoint.Next.XTE").SetUnavailable();
            Assert.Empty(_Service.EventsSince(mark, "Nav.Heading"));
            Assert.Empty(_Service.EventsSince(mark, "Nav.Waypoint.Next.XTE"));

            // Restores the setting so later losses of this channel raise nothing.
            AlarmServiceFixture.UpdateAlarmConfiguration("Nav.Waypoint.Next.XTE", "AlarmIfNoData", "N");
        }
    }
}
