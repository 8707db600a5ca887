/*
 * Drawer row cell that hands each tap to the OnTapped action of its bound DrawerItemViewModel.
 */
using LANLADOR.AppShell.ViewModels;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Controls
{
    public partial class DrawerRowView : ViewCell
    {
        public DrawerRowView()
        {
            InitializeComponent();
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            var ctx = BindingContext as DrawerItemViewModel;
            // Nothing runs if the context is another type or has no action.
            ctx?.OnTapped?.Invoke();
        }
    }
}
