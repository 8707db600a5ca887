/*
 * Xamarin.Forms page that resolves its organization view model from the service locator when built
 * and sets that model's login flag from the constructor argument, or to false when built without
 * one.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganizationPage : BasePage<IOrganizationViewModel>
    {
        readonly IOrganizationViewModel _viewModel;

        public OrganizationPage(bool isLogin)
        {
            this.InitializeComponent();

            this._viewModel = ServiceLocator.Current.GetInstance<IOrganizationViewModel>();

            // ViewModel returns _viewModel, so the service locator lookup above must run first or
            // this assignment would dereference null.
            this.ViewModel.IsLogin = isLogin;
        }

        public OrganizationPage()
        {
            this.InitializeComponent();
            this._viewModel = ServiceLocator.Current.GetInstance<IOrganizationViewModel>();
            this.ViewModel.IsLogin = false;
        }

        public override IOrganizationViewModel ViewModel
        {
            get { return this._viewModel; }
        }
    }
}
