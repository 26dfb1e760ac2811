using System.Threading;

namespace JaltaVik
{
    /// <summary>
    /// A router that the tool can log in to.
    /// </summary>
    public interface IRouter
    {
        bool TryLogin(CancellationToken cancellationToken, out bool hasPassword);
    }

    /// <summary>
    /// The settings read from a router.
    /// </summary>
    public interface IRouterData
    {
    }
}
