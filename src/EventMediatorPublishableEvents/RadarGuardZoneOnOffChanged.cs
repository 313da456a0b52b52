using Torrimex.Obdatra.EventMediatorInterface;

namespace Torrimex.Obdatra.EventMediatorPublishableEvents
{
    /// <summary>
    /// A radar guard zone's alarm switched on ("true") or off.
    /// </summary>
    public class RadarGuardZoneOnOffChanged : PublishableEvent
    {
        public RadarGuardZoneOnOffChanged(int id, string set)
            : base(id, set)
        {
        }
    }
}
