/*
 * Resolves the file-browser view model from the service locator and passes each tapped list item
 * to that view model's item command.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    public partial class FileBrowserPage : BasePage<IFileBrowserViewModel>
    {
        readonly IFileBrowserViewModel _viewModel;
		
        public FileBrowserPage()
        {
            InitializeComponent();

            // Resolved once per page instance; the ViewModel property returns this same object.
            _viewModel = ServiceLocator.Current.GetInstance<IFileBrowserViewModel>();
        }

        public override IFileBrowserViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on items the command rejects are ignored.
            if (ViewModel.ItemClickedCommand.CanExecute(e.Item))
            {
                ViewModel.ItemClickedCommand.Execute(e.Item);
            }
        }
    }
}
