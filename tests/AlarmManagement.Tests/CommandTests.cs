/*
 * Exercises the alarm commands and the manager's public calls against the shared running service:
 * raising and clearing by command, the arrival channel, concurrent triggers, the stand-down after
 * a clear, alarms that wait for their condition to clear, log lookups by values, and the trace for
 * unknown IDs. Tests look only at events after a mark taken from the fixture, and most clear what
 * they raised so the next test starts quiet.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.ChannelManager;
using Xunit;

namespace Torrimex.Obdatra.AlarmManagement.Tests
{
    [Collection("AlarmService")]
    public class CommandTests
    {
        private readonly AlarmServiceFixture _Service;

        public CommandTests(AlarmServiceFixture service)
        {
            _Service = service;
        }

        [Fact]
        public void RaiseCommandsAndTheArrivalChannelRaiseTheirAlarms()
        {
            int mark = _Service.Mark;
            new RaiseAlarmCmd("Anchor", new string[0]).Execute();
            Assert.Equal("_alarmMessage_Anchor", _Service.WaitFor("Anchor", State.Triggered, mark).MessageID);
            new ClearAlarmCmd("Anchor").Execute();

            Channel arrived = AlarmServiceFixture.GetChannel("Nav.Dest.Arrived");
            // With an empty next-waypoint name, arrival must raise nothing.
            AlarmServiceFixture.GetChannel("Nav.Waypoint.Next.Name").SetValue("");
            arrived.SetValue("true");
            Assert.Empty(_Service.EventsSince(mark, "Nav.Dest.Arrived"));
            // Arrived is put back to false before the name is set, so the next true is again a
            // change of value.
            arrived.SetValue("false");
            AlarmServiceFixture.GetChannel("Nav.Waypoint.Next.Name").SetValue("WP7");
            arrived.SetValue("true");
            // The raised event's value is the waypoint name, WP7.
            Assert.Equal("WP7", _Service.WaitFor("Nav.Dest.Arrived", State.Triggered, mark).Values);

            arrived.SetValue("false");
            new ClearAlarmCmd("Nav.Dest.Arrived").Execute();
        }

        [Fact]
        public void TwoCallersRaisingAnAlarmAtOnceRaiseItOnce()
        {
            IAlarm anchor = AlarmManager.GetAlarms().GetAlarm("Anchor");
            int mark = _Service.Mark;
            for (int i = 0; i < 100; i++)
            {
                // Per round, ready counts the two tasks; each spins until both have incremented
                // it, so their Trigger calls start as close together as possible.
                int ready = 0;
                Action raise = () =>
                {
                    Interlocked.Increment(ref ready);
                    SpinWait.SpinUntil(() => Volatile.Read(ref ready) == 2);
                    anchor.Trigger();
                };
                Task.WaitAll(Task.Run(raise), Task.Run(raise));
                // Acknowledged after both tasks end, so each round starts from an alarm that can
                // trigger.
                anchor.Acknowledge();
            }
            // 100 rounds of two callers must give exactly 100 Triggered events: one per round,
            // none lost and none doubled.
            Assert.Equal(100, _Service.EventsSince(mark, "Anchor").Count(e => e.State == State.Triggered));
        }

        [Fact]
        public void AClearedAlarmIsLoggedAndStandsDownForItsPeriod()
        {
            Channel xte = AlarmServiceFixture.GetChannel("Nav.Waypoint.Next.XTE");
            // From 0 to 120 crosses the cross-track limit from a quiet reading.
            xte.SetValue(0.0);
            int mark = _Service.Mark;
            xte.SetValue(120.0);
            _Service.WaitFor("Nav.Waypoint.Next.XTE", State.Triggered, mark);

            new ClearAlarmCmd("Nav.Waypoint.Next.XTE").Execute();
            _Service.WaitFor("Nav.Waypoint.Next.XTE", State.NotAlarming, mark);
            // The filter matches rows not Monitoring or lacking a cleared time, so an empty result
            // means every row of this alarm was closed.
            Assert.Empty(AlarmServiceFixture.LogRows("AlarmId = 'Nav.Waypoint.Next.XTE' and (AlarmState <> 'Monitoring' or AlarmClearedDateTime is null)"));

            // A new breach raises only once the period has passed; port of the track raises as
            // starboard does, the cross-track error being judged by its magnitude.
            mark = _Service.Mark;
            Stopwatch clock = Stopwatch.StartNew();
            // Each pass writes 0 then -120 to re-breach every 50 ms; the first event must come 4
            // to 6 seconds after the stopwatch starts, which bounds the stand-down.
            AlarmServiceFixture.Until(() =>
            {
                xte.SetValue(0.0);
                xte.SetValue(-120.0);
                return _Service.EventsSince(mark, "Nav.Waypoint.Next.XTE").Count > 0;
            });
            Assert.InRange(clock.Elapsed.TotalSeconds, 4, 6);

            new ClearAlarmCmd("Nav.Waypoint.Next.XTE").Execute();
        }

        [Fact]
        public void ARaiseOnlyOnClearedConditionAlarmWaitsForTheConditionToClear()
        {
            AlarmServiceFixture.GetChannel("Nav.Waypoint.Next.Name").SetValue("WP8");
            int mark = _Service.Mark;
            // The argument x is not the event's value: the value comes from the next-waypoint
            // name, WP8.
            new RaiseAlarmCmd("Vessel.SwitchingToNextLeg", new[] { "x" }).Execute();
            Assert.Equal("WP8", _Service.WaitFor("Vessel.SwitchingToNextLeg", State.Triggered, mark).Values);
            new ClearAlarmCmd("Vessel.SwitchingToNextLeg").Execute();

            mark = _Service.Mark;
            // A raise straight after the clear gives no event, since the alarm's condition has not
            // been cleared.
            new RaiseAlarmCmd("Vessel.SwitchingToNextLeg", new[] { "x" }).Execute();
            Assert.Empty(_Service.EventsSince(mark, "Vessel.SwitchingToNextLeg"));

            // Clearing the condition lets the following raise through.
            AlarmManager.Instance.ClearConditionForTheAlarm("Vessel.SwitchingToNextLeg");
            new RaiseAlarmCmd("Vessel.SwitchingToNextLeg", new[] { "x" }).Execute();
            _Service.WaitFor("Vessel.SwitchingToNextLeg", State.Triggered, mark);
            new ClearAlarmCmd("Vessel.SwitchingToNextLeg").Execute();
            // Cleared again at the end so a later raise of this alarm is not held back.
            AlarmManager.Instance.ClearConditionForTheAlarm("Vessel.SwitchingToNextLeg");
        }

        [Fact]
        public void TheLogTellsWhetherAnAlarmWithTheseValuesIsTriggered()
        {
            new RaiseAlarmCmd("Radar.GuardZone1", new[] { "3" }).Execute();
            // The values are passed quoted, as '3'; the lookup is true while the alarm is
            // Triggered and false after the clear.
            Assert.True(AlarmLogger.CheckIfAlarmWithParametersIsTriggered("Radar.GuardZone1", "'3'"));

            new ClearAlarmCmd("Radar.GuardZone1").Execute();
            Assert.False(AlarmLogger.CheckIfAlarmWithParametersIsTriggered("Radar.GuardZone1", "'3'"));
        }

        [Fact]
        public void AnUnknownAlarmIDIsTracedAndRaisesNothing()
        {
            StringWriter trace = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(trace);
            // A listener on the global Trace captures the messages; the finally removes it so
            // other tests don't write into this StringWriter.
            Trace.Listeners.Add(listener);
            try
            {
                int mark = _Service.Mark;
                new RaiseAlarmCmd("No.Such.Alarm", new string[0]).Execute();
                new ClearAlarmCmd("No.Such.Alarm").Execute();
                // RaiseDynamicAlarm reports the unknown ID by returning false.
                Assert.False(AlarmManager.Instance.RaiseDynamicAlarm("No.Such.Alarm", 1));
                Assert.Empty(_Service.EventsSince(mark, "No.Such.Alarm"));
                Assert.Contains("Raise Alarm could not find Alarm No.Such.Alarm", trace.ToString());
                Assert.Contains("Clear Alarm could not find Alarm No.Such.Alarm", trace.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }
    }
}
