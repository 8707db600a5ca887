using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace LANLADOR.AppShell.Services
{
    /// <summary>
    /// Adds diagnostics on top of the CommonServiceLocator resolution interface and the registration
    /// calls of MVVM Light's SimpleIoc.
    /// </summary>
    public interface IAtlasIoc : IServiceLocator, ISimpleIoc
    {
        void DumpRegistrations();
        void AnalyzeDependencies();
    }
}
