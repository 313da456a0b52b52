using System;
using System.Collections.Generic;

namespace Torrimex.Obdatra.Common.UnitConversion
{
    /// <summary>
    /// The units one measurement type can be shown in, each with its factor from the invariant
    /// (SI) unit, and the one chosen for display.
    /// </summary>
    public class UnitConversionInformation : IUnitConversionInformation
    {
        private readonly Dictionary<string, double> _FactorsFromInvariant;
        private string _CurrentDisplayUnit;

        public UnitConversionInformation(Dictionary<string, double> factorsFromInvariant, string displayUnit)
        {
            _FactorsFromInvariant = factorsFromInvariant;
            _CurrentDisplayUnit = displayUnit;
        }

        public string CurrentDisplayUnit
        {
            get { return _CurrentDisplayUnit; }
            set
            {
                if (!_FactorsFromInvariant.ContainsKey(value))
                {
                    throw new ArgumentException(string.Format("Unknown unit {0}", value));
                }
                _CurrentDisplayUnit = value;
            }
        }

        public double ConvertFromInvariant(double invariantValue)
        {
            return invariantValue * _FactorsFromInvariant[_CurrentDisplayUnit];
        }
    }
}
