/*
 * Fix quality source; AppSettingsHelper parses the FixQualitySource setting by these names.
 */
namespace Torrimex.Obdatra.Common
{
    public enum FixQualitySource
    {
        GPS,
        None
    }
}
