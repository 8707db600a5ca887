using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LANLADOR.AppShell.Views.XamarinForms.MarkupExtensions;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LimitCreatePage : BasePage<LANLADOR.AppShell.ViewModels.Interfaces.ILimitCreateViewModel>, LANLADOR.AppShell.Views.XamarinForms.Interfaces.IModalPage
    {
        public LimitCreatePage()
        {
            // InitializeComponent must run before anything touches the named elements, such as
            // LossThresholdPicker and lengthValidator, since they only exist afterwards.
            InitializeComponent();
        }
    }
}
