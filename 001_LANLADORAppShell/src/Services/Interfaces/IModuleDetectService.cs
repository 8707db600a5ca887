/*
 * Contract for a service that is handed a FoundationPipe and a text Encoding through two setters.
 */
using System.Text;
using LANLADOR.Foundation.Common;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IModuleDetectService
    {
        void SetPipe(FoundationPipe pipe);
        void SetEncoding(Encoding encoding);
    }
}
