/*
 * Wraps a FoundationPipe so it can be handed out as either remote repository interface.
 */
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.Foundation.Common;

namespace LANLADOR.AppShell.Services
{
    public class RemoteRepo : IRemoteRepoBulk, IRemoteRepo
    {
        public RemoteRepo(FoundationPipe pipe)
        {
            Pipe = pipe;
        }

        public FoundationPipe Pipe { get; private set; }
    }
}
