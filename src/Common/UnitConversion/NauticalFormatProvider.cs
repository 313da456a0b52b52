/*
 * Keeps one shared UnitConversionInformation per measurement type, each with factors from the
 * invariant SI unit and a starting display unit. GetUnitInfo hands out these shared instances,
 * falling back to a unitless entry for null or unknown types. SetDisplayUnit changes the unit on
 * the shared instance and then raises DisplayUnitChanged with it as sender, which Channel compares
 * by reference.
 */
using System;
using System.Collections.Generic;

namespace Torrimex.Obdatra.Common.UnitConversion
{
    /// <summary>
    /// Channel values and alarm limits are held in invariant SI units (metres, metres per second,
    /// degrees); this gives the unit each measurement type is displayed in.
    /// </summary>
    public class NauticalFormatProvider
    {
        private const double METRES_PER_FOOT = 0.3048;
        /// <summary>
        /// 1852 m per 3600 s is about 0.5144 m/s per knot; its inverse, about 1.944, turns 10 m/s
        /// into about 19.44 kn.
        /// </summary>
        private const double METRES_PER_SECOND_PER_KNOT = 1852.0 / 3600.0;

        private static readonly NauticalFormatProvider _Instance = new NauticalFormatProvider();

        private readonly Dictionary<string, UnitConversionInformation> _UnitInfos = new Dictionary<string, UnitConversionInformation>();
        /// <summary>
        /// Its only unit is the empty string with factor 1, so values pass through unchanged.
        /// </summary>
        private readonly UnitConversionInformation _NoUnit = new UnitConversionInformation(new Dictionary<string, double> { { "", 1 } }, "");

        /// <summary>
        /// Raised by SetDisplayUnit with the changed unit information as the sender.
        /// </summary>
        public event EventHandler DisplayUnitChanged;

        private NauticalFormatProvider()
        {
            // The ft factor is 1 / 0.3048, about 3.281, so a 10 m depth shows as about 32.81 ft.
            _UnitInfos["Depth"] = new UnitConversionInformation(new Dictionary<string, double> { { "m", 1 }, { "ft", 1 / METRES_PER_FOOT } }, "m");
            _UnitInfos["DistanceSmall"] = new UnitConversionInformation(new Dictionary<string, double> { { "m", 1 }, { "ft", 1 / METRES_PER_FOOT } }, "m");
            _UnitInfos["Speed"] = new UnitConversionInformation(new Dictionary<string, double> { { "kn", 1 / METRES_PER_SECOND_PER_KNOT }, { "m/s", 1 } }, "kn");
            _UnitInfos["Bearing"] = new UnitConversionInformation(new Dictionary<string, double> { { "°", 1 } }, "°");
        }

        public static NauticalFormatProvider Instance
        {
            get { return _Instance; }
        }

        public IUnitConversionInformation GetUnitInfo(string measurementType)
        {
            UnitConversionInformation info;
            return measurementType != null && _UnitInfos.TryGetValue(measurementType, out info) ? info : _NoUnit;
        }

        public void SetDisplayUnit(string measurementType, string unit)
        {
            UnitConversionInformation info = (UnitConversionInformation)GetUnitInfo(measurementType);
            // The setter throws ArgumentException for a unit the type lacks, before any event is
            // raised; the fallback accepts only the empty string.
            info.CurrentDisplayUnit = unit;
            EventHandler handler = DisplayUnitChanged;
            if (handler != null)
            {
                handler(info, EventArgs.Empty);
            }
        }
    }
}
