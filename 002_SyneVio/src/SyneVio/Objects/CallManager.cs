namespace SyneVio.Objects
{
    /// <summary>
    /// Holder for the service's calls; nothing here uses its members yet.
    /// </summary>
    public class CallManager
    {
    }
}
