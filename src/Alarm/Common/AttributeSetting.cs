namespace Torrimex.Obdatra.Alarm.Common
{
    /// <summary>
    /// The configuration stores the on/off attributes as the text Y or N.
    /// </summary>
    public enum AttributeSetting
    {
        Y,
        N,
        NotSet,
        NotApplicable
    }
}
