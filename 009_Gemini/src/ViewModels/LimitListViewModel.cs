/*
 * Loads limits from the repository into an observable list, optionally filtered by name, and
 * deletes limits by id. LoadLimitsCommand drives the load, and IsBusy stays on while it runs,
 * reset in finally even on failure.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Gemini.ObservableObjects;
using Gemini.Repository;
using System.Windows.Input;

namespace Gemini.ViewModels
{
    public class LimitListViewModel : BaseViewModel
    {
        public ICommand LoadLimitsCommand { get { return _loadLimitsCommand; } private set { if (Equals(_loadLimitsCommand, value)) return; _loadLimitsCommand = value; RaisePropertyChanged(nameof(LoadLimitsCommand)); } }

        public ObservableCollection<LimitObservableObject> Limits { get; } = new ObservableCollection<LimitObservableObject>();


        #region Private Fields

        private readonly ILimitRepository _limitRepository;

        #endregion

        public LimitListViewModel(ILimitRepository limitRepository)
        {
            _limitRepository = limitRepository;
            // The async lambda makes the command fire-and-forget: Execute returns before loading
            // finishes, and an exception rethrown by LoadLimitsAsync is not returned to the
            // command's caller.
            LoadLimitsCommand = new RelayCommand<string>(async filter => { await LoadLimitsAsync(filter); });
            Limits.CollectionChanged += (s, e) => { RaisePropertyChanged(nameof(Limits)); };
        }

        private async Task LoadLimitsAsync(string filter)
        {
            try
            {
                IsBusy = true;

                // A null, empty or whitespace filter lists everything; for example, "  " calls
                // ListAll. The query runs on the thread pool, and the collection is rebuilt only
                // after it returns, so a failing query leaves the old items in place.
                var limits = await Task.Run(() => { return (string.IsNullOrWhiteSpace(filter)) ? _limitRepository.ListAll() : _limitRepository.FilterByName(filter); });
                Limits.Clear();
                foreach (var limit in limits)
                {
                    Limits.Add(LimitObservableObject.FromLimit(limit));
                }
            }
            catch (System.Exception)
            {

                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Limits is left as it is, so the list shows the deletion only after the next load.
        /// </summary>
        public void DeleteLimit(string id)
        {
            _limitRepository.Delete(new[] { id });
        }

        #region Private Fields

        private ICommand _loadLimitsCommand;

        #endregion
    }
}
