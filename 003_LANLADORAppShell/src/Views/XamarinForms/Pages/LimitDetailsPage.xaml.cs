/*
 * Page implementing IModalPage that builds its XAML controls, resolves an ILimitDetailsViewModel
 * from the service locator and hands that view model the given limit.
 */
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlFilePath("Pages\\LimitDetailsPage.xaml")]
    public partial class LimitDetailsPage : BasePage<ILimitDetailsViewModel>, IModalPage
    {
        /// <summary>
        /// Assigned once in the constructor and returned by the ViewModel override.
        /// </summary>
        private readonly ILimitDetailsViewModel _viewModel;
        public override ILimitDetailsViewModel ViewModel
        {
            get
            {
                return this._viewModel;
            }
        }

        public LimitDetailsPage(Limit limit)
        {
            this.InitializeComponent();

            this._viewModel = ServiceLocator.Current.GetInstance<ILimitDetailsViewModel>();
            // Must follow the resolve step, because ViewModel returns _viewModel; the limit is
            // passed through without a null check.
            this.ViewModel.SelectedLimit = limit;
        }
    }
}
