/*
 * Loads the channel catalogue once, when the singleton is first touched, mapping each channel ID
 * to its measurement type, and creates Channel objects lazily so each ID gets one shared instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using Torrimex.Obdatra.Common;

namespace Torrimex.Obdatra.ChannelManager
{
    /// <summary>
    /// Hands out the channels of the catalogue in Channels.xml, one instance per channel ID.
    /// </summary>
    public class ChannelManager
    {
        private static readonly ChannelManager _Instance = new ChannelManager();

        private readonly Dictionary<string, string> _MeasurementTypes = new Dictionary<string, string>();
        private readonly Dictionary<string, Channel> _Channels = new Dictionary<string, Channel>();

        private ChannelManager()
        {
            foreach (XElement channel in XDocument.Load(Path.Combine(AppSettingsHelper.DataFolder, "Channels.xml")).Root.Elements("Channel"))
            {
                // A repeated ID throws ArgumentException during loading; a missing MeasurementType
                // attribute stores null, which GetUnitInfo later maps to the unitless fallback.
                _MeasurementTypes.Add((string)channel.Attribute("ID"), (string)channel.Attribute("MeasurementType"));
            }
        }

        public static ChannelManager Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Returns null for an ID that the catalogue does not hold.
        /// </summary>
        public IChannel GetUserChannelByID(string id)
        {
            lock (_Channels)
            {
                Channel channel;
                // Because this runs under the lock, two callers asking for the same new ID get the
                // same instance.
                if (!_Channels.TryGetValue(id, out channel) && _MeasurementTypes.ContainsKey(id))
                {
                    channel = new Channel(id, _MeasurementTypes[id]);
                    _Channels.Add(id, channel);
                }
                return channel;
            }
        }
    }
}
