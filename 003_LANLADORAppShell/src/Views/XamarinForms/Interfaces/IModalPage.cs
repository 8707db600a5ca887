namespace LANLADOR.AppShell.Views.XamarinForms.Interfaces
{
    /// <summary>
    /// Marks an AppShell page that may be shown on the modal stack (INavigationService.PushModal)
    /// as well as pushed on the page stack.
    /// </summary>
    public interface IModalPage
    {
    }
}
