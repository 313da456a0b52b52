namespace Torrimex.Obdatra.Alarm.Common
{
    /// <summary>
    /// The alarm log stores this name in its AlarmState column.
    /// </summary>
    public enum State
    {
        NotAlarming,
        Triggered
    }
}
