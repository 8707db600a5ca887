/*
 * Shows a forgot-password page whose view model comes from the service locator, pre-filled with
 * the given email, with its send button styled from a shared static style.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : BasePage<IForgotPasswordViewModel>, IModalPage
    {
        #region Fields

        private readonly IForgotPasswordViewModel _viewModel;

        #endregion

        #region Constructor

        public ForgotPasswordPage(string email)
        {
            InitializeComponent();

            // Prepare viewmodel
            _viewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<IForgotPasswordViewModel>();
            // ViewModel returns _viewModel, so the field must be set on the line above before this
            // assignment.
            ViewModel.EmailAddress = email;

            // Runs after InitializeComponent, which creates _sendButton.
            ApplyButtonStyle();
        }

        #endregion

        #region Properties

        public override IForgotPasswordViewModel ViewModel => _viewModel;
        /// <summary>
        /// Static, so a new value reaches pages built later, or existing ones that call
        /// ApplyButtonStyle again.
        /// </summary>
        public static Style ButtonStyle { get; set; } = Styles.Styles.StandardButton;

        #endregion

        #region Methods

        public void ApplyButtonStyle()
        {
            // A null style leaves the button's XAML-defined style as it is.
            if (ButtonStyle != null)
            {
                _sendButton.Style = ButtonStyle;
            }
        }

        #endregion
    }
}
