using Torrimex.Obdatra.EventMediatorInterface;

namespace Torrimex.Obdatra.EventMediatorPublishableEvents
{
    /// <summary>
    /// The AIS lost-target alarm switched on or off.
    /// </summary>
    public class AISLostShipAlarmOnChangedEventArgs : PublishableEvent
    {
        public AISLostShipAlarmOnChangedEventArgs(bool value)
            : base(value)
        {
        }
    }
}
