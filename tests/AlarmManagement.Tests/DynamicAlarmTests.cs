/*
 * Checks dynamic alarms, the per-target copies of a template alarm that the manager registers
 * under the template ID followed by the target key, such as AIS.Proximity with key 42 as
 * AIS.Proximity42. Events still carry the template ID, so tests filter by it and read the key from
 * the values. Each test checks one rule: copies vanish when cleared, clearing one radar target
 * leaves the others, listing survives concurrent changes, and switching an AIS alarm off drops its
 * targets.
 */
using System.Threading.Tasks;

using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Xunit;

namespace Torrimex.Obdatra.AlarmManagement.Tests
{
    [Collection("AlarmService")]
    public class DynamicAlarmTests
    {
        private readonly AlarmServiceFixture _Service;

        public DynamicAlarmTests(AlarmServiceFixture service)
        {
            _Service = service;
        }

        [Fact]
        public void ADynamicAlarmIsRaisedOncePerTargetUntilItIsCleared()
        {
            int mark = _Service.Mark;
            Assert.True(AlarmManager.Instance.RaiseDynamicAlarm("AIS.Proximity", 42, "42"));
            // A second raise for the same target returns true but adds no event.
            Assert.True(AlarmManager.Instance.RaiseDynamicAlarm("AIS.Proximity", 42, "42"));
            Assert.Equal("42", Assert.Single(_Service.EventsSince(mark, "AIS.Proximity")).Values);

            new ClearDynamicAlarmCmd("AIS.Proximity", "42").Execute();
            _Service.WaitFor("AIS.Proximity", State.NotAlarming, mark);
            // Clearing removes the copy from the collection, not only its state.
            Assert.Null(AlarmManager.GetAlarms().GetAlarm("AIS.Proximity42"));

            // A copy cleared by its own key is still dropped when its target clears, and a clear
            // of the template keeps the template.
            mark = _Service.Mark;
            AlarmManager.Instance.RaiseDynamicAlarm("AIS.Proximity", 42, "42");
            _Service.WaitFor("AIS.Proximity", State.Triggered, mark);
            new ClearAlarmCmd("AIS.Proximity42").Execute();
            new ClearDynamicAlarmCmd("AIS.Proximity", "42").Execute();
            Assert.Null(AlarmManager.GetAlarms().GetAlarm("AIS.Proximity42"));

            // The template itself can be raised and cleared directly, and new targets still raise
            // afterwards.
            new RaiseAlarmCmd("AIS.Proximity", new string[0]).Execute();
            new ClearAlarmCmd("AIS.Proximity").Execute();
            Assert.True(AlarmManager.Instance.RaiseDynamicAlarm("AIS.Proximity", 43, "43"));
            new ClearDynamicAlarmCmd("AIS.Proximity", "43").Execute();
        }

        [Fact]
        public void ClearingARadarTargetsAlarmsLeavesTheOtherTargets()
        {
            AlarmManager.Instance.RaiseDynamicAlarm("Radar.TargetLost", 7, "7");
            AlarmManager.Instance.RaiseDynamicAlarm("Radar.TargetLost", 17, "17");
            int mark = _Service.Mark;

            // Key 7 leaves Radar.TargetLost17 Triggered even though 17 ends in 7.
            new ClearRadarTargetAlarmsCmd("7").Execute();
            Assert.Equal("7", _Service.WaitFor("Radar.TargetLost", State.NotAlarming, mark).Values);
            Assert.Null(AlarmManager.GetAlarms().GetAlarm("Radar.TargetLost7"));
            Assert.Equal(State.Triggered, AlarmManager.GetAlarms().GetAlarm("Radar.TargetLost17").AlarmState);

            new ClearRadarTargetAlarmsCmd("17").Execute();
        }

        [Fact]
        public void TheAlarmsCanBeListedWhileTargetsComeAndGo()
        {
            AlarmsCollection alarms = (AlarmsCollection)AlarmManager.GetAlarms();
            // A background task raises then clears targets 100 to 199 while this loop keeps
            // reading IDs and Values, which must neither be null nor throw.
            Task targets = Task.Run(() =>
            {
                for (int target = 100; target < 200; target++)
                {
                    AlarmManager.Instance.RaiseDynamicAlarm("Radar.TargetLost", target, target.ToString());
                }
                for (int target = 100; target < 200; target++)
                {
                    new ClearDynamicAlarmCmd("Radar.TargetLost", target.ToString()).Execute();
                }
            });
            while (!targets.IsCompleted)
            {
                Assert.NotNull(alarms.IDs);
                Assert.NotNull(alarms.Values);
            }
            // Wait rethrows, wrapped in an AggregateException, anything the task threw.
            targets.Wait();
        }

        [Fact]
        public void SwitchingAnAISAlarmOffClearsItsTargetsAndTheAlarm()
        {
            AlarmManager.Instance.RaiseDynamicAlarm("AIS.Proximity", 5, "5");
            int mark = _Service.Mark;

            EventMediatorFacade.Publish(new AISProximityAlarmOnChangedEventArgs(false));
            // Polls until AlarmOn reads N rather than assuming the handler ran during Publish.
            AlarmServiceFixture.Until(() => AlarmServiceFixture.GetUserAlarm("AIS.Proximity").AlarmOn == AttributeSetting.N);
            _Service.WaitFor("AIS.Proximity", State.NotAlarming, mark);
            // Switching off also removed the target copy AIS.Proximity5.
            Assert.Null(AlarmManager.GetAlarms().GetAlarm("AIS.Proximity5"));

            // Switched back on so later tests can raise AIS proximity targets.
            EventMediatorFacade.Publish(new AISProximityAlarmOnChangedEventArgs(true));
            AlarmServiceFixture.Until(() => AlarmServiceFixture.GetUserAlarm("AIS.Proximity").AlarmOn == AttributeSetting.Y);
        }
    }
}
