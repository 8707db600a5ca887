/*
 * Runs a repeated MPO autotest loop on one OLTS engine for debugging, and reports each step
 * through the Log property, which also writes each new message to the shared logger.
 * StartStopClicked either starts a run on a pool thread or cancels the active one. _running and
 * _cancellationSource carry that state between the UI call, the run loop and the disconnect
 * message handlers. A run fetches the MPO and OLTS devices and switches the chosen engine to
 * AutoTest. Then, for TestLoopCounter iterations, it runs a bidirectional Method A test, logs
 * length and loss per channel, and asks the remote side to return to channel 1, while progress
 * callbacks update CurrentChannelCount.
 */
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using CommonServiceLocator;
using Gemini.Devices;
using Gemini.Models.Constants;
using Gemini.Olts;
using Gemini.Shared;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using Gemini.Shared.Messages;

namespace Gemini.ViewModels
{
    public class DebugMPOSwitchViewModel : ViewModelBase
    {
        private const int MAX_CHANNEL = 12;
        /// <summary>
        /// TrySetRemoteChannelAsync appends the channel number to this prefix, so channel 1 is sent
        /// as "channel:1".
        /// </summary>
        private const string CHANNEL_MESSAGE = "channel:";
        private const string POLARITY_MESSAGE = "polarity:";
        private const string TEST_COMPLETE_MESSAGE = "test complete:";
        private const string PROJECT_MESSAGE = "project:";
        private const string FIBERGROUP_MESSAGE = "fibergroup:";
        private const string FIBER_COUNT_MESSAGE = "fiber count:";

        private readonly IMessenger _messenger;
        /// <summary>
        /// Set at the start of StartRunningAsync and cleared in its finally block; StartStopClicked
        /// reads it to choose between stopping and starting, and StopRunning clears it at once
        /// without waiting for the loop to end.
        /// </summary>
        private bool _running;

        private IRogueDeviceSupportService _rogueDeviceSupportService;

        /// <summary>
        /// Replaced on every start; StopRunning cancels whichever source is current, and both the
        /// token checks between steps and RunOltsTest are handed this source.
        /// </summary>
        private CancellationTokenSource _cancellationSource;
        private int _engineIndex;
        private string _log;
        private int _testCounter;

        private int _currentLoopCount;

        private int _currentChannelCount;

        public int EngineIndex
        {
            get => _engineIndex;
            set
            {
                if (_engineIndex == value) { return; }
                _engineIndex = value;
                RaisePropertyChanged(nameof(EngineIndex));
            }
        }

        public string Log
        {
            get => _log;
            set
            {
                // A value equal to the current one is dropped entirely, so two identical
                // consecutive messages produce a single logger entry and a single change
                // notification.
                if (string.Equals(_log, value, StringComparison.Ordinal)) { return; }

                Logger.GetLogger().Log("[DebugMPOSwitchViewModel] " + value);

                _log = value;
                RaisePropertyChanged(nameof(Log));
            }
        }

        public int TestLoopCounter
        {
            get => _testCounter;
            set
            {
                if (_testCounter == value) { return; }
                _testCounter = value;
                RaisePropertyChanged(nameof(TestLoopCounter));
            }
        }

        public int CurrentLoopCount
        {
            get => _currentLoopCount;
            set
            {
                if (_currentLoopCount == value) { return; }
                _currentLoopCount = value;
                RaisePropertyChanged(nameof(CurrentLoopCount));
            }
        }

        public int CurrentChannelCount
        {
            get => _currentChannelCount;
            set
            {
                if (_currentChannelCount == value) { return; }
                _currentChannelCount = value;
                RaisePropertyChanged(nameof(CurrentChannelCount));
            }
        }

        /// <summary>
        /// Both handlers registered here call StopRunning, so losing the module or the hardware
        /// connection cancels the test loop the same way the stop button does.
        /// </summary>
        public DebugMPOSwitchViewModel()
        {
            _rogueDeviceSupportService = ServiceLocator.Current.GetInstance<IRogueDeviceSupportService>();

            _messenger = ServiceLocator.Current.GetInstance<IMessenger>();
            _messenger.Register<TurboModuleDisconnectedMessage>(this, HandleModuleDisconnectedMessage);
            _messenger.Register<HardwareConnectionFailedMessage>(this, HandleHardwareConnectionFailedMessage);
        }

