namespace Torrimex.Obdatra.CommandQueue
{
    /// <summary>
    /// A unit of work that a client sends to the server.
    /// </summary>
    public interface ICommand
    {
        object Execute();
    }
}
