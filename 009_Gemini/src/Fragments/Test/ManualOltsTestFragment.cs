/*
 * Runs a manual optical loss test (OLTS) from a screen with two spinners, one for the engine and
 * one for the fiber type. The engine choice decides which fiber types are offered. The run and
 * cancel buttons are wired only once the fragment is resumed and a device has been set, whichever
 * happens first. A run gets the device from the view model, checks that the engine has reference
 * data, and runs the test under a cancellation token. It then shows the result card, or an error
 * dialog for each kind of failure. OnPause detaches the handlers and the binding, and OnResume
 * attaches them again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Gemini.Adapters;
using Gemini.ViewModels;
using Gemini.Views;
using Gemini.Models.Constants;
using Gemini.Services;
using LANLADOR.Foundation.Common;
using GalaSoft.MvvmLight.Helpers;
using Gemini.Olts;
using Gemini.ExtensionMethods;
using Gemini.Views.TestResult;
using Gemini.ManualMode;
using Debug = System.Diagnostics.Debug;
using ViewHelpers = Gemini.Views.ViewHelpers;

namespace Gemini.Fragments.Test
{
	public class ManualOltsTestFragment : BaseFragment, IGeminiDeviceControl
    {
		private Spinner _fiberType;
		private Spinner _engineMode;

		private ManualOltsTestResultCardView _oltsResultCard1;

		private IAudioService _audioService;
		/// <summary>
		/// Set in OnResume and cleared in OnPause; SetDevice reads it to decide whether to wire the
		/// test controls now or leave that to OnResume.
		/// </summary>
		private bool _resumed;
        /// <summary>
        /// Set by SetDevice for a non-null device and read by OnResume; both flags are reset in
        /// OnCreateView.
        /// </summary>
        private bool _deviceSet;
		private TestControlsView _testControls;
		private ArrayAdapter _fiberTypeAdapter;
		private OLTSEngineModeAdapter _engineModeAdapter;
		private List<GalaSoft.MvvmLight.Helpers.Binding> _bindings;
		/// <summary>
		/// The error strings are loaded in OnViewCreated and chosen by exception type in
		/// RunOltsTest's catch blocks.
		/// </summary>
		private string _rogueGeneralError;
		private string _rogueTimeOutError;
		private string _rogueCommunicationError;
		private string _rogueOltsError;
		private string _rogueLengthError;
		/// <summary>
		/// A new source is made for each run; the cancel button and OnDestroyView cancel it.
		/// </summary>
		private CancellationTokenSource _oltsTestCancellationSource;
		/// <summary>
		/// Created unsignalled, so a SetDevice call before the first resume blocks its background
		/// task until OnResume sets the event.
		/// </summary>
		private ManualResetEvent _resumedEvent;


		public ManualOltsTestFragment(ManualOltsTestViewModel viewModel)
		{
			this.ViewModel = viewModel;
			this._resumedEvent = new ManualResetEvent(false);
		}

        private ManualOltsTestViewModel ViewModel { get; set; }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            this._resumed = this._deviceSet = false;
			var view = inflater.Inflate(Resource.Layout.FragmentManualOltsTest, null);
			// Get the OLTS Result Card. Here we use it to show the result after the test.
			this._oltsResultCard1 = view.FindViewById<ManualOltsTestResultCardView>(Resource.Id.manual_olts_test_result_card);

            this._fiberType = view.FindViewById<Spinner>(Resource.Id.fiber_type);
            this._engineMode = view.FindViewById<Spinner>(Resource.Id.engine_mode);
            // This placeholder adapter is replaced below by the empty fiber-type adapter, which
            // OnFiberModeItemSelected fills once an engine is chosen.
            this._fiberType.Adapter = new ArrayAdapter(this.Activity, Resource.Layout.SpinnerText, new List<string> { this.GetString(Resource.String.auto_loss_initial_selection) });
            this._fiberType.Enabled = false;
            this._fiberTypeAdapter = new ArrayAdapter(this.Activity, Resource.Layout.SpinnerText, ViewHelpers.SpinnerContentWrapper<FiberType>.Wrap(new List<FiberType>()));
            this._fiberTypeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			this._fiberType = view.FindViewById<Spinner>(Resource.Id.fiber_type);
			this._fiberType.Adapter = this._fiberTypeAdapter;
			this._testControls = view.FindViewById<TestControlsView>(Resource.Id.test_controls);
			this._audioService = base.GetService<IAudioService>();
			return view;
		}
	
		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			// Init runs before OLTSEngines is read for the engine adapter.
			this.ViewModel.Init();
			// The same flag is recomputed in the SetBindings callback whenever the engine list
			// changes.
			var removeDCQ = this.ViewModel.OLTSEngines.HasBothSMAndMM();
			this._engineModeAdapter = new OLTSEngineModeAdapter(this.Activity, Resource.Layout.SpinnerText, ViewHelpers.SpinnerContentWrapper<OLTSEngine>.Wrap(this.ViewModel.OLTSEngines), removeDCQ);
			this._engineModeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			this._engineMode.Adapter = _engineModeAdapter;
			this._engineMode.SetSelection(0);
			this._rogueGeneralError = this.GetString(Resource.String.rogue_general_error);
			this._rogueLengthError = this.GetString(Resource.String.rogue_length_error);
			this._rogueCommunicationError = this.GetString(Resource.String.rogue_communication_error);
			this._rogueTimeOutError = this.GetString(Resource.String.rogue_timeout_error);
			this._rogueOltsError = this.GetString(Resource.String.rogue_general_error);
		}

		public override void OnResume()
		{
			base.OnResume();
			// Attached here and detached in OnPause, so each resume adds exactly one subscription.
			this._engineMode.ItemSelected += this.OnFiberModeItemSelected;
            this.SetBindings();
            this._resumed = true;
            // SetDevice arrived while paused, so the controls are wired now instead.
            if (this._deviceSet)
            {
                this.StartTest();
            }
            // Releases a SetDevice task that is waiting for the fragment to resume.
            this._resumedEvent.Set();
        }

        public override void OnPause()
		{
			base.OnPause();
            this._resumed = false;
			this.UnSetEventHandlers();
			this.UnSetBindings();
			this._engineMode.ItemSelected -= this.OnFiberModeItemSelected;
            // Re-arms the wait, so a SetDevice during pause blocks again until the next resume.
            this._resumedEvent.Reset();
		}

		private void StartTest()
		{
			// Removing before adding keeps one subscription each, even though both OnResume and
			// SetDevice can call this.
			this.UnSetEventHandlers();
			this.SetEventHandlers();
		}

        public Task SetDevice(object device, List<OLTSEngine> engines = null, params object[] additionalParams)
        {
            // A null device leaves _deviceSet unchanged and wires nothing.
            if (device == null)
            {
                return null;
            }
            this._deviceSet = device != null;
            if (this._resumed)
            {
                this.StartTest();
            }

            // check if fragment is initialized (resumed)
            return Task.Run(() =>
            {
                if (!this._resumed)
                {
                    // Waits at most 10000 ms (10 s); WaitOne's timeout result is ignored, so
                    // engines are still requested if resume never comes.
                    this._resumedEvent.WaitOne(10000);
                }
                // Blocks the pool thread until the engine list is fetched; any failure surfaces
                // through the returned task.
                this.ViewModel.GetAvailableEngines().Wait();
            });
        }

        public Task<bool> StopDevice(CancellationTokenSource token)
        {
            return null;
        }

        public bool IsStopped
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Resets the controls right away; the running RunOltsTest sees the cancelled token after
        /// its await and skips showing a result.
        /// </summary>
        private void HandleOnCancelTest()
		{
			this.ViewModel.SendTestStoppedMessage();
			this._testControls.NotTesting();
			if (this._oltsTestCancellationSource != null)
			{
				this._oltsTestCancellationSource.Cancel();
			}
		}

		/// <summary>
		/// The test is refused with a toast when no device is connected. When the engine has no
		/// reference data, the test is refused with the referencing dialog instead.
		/// </summary>
		private async Task RunOltsTest(int engineIndex)
		{
			try
			{				
				var device = await this.ViewModel.GetOltsDevice();
				if (device == null)
				{
					Toast.MakeText(this.Activity, this.Activity.GetString(Resource.String.device_not_connected), ToastLength.Long).Show();
					return;
				}

				var hasReferenceData = device.HasReferenceData(engineIndex);
				if (!hasReferenceData)
				{
					this.ShowReferencingDialog(engineIndex);
					return;
				}

				// update UI
				this.Activity.RunOnUiThread(() =>
				{
					this.ViewModel.SendTestStartedMessage();
					this._testControls.Testing();
				});

				// Get the selected fiber type
				var fiberType = ViewHelpers.SpinnerContentWrapper<FiberType>.Unwrap(this._fiberType.SelectedItem);

				// get an instance of the cancellation source
				this._oltsTestCancellationSource = new CancellationTokenSource();

				// Run the OLTS test				
				var result = await this.ViewModel.RunOltsTest(engineIndex, fiberType, this._oltsTestCancellationSource.Token);

				// Cancelled by the user or by OnDestroyView; the controls were already reset by
				// the cancel handler, so nothing is shown.
				if (this._oltsTestCancellationSource.IsCancellationRequested)
					return;

				// update UI
				this.Activity.RunOnUiThread(() =>
				{
					// Only the success path reaches this call, so it always passes true.
					this._audioService.PlaySuccessOrFail(true);
					this._oltsResultCard1.Show(result);
					this._testControls.NotTesting();
				});
			}
			catch (DeviceNotFoundException ex)
			{
				this.LogError(string.Format("Error OltsTestFragment.SwitchFiberAndRunOltsTest={0}", ex));
				this.ShowError(this._rogueOltsError, this._rogueCommunicationError);
				this.TestingStopped();
			}
			// Handle the exception thrown if the test times out
			catch (TimeoutException ex)
			{
				this.LogError(string.Format("OltsTestFragment.SwitchFiberAndRunOltsTest={0}", ex));
				this.ShowError(this._rogueOltsError, this._rogueTimeOutError);
				this.TestingStopped();
			}
			catch (InvalidLengthTestException ex)
			{
				this.LogError(string.Format("OltsTestFragment.SwitchFiberAndRunOltsTest={0}", ex));
				this.ShowError(this._rogueOltsError, this._rogueLengthError);
				this.TestingStopped();
			}
			catch (Exception ex)
			{
				this.LogError(string.Format("OltsTestFragment.SwitchFiberAndRunOltsTest={0}", ex));
				this.ShowError(this._rogueOltsError, this._rogueGeneralError);
				this.TestingStopped();
			}
		}

		private void TestingStopped()
		{
		}

		private void ShowError(string title, string message)
		{
			// Activity is null when the fragment is detached, for example if the test finishes
			// after the user leaves.
			if (this.Activity == null)
			{
				this.LogError("ShowError() Activity was null");
				return;
			}
			var dlgBuilder = new AlertDialog.Builder(this.Activity);
			dlgBuilder.SetTitle(title).SetMessage(message).SetNegativeButton(Resource.String.ok, delegate(object sender, DialogClickEventArgs e)
			{
                //Do nothing. 
			}).Create();
			// Catch blocks may run off the UI thread, so showing the dialog is posted to it.
			this.Activity.RunOnUiThread(delegate()
			{
				dlgBuilder.Show();
			});
		}

		private void ShowReferencingDialog(int engineIndex)
		{
			if (this.Activity == null)
			{
				this.LogError("ShowReferencingDialog() Activity was null");
				return;
			}
			var alert = new AlertDialog.Builder(this.Activity);
			alert.SetTitle(this.GetString(Resource.String.unit_not_referenced));
			alert.SetMessage(this.GetString(Resource.String.manual_reference_unit));
			alert.SetNegativeButton(this.GetString(Resource.String.cancel), delegate(object sender, DialogClickEventArgs args)
			{
			});
			alert.SetPositiveButton(this.GetString(Resource.String.ok), delegate(object sender, DialogClickEventArgs args)
			{
				// OK opens the referencing screen for the same engine index that failed the check,
				// with TestMethod.NONE.
				BaseActivity.StartReferencingActivity(engineIndex, TestMethod.NONE);
			});
			this.Activity.RunOnUiThread(() =>
			{
				alert.Show();
			});
		}

		private void LogError(string msg)
		{
			this.ViewModel.LogError(msg);
		}

		/// <summary>
		/// Declared async void because it is the RunTest event handler; nothing is run when no
		/// engine is selected.
		/// </summary>
		private async void OnRunTest()
		{
            var engine = this._engineMode.SelectedItemUnwrapped<OLTSEngine>();
            if (engine == null)
            {
                return;
            }
            // The device engine index is derived from the selected engine's port.
            var engineIndex = GeminiEngineUtility.GetEngineIndex(engine.Port);
            await this.RunOltsTest(engineIndex);
		}

		private void SetEventHandlers()
		{
			this._testControls.RunTest += this.OnRunTest;
			this._testControls.CancelTest += this.HandleOnCancelTest;
		}

		/// <summary>
		/// Called before every subscribe and on pause, so removing handlers that are not attached
		/// must not stop the caller.
		/// </summary>
		private void UnSetEventHandlers()
		{
			try
			{
				// for some cases this will blow up because the event handler could've been already removed
				this._testControls.RunTest -= this.OnRunTest;
				this._testControls.CancelTest -= this.HandleOnCancelTest;
			}
			catch (Exception ex)
			{
				this.LogError(string.Format("Error removing event handlers {0}", ex.Message));
			}
		}

		private void OnFiberModeItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// A negative position means no item, so the fiber list is left as it is.
			if(e.Position < 0)
			{
				return;
			}
			// The engine's mode type is mapped to a fiber mode, and then to the fiber types valid
			// for that mode.
			var modes = FiberType.GetValuesByMode(FiberMode.FromEngineMode(this._engineMode.SelectedItemUnwrapped<OLTSEngine>().ModeType));
			this.RefreshFiberModeItems(modes);
		}

		private void RefreshFiberModeItems(List<FiberType> fiberTypes)
		{
			// Clearing first keeps types from an earlier engine out of the list, and the first new
			// type is then selected.
			this._fiberTypeAdapter.Clear();
			this._fiberTypeAdapter.AddAll(ViewHelpers.SpinnerContentWrapper<FiberType>.Wrap(fiberTypes));
			this._fiberType.SetSelection(0);
		}

		private void SetBindings()
		{
			this._bindings = new List<GalaSoft.MvvmLight.Helpers.Binding>();
			// Whenever OLTSEngines changes, the engine adapter is rebuilt on the UI thread with
			// the DCQ flag recomputed.
			this._bindings.Add(this.SetBinding(() => this.ViewModel.OLTSEngines).WhenSourceChanges(delegate
			{
                this.Activity.RunOnUiThread(() =>
				{
					this._engineModeAdapter.Clear();
					this._engineModeAdapter.IsDCQ = ViewModel.OLTSEngines.HasBothSMAndMM();
					this._engineModeAdapter.AddAll(ViewHelpers.SpinnerContentWrapper<OLTSEngine>.Wrap(this.ViewModel.OLTSEngines));
				});
			}));
		}

		private void UnSetBindings()
		{
			// A pause before any resume has no bindings to detach.
			if (this._bindings == null)
			{
				return;
			}
			this._bindings.ForEach(delegate(GalaSoft.MvvmLight.Helpers.Binding bind)
			{
				bind.Detach();
			});
			// Cleared after detaching, so a second call does nothing.
			this._bindings = null;
		}

		public override void OnDestroyView()
		{
			// Cancels a test still in progress, so RunOltsTest does not update views that are
			// being destroyed.
			if (this._oltsTestCancellationSource != null)
			{
				this._oltsTestCancellationSource.Cancel();
			}
			base.OnDestroyView();
		}
    }
}
