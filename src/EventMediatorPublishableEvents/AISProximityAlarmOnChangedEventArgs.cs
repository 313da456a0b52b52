using Torrimex.Obdatra.EventMediatorInterface;

namespace Torrimex.Obdatra.EventMediatorPublishableEvents
{
    /// <summary>
    /// The AIS proximity alarm switched on or off.
    /// </summary>
    public class AISProximityAlarmOnChangedEventArgs : PublishableEvent
    {
        public AISProximityAlarmOnChangedEventArgs(bool value)
            : base(value)
        {
        }
    }
}