        private void HandleHardwareConnectionFailedMessage(HardwareConnectionFailedMessage obj)
        {
            Log = "Lost Connection to Rogue";
            StopRunning();
        }

        private void HandleModuleDisconnectedMessage(TurboModuleDisconnectedMessage obj)
        {
            Log = "Lost Connection to module";
            StopRunning();
        }

        public Task StartStopClicked()
        {
            // The whole start path runs on a thread-pool thread, so property changes raised during
            // a run come from that thread, not from the caller's.
            return Task.Run(async () =>
            {
                if (_running)
                {
                    StopRunning();
                }
                else
                {
                    await StartRunningAsync();
                }
            });
        }

        private async Task StartRunningAsync()
        {
            try
            {
                _running = true;

                _cancellationSource = new CancellationTokenSource();
                var cancellationToken = _cancellationSource.Token;

                // Blocks this pool thread until the device lookup finishes; a null device ends the
                // run with a log message rather than an exception.
                var mpoDevice = _rogueDeviceSupportService.GetMpoDeviceAsync().Result;
                cancellationToken.ThrowIfCancellationRequested();

                var oltsDevice = _rogueDeviceSupportService.OltsDevice;
                if (mpoDevice == null || oltsDevice == null)
                {
                    Log = "No modules found.";
                    return;
                }

                // Engine index 1 selects the right port; every other value selects the left port.
                var engineToUse = _engineIndex == 1 
                    ? PhysicalPorts.Right 
                    : PhysicalPorts.Left;

                // First throws InvalidOperationException when no engine sits on the chosen port;
                // the general catch below logs its message.
                var engine = oltsDevice.Engines.First(x => x.Port == engineToUse);
                var engineIndex = GeminiEngineUtility.GetEngineIndex(engine.Port);
                cancellationToken.ThrowIfCancellationRequested();

                await mpoDevice.EnableMainMode();
                // The map holds only the selected engine, keyed by the index from
                // GeminiEngineUtility and set to AutoTest.
                Dictionary<int, GeminiModes> engineMap = new Dictionary<int, GeminiModes>
                {
                    {engineIndex, GeminiModes.AutoTest}
                };
                cancellationToken.ThrowIfCancellationRequested();

                await mpoDevice.SetOltsMode(engineMap);
                // Copied so that changing TestLoopCounter during a run does not alter how many
                // iterations remain.
                var counter = _testCounter;

                var channelsToTest = MpoHelperUtility.GetMpoChannelsForPolarity(MPOPolarity.MethodA);

                mpoDevice.CancelTest();

                // Post-decrement: with TestLoopCounter 3, counter is 2, 1, 0 inside the body, so
                // the log and CurrentLoopCount show 1, 2, 3; zero or a negative count runs no
                // iteration.
                while (counter-- > 0)
                {
                    Log = $"Counter - {_testCounter - counter}";
                    CurrentLoopCount = _testCounter - counter;
                    // Re-read each iteration from the engine's mode: MULTIMODE selects MMF, every
                    // other mode SMF.
                    var fiber = engine.ModeType == EngineModeType.MULTIMODE ? FiberType.MMF : FiberType.SMF;

                    var results = await mpoDevice.RunOltsTest(
                        engineIndex,
                        fiber,
                        MpoPolarity.A,
                        channelsToTest,
                        TestDirections.Bidirectional,
                        "Testing",
                        "Test FG",
                        TestMethod.ONE_JUMPER_MPO,
                        OnProgress,
                        OnProgressDetails,
                         _cancellationSource,
                        true);

                    // Checked after the test returns, so a stop during the test skips the result
                    // output and the unlink step.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Show results
                    foreach (var result in results)
                    {
                        // result.Key is mapped through the Method A polarity before logging, the
                        // same mapping OnProgressDetails uses for CurrentChannelCount.
                        var visibleChannel = MpoHelperUtility.GetChannelBasedOnFiberCount(MPOPolarity.MethodA, result.Key);
                        // Length is rounded to a whole number; each loss line below is its own Log
                        // assignment and therefore its own logger entry.
                        Log = $"Channel: {visibleChannel} Length: {Math.Round(result.Value.LengthMeasurement.Length)} Loss: ";
                        result.Value.LossMeasurements.ForEach(loss =>
                        {
                            // Main-to-remote loss keeps two decimals, while remote-to-main goes
                            // through Math.Round with no digit count and so is rounded to a whole
                            // number.
                            Log = $"Wavelength: {loss.Wavelength} M-R: {Math.Round(loss.MainToRemoteLoss, 2)} R-M: {Math.Round(loss.RemoteToMainLoss)}";
                        });
                    }

                    // Set all remote modules to the 'none' state
                    // aka 'unlink mpo'
                    await TrySetRemoteChannelAsync(1, cancellationToken, oltsDevice, engine, engineIndex);

                    // This Task.Delay takes no token, so a stop during the pause takes effect at
                    // the next cancellation check after it.
                    await Task.Delay(1000);
                }
            }
            catch (OperationCanceledException)
            {
                Log = "Operation was cancelled";
            }
            catch (Exception e)
            {
                Log = "Exception: " + e.Message;
                // Every other failure, including a missing engine on the chosen port, logs its
                // message followed by the referencing hint.
                Log = "Please perform a 1 Cord referencing on the proper engine before testing. Fiber type set to MMF or SMF";
            }
            finally
            {
                // Runs on every exit, including the early return when no devices are found, so a
                // new start is possible afterwards.
                _running = false;
            }
        }

