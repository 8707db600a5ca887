/*
 * Holds the splash screen's state: Init reads the app version from the version service into a
 * bindable property and then raises FinishedProcessEvent synchronously.
 */
using System;
using Android.App;
using Android.Util;
using Gemini.Services;
using Gemini.Shared;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.ViewModels
{
    public class SplashViewModel : ViewModelBase
    {

        private readonly IVersionService _versionService;

        private readonly IMessenger _messenger;

        private string _version;
        public SplashViewModel(IVersionService versionService, IMessenger messenger)
        {
            _versionService = versionService;
            _messenger = messenger;
        }

        public void Init()
        {
            // The version is set before the event fires, so handlers already see it.
            Version = _versionService.GetVersion();
            RaiseFinishedProcessEvent();
        }



        public string Version
        {
            get => _version;
            set
            {
                if (string.Equals(_version, value, StringComparison.Ordinal))
                    return;
                _version = value;
                RaisePropertyChanged("Version");
            }
        }

        private RogueDevice connectedRogueDevice;
        public RogueDevice ConnectedRogueDevice
        {
            get => connectedRogueDevice;
            set
            {
                if (object.Equals(connectedRogueDevice, value))
                    return;
                connectedRogueDevice = value;
                RaisePropertyChanged("ConnectedRogueDevice");
            }
        }

        /// <summary>
        /// Raised synchronously inside Init, so handlers must be attached before Init is called.
        /// </summary>
        public event EventHandler FinishedProcessEvent;
        private void RaiseFinishedProcessEvent()
        {
            // Passes null as the event args.
            FinishedProcessEvent?.Invoke(this, null);
        }
    }
}
