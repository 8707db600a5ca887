using GalaSoft.MvvmLight;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// Behind the preferences page; knows whether the page is on screen.
    /// </summary>
    public class PreferencesViewModel : ViewModelBase
    {
        private bool _isActive;

        public bool IsActive
        {
            get { return _isActive; }
            private set { Set(ref _isActive, value); }
        }

        public void OnActivate()
        {
            IsActive = true;
        }

        public void OnDeActivate()
        {
            IsActive = false;
        }
    }
}
