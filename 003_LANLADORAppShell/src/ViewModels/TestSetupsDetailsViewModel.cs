/*
 * Fills display strings for one TestSetupBase. Refresh copies the name, which is also used as
 * Title, and the description. It then resolves the fiber mode and test type to their Text through
 * the setup itself, a static id lookup or the DAL. Initialize only runs Refresh, so the selected
 * setup is read then or when Refresh is called again; changing SelectedTestSetup alone does not
 * refill the rows. Every string setter raises PropertyChanged only when the value differs, and
 * CancelCommand navigates back.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// Details of one test setup: its name, fiber mode, test type and description. The AppShell's
    /// test setups hold no test-specific settings (pair mode, EFI rule, limits and so on), so those
    /// rows stay empty. SelectedTestSetup must be set before Initialize runs.
    /// </summary>
    public class TestSetupsDetailsViewModel : BaseViewModel, ITestSetupsDetailsViewModel
    {
        /// <summary>
        /// Used only by Refresh, to load a FiberMode or TestType by id when no other source
        /// supplies it.
        /// </summary>
        private readonly IDalManager _dalManager;
        private TestSetupBase _selectedTestSetup;
        /// <summary>
        /// Backing fields for display rows that nothing in this class assigns; they stay null
        /// unless set from outside through their public setters.
        /// </summary>
        private string _pairMode;
        private string _efiRule;
        private string _efiEnd;
        /// <summary>
        /// TestSetupName, FiberMode, TestType and Description are the rows Refresh writes; the rest
        /// keep whatever was last assigned to them.
        /// </summary>
        private string _testSetupName;
        private string _fiberMode;
        private string _testType;
        private string _testDirection;
        private string _testMethod;
        private string _loopSize;
        private string _isRunLossTest;
        private string _testLimit;
        private string _isRunORLTest;
        private string _oRLTestLimit;
        private string _description;

        public TestSetupsDetailsViewModel(ILogger logger, INavigationService navigationService, IDalManager dalManager)
            : base(logger, navigationService)
        {
            _dalManager = dalManager;
            CancelCommand = new Command(async () => await NavigationService.GoBack());
        }

        public TestSetupBase SelectedTestSetup
        {
            get { return _selectedTestSetup; }
            set
            {
                // Equals means reselecting the same instance raises no change; in either case the
                // rows are not refreshed here.
                if (Equals(_selectedTestSetup, value)) return;
                _selectedTestSetup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set in the constructor to a command that goes back one page; the setter raises no
        /// PropertyChanged.
        /// </summary>
        public ICommand CancelCommand { get; set; }

        public string PairMode
        {
            get { return _pairMode; }
            set
            {
                if (_pairMode == value) return;
                _pairMode = value;
                OnPropertyChanged();
            }
        }

        public string EfiRule
        {
            get { return _efiRule; }
            set
            {
                if (_efiRule == value) return;
                _efiRule = value;
                OnPropertyChanged();
            }
        }

        public string EfiEnd
        {
            get { return _efiEnd; }
            set
            {
                if (_efiEnd == value) return;
                _efiEnd = value;
                OnPropertyChanged();
            }
        }

        public string TestSetupName
        {
            get { return _testSetupName; }
            set
            {
                if (_testSetupName == value) return;
                _testSetupName = value;
                OnPropertyChanged();
            }
        }

        public string FiberMode
        {
            get { return _fiberMode; }
            set
            {
                if (_fiberMode == value) return;
                _fiberMode = value;
                OnPropertyChanged();
            }
        }

        public string TestType
        {
            get { return _testType; }
            set
            {
                if (_testType == value) return;
                _testType = value;
                OnPropertyChanged();
            }
        }

        public string TestDirection
        {
            get { return _testDirection; }
            set
            {
                if (_testDirection == value) return;
                _testDirection = value;
                OnPropertyChanged();
            }
        }

        public string TestMethod
        {
            get { return _testMethod; }
            set
            {
                if (_testMethod == value) return;
                _testMethod = value;
                OnPropertyChanged();
            }
        }

        public string LoopSize
        {
            get { return _loopSize; }
            set
            {
                if (_loopSize == value) return;
                _loopSize = value;
                OnPropertyChanged();
            }
        }

        public string IsRunLossTest
        {
            get { return _isRunLossTest; }
            set
            {
                if (_isRunLossTest == value) return;
                _isRunLossTest = value;
                OnPropertyChanged();
            }
        }

        public string TestLimit
        {
            get { return _testLimit; }
            set
            {
                if (_testLimit == value) return;
                _testLimit = value;
                OnPropertyChanged();
            }
        }

        public string IsRunORLTest
        {
            get { return _isRunORLTest; }
            set
            {
                if (_isRunORLTest == value) return;
                _isRunORLTest = value;
                OnPropertyChanged();
            }
        }

        public string ORLTestLimit
        {
            get { return _oRLTestLimit; }
            set
            {
                if (_oRLTestLimit == value) return;
                _oRLTestLimit = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description == value) return;
                _description = value;
                OnPropertyChanged();
            }
        }

        public Task Initialize()
        {
            return Refresh();
        }

        public Task Uninitialize()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fills the rows from SelectedTestSetup; the fiber mode and test type are looked up by
        /// their ids when the setup does not carry them.
        /// </summary>
        public async Task Refresh()
        {
            var testSetup = SelectedTestSetup;
            // With no selection, Refresh returns early and the rows keep their previous values.
            if (testSetup == null)
                return;

            // Title is inherited from the base view model, so the setup name is shown both there
            // and in the TestSetupName row.
            Title = testSetup.Name;
            TestSetupName = testSetup.Name;
            Description = testSetup.Description;

            // Fully qualified because inside this class the simple name FiberMode in an expression
            // binds to the string property, not the type. The lookup order is the setup's own
            // FiberMode object, then FiberMode.ForId on the id, then the DAL.
            var fiberMode = testSetup.FiberMode ?? LANLADOR.AppShell.DAL.DataStorage.FiberMode.ForId(testSetup.FiberModeId);
            // The DAL is asked only when both earlier sources gave null and there is an id; for
            // example, no object and no id leave fiberMode null.
            if (fiberMode == null && testSetup.FiberModeId != null)
                fiberMode = await _dalManager.GetAsync<FiberMode>(testSetup.FiberModeId);
            // A null result writes null to the row, clearing text left from a previous setup.
            FiberMode = fiberMode?.Text;

            var testType = testSetup.TestType;
            // Unlike the fiber mode there is no static lookup: the setup's TestType object is
            // used, otherwise the DAL is asked by TestTypeId when one is set.
            if (testType == null && testSetup.TestTypeId != null)
                testType = await _dalManager.GetAsync<TestType>(testSetup.TestTypeId);
            TestType = testType?.Text;
        }
    }
}
