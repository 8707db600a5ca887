/*
 * Backs a page that either creates a new fiber group or edits the one placed in CurrentFiberGroup,
 * and holds the entered values as strings bound to the form. Initialize runs Refresh, which loads
 * fiber and polarity types from the business model and fills the fields with defaults or with the
 * existing group's values. Setting SelectedFiberType starts FilterByFiberType, which fetches the
 * group's test setup slots and narrows each slot's choices to the chosen fiber mode. CreateCommand
 * checks the strings, rejects a duplicate name in CurrentProject, builds a FiberGroup and saves or
 * updates it before navigating back. CancelCommand drops the group and navigates back.
 * CurrentFiberGroup and CurrentProject must be set before Initialize, because Refresh and Create
 * both branch on them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// Most properties share one setter pattern: return when the new value equals the old one,
    /// otherwise store it and raise OnPropertyChanged. Only SelectedFiberType does more.
    /// </summary>
    public class FiberGroupCreateViewModel : BaseViewModel, IFiberGroupCreateViewModel
    {
        #region Fields

        /// <summary>
        /// Supplies fiber types, polarity types, template fiber group instances and the create and
        /// update calls. Refresh, FilterByFiberType and Create all go through it.
        /// </summary>
        private readonly IFiberGroupCreateBusinessModel _fiberGroupCreateBusinessModel;
        /// <summary>
        /// Shows the validation toasts raised by Create. No other method here notifies the user.
        /// </summary>
        private readonly IToastNotificationService _notificationService;
        /// <summary>
        /// The count and number fields hold raw entry text. Create checks that each one parses as a
        /// long, and converts it with MakeStringtoLong only when saving.
        /// </summary>
        private string _connections;
        private string _fiberGroupName;
        private string _spliceCount;
        private string _startFiberNumber;
        private string _title;
        private string _numberOfFiber;
        /// <summary>
        /// Null means create mode, otherwise edit mode. Refresh, FilterByFiberType and Create each
        /// choose their path on this field.
        /// </summary>
        private FiberGroup _currentFiberGroup;
        private Project _currentProject;
        private FiberGroupTestSetup _fiberGroupSelected;

        private FiberType _selectedFiberType;

        private PolarityType _selectedPolarityType;

        /// <summary>
        /// Rows of test setup slots. Each slot carries its own list of choices in TestSetups and
        /// the chosen entry in TestSetup.
        /// </summary>
        private ObservableCollection<FiberGroupTestSetup> _fiberGroupTestSetups;

        private ObservableCollection<FiberType> _fiberTypes;

        private ObservableCollection<PolarityType> _polarityTypes;
        private int _fiberTypeSelectedIndex;
        private int _polarityTypeSelectedIndex;
        /// <summary>
        /// In edit mode, when this is false an update saves no polarity type. Refresh sets it from
        /// the stored group's polarity id.
        /// </summary>
        private bool _mpoConnectionType;
        private bool _enableFiberGroupConnection;
        #endregion

        #region Commands
        private ICommand cancelCommand;
        /// <summary>
        /// Bound to the cancel action. The setter raises a change only when a different command
        /// object is assigned.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return this.cancelCommand;
            }

            set
            {
                if (object.Equals(this.cancelCommand, value))
                {
                    return;
                }

                this.cancelCommand = value;
                this.OnPropertyChanged();
            }
        }

        private ICommand createCommand;
        public ICommand CreateCommand
        {
            get
            {
                return this.createCommand;
            }

            set
            {
                if (object.Equals(this.createCommand, value))
                {
                    return;
                }

                this.createCommand = value;
                this.OnPropertyChanged();
            }
        }
        #endregion

        #region Public Properties

        public FiberGroupTestSetup FiberGroupSelected
        {
            get
            {
                return _fiberGroupSelected;
            }
            set
            {
                if (Equals(_fiberGroupSelected, value))
                {
                    return;
                }
                _fiberGroupSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// FilterByFiberType replaces this as a whole rather than editing it in place, so the
        /// binding sees a new collection. Create copies its items into the saved group and refuses
        /// to save while it is null.
        /// </summary>
        public ObservableCollection<FiberGroupTestSetup> FiberGroupTestSetups
        {
            get
            {
                return _fiberGroupTestSetups;
            }
            set
            {
                if (Equals(_fiberGroupTestSetups, value))
                {
                    return;
                }
                _fiberGroupTestSetups = value;
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// The caller sets this before Initialize to edit an existing group. Cancel resets it to
        /// null, so the next Refresh starts in create mode.
        /// </summary>
        public FiberGroup CurrentFiberGroup
        {
            get
            {
                return _currentFiberGroup;
            }
            set
            {
                if (Equals(_currentFiberGroup, value))
                {
                    return;
                }
                _currentFiberGroup = value;
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// Supplies the project id for a new group and the sibling groups that Create searches for
        /// a duplicate name.
        /// </summary>
        public Project CurrentProject
        {
            get
            {
                return _currentProject;
            }
            set
            {
                if (Equals(_currentProject, value))
                {
                    return;
                }
                _currentProject = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the fiber types.
        /// </summary>
        /// <value>
        /// The fiber types.
        /// </value>
        public ObservableCollection<FiberType> FiberTypes
        {
            get
            {
                return _fiberTypes;
            }
            set
            {
                if (Equals(_fiberTypes, value))
                {
                    return;
                }
                _fiberTypes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the polarity types.
        /// </summary>
        /// <value>
        /// The polarity types.
        /// </value>
        public ObservableCollection<PolarityType> PolarityTypes
        {
            get
            {
                return _polarityTypes;
            }
            set
            {
                if (Equals(_polarityTypes, value))
                {
                    return;
                }
                _polarityTypes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the type of the selected fiber.
        /// </summary>
        /// <value>
        /// The type of the selected fiber.
        /// </value>
        public FiberType SelectedFiberType
        {
            get
            {
                return _selectedFiberType;
            }
            set
            {
                if (Equals(_selectedFiberType, value))
                {
                    return;
                }
                _selectedFiberType = value;
                // The filter starts before the change notification and is async void, so it is not
                // awaited. The setter returns while test setups are still being fetched, and
                // FiberGroupTestSetups is replaced when the fetch finishes. Setting null, as Clear
                // does, makes the filter do nothing.
                FilterByFiberType();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the type of the selected polarity.
        /// </summary>
        /// <value>
        /// The type of the selected polarity.
        /// </value>
        public PolarityType SelectedPolarityType
        {
            get
            {
                return _selectedPolarityType;
            }
            set
            {
                if (Equals(_selectedPolarityType, value))
                {
                    return;
                }
                _selectedPolarityType = value;
                OnPropertyChanged();
            }
        }

        public int PolarityTypeSelectedIndex
        {
            get
            {
                return _polarityTypeSelectedIndex;
            }
            set
            {
                if (_polarityTypeSelectedIndex == value)
                {
                    return;
                }
                _polarityTypeSelectedIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This method is called on form closing or user navigates to new page. Reset the Properties of Viewmodel.
        /// Do not put async/await keyword for the method
        /// </summary>
        public void Clear()
        {
            // Setting SelectedFiberType to null still runs its setter, but FilterByFiberType
            // returns at once. Text fields go to empty strings, not null. MPOConnectionType,
            // Title, CurrentProject and the two index properties keep their values.
            CurrentFiberGroup = null;
            FiberGroupTestSetups = null;
            FiberTypes = null;
            PolarityTypes = null;
            FiberGroupSelected = null;
            SelectedFiberType = null;
            SelectedPolarityType = null;
            FiberGroupName = string.Empty;
            StartFiberNumber = string.Empty;
            NumberOfFiber = string.Empty;
            Connections = string.Empty;
            SpliceCount = string.Empty;
        }


        /// <summary>
        /// Refresh sets this to the inverse of ApplicationConstants.DisableFiberGroupConnection.
        /// </summary>
        public bool EnableFiberGroupConnection
        {
            get
            {
                return this._enableFiberGroupConnection;
            }
            set
            {
                if (_enableFiberGroupConnection == value)
                {
                    return;
                }
                _enableFiberGroupConnection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the index of the fiber type selected.
        /// </summary>
        /// <value>
        /// The index of the fiber type selected.
        /// </value>
        public int FiberTypeSelectedIndex
        {
            get
            {
                return _fiberTypeSelectedIndex;
            }
            set
            {
                if (_fiberTypeSelectedIndex == value)
                {
                    return;
                }
                _fiberTypeSelectedIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the type of the MPO connection type.
        /// </summary>
        /// <value>
        /// The type of the MPO connection.
        /// </value>
        public bool MPOConnectionType
        {
            get { return _mpoConnectionType; }
            // Create reads this. In edit mode it decides whether the polarity type is saved or
            // cleared.
            set
            {
                if (_mpoConnectionType == value)
                {
                    return;
                }
                _mpoConnectionType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // The comparison is ordinal, so a value that differs only in letter case still
                // counts as a change and raises a notification. The other string setters behave
                // the same way.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }
                _title = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the name of the fiber group.
        /// </summary>
        /// <value>
        /// The name of the fiber group.
        /// </value>
        public string FiberGroupName
        {
            get
            {
                return _fiberGroupName;
            }
            set
            {
                if (string.Equals(_fiberGroupName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _fiberGroupName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the start fiber number.
        /// </summary>
        /// <value>
        /// The start fiber number.
        /// </value>
        public string StartFiberNumber
        {
            get
            {
                return _startFiberNumber;
            }
            set
            {
                if (string.Equals(_startFiberNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                _startFiberNumber = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the number of fiber.
        /// </summary>
        /// <value>
        /// The number of fiber.
        /// </value>
        public string NumberOfFiber
        {
            get
            {
                return _numberOfFiber;
            }
            set
            {
                if (string.Equals(_numberOfFiber, value, StringComparison.Ordinal))
                {
                    return;
                }
                _numberOfFiber = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the connections.
        /// </summary>
        /// <value>
        /// The connections.
        /// </value>
        public string Connections
        {
            get
            {
                return _connections;
            }
            set
            {
                if (string.Equals(_connections, value, StringComparison.Ordinal))
                {
                    return;
                }
                _connections = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the splice count.
        /// </summary>
        /// <value>
        /// The splice count.
        /// </value>
        public string SpliceCount
        {
            get
            {
                return _spliceCount;
            }
            set
            {
                if (string.Equals(_spliceCount, value, StringComparison.Ordinal))
                {
                    return;
                }
                _spliceCount = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FiberGroupCreateViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="notificationService">The notification service.</param>
        /// <param name="fiberGroupCreateBusinessModel">The fiber group create business model.</param>
        /// <param name="logger">The logger.</param>
        public FiberGroupCreateViewModel(INavigationService navigationService,
            IToastNotificationService notificationService, IFiberGroupCreateBusinessModel fiberGroupCreateBusinessModel,
            ILogger logger) : base(logger, navigationService)
        {
            // The commands are created once here. Create is async void, so the command starts it
            // without waiting, and the IsBusy check inside Create stops a second tap while a save
            // is running.
            _notificationService = notificationService;
            _fiberGroupCreateBusinessModel = fiberGroupCreateBusinessModel;
            CreateCommand = new Command(Create);
            CancelCommand = new Command(Cancel);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Refreshes this instance.
        /// Get the list of FiberGroup Test Conditions, 
        /// Fiber Types and Polarity Types.
        /// </summary>
        /// <returns></returns>
        public async Task Refresh()
        {
            try
            {
                // A null CurrentFiberGroup gives the create title, and any other value gives the
                // change title.
                if (CurrentFiberGroup == null)
                {
                    Title = Translations.Text_Create + " " + Translations.FiberGroupCreate_Title;
                }
                else
                {
                    Title = Translations.Text_Change + " " + Translations.FiberGroupCreate_Title;
                }
                EnableFiberGroupConnection = !ApplicationConstants.DisableFiberGroupConnection;
                // The types are loaded before any selection is made, because setting
                // SelectedFiberType below triggers FilterByFiberType, and the lookup by id needs
                // the loaded list.
                List<FiberType> fiberTypeList = await _fiberGroupCreateBusinessModel.GetFiberTypes();
                FiberTypes = new ObservableCollection<FiberType>(fiberTypeList);

                var polarityTypeList = await _fiberGroupCreateBusinessModel.GetPolarityTypes();
                PolarityTypes = new ObservableCollection<PolarityType>(polarityTypeList);

                if (CurrentFiberGroup == null)
                {
                    if (FiberTypes != null && FiberTypes.Count > 0)
                    {
                        // Picking the first type starts FilterByFiberType in create mode, which
                        // loads blank test setup slots that each default to None.
                        SelectedFiberType = FiberTypes[0];
                    }

                    if (PolarityTypes != null && PolarityTypes.Count > 0)
                    {
                        SelectedPolarityType = PolarityTypes[0];
                    }
                    FiberGroupName = string.Empty;
                    // The defaults come from ApplicationConstants as strings, which matches the
                    // text fields.
                    SpliceCount = ApplicationConstants.SpliceCount;
                    Connections = ApplicationConstants.Connections;
                    NumberOfFiber = ApplicationConstants.NumberOfFiber;
                    StartFiberNumber = ApplicationConstants.StartFiberNumber;
                }
                else
                {
                    FiberGroupName = CurrentFiberGroup.Name;
                    SpliceCount = CurrentFiberGroup.SpliceCount.ToString();
                    Connections = CurrentFiberGroup.ConnectionCount.ToString();
                    NumberOfFiber = CurrentFiberGroup.FiberCount.ToString();
                    StartFiberNumber = CurrentFiberGroup.StartFiber.ToString();

                    // The type is looked up by id in the freshly loaded list. If no type matches,
                    // the result is null and FilterByFiberType does not run, so
                    // FiberGroupTestSetups is not filled for this group.
                    SelectedFiberType =
                    fiberTypeList.FirstOrDefault(e => e.Id == CurrentFiberGroup.FiberTypeId);
                    if (!string.IsNullOrEmpty(CurrentFiberGroup.PolarityTypeId))
                    {
                        // MPO mode is on whenever a polarity id is stored and differs from the id
                        // of PolarityType.NONE. When no id is stored, MPOConnectionType keeps
                        // whatever value it already had.
                        MPOConnectionType = CurrentFiberGroup.PolarityTypeId != PolarityType.NONE.Id;
                        SelectedPolarityType = PolarityTypes.FirstOrDefault(x => x.Id == CurrentFiberGroup.PolarityTypeId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged. Properties assigned before the exception keep their
                // new values.
                Logger.Exception("FiberGroupCreateViewModel: Refresh Error ", ex);
            }
        }


        /// <summary>
        /// Cancels the fiberGroupCreation
        /// </summary>
        private void Cancel()
        {
            CurrentFiberGroup = null;
            // Clearing the group first means the next Refresh on this instance takes the create
            // path.
            NavigationService.GoBack();
        }

        /// <summary>
        /// Creates the fiber group with given details.
        /// </summary>
        private async void Create()
        {
            try
            {
                // IsBusy blocks a second run while one is awaiting. Every return below, including
                // the validation ones, passes through finally, which clears the flag.
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                // The name must be non-empty. The other four fields are compared only to
                // string.Empty, so a null value passes here and is later saved as a null count.
                // Saving also needs FiberGroupTestSetups, which FilterByFiberType fills.
                if (string.IsNullOrEmpty(FiberGroupName) || StartFiberNumber==string.Empty|| Connections == string.Empty 
                    || NumberOfFiber == string.Empty || SpliceCount == string.Empty || FiberGroupTestSetups == null)
                {
                    _notificationService.Notify(Translations.FiberGroupCreate_InvalidFields);
                    return;
                }
                // Text that does not parse shows a toast and stops before anything is saved.
                if (new[] { StartFiberNumber, Connections, SpliceCount, NumberOfFiber }.Any(x => !string.IsNullOrEmpty(x) && !long.TryParse(x, out long _)))
                {
                    // For example, "12a" fails this check, and so does "99999999999999999999"
                    // because it overflows long. Null and empty entries are skipped by this check.
                    _notificationService.Notify("Please enter a valid number.");
                    return;
                }

                // The duplicate check is skipped when there is no project or its group list is
                // null. Names are compared with ==, which is ordinal and case sensitive.
                if (CurrentProject != null && CurrentProject.FiberGroups != null)
                {
                    var exists = CurrentProject.FiberGroups.Any(f => f.Name == FiberGroupName);
                    if (exists)
                    {
                        // A match is allowed only when editing a group that keeps its own name.
                        // Editing "A" and leaving it as "A" passes. Renaming it to another group's
                        // name, or creating a group with a name already taken, is rejected.
                        if (CurrentFiberGroup == null || CurrentFiberGroup.Name != FiberGroupName)
                        {
                            _notificationService.Notify(Translations.FiberGroupCreate_DuplicateFields);
                            return;
                        }
                    }
                }
                if (CurrentFiberGroup == null)
                {
                    // A new group takes its project id from CurrentProject and a list copy of the
                    // test setups shown on the form.
                    FiberGroup fibergroup = new FiberGroup
                    {
                        Name = FiberGroupName,
                        ProjectUid = CurrentProject.Id,
                        StartFiber = MakeStringtoLong(StartFiberNumber),
                        FiberType = SelectedFiberType,
                        ConnectionCount = MakeStringtoLong(Connections),
                        SpliceCount = MakeStringtoLong(SpliceCount),
                        PolarityType = SelectedPolarityType,
                        FiberCount = MakeStringtoLong(NumberOfFiber),
                        FiberGroupTestSetups = FiberGroupTestSetups.ToList()
                    };
                    if (MPOConnectionType)
                    {
                        fibergroup.PolarityType = SelectedPolarityType;
                    }
                    await _fiberGroupCreateBusinessModel.CreateFiberGroup(fibergroup);
                }
                else
                {
                    // The update keeps the stored id, project id and progress counts. It takes
                    // FiberGroupTestSetupIds from CurrentFiberGroup, which FilterByFiberType
                    // refreshed from the business model.
                    FiberGroup fibergroup = new FiberGroup
                    {
                        Id = CurrentFiberGroup.Id,
                        ProjectUid = CurrentFiberGroup.ProjectUid,
                        Name = FiberGroupName,
                        StartFiber = MakeStringtoLong(StartFiberNumber),
                        FiberType = SelectedFiberType,
                        ConnectionCount = MakeStringtoLong(Connections),
                        SpliceCount = MakeStringtoLong(SpliceCount),
                        PolarityType = SelectedPolarityType,
                        FiberCount = MakeStringtoLong(NumberOfFiber),
                        ProgressPass = CurrentFiberGroup.ProgressPass,
                        ProgressFail = CurrentFiberGroup.ProgressFail,
                        ProgressTotal = CurrentFiberGroup.ProgressTotal,
                        FiberGroupTestSetupIds = CurrentFiberGroup.FiberGroupTestSetupIds,
                        FiberGroupTestSetups = new List<FiberGroupTestSetup>()
                    };
                    // The shown slots, with their current selections, are copied into a fresh list
                    // for the update.
                    foreach (FiberGroupTestSetup setup in FiberGroupTestSetups)
                    {
                        fibergroup.FiberGroupTestSetups.Add(setup);
                    }
                    // When MPO mode is off, an update stores no polarity type, overriding the
                    // value set in the initializer.
                    fibergroup.PolarityType = MPOConnectionType ? SelectedPolarityType : null;
                    await _fiberGroupCreateBusinessModel.UpdateFiberGroup(fibergroup);
                }
                // Navigation happens only after the create or update call finishes. An exception
                // in either call is logged and the page stays open.
                await NavigationService.GoBack();
            }
            catch (Exception ex)
            {
                Logger.Exception("FiberGroupCreateViewModel: Create Error ", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Makes the stringto long.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns></returns>
        private long? MakeStringtoLong(string property)
        {
            // Empty or null input gives null, not zero. Create rejects text that does not parse
            // before calling this. For example "24" becomes 24 and "" becomes null.
            long? retval = default(long?);
            if (!string.IsNullOrEmpty(property))
            {
                long res;
                // TryParse leaves res at 0 when parsing fails, so unchecked text would come back
                // as 0 rather than null.
                long.TryParse(property, out res);
                retval = res;
            }
            return retval;
        }

        /// <summary>
        /// Filters the test setup by selected fiber type.
        /// </summary>
        private async void FilterByFiberType()
        {
            try
            {
                if (SelectedFiberType != null)
                {
                    if (CurrentFiberGroup == null)
                    {
                        // In create mode a template group is requested from the business model,
                        // and its test setup slots become the rows of the form.
                        FiberGroup fiberGroupInstance =
                    await _fiberGroupCreateBusinessModel.GetFiberGroupInstance();
                        if (fiberGroupInstance.FiberGroupTestSetups != null)
                        {
                            foreach (FiberGroupTestSetup setup in fiberGroupInstance.FiberGroupTestSetups)
                            {
                                // Each slot's choices are narrowed to setups whose FiberModeId
                                // matches the selected type, a missing list becomes empty, and a
                                // None entry is put first. For example, three setups of which two
                                // match give three choices: None plus the two matches.
                                setup.TestSetups = setup.TestSetups?.Where(x => x.FiberModeId == SelectedFiberType.FiberModeId).ToList() ?? new List<TestSetupBase>();
                                setup.TestSetups.Insert(0, new TestSetupBase { Name = Translations.Text_None });
                                // A new group starts every slot on None.
                                setup.TestSetup = setup.TestSetups[0];
                            }
                            FiberGroupTestSetups =
                            new ObservableCollection<FiberGroupTestSetup>(fiberGroupInstance.FiberGroupTestSetups);
                        }
                    }
                    else
                    {
                        // In edit mode the stored group is fetched by id. Its test setup ids are
                        // copied onto CurrentFiberGroup so that an update in Create saves them.
                        FiberGroup fiberGroupInstance = await _fiberGroupCreateBusinessModel.GetFiberGroupInstance(CurrentFiberGroup.Id);
                        CurrentFiberGroup.FiberGroupTestSetupIds = fiberGroupInstance.FiberGroupTestSetupIds;
                        if (fiberGroupInstance.FiberGroupTestSetups != null)
                        {
                            foreach (FiberGroupTestSetup setup in fiberGroupInstance.FiberGroupTestSetups)
                            {
                                setup.TestSetups = setup.TestSetups?.Where(x => x.FiberModeId == SelectedFiberType.FiberModeId).ToList() ?? new List<TestSetupBase>();
                                setup.TestSetups.Insert(0, new TestSetupBase { Name = Translations.Text_None });
                                // A previous selection that the list's Contains check still finds
                                // in the filtered choices is kept.
                                if (setup.TestSetup != null && setup.TestSetups.Contains(setup.TestSetup))
                                {
                                    setup.TestSetup = setup.TestSetup;
                                }
                                else
                                {
                                    //Previously selected Test Setup not exist in newly selected FiberTye, 
                                    //so assign default :None
                                    setup.TestSetup = setup.TestSetups[0];
                                }

                            }
                            // The rebuilt slots replace the collection bound to the form, with the
                            // same filtering and None entry as in create mode.
                            FiberGroupTestSetups =
                            new ObservableCollection<FiberGroupTestSetup>(fiberGroupInstance.FiberGroupTestSetups);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Exception("FiberGroupCreateViewModel: Filter by FiberType Failure ", ex);
            }
        }

        #endregion
        #region Overriden Methods

        /// <summary>
        /// Implement this method to initialize the page elements.
        /// </summary>
        /// <returns></returns>
        public Task Initialize()
        {
            // Refresh reads CurrentFiberGroup to decide between the create and edit paths, so the
            // caller has to assign it before initializing the page.
            return Refresh();
        }

        /// <summary>
        /// Implement this method to uninitialize the page elements.
        /// It will be called when page is no longer alive.
        /// and you can call Clear private method from this,
        /// which will reset the properties of the viewmodel.
        /// </summary>
        /// <returns></returns>
        public Task Uninitialize()
        {
            // Nothing is reset here. Clear has to be called separately.
            return Extensions.CompletedTask;
        }
        /// <summary>
        /// These explicit interface members hand out the base class's Logger and NavigationService.
        /// </summary>
        ILogger IBaseViewModel.Logger => Logger;
        INavigationService IBaseViewModel.NavigationService => NavigationService;
        #endregion
    }
}
