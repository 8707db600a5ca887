namespace LANLADOR.AppShell.ViewModels.Dialogs
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using LANLADOR.AppShell.Services.Interfaces;
    using Xamarin.Forms;

    /// <summary>
    /// AlertDialogViewModel
    /// </summary>
    public class AlertDialogViewModel : BaseViewModel
    {
        /// <summary>
        /// The title
        /// </summary>
        private string _title;

        /// <summary>
        /// The content
        /// </summary>
        private string _content;

        /// <summary>
        /// The ok command
        /// </summary>
        private ICommand _okCommand;

        /// <summary>
        /// The ok action
        /// </summary>
        private Action _okAction;

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get => this._title;
            set
            {
                // Ordinal comparison, so setting the same title again raises no PropertyChanged.
                if (string.Equals(this._title, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._title = value;
                this.OnPropertyChanged(nameof(this.Title));
            }
        }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        public string Content
        {
            get => this._content;
            set
            {
                if (string.Equals(this._content, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._content = value;
                this.OnPropertyChanged(nameof(this.Content));
            }
        }

        /// <summary>
        /// Gets or sets the ok command.
        /// </summary>
        /// <value>
        /// The ok command.
        /// </value>
        public ICommand OkCommand
        {
            get => this._okCommand;
            set
            {
                if (Equals(this._okCommand, value))
                {
                    return;
                }

                this._okCommand = value;
                this.OnPropertyChanged(nameof(this.OkCommand));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlertDialogViewModel"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="navigationService">The navigation service.</param>
        public AlertDialogViewModel(ILogger logger, INavigationService navigationService) : base(logger, navigationService)
        {
        }

        /// <summary>
        /// Initializes the specified title.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="content">The content.</param>
        /// <param name="okAction">The ok action.</param>
        public void Init(string title, string content, Action okAction = null)
        {
            // A new Command on every Init, so OkCommand always changes and bindings are notified.
            // The async lambda becomes an async void Action, so Command does not await OnOk.
            this.OkCommand = new Command(async () => await this.OnOk());

            this.Title = title;
            this.Content = content;
            // Kept without notification because it is only read when OK is pressed. The latest
            // Init wins, and a null action makes OK just close.
            this._okAction = okAction;
        }

        /// <summary>
        /// Called when [ok].
        /// </summary>
        private async Task OnOk()
        {
            // Runs before closing, so the action sees the popup still open. If it throws, Close is
            // not reached.
            this._okAction?.Invoke();

            await this.Close();
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        private async Task Close()
        {
            await this.NavigationService.PopPopup(true);
        }
    }
}
