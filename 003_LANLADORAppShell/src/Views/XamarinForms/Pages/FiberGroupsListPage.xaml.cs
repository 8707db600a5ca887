/*
 * Shows the fiber groups of one project. The view model is resolved from the service locator and
 * cleared, then given its CurrentProject from either a Project or an id/name pair. A tap runs the
 * view model's SelectedCommand with the tapped group's Id.
 */
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FiberGroupsListPage:BasePage<IFiberGroupsListViewModel>,IModalPage
	{
		private readonly IFiberGroupsListViewModel _viewModel;


		public FiberGroupsListPage (Project project)
		{
			InitializeComponent ();

            _viewModel = ServiceLocator.Current.GetInstance<IFiberGroupsListViewModel>();
            // Clear runs before CurrentProject is set, so state the resolved view model already
            // holds is reset first; a null project leaves it as Clear left it.
            ViewModel.Clear();
            if (project != null)
            {
                ViewModel.CurrentProject = project;
            }
        }

        public FiberGroupsListPage(string[] projectIdName)
	    {
	        InitializeComponent();

	        _viewModel = ServiceLocator.Current.GetInstance<IFiberGroupsListViewModel>();
	        ViewModel.Clear();
	        // Only an array of exactly two entries is used, index 0 as Id and index 1 as Name; any
	        // other length or null leaves CurrentProject as Clear left it.
	        if (projectIdName != null && projectIdName.Length == 2)
	        {
	            ViewModel.CurrentProject=new Project
	            {
	                Id = projectIdName[0],
	                Name = projectIdName[1]
	            };
	        }
	    }

	    public override IFiberGroupsListViewModel ViewModel
	    {
	        get
	        {
	            return _viewModel;
	        }
	    }


	    private void OnItemTapped(object sender, ItemTappedEventArgs e)
	    {
	        if (e == null)
	        {
	            return;
	        }
	        ListView listView = (ListView) sender;

	        var fiberGroup = listView.SelectedItem as FiberGroup;

            ViewModel.SelectedCommand.Execute(fiberGroup.Id);
	        // The selection is reset after the command has run, so the row no longer stays
	        // selected.
	        listView.SelectedItem = null;
	    }
	}
}
