using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANLADOR.AppShell.ViewModels.Interfaces;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LimitDetailsPage : BasePage<ILimitDetailsViewModel>, IModalPage
    {
    }
}
