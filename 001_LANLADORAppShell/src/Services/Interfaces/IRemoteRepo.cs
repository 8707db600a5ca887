/*
 * Contract exposing a getter-only FoundationPipe and nothing else.
 */
using LANLADOR.Foundation.Common;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IRemoteRepo
    {
        FoundationPipe Pipe
        {
            get;
        }
    }
}
