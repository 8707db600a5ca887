/*
 * Loads test setups from the repository into an observable list, optionally filtered by name, and
 * deletes them by id. LoadTestSetupCommand starts a load, and IsBusy is true while it runs, reset
 * in finally even when the query throws.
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
    public class TestSetupListViewModel : BaseViewModel
    {
        public ICommand LoadTestSetupCommand { get { return _loadTestSetupCommand; } private set { if (Equals(_loadTestSetupCommand, value)) return; _loadTestSetupCommand = value; RaisePropertyChanged(nameof(LoadTestSetupCommand)); } }

        public ObservableCollection<TestSetupObservableObject> TestSetups { get; } = new ObservableCollection<TestSetupObservableObject>();

        #region Private Fields

        private readonly ITestSetupRepository _testSetupRepository;

        #endregion

        public TestSetupListViewModel(ITestSetupRepository testSetupRepository)
        {
            _testSetupRepository = testSetupRepository;
            LoadTestSetupCommand = new RelayCommand<string>(async s => { await LoadTestSetupAsync(s); });
            // Each Clear or Add raises TestSetups again, so a reload of two items raises it three
            // times.
            TestSetups.CollectionChanged += (s, e) => { RaisePropertyChanged(nameof(TestSetups)); };
        }

        private async Task LoadTestSetupAsync(string query)
        {
            try
            {
                IsBusy = true;

                // Only a null or empty query counts as no query: a whitespace query such as "  "
                // goes to FilterByName rather than ListAll, unlike the limit list.
                var testSetups = await Task.Run(() => { return (string.IsNullOrEmpty(query)) ? _testSetupRepository.ListAll() : _testSetupRepository.FilterByName(query); });
                TestSetups.Clear();
                foreach (var testSetup in testSetups)
                {
                    TestSetups.Add(TestSetupObservableObject.FromTestSetup(testSetup));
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
        /// Only the repository changes; TestSetups still holds the item until the next load.
        /// </summary>
        public void DeleteTestSetup(string testSetupId)
        {
            _testSetupRepository.Delete(new[] { testSetupId });
        }

        #region Private Fields

        private ICommand _loadTestSetupCommand;

        #endregion
    }
}
