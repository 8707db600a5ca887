using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Helpers;
using Gemini.ViewModels;

namespace Gemini.Activities
{
    /// <summary>
    /// Debug screen for the MPO switch: loops MPO loss and length tests on the chosen engine for
    /// the given number of rounds, showing the round, the channel and the log.
    /// </summary>
    [Activity(Label = "Debug MPO", Theme = "@style/Gemini", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class DebugMPOSwitch : BaseFragmentActivity
    {
        private EditText _engineIndex;
        private EditText _loopCount;
        private Button _startStopButton;
        private TextView _currentLoop;
        private TextView _currentChannel;
        private TextView _log;
        private List<Binding> _bindings;

        public DebugMPOSwitchViewModel ViewModel { get; private set; }

        protected override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();
            ViewModel = ServiceLocator.Current.GetInstance<DebugMPOSwitchViewModel>();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_debug_mpo_switch);

            _engineIndex = FindViewById<EditText>(Resource.Id.debug_mpo_engine_index);
            _loopCount = FindViewById<EditText>(Resource.Id.debug_mpo_loop_count);
            _startStopButton = FindViewById<Button>(Resource.Id.debug_mpo_start_stop_button);
            _currentLoop = FindViewById<TextView>(Resource.Id.debug_mpo_current_loop);
            _currentChannel = FindViewById<TextView>(Resource.Id.debug_mpo_current_channel);
            _log = FindViewById<TextView>(Resource.Id.debug_mpo_log);

            _engineIndex.Text = $"{ViewModel.EngineIndex}";
            _loopCount.Text = $"{ViewModel.TestLoopCounter}";
        }

        protected override void OnResume()
        {
            base.OnResume();
            _startStopButton.Click += OnStartStopClicked;

            // The test loop changes these values on a worker thread.
            _bindings = new List<Binding>
            {
                this.SetBinding(() => ViewModel.CurrentLoopCount).WhenSourceChanges(() =>
                {
                    var loop = ViewModel.CurrentLoopCount;
                    RunOnUiThread(() => _currentLoop.Text = $"{loop}");
                }),
                this.SetBinding(() => ViewModel.CurrentChannelCount).WhenSourceChanges(() =>
                {
                    var channel = ViewModel.CurrentChannelCount;
                    RunOnUiThread(() => _currentChannel.Text = $"{channel}");
                }),
                this.SetBinding(() => ViewModel.Log).WhenSourceChanges(() =>
                {
                    var log = ViewModel.Log;
                    RunOnUiThread(() => _log.Text = _log.Text + log + System.Environment.NewLine);
                })
            };
        }

        protected override void OnPause()
        {
            base.OnPause();
            _startStopButton.Click -= OnStartStopClicked;
            _bindings.ForEach(binding => binding.Detach());
        }

        /// <summary>
        /// Numbers that do not parse keep the values set before.
        /// </summary>
        void OnStartStopClicked(object sender, EventArgs e)
        {
            int value;
            if (int.TryParse(_engineIndex.Text, out value))
            {
                ViewModel.EngineIndex = value;
            }
            if (int.TryParse(_loopCount.Text, out value))
            {
                ViewModel.TestLoopCounter = value;
            }
            ViewModel.StartStopClicked();
        }
    }
}
