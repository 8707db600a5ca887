/*
 * A modal settings page that takes its view model from the global service locator rather than a
 * constructor argument, then copies the application version number onto it.
 */
using System;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.PageControls;
using GalaSoft.MvvmLight.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANLADOR.Components.UI.AppShell;
using CommonServiceLocator;
using LANLADOR.Components.UI.AppShell.Views;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BasePage<ISettingsPageViewModel>, IModalPage
    {
        #region Private
        private readonly ISettingsPageViewModel _viewModel;
        #endregion

        #region Constructor
        public SettingsPage()
        {
            InitializeComponent();
            _viewModel = ServiceLocator.Current.GetInstance<ISettingsPageViewModel>();
            // This goes through the ViewModel property, which only returns _viewModel, so it must
            // stay after the locator call above or it would dereference null.
            ViewModel.VersionNumber = ApplicationConstants.VersionNumber;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Overrides the base page's view model accessor so it returns the locator-resolved
        /// instance.
        /// </summary>
        public override ISettingsPageViewModel ViewModel
        {
            get { return _viewModel; }
        }
        #endregion

        #region Methods
        private void SideMenuButton_Clicked(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
