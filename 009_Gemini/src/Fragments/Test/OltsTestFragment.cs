/*
 * Runs loss tests on fiber groups with an OLTS or MPO device and shows their setup, progress and
 * results. SetFiberGroup loads a group and resumes after its newest result, spreading consecutive
 * fibers over the active engines in _fiberOnEngine. StartTest checks permissions, setups and
 * referencing. It then runs StartMpoTestAsync once, or one RunOltsTest chain per engine in which
 * each passed fiber leads through SwitchFiberAndRunOltsTest to the next. All chains share one
 * CancellationTokenSource registered to call CancelCurrentTest, which stops every engine and runs
 * the stored callbacks that switch the remote back. Device subscriptions, bindings, handlers and
 * messages live from OnResume to OnPause.
 */
using ZXing.Net.Mobile.Forms.Android;
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Gemini.Views;
using Gemini.Views.TestResult;
using Gemini.Activities;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Devices;
using Gemini.Exceptions;
using Gemini.ExtensionMethods;
using Gemini.Models;
using Result = Gemini.Models.Result;
using Gemini.Models.Constants;
using Gemini.Olts;
using Gemini.Providers;
using Gemini.Repository;
using Gemini.Services;
using Gemini.Shared;
using Gemini.Shared.Security;
using Gemini.Utilities;
using MyCommonServiceLocator = CommonServiceLocator;
using Gemini.ViewModels;
using System.Text;
using GalaSoft.MvvmLight.Helpers;
using Gemini.Views.Playground;
using System.Linq.Expressions;
using LANLADOR.Foundation.Common;
using Gemini.Shared.Messages;
using Android.Runtime;
using LANLADOR.AppShell.Services.Interfaces;
using Foundation.Utils.Logging;

namespace Gemini.Fragments.Test
{
  public class OltsTestFragment : BaseFragment, IFiberGroupContainer
  {
    /// <summary>
    /// Used only as a tag inside the log messages written by AddFiberGroupContainer; it is never
    /// shown to the user.
    /// </summary>
    private const string ERROR_TITLE = "OLTS Testing Error";
    /// <summary>
    /// Attempt count shared by the three retry loops in RunOltsTest. Each loop counts down with i--
    /// &gt; 0, so with 3 it runs for i = 2, 1 and 0: three attempts. The retry number written to
    /// the log therefore counts down rather than up.
    /// </summary>
    private const int MAX_RETRIES_TO_SEND_MESSAGE = 3;
    /// <summary>
    /// How long OnToggleEngine waits for ViewModel.SwitchEngines before redrawing the engines and
    /// showing an error toast. The switch itself is not cancelled when this time runs out.
    /// </summary>
    private const int WAIT_FOR_SUCCESSFUL_ENGINE_SWITCH_MS = 1000;

    // *** SERVICES ***
    private IProjectManager _projectManager;
    private IAudioService _audioService;
    private IDeviceManager _deviceManager;
    private readonly IMessenger _messenger;
    private readonly ISecurityManager _securityManager;
    private readonly IOkDialogService _okDialogService;
    private IResultRepository _resultRepository;
    private IReferenceRepository _referenceRepository;
    private IGuardBandingService _guardBandService;
    private IAccountService _accountService;

    // *** UI ELEMENTS ***
    private TextView _testSetupName;
    private TextView _testSetupLimit;
    private TextView _testSetupReferencingMode;
    private TestControlMpo _mpoTestControls;
    private TestControlsView _oltsTestControls;
    private View _oltsResultCards;
    private View _mpoOltsResultCard;
    private OltsTestResultCardView _oltsResultCardLeftEngine;
    private OltsTestResultCardView _oltsResultCardRightEngine;
    private SingleFiberRogueView _oltsGraphic;
    private MpoOltsEngineGraphicView _mpoOltsEngineGView;
    private RelativeLayout _mpoOltsEngineGraphicViewContainer;

    // bottom buttons
    private ImageButton _oltsEmulateButtonEngine1;
    private ImageButton _oltsEmulateButtonEngine2;
    private TextView _fiberRange;
    private TextView _fiberInstructions;
    private ResultProgressBar _resultProgressBar;
    private ImageButton _showDetails;

    /// <summary>
    /// True when the current fiber group is MPO. SetFiberGroup sets it, and it decides the MPO or
    /// OLTS path for starting tests, checking references, enabling main mode and choosing which
    /// views are visible.
    /// </summary>
    private bool _isMpo;

    // *** member variables for resetting state of engine ***
    private Dictionary<int, long> _fiberOnEngine;
    /// <summary>
    /// Like _fiberOnEngine above, keyed by engine index from GeminiEngineUtility.GetEngineIndex.
    /// _fiberOnEngine holds the fiber each engine is on. This map is true from when RunOltsTest or
    /// SwitchFiberAndRunOltsTest starts on an engine until that engine's result is measured, and
    /// AllEnginesDoneTesting reads it for every active engine. Both maps are created in
    /// InjectDependenciesAndInitialiseData.
    /// </summary>
    private Dictionary<int, bool> _testingOnEngine; 
    /// <summary>
    /// True while a test run is underway. SetControlsViewForTestingUnderway and OnMpoTestBegan set
    /// it, and SetControlsViewForTestingStopped clears it. Disconnect handlers read it to decide
    /// between cancelling with an error dialog and a plain toast.
    /// </summary>
    private bool _autoTesting;
    /// <summary>
    /// Set when AddFiberGroupContainer hits an AggregateException, so SubscribeToRogueStateChange
    /// does not also finish the activity for the same failure. OnResume clears it after its own
    /// subscribe attempt.
    /// </summary>
    private bool _connectErrorShown;
    /// <summary>
    /// Running pass and fail counts for the progress bar. CalculatePassFailUpdate adds to them, and
    /// ResetOltsFragment and ShowCurrentMpoResults reset them to zero.
    /// </summary>
    private int _passedCurrentTest;
    private int _failedCurrentTest;
    /// <summary>
    /// Whether the user went on with stale references. ShowObsoletReferencingDialog sets it to true
    /// when nothing is stale or on Cancel, and to false on OK. SendUserToReferencingIfRequired
    /// reads it to decide whether a test may start.
    /// </summary>
    private bool _hasUserAcceptedReferences;
    /// <summary>
    /// Guards Dispose so the view teardown runs only once, even if Dispose is called again.
    /// </summary>
    private volatile bool _disposed;

    // *** MVVM VARIABLES ***
    public OltsTestFragmentViewModel ViewModel { get; private set; }
    private List<Binding> _listBinding;

    private ILimitRepository _limitRepository;
    /// <summary>
    /// The fiber group that is shown and tested. SetFiberGroup replaces it, and IsCurrentFiberGroup
    /// compares it by Uid so a running chain can tell that the user moved to another group.
    /// </summary>
    protected internal FiberGroup CurrentFiberGroupUnderTest { get; set; }

    private SyncAdapter _syncAdapter;
    /// <summary>
    /// True between OnResume and OnPause. SwitchFiberAndRunOltsTest checks it after the unlink wait
    /// and ends the chain if the fragment is no longer in front.
    /// </summary>
    private bool _isResumed;

    /// <summary>
    /// Created per run in StartTestAsync with CancelCurrentTest registered on it, and passed to
    /// every RunOltsTest and SwitchFiberAndRunOltsTest, so one Cancel stops all engines.
    /// InvalidateToken cancels it and clears the field.
    /// </summary>
    private CancellationTokenSource _testingCancellationTokenSource;
    /// <summary>
    /// Per engine, the action that moves the remote back to the previous fiber if the run is
    /// cancelled during a fiber switch. CancelCurrentTest invokes and clears each non-null entry,
    /// and a null entry tells SwitchFiberAndRunOltsTest that the run was cancelled.
    /// </summary>
    private Dictionary<int, Action> _autoIncrementCancelledCallbackByEngine;
    /// <summary>
    /// Set by ConnectionChangedToConnected so the next SetFiberGroup reloads results and fibers
    /// even when the group has not changed. SetFiberGroup clears it once it has reloaded.
    /// </summary>
    private volatile bool _reloadTestSettings;

    private IWakeLockService _wakeLockService;
    /// <summary>
    /// Requested in InjectDependenciesAndInitialiseData but acquired only when a test starts. It is
    /// released when testing stops, is cancelled or fails, or the view is destroyed.
    /// </summary>
    private IWakeLock _lock;

    /// <summary>
    /// Android recreates fragments through a public parameterless constructor, so this one resolves
    /// each dependency from the service locator and hands them all to the main constructor.
    /// </summary>
    public OltsTestFragment()
      : this(MyCommonServiceLocator.ServiceLocator.Current.GetInstance<IMessenger>(),
             MyCommonServiceLocator.ServiceLocator.Current.GetInstance<ISecurityManager>(),
             MyCommonServiceLocator.ServiceLocator.Current.GetInstance<IOkDialogService>(),
             MyCommonServiceLocator.ServiceLocator.Current.GetInstance<OltsTestFragmentViewModel>(),
             MyCommonServiceLocator.ServiceLocator.Current.GetInstance<ILimitRepository>(),
             MyCommonServiceLocator.ServiceLocator.Current.GetInstance<SyncAdapter>(),
             MyCommonServiceLocator.ServiceLocator.Current.GetInstance<IGuardBandingService>(),
             MyCommonServiceLocator.ServiceLocator.Current.GetInstance<IAccountService>(),
             MyCommonServiceLocator.ServiceLocator.Current.GetInstance<IWakeLockService>()
             )
    { }

    /// <summary>
    /// Stores the injected services and the view model. The repositories, the device manager and
    /// the wake lock are set later in InjectDependenciesAndInitialiseData, so they are not
    /// available from here.
    /// </summary>
    public OltsTestFragment(IMessenger messenger,
                            ISecurityManager securityManager,
                            IOkDialogService okDialogService,
                            OltsTestFragmentViewModel viewModel,
                            ILimitRepository limitRepository,
                            SyncAdapter syncAdapter,
                            IGuardBandingService guardBandService,
                            IAccountService accountService,
                            IWakeLockService wakeLockService)
    {
      _limitRepository = limitRepository;
      _securityManager = securityManager;
      _okDialogService = okDialogService;
      _messenger = messenger;
      _syncAdapter = syncAdapter;
      _guardBandService = guardBandService;
      _accountService = accountService;
      _wakeLockService = wakeLockService;

      ViewModel = viewModel;
      _isResumed = false;
    }

    /// <summary>
    /// Drops and re-adds the OnStateChanged subscription on the OLTS device. Unsubscribing first
    /// keeps the handler attached at most once when the device reconnects.
    /// </summary>
    private async Task HandleHardwareConnectedMessage(HardwareConnectedMessage message)
    {
      LogError("About to retrieve reference data for newly connected Rogue device={0}", message.TheDevice);
      await UnsubscribeToRogueStateChange();
      await SubscribeToRogueStateChange();
    }


    /// <summary>
    /// On a failed hardware connection only the state-change subscription is removed; nothing is
    /// shown to the user here.
    /// </summary>
    private async void HandleHardwareConnectionFailedMessage(HardwareConnectionFailedMessage message)
    {
      await UnsubscribeToRogueStateChange();
    }

    /// <summary>
    /// On the UI thread this cancels any test. It then shows an error dialog if a test was running,
    /// judged by the auto-test flag or a running MPO device, and otherwise only a toast.
    /// </summary>
    private void HandleModuleDisconnectedMessage(TurboModuleDisconnectedMessage obj)
    {
      this.Activity.RunOnUiThread(async () =>
      {
        CancelCurrentTest();
        var device = await ViewModel.GetMpoDevice();
        if (_autoTesting || (device != null && device.IsRunning))
        {
          ShowError(GetString(Resource.String.OLTSs_ERROR),
                      GetString(Resource.String.mpo_id),
                      new Exception("Module disconnected"));
        }
        else
        {
          DisplayTurboToast(GetString(Resource.String.turbo_module_disconnected));
        }
      });
    }

    /// <summary>
    /// Cancels any test and shows a toast on the UI thread, then re-initialises the view model
    /// without awaiting it. This handler therefore returns before the engines are reloaded.
    /// </summary>
    private void HandleModuleConnectedMessage(TurboModuleConnectedMessage obj)
    {
      this.Activity.RunOnUiThread(() =>
      {
        CancelCurrentTest();
        DisplayTurboToast(Resources.GetString(Resource.String.turbo_module_connected));
      });
      ViewModel.InitAsync();
    }

    /// <summary>
    /// Resolves the repositories by their concrete types, creates the per-engine maps used by fiber
    /// tracking and testing, and requests the wake lock without acquiring it. SetCurrentFiber,
    /// RunOltsTest and the other fiber code write into the maps created here, so this has to have
    /// run before them.
    /// </summary>
    protected internal override void InjectDependenciesAndInitialiseData()
    {
      base.InjectDependenciesAndInitialiseData();
      _projectManager = this.GetService<ProjectManager>();
      _resultRepository = this.GetService<ResultRepository>();
      _audioService = this.GetService<IAudioService>();
      _deviceManager = this.GetService<IDeviceManager>();
      _referenceRepository = this.GetService<ReferenceRepository>();
      _fiberOnEngine = new Dictionary<int, long>();
      _testingOnEngine = new Dictionary<int, bool>(); 
      _lock = _wakeLockService.RequestLock("turbo_olts_test");
    }

    /// <summary>
    /// Builds the view. It starts view model initialisation without awaiting it, finds the views
    /// and shows the emulate buttons only in emulation mode. It then adds a new MPO engine graphic
    /// to its container and registers this fragment with the activity. Setup failures are only
    /// logged, and the inflated view is returned either way.
    /// </summary>
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      ViewModel.InitAsync();
      _okDialogService.SetContext(Activity);
      var parentView = inflater.Inflate(Resource.Layout.fragment_olts_test, null);
      try
      {
        SetViewReferences(parentView);

        _oltsEmulateButtonEngine1.Visibility = (GeminiEnvironment.EmulationMode ? ViewStates.Visible : ViewStates.Invisible);
        _oltsEmulateButtonEngine2.Visibility = (GeminiEnvironment.EmulationMode ? ViewStates.Visible : ViewStates.Invisible);
        _mpoOltsEngineGView = new MpoOltsEngineGraphicView(Activity.BaseContext);
        _mpoOltsEngineGraphicViewContainer.AddView(_mpoOltsEngineGView);
        _oltsTestControls.ShowTest();
        AddFiberGroupContainer();
        _autoIncrementCancelledCallbackByEngine = new Dictionary<int, Action>();
      }
      catch (Exception ex)
      {
        LogError("ShowError OltsTestFragment.OnCreateView caught exception {0} {1} {2}", ex.Message, ex, DateTime.Now);
      }

      return parentView;
    }

    /// <summary>
    /// Puts the connected device, MPO or OLTS as chosen by _isMpo, into main mode once the view
    /// exists. This is async void, so OnViewCreated returns before the device answers.
    /// </summary>
    public async override void OnViewCreated(View view, Bundle savedInstanceState)
    {
      base.OnViewCreated(view, savedInstanceState);
      await EnableMainMode();
    }

    private void SetViewReferences(View parentView)
    {
      _mpoOltsEngineGraphicViewContainer = parentView.FindViewById<RelativeLayout>(Resource.Id.mpoOltsEngineGraphicContainer);
      _testSetupName = parentView.FindViewById<TextView>(Resource.Id.test_name);
      _testSetupLimit = parentView.FindViewById<TextView>(Resource.Id.test_limits);
      _oltsResultCards = parentView.FindViewById<View>(Resource.Id.olts_result_card);
      _oltsResultCardLeftEngine = parentView.FindViewById<OltsTestResultCardView>(Resource.Id.olts_result_card_left_engine);
      _oltsResultCardRightEngine = parentView.FindViewById<OltsTestResultCardView>(Resource.Id.olts_result_card_right_engine);
      _mpoOltsResultCard = parentView.FindViewById<LinearLayout>(Resource.Id.mpo_result_card);
      _fiberRange = parentView.FindViewById<TextView>(Resource.Id.ids_progressFiberRange);
      _resultProgressBar = parentView.FindViewById<ResultProgressBar>(Resource.Id.olts_result_progress_bar);
      _fiberInstructions = parentView.FindViewById<TextView>(Resource.Id.ids_progress_bar_status);
      _showDetails = parentView.FindViewById<ImageButton>(Resource.Id.show_result);
      _testSetupReferencingMode = parentView.FindViewById<TextView>(Resource.Id.test_reference_method);
      _oltsEmulateButtonEngine1 = parentView.FindViewById<ImageButton>(Resource.Id.emulate_signal_left_engine);
      _oltsEmulateButtonEngine2 = parentView.FindViewById<ImageButton>(Resource.Id.emulate_signal_right_engine);
      _mpoTestControls = parentView.FindViewById<TestControlMpo>(Resource.Id.mpo_test_controls);
      _oltsGraphic = parentView.FindViewById<SingleFiberRogueView>(Resource.Id.single_fiber_rogue);
      _oltsTestControls = parentView.FindViewById<TestControlsView>(Resource.Id.olts_test_controls);
    }

    /// <summary>
    /// Wires the buttons, the engine toggles on the graphic and both control sets to their
    /// handlers. Both control sets share StartTest and CancelCurrentTest. UnsetEventHandlers
    /// removes exactly these subscriptions; OnResume adds them and OnPause removes them.
    /// </summary>
    private void SetEventHandlers()
    {
      _oltsEmulateButtonEngine1.Click += OnOltsEmulateEngine1Click;
      _oltsEmulateButtonEngine2.Click += OnOltsEmulateEngine2Click;
      _oltsGraphic.ToggleLeftEngine += OnToggleLeftEngine;
      _oltsGraphic.ToggleRightEngine += OnToggleRightEngine;
      _testSetupReferencingMode.Click += OnTestSetupReferencingModeOKClick;
      _showDetails.Click += OnShowDetailsClick;

      _oltsTestControls.FiberDecremented += FiberDecremented;
      _oltsTestControls.FiberIncremented += FiberIncremented;
      _oltsTestControls.RunTest += StartTest;
      _oltsTestControls.CancelTest += CancelCurrentTest;

      _mpoTestControls.RunTest += StartTest;
      _mpoTestControls.CancelTest += CancelCurrentTest;
      _mpoTestControls.ReTest += RestartTest;
      _mpoTestControls.FinishTest += FinishTest;
    }

    private void UnsetEventHandlers()
    {
      _testSetupReferencingMode.Click -= OnTestSetupReferencingModeOKClick;
      _showDetails.Click -= OnShowDetailsClick;

      _oltsEmulateButtonEngine1.Click -= OnOltsEmulateEngine1Click;
      _oltsEmulateButtonEngine2.Click -= OnOltsEmulateEngine2Click;
      _oltsGraphic.ToggleLeftEngine -= OnToggleLeftEngine;
      _oltsGraphic.ToggleRightEngine -= OnToggleRightEngine;

      _oltsTestControls.FiberDecremented -= FiberDecremented;
      _oltsTestControls.FiberIncremented -= FiberIncremented;
      _oltsTestControls.RunTest -= StartTest;
      _oltsTestControls.CancelTest -= CancelCurrentTest;

      _mpoTestControls.RunTest -= StartTest;
      _mpoTestControls.CancelTest -= CancelCurrentTest;
      _mpoTestControls.ReTest -= RestartTest;
      _mpoTestControls.FinishTest -= FinishTest;
    }

