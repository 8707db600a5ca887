/*
 * Adds a bindable busy flag to the MVVM Light base; IsBusy raises change notification only when
 * its value actually changes.
 */
using GalaSoft.MvvmLight;


namespace Gemini.ViewModels
{
    public abstract class BaseViewModel : ViewModelBase
    {

        protected BaseViewModel()
        {
        }

        public bool IsBusy { get { return _isBusy; } set { if (_isBusy == value) return; _isBusy = value; RaisePropertyChanged(nameof(IsBusy)); } }

        #region Private Fields

        private bool _isBusy;

        #endregion
    }
}
