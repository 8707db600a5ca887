namespace LANLADOR.AppShell.Services
{
    /// <summary>
    /// The instrument's installer reached over the bulk protocol ("IBulkInstaller2").
    /// </summary>
    public interface IInstallerBulk : IInstaller
    {
    }
}
