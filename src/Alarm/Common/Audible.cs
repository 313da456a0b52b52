/*
 * Whether an alarm sounds: Off is 0, the default, On is 1.
 */
namespace Torrimex.Obdatra.Alarm.Common
{
    public enum Audible
    {
        Off,
        On
    }
}
