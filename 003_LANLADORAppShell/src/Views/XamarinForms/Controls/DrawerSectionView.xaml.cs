/*
 * Drawer section cell that, like a row, hands each tap to its bound DrawerItemViewModel's OnTapped
 * action.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANLADOR.AppShell.ViewModels;

namespace LANLADOR.AppShell.Views.XamarinForms.Controls
{
    public partial class DrawerSectionView : ViewCell
    {
        public DrawerSectionView()
        {
            InitializeComponent();
        }

        protected override void OnTapped()
        {
            // The base tap handling runs before the view model's action.
            base.OnTapped();
            var ctx = BindingContext as DrawerItemViewModel;
            ctx?.OnTapped?.Invoke();
        }

    }
}
