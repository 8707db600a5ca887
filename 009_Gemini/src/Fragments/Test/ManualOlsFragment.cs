/*
 * Hosts two port sub-fragments in left and right frames and switches them, and a searching panel,
 * to follow ManualOlsViewModel state. The constructor hands each port fragment its sub view model
 * from the main view model. OnCreateView inflates the layout with the searching message and
 * spinner shown. OnResume adds both ports hidden, binds to the view model, then calls its
 * OnResume. OnPause removes the ports, clears the binding list and calls the view model's OnPause.
 * Bound flags drive DisplayLeftPort and DisplayRightPort, which show or hide a port through
 * ShowHidePort; an error hides both ports and brings the searching panel back.
 */
using System;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Ioc;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using Gemini.Services;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using Android.Support.V4.View;
using Gemini.Converters;

namespace Gemini.Fragments.Test
{
	public class ManualOlsFragment : Fragment
	{
		private bool _leftDisplayed;
		private bool _rightDisplayed;
		private TextView _errorView;
		private ProgressBar _progressBar;
		private RelativeLayout _searchLayout;
		private View _mainView;
		private IList<Binding> _listBinding;
		private OlsTestPortFragment _leftPort;
		private OlsTestPortFragment _rightPort;
		private ILogger _logger;

		/// <summary>
		/// Resolves every dependency from the service locator, fetching the port fragments by the
		/// view model's left and right keys so each side gets its own registered instance.
		/// </summary>
		[PreferredConstructor]
		public ManualOlsFragment() : this(
			CommonServiceLocator.ServiceLocator.Current.GetInstance<ViewModels.ManualOlsViewModel>(),
			CommonServiceLocator.ServiceLocator.Current.GetInstance<OlsTestPortFragment>(ViewModels.ManualOlsViewModel.LEFT_PORT_KEY),
			CommonServiceLocator.ServiceLocator.Current.GetInstance<OlsTestPortFragment>(ViewModels.ManualOlsViewModel.RIGHT_PORT_KEY),
			CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogger>()
			)
		{
		}

		public ManualOlsFragment(ViewModels.ManualOlsViewModel viewModel, OlsTestPortFragment leftPortFragment, OlsTestPortFragment rightPortFragment, ILogger logger)
		{
			if (leftPortFragment == null)
				throw new ArgumentNullException("leftPortFragment");
			if(rightPortFragment == null)
				throw new ArgumentNullException("rightPortFragment");

			_logger = logger;
			ViewModel = viewModel;
			_leftPort = leftPortFragment;
			_rightPort = rightPortFragment;

			// Each port fragment is driven by a sub view model owned by the main view model, so
			// port state changes come from ManualOlsViewModel.
			_leftPort.ViewModel = ViewModel.LeftPortViewModel;
			_rightPort.ViewModel = ViewModel.RightPortViewModel;

			// Inject the activity into the ViewModel so it can perform activity specific operations
			ViewModel.Activity = Activity;
		}

		public override void OnResume()
		{
			base.OnResume();
			// Display the fragments after resume to ensure that the layout is all in place
			FragmentTransaction _transaction = FragmentManager.BeginTransaction();
			// Both ports are added and hidden in the same transaction, so they sit in their frames
			// but stay invisible until a Display flag is set.
			_transaction.Add(Resource.Id.port_frame_left, _leftPort);
			_transaction.Add(Resource.Id.port_frame_right, _rightPort);
			_transaction.Hide(_leftPort);
			_transaction.Hide(_rightPort);
			_transaction.Commit();

			// Bindings are created after the add transaction is queued, so any show or hide they
			// trigger is committed after it and runs on fragments already added.
			BindToViewModel();
			// Inform the viewmodel that its now resuming
			ViewModel.OnResume();
			// Inject the activity into the ViewModel so it can perform activity specific operations
			ViewModel.Activity = Activity;
		}

