using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using LANLADOR.AppShell.Services.Interfaces;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// Base of the AppShell view models: the logger and navigation service they are built with,
    /// property change notification, the busy flag and the toolbar's help command.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private bool _isBusy;
        private string _title;
        private ICommand _helpCommand;

        protected BaseViewModel(ILogger logger, INavigationService navigationService)
        {
            Logger = logger;
            NavigationService = navigationService;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ILogger Logger { get; }

        public INavigationService NavigationService { get; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value)
                    return;
                _title = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Opens the help page; bound by the help icon of the page toolbars.
        /// </summary>
        public ICommand HelpCommand => _helpCommand ?? (_helpCommand = new Command(async () => await NavigationService.NavigateTo(PageKey.HelpPageUrl)));

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var member = propertyExpression.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must name a property.", nameof(propertyExpression));
            OnPropertyChanged(member.Member.Name);
        }
    }
}
