namespace Telranex.Network
{
    /// <summary>
    /// Start arguments of an operation that needs none; operations that need some derive from it.
    /// </summary>
    public class DefaultStartArgs
    {
    }
}
