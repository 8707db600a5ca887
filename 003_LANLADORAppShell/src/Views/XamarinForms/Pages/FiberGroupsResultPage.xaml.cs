/*
 * Code-behind for a Xamarin.Forms page whose content is declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    public partial class FiberGroupsResultPage : ContentPage
    {
        #region Cnstr
        public FiberGroupsResultPage()
        {
            // Loads the XAML layout, so named elements stay null until this runs.
            InitializeComponent();
        }
        #endregion
    }
}
