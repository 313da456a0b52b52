/*
 * Raises the Anchor alarm by command, then shuts the alarm manager down and checks that shutdown
 * clears it with a single NotAlarming event and leaves no Triggered row in the alarm log. Its own
 * class fixture and Shutdown collection keep it apart from the shared alarm service.
 */
using Torrimex.Obdatra.Alarm.Common;
using Xunit;

namespace Torrimex.Obdatra.AlarmManagement.Tests
{
    [Collection("Shutdown")]
    public class ShutdownTests : IClassFixture<AlarmServiceFixture>
    {
        private readonly AlarmServiceFixture _Service;

        public ShutdownTests(AlarmServiceFixture service)
        {
            _Service = service;
        }

        [Fact]
        public void ShutdownClearsTheAlarmsStillRaised()
        {
            new RaiseAlarmCmd("Anchor", new[] { "40" }).Execute();
            // The mark is taken after the raise, so only events from Shutdown are counted.
            int mark = _Service.Mark;

            AlarmManager.Instance.Shutdown();

            Assert.Equal(State.NotAlarming, Assert.Single(_Service.EventsSince(mark, "Anchor")).State);
            Assert.Empty(AlarmServiceFixture.LogRows("AlarmState = 'Triggered'"));
        }
    }
}
