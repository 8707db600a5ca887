/*
 * A Xamarin.Forms page that binds to a preferences view model, resolving it from the service
 * locator when none is passed, and tells that model when the page appears and disappears.
 */
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using LANLADOR.AppShell.ViewModels;

using CommonServiceLocator;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;


namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreferencesPage : ContentPage, IModalPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PreferencesPage"/> class.
        /// </summary>
        public PreferencesPage()
            : this(ServiceLocator.Current.GetInstance<PreferencesViewModel>())
        { }

        public PreferencesPage(PreferencesViewModel model)
        {
            InitializeComponent();

            // The same model serves as the XAML binding source and, through the field, as the
            // target of the appearance callbacks.
            BindingContext = model;

            _viewModel = model;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The null-conditional call skips activation when a null model was passed.
            _viewModel?.OnActivate();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _viewModel?.OnDeActivate();
        }

        #region Fields

        private readonly PreferencesViewModel _viewModel = null;

        #endregion
    }
}
