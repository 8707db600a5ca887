/*
 * Sets up the home page. It registers the current thread with the thread helper, resolves the view
 * model and binds the page to it, clears that binding once the page is detached, and clears list
 * selection after a tap.
 */
using LANLADOR.AppShell.Kernel.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using CommonServiceLocator;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    public partial class AppShell2HomePage : ContentPage
    {
		#region Fields

		private readonly IAppShell2HomePageViewModel _viewModel;

		#endregion

		#region Constructor

		public AppShell2HomePage ()
		{
            // Codes générés !
			InitializeComponent ();

			// Passes the managed id of the thread running this constructor to the thread helper,
			// before the view model is resolved.
			ServiceLocator.Current.GetInstance<IThreadHelperService> ().Initialize ( System.Environment.CurrentManagedThreadId );

			_viewModel = ServiceLocator.Current.GetInstance<IAppShell2HomePageViewModel> ();

			BindingContext = ViewModel;
		}

		#endregion

		#region Proprietes

		public IAppShell2HomePageViewModel ViewModel
		{
			get
			{
				return _viewModel;
			}
		}

		#endregion

		#region Méthodes

		protected override void OnParentSet ()
		{
			base.OnParentSet ();

			if ( Parent == null )
			{
				// A null parent means the page was removed, so the view model reference held by
				// the binding is dropped.
				BindingContext = null;
			}
		}

		void OnItemTapped ( object sender, ItemTappedEventArgs e )
		{
			// Taps without an item are ignored; otherwise the sender must be a ListView, whose
			// selection is reset.
			if ( e.Item == null )
			{
				return;
			}

			( (ListView) sender ).SelectedItem = null; // de-select the row        
		}

		#endregion
	}
}
