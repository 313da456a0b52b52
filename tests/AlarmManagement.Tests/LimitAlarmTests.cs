using System.Threading;

using Torrimex.Obdatra.Alarm.Common;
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
        public void AReadingUnderTheLowerLimitRaisesTheLowAlarmAndLogsIt()
        {
            int mark = _Service.Mark;
            AlarmServiceFixture.GetChannel("Vessel.Depth").SetValue(1.0);

            AlarmServiceFixture.AlarmEvent raised = _Service.WaitFor("Vessel.Depth", State.Triggered, mark);
            Assert.Equal("_alarmMessage_Vessel.Depth_Low", raised.MessageID);
            Assert.Equal("2", raised.Values);
            Assert.NotEmpty(AlarmServiceFixture.LogRows("AlarmId = 'Vessel.Depth' and AlarmState = 'Triggered' and AlarmValues = '2'"));

            AlarmServiceFixture.GetChannel("Vessel.Depth").SetValue(5.0);
        }
    }
}
