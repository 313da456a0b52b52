/*
 * Read-only contract for a channel: name, measurement type, availability, latest value and
 * display-unit information, with an event for a change to each of the last three.
 */
using System;

using Torrimex.Obdatra.Common.UnitConversion;

namespace Torrimex.Obdatra.ChannelManager
{
    /// <summary>
    /// One value the server receives from its instruments.
    /// </summary>
    public interface IChannel
    {
        string ChannelName { get; }

        bool IsAvailable { get; }

        object CurrentValue { get; }

        string MeasurementType { get; }

        IUnitConversionInformation ChannelUnitInfo { get; }

        event EventHandler CurrentValueChanged;

        event EventHandler IsAvailableChanged;

        event EventHandler ChannelUnitInfoChanged;
    }
}
