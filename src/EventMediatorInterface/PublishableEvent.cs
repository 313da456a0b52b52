namespace Torrimex.Obdatra.EventMediatorInterface
{
    /// <summary>
    /// An event that the mediator hands to its handlers: the values it was made with, in its
    /// constructor's order.
    /// </summary>
    public abstract class PublishableEvent
    {
        private readonly object[] _Values;

        protected PublishableEvent(params object[] values)
        {
            _Values = values;
        }

        public object[] Values
        {
            get { return _Values; }
        }
    }
}
