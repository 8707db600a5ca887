/*
 * Xamarin.Forms content page whose content is defined in its paired XAML.
 */
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms
{
    public partial class ProgressDialogPage : ContentPage
    {
        public ProgressDialogPage ()
        {
            // Loads the XAML-defined elements, so it must run before using them.
            this.InitializeComponent ();
        }
    }
}