        private void OnProgress(float obj)
        {
        }

        private void OnProgressDetails(KeyValuePair<int, OLTSResult> percentCompleteDetails)
        {
            var visibleChannel = MpoHelperUtility.GetChannelBasedOnFiberCount(MPOPolarity.MethodA, percentCompleteDetails.Key);
            CurrentChannelCount = visibleChannel;
        }

        private void HandleException(Exception exception)
        {
            Log = exception.Message;
        }

        private void StopRunning()
        {
            _running = false;
            // The source is null before any run has started, hence the null-conditional call.
            _cancellationSource?.Cancel();
        }

        private async Task<bool> TimeoutAfter(Task<bool> task, int timeout)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {
                // Races the task against a delay; whichever finishes first decides the outcome.
                if (await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token)) == task)
                {
                    // Cancels the pending delay once the task wins; awaiting the task then returns
                    // its value or rethrows its exception.
                    timeoutCancellationTokenSource.Cancel();
                    return await task;
                }
                // On timeout the wait reports false, while the original task keeps running.
                return false;
            }
        }

        /// <summary>
        /// Sends the channel command and waits for WaitForUnlink on the given index, repeating on
        /// failure. With retries 3 the body runs up to four times and logs try 3, 2, 1, 0. The
        /// first true result returns early; otherwise the last false is returned. The caller passes
        /// the engine index as port.
        /// </summary>
        private async Task<bool> TrySetRemoteChannelAsync(int channel, CancellationToken token, OLTSDevice oltsDevice, OLTSEngine engine, int port, int retries = 3, int timeout = -1)
        {
            bool result = false;
            
            do
            {
                token.ThrowIfCancellationRequested();

                // The success callback does nothing, and a send failure is only logged; the wait
                // below still runs.
                oltsDevice.SendOLTSMessage(engine,
                    new OLTSMessage($"{CHANNEL_MESSAGE}{channel}"),
                    () => { },
                    exception =>
                    {
                        Log = exception.Message;
                    });
                
                Log = $"Trying to set remote channel to {channel} try {retries}";

                // The only caller leaves timeout at -1, for which Task.Delay never completes, so
                // each attempt waits until WaitForUnlink finishes.
                result = await TimeoutAfter(oltsDevice.WaitForUnlink(port), timeout);
                
                if (result)
                {
                    return result;
                }
            }
            while (retries-- > 0);

            return result;
        }
    }
}
