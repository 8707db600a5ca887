using CommonServiceLocator;

namespace LANLADOR.AppShell.Services
{
    /// <summary>
    /// Adds diagnostics on top of the CommonServiceLocator resolution interface.
    /// </summary>
    public interface IAtlasIoc : IServiceLocator
    {
        void DumpRegistrations();
        void AnalyzeDependencies();
    }
}
