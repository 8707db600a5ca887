using LANLADOR.Foundation.Common;

namespace LANLADOR.AppShell.Services.Interfaces
{
    /// <summary>
    /// The instrument's package repository reached over the bulk protocol ("IBulkRemoteRepo").
    /// </summary>
    public interface IRemoteRepoBulk
    {
        FoundationPipe Pipe
        {
            get;
        }
    }
}
