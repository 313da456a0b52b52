/*
 * Three alarm levels, with values 0 to 2 from Low to High.
 */
namespace Torrimex.Obdatra.Alarm.Common
{
    public enum AlarmLevel
    {
        Low,
        Medium,
        High
    }
}
