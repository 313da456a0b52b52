/*
 * Drives live limit alarms through the shared alarm service fixture by setting channel values and
 * waiting for the state events they cause. Each test takes the fixture's Mark before acting, so
 * that WaitFor and EventsSince see only later events. Each test also puts its channels back inside
 * their limits at the end, because the Collection attribute shares one fixture across classes and
 * a leftover reading would carry into later tests.
 */
using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.ChannelManager;
using Torrimex.Obdatra.Common.UnitConversion;
using Xunit;

namespace Torrimex.Obdatra.AlarmManagement.Tests
{
    [Collection("AlarmService")]
    public class LimitAlarmTests
    {
        private readonly AlarmServiceFixture _Service;

        public LimitAlarmTests(AlarmServiceFixture service)
        {
            _Service = service;
        }

        [Fact]
        public void AReadingUnderTheLowerLimitRaisesTheLowAlarmAndAReadingBackInsideClearsIt()
        {
            int mark = _Service.Mark;
            AlarmServiceFixture.GetChannel("Vessel.Depth").SetValue(1.0);

            AlarmServiceFixture.AlarmEvent raised = _Service.WaitFor("Vessel.Depth", State.Triggered, mark);
            Assert.Equal("_alarmMessage_Vessel.Depth_Low", raised.MessageID);
            // Values carries the lower limit, 2, not the reading 1. The settings tests see it
            // follow a changed limit to 3.
            Assert.Equal("2", raised.Values);
            // The same trigger is also written to the alarm log, found here by id, state and
            // values.
            Assert.NotEmpty(AlarmServiceFixture.LogRows("AlarmId = 'Vessel.Depth' and AlarmState = 'Triggered' and AlarmValues = '2'"));

            AlarmServiceFixture.GetChannel("Vessel.Depth").SetValue(5.0);
            _Service.WaitFor("Vessel.Depth", State.NotAlarming, mark);
        }

        [Fact]
        public void TheHeadingBandThroughNorthRaisesOnlyOutsideItWithTheSharedMessage()
        {
            int mark = _Service.Mark;
            AlarmServiceFixture.GetChannel("Nav.Heading").SetValue(355.0);
            // 355 lies within the band through north, so no event is expected; this is checked at
            // once, without waiting.
            Assert.Empty(_Service.EventsSince(mark, "Nav.Heading"));

            AlarmServiceFixture.GetChannel("Nav.Heading").SetValue(20.0);
            AlarmServiceFixture.AlarmEvent raised = _Service.WaitFor("Nav.Heading", State.Triggered, mark);
            Assert.Equal("_alarmMessage_Nav.Heading", raised.MessageID);
            // The values hold the reading 20, followed by 350 and 10, the ends of the band that
            // wraps past 0.
            Assert.Equal("20|350|10", raised.Values);

            // This moves the heading back inside the band so that the alarm clears for later
            // tests; the clearing is not awaited.
            AlarmServiceFixture.GetChannel("Nav.Heading").SetValue(0.0);
        }

        [Fact]
        public void ABreachAfterTheFirstWaitsTheDelayAndIsRaisedByTheTimer()
        {
            Channel speed = AlarmServiceFixture.GetChannel("Vessel.SOG");
            int mark = _Service.Mark;
            speed.SetValue(11.0);
            // The first breach is raised at once, without waiting for the delay.
            Assert.Equal("20", _Service.WaitFor("Vessel.Speed", State.Triggered, mark).Values);
            speed.SetValue(5.0);
            _Service.WaitFor("Vessel.Speed", State.NotAlarming, mark);

            mark = _Service.Mark;
            speed.SetValue(11.0);
            // A second breach raises nothing at once. WaitFor then sees the trigger when the
            // delay's timer fires; the next test shows a Delay of 3.
            Assert.Empty(_Service.EventsSince(mark, "Vessel.Speed"));
            _Service.WaitFor("Vessel.Speed", State.Triggered, mark);

            speed.SetValue(5.0);
        }

        [Fact]
        public void TheDelayControlIsGivenForUserAlarmsOnly()
        {
            // Only user alarms are returned: GPS, a system alarm, and an unknown id both give
            // null.
            Assert.Equal(3, AlarmManager.Instance.GetUserAlarm("Vessel.Speed").Delay);
            Assert.Null(AlarmManager.Instance.GetUserAlarm("GPS"));
            Assert.Null(AlarmManager.Instance.GetUserAlarm("No.Such.Alarm"));
        }

        [Fact]
        public void ADisplayUnitChoiceReachesTheAlarmsUnitAndLimit()
        {
            Channel depth = AlarmServiceFixture.GetChannel("Vessel.Depth");
            // The test starts inside the limit so that the unit changes while the alarm is clear.
            depth.SetValue(5.0);
            NauticalFormatProvider.Instance.SetDisplayUnit("Depth", "ft");
            try
            {
                int mark = _Service.Mark;
                depth.SetValue(1.0);
                AlarmServiceFixture.AlarmEvent raised = _Service.WaitFor("Vessel.Depth", State.Triggered, mark);
                Assert.Equal("ft", raised.Units);
                // The 2 m limit shows as 6.56 ft (2 × 3.2808 ≈ 6.56), so the values follow the
                // display unit as well as the units text.
                Assert.Equal("6.56", raised.Values);
            }
            finally
            {
                // This runs even when an assert fails, so the metre unit and a clear alarm are
                // back in place for the shared fixture.
                depth.SetValue(5.0);
                NauticalFormatProvider.Instance.SetDisplayUnit("Depth", "m");
            }
        }
    }
}