		public override void OnPause()
		{
			base.OnPause();
			// Remove the port fragments
			FragmentTransaction _transaction = FragmentManager.BeginTransaction();
			// Mirrors the adds in OnResume, so the next resume adds both ports again.
			_transaction.Remove(_leftPort);
			_transaction.Remove(_rightPort);
			_transaction.Commit();
			// Drops the references held for this session; BindToViewModel builds a new list on
			// each resume.
			_listBinding.Clear();
			// Inform the viewmodel that its now pausing
			ViewModel.OnPause();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Inflated without a parent; the searching text and spinner stay visible until the
			// view model reports otherwise.
			_mainView = inflater.Inflate(Resource.Layout.ManualOlsLayout, null);

			_errorView = _mainView.FindViewById<TextView>(Resource.Id.txt_error);
			_progressBar = _mainView.FindViewById<ProgressBar>(Resource.Id.search_circle);
			_searchLayout = _mainView.FindViewById<RelativeLayout>(Resource.Id.rel_search);

			_errorView.Text = GetString(Resource.String.msg_searching_for_module);
			_progressBar.Visibility = ViewStates.Visible;

			return _mainView;
		}

		public ViewModels.ManualOlsViewModel ViewModel { get; set; }

		public bool DisplayLeftPort
		{
			get { return _leftDisplayed; }
			set
			{
				// ShowHidePort runs before the flag is stored, so setting the same value again
				// still commits a transaction and hides the searching panel.
				ShowHidePort(_leftPort, value);
				_leftDisplayed = value;
			}
		}

		public bool DisplayRightPort
		{
			get { return _rightDisplayed; }
			set
			{
				ShowHidePort(_rightPort, value);
				_rightDisplayed = value;
			}
		}

		private void BindToViewModel()
		{
			_listBinding = new List<Binding>();
			// OneWay: view-model changes flow into these properties, never back to the view model.
			_listBinding.Add(this.SetBinding(() => ViewModel.DisplayLeftPort, () => DisplayLeftPort, BindingMode.OneWay));
			_listBinding.Add(this.SetBinding(() => ViewModel.DisplayRightPort, () => DisplayRightPort, BindingMode.OneWay));
			_listBinding.Add(this.SetBinding(() => ViewModel.DisplaySearching, () => _searchLayout.Visibility, BindingMode.OneWay).ConvertSourceToTarget(BoolToVisibleConverter.Convert));

			// Only a true value acts; when DisplayError becomes false, the ports and panel are
			// left as they are.
			_listBinding.Add(this.SetBinding(() => ViewModel.DisplayError).WhenSourceChanges(() =>
			{
				if (ViewModel.DisplayError)
				{
					DisplayErrorMessage(ViewModel.ErrorMessage);
				}
			}));

			_listBinding.Add(this.SetBinding(() => ViewModel.InfoMessage).WhenSourceChanges(() =>
			{
				// An empty info message shows no toast.
				if (ViewModel.InfoMessage.Length > 0)
				{
					Toast.MakeText(Activity, ViewModel.InfoMessage, ToastLength.Long).Show();
				}
			}));

			ViewModel.Activity = Activity;
			_logger.Info("ManualOlsFragment: Bind complete");
		}

		private void DisplayErrorMessage(string message)
		{
			// Each of these setters hides the searching panel through ShowHidePort, so the
			// explicit Visible that follows is what leaves the searching screen shown.
			DisplayLeftPort = false;
			DisplayRightPort = false;
			// Display the searching screen
			_searchLayout.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Shows or hides the given fragment and hides the searching screen.
		/// </summary>
		private void ShowHidePort(Fragment port, bool show)
		{
			// The searching panel is hidden on every call, whether the port is shown or hidden.
			_searchLayout.Visibility = ViewStates.Gone;
			var transaction = FragmentManager.BeginTransaction();
			if (show)
				transaction.Show(port);
			else
				transaction.Hide(port);
			transaction.Commit();
		}
	}
}
