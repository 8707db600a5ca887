/*
 * Backs a remote-mode screen by tracking in IsMpo whether MPO or single mode is selected, raising
 * a change notification only when the value flips. Device status queries and progress dialog calls
 * are passed through to the injected services.
 */
using System;
using System.Threading.Tasks;
using Gemini.Services;
using Gemini.Shared;
using GalaSoft.MvvmLight;

namespace Gemini.ViewModels
{
    public class RemoteModeViewModel : ViewModelBase
    {
        readonly IRogueDeviceSupportService _rogueDeviceSupportService;
        readonly IProgressDialogService _progressDialogService;

        /// <summary>
        /// Code in the same assembly or in subclasses can write this field directly, which skips
        /// the notification that the IsMpo setter raises.
        /// </summary>
        protected internal bool _isMpo;

        public RemoteModeViewModel(IRogueDeviceSupportService rogueDeviceSupportService, IProgressDialogService progressDialogService)
        {
            _rogueDeviceSupportService = rogueDeviceSupportService;
            _progressDialogService = progressDialogService;
        }

        public bool IsDeviceConnected { get { return _rogueDeviceSupportService.IsDeviceConnected; } }

        public bool IsMpo
        {
            get { return _isMpo; }
            protected internal set
            {
                if (_isMpo == value) {
                    return;
                }
                _isMpo = value;
                RaisePropertyChanged ("IsMpo");
            }
        }

        public bool IsOltsDeviceReady { get { return _rogueDeviceSupportService.IsOltsDeviceReady; } }

        public void ChangeToSingleModeOrMpoCommand ()
        {
            // Toggles between MPO and single mode; each call raises a change notification.
            IsMpo = !IsMpo;
        }

        public void ChangeToSingleMode()
        {
            IsMpo = false;
        }

        public void Init()
        {
        }

        public async Task<bool> IsMpoDeviceConnected()
        {
            // True whenever the service returns any MPO device; a null result means none is
            // connected.
            var mpoDevice = await _rogueDeviceSupportService.GetMpoDeviceAsync();
            return mpoDevice != null;
        }

        public void ShowProgress(string msg)
        {
            // Passes null as the dialog's second argument; DismissProgress closes the dialog.
            _progressDialogService.ShowLoading(msg, null);
        }

        internal void DismissProgress()
        {
            _progressDialogService.Dismiss();
        }
    }
}
