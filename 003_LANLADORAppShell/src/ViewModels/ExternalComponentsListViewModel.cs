/*
 * Presents a bindable list of external components, with Initialize and Uninitialize finishing at
 * once since they have no setup or teardown work. Logger and navigation come from the base class
 * and are exposed again through IBaseViewModel.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.ViewModels.Types;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
   public class ExternalComponentsListViewModel : BaseViewModel, IExternalComponentsListViewModel
    {
        private ObservableCollection<ExternalComponent> _externalComponents;

        /// <summary>
        /// The base constructor takes the logger first, so the arguments go in the opposite order
        /// to this constructor's own.
        /// </summary>
        public ExternalComponentsListViewModel(INavigationService navigationService,ILogger logger):base(logger,navigationService)
        {
            
        }

        /// <summary>
        /// Stays null until a caller assigns a list; assigning the same instance again raises no
        /// change.
        /// </summary>
        public ObservableCollection<ExternalComponent> ExternalComponents
        {
            get
            {
                return _externalComponents;
            }
            set
            {
                if (Equals(_externalComponents, value))
                    return;

                _externalComponents = value;
                OnPropertyChanged("ExternalComponents");
            }
        }

        public Task Initialize()
        {
            return Extensions.CompletedTask;
           
        }

        public Task Uninitialize()
        {
          return Extensions.CompletedTask; 
        }
     

        ILogger IBaseViewModel.Logger
        {
            get
            {
                return Logger;
            }
        }

        INavigationService IBaseViewModel.NavigationService
        {
            get
            {
                return NavigationService;
            }
        }
    }
}