    // *** Add FiberGroupContainer to the activity ***
    private void AddFiberGroupContainer()
    {
      // Registers this fragment with the hosting TestActivity. A DeviceNotFoundException shows an
      // error dialog. An AggregateException is only logged and sets _connectErrorShown, which
      // stops SubscribeToRogueStateChange from finishing the activity for the same failure. Any
      // other exception is only logged.
      var testActivity = Activity as TestActivity;
      try
      {
        testActivity.AddFiberGroupContainer(this);
      }
      catch (DeviceNotFoundException connectException)
      {
        LogError("ShowError OltsTestFragment.AddFiberGroupContainer Trapped exception DeviceNotFound {0} {1} {2}", ERROR_TITLE, connectException.Message, connectException);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.undefined_id), connectException);
      }
      catch (AggregateException aex)
      {
        LogError("ShowError OltsTestFragment.AddFiberGroupContainer Trapped exception {0} inner {1} {2}", ERROR_TITLE, aex.InnerException, aex);
        _connectErrorShown = true;
      }
      catch (Exception ex)
      {
        LogError("ShowError OltsTestFragment.AddFiberGroupContainer Trapped exception {0} {1} {2}", ERROR_TITLE, ex.Message, ex);
      }
    }

    /// <summary>
    /// Tears down in the reverse of OnResume. InvalidateToken cancels the run, which fires
    /// CancelCurrentTest through the token registration. The device subscription, bindings,
    /// handlers and messages are then dropped, and the view model is told. _isResumed is cleared
    /// first so chains waiting in SwitchFiberAndRunOltsTest stop.
    /// </summary>
    public async override void OnPause()
    {
      base.OnPause();
      _isResumed = false;
      InvalidateToken();
      await UnsubscribeToRogueStateChange();
      UnSetBindings();
      UnsetEventHandlers();
      UnRegisterMessages();
      ViewModel.OnPause();
    }

    /// <summary>
    /// If the device connection changed while the fragment was hidden and the device is ready, the
    /// group is reloaded first. The fragment then subscribes to engine state, refreshes the setup
    /// header, and attaches bindings, handlers and messages. _connectErrorShown is cleared only
    /// after the subscribe, so an error recorded at creation still keeps the activity from being
    /// finished during this pass.
    /// </summary>
    public async override void OnResume()
    {
      base.OnResume();
      _isResumed = true;

      if (ViewModel.ConnectionStateChangedOnInvisible && ViewModel.IsOltsDeviceReady)
      {
        await ConnectionChangedToConnected();
      }

      await SubscribeToRogueStateChange();

      ShowTestSetupInfo(CurrentFiberGroupUnderTest);
      _connectErrorShown = false;
      SetBindings();
      SetEventHandlers();
      RegisterMessages();
      ViewModel.OnResume();
    }

    /// <summary>
    /// The MPO device is used when the current group is MPO, otherwise the OLTS device. A null
    /// device skips the call without a message.
    /// </summary>
    private async Task EnableMainMode()
    {
      if (_isMpo)
      {
        var device = await ViewModel.GetMpoDevice();
        if (device != null)
        {
          await device.EnableMainMode();
          Logger.GetLogger().Log(@"[EnableMainMode] Main Mode MPO enabled");
        }
      }
      else
      {
        var device = await ViewModel.GetOltsDevice();
        if (device != null)
        {
          await device.EnableMainMode();
          Logger.GetLogger().Log(@"[EnableMainMode] Main Mode enabled");
        }
      }
    }

    /// <summary>
    /// Acquires only when the lock is not already held, so calls from several start paths do not
    /// stack. Does nothing if no lock was requested.
    /// </summary>
    private void AcquireWakeLock(string caller)
    {
      if (_lock != null)
      {
        if (!_lock.IsHeld())
        {
          // Attempt to acquire the wake lock if it is not held.
          _lock.Acquire(0);
          Android.Util.Log.Debug("WAKELOCK", "OltsTestFragment.AcquireWakeLock: lock acquired by " + caller);
        }
      }
    }

    /// <summary>
    /// Releases only when the lock is held, so every stop, cancel and error path may call it
    /// without tracking whether an earlier path already released it.
    /// </summary>
    private void ReleaseWakeLock(string caller)
    {
      if (_lock != null)
      {
        if (_lock.IsHeld())
        {
          _lock.Release();
          Android.Util.Log.Debug("WAKELOCK", "OltsTestFragment:ReleaseWakeLock: lock released by " + caller);
        }
      }
    }

    /// <summary>
    /// Cancels the run before the view goes away so running chains stop, then releases the wake
    /// lock.
    /// </summary>
    public override void OnDestroyView()
    {
      InvalidateToken();
      base.OnDestroyView();
      ReleaseWakeLock("OnDestroyView");
      LogDebug("OltsTestFragment.OnDestroyView() View has been destroyed");
    }

    /// <summary>
    /// Handles an engine connection change from the OLTS device, which may arrive off the UI
    /// thread. It refreshes that engine's card and graphic on the UI thread, where a null device is
    /// shown as disconnected. When the engine is Linked it also tells the remote which fiber each
    /// active engine is on. It is async void, so all errors are caught and logged here.
    /// </summary>
    private async void OnStateChanged(int engine, OLTSStates state)
    {
      var poolId = Thread.CurrentThread.ManagedThreadId;
      try
      {
        LogDebug("OltsTestFragment state change detected on engine {0}, state{1}", engine, state);
        Logger.GetLogger().Log("[OltsTestFragment::OnStateChanged] state change detected on engine {0}, state{1}", engine, state);
        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.OnStateChanged/{poolId} call GetOltsDevice, engine{engine} is {state} |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");


        OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();
        if (oltsDevice == null)
        {
          LogError("OnStateChanged(): OLTSDevice is null.");
        }

        Activity.RunOnUiThread(() =>
        {
          UpdateStateOnUi(oltsDevice, engine);
        });
        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.OnStateChanged/{poolId} after UpdateStateOnUi: engine{engine} is {state} |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

        if (state == OLTSStates.Linked)
        {
          await SendCurrentTestingFiberToRemote();
        }

        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.OnStateChanged/{poolId} after SendCurrentTestingFiberToRemote |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
      }
      catch (DeviceNotFoundException connectException)
      {
        LogError("ShowError OltsTestFragment.OnStateChanged DeviceNotFoundException={0}", connectException);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.undefined_id), connectException);
      }
      catch (AggregateException aex)
      {
        LogError("ShowError OltsTestFragment.OnStateChange AggregateExceptiond={0}, {1}", aex, aex.InnerException.Message);
      }
      catch (Exception ex)
      {
        LogError("ShowError OltsTestFragment.OnStateChanged Exception={0}", ex);
      }
    }

    private async Task SendCurrentTestingFiberToRemote()
    {
      OLTSDevice oltsDevice = ViewModel.OltsDevice;
      if (oltsDevice == null)
      {
        return;
      }
      
      // Continues only if at least one engine tracked in _fiberOnEngine is connected; Take(1)
      // stops at the first such engine.
      var engineToFiberPair = _fiberOnEngine.Where((arg1, arg2) => oltsDevice.IsConnected(arg1.Key)).Take(1).ToList();
      var poolId = Thread.CurrentThread.ManagedThreadId;
      if (engineToFiberPair.Count > 0)
      {

        string fiberGroupNameTruncated = Utilities.StringHelper.Truncate(CurrentFiberGroupUnderTest.Name, 15);
        if (ViewModel.IsDeviceConnected)
        {
          try
          {

            Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.SendCurrentTestingFiberToRemote/{poolId} start loop |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
            // Sends every active engine's tracked fiber to the remote, with the group name cut to
            // 15 characters. An active engine with no entry in _fiberOnEngine throws
            // KeyNotFoundException. That lands in the general catch and is only logged, and the
            // remaining engines are skipped.
            foreach (OLTSEngine engine in ViewModel.ActiveOLTSEngines.ToList())
            {
              var engineIndex = GeminiEngineUtility.GetEngineIndex(engine.Port);
              var fiber = _fiberOnEngine[engineIndex];
              await oltsDevice.RequestRemoteSwitchToFiber(engineIndex, fiberGroupNameTruncated, fiber);

              Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.SendCurrentTestingFiberToRemote/{poolId} after RequestRemoteSwitchToFiber |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
            }
          }
          catch (InvalidOperationException ioe)
          {
            LogError("SendCurrentTestingFiberToRemote caught InvalidOperationException {0} {1} {2}", ioe.Message, ioe, DateTime.Now);
          }
          catch (Exception ex)
          {
            LogError("SendCurrentTestingFiberToRemote caught exception {0} {1} {2}", ex.Message, ex, DateTime.Now);
          }
        }
      }
    }

    /// <summary>
    /// Refreshes the whole device area. It sets the engine mode and visible engines on the graphic
    /// and updates each active engine's card and icons. It then chooses which result cards are
    /// visible depending on whether the device is connected.
    /// </summary>
    protected internal virtual void UpdateStateOnUi(OLTSDevice oltsDevice)
    {
      _oltsGraphic.SetEngineMode(ViewModel.OLTSEngines);
      _oltsGraphic.ShowEngines(ViewModel.ActiveOLTSEngines, ViewModel.OLTSDeviceHasBothSMAndMMEngines());

      foreach (var engine in ViewModel.ActiveOLTSEngines)
      {
        UpdateStateOnUi(oltsDevice, GeminiEngineUtility.GetEngineIndex(engine.Port));
      }

      if (ViewModel.IsDeviceConnected)
      {
        ShowCardsAndInstructions(ViewModel.OLTSDeviceHasBothSMAndMMEngines());
      }
      else
      {
        ShowCardsAndInstructionsForDisconnectedMode();
      }
    }

    /// <summary>
    /// Shows a result card only for a side that has an active engine; the other card is collapsed
    /// with Gone.
    /// </summary>
    private void ShowCardsAndInstructions(bool hasBothSMandMM)
    {
      var engineLeft = ViewModel.GetActiveOLTSEngineByPort(PhysicalPorts.Left);
      var engineRight = ViewModel.GetActiveOLTSEngineByPort(PhysicalPorts.Right);

      _oltsResultCardLeftEngine.Visibility = engineLeft != null ? ViewStates.Visible : ViewStates.Gone;
      _oltsResultCardRightEngine.Visibility = engineRight != null ? ViewStates.Visible : ViewStates.Gone;
    }

    /// <summary>
    /// With no device only the left card is shown, matching SetCurrentFiber, which puts the fiber
    /// on engine 0 in that case.
    /// </summary>
    private void ShowCardsAndInstructionsForDisconnectedMode()
    {
      _oltsResultCardLeftEngine.Visibility = ViewStates.Visible;
      _oltsResultCardRightEngine.Visibility = ViewStates.Gone;
    }

    /// <summary>
    /// Reruns the whole OnResume sequence.
    /// </summary>
    public void Refresh()
    {
      OnResume();
    }

    /// <summary>
    /// Updates one engine: engine 0 uses the left card and any other index the right. A null device
    /// counts as disconnected. The connect animation is skipped for MPO groups and when no group is
    /// set.
    /// </summary>
    protected internal virtual void UpdateStateOnUi(OLTSDevice oltsDevice, int engine)
    {
      var poolId = Thread.CurrentThread.ManagedThreadId;
      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.UpdateStateOnUi/{poolId} entered |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

      OltsTestResultCardView resultCardViewSide = GetCardViewForEngine(engine);
      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.UpdateStateOnUi/{poolId} after GetCardViewForEngine {engine} |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

      var connected = (oltsDevice != null) && (oltsDevice.IsConnected(engine));
      resultCardViewSide.SetConnectionStatus(connected);
      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.UpdateStateOnUi/{poolId} after SetConnectionStatus {connected} |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

      if (CurrentFiberGroupUnderTest != null)
      {
        if (!CurrentFiberGroupUnderTest.IsMpo())
        {
          _oltsGraphic.AnimateConnect(engine, connected, CurrentFiberGroupUnderTest.FiberType);
        }
        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.UpdateStateOnUi/{poolId} after AnimateConnect |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
      }
      else
      {
        LogError("Warning - OltsTestFragment.UpdateStateonUi(...) had a null CurrentFiberGroupUnderTest.");
      }

      SetEmulateButtonIcon(engine, connected);
    }

    /// <summary>
    /// Applies only to connected DSM or DMM hardware families. If the active engine count is not
    /// exactly one, it switches to the left engine. It is async void, so SetFiberGroup does not
    /// wait for the switch.
    /// </summary>
    private async void SwithToSingleEnginMode(Models.Constants.HardwareFamily hardwareFamily)
    {
      if (!ViewModel.IsDeviceConnected)
      {
        return;
      }

      if (hardwareFamily.Type == Models.Constants.FamilyType.DSM || hardwareFamily.Type == Models.Constants.FamilyType.DMM)
      {
        if (ViewModel.ActiveEngineCount != 1)
        {
          await ViewModel.SwitchEngines(Engine.LeftEngine);
        }
      }
    }

    /// <summary>
    /// Event handling when a new fiber group is added.
    /// </summary>
    /// <param name="fiberGroup">Fiber group.</param>
    public void SetFiberGroup(FiberGroup fiberGroup)
    {
      // Computed before CurrentFiberGroupUnderTest is replaced, so it shows whether the incoming
      // group differs by Uid from the one shown so far.
      bool fiberGroupChanged = !IsCurrentFiberGroup(fiberGroup);
      LogDebug("SetFiberGroup() -- Set fiber group called {0}", fiberGroupChanged);
      Console.WriteLine("SetFiberGroup() -- Set fiber group called {0}", fiberGroupChanged);
      CurrentFiberGroupUnderTest = fiberGroup;
      _isMpo = CurrentFiberGroupUnderTest.IsMpo();

      // The group's first loss setup decides which engines the view model sets up. It is null when
      // the group has no loss setup.
      var certOrOltsSetup = fiberGroup.HasLossTestSetup() ? fiberGroup.TestSetups.FirstOrDefault(arg => arg.IsLoss()) : null;
      ViewModel.SetCurrentFiberGroup(fiberGroup);
      ViewModel.InitEngines(certOrOltsSetup);

      ShowTestSetupInfo(CurrentFiberGroupUnderTest);
      // We have to check the visibility here because we are recreating the fragments 
      // and resetting their visibility when ProjectFiberGroupOnPageSelected is called a lot.
      ShowMpoViews(_isMpo);
      ShowOltsViews(_isMpo);

      if (_isMpo)
      {
        var hardwareFamily = ViewModel.GetHardwareFamily();
        _mpoOltsEngineGView.ShowDrawables(hardwareFamily);

        SwithToSingleEnginMode(hardwareFamily);
      }

      // Fibers, results and controls are reset only for a new group or after a reconnect.
      // Re-selecting the same group while not auto testing only puts the controls back to stopped.
      if (fiberGroupChanged || _reloadTestSettings)
      {
        _reloadTestSettings = false;
        CancelCurrentTest();

        IList<Result> results = _resultRepository.FindByFiberGroup(CurrentFiberGroupUnderTest);
        long myFiber = CurrentFiberGroupUnderTest.StartFiber;
        try
        {
          // Resumes after the most recently updated result. With results for fibers 1 to 4 where
          // fiber 3 was saved last, testing starts at fiber 4. With no results, First throws
          // InvalidOperationException, which is caught below, and the group's StartFiber is used.
          var result = results.First(r => r.LastUpdated == results.Max(arg => arg.LastUpdated));
          if (result != null)
          {
            myFiber = result.Fiber + 1;
          }
        }
        catch (InvalidOperationException)
        {
          // No previous results. No worries..
          Logger.GetLogger().Log("OltsTestFragment: Starting a new Fiber Group with no previous results. No worries");
        }

        // Spreads the chosen fiber over the engines and refreshes the cards. For MPO groups the
        // progress area is then cleared, stored results are shown, and the MPO controls replace
        // the single-fiber controls.
        SetCurrentFiber(CurrentFiberGroupUnderTest, myFiber);
        if (_isMpo)
        {
          ResetOltsFragment();
          ShowMpoResults(CurrentFiberGroupUnderTest);
          _mpoTestControls.Visibility = ViewStates.Visible;
          _oltsTestControls.Visibility = ViewStates.Gone;
        }
        else
        {
          _mpoTestControls.Visibility = ViewStates.Gone;
          _oltsTestControls.Visibility = ViewStates.Visible;
        }

        // Only logs when the group has neither a certification nor an OLTS setup; the fiber and
        // controls set above stay in place.
        TestSetup testSetup = GetTestSetup(CurrentFiberGroupUnderTest);
        if (testSetup == null)
        {
          LogError("No TestSetup found for this fiber");
          return;
        }
      }
      else if (!_autoTesting)
      {
        SetControlsViewForTestingStopped();
      }
    }

    /// <summary>
    /// Loads the loss limit, and the ORL limit if the setup runs ORL, from the first loss setup. It
    /// then assigns fibers to engines and updates each engine's graphic label and card. A null
    /// device is logged but does not stop the method; the engines are then shown as disconnected.
    /// </summary>
    private void SetCurrentFiber(FiberGroup fiberGroup, long fiber)
    {
      Limit limit = null;
      Limit orlLimit = null;
      if (fiberGroup.HasLossTestSetup())
      {
        var testSetup = fiberGroup.TestSetups.FirstOrDefault(arg => arg.IsLoss());
        limit = _limitRepository.Get(testSetup.LimitId);
        if (testSetup.RunORLTest)
        {
          orlLimit = _limitRepository.Get(testSetup.OrlLimitId);
        }
      }

      var oltsDevice = ViewModel.OltsDevice;
      if (oltsDevice == null)
      {
        LogError("SetCurrentFiber(): OLTSDevice is null.");
      }

      // Clamps the fiber and writes consecutive fibers for the active engines into _fiberOnEngine,
      // which the loop below reads back.
      UpdateFiberNumberTracking(fiber);
      if (ViewModel.IsDeviceConnected)
      {
        foreach (OLTSEngine engine in ViewModel.ActiveOLTSEngines)
        {
          var engineIndex = GeminiEngineUtility.GetEngineIndex(engine.Port);
          var fiberNumber = _fiberOnEngine[engineIndex];
          var connected = (oltsDevice != null) && (oltsDevice.IsConnected(engineIndex));
          _oltsGraphic.UpdateFiberForEngine(engineIndex, Resources.GetString(Resource.String.fiber_id) + " " + fiberNumber.ToString());
          UpdateFiberOnEngine(engineIndex, connected, fiberGroup, limit, fiberNumber, orlLimit);
          LogError("[OlstTestFragment] SetCurrentFiber() engine {0} fiber {1}", engineIndex, fiberNumber);
        }
      }
      else
      {
        // Without a connected device everything is shown on engine 0 with the raw fiber number,
        // overwriting whatever the tracking step wrote for that key.
        int engineIndex = 0;
        bool connected = false;
        _fiberOnEngine[engineIndex] = fiber;
        _oltsGraphic.UpdateFiberForEngine(engineIndex, fiber.ToString());
        UpdateFiberOnEngine(engineIndex, connected, fiberGroup, limit, fiber, orlLimit);
      }

      // After the fibers are set, connection state and card visibility for all engines are
      // refreshed on the UI thread.
      this.Activity.RunOnUiThread(() =>
      {
        UpdateStateOnUi(oltsDevice);
      });
    }

    /// <summary>
    /// Fetches the stored result for the fiber, or a new one from the repository, on the calling
    /// thread. It then shows the result with its limits on the engine's card on the UI thread.
    /// </summary>
    private void UpdateFiberOnEngine(int engine, bool connected, FiberGroup fiberGroup, Limit limit, long fiber, Limit orlLimit)
    {
      var result = GetOrCreateResult(fiber);
      this.Activity.RunOnUiThread(() =>
      {
        GetCardViewForEngine(engine).Show(fiberGroup, result, limit, connected, orlLimit);

        var poolId = Thread.CurrentThread.ManagedThreadId;
        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.UpdateFiberOnEngine/{poolId} UI thread |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
      });
    }

    /// <summary>
    /// Displays name, limit and reference mode of the test setup.
    /// </summary>
    private void ShowTestSetupInfo(FiberGroup fiberGroup)
    {
      IList<TestMethod> testMethods;

      // Fills the header with the setup name, the limit names and the reference method label, and
      // hides the name and limit when the group has no loss setup. With ORL the limit text reads
      // as "label: limit name | label: ORL limit name", using the pass/fail and ORL-lower resource
      // strings. The method list then drives the ready or error colour of the reference label.
      bool hasTestSetup = fiberGroup.HasLossTestSetup();

      if (hasTestSetup)
      {
        TestSetup certOrOltsTestSetup = GetCertOrOltsTestSetup(fiberGroup);
        testMethods = certOrOltsTestSetup.GetTestMethods();

        string testSetupName = certOrOltsTestSetup == null ? string.Empty : certOrOltsTestSetup.Name;
        string testSetupLimit = certOrOltsTestSetup.RunORLTest ?
          string.Format("{0}: {1} | {2}: {3}", Resources.GetString(Resource.String.pass_fail_limits_id), GetLimitName(certOrOltsTestSetup), Resources.GetString(Resource.String.orl_limit_lower_id), GetOrlLimitName(certOrOltsTestSetup))
          : string.Format("{0}: {1}", Resources.GetString(Resource.String.pass_fail_limits_id), GetLimitName(certOrOltsTestSetup));
        string testMethodsLabel = string.Format("{0} {1}", TestMethod.GetTestMethodsDisplay(testMethods)
                                                         , Resources.GetString(Resource.String.reference_method_id));
        _testSetupName.Text = testSetupName;
        _testSetupLimit.Text = testSetupLimit;
        _testSetupReferencingMode.Text = testMethodsLabel;
      }
      else
      {
        testMethods = new List<TestMethod>();
      }
      _testSetupName.Visibility = !hasTestSetup ? ViewStates.Gone : ViewStates.Visible;
      _testSetupLimit.Visibility = !hasTestSetup ? ViewStates.Gone : ViewStates.Visible;
      SetTestMethodUiState(testMethods);
    }

    /// <summary>
    /// Update the state of the display in the top right corner of this fragment to
    /// show the current operational test method for this test setup. Also change color
    /// if the current referencing doesn't match the test method.
    /// </summary>
    private void SetTestMethodUiState(IList<TestMethod> testMethods)
    {
      // The label is marked ready only when the right kind of device is connected, every active
      // engine has stored reference data for all methods, and the engine checked below passes as
      // well.
      bool uiFlagSetsReferenceState = IsAppropriateDeviceConnectedForTests(testMethods);
      foreach (OLTSEngine engine in ViewModel.ActiveOLTSEngines)
      {
        var engineIndex = GeminiEngineUtility.GetEngineIndex(engine.Port);
        if (!DoesStoredReferencingDataSupportTestMethod(engineIndex, testMethods))
        {
          LogError("SetTestMethodUiState - DoesStoredReferencingDataSupportTestMethod returned false");
          uiFlagSetsReferenceState = false;
          break;
        }
      }
      // Engine 0 is checked by default; with exactly one active engine, that engine's own index is
      // used instead.
      var engineIndexSameAsOtherEngine = 0;
      if (ViewModel.ActiveEngineCount == 1)
      {
        engineIndexSameAsOtherEngine = GeminiEngineUtility.GetEngineIndex(ViewModel.ActiveOLTSEngines[0].Port);
      }

      if (uiFlagSetsReferenceState)
      {
        uiFlagSetsReferenceState = DoesStoredReferencingDataSupportTestMethod(engineIndexSameAsOtherEngine, testMethods);
      }

      if (Activity == null)
      {
        LogError("OltsTestFragment - SetTestMethodUiState() Activity is null...");
        return;
      }
      // Uses the ready colour in normal type or the error colour in bold. Activity is needed for
      // the colour resource, so without it only a log entry is written.
      var uiColor = Activity.Resources.GetColor(uiFlagSetsReferenceState ? Resource.Color.new_turbo_testing_ready_color : Resource.Color.new_turbo_testing_error_color);

      _testSetupReferencingMode.SetTextColor(uiColor);
      _testSetupReferencingMode.SetTypeface(Android.Graphics.Typeface.Default, uiFlagSetsReferenceState ? Android.Graphics.TypefaceStyle.Normal : Android.Graphics.TypefaceStyle.Bold);
    }

    /// <summary>
    /// Needs the group to have at least one setup. It loads the first loss setup's limit and passes
    /// all stored results to ShowCurrentMpoResults, reading them for CurrentFiberGroupUnderTest
    /// rather than the argument.
    /// </summary>
    public void ShowMpoResults(FiberGroup fiberGroup)
    {
      if (fiberGroup == null || fiberGroup.TestSetups.Count == 0)
      {
        return;
      }

      TestSetup lossTestSetup = fiberGroup.TestSetups.FirstOrDefault(arg => arg.IsLoss());
      Limit limit = _limitRepository.Get(lossTestSetup.LimitId);

      IList<Result> results = _resultRepository.FindByFiberGroup(CurrentFiberGroupUnderTest);
      ShowCurrentMpoResults(CurrentFiberGroupUnderTest, results, limit);
    }

    /// <summary>
    /// Skipped when the fragment is not added. For MPO groups the engine graphic starts in the same
    /// state that OnEngineStateChanged uses for an engine that is not Linked.
    /// </summary>
    private void ShowMpoViews(bool isMpo)
    {
      if (IsAdded)
      {
        this.Activity.RunOnUiThread(() =>
        {
          _mpoOltsResultCard.Visibility = isMpo ? ViewStates.Visible : ViewStates.Gone;

          if (isMpo)
          {
            _mpoOltsEngineGView.Show(false);
          }
        });
      }
    }

    /// <summary>
    /// The single-fiber cards and graphic are visible exactly when the group is not MPO; unlike
    /// ShowMpoViews, this does not check IsAdded.
    /// </summary>
    private void ShowOltsViews(bool isMpo)
    {
      this.Activity.RunOnUiThread(() =>
      {
        _oltsResultCards.Visibility = isMpo ? ViewStates.Gone : ViewStates.Visible;
        _oltsGraphic.Visibility = isMpo ? ViewStates.Gone : ViewStates.Visible;
      });
    }

    /// <summary>
    /// Engine 0 maps to the left card, and every other index, including unexpected ones, maps to
    /// the right card.
    /// </summary>
    private OltsTestResultCardView GetCardViewForEngine(int engine)
    {
      return engine == 0 ? _oltsResultCardLeftEngine : _oltsResultCardRightEngine;
    }

    /// <summary>
    /// Checks that the device is ready, that ORL can run and that the references are usable. It
    /// then marks testing underway, puts every active engine into AutoTest mode and launches
    /// RunOltsTest for each. RunOltsTest is async void, so the engines run concurrently and this
    /// method returns once they are launched.
    /// </summary>
    private async Task StartOltsTestAsync(FiberGroup fiberGroup, CancellationTokenSource cancellationTokenSource)
    {
      try
      {
        var poolId = Thread.CurrentThread.ManagedThreadId;
        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartOltsTestAsync/{poolId} entered |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

        var token = cancellationTokenSource.Token;

        OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();

        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartOltsTestAsync/{poolId} after GetOltsDevice |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

        // Each guard below returns after a toast, before any UI or device state is changed.
        if (!ViewModel.IsDeviceReady)
        {
          var error = GetString(Resource.String.test_snackbar_turbo_is_not_ready);
          Toast.MakeText(Activity, error, ToastLength.Long).Show();
          LogError("StartOltsTest(): OLTSDevice is not ready.");
          return;
        }

        if (!ViewModel.CanRunORL())
        {
          var error = GetString(Resource.String.olts_terminatination_cannot_be_run_on_this_turbo_view_test_setup);
          Toast.MakeText(Activity, error, ToastLength.Long).Show();
          return;
        }

        var testMethods = ViewModel.GetTestMethods();
        var engineIndexes = ViewModel.ActiveOLTSEngines.Select(a => GeminiEngineUtility.GetEngineIndex(a.Port)).ToArray();
        // Returns false after posting a referencing or polarity dialog, and the test is then not
        // started.
        if (!SendUserToReferencingIfRequired(engineIndexes, oltsDevice, testMethods, fiberGroup.MpoPolarity))
        {
          return;
        }

        try
        {
          Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartOltsTestAsync/{poolId} getting test started |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH: mm:ss.ffff")}");
          LogDebug("Starting OLTS test on {0} engines", ViewModel.ActiveEngineCount);
          Logger.GetLogger().Log("Starting OLTS test on {0} engines", ViewModel.ActiveEngineCount);
          SetControlsViewForTestingUnderway();

          Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartOltsTestAsync/{poolId} after SetControlsViewForTestingUnderway() |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

          // The older mapping is used here: any setting other than bidirectional becomes
          // MainToRemote.
          TestDirections direction = GetTestDirectionObsolete(fiberGroup);

          Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartOltsTestAsync/{poolId} after GetDirection() |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

          token.ThrowIfCancellationRequested();

          // A fresh callback map with a null entry for each active engine means CancelCurrentTest
          // has nothing to undo until a fiber switch begins.
          Dictionary<int, GeminiModes> modes = new Dictionary<int, GeminiModes>();
          _autoIncrementCancelledCallbackByEngine = new Dictionary<int, Action>();
          foreach (OLTSEngine engine in ViewModel.ActiveOLTSEngines)
          {
            var enginIndex = GeminiEngineUtility.GetEngineIndex(engine.Port);
            modes.Add(enginIndex, GeminiModes.AutoTest);
            _autoIncrementCancelledCallbackByEngine[GeminiEngineUtility.GetEngineIndex(engine.Port)] = null;
          }

          token.ThrowIfCancellationRequested();

          await oltsDevice.SetOltsMode(modes);
          Logger.GetLogger().Log("Modes set for OLTSdevice");

          // Acquired only after the modes are set, so a cancellation or a failure before this
          // point never takes the lock.
          AcquireWakeLock("StartOltsTestAsync");
          foreach (OLTSEngine engine in ViewModel.ActiveOLTSEngines)
          {
            RunOltsTest(oltsDevice
                        , GeminiEngineUtility.GetEngineIndex(engine.Port)
                        , fiberGroup
                        , direction
                        , cancellationTokenSource);

            Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartOltsTestAsync/{poolId} after RunOltsTest() |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
          }
        }
        catch (OperationCanceledException)
        {
          // Cancellation before launch only releases the lock. The controls were already reset by
          // the CancelCurrentTest registered on the token when Cancel was called.
          LogError("Operation was canceled by the user.");
          ReleaseWakeLock("StartOltsTestAsync");
        }
        catch (DeviceNotFoundException connectException)
        {
          LogError(string.Format("ShowError running the OLTS test={0}", connectException));
          ShowError(GetString(Resource.String.OLTSs_ERROR),
                    GetString(Resource.String.undefined_id), connectException);
          SetControlsViewForTestingStopped();
        }
        catch (TimeoutException timeoutException)
        {
          LogError(string.Format("ShowError running the OLTS test={0}", timeoutException));
          ShowError(GetString(Resource.String.OLTSs_ERROR),
                    GetString(Resource.String.TestBroken_HintDescription), timeoutException);
          SetControlsViewForTestingStopped();
        }
        catch (InvalidLengthTestException invalidLengthTestException)
        {
          LogError(string.Format("ShowError running the OLTS test={0}", invalidLengthTestException));
          ShowError(GetString(Resource.String.OLTSs_ERROR),
                    GetString(Resource.String.DarkFiberNotAllowed_HintDescription), invalidLengthTestException);
          SetControlsViewForTestingStopped();
        }
        catch (Exception ex)
        {
          LogError(string.Format("ShowError running the OLTS test={0}", ex));
          ShowError(GetString(Resource.String.OLTSs_ERROR),
                    GetString(Resource.String.USBUnknow_HintDescription), ex);
          SetControlsViewForTestingStopped();
        }
      }
      catch (DeviceNotFoundException connectException)
      {
        LogError("ShowError OltsTestFragment.StartOltsTestAsync Trapped exception DeviceNotFoundException={0}", connectException);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.undefined_id), connectException);
      }
      catch (AggregateException aex)
      {
        LogError("ShowError OltsTestFragment.StartOltsTestAsync Trapped exception inner= {0}, {1}", aex.InnerException);
      }
      catch (Exception ex)
      {
        LogError("ShowError OltsTestFragment.StartOltsTestAsync Trapped exception {0}", ex);
      }
    }

    /// <summary>
    /// Builds test-specific reference data for each active engine. Engines the device has no
    /// reference data for are skipped, so the list may be shorter than the engine count.
    /// </summary>
    private IList<OltsReferenceData> RetrieveReferenceData(IReferencedDevice device, IList<TestMethod> tms)
    {
      IList<OltsReferenceData> referenceDataForEngines = new List<OltsReferenceData>(ViewModel.ActiveEngineCount);
      foreach (OLTSEngine engine in ViewModel.ActiveOLTSEngines)
      {
        var refData = device.GetReferenceData(GeminiEngineUtility.GetEngineIndex(engine.Port));
        if (refData == null)
        {
          continue;
        }

        referenceDataForEngines.Add(refData.BuildReferenceDataForTests(tms));
      }
      return referenceDataForEngines;
    }

    /// <summary>
    /// Tests the engine's current fiber and, on a pass, hands on to SwitchFiberAndRunOltsTest,
    /// which calls back here for the next fiber. The steps are: wait for the link, tell the remote
    /// the fiber, wait for the link again and measure. The ORL readings are then clamped, the
    /// result and reference are saved, completion is reported to the remote, and the card is shown
    /// before deciding whether to continue. A failed fiber or an error in the measuring block
    /// cancels the shared token, which stops the other engines through CancelCurrentTest.
    /// </summary>
    private async void RunOltsTest(OLTSDevice oltsDevice, int engine, FiberGroup fiberGroup, TestDirections direction, CancellationTokenSource cancellationTokenSource)
    {
      var poolId = Thread.CurrentThread.ManagedThreadId;
      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} starting |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
      _autoIncrementCancelledCallbackByEngine[engine] = null;

      // Running OLTS requests the Olts and Length tests, and running ORL adds Orl; a setup with
      // neither leaves None.
      TestTypes combinedTests = TestTypes.None;
      var token = cancellationTokenSource.Token;

      var fiberNumberEngine = ViewModel.ActiveEngineCount;
      if (fiberGroup.TestSetups != null)
      {
        TestSetup certOrOltsTestSetup = GetCertOrOltsTestSetup(fiberGroup);
        var testMethods = certOrOltsTestSetup.GetTestMethods();

        if (certOrOltsTestSetup.RunOLTSTest)
        {
          combinedTests |= TestTypes.Olts;
          combinedTests |= TestTypes.Length;
        }
        if (certOrOltsTestSetup.RunORLTest)
        {
          combinedTests |= TestTypes.Orl;
        }

        // Falls back to fiber 1 if this engine has no tracked fiber. Marking the engine as testing
        // here keeps AllEnginesDoneTesting false until its result is in.
        long fiber = _fiberOnEngine != null && _fiberOnEngine.ContainsKey(engine) ? _fiberOnEngine[engine] : 1;
        _testingOnEngine[engine] = true; 

        Logger.GetLogger().Log("RunOltsTest() Running OLTS on Engine {0} for fiber {1}", engine, fiber);
        // Engines step through the group interleaved, each jumping by the active engine count.
        // With two engines, StartFiber 1 and EndFiber 12, engine 0 tests 1, 3, 5 and so on while
        // engine 1 tests 2, 4, 6. For fiber 5 on engine 0, nextFiber is 7.
        var nextFiber = fiber + fiberNumberEngine;
        // Each engine stops short of the end by its distance from the last engine. With two
        // engines the offset is 1 for engine 0 and 0 for engine 1, so with EndFiber 12 engine 0
        // ends at 11 and engine 1 at 12. A single engine gives offset 0, and an index at or above
        // the count is clamped to 0.
        long offset = (fiberNumberEngine == 1) ? 0 : (fiberNumberEngine - engine - 1);
        if (offset < 0)
        {
          offset = 0;
        }

        var lastFiber = fiberGroup.EndFiber - offset;

        var oltsResultsCard = GetCardViewForEngine(engine);

        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} before WaitForLink |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

        // Nothing is sent to the remote until this engine is linked.
        await oltsDevice.WaitForLink(engine);

        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} after WaitForLink |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

        Logger.GetLogger().Log("RunOltsTest() Engine {0} connected - running OLTS test...", engine);

        // If the user switched to another group while this engine waited for the link, the engine
        // stops here without measuring or saving.
        if (!IsCurrentFiberGroup(fiberGroup))
        {
          LogDebug("RunOltsTest() Not running OLTS test, a new fiber group has been selected - was {0}, viewing {1}", fiberGroup.Name, CurrentFiberGroupUnderTest.Name);
        }
        else
        {
          Logger.GetLogger().Log(string.Format("RunOltsTest() Engine {0} We're linked and ready to test, let remote know what fiber we're testing", engine));
          var requestToRemoteSent = false;
          Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} before RequestRemoteTestFiber loop |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
          // Up to three attempts to tell the remote the fiber, 600 ms apart, leaving the loop as
          // soon as one succeeds. The token is checked before each wait, so a cancelled run stops
          // retrying.
          for (int i = MAX_RETRIES_TO_SEND_MESSAGE; i-- > 0 && !requestToRemoteSent;)
          {
            requestToRemoteSent = await oltsDevice.RequestRemoteTestFiber(engine, Utilities.StringHelper.Truncate(fiberGroup.Name, 15), fiber);
            if (requestToRemoteSent)
            {
              continue;
            }

            token.ThrowIfCancellationRequested();
            Logger.GetLogger().Log(string.Format("RunOltsTest() Engine {0} unable to send message to remote. Retrying attempt {1}", engine, i));
            await Task.Delay(600);
          }
          Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} after RequestRemoteTestFiber loop |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

          if (!requestToRemoteSent)
          {
            throw new Exception("Unable to send message to Remote to start test on the fiber.");
          }

          Logger.GetLogger().Log(string.Format("RunOltsTest() Enginse {0} Wait for link after sending the message", engine));
          Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} before WaitForLink |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

          // A second link wait after the remote has been told the fiber, before the card is marked
          // as running and measuring begins.
          await oltsDevice.WaitForLink(engine);

          Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} after WaitForLink |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

          Logger.GetLogger().Log(string.Format("RunOltsTest() Engine {0} Linked", engine));
          Activity.RunOnUiThread(() => oltsResultsCard.SetTestRunning(true));
          var fiberType = fiberGroup.FiberType;

          try
          {
            token.ThrowIfCancellationRequested();
            OLTSResult result1 = null;
            Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} before RunOltsTestsAsync loop |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
            // Three measurement attempts. A LinkNotEstablishedException waits 100 ms and then for
            // the link again, and the third one is rethrown. Any other exception leaves the loop
            // at once, and a successful call breaks out with its result.
            for (int i = MAX_RETRIES_TO_SEND_MESSAGE; i-- > 0;)
            {
              try
              {
                result1 = await oltsDevice.RunOltsTestsAsync(engine, fiberType, direction, combinedTests, testMethods);
                break;
              }
              catch (LinkNotEstablishedException lneex)
              {
                token.ThrowIfCancellationRequested();
                if (i == 0)
                {
                  throw lneex;
                }
                else
                {
                  await Task.Delay(100);
                  await oltsDevice.WaitForLink(engine);
                }
              }
              Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} in RunOltsTestsAsync loop, retry countdown {i} |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

            }

            Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} after RunOltsTestsAsync loop |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
            // A null result cancels the shared token, which runs CancelCurrentTest and stops every
            // engine; nothing is saved.
            if (result1 == null)
            {
              LogDebug("RunOltsTest() OLTSResult failed");
              cancellationTokenSource.Cancel();
            }
            else
            {
              Logger.GetLogger().Log(string.Format("RunOltsTest() Engine {0} OLTS test run.", engine));
              // A NaN in either direction of any ORL reading rejects the whole result before
              // anything is saved.
              if (!IsORLTestResultValid(result1))
              {
                throw new InvalidORLTestResultException(GetString(Resource.String.orl_invalid_result));
              }

              Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} before retrieve ref data |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

              var mainUnitRefData = oltsDevice.RetrieveReferenceDataForEngine(engine, testMethods);
              // Readings are clamped against this engine's stored reference only when the setup
              // runs ORL.
              if (certOrOltsTestSetup.RunORLTest)
              {
                CompareORLAgainstUpperAndLowerLimits(mainUnitRefData, ref result1);
              }

              // The engine counts as done from here, before saving, so AllEnginesDoneTesting in
              // the UI callback below already sees it as finished.
              _testingOnEngine[engine] = false;
              token.ThrowIfCancellationRequested();

              Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} before SaveOLTSTestData() |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

              // Saves the result, after guard-band adjustment and pass recalculation, together
              // with the reference data for this fiber.
              Result result = SaveOLTSTestData(fiber, result1, mainUnitRefData, testMethods);
              Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} after SaveOLTSTestData() |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

              Limit limit = _limitRepository.Get(certOrOltsTestSetup.LimitId);

              Limit orlLimit = null;
              if (certOrOltsTestSetup.RunORLTest)
              {
                orlLimit = _limitRepository.Get(certOrOltsTestSetup.OrlLimitId);
              }

              var connected = oltsDevice.IsConnected(engine);
              Logger.GetLogger().Log("RunOltsTest() Received OLTS test results for fiber group {0} fiber {1} on engine {2}", fiberGroup.Name, fiber, engine);
              token.ThrowIfCancellationRequested();
              // A detached fragment ends here after saving: the remote is not told that the test
              // completed, and nothing is shown.
              if (Activity == null)
              {
                return;
              }

              Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} before RequestRemoteTestCompleted() loop |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
              var completeMessageSent = false;
              // Three attempts, 200 ms apart, to report pass or fail to the remote. If all three
              // fail, the exception below goes to the error handling of this block.
              for (int i = MAX_RETRIES_TO_SEND_MESSAGE; i-- > 0 && !completeMessageSent;)
              {
                var testPassed = result.DidTestFiberPass(fiberGroup, limit, orlLimit);

                completeMessageSent = await oltsDevice.RequestRemoteTestCompleted(engine, testPassed);
                if (!completeMessageSent)
                {
                  token.ThrowIfCancellationRequested();
                  Logger.GetLogger().Log(string.Format("RunOltsTest() Engine {0} unable to send complete message to remote. Retrying attempt {1}", engine, i));

                  await Task.Delay(200);
                }
                Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} in RequestRemoteTestCompleted loop, retry countdown {i} |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
              }
              Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} after RequestRemoteTestCompleted() loop |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

              if (!completeMessageSent)
              {
                throw new Exception("Unable to send test complete message to Remote.");
              }

              // Computed on the saved result, after its guard-band adjustment.
              bool displayReferenceDialog = ShouldRereference(result, testMethods);
              Activity.RunOnUiThread(() =>
              {
                var uiPoolId = Thread.CurrentThread.ManagedThreadId;
                Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{uiPoolId} UI histabout to turn off running test|{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

                oltsResultsCard.SetTestRunning(false);
                var passed = oltsResultsCard.Show(fiberGroup, result, limit, connected, orlLimit);

                Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{uiPoolId} after Show results card |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
                // Moves on only after a pass with no re-reference recommendation, and only while
                // the next fiber is within this engine's range. With lastFiber 11 on engine 0 and
                // two engines, fiber 9 continues to 11, but fiber 11 stops because 13 > 11.
                var shouldAutoIncrement = passed && !displayReferenceDialog && !(nextFiber > lastFiber);
                _audioService.PlaySuccessOrFail(passed);

                Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{uiPoolId} after sound for passed={passed} |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

                LogDebug("RunOltsTest() Expected auto progress: passed:{0} nextFiber:{1} lastFiber:{2} shouldAutoIncrement:{3}", passed, nextFiber, lastFiber, nextFiber <= lastFiber);

                if (shouldAutoIncrement)
                {
                  SwitchFiberAndRunOltsTest(oltsDevice, engine, fiberGroup, direction, nextFiber, limit, cancellationTokenSource);
                }
                else
                {
                  // The controls go to stopped when every active engine is done, a re-reference is
                  // recommended, or this fiber failed. A failure also cancels the shared token so
                  // the other engines stop.
                  if (AllEnginesDoneTesting() | displayReferenceDialog || !passed)
                  {
                    SetControlsViewForTestingStopped();
                  }
                  if (!passed)
                  {
                    cancellationTokenSource.Cancel();
                  }
                }
              });

              Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} after UI thread for show results |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

              // Saves without waiting for the UI callback posted above, which may still be
              // pending.
              _projectManager.SaveAndCascadeResultChanges(fiberGroup, false);

              Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.RunOltsTest/{poolId} after SaveAndCascadeResultChanges() |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

              if (displayReferenceDialog)
              {
                ShowReReferencingDialog(engine);
              }

              // When this engine has run past its last fiber, pass or fail, the group's empty
              // result information is checked. A sync follows only when every engine has finished.
              if (nextFiber > lastFiber) {
                ViewModel.CheckAndFixResultEmptyInformation(fiberGroup);
                // Test completed without being cancelled.
                if (AllEnginesDoneTesting())
                {
                    PerformMiteToSync();
                }
              }
            }
          }
          catch (OperationCanceledException)
          {
            LogError("Operation was cancelled by the user. Nothing to notify");
          }
          catch (Exception ex) when (ex is RemoteSelfReferenceNotFoundException || ex is RemoteSelfReferenceOldException ||
                                     ex is RemoteOrlNotReferencedException || ex is RemoteOrlOldReferenceException)
          {
            // Remote reference errors show the sync error dialog, stop the controls and cancel the
            // run for all engines.
            LogError(string.Format("ShowError running the OLTS test={0}",  ex));
            ShowError(GetString(Resource.String.OLTSs_ERROR),
                      GetString(Resource.String.turbo_sync_error), ex);
            SetControlsViewForTestingStopped();
            cancellationTokenSource?.Cancel();
          }
          catch (Exception ex)
          {
            LogDebug("Failed to run OLTS on engine {0} for fiber {1}: {2} ", engine, fiber, ex);
            // Other errors cancel the run and show a message chosen by exception type, but only
            // while the fragment is still attached.
            if (Activity != null)
            {
              cancellationTokenSource.Cancel();
              DisplayTestErrorToUser(ex, oltsResultsCard);
            }
          }
          finally
          {
            // Clears the running indicator on every exit from the measuring block, including
            // cancellation; this is skipped if the fragment is detached.
            Activity?.RunOnUiThread(() => oltsResultsCard.SetTestRunning(false));
          }
        }
      }
    }

    /// <summary>
    /// Zeroes each main-to-remote or remote-to-main loss that the guard band service flags for the
    /// first jumper method in the list, changing the result in place. Without a result or a jumper
    /// method, the result is returned unchanged.
    /// </summary>
    private Result ValidateResultsAgainstdGuardBand(Result result1, IEnumerable<TestMethod> testMethods)
    {
      var testMethod = GetLossTestMethod(testMethods);
      if (result1 == null || testMethod == null)
      {
        return (result1);
      }

      for (var i = 0; i < result1.Data.LossMeasurements.Count; i++)
      {
        var m2rResult = result1.Data.LossMeasurements[i].MainToRemoteLoss;
        var r2mResult = result1.Data.LossMeasurements[i].RemoteToMainLoss;

        if (_guardBandService.ShouldResetResultToZero(m2rResult, testMethod))
        {
          result1.Data.LossMeasurements[i].MainToRemoteLoss = 0;
          LogDebug("[ValidateResultsAgainstdGuardBand] MainToRemoteLoss updated from {0} to Zero", m2rResult);
        }

        if (_guardBandService.ShouldResetResultToZero(r2mResult, testMethod))
        {
          result1.Data.LossMeasurements[i].RemoteToMainLoss = 0;
          LogDebug("[ValidateResultsAgainstdGuardBand] RemoteToMainLoss updated from {0} to Zero", r2mResult);
        }
      }
      return result1;
    }

    /// <summary>
    /// True as soon as any loss value in either direction fails the guard band check for the first
    /// jumper method. False with no result, no jumper method or no measurements.
    /// </summary>
    private bool ShouldRereference(Result result1, IEnumerable<TestMethod> testMethods)
    {
      TestMethod testMethod = GetLossTestMethod(testMethods);
      if (result1 == null || testMethod == null)
      {
        return(false);
      }

      for (var i = 0; i < result1.Data.LossMeasurements.Count; i++)
      {
        var m2rResult = result1.Data.LossMeasurements[i].MainToRemoteLoss;
        var r2mResult = result1.Data.LossMeasurements[i].RemoteToMainLoss;

        if (!_guardBandService.Passes(m2rResult, testMethod))
        {
          return true;
        }

        if (!_guardBandService.Passes(r2mResult, testMethod))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Same check as ShouldRereference, but on a raw device result instead of a stored one, for the
    /// MPO path.
    /// </summary>
    private bool ShouldRereferenceMpo(OLTSResult result1, IEnumerable<TestMethod> testMethods)
    {
      TestMethod testMethod = GetLossTestMethod(testMethods);
      if (result1 == null || testMethod == null)
      {
        return (false);
      }

      for (var i = 0; i < result1.LossMeasurements.Count; i++)
      {
        var m2rResult = result1.LossMeasurements[i].MainToRemoteLoss;
        var r2mResult = result1.LossMeasurements[i].RemoteToMainLoss;

        if (!_guardBandService.Passes(m2rResult, testMethod))
        {
          return true;
        }

        if (!_guardBandService.Passes(r2mResult, testMethod))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Returns the first of the five jumper methods in the list's order. Other methods such as ORL
    /// are skipped, and null is returned when none is present or the list is null.
    /// </summary>
    public TestMethod GetLossTestMethod(IEnumerable<TestMethod> methods)
    {
      if (methods == null)
      {
        return (null);
      }
      TestMethod result = null;
      foreach (TestMethod tm in methods)
      {
        if (tm == TestMethod.ONE_JUMPER
            || tm == TestMethod.TWO_JUMPER
            || tm == TestMethod.THREE_JUMPER
            || tm == TestMethod.THREE_JUMPER_MPO
            || tm == TestMethod.ONE_JUMPER_MPO)
        {
          result = tm;
          break;
        }
      }
      return (result);
    }

    /// <summary>
    /// An empty ORL list counts as valid; the loop stops at the first NaN.
    /// </summary>
    private static bool IsORLTestResultValid(OLTSResult result)
    {
      bool goodWave = true;
      foreach (var orl in result.OrlLossMeasurements)
      {
        if (double.IsNaN(orl.MainToRemoteORLLoss) || double.IsNaN(orl.RemoteToMainORLLoss))
        {
          goodWave = false;
          break;
        }
      }
      return goodWave;
    }

    /// <summary>
    /// Runs only when the reference holds ORL data and the result has ORL readings. Each reading in
    /// both directions is raised to at least Miscellaneous.MINORLLOWERLIMIT, then lowered to at
    /// most the upper limit for its wavelength and direction, changing the result in place.
    /// </summary>
    private void CompareORLAgainstUpperAndLowerLimits(OltsReferenceData refData, ref OLTSResult oltsResult)
    {
      if (!refData.HasORL() || oltsResult.OrlLossMeasurements == null)
      {
        return;
      }

      foreach (var orl in oltsResult.OrlLossMeasurements)
      {
        orl.MainToRemoteORLLoss = orl.MainToRemoteORLLoss < Miscellaneous.MINORLLOWERLIMIT
                                        ? Miscellaneous.MINORLLOWERLIMIT : orl.MainToRemoteORLLoss;
        orl.RemoteToMainORLLoss = orl.RemoteToMainORLLoss < Miscellaneous.MINORLLOWERLIMIT
                                        ? Miscellaneous.MINORLLOWERLIMIT : orl.RemoteToMainORLLoss;

        // The upper limit is looked up per direction, because the reference keeps separate min and
        // max entries for each direction.
        var uLimitM2R = FindOrlUpperLimit(refData, orl, TestDirections.MainToRemote);
        var uLimitR2M = FindOrlUpperLimit(refData, orl, TestDirections.RemoteToMain);

        orl.MainToRemoteORLLoss = orl.MainToRemoteORLLoss > uLimitM2R ? uLimitM2R : orl.MainToRemoteORLLoss;
        orl.RemoteToMainORLLoss = orl.RemoteToMainORLLoss > uLimitR2M ? uLimitR2M : orl.RemoteToMainORLLoss;

        LogDebug("ORL Upper Limit M-R = {0}", uLimitM2R);
        LogDebug("ORL Upper Limit R-M = {0}", uLimitR2M);
      }
    }

    /// <summary>
    /// Finds the max and min ORL reference entries with this wavelength and direction and combines
    /// them through Olts.Convert.CalculateUpperLimit. The float.Epsilon comparison means only
    /// effectively identical wavelengths match.
    /// </summary>
    private static double FindOrlUpperLimit(OltsReferenceData refData, ORLLossMeasurement orlLoss, Olts.TestDirections testDirections)
    {
      var mRef = refData.GetMaxORLLosses().Find(x => Math.Abs(x.Wavelength - orlLoss.Wavelength) < float.Epsilon && x.TestDirection == testDirections).MaxOrlReference;
      return Olts.Convert.CalculateUpperLimit(refData.GetMinORLLosses().Find(x => Math.Abs(x.Wavelength - orlLoss.Wavelength) < float.Epsilon && x.TestDirection == testDirections).MinOrlReference, mRef);
    }

    /// <summary>
    /// Picks a title and message by exception type, tested in the order below, so a more specific
    /// type has to come before any type it derives from. Timeouts use the generic OLTS error title.
    /// The method then stops the controls and clears the card's running indicator.
    /// </summary>
    private void DisplayTestErrorToUser(Exception exception, OltsTestResultCardView oltsResultsCard)
    {
      LogError("ShowError OltsTestFragment.DisplayTestErrorToUser {0}", exception);
      if (exception is TimeoutException)
      {
        LogError("An unknown exception occured durring the ORL referencing process {0}", exception);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.undefined_id), exception);
      }
      else if (exception is RemoteOrlOldReferenceException)
      {
        ShowError(GetString(Resource.String.orl_reference_required),
                  GetString(Resource.String.orl_reference_required_turbo_entered_test_again),
                  exception);
      }
      else if (exception is RemoteOrlNotReferencedException)
      {
        ShowError(GetString(Resource.String.orl_reference_required),
                  GetString(Resource.String.orl_reference_required_turbo_not_referenced),
                  exception);
      }
      else if (exception is RemoteOrlReferenceUnknownException)
      {
        ShowError(GetString(Resource.String.orl_reference_required),
                  GetString(Resource.String.turbo_orl_reference_error),
                  exception);
      }
      else if (exception is CouldNotSendMessageException)
      {
        ShowError(GetString(Resource.String.orl_reference_required),
                  GetString(Resource.String.turbo_orl_reference_error),
                  exception);
      }
      else if (exception is InvalidORLTestResultException)
      {
        ShowError(GetString(Resource.String.orl_reference_required),
                  exception.Message,
                  exception);
      }
      else
      {
        LogDebug(@"An unkown exception occurred: {0}", exception);
        ShowError(GetString(Resource.String.olts_test_error),
                  GetString(Resource.String.turbo_orl_reference_error),
                  exception);
      }
      SetControlsViewForTestingStopped();
      Activity.RunOnUiThread(() =>
      {
        oltsResultsCard.SetTestRunning(false);
      });
    }

    /// <summary>
    /// True when no active engine is still marked as testing. Every active engine needs an entry in
    /// _testingOnEngine for this lookup.
    /// </summary>
    private bool AllEnginesDoneTesting()
    {
      foreach (OLTSEngine engine in ViewModel.ActiveOLTSEngines)
      {
        if (_testingOnEngine[GeminiEngineUtility.GetEngineIndex(engine.Port)])
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Moves one engine to its next fiber and starts RunOltsTest there. It stores a move-back
    /// callback, asks the remote to switch with up to ten tries, updates tracking and the label,
    /// and waits for unlink. It continues only if the fragment is resumed and the run was not
    /// cancelled. Errors stop the controls, and a failed switch does so without a dialog.
    /// </summary>
    private async void SwitchFiberAndRunOltsTest(OLTSDevice oltsDevice, int engine, FiberGroup fiberGroup, TestDirections direction, long fiber, Limit limit, CancellationTokenSource cancellationTokenSource, Limit orlLimit = null)
    {
      LogDebug("Continuing to fiber group {0} fiber {1} on engine {2}", fiberGroup.Name, fiber, engine);
      // Marked as testing before the switch, so AllEnginesDoneTesting stays false while the switch
      // runs.
      _testingOnEngine[engine] = true;
      try
      {
        var token = cancellationTokenSource.Token;
        // The fiber this engine just tested. Moving to fiber 7 with two engines gives 5, which is
        // where the callback would send the remote back.
        long previusFiberOnEngine = fiber - ViewModel.ActiveEngineCount;
        // If CancelCurrentTest runs before this switch finishes, this callback calls
        // AutoIncrementCancelled with five retries.
        _autoIncrementCancelledCallbackByEngine[engine] = () => AutoIncrementCancelled(engine, previusFiberOnEngine, fiberGroup, oltsDevice, 5);
        var currentTry = 1;
        token.ThrowIfCancellationRequested();
        bool switchFiberSuccessful;
        // Up to ten attempts, 200 ms apart. The throw on attempt ten comes before the loop
        // condition, so the loop ends either with a break on success or with the GenericException.
        do
        {
          switchFiberSuccessful = await oltsDevice.RequestRemoteSwitchToFiber(engine, Utilities.StringHelper.Truncate(fiberGroup.Name, 15), fiber);
          Logger.GetLogger().Log("[OltsTestFragment] SwitchFiberAndRunOltsTest() Main to Remote switch fiber message failed : {0} out of {1}", currentTry, 10);
          if (switchFiberSuccessful)
          {
            break;
          }

          // The message was not able to be sent, in a complete Test-Cancel-During-Switch Fiber situation, 
          // the olts device won't work. If it fails too many times, fail out with a generic exception.
          if (currentTry >= 10)
          {
            throw new GenericException(Resource.String.OLTSs_ERROR, Resource.String.shift_fiber_failure);
          }

          currentTry++;
          await Task.Delay(200);
        }
        while (10 >= currentTry);

        token.ThrowIfCancellationRequested();
        // Tracking and the label move to the new fiber only after the remote has agreed to the
        // switch.
        _fiberOnEngine[engine] = fiber;
        Activity.RunOnUiThread(() =>
        {
          _oltsGraphic.UpdateFiberForEngine(engine, Resources.GetString(Resource.String.fiber_id) + " " + fiber.ToString());
        });

        // Waits until the engine reports unlinked before going on; RunOltsTest then waits for the
        // link on the new fiber.
        await oltsDevice.WaitForUnlink(engine);

        // Check that the user has not left TestActivity to a different app
        if (_isResumed == false)
        {
          return;
        }

        // Test canceled, don't try again
        if (_autoIncrementCancelledCallbackByEngine[engine] == null)
        {
          return;
        }

        // Refreshes the card for the new fiber before RunOltsTest measures it. RunOltsTest is
        // async void, so this method returns while the next test runs.
        var connected = oltsDevice.IsConnected(engine);
        UpdateFiberOnEngine(engine, connected, fiberGroup, limit, fiber, orlLimit);

        token.ThrowIfCancellationRequested();
        RunOltsTest(oltsDevice, engine, fiberGroup, direction, cancellationTokenSource);
      }
      catch (OperationCanceledException)
      {
        LogError("[OltsTestFragment] SwitchFiberAndRunOltsTest() Operation was cancelled by the user. Nothing to notify.");
      }
      catch (DeviceNotFoundException connectException)
      {
        LogError("ShowError OltsTestFragment.SwitchFiberAndRunOltsTest={0}", connectException);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.undefined_id), connectException);
        SetControlsViewForTestingStopped();
      }
      catch (TimeoutException timeoutException)
      {
        LogError("ShowError OltsTestFragment.SwitchFiberAndRunOltsTest={0}", timeoutException);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.TestBroken_HintDescription), timeoutException);
        SetControlsViewForTestingStopped();
      }
      catch (InvalidLengthTestException invalidLengthTestException)
      {
        LogError("ShowError OltsTestFragment.SwitchFiberAndRunOltsTest={0}", invalidLengthTestException);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.DarkFiberNotAllowed_HintDescription), invalidLengthTestException);
        SetControlsViewForTestingStopped();
      }
      catch (GenericException genericException)
      {
        LogError("ShowError OltsTestFragment.SwitchFiberAndRunOltsTest={0}", genericException);
        SetControlsViewForTestingStopped();
      }
      catch (Exception ex)
      {
        LogError("ShowError OltsTestFragment.SwitchFiberAndRunOltsTest={0}", ex);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.USBUnknow_HintDescription), ex);
        SetControlsViewForTestingStopped();
      }
    }

    /// <summary>
    /// Offers to open the fiber group editor for the current group, which has neither a
    /// certification nor an OLTS setup.
    /// </summary>
    private void ShowTestSetupRequired()
    {
      var poolId = Thread.CurrentThread.ManagedThreadId;
      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.ShowTestSetupRequired/{poolId} entered |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
      AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
      builder.SetTitle(Resource.String.test_setup_required_title)
             .SetMessage(Resource.String.test_setup_required_message)
             .SetNegativeButton(Resource.String.cancel, (EventHandler<DialogClickEventArgs>)null)
             .SetPositiveButton(Resource.String.test_setup_setup_view, (EventHandler<DialogClickEventArgs>)((sender, e) =>
             {
               FiberGroup fiberGroup = CurrentFiberGroupUnderTest;
               (Activity as TestActivity)?.StartFiberGroupsActivityToEdit(fiberGroup?.ProjectUid, fiberGroup?.Uid);
             }))
             .Create();
      Activity.RunOnUiThread(() =>
      {
        builder.Show();
      });
      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.ShowTestSetupRequired/{poolId} done  |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
    }

    /// <summary>
    /// Explains that reference data is missing. OK opens referencing for this engine with, in order
    /// of preference, the method that needs referencing first, the setup's method, or NONE, and
    /// passes all of the setup's methods. The dialog is posted to the UI thread, so this returns
    /// before the user answers.
    /// </summary>
    private void ShowNoReferencingDialog(int engine, TestMethod testMethodNeedingReferencingNext = null)
    {
      Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Activity);
      alert.SetTitle(GetString(Resource.String.no_reference_title));
      alert.SetMessage(GetString(Resource.String.no_reference_message_short));
      alert.SetNegativeButton(GetString(Resource.String.cancel),
         (sender, args) => { return; });
      alert.SetPositiveButton(GetString(Resource.String.ok),
        (sender, args) =>
        {
          TestSetup testSetup = GetCertOrOltsTestSetup(CurrentFiberGroupUnderTest);
          IList<TestMethod> potentialTestMethods = testSetup.GetTestMethods();
          TestMethod method = GetTestMethod(testSetup);
          if (testMethodNeedingReferencingNext != null)
          {
            method = testMethodNeedingReferencingNext;
          }
          method = method ?? TestMethod.NONE;
          var fiberTypeId = CurrentFiberGroupUnderTest?.GetFiberTypeId();
          BaseActivity.StartReferencingActivity(engine, method, fiberTypeId, CurrentFiberGroupUnderTest.Uid,
          potentialTestMethods);
        });
      Activity.RunOnUiThread(() => { alert.Show(); });
    }

    /// <summary>
    /// Lists the methods the setup uses, its loss method and ORL as enabled, and asks only about
    /// those whose references are older than daysOld. If none are, _hasUserAcceptedReferences is
    /// set to true at once and no dialog appears. Cancel keeps the references and sets the flag to
    /// true; OK opens referencing for the first stale method and sets it to false.
    /// </summary>
    private void ShowObsoletReferencingDialog(int engine, IReferencedDevice referencedDevice, OltsReferenceData savedReference, int daysOld)
    {
      IList<TestMethod> listOfReferences = new List<TestMethod>();
      TestSetup testSetup = GetCertOrOltsTestSetup(CurrentFiberGroupUnderTest);
      if (testSetup.RunOLTSTest)
      {
        listOfReferences.Add(GetTestMethod(testSetup));
      }

      if (testSetup.RunORLTest)
      {
        listOfReferences.Add(TestMethod.ORL);
      }

      if (listOfReferences.Count == 0)
      {
        return;
      }

      TimeSpan timeSpan = TimeSpan.FromDays(daysOld);
      var testMethodsNeedingReferencing = savedReference.GetTestsWithStaleReferences(timeSpan, listOfReferences);
      if (testMethodsNeedingReferencing == null || testMethodsNeedingReferencing.Count == 0)
      {
        _hasUserAcceptedReferences = true;
        return;
      }
      TestMethod testMethodR = testMethodsNeedingReferencing[0];
      Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Activity);
      alert.SetTitle(GetString(Resource.String.referencing_expired_title));
      alert.SetMessage(String.Format(GetString(Resource.String.referencing_expired_message), daysOld));
      alert.SetNegativeButton(GetString(Resource.String.cancel),
                              (sender, args) =>
                              {
                                SetReferenced(referencedDevice, savedReference, engine, new TestMethod[] { testMethodR });
                                _hasUserAcceptedReferences = true;
                              });
      alert.SetPositiveButton(GetString(Resource.String.ok),
                              (sender, args) =>
                              {
                                testMethodR = testMethodR ?? TestMethod.NONE;
                                var fiberTypeId = CurrentFiberGroupUnderTest?.GetFiberTypeId();
                                BaseActivity.StartReferencingActivity(engine, testMethodR, fiberTypeId, CurrentFiberGroupUnderTest.Uid, listOfReferences);
                                _hasUserAcceptedReferences = false;
                              });
      Activity.RunOnUiThread(() => { alert.Show(); });
    }

    /// <summary>
    /// Tells the user which polarity the references must have; OK only closes the dialog.
    /// </summary>
    private void ShowWrongPolarity(int engine, IReferencedDevice referencedDevice, OltsReferenceData savedReference,
        string requiredPolarity)
    {
      Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Activity);
      alert.SetTitle(GetString(Resource.String.referencing_wrong_polarity));
      alert.SetMessage(String.Format(GetString(Resource.String.referencing_required_polarity), requiredPolarity));
      alert.SetPositiveButton(Resource.String.ok,
                              (sender, args) =>
                              {
        // nothing to do
      });
      Activity.RunOnUiThread(() => { alert.Show(); });
    }

    /// <summary>
    /// Runs a whole MPO cable as one device call. It checks the device and references, subscribes
    /// to engine-state and test-began events, and sets AutoTest mode on a single engine. During the
    /// run each channel is saved and shown as it reports; afterwards every final channel result is
    /// saved again, re-referencing is recommended if needed, and a sync runs. The finally block
    /// cancels the shared token, which runs CancelCurrentTest through its registration.
    /// </summary>
    private async Task StartMpoTestAsync(FiberGroup fiberGroup)
    {
      var mpoDevice = await ViewModel.GetMpoDevice();
      // The first active engine, or engine 0 when none is active.
      int engineIndex = 0;
      if (ViewModel.ActiveEngineCount > 0)
      {
        engineIndex = GeminiEngineUtility.GetEngineIndex(ViewModel.ActiveOLTSEngines[0].Port);
      }

      try
      {
        _testingCancellationTokenSource.Token.ThrowIfCancellationRequested();
        if (mpoDevice == null || !mpoDevice.Engines.Any())
        {
          LogError("ShowError OltsTestFragment.StartMpoTestAsync mpoDevice is null or no engines found");
          ShowError(Resources.GetString(Resource.String.ERROR),
                    Resources.GetString(Resource.String.no_mpo_email), null);

          return;
        }

        if (mpoDevice.IsRunning)
        {
          LogError("ShowError OltsTestFragment.StartMpoTestAsync IsRunning");
          ShowError(Resources.GetString(Resource.String.ERROR),
                    Resources.GetString(Resource.String.mpo_running), null);
          return;
        }

        mpoDevice.EngineStateChangedEvent += OnEngineStateChanged;

        var testMethod = GetTestSetup(fiberGroup).TestMethod;
        // We need to convert the method here since this method is just used to keep record of the method that
        // was used to reference UI, the MPO method has more info and can be used by the referencing
        // screen flow
        if (testMethod == TestMethod.THREE_JUMPER)
        {
          testMethod = TestMethod.THREE_JUMPER_MPO;
        }
        else if (testMethod == TestMethod.ONE_JUMPER)
        {
          testMethod = TestMethod.ONE_JUMPER_MPO;
        }

        IList<TestMethod> testMethods = GetTestSetup(fiberGroup).GetTestMethods();
        // Returns false after posting a referencing or polarity dialog. The finally block below
        // still releases the lock and cancels the token.
        if (!SendUserToReferencingIfRequired(new[] { engineIndex }, mpoDevice, testMethods, fiberGroup.MpoPolarity))
        {
          return;
        }

        mpoDevice.TestBeganEvent += OnMpoTestBegan;
        _testingCancellationTokenSource.Token.ThrowIfCancellationRequested();
        var modes = new Dictionary<int, GeminiModes>() { { engineIndex, GeminiModes.AutoTest } };

        _testingCancellationTokenSource.Token.ThrowIfCancellationRequested();
        // One default link delay per engine in modes, which here is a list of one.
        var mpoLinkDelayForEachEngine = Enumerable.Repeat(Utilities.Constants.OLTS_DEFAULT_MPO_LINK_DELAY, modes.Count)
                                                  .ToList();

        await mpoDevice.SetOltsMode(modes, mpoLinkDelayForEachEngine);
        Models.Constants.MpoPolarity polarity = MpoPolarity.ForId(fiberGroup.MpoPolarity);
        FiberType fiberType = fiberGroup.FiberType;
        TestDirections direction = GetTestDirection(fiberGroup);
        // The channels to test follow from the group's polarity.
        List<int> channels = MpoHelperUtility.GetMpoChannelsForPolarity(polarity.FoundationPolarity);

        _mpoTestControls.SwitchInProgress();
        // Captured by the progress callback, which sets it to false on the UI thread when any
        // channel fails, so a single failed channel makes the final sound the fail sound.
        var PlayPassSound = true;
        try
        {
          _testingCancellationTokenSource.Token.ThrowIfCancellationRequested();

          AcquireWakeLock("StartMpoTestAsync");
          var resultsDict = await mpoDevice.RunOltsTest(engineIndex, fiberType, polarity, channels, direction,
           "MyProjectName", fiberGroup.Name, testMethod,
          (percentComplete) => { },
          (percentCompleteDetails) =>
          {
            if (Activity == null)
            {
              return;
            }
            var channel = MpoHelperUtility.GetChannelBasedOnFiberCount(polarity.FoundationPolarity, percentCompleteDetails.Key);
            var wavelengths = mpoDevice.Wavelengths[mpoDevice.Engines[engineIndex]];

            var referenceData = mpoDevice.GetReferenceData(engineIndex).GetReferenceForTest(testMethod);
            // Reference keys for both directions at every engine wavelength on this channel, so
            // SetReferenceData stores only this channel's entries from the shared reference data.
            var keys = new List<string>();
            foreach (int wavelength in wavelengths)
            {
              var key = GeminiReferenceUtility.MakeMpoOltsRefKey(mpoDevice.Engines[engineIndex], OPMType.Coupled, TestDirections.MainToRemote, wavelength, polarity.FoundationPolarity,
                              channel);
              keys.Add(key);

              key = GeminiReferenceUtility.MakeMpoOltsRefKey(mpoDevice.Engines[engineIndex], OPMType.Coupled, TestDirections.RemoteToMain, wavelength, polarity.FoundationPolarity,
                          channel);
              keys.Add(key);
            }

            // Channel to fiber: with StartFiber 13, channel 1 is saved as fiber 13 and channel 12
            // as fiber 24.
            Result oltsResult = SaveOLTSTestData(fiberGroup.StartFiber + channel - 1, percentCompleteDetails.Value, referenceData,
              testMethods, keys);

            LogDebug("Start Lambda on Fiber {0}", oltsResult.Fiber);

            var testSetup = fiberGroup.TestSetups.FirstOrDefault(f => f.IsLoss());
            Limit limit = _limitRepository.Get(testSetup.LimitId);
            Activity.RunOnUiThread(() =>
            {
              // UpdateProgress returning false marks the run as failed for the final sound. The
              // key list is cleared once the UI is updated.
              if (!_mpoOltsEngineGView.UpdateProgress(fiberGroup, oltsResult, limit, true))
              {
                PlayPassSound = false;
              }
              ProgressUpdate(fiberGroup, oltsResult, limit, null, percentCompleteDetails.Key);

              LogDebug("End Lambda on Fiber {0} ", oltsResult.Fiber);
              keys.Clear();
            });
          }, _testingCancellationTokenSource);
          _showDetails.Visibility = ViewStates.Visible;
          ReleaseWakeLock("StartMpoTestAsync");
          _audioService.PlaySuccessOrFail(PlayPassSound);

          // Force a save here because there may be cases where the app loses focus
          // and in such cases the repository UI events wont be fired if data is modified
          // without app focus.
          var rereference = false;

          var resultKeys = new List<string>();
          // Saves every channel again from the final result dictionary, using the same fiber and
          // key mapping as the progress callback. Re-referencing is checked only until one channel
          // needs it.
          foreach (var resultPair in resultsDict)
          {
            var fiberChannel = MpoHelperUtility.GetChannelBasedOnFiberCount(polarity.FoundationPolarity, resultPair.Key);
            var engineWavelengths = mpoDevice.Wavelengths[mpoDevice.Engines[engineIndex]];

            var channelReferenceData = mpoDevice.GetReferenceData(engineIndex).GetReferenceForTest(testMethod);
            foreach (int engineWavelength in engineWavelengths)
            {
              var refKey = GeminiReferenceUtility.MakeMpoOltsRefKey(mpoDevice.Engines[engineIndex], OPMType.Coupled, TestDirections.MainToRemote, engineWavelength, polarity.FoundationPolarity,
                              fiberChannel);
              resultKeys.Add(refKey);

              refKey = GeminiReferenceUtility.MakeMpoOltsRefKey(mpoDevice.Engines[engineIndex], OPMType.Coupled, TestDirections.RemoteToMain, engineWavelength, polarity.FoundationPolarity,
                          fiberChannel);
              resultKeys.Add(refKey);
            }

            SaveOLTSTestData(fiberGroup.StartFiber + fiberChannel - 1, resultPair.Value, channelReferenceData,
                testMethods, resultKeys);
            if (rereference == false)
            {
              rereference = ShouldRereferenceMpo(resultPair.Value, testMethods);
            }
            resultKeys.Clear();
          }
          _projectManager.SaveAndCascadeResultChanges(fiberGroup, false);

          if (rereference)
          {
            ShowReReferencingDialog(engineIndex);
          }

          PerformMiteToSync();
        }
        catch (OperationCanceledException)
        {
          LogError("Operation was cancelled");
          ReleaseWakeLock("StartMpoTestAsync");
          _mpoTestControls.SwitchFinished();
        }
        catch (Exception e)
        {
          LogError(string.Format("OltsTestFragment.RunMpoTest failed to run MPO olts: {0}", e));
          mpoDevice?.CancelTest();
          ReleaseWakeLock("StartMpoTestAsync");
          _mpoTestControls.SwitchFinished();
          // Timeouts and not-linked starts unsubscribe from the device and show the disconnected
          // dialog, whose OK restarts main mode and the test. Other errors only reset the MPO
          // controls.
          if (e is AtCmdTimeoutException || e is StartOltsTestNotLinkedException)
          {
            mpoDevice.EngineStateChangedEvent -= OnEngineStateChanged;
            mpoDevice.TestBeganEvent -= OnMpoTestBegan;
            ShowDisconnectedErrorWhileTesting();
            return;
          }
        }

        // Unsubscribes off the UI thread and waits 200 ms; the continuation then posts the stored
        // results to the UI thread.
        await Task.Run(async () =>
        {
          mpoDevice.EngineStateChangedEvent -= OnEngineStateChanged;
          mpoDevice.TestBeganEvent -= OnMpoTestBegan;

          LogDebug("Delay");
          await Task.Delay(200);
        }).ContinueWith(argument =>
        {
          Activity.RunOnUiThread(() =>
          {
            ShowMpoResults(CurrentFiberGroupUnderTest);
          });
          LogDebug("Outside Lambda");
        });
      }
      catch (OperationCanceledException)
      {
        LogError("Operation was cancelled");
      }
      catch (Exception e)
      {
        LogError(string.Format("OltsTestFragment.RunMpoTest failed to run MPO olts: {0}", e));
        mpoDevice?.CancelTest();
        _mpoTestControls.SwitchFinished();
      }
      finally
      {
        ReleaseWakeLock("StartMpoTestAsync");
        // Cancelling here runs CancelCurrentTest through the registration made in StartTestAsync,
        // which also puts the controls back to stopped.
        _testingCancellationTokenSource?.Cancel();
      }
    }

    /// <summary>
    /// Returns the first reference data in the list whatever the method; an empty list throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private OltsReferenceData RetrieveMPOReferenceData(IList<OltsReferenceData> oltsReferences, TestMethod tm)
    {
      return oltsReferences[0];
    }

    /// <summary>
    /// Only the engine under test, the first active one or else 0, drives the MPO graphic's linked
    /// state.
    /// </summary>
    private void OnEngineStateChanged(object sender, EngineStateEventArgs e)
    {
      if (Activity == null)
      {
        return;
      }

      var index = 0;
      if (ViewModel.ActiveEngineCount > 0)
      {
        index = GeminiEngineUtility.GetEngineIndex(ViewModel.ActiveOLTSEngines[0].Port);
      }

      if (e.EngineIndex == index)
      {
        Activity.RunOnUiThread(() => _mpoOltsEngineGView.Show(e.EngineState == OLTSStates.Linked));
      }
    }

    /// <summary>
    /// The device reports the fiber range it is about to test. The range text is set on the UI
    /// thread, and the run counts as auto testing from here.
    /// </summary>
    private void OnMpoTestBegan(object sender, TestBeganEventArgs e)
    {
      if (Activity == null)
      {
        return;
      }

      _autoTesting = true;
      Activity.RunOnUiThread(() => StartProgress(e.InitialFiber, e.EndFiber));
    }

    /// <summary>
    /// Copies length, loss and ORL data and both environments into the fiber's stored result,
    /// zeroes guard-band hits, recalculates pass and complete, and saves it. It then writes the
    /// reference data, filtered by keys for MPO channels, into the fiber's reference and saves that
    /// with a fresh timestamp. Both records are found or created by the current group and fiber.
    /// </summary>
    private Result SaveOLTSTestData(long fiber, OLTSResult data, OltsReferenceData refdata, IEnumerable<TestMethod> testMethods, List<string> keys = null)
    {
      Result result = GetOrCreateResult(fiber);
      result.Data.LengthMeasurement = data.LengthMeasurement;
      result.Data.LossMeasurements = data.LossMeasurements;
      result.Data.ORLLossMeasurements = data.OrlLossMeasurements;
      result.RemoteEnviroment = GetRemoteTestEnvironmentInfo();
      result.MainEnvironment = GetMainTestEnvironmentInfo();
      result = ValidateResultsAgainstdGuardBand(result, testMethods);

      _projectManager.RecalculatePassAndCompleteForResult(CurrentFiberGroupUnderTest, result, CurrentFiberGroupUnderTest.TestSetups);

      _resultRepository.Save(result, true);

      Reference reference = GetOrCreateReference(fiber);
      SetReferenceData(refdata, reference, keys);
      reference.LastUpdated = Timestamp.CurrentTimestamp();

      _referenceRepository.Save(reference, true);

      return result;
    }

    private TestEnvironment GetMainTestEnvironmentInfo()
    {
      return ViewModel.GetMainUnitTestEnvironment();
    }

    private TestEnvironment GetRemoteTestEnvironmentInfo()
    {
      return ViewModel.GetRemoteTestEnvironment();
    }

    private Result GetOrCreateResult(long fiber)
    {
      return _resultRepository.FindByFiberGroupAndFiberOrCreate(CurrentFiberGroupUnderTest, fiber);
    }

    private Reference GetOrCreateReference(long fiber)
    {
      return _referenceRepository.FindByFiberGroupAndFiberOrCreate(CurrentFiberGroupUnderTest, fiber);
    }

    /// <summary>
    /// Turns device reference data into one LossReference and one ORLLossReference per wavelength,
    /// converted to whole numbers with Convert.ToInt64. Entries at the same wavelength are merged:
    /// each direction fills its own field, any other direction fills both, and the newest timestamp
    /// wins. For example, MainToRemote and RemoteToMain entries at 1310 become one entry holding
    /// both losses.
    /// </summary>
    private void SetReferenceData(OltsReferenceData oltsRefData, Reference reference, List<string> keys = null)
    {
      var lossReferences = new Dictionary<long, LossReference>();
      var orlReferences = new Dictionary<long, ORLLossReference>();

      if (oltsRefData != null && oltsRefData.Loss != null && oltsRefData.Loss.Count > 0)
      {
        foreach (string lossKey in oltsRefData.Loss.Keys)
        {
          // When keys are given, only those loss entries are kept; without keys, all of them are.
          if (keys == null || keys.Contains(lossKey))
          {
            PowerTestData powerData = oltsRefData.Loss[lossKey];
            long wavelength = System.Convert.ToInt64(powerData.Wavelength);
            // Every loss entry takes the same measured length from the reference data.
            double length = oltsRefData.GetLength().MeasuredLength;
            if (lossReferences.ContainsKey(wavelength))
            {
              long timestamp = Timestamp.TimestampFromDate(powerData.TimeStamp);
              if (lossReferences[wavelength].Timestamp < timestamp)
              {
                lossReferences[wavelength].Timestamp = timestamp;
              }

              switch (powerData.TestDirection)
              {
                case TestDirections.MainToRemote:
                  lossReferences[wavelength].MainToRemoteLoss = powerData.PowerMeasurement;
                  break;
                case TestDirections.RemoteToMain:
                  lossReferences[wavelength].RemoteToMainLoss = powerData.PowerMeasurement;
                  break;
                default:
                  lossReferences[wavelength].MainToRemoteLoss = powerData.PowerMeasurement;
                  lossReferences[wavelength].RemoteToMainLoss = powerData.PowerMeasurement;
                  break;
              }
              lossReferences[wavelength].Length = length;
            }
            else
            {
              double mainToRemoteLoss = 0;
              double remoteToMainLoss = 0;
              switch (powerData.TestDirection)
              {
                case TestDirections.MainToRemote:
                  mainToRemoteLoss = powerData.PowerMeasurement;
                  break;
                case TestDirections.RemoteToMain:
                  remoteToMainLoss = powerData.PowerMeasurement;
                  break;
                default:
                  mainToRemoteLoss = powerData.PowerMeasurement;
                  remoteToMainLoss = powerData.PowerMeasurement;
                  break;
              }

              var lossReference = new LossReference(wavelength, mainToRemoteLoss, remoteToMainLoss, length, powerData.TimeStamp);
              // The reference method comes from the first loss referencing method in the data. It
              // is set only on new entries, so merged entries keep the method from their first
              // entry.
              ReferencingMethod referencingMethod = oltsRefData.ReferencingMethodList.Find(method => method.IsLossReference);
              lossReference.ReferenceMethod = referencingMethod.GetMatchingTestMethod(referencingMethod.Id).Id;
              lossReferences.Add(wavelength, lossReference);
            }
          }

          if (lossReferences.Values != null)
          {
            // Loss references are replaced only when the reference data has loss entries;
            // otherwise the reference keeps its existing loss list.
            reference.Data.LossReferences = lossReferences.Values.ToList();
          }
        }
      }

      // Max ORL entries are read first and create the per-wavelength entries; the min loop then
      // fills the min fields of those entries or adds new ones. Remote-to-main values are rounded
      // to two decimals, and every ORL entry records the one-jumper method.
      List<ORLTestData> maxOrlLosses = oltsRefData?.GetMaxORLLosses();
      List<ORLTestData> minOrlLosses = oltsRefData?.GetMinORLLosses();

      if (maxOrlLosses != null)
      {
        foreach (ORLTestData orlData in maxOrlLosses)
        {
          long wavelength = System.Convert.ToInt64(orlData.Wavelength);
          if (orlReferences.ContainsKey(wavelength))
          {
            long timestamp = Timestamp.TimestampFromDate(orlData.TimeStamp);
            if (orlReferences[wavelength].Timestamp < timestamp)
            {
              orlReferences[wavelength].Timestamp = timestamp;
            }

            switch (orlData.TestDirection)
            {
              case TestDirections.MainToRemote:
                orlReferences[wavelength].MaxMainToRemoteORLLoss = orlData.OrlPowerMeasurement;
                // continue moves on to the next ORL entry, so an existing wavelength is only
                // updated. Reaching the code below would Add the same key again and throw.
                continue;
              case TestDirections.RemoteToMain:
                orlReferences[wavelength].MaxRemoteToMainORLLoss = Math.Round(orlData.OrlPowerMeasurement, 2);
                continue;
              default:
                orlReferences[wavelength].MaxMainToRemoteORLLoss = orlData.OrlPowerMeasurement;
                orlReferences[wavelength].MaxRemoteToMainORLLoss = Math.Round(orlData.OrlPowerMeasurement, 2);
                continue;
            }
          }

          double minMainToRemote = 0;
          double maxMainToRemote = 0;
          double minRemoteToMain = 0;
          double maxRemoteToMain = 0;
          switch (orlData.TestDirection)
          {
            case TestDirections.MainToRemote:
              maxMainToRemote = orlData.OrlPowerMeasurement;
              break;
            case TestDirections.RemoteToMain:
              maxRemoteToMain = Math.Round(orlData.OrlPowerMeasurement, 2);
              break;
            default:
              maxMainToRemote = orlData.OrlPowerMeasurement;
              maxRemoteToMain = Math.Round(orlData.OrlPowerMeasurement, 2);
              break;
          }

          var orlReference = new ORLLossReference(wavelength, minMainToRemote, maxMainToRemote, minRemoteToMain, maxRemoteToMain, orlData.TimeStamp);
          orlReference.ReferenceMethod = TestMethod.ONE_JUMPER.Id;
          orlReferences.Add(wavelength, orlReference);
        }
      }

      if (minOrlLosses != null)
      {
        foreach (ORLTestData orlData in minOrlLosses)
        {
          long wavelength = System.Convert.ToInt64(orlData.Wavelength);
          if (orlReferences.ContainsKey(wavelength))
          {
            long timestamp = Timestamp.TimestampFromDate(orlData.TimeStamp);
            if (orlReferences[wavelength].Timestamp < timestamp)
            {
              orlReferences[wavelength].Timestamp = timestamp;
            }

            switch (orlData.TestDirection)
            {
              case TestDirections.MainToRemote:
                orlReferences[wavelength].MinMainToRemoteORLLoss = orlData.OrlPowerMeasurement;
                continue;
              case TestDirections.RemoteToMain:
                orlReferences[wavelength].MinRemoteToMainORLLoss = Math.Round(orlData.OrlPowerMeasurement, 2);
                continue;
              default:
                orlReferences[wavelength].MinMainToRemoteORLLoss = orlData.OrlPowerMeasurement;
                orlReferences[wavelength].MinRemoteToMainORLLoss = Math.Round(orlData.OrlPowerMeasurement, 2);
                continue;
            }
          }

          double minMainToRemote = 0;
          double maxMainToRemote = 0;
          double minRemoteToMain = 0;
          double maxRemoteToMain = 0;
          switch (orlData.TestDirection)
          {
            case TestDirections.MainToRemote:
              minMainToRemote = orlData.OrlPowerMeasurement;
              break;
            case TestDirections.RemoteToMain:
              minRemoteToMain = Math.Round(orlData.OrlPowerMeasurement, 2);
              break;
            default:
              minMainToRemote = orlData.OrlPowerMeasurement;
              minRemoteToMain = orlData.OrlPowerMeasurement;
              break;
          }

          var orlReference = new ORLLossReference(wavelength, minMainToRemote, maxMainToRemote, minRemoteToMain, maxRemoteToMain, orlData.TimeStamp);
          orlReference.ReferenceMethod = TestMethod.ONE_JUMPER.Id;
          orlReferences.Add(wavelength, orlReference);
        }
      }

      // ORL references are always replaced, with an empty list when there was no ORL data.
      reference.Data.ORLLossReferences = orlReferences.Values.ToList();
    }

    /// <summary>
    /// Reads the direction from the setup and defaults to bidirectional when the setup or its
    /// direction is missing. Used by the MPO path.
    /// </summary>
    private TestDirections GetTestDirection(FiberGroup fiberGroup)
    {
      return fiberGroup.GetCertOrOltsTestSetup()?.Direction?.TestDirection ?? TestDirections.Bidirectional;
    }

    /// <summary>
    /// Maps a missing or bidirectional setting to Bidirectional and every other setting to
    /// MainToRemote. Used by the OLTS path.
    /// </summary>
    private TestDirections GetTestDirectionObsolete(FiberGroup fiberGroup)
    {
      TestSetup testSetup = fiberGroup.GetCertOrOltsTestSetup();
      if (testSetup?.Direction == null || testSetup.Direction == Direction.BIDIRECTIONAL)
      {
        return TestDirections.Bidirectional;
      }
      return TestDirections.MainToRemote;
    }

    /// <summary>
    /// Empty string when there is no setup, no limit id, or no matching limit.
    /// </summary>
    private string GetLimitName(TestSetup setup)
    {
      string limitName = string.Empty;
      if (setup != null && setup.LimitId != null)
      {
        Limit limit = ViewModel.GetLimit(setup.LimitId);
        limitName = limit == null ? string.Empty : limit.Name;
      }

      return limitName;
    }

    /// <summary>
    /// Same as GetLimitName for the ORL limit id, which must also be non-empty.
    /// </summary>
    private string GetOrlLimitName(TestSetup setup)
    {
      string limitName = string.Empty;
      if (setup != null && !string.IsNullOrEmpty(setup.OrlLimitId))
      {
        Limit limit = ViewModel.GetLimit(setup.OrlLimitId);
        limitName = limit == null ? string.Empty : limit.Name;
      }

      return limitName;
    }

    private TestMethod GetTestMethod(TestSetup testSetup)
    {
      if (testSetup != null)
      {
        return testSetup.TestMethod;
      }

      return null;
    }

    /// <summary>
    /// A certification setup takes precedence over an OLTS one; a null group gives null.
    /// </summary>
    private static TestSetup GetCertOrOltsTestSetup(FiberGroup fiberGroup)
    {
      if (fiberGroup == null)
      {
        return null;
      }

      return fiberGroup.GetTestSetup(TestType.CERTIFICATION) ??
             fiberGroup.GetTestSetup(TestType.OLTS);
    }

    /// <summary>
    /// True when the device has reference data for this engine that can be built for all the given
    /// methods. MPO groups need a connected MPO device, which is fetched synchronously. A null
    /// method list or a missing device gives false.
    /// </summary>
    private bool DoesStoredReferencingDataSupportTestMethod(int engineIndex, IList<TestMethod> testMethods)
    {
      if (testMethods == null)
      {
        return false;
      }

      // If the test is MPO, check against the MPO device, otherwise against the normal device
      IReferencedDevice device;
      if (_isMpo)
      {
        if (!_deviceManager.MpoDeviceConnected)
        {
          return false;
        }

        device = GetMpoDevice();
      }
      else
      {
        device = ViewModel.OltsDevice;
      }
      if (device == null)
      {
        LogError("DoesReferencingMethodMatchCurrentReferencingMethod(): OLTSDevice is null.");
        return false;
      }
      return device.GetReferenceData(engineIndex).BuildReferenceDataForTests(testMethods) != null;
    }

    /// <summary>
    /// Checks only that the kind of device matching the group, MPO or OLTS, is connected; a null
    /// list gives false.
    /// </summary>
    private bool IsAppropriateDeviceConnectedForTests(IEnumerable<TestMethod> testMethods)
    {
      if (testMethods == null)
      {
        return false;
      }

      if (_isMpo)
      {
        if (_deviceManager.MpoDeviceConnected)
        {
          return true;
        }
      }
      else if (_deviceManager.OltsDeviceConnected)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Blocks on the device manager's task with Result, so any failure arrives wrapped in an
    /// AggregateException. That is caught here, logged and shown in a dialog with its message. Null
    /// is returned in that case, and also when nothing is connected.
    /// </summary>
    private MPODevice GetMpoDevice()
    {
      if (!ViewModel.IsDeviceConnected)
      {
        LogError("GetMpoDevice(): There is not MPO device connected.");
        return null;
      }
      try
      {
        return _deviceManager.MpoDevice().Result;
      }
      catch (Exception e)
      {
        LogError("ShowError OltsTestFragment.GetMpoDevice={0}", e);
        ShowError(Resources.GetString(Resource.String.device_connection_failed),
                  e.Message, e);
        return null;
      }
    }

    // Checks the stored reference data and sends the user to referencing when it is
    // missing, stale or of the wrong polarity.
    private bool SendUserToReferencingIfRequired(int[] engineIndexes, IReferencedDevice referencedDevice, IList<TestMethod> testMethods, string polarity)
    {
      // Engines are checked in order. The first one that needs action posts its dialog and returns
      // false, and later engines are not checked.
      foreach (var engineIndex in engineIndexes)
      {
        OltsReferenceData savedReference = referencedDevice.RetrieveReferenceDataForEngine(engineIndex, testMethods);
        if (savedReference == null)
        {
          Logger.GetLogger().Log("OltsTestFragment.SendUserToReferencingIfRequired could not retrieve reference data.");
          IList<TestMethod> listOfReferences = referencedDevice.GetTestsNotReferenced(engineIndex, testMethods);
          listOfReferences = TestMethod.SortTestsForReferencingOrder(listOfReferences);
          // Only the first missing method, in referencing order, is offered to the user.
          ShowNoReferencingDialog(engineIndex, listOfReferences[0]);
          return false;
        }

        // A reference saved with polarity A is compatible with a Base-8 polarity
        foreach (TestMethod testMethod in testMethods)
        {
          // Only MPO methods with a required polarity are compared. Differing polarity ids, apart
          // from the A-for-Base-8 case, show the wrong-polarity dialog and stop the start.
          if (testMethod.IsMpo() && !string.IsNullOrEmpty(polarity) &&
               !(savedReference.Polarity.Equals(MpoPolarity.A.Id) && polarity.Equals(MpoPolarity.Base8.Id)) &&
               !string.Equals(polarity, savedReference.Polarity))
          {
            ShowWrongPolarity(engineIndex, referencedDevice, savedReference, polarity);
            return false;
          }
        }

        if (savedReference == null || OltsReferenceData.AreSomeReferencesStale(new[] { savedReference }, OltsReferenceData.STALE_REFERENCE_THRESHOLD, testMethods))
        {
          // The threshold in days is truncated to an int after adding 0.01, so a threshold of
          // 29.995 days shows as 30 rather than 29.
          ShowObsoletReferencingDialog(engineIndex, referencedDevice, savedReference, (int)(OltsReferenceData.STALE_REFERENCE_THRESHOLD.TotalDays + 0.01));
          // The dialog's buttons run later on the UI thread. This therefore reads the flag as
          // ShowObsoletReferencingDialog set it synchronously, true when nothing turned out stale,
          // or as an earlier answer left it.
          if (!_hasUserAcceptedReferences)
          {
            return false;
          }
          SetReferenced(referencedDevice, savedReference, engineIndex, testMethods);
        }
        else
        {
          SetReferenced(referencedDevice, savedReference, engineIndex, testMethods);
        }
      }
      return true;
    }

    /// <summary>
    /// Only refreshes the reference label's ready or error state for the given methods.
    /// </summary>
    private void SetReferenced(IReferencedDevice referencedDevice, OltsReferenceData referenceData, int engine, IList<TestMethod> testMethods)
    {
      SetTestMethodUiState(testMethods);
    }

    /// <summary>
    /// Same preference as GetCertOrOltsTestSetup, but returns null and logs if the lookup throws.
    /// </summary>
    private TestSetup GetTestSetup(FiberGroup fiberGroup)
    {
      try
      {
        return fiberGroup?.GetTestSetup(TestType.CERTIFICATION) ?? fiberGroup?.GetTestSetup(TestType.OLTS);
      }
      catch (Exception error)
      {
        LogError("Error getting test setup={0}", error);
        return null;
      }
    }

    /// <summary>
    /// In emulation mode, engine 1 updates the second emulate button and any other index the first.
    /// The MPO graphic gets the connection state in every mode.
    /// </summary>
    private void SetEmulateButtonIcon(int engine, bool connected)
    {
      if (GeminiEnvironment.EmulationMode)
      {
        var emulateButton = engine == 1 ? _oltsEmulateButtonEngine2 : _oltsEmulateButtonEngine1;
        emulateButton.SetImageResource(connected ? Resource.Drawable.ic_disconnect_cable : Resource.Drawable.ic_connect_cable);
      }

      _mpoOltsEngineGView.Show(connected);
    }

    /// <summary>
    /// False when no group is loaded yet, so the first SetFiberGroup counts as a change.
    /// </summary>
    private bool IsCurrentFiberGroup(FiberGroup fiberGroup)
    {
      return CurrentFiberGroupUnderTest != null && fiberGroup.Uid == CurrentFiberGroupUnderTest.Uid;
    }

    /// <summary>
    /// Locks the engine toggle, sends a TestStartedMessage through the messenger, sets _autoTesting
    /// and switches the controls on the UI thread.
    /// </summary>
    private void SetControlsViewForTestingUnderway()
    {
      var poolId = Thread.CurrentThread.ManagedThreadId;
      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.SetControlsViewForTestingUnderway/{poolId} entered |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

      _oltsGraphic.DisableEngineToggleSwitch();
      _messenger.Send<TestStartedMessage>(new TestStartedMessage());
      _autoTesting = true;
      Activity.RunOnUiThread(_oltsTestControls.Testing);
    }

    /// <summary>
    /// The reverse of SetControlsViewForTestingUnderway, and it also releases the wake lock. The
    /// single-fiber controls get a flag that is true for non-MPO groups.
    /// </summary>
    private void SetControlsViewForTestingStopped()
    {
      var poolId = Thread.CurrentThread.ManagedThreadId;
      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.SetControlsViewForTestingStopped/{poolId} entered |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

      _oltsGraphic.EnableEngineToggleSwitch();
      _autoTesting = false;
      Activity.RunOnUiThread(() =>
      {
        _oltsTestControls.NotTesting(!(_isMpo));
      });
      _messenger.Send<TestStoppedMessage>(new TestStoppedMessage());

      ReleaseWakeLock("SetControlsViewForTestingStopped");
    }

    /// <summary>
    /// Refuses to start, with a toast or dialog, when a certification setup lacks permission, when
    /// the group has neither a certification nor an OLTS setup, or when no engine is active.
    /// Otherwise it creates the run's token source and hands over to the MPO or OLTS path.
    /// </summary>
    private async Task StartTestAsync(FiberGroup fiberGroup)
    {
      var poolId = Thread.CurrentThread.ManagedThreadId;
      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartTestAsync/{poolId} entered |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

      if ((fiberGroup.TestSetups.FirstOrDefault((TestSetup tt) =>
                tt.Type == TestType.CERTIFICATION)) != null &&
          !_securityManager.CheckAccess(Shared.Security.PermissionManifest.Olts.UseCertificationTestSetups))
      {
        _okDialogService.ShowDialog(Resources.GetString(Resource.String.permission_issue_title),
                                    string.Format("{0} {1}",
                                      Resources.GetString(Resource.String.permission_issue_requires),
                                      Resources.GetString(Resource.String.permission_issue_contact_admin)),
                                    () => { return; });
        return;
      }
      if (!fiberGroup.HasCert() && !fiberGroup.HasOlts())
      {
        ShowTestSetupRequired();
        return;
      }
      if (ViewModel.ActiveOLTSEngines.IsNullOrEmpty<OLTSEngine>())
      {
        DisplayTurboToast(GetString(Resource.String.turbo_module_disconnected));
        return;
      }
      _testingCancellationTokenSource = new CancellationTokenSource();
      // Any Cancel on this source, whether from a failed fiber, InvalidateToken or
      // StartMpoTestAsync's finally, runs CancelCurrentTest once. A second Cancel on the same
      // source runs no callbacks.
      _testingCancellationTokenSource.Token.Register(CancelCurrentTest);

      Project project = (Activity as TestActivity).Project;
      if (project != null)
      {
        IAFLFoundationLoggingService loggingService =
          CommonServiceLocator.ServiceLocator.Current.GetInstance<IAFLFoundationLoggingService>();
        loggingService.LogEntry($"Test started for project Uid:{project.Uid}, project Name:{project.Name}", LANLADORLoggingLevel.Info, null);
      }
      if (_isMpo)
      {
        TestSetup mpoTestSetup = GetCertOrOltsTestSetup(CurrentFiberGroupUnderTest);
        TestMethod lossTestMethod = GetTestMethod(mpoTestSetup);
        // A null method passes this check, since null == false is false; only a method known to be
        // non-MPO stops the start.
        if (lossTestMethod?.IsMpo() == false)
        {
          ShowWrongMpoTestMethod();
          return;
        }
        _oltsTestControls.Visibility = ViewStates.Gone;
        await StartMpoTestAsync(fiberGroup);
      }
      else
      {
        _mpoTestControls.Visibility = ViewStates.Gone;

        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartTestAsync/{poolId} about to call StartOltsTestAsync |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

        await StartOltsTestAsync(fiberGroup, _testingCancellationTokenSource);

        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartTestAsync/{poolId} after StartOltsTestAsync |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
      }
    }

    private void ShowError(string title, string message, Exception exception)
    {
      ShowError(title, message, false, exception);
    }

    /// <summary>
    /// A dialog with a single OK button that finishes the activity when exitActivity is set; the
    /// three-argument overload always passes false. Failures while building or showing the dialog
    /// are caught and only logged.
    /// </summary>
    private void ShowError(string title, string message, bool exitActivity, Exception exception)
    {
      if (exception != null)
      {
        LogError("Trapped exception {0} {1} {2}", title, message, exception);
      }
      try
      {
        AlertDialog.Builder dlgBuilder = new AlertDialog.Builder(Activity);
        dlgBuilder.SetTitle(title)
            .SetMessage(message)
            .SetNegativeButton(Resource.String.ok, (sender, e) =>
            {
              if (exitActivity)
              {
                Activity.Finish();
              }
            })
            .Create();

        Activity.RunOnUiThread(() =>
        {
          dlgBuilder.Show();
        });
      }
      catch (Java.Lang.RuntimeException jre)
      {
        LogError("Showerror Java Runtime Exception showing user dialog {0} {1}", jre, DateTime.Now);
      }
      catch (Exception e)
      {
        LogError("Showerror Exception showing user dialog {0} {1}", e, DateTime.Now);
      }
    }

    /// <summary>
    /// Resets the progress bar to zero of one, resets the progress texts and MPO controls, and
    /// zeroes the pass and fail counters.
    /// </summary>
    private void ResetOltsFragment()
    {
      _resultProgressBar.AnimateProgress(Tuple.Create(0, 0, 1));

      EmptyStateOltsTestFragment();

      _passedCurrentTest = 0;
      _failedCurrentTest = 0;
    }

    /// <summary>
    /// Replaces the MPO engine graphic with a fresh one showing the current hardware family; does
    /// nothing if there is no graphic.
    /// </summary>
    private void DestroyAndLoadEngineGraphicView()
    {
      if (_mpoOltsEngineGView != null)
      {
        _mpoOltsEngineGraphicViewContainer.RemoveView(_mpoOltsEngineGView);
        _mpoOltsEngineGView = null;
        _mpoOltsEngineGView = new MpoOltsEngineGraphicView(Activity.BaseContext);
        Models.Constants.HardwareFamily hardwareFamily = ViewModel.GetHardwareFamily();
        _mpoOltsEngineGView.ShowDrawables(hardwareFamily);
        _mpoOltsEngineGraphicViewContainer.AddView(_mpoOltsEngineGView);
      }
    }

    /// <summary>
    /// Recounts pass and fail over all stored results and shows the result count against EndFiber.
    /// For example, 3 results with 2 passes and 1 fail on a non-MPO group with FiberCount 12 give
    /// the tuple (2, 1, 12). With no results the MPO controls go to their empty state, and the bar
    /// shows (0, 0, 1).
    /// </summary>
    private void ShowCurrentMpoResults(FiberGroup fiberGroup, IList<Result> results, Limit limit)
    {
      var passFailTotal = Tuple.Create(0, 0, 1);
      if (results != null && results.Count > 0)
      {
        _passedCurrentTest = 0;
        _failedCurrentTest = 0;
        results.ToList().ForEach(result =>
        {
          passFailTotal = CalculatePassFailUpdate(fiberGroup, result, limit, null);
        });
        _fiberRange.Text = string.Format(Resources.GetString(Resource.String.ids_FiberProgressRange),
                                         results.Count, fiberGroup.EndFiber);
        _fiberInstructions.Text = Resources.GetString(Resource.String.ERGOutgoing);
        _mpoTestControls.SwitchFinished();
        _showDetails.Visibility = ViewStates.Visible;
      }
      else
      {
        _mpoTestControls.EmptyState();
      }
      _resultProgressBar.AnimateProgress(passFailTotal);
    }

    private void EmptyStateOltsTestFragment()
    {
      _fiberRange.Text = Resources.GetString(Resource.String.ids_FiberProgressRangeWithoutCount);
      _fiberInstructions.Text = Resources.GetString(Resource.String.pressStartTest);
      _mpoTestControls.EmptyState();
      _showDetails.Visibility = ViewStates.Invisible;
    }

    /// <summary>
    /// Shows the range being tested and the first fiber in it.
    /// </summary>
    private void StartProgress(int startFiber, int endFiber)
    {
      _fiberRange.Text = string.Format(Resources.GetString(Resource.String.ids_FiberProgressRange), startFiber, endFiber);
      _fiberInstructions.Text = string.Format(Resources.GetString(Resource.String.testingRange), startFiber);
    }

    /// <summary>
    /// Adds this result to the running counts and, while fiberNumber is below EndFiber, advances
    /// the texts to the next fiber. With fiberNumber 5 and EndFiber 12 the texts show fiber 6. If
    /// nothing has been counted yet, the empty state is shown instead. Returns true while nothing
    /// has failed.
    /// </summary>
    public bool ProgressUpdate(FiberGroup fiberGroup, Result results, Limit limit, Limit orlLimit, int fiberNumber)
    {
      var passFail = Tuple.Create(0, 0, 1);
      if (results != null)
      {
        passFail = CalculatePassFailUpdate(fiberGroup, results, limit, orlLimit);
      }

      if (passFail.Item1 + passFail.Item2 == 0)
      {
        EmptyStateOltsTestFragment();
      }
      else if (fiberNumber < CurrentFiberGroupUnderTest.EndFiber)
      {
        _fiberRange.Text = string.Format(Resources.GetString(Resource.String.ids_FiberProgressRange), fiberNumber + 1, fiberGroup.EndFiber);
        _fiberInstructions.Text = string.Format(Resources.GetString(Resource.String.testingRange), fiberNumber + 1);
      }

      _resultProgressBar.AnimateProgress(passFail);
      return passFail.Item2 == 0;
    }

    /// <summary>
    /// Counts one result toward the running totals and returns (passed, failed, fiber count). A
    /// result without loss measurements is not counted. Without a limit the result counts as a
    /// pass; with one it must pass that limit and, if given, the ORL limit. MPO groups take the
    /// fiber count from their polarity.
    /// </summary>
    private Tuple<int, int, int> CalculatePassFailUpdate(FiberGroup fiberGroup, Result result, Limit limit, Limit orlLimit)
    {
      int fiberCount = fiberGroup.IsMpo()
                           ? MpoHelperUtility.GetFibersForPolarity(MpoPolarity.ForId(fiberGroup.MpoPolarity)
                                                                              .FoundationPolarity,
                                                                   (int)fiberGroup.FiberCount)
                           : (int)fiberGroup.FiberCount;

      if (result.Data != null && result.Data.LossMeasurements != null &&
          result.Data.LossMeasurements.Count > 0)
      {
        bool passed = limit != null && limit.Passes(result.Data, fiberGroup);
      
        if (orlLimit != null)
        {
          passed &= orlLimit.Passes(result.Data, fiberGroup);
        }

        // If null, olts only was run
        bool passOlts = limit == null ? true : passed;
        bool failOlts = limit == null ? false : !passed;

        _passedCurrentTest += passOlts ? 1 : 0;
        _failedCurrentTest += failOlts ? 1 : 0;
      }
      return Tuple.Create(_passedCurrentTest, _failedCurrentTest, fiberCount);
    }

    /// <summary>
    /// An incomplete-result dialog showing the reference error message and no buttons.
    /// </summary>
    private void ShowTestError()
    {
      Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Activity);
      alert.SetTitle(GetString(Resource.String.test_result_incomplete));
      alert.SetMessage(Resource.String.turbo_orl_reference_error);
      Activity.RunOnUiThread(() => { alert.Show(); });
    }

    /// <summary>
    /// Recommends re-referencing. The action button opens referencing for this engine with the
    /// setup's method, or NONE, without a group id or method list.
    /// </summary>
    private void ShowReReferencingDialog(int engine)
    {
      Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Activity);
      alert.SetTitle(GetString(Resource.String.referencing_recommendation_title));
      alert.SetMessage(GetString(Resource.String.referencing_recommendation_message));
      alert.SetNegativeButton(GetString(Resource.String.not_now),
            (sender, e) => { return; });
      alert.SetPositiveButton(GetString(Resource.String.action_reference),            
            (sender, e) =>
            {
              TestSetup testSetup = GetCertOrOltsTestSetup(CurrentFiberGroupUnderTest);
              TestMethod method = GetTestMethod(testSetup);
              var fiberTypeId = CurrentFiberGroupUnderTest?.GetFiberTypeId();
              BaseActivity.StartReferencingActivity(engine, method ?? TestMethod.NONE, fiberTypeId, null, null);
            });
      Activity.RunOnUiThread(() => { alert.Show(); });
    }

    /// <summary>
    /// Attaches OnStateChanged to the OLTS device, then draws the current state on the UI thread.
    /// An AggregateException finishes the activity unless AddFiberGroupContainer already recorded a
    /// connect error.
    /// </summary>
    private async Task SubscribeToRogueStateChange()
    {
      try
      {
        var poolId = Thread.CurrentThread.ManagedThreadId;
        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.SubscribeToRogueStateChange/{poolId} call GetOltsDevice |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

        OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();

        if (oltsDevice == null)
        {
          LogError("SubscribeToRogueStateChange(): OLTSDevice is null.");
          return;
        }
        oltsDevice.OnEngineConnectionChanged += OnStateChanged;
        // update UI with initial states
        Activity.RunOnUiThread(() =>
        {
          UpdateStateOnUi(oltsDevice);
        });
      }
      catch (DeviceNotFoundException connectException)
      {
        LogError("ShowError OltsTestFragment.SubscribeToRogueStateChange={0}", connectException);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.undefined_id), connectException);
      }
      catch (AggregateException aex)
      {
        if (!_connectErrorShown)
        {
          LogError("ShowError OltsTestFragment.SubscribeToRogueStateChange={0}, {1}", aex, aex.InnerException.Message);

          Activity.Finish();
        }
      }
      catch (Exception ex)
      {
        LogError("ShowError OltsTestFragment.SubscribeToRogueStateChange={0}", ex);
      }
    }

    /// <summary>
    /// Removing a handler that is not attached has no effect, so this can run before any subscribe.
    /// An AggregateException here always finishes the activity.
    /// </summary>
    private async Task UnsubscribeToRogueStateChange()
    {

      try
      {
        var poolId = Thread.CurrentThread.ManagedThreadId;
        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.UnsubscribeToRogueStateChange/{poolId} call GetOltsDevice |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

        OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();
        if (oltsDevice == null)
        {
          LogError("UnsubscribeToRogueStateChange(): OLTSDevice is null.");
          return;
        }

        oltsDevice.OnEngineConnectionChanged -= OnStateChanged;
      }
      catch (DeviceNotFoundException connectException)
      {
        LogError("ShowError OltsTestFragment.UnsubscribeToRogueStateChange={0}", connectException);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.undefined_id), connectException);
      }
      catch (AggregateException aex)
      {
        LogError("ShowError OltsTestFragment.UnsubscribeToRogueStateChange={0}, {1}", aex, aex.InnerException.Message);

        Activity.Finish();
      }
      catch (Exception ex)
      {
        LogError("ShowError OltsTestFragment.UnsubscribeToRogueStateChange={0}", ex);
      }
    }

    private void LogError(string msg)
    {
      ViewModel.LogError(msg);
    }

    private void LogError(string format, params object[] args)
    {
      ViewModel.LogError(format, args);
    }

    private void LogDebug(string format, params object[] args)
    {
      ViewModel.LogDebug(format, args);
    }

    /// <summary>
    /// Called when the active engine list changes. It picks the smallest tracked fiber among the
    /// engines that are still active and restarts from it. With {0: 5, 1: 6} and only engine 1
    /// left, fiber 6 is used; with both engines active, fiber 5. It then cancels any test,
    /// resubscribes to the device and reassigns fibers on the UI thread.
    /// </summary>
    private async Task OnDeviceEngineChanged(List<OLTSEngine> activeOLTSEngines)
    {
      LogError("OnDeviceEngineChanged() ActiveOLTSEngines {0}", activeOLTSEngines.Count);
      if(_fiberOnEngine == null || _fiberOnEngine.Count == 0)
      {
        return;
      }

      var lowestNewEnginePosition = 0;
      try
      {
        // Aggregate throws InvalidOperationException when no tracked engine is still active; the
        // key then stays 0.
        if (activeOLTSEngines.Count > 0 && _fiberOnEngine != null && _fiberOnEngine.Count > 0)
        {
          lowestNewEnginePosition = _fiberOnEngine.Where((arg1, arg2) => ViewModel.ActiveOLTSEngines.Exists(obj => GeminiEngineUtility.GetEngineIndex(obj.Port) == arg1.Key))
                                                .Aggregate((l, r) => l.Value < r.Value ? l : r)
                                                .Key;
        }
      }
      catch (InvalidOperationException)
      {
        Logger.GetLogger().Log("OltsTestFragment::OnDeviceEngineChanged - Engine changed but no corresponding fiber for it was found. Creating one.");
      }
      // Falls back to fiber 1 when the chosen key has no tracked fiber.
      var fiber = _fiberOnEngine != null && _fiberOnEngine.ContainsKey(lowestNewEnginePosition) ? _fiberOnEngine[lowestNewEnginePosition] : 1;
      Logger.GetLogger().Log("OnDeviceEngineChanged() Sending Test Cancel Request");
      CancelCurrentTest();

      await UnsubscribeToRogueStateChange();

      await SubscribeToRogueStateChange();

      this.Activity.RunOnUiThread(() =>
      {
        SetCurrentFiber(CurrentFiberGroupUnderTest, fiber);
      });
    }

    /// <summary>
    /// One binding on ActiveOLTSEngines. Any existing set is detached first, so only one binding is
    /// live.
    /// </summary>
    private void SetBindings()
    {
      if (_listBinding != null)
      {
        UnSetBindings();
      }
      _listBinding = new List<Binding>();
      _listBinding.Add(this.SetBinding(() => ViewModel.ActiveOLTSEngines, BindingMode.OneWay)
                          .WhenSourceChanges(async () =>
                      {
                        await OnDeviceEngineChanged(ViewModel.ActiveOLTSEngines);
                      }));
    }

    private void UnSetBindings()
    {
      if (_listBinding == null)
      {
        return;
      }

      _listBinding.ForEach(b => b.Detach());
      _listBinding = null;
    }

    /// <summary>
    /// The connection-change message is registered with a lambda, so it can only be removed by
    /// type, as UnRegisterMessages does.
    /// </summary>
    private void RegisterMessages()
    {
      _messenger.Register<HardwareConnectionFailedMessage>(this, HandleHardwareConnectionFailedMessage);
      _messenger.Register<OLTSDeviceConnectionChangedMessage>(this, async (OLTSDeviceConnectionChangedMessage msg) =>
      {
        await OnOLTSDeviceConnectionChange(msg);
      });
      _messenger.Register<MpoDeviceConnectionChangedMessage>(this, HandleMpoConnectionChangeMessage);
      _messenger.Register<CancelAutoTestRequestedMessage>(this, HandleCancelAutoTestRequested);
      _messenger.Register<TurboModuleDisconnectedMessage>(this, HandleModuleDisconnectedMessage);
      _messenger.Register<TurboModuleConnectedMessage>(this, HandleModuleConnectedMessage);
    }

    /// <summary>
    /// Unregistering by type removes every handler this recipient has for that message type.
    /// </summary>
    private void UnRegisterMessages()
    {
      _messenger.Unregister<HardwareConnectionFailedMessage>(this, HandleHardwareConnectionFailedMessage);
      _messenger.Unregister<OLTSDeviceConnectionChangedMessage>(this);
      _messenger.Unregister<MpoDeviceConnectionChangedMessage>(this);
      _messenger.Unregister<CancelAutoTestRequestedMessage>(this);
      _messenger.Unregister<TurboModuleDisconnectedMessage>(this);
      _messenger.Unregister<TurboModuleConnectedMessage>(this);
    }

    /// <summary>
    /// Opens referencing for the setup's method on engine 0, or on the only active engine when
    /// exactly one engine is active.
    /// </summary>
    private void OnTestSetupReferencingModeOKClick(object sender, EventArgs e)
    {
      TestSetup testSetup = GetCertOrOltsTestSetup(CurrentFiberGroupUnderTest);
      var fiberTypeId = CurrentFiberGroupUnderTest?.GetFiberTypeId();
      TestMethod method = GetTestMethod(testSetup);
      int engine = 0;
      if (ViewModel.ActiveEngineCount == 1)
      {
        engine = GeminiEngineUtility.GetEngineIndex(ViewModel.ActiveOLTSEngines[0].Port);
      }

      BaseActivity.StartReferencingActivity(engine, method, fiberTypeId, CurrentFiberGroupUnderTest.Uid, null);
    }

    /// <summary>
    /// Emulation only: sets engine 0's emulated connection to the opposite of its current state.
    /// </summary>
    private async void OnOltsEmulateEngine1Click(object sender, EventArgs e)
    {
      try
      {
        var poolId = Thread.CurrentThread.ManagedThreadId;
        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.OnOltsEmulateEngine1Click/{poolId} call GetOltsDevice |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

        OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();

        if (oltsDevice == null)
        {
          LogError("OnOltsEmulateEngine1Click(): OLTSDevice is null.");
          return;
        }
        var connected = oltsDevice.IsConnected(0);

        oltsDevice.EmulateStateChange(!connected, 0);
      }
      catch (DeviceNotFoundException connectException)
      {
        LogError("ShowError OltsTestFragment.OnOltsEmulateEngine1Click={0}", connectException);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.undefined_id), connectException);
      }
      catch (AggregateException aex)
      {
        LogError("ShowError OltsTestFragment.OnOltsEmulateEngine1Click={0}, {1}", aex, aex.InnerException.Message);
      }
      catch (Exception ex)
      {
        LogError("ShowError OltsTestFragment.OnOltsEmulateEngine1Click={0}", ex);
      }
    }

    /// <summary>
    /// Emulation only: sets engine 1's emulated connection to the opposite of its current state.
    /// </summary>
    private async void OnOltsEmulateEngine2Click(object sender, EventArgs e)
    {
      try
      {
        var poolId = Thread.CurrentThread.ManagedThreadId;
        Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.OnOltsEmulateEngine2Click/{poolId} call GetOltsDevice |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

        OLTSDevice oltsDevice = await ViewModel.GetOltsDevice();


        if (oltsDevice == null)
        {
          LogError("OnOltsEmulateEngine2Click(): OLTSDevice is null.");
          return;
        }
        var connected = oltsDevice.IsConnected(1);
        oltsDevice.EmulateStateChange(!connected, 1);
      }
      catch (DeviceNotFoundException connectException)
      {
        LogError("ShowError OltsTestFragment.OnOltsEmulateEngine2Click={0}", connectException);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.undefined_id), connectException);
      }
      catch (AggregateException aex)
      {
        LogError("ShowError OltsTestFragment.OnOltsEmulateEngine2Click={0}, {1}", aex, aex.InnerException.Message);
      }
      catch (Exception ex)
      {
        LogError("ShowError OltsTestFragment.OnOltsEmulateEngine2Click={0}", ex);
      }
    }

    private void OnToggleLeftEngine(object sender, EventArgs e)
    {
      OnToggleEngine(Engine.LeftEngine);
    }

    private void OnToggleRightEngine(object sender, EventArgs e)
    {
      OnToggleEngine(Engine.RightEngine);
    }

    /// <summary>
    /// Turns an engine toggle into a view-model switch, with guards. No device or no module redraws
    /// the engines and shows a toast. A running auto test is cancelled first. A missing or MPO
    /// group shows a toast, and a device with both SM and MM engines does nothing. The switch gets
    /// WAIT_FOR_SUCCESSFUL_ENGINE_SWITCH_MS; if it has not finished by then, the engines are
    /// redrawn and an error toast appears.
    /// </summary>
    private async void OnToggleEngine(Engine engine)
    {
      if (!ViewModel.IsDeviceConnected)
      {
        _oltsGraphic.ShowEngines(ViewModel.ActiveOLTSEngines, ViewModel.OLTSDeviceHasBothSMAndMMEngines());
                Toast.MakeText(Activity, Resources.GetString(Resource.String.turboToTestingSideMismatch), ToastLength.Short).Show();
        return;
      }
      if (!ViewModel.IsTurboModuleConnected)
      {
        _oltsGraphic.ShowEngines(ViewModel.ActiveOLTSEngines, ViewModel.OLTSDeviceHasBothSMAndMMEngines());
        Toast.MakeText(Activity, Resource.String.turbo_module_not_connected, ToastLength.Short).Show();
        return;
      }
      if (_autoTesting)
      {
        CancelCurrentTest();
      }

      if (CurrentFiberGroupUnderTest == null)
      {
        Toast.MakeText(Activity, Resources.GetString(Resource.String.error_switching_engines), ToastLength.Short).Show();
        return;
      }

      if (CurrentFiberGroupUnderTest.IsMpo())
      {
        Toast.MakeText(Activity, Resources.GetString(Resource.String.mpo_error_switching_engines), ToastLength.Short).Show();
        return;
      }

      if (ViewModel.OLTSDeviceHasBothSMAndMMEngines())
      {
        return;
      }

      var switchEngineTask = ViewModel.SwitchEngines(engine);
      var completedTask = await Task.WhenAny(switchEngineTask, Task.Delay(WAIT_FOR_SUCCESSFUL_ENGINE_SWITCH_MS));
      if (completedTask != switchEngineTask)
      {
        _oltsGraphic.ShowEngines(ViewModel.ActiveOLTSEngines, ViewModel.OLTSDeviceHasBothSMAndMMEngines());
        Toast.MakeText(Activity, Resources.GetString(Resource.String.olts_switch_engine_error), ToastLength.Short).Show();
      }
    }

    /// <summary>
    /// Opens the results of the current group when the fragment is hosted in a
    /// BaseFragmentActivity.
    /// </summary>
    private void OnShowDetailsClick(object sender, EventArgs e)
    {
      var activity = this.Activity as BaseFragmentActivity;

      if (activity != null)
      {
        activity.StartFiberGroupResultsActivity(CurrentFiberGroupUnderTest, Resource.Animation.no_anim_slide_in_right, Resource.Animation.no_anim, 0);
      }
    }

    /// <summary>
    /// A newly connected MPO device cancels any test and shows a toast. A disconnect matters only
    /// during auto testing, where it cancels, resets the MPO controls and shows an error.
    /// </summary>
    private void HandleMpoConnectionChangeMessage(MpoDeviceConnectionChangedMessage msg)
    {
      if (msg.IsConnected)
      {
        CancelCurrentTest();
        Activity?.RunOnUiThread(() =>
        {
          Toast.MakeText(Activity, Resources.GetString(Resource.String.mpo_device_connected), ToastLength.Short).Show();
        });
      }
      else
      {
        if (_autoTesting)
        {
          CancelCurrentTest();
          Activity?.RunOnUiThread(() =>
          {
            _mpoTestControls.SwitchFinished();
            ShowError(GetString(Resource.String.mpo_disconnected), GetString(Resource.String.mpo_disconnect_message), new Exception("MPO disconnected"));
          });
        }
      }
    }

    /// <summary>
    /// Resets the progress and the MPO graphic and asks the activity to move on to the next group.
    /// </summary>
    private void FinishTest()
    {
      var testActivity = (TestActivity)this.Activity;
      if (testActivity == null)
      {
        LogError("FinishTest() Activity is null. Cannot finish test.");
        return;
      }
      ResetOltsFragment();
      _mpoOltsEngineGView.Reset();
      testActivity.OnNextFiberGroup(CurrentFiberGroupUnderTest);
    }

    /// <summary>
    /// Cancels any test, then moves back by one fiber per active engine, or by one when
    /// disconnected, from the fiber tracked under the view model's fiber index key. With a tracked
    /// 5 and two engines the new start is 3, so the engines get 3 and 4. A missing key or other
    /// error is logged, with a toast when the device is disconnected.
    /// </summary>
    private void FiberDecremented()
    {
      Logger.GetLogger().Log("FiberDecremented() Sending Test Cancel Request");
      CancelCurrentTest();

      try
      {
        var fiberIndex = ViewModel.GetFiberIndex();
        var enginesConnected = ViewModel.IsDeviceConnected ? ViewModel.ActiveEngineCount : 1;
        // Decrement Fiber
        SetCurrentFiber(CurrentFiberGroupUnderTest, _fiberOnEngine[fiberIndex] - enginesConnected);
      }
      catch (Exception ex)
      {
        if (!ViewModel.IsDeviceConnected)
        {
          DisplayTurboToast(GetString(Resource.String.turbo_module_disconnected));
          LogError("OltsTestFragment.FiberDecremented() Rogue is not connected. Cannot decrement fiber.");
        }
        else
        {
          LogError("OltsTestFragment.FiberDecremented() {0}", ex.Message);
        }
      }
    }

    /// <summary>
    /// Same as FiberDecremented in the other direction: from a tracked 5 with two engines, the
    /// engines move to 7 and 8.
    /// </summary>
    private void FiberIncremented()
    {
      Logger.GetLogger().Log("FiberIncremented() Sending Test Cancel Request");
      CancelCurrentTest();

      try
      {
        var fiberIndex = ViewModel.GetFiberIndex();
        var enginesConncted = ViewModel.IsDeviceConnected ? ViewModel.ActiveEngineCount : 1;

        // Increment Fiber
        SetCurrentFiber(CurrentFiberGroupUnderTest, _fiberOnEngine[fiberIndex] + enginesConncted);

      }
      catch (Exception ex)
      {
        if (!ViewModel.IsDeviceConnected)
        {
          DisplayTurboToast(GetString(Resource.String.turbo_module_disconnected));
          LogError("OltsTestFragment.FiberIncremented() Rogue is not connected. Cannot decrement fiber.");
        }
        else
        {
          LogError("OltsTestFragment.FiberIncremented() {0}", ex.Message);
        }
      }
    }

    /// <summary>
    /// Keeps the first engine's fiber within the group and writes consecutive fibers for each
    /// active engine. With two engines and fibers 1 to 12, a request for 12 becomes 11, giving 11
    /// and 12, and a request for 0 becomes 1. Each value also passes through ClampFiberToRange
    /// before it is stored.
    /// </summary>
    private void UpdateFiberNumberTracking(long fiber)
    {
      long newFiber = fiber;
      if ((newFiber - (ViewModel.ActiveEngineCount - 1)) < CurrentFiberGroupUnderTest.StartFiber)
      {
        newFiber = CurrentFiberGroupUnderTest.StartFiber;
      }
      if ((newFiber + ViewModel.ActiveEngineCount) > CurrentFiberGroupUnderTest.EndFiber)
      {
        newFiber = CurrentFiberGroupUnderTest.EndFiber - (ViewModel.ActiveEngineCount - 1);
      }
      foreach (OLTSEngine engine in ViewModel.ActiveOLTSEngines)
      {
        var engineIndex = GeminiEngineUtility.GetEngineIndex(engine.Port);
        newFiber = CurrentFiberGroupUnderTest.ClampFiberToRange(newFiber, ViewModel.ActiveOLTSEngines.Count);
        _fiberOnEngine[engineIndex] = newFiber;
        newFiber++;
      }
    }

    private async void StartTest()
    {
      await StartTestAsync();
    }

    private async Task StartTestAsync()
    {
      if (!ViewModel.IsTurboModuleConnected)
      {
        DisplayTurboToast(GetString(Resource.String.turbo_module_disconnected));
        return;
      }
      var poolId = Thread.CurrentThread.ManagedThreadId;
      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartTest/{poolId} about to call ResetOltsFragment |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

      ResetOltsFragment();

      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartTest/{poolId} about to call _mpoOltsEngineGView.Reset |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

      _mpoOltsEngineGView.Reset();

      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartTest/{poolId} about to call StartTestAsync |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");

      await StartTestAsync(CurrentFiberGroupUnderTest);

      Android.Util.Log.Info("TURBO_TIMING", $"OltsTestFragment.StartTest/{poolId} after call to StartTestAsync |{(DateTime.Now - DateTime.MinValue).TotalMilliseconds}|{DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ffff")}");
    }

    /// <summary>
    /// Puts the controls in the stopped state and cancels the device's event callbacks. It then
    /// runs each pending move-back callback once and clears it, so SwitchFiberAndRunOltsTest sees
    /// that the run was cancelled. With an MPO device connected, it also cancels the shared token
    /// and the MPO device's test. It is async void, so callers continue before the MPO cancel
    /// completes.
    /// </summary>
    private async void CancelCurrentTest()
    {
      System.Console.WriteLine("Cancelling current test");
      try
      {
        OLTSDevice oltsDevice = ViewModel.OltsDevice;
        //Always set the view to the stopped state
        SetControlsViewForTestingStopped();

        if (oltsDevice == null)
        {
          LogError("CancelCurrentTest(): OLTSDevice is null.");
          return;
        }
        oltsDevice.CancelEventCallbacks();

        if (_autoIncrementCancelledCallbackByEngine != null)
        {
          // Keys are read by position, so no enumerator over the dictionary is open while its
          // entries are overwritten.
          for (int i = 0; i < _autoIncrementCancelledCallbackByEngine.Keys.Count; ++i)
          {
            int engine = _autoIncrementCancelledCallbackByEngine.Keys.ElementAt(i);
            if (_autoIncrementCancelledCallbackByEngine[engine] != null)
            {
              _autoIncrementCancelledCallbackByEngine[engine]();
              _autoIncrementCancelledCallbackByEngine[engine] = null;
            }
          }
        }
      }
      catch (DeviceNotFoundException connectException)
      {
        LogError("ShowError OltsTestFragment.CancelCurrentTest DeviceNotFoundException={0}", connectException);
        ShowError(GetString(Resource.String.OLTSs_ERROR),
                  GetString(Resource.String.undefined_id), connectException);
      }
      catch (AggregateException aex)
      {
        LogError("ShowError OltsTestFragment.CancelCurrentTest AggregateException={0}, {1}", aex, aex.InnerException.Message);
        Activity.Finish();
      }
      catch (Exception ex)
      {
        LogError("ShowError OltsTestFragment.CancelCurrentTest Exception={0}", ex);
      }

      // MPO Tests cancelling
      if (_deviceManager.MpoDeviceConnected)
      {
        // Cancel the automated testing part
        _testingCancellationTokenSource?.Cancel();

        // Cancels the underlying rogue device.
        MPODevice mpoDevice = await ViewModel.GetMpoDevice();
        if (mpoDevice != null)
        {
          mpoDevice.CancelTest();
        }
      }
    }

    /// <summary>
    /// Asks the remote to go back to the fiber the engine was on before a cancelled switch, then
    /// restores the tracking and the label. Only GenericException is retried, after 500 ms with one
    /// retry fewer. The default of 5 therefore gives six attempts in all (5, 4, 3, 2, 1, 0) before
    /// the failure is only logged.
    /// </summary>
    private async void AutoIncrementCancelled(int engine, long fiber, FiberGroup fiberGroup, OLTSDevice oltsDevice, int retries = 5)
    {
      try
      {
        LogError("[OlstTestFragment] AutoIncrementCancelled running on Engine {0} fiber {1} retry {2} of 5",
                 engine, fiber, 6 - retries);
        string fiberGroupNameTruncated = Utilities.StringHelper.Truncate(fiberGroup.Name, 15);
        var fiberSwitched = await oltsDevice.RequestRemoteSwitchToFiber(engine, fiberGroupNameTruncated, fiber);
        if (!fiberSwitched)
        {
          throw new GenericException(Resource.String.OLTSs_ERROR, Resource.String.shift_fiber_back_failure);
        }

        if (Activity != null)
        {
          _fiberOnEngine[engine] = fiber;
          Activity.RunOnUiThread(() =>
          {
            _oltsGraphic.UpdateFiberForEngine(engine, Resources.GetString(Resource.String.fiber_id) + " " + fiber.ToString());
          });
        }
      }
      catch(GenericException gex)
      {
        if( retries == 0)
        {
          LogError("OltsTestFragment.AutoIncrementCancelled={0}", gex);
        }
        else
        {
          await Task.Delay(500);
          AutoIncrementCancelled(engine, fiber, fiberGroup, oltsDevice, retries - 1);
        }
      }
    }

    /// <summary>
    /// Cancels the test and clears the progress, the MPO graphic and the details button so the
    /// group can be tested again.
    /// </summary>
    private void RestartTest()
    {
      Logger.GetLogger().Log("RestartTest() Sending Test Cancel Request");
      CancelCurrentTest();
      ResetOltsFragment();
      _mpoOltsEngineGView.Reset();
      _showDetails.Visibility = ViewStates.Invisible;
    }

    /// <summary>
    /// With both engine kinds, returns the single-mode text when an active engine is on the right
    /// port and the multi-mode text otherwise; without both kinds, returns the both-modes text.
    /// </summary>
    private string GetSwitchEngineString(bool hasSMandMM)
    {
      return hasSMandMM ? (ViewModel.GetActiveOLTSEngineByPort(PhysicalPorts.Right) != null 
                                         ? GetString(Resource.String.useSingleMode)
                                         : GetString(Resource.String.useMultiMode))
                                       : GetString(Resource.String.useBothModes);
    }

    /// <summary>
    /// Runs the teardown once. With disposing true it removes the handlers and disposes the owned
    /// views, logging any failure instead of throwing. The base Dispose is called in every case.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (_disposed)
      {
        return;
      }

      _disposed = true;

      if (disposing)
      {
        try
        {
          // Unset Event Handlers
          UnsetEventHandlers();

          if (_oltsGraphic != null)
          {
            _oltsGraphic.Dispose();
          }

          if (_mpoOltsEngineGView != null)
          {
            _mpoOltsEngineGView.Dispose();
          }

          if (_resultProgressBar != null)
          {
            _resultProgressBar.Dispose();
          }

          if (_oltsResultCardLeftEngine != null)
          {
            _oltsResultCardLeftEngine.Dispose();
          }

          if (_oltsResultCardRightEngine != null)
          {
            _oltsResultCardRightEngine.Dispose();
          }

          _oltsGraphic = null;
          _mpoOltsEngineGView = null;
          _resultProgressBar = null;
          _oltsResultCardLeftEngine = null;
          _oltsResultCardRightEngine = null;
          LogDebug("OltsTestFragment Successfully disposed");
        }
        catch (Exception ex)
        {
          LogError("Exception while disposing OLTSTestFragment {0}", ex.Message);
        }
      }

      GC.SuppressFinalize(this);
      base.Dispose(disposing);
    }

    public override void OnDetach()
    {
      InvalidateToken();
      base.OnDetach();
    }

    /// <summary>
    /// Cancels only a live, not yet cancelled source and then drops it; the Cancel runs
    /// CancelCurrentTest through its registration. An already cancelled source is left in the
    /// field.
    /// </summary>
    private void InvalidateToken()
    {
      if (_testingCancellationTokenSource != null && !_testingCancellationTokenSource.IsCancellationRequested)
      {
        _testingCancellationTokenSource.Cancel();
        _testingCancellationTokenSource = null;
        LogDebug("OltsTestFragment.InvalidateToken() _testingCancellationTokenSource was canceled and disposed");
      }
    }

    /// <summary>
    /// Syncs only while the account service is online.
    /// </summary>
    private void PerformMiteToSync()
    {
      if (_accountService.Online)
      {
        _accountService.Sync(false);
      }
    }

    /// <summary>
    /// Only a connection, not a disconnection, triggers a reload.
    /// </summary>
    private async Task OnOLTSDeviceConnectionChange(OLTSDeviceConnectionChangedMessage obj)
    {
      if (obj.Connected)
      {
        await ConnectionChangedToConnected();
      }
    }

    /// <summary>
    /// Posts the cancel to the UI thread, since CancelCurrentTest updates views.
    /// </summary>
    private void HandleCancelAutoTestRequested(CancelAutoTestRequestedMessage obj)
    {
      this.Activity.RunOnUiThread(() =>
      {
        CancelCurrentTest();
      });
    }
    /// <summary>
    /// Reloads after a reconnect. It re-initialises the view model without awaiting it and sets the
    /// flag that test settings must reload. It then reapplies the current group on the UI thread
    /// and resubscribes to engine state.
    /// </summary>
    private async Task ConnectionChangedToConnected()
    {
      LogError("[OlstTestFragment] ConnectionChangedToConnected()");
      ViewModel.InitAsync();
      _reloadTestSettings = true;

      this.Activity.RunOnUiThread(() =>
      {
        SetFiberGroup(CurrentFiberGroupUnderTest);
      });

      await UnsubscribeToRogueStateChange();

      await SubscribeToRogueStateChange();
    }

    /// <summary>
    /// Advances the engine by the active engine count and stores the new fiber: 5 with two engines
    /// gives 7. An untracked engine starts from 1, which gives 3.
    /// </summary>
    private long GetNextFiberToTestForEngine(int engine)
    {
      long nextFiberOnEngine = (_fiberOnEngine != null && _fiberOnEngine.ContainsKey(engine)) ? _fiberOnEngine[engine] : 1;
      nextFiberOnEngine += ViewModel.ActiveEngineCount;
      _fiberOnEngine[engine] = nextFiberOnEngine;
      return nextFiberOnEngine;
    }

    /// <summary>
    /// Shown when an MPO group's setup uses a non-MPO method; OK opens the group's editor.
    /// </summary>
    private void ShowWrongMpoTestMethod()
    {
      try
      {
        AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
        builder.SetTitle(Resource.String.old_turbo_unit_title)
            .SetMessage(Resource.String.old_turbo_unit_message)
            .SetNegativeButton(Resource.String.cancel, (EventHandler<DialogClickEventArgs>)null)
            .SetPositiveButton(Resource.String.ok, (EventHandler<DialogClickEventArgs>)((sender, e) =>
            {
              FiberGroup fiberGroup = CurrentFiberGroupUnderTest;
              (Activity as TestActivity)?.StartFiberGroupsActivityToEdit(fiberGroup?.ProjectUid, fiberGroup?.Uid);
            }))
            .Create();
        Activity.RunOnUiThread(() =>
        {
          builder.Show();
        });
      }
      catch (Java.Lang.RuntimeException jre)
      {
        LogError("Showerror Java Runtime Exception showing user dialog {0} {1}", jre, DateTime.Now);
      }
      catch (Exception e)
      {
        LogError("Showerror Exception showing user dialog {0} {1}", e, DateTime.Now);
      }
    }

    /// <summary>
    /// OK calls DisconnectedDialogPositive, which enables main mode and starts a fresh test.
    /// </summary>
    private void ShowDisconnectedErrorWhileTesting()
    {
      try
      {
        AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
        builder.SetTitle(Resource.String.testing_module_disconected_while_testing_title)
            .SetMessage(Resource.String.testing_module_disconected_while_testing_message)
            .SetPositiveButton(Resource.String.ok, DisconnectedDialogPositive)
            .Create();
        Activity.RunOnUiThread(() =>
        {
          builder.Show();
        });
      }
      catch (Java.Lang.RuntimeException jre)
      {
        LogError("ShowDisconnectedErrorWhileTesting() Java Runtime Exception showing user dialog {0} {1}", jre, DateTime.Now);
      }
      catch (Exception e)
      {
        LogError("ShowDisconnectedErrorWhileTesting() Exception showing user dialog {0} {1}", e, DateTime.Now);
      }
    }

    private async void DisconnectedDialogPositive(object sender, DialogClickEventArgs e)
    {
      await TryToRestartConnectionState();
    }

    /// <summary>
    /// Restarts the test through the same checks as the start button, after main mode has been
    /// enabled.
    /// </summary>
    private async Task TryToRestartConnectionState()
    {
      await EnableMainMode();
      await StartTestAsync();
    }

  }
}
