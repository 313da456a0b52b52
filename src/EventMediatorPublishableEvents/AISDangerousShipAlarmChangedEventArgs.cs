using Torrimex.Obdatra.EventMediatorInterface;

namespace Torrimex.Obdatra.EventMediatorPublishableEvents
{
    /// <summary>
    /// The AIS dangerous-target alarm switched on or off.
    /// </summary>
    public class AISDangerousShipAlarmChangedEventArgs : PublishableEvent
    {
        public AISDangerousShipAlarmChangedEventArgs(bool value)
            : base(value)
        {
        }
    }
}
