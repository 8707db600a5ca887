/*
 * Keeps DeleteEnabled in step with the cloud connection. It starts from the state service's
 * current value in the constructor and is then updated by each CloudConnectStateChangedMessage, so
 * deleting is enabled only while the state is Online.
 */
using GalaSoft.MvvmLight.Messaging;
using Gemini.Services;
using GalaSoft.MvvmLight;
using Gemini.Shared;

namespace Gemini.ViewModels
{
    public class ListScreenViewModel : ViewModelBase
    {
        private ILogger _logger;
        private IMessenger _messenger;
        private CloudConnectionStateService _cloudConnectionState;
        private bool _deleteEnabled;

        public ListScreenViewModel(ILogger logger, IMessenger messenger, CloudConnectionStateService cloudConnectionState)
        {
            _logger = logger;
            _messenger = messenger;
            _cloudConnectionState = cloudConnectionState;

            DeleteEnabled = _cloudConnectionState.ConnectionState == CloudConnectionStateEnum.Online;

            _messenger.Register<CloudConnectStateChangedMessage>(this, msg =>
            {
                OnCloudConnectionStateChanged(msg);
            });
        }

        private void OnCloudConnectionStateChanged(CloudConnectStateChangedMessage msg)
        {
            DeleteEnabled = msg.CurrentState == CloudConnectionStateEnum.Online;
        }

        public bool DeleteEnabled
        {
            get => _deleteEnabled;

            set
            {
                // Equal values are ignored, so repeated messages carrying the same state raise no
                // change notification.
                if (_deleteEnabled == value) { return; }
                _deleteEnabled = value;
                RaisePropertyChanged(nameof(DeleteEnabled));
            }
        }
    }
}
