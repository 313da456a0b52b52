using Torrimex.Obdatra.EventMediatorInterface;

namespace Torrimex.Obdatra.EventMediatorPublishableEvents
{
    /// <summary>
    /// A cached data set changed; its value is the data set's full type name.
    /// </summary>
    public class CachedDataSetUpdatedEventArgs : PublishableEvent
    {
        public CachedDataSetUpdatedEventArgs(string dataSetName)
            : base(dataSetName)
        {
        }
    }
}
