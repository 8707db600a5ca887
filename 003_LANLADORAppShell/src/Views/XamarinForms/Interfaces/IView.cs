/*
 * Declares a view contract with one parameterless Refresh method.
 */
namespace LANLADOR.AppShell.Views.XamarinForms.Interfaces
{
    public interface IView
    {
        void Refresh();
    }
}
