/*
 * Header control that resolves its view model from the service locator, binds to it, and forwards
 * taps on two gesture recognizers to that view model's commands.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.PageControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderPageControl
    {
        #region Private Members

        private readonly IHeaderControlViewModel _viewModel;

        #endregion

        #region Public Properties

        public IHeaderControlViewModel ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        #region Constructor

        public HeaderPageControl()
		{
            InitializeComponent();

            // Resolved once per control instance; the readonly field keeps it fixed for the
            // control's lifetime.
            _viewModel = ServiceLocator.Current.GetInstance<IHeaderControlViewModel>();
            BindingContext = ViewModel;

            // The gesture fields are created by InitializeComponent, so these subscriptions must
            // follow it; each tap runs its command with a null parameter.
            _mitetoTapGesture.Tapped += (sender, e) => ViewModel.MitetoTappedCommand.Execute(null);
            _rogueTapGesture.Tapped += (sender, e) => ViewModel.RogueTappedCommand.Execute(null);
		}

        #endregion
    }
}
