namespace Evbetix.ClientAgent
{
    /// <summary>
    /// Handed in by the host that runs the agent; the components take no member of it.
    /// </summary>
    public interface IServiceController
    {
    }
}
