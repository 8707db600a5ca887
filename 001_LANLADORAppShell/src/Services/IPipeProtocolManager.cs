/*
 * Keeps pipe protocol clients keyed by their request and response type pair, then sends a request
 * of X expecting Y, with a timeout of -1 by default and an optional progress handler.
 */
using LANLADOR.Foundation.Protocols;
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services
{
    public interface IPipeProtocolManager
    {
        void Register<X, Y>(IPipeProtocolClient<X, Y> client);
        void Unregister<X, Y>();
        bool IsRegistered<X, Y>();
        Task<Y> SendRequest<X, Y>(X request, CancellationToken token, int timeoutMs = -1, ProgressUpdatedEventHandler progress = null);
    }
}
