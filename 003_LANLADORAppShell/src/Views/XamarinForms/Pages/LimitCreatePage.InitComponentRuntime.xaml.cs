/*
 * Builds the page at runtime by loading its XAML, then wires the named validator behaviour and
 * picker into their fields.
 */
using Xamarin.Forms;
using LANLADOR.Foundation.Common;
using GalaSoft.MvvmLight.Helpers;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages {
    public partial class LimitCreatePage : BasePage<ILimitCreateViewModel>, IModalPage {
        private void __InitComponentRuntime() {
            // This must run before the lookups below, because FindByName searches the name scope
            // that loading the XAML creates.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(LimitCreatePage));
            // Each string must match an x:Name in the page's XAML.
            this.lengthValidator = Xamarin.Forms.NameScopeExtensions.FindByName<global::LANLADOR.AppShell.Views.XamarinForms.Behaviours.MinLengthValidator>(this, "lengthValidator");
            this.LossThresholdPicker = Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "LossThresholdPicker");
        }
    }
}
