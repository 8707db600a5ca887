/*
 * Login page that resolves its view model from the service locator and styles its buttons after
 * the XAML loads; the static ButtonStyle is shared by every instance.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Styles;
using CommonServiceLocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BasePage<ILoginViewModel>, IModalPage
    {
        private readonly ILoginViewModel _viewModel;

        public LoginPage()
        {
            // Must run first, because it creates the button fields that ApplyButtonStyle sets.
            InitializeComponent();
            _viewModel = ServiceLocator.Current.GetInstance<ILoginViewModel>();
            ApplyButtonStyle();
        }

        public override ILoginViewModel ViewModel => _viewModel;
        public static Style ButtonStyle { get; set; } = Styles.Styles.StandardButton;

        public void ApplyButtonStyle()
        {
            // A null ButtonStyle leaves the sign-in button with whatever style the XAML gave it.
            if (ButtonStyle != null)
            {
                _signInButton.Style = ButtonStyle;
            }

            _resetPasswordButton.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button));
            // Copies the reset button's size so both secondary buttons match.
            _workOffLineButton.FontSize = _resetPasswordButton.FontSize;
        }
    }
}
