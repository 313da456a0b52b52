/*
 * Carries one alarm's raise or clear to subscribers as thirteen values in constructor order; the
 * shown handlers for this event take the same thirteen parameters in the same order.
 */
using System;

using Torrimex.Obdatra.Alarm.Common;
using Torrimex.Obdatra.EventMediatorInterface;

namespace Torrimex.Obdatra.EventMediatorPublishableEvents
{
    /// <summary>
    /// An alarm raised or cleared, for the client apps to show.
    /// </summary>
    public class AlarmEventArgs : PublishableEvent
    {
        /// <summary>
        /// The arguments go to the base unchanged, so their order must stay in step with the
        /// parameter lists of the handlers subscribed to this event.
        /// </summary>
        public AlarmEventArgs(Guid alarmEventID, string alarmID, AttributeSetting majorVisualNotification, AttributeSetting minorVisualNotification, AttributeSetting clearsAfterTimeout, int timeoutInSeconds, AlarmLevel alarmLevel, Audible audibleSetting, State alarmState, string alarmMessageID, string[] alarmValues, string alarmUnits, AttributeSetting userSettable)
            : base(alarmEventID, alarmID, majorVisualNotification, minorVisualNotification, clearsAfterTimeout, timeoutInSeconds, alarmLevel, audibleSetting, alarmState, alarmMessageID, alarmValues, alarmUnits, userSettable)
        {
        }
    }
}
