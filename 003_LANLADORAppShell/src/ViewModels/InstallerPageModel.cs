/*
 * Derives the installer page's header and status area from an InstallerContext: the main message
 * and its color, the busy spinners, the status message, and whether the package list is shown at
 * all. UpdatePage is the only method that computes these values. It maps the context's state, its
 * last exception and a flag for an empty list onto the bindable properties, then raises change
 * events for all of them again. The main message and the list are mutually exclusive, and the
 * status line appears only when the main message is hidden.
 */
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    public class InstallerPageModel : System.ComponentModel.INotifyPropertyChanged
    {
        private Color _messageColor;
        /// <summary>
        /// Every setter in this class compares with ordinal string equality or ==, and raises its
        /// event only when the stored value changes.
        /// </summary>
        public Color MessageColor
        {
            get { return _messageColor; }
            set
            {
                if (_messageColor == value) return;
                _messageColor = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.MessageColor);
            }
        }

        private bool _activityIndicatorVisible;
        public bool ActivityIndicatorVisible
        {
            get { return _activityIndicatorVisible; }
            set
            {
                if (_activityIndicatorVisible == value) return;
                _activityIndicatorVisible = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.ActivityIndicatorVisible);
            }
        }

        private bool _listVisible;
        public bool ListVisible
        {
            get { return _listVisible; }
            set
            {
                if (_listVisible == value) return;
                _listVisible = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.ListVisible);
            }
        }

        private Color _backgroundColor;
        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                if (_backgroundColor == value) return;
                _backgroundColor = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.BackgroundColor);
            }
        }

        private Color _activityIndicatorColor;
        public Color ActivityIndicatorColor
        {
            get { return _activityIndicatorColor; }
            set
            {
                if (_activityIndicatorColor == value) return;
                _activityIndicatorColor = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.ActivityIndicatorColor);
            }
        }

        private bool _messageVisible;
        public bool MessageVisible
        {
            get { return _messageVisible; }
            set
            {
                if (_messageVisible == value) return;
                _messageVisible = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.MessageVisible);
            }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;
                _message = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.Message);
            }
        }

        private bool _statusMessageVisible;
        public bool StatusMessageVisible
        {
            get { return _statusMessageVisible; }
            set
            {
                if (_statusMessageVisible == value) return;
                _statusMessageVisible = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.StatusMessageVisible);
            }
        }

        private string _statusMessage;
        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                if (string.Equals(_statusMessage, value, StringComparison.Ordinal))
                    return;
                _statusMessage = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.StatusMessage);
            }
        }

        private Color _statusMessageColor;
        public Color StatusMessageColor
        {
            get { return _statusMessageColor; }
            set
            {
                if (_statusMessageColor == value) return;
                _statusMessageColor = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.StatusMessageColor);
            }
        }

        private bool _statusActivityIndicatorVisible;
        public bool StatusActivityIndicatorVisible
        {
            get { return _statusActivityIndicatorVisible; }
            set
            {
                if (_statusActivityIndicatorVisible == value) return;
                _statusActivityIndicatorVisible = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.StatusActivityIndicatorVisible);
            }
        }

        private Color _statusActivityIndicatorColor;
        public Color StatusActivityIndicatorColor
        {
            get { return _statusActivityIndicatorColor; }
            set
            {
                if (_statusActivityIndicatorColor == value) return;
                _statusActivityIndicatorColor = value;
                OnPropertyChanged(PropertyChangedEventArgsCache.StatusActivityIndicatorColor);
            }
        }

        /// <summary>
        /// emptyList tells the method whether the package list has no rows, which decides whether
        /// the "no updates" text is worth showing.
        /// </summary>
        public void UpdatePage(InstallerContext context, bool emptyList)
        {
            // With no context, every property keeps its previous value and no event is raised.
            if (context == null)
                return;

            InstallerState state = context.State;
            var lastException = context.LastException;
            // Null when there is no exception. If the exception has no Message, the type name is
            // used instead, for example "Installer error: System.IO.IOException".
            string lastExceptionMessage = lastException == null ? null : lastException.Message ?? $"Installer error: {lastException.GetType().ToString()}";
            // The main message falls back to this text in any state that has no entry of its own.
            // That includes ERROR when the exception message is empty or missing.
            string defaultMessage = @"There are no updates available at this time.";

            // Message for main area
            Message = state == InstallerState.NOT_STARTED ? "Installer Service not started" :
                      state == InstallerState.WAITING_FOR_INTERFACE ? "Waiting for connection to Rogue..." :
                      state == InstallerState.GETTING_PACKAGES ? "Checking for updates in miteTo..." :
                      state == InstallerState.CHECKING_VERSIONS ? "Checking for updates in miteTo..." :
                      state == InstallerState.ROGUE_INSTALL ? "Please follow the instructions on the Rogue device to complete the install." :
                      state == InstallerState.ERROR && !string.IsNullOrEmpty(lastExceptionMessage) ? lastExceptionMessage :
                      defaultMessage;

            // Shows "There are no updates available at this time."
            MessageColor = state == InstallerState.ERROR ? Color.Red : Color.Black;
            // This amounts to showing any text other than the default, and showing the default
            // text only when the list is empty. For example, the DONE-like fallback state with
            // three packages hides the message and shows the list.
            MessageVisible = (Message != defaultMessage) || ((Message == defaultMessage) && emptyList);
            // The main spinner runs only during the three waiting and checking states, not during
            // ROGUE_INSTALL or ERROR.
            ActivityIndicatorVisible =
                state == InstallerState.WAITING_FOR_INTERFACE ||
                state == InstallerState.GETTING_PACKAGES ||
                state == InstallerState.CHECKING_VERSIONS;

            // Status message
            StatusMessage = context.StatusMessage;
            // Must come after MessageVisible, which it reads. The status line never appears
            // together with the main message, and it needs non-empty text.
            StatusMessageVisible = (!MessageVisible) && (!string.IsNullOrEmpty(StatusMessage));

            // Active indicator next to status
            StatusActivityIndicatorVisible = StatusMessageVisible;

            // Also depends on MessageVisible being computed first. The list appears exactly when
            // the main message is hidden.
            ListVisible = !MessageVisible;

            // The remaining colors are fixed values that are set again on every call. Only
            // MessageColor depends on the state, turning red for ERROR even when it falls back to
            // the default text.
            BackgroundColor = Color.White;
            StatusMessageColor = Color.Black;
            ActivityIndicatorColor = Views.XamarinForms.Styles.ColorResources.StrongBlueColor;
            StatusActivityIndicatorColor = Views.XamarinForms.Styles.ColorResources.StrongBlueColor;

            // Raises every page property again without condition, so bindings refresh even where a
            // setter found the value unchanged.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MessageColor)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActivityIndicatorVisible)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActivityIndicatorColor)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackgroundColor)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ListVisible)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MessageVisible)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusMessageVisible)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusMessage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusMessageColor)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusActivityIndicatorVisible)));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler into a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null handler to invoke.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }
    }
}
