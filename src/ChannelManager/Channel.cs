/*
 * Holds one channel's latest value and availability, and raises events when either changes or when
 * the display unit of its measurement type changes. The constructor subscribes to the shared
 * NauticalFormatProvider's DisplayUnitChanged and Dispose removes the subscription; until Dispose,
 * the provider's event keeps the channel reachable.
 */
using System;

using Torrimex.Obdatra.Common.UnitConversion;

namespace Torrimex.Obdatra.ChannelManager
{
    /// <summary>
    /// A channel of the catalogue. It starts unavailable with no value; the instrument side sets
    /// its readings.
    /// </summary>
    public class Channel : IChannel, IDisposable
    {
        private readonly string _ChannelName;
        private readonly string _MeasurementType;
        private bool _IsAvailable;
        private object _CurrentValue;

        public event EventHandler CurrentValueChanged;

        public event EventHandler IsAvailableChanged;

        public event EventHandler ChannelUnitInfoChanged;

        internal Channel(string channelName, string measurementType)
        {
            _ChannelName = channelName;
            _MeasurementType = measurementType;
            NauticalFormatProvider.Instance.DisplayUnitChanged += OnDisplayUnitChanged;
        }

        public string ChannelName
        {
            get { return _ChannelName; }
        }

        public bool IsAvailable
        {
            get { return _IsAvailable; }
        }

        public object CurrentValue
        {
            get { return _CurrentValue; }
        }

        public string MeasurementType
        {
            get { return _MeasurementType; }
        }

        public IUnitConversionInformation ChannelUnitInfo
        {
            // Fetched on each read, so it gives the provider's shared instance for the type and
            // already reflects any SetDisplayUnit.
            get { return NauticalFormatProvider.Instance.GetUnitInfo(_MeasurementType); }
        }

        /// <summary>
        /// A reading, in the invariant unit: the channel becomes available if it was not.
        /// </summary>
        public void SetValue(object value)
        {
            _CurrentValue = value;
            if (!_IsAvailable)
            {
                _IsAvailable = true;
                Raise(IsAvailableChanged);
            }
            // Raised on every call, even when the value equals the previous one.
            Raise(CurrentValueChanged);
        }

        /// <summary>
        /// The instrument stopped sending.
        /// </summary>
        public void SetUnavailable()
        {
            // The last value is kept; only availability changes, and a second call raises nothing.
            if (_IsAvailable)
            {
                _IsAvailable = false;
                Raise(IsAvailableChanged);
            }
        }

        private void OnDisplayUnitChanged(object sender, EventArgs e)
        {
            // Reference comparison: SetDisplayUnit("Depth", "ft") sends Depth's shared instance,
            // so only channels of type Depth raise; a Speed channel holds a different instance and
            // stays quiet.
            if (sender == ChannelUnitInfo)
            {
                Raise(ChannelUnitInfoChanged);
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            NauticalFormatProvider.Instance.DisplayUnitChanged -= OnDisplayUnitChanged;
        }
    }
}
