namespace Torrimex.Obdatra.Common.UnitConversion
{
    /// <summary>
    /// The display unit of one measurement type, and the conversion to it from the invariant unit.
    /// </summary>
    public interface IUnitConversionInformation
    {
        string CurrentDisplayUnit { get; }

        double ConvertFromInvariant(double invariantValue);
    }
}
