/*
 * Backs a form that defines a new limit for a chosen fiber type and saves it through the
 * limit-create business model. Initialize calls Refresh, which clears every text box, loads the
 * fiber types and selects the first one. Changing the fiber type or the loss mode index reruns
 * UpdateLossInputs, which shows one group of loss inputs or none. Create parses the bound text,
 * builds a Limit with DetermineLossThresholdType and DetermineLossThresholds, saves it and
 * navigates back. Bad input shows a toast and keeps the page open, while exceptions are only
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// All user input is held as strings so the form can show partial or invalid text; conversion
    /// to numbers happens only in Create and DetermineLossThresholds.
    /// </summary>
    public class LimitCreateViewModel : BaseViewModel, ILimitCreateViewModel, IBaseViewModel
    {
        #region Definition

        /// <summary>
        /// Shows the validation toasts; each failed check in Create or DetermineLossThresholds
        /// calls it once and then stops the save.
        /// </summary>
        private readonly IToastNotificationService _notificationService;
        /// <summary>
        /// Supplies the fiber types for Refresh and receives the finished Limit in Create.
        /// </summary>
        private readonly ILimitCreateBusinessModel _limitCreateBusinessModel;

        #endregion

        #region Constructors

        public LimitCreateViewModel(INavigationService navigationService,
            IToastNotificationService notificationService,
            ILimitCreateBusinessModel limitCreateBusinessModel,
            ILogger logger) : base(logger, navigationService)
        {
            _notificationService = notificationService;
            _limitCreateBusinessModel = limitCreateBusinessModel;

            // The commands take no parameter and have no CanExecute check, so the buttons stay
            // enabled; Create runs as async void, so the command returns at its first await.
            CreateCommand = new Xamarin.Forms.Command(Create);
            CancelCommand = new Xamarin.Forms.Command(Cancel);
        }

        #endregion

        #region Properties

        private ObservableCollection<FiberType> _fiberTypes;
        /// <summary>
        /// Source list for the fiber type picker; Refresh sets it to null and then replaces it with
        /// a new collection, so bindings see a property change rather than item changes.
        /// </summary>
        public ObservableCollection<FiberType> FiberTypes
        {
            get { return _fiberTypes; }
            set
            {
                if (Equals(_fiberTypes, value)) return;
                _fiberTypes = value;
                OnPropertyChanged(nameof(FiberTypes));
            }
        }

        private string _maxLength;
        /// <summary>
        /// Raw length text; Create leaves the limit's length null when this is empty and rejects it
        /// when it does not parse.
        /// </summary>
        public string MaxLength
        {
            get { return _maxLength; }
            set
            {
                // Ordinal comparison means only an actual text change raises PropertyChanged; the
                // other text setters follow the same pattern, so setting "" twice notifies once.
                if (string.Equals(_maxLength, value, StringComparison.Ordinal)) return;
                _maxLength = value;
                OnPropertyChanged(nameof(MaxLength));
            }
        }

        private string _limitName;
        public string LimitName
        {
            get { return _limitName; }
            set
            {
                if (string.Equals(_limitName, value, StringComparison.Ordinal)) return;
                _limitName = value;
                OnPropertyChanged(nameof(LimitName));
            }
        }

        private string _lossPerConnector;
        /// <summary>
        /// Used only when the fiber loss mode (index 2) is selected; otherwise the saved limit gets
        /// a null per-connector loss.
        /// </summary>
        public string LossPerConnector
        {
            get { return _lossPerConnector; }
            set
            {
                if (string.Equals(_lossPerConnector, value, StringComparison.Ordinal)) return;
                _lossPerConnector = value;
                OnPropertyChanged(nameof(LossPerConnector));
            }
        }

        private string _lossPerSlice;
        /// <summary>
        /// Feeds the limit's LossPerSplice in fiber loss mode, under the same empty and parse rules
        /// as LossPerConnector.
        /// </summary>
        public string LossPerSlice
        {
            get { return _lossPerSlice; }
            set
            {
                if (string.Equals(_lossPerSlice, value, StringComparison.Ordinal)) return;
                _lossPerSlice = value;
                OnPropertyChanged(nameof(LossPerSlice));
            }
        }

        private string _maxloss850Nm;
        /// <summary>
        /// Read by DetermineLossThresholds only when the selected fiber type is not singlemode,
        /// together with Maxloss1300Nm.
        /// </summary>
        public string Maxloss850Nm
        {
            get { return _maxloss850Nm; }
            set
            {
                if (string.Equals(_maxloss850Nm, value, StringComparison.Ordinal)) return;
                _maxloss850Nm = value;
                OnPropertyChanged(nameof(Maxloss850Nm));
            }
        }

        private string _maxloss1300Nm;
        public string Maxloss1300Nm
        {
            get { return _maxloss1300Nm; }
            set
            {
                if (string.Equals(_maxloss1300Nm, value, StringComparison.Ordinal)) return;
                _maxloss1300Nm = value;
                OnPropertyChanged(nameof(Maxloss1300Nm));
            }
        }

        private string _maxloss1310Nm;
        /// <summary>
        /// Read only for singlemode fiber types, together with the 1490, 1550 and 1625 boxes;
        /// values left in the boxes of the other mode are ignored on save.
        /// </summary>
        public string Maxloss1310Nm
        {
            get { return _maxloss1310Nm; }
            set
            {
                if (string.Equals(_maxloss1310Nm, value, StringComparison.Ordinal)) return;
                _maxloss1310Nm = value;
                OnPropertyChanged(nameof(Maxloss1310Nm));
            }
        }

        private string _maxloss1490Nm;
        public string Maxloss1490Nm
        {
            get { return _maxloss1490Nm; }
            set
            {
                if (string.Equals(_maxloss1490Nm, value, StringComparison.Ordinal)) return;
                _maxloss1490Nm = value;
                OnPropertyChanged(nameof(Maxloss1490Nm));
            }
        }

        private string _maxloss1550Nm;
        public string Maxloss1550Nm
        {
            get { return _maxloss1550Nm; }
            set
            {
                if (string.Equals(_maxloss1550Nm, value, StringComparison.Ordinal)) return;
                _maxloss1550Nm = value;
                OnPropertyChanged(nameof(Maxloss1550Nm));
            }
        }

        private string _maxloss1625Nm;
        public string Maxloss1625Nm
        {
            get { return _maxloss1625Nm; }
            set
            {
                if (string.Equals(_maxloss1625Nm, value, StringComparison.Ordinal)) return;
                _maxloss1625Nm = value;
                OnPropertyChanged(nameof(Maxloss1625Nm));
            }
        }

        private FiberType _selectedFiberType;
        /// <summary>
        /// The fiber mode of this type decides which loss group UpdateLossInputs shows and which
        /// wavelength boxes DetermineLossThresholds reads.
        /// </summary>
        public FiberType SelectedFiberType
        {
            get { return _selectedFiberType; }
            set
            {
                if (Equals(_selectedFiberType, value)) return;
                _selectedFiberType = value;
                // Visibility is recomputed before the change notification, so bound views already
                // see the new flags when they react to the new fiber type.
                UpdateLossInputs();
                OnPropertyChanged(nameof(SelectedFiberType));
            }
        }

        private int _lossSelectedIndex;
        /// <summary>
        /// Loss mode picker index: 0 means no loss limit, 1 total loss, 2 fiber loss, as tested by
        /// IsTotalLoss and IsFiberLoss.
        /// </summary>
        public int LossSelectedIndex
        {
            get { return _lossSelectedIndex; }
            set
            {
                if (_lossSelectedIndex == value)
                    return;

                _lossSelectedIndex = value;
                UpdateLossInputs();
                OnPropertyChanged(nameof(LossSelectedIndex));
            }
        }

        private int _fiberTypeSelectedIndex;
        /// <summary>
        /// UpdateLossInputs reads SelectedFiberType, not this index, so changing only this index
        /// re-applies the flags for the fiber type already selected.
        /// </summary>
        public int FiberTypeSelectedIndex
        {
            get { return _fiberTypeSelectedIndex; }
            set
            {
                if (_fiberTypeSelectedIndex == value)
                    return;

                _fiberTypeSelectedIndex = value;

                UpdateLossInputs();
                OnPropertyChanged(nameof(FiberTypeSelectedIndex));
            }
        }

        private bool _isSinglemodeTotalLossVisible;
        /// <summary>
        /// The four visibility flags are driven only by UpdateLossInputs, which clears all of them
        /// and then sets at most one.
        /// </summary>
        public bool IsSinglemodeTotalLossVisible
        {
            get { return _isSinglemodeTotalLossVisible; }
            set
            {
                if (_isSinglemodeTotalLossVisible == value)
                    return;

                _isSinglemodeTotalLossVisible = value;
                OnPropertyChanged(nameof(IsSinglemodeTotalLossVisible));
            }
        }

        private bool _isSinglemodeFiberLossVisible;
        public bool IsSinglemodeFiberLossVisible
        {
            get { return _isSinglemodeFiberLossVisible; }
            set
            {
                if (_isSinglemodeFiberLossVisible == value)
                    return;

                _isSinglemodeFiberLossVisible = value;
                OnPropertyChanged(nameof(IsSinglemodeFiberLossVisible));
            }
        }

        private bool _isMultimodeTotalLossVisible;
        public bool IsMultimodeTotalLossVisible
        {
            get { return _isMultimodeTotalLossVisible; }
            set
            {
                if (_isMultimodeTotalLossVisible == value)
                    return;

                _isMultimodeTotalLossVisible = value;
                OnPropertyChanged(nameof(IsMultimodeTotalLossVisible));
            }
        }

        private bool _isMultimodeFiberLossVisible;
        public bool IsMultimodeFiberLossVisible
        {
            get { return _isMultimodeFiberLossVisible; }
            set
            {
                if (_isMultimodeFiberLossVisible == value)
                    return;

                _isMultimodeFiberLossVisible = value;
                OnPropertyChanged(nameof(IsMultimodeFiberLossVisible));
            }
        }

        #endregion

        #region Commands & Actions

        private ICommand _cancelCommand;

        /// <summary>
        /// Bound to the cancel button; set once in the constructor to a command running Cancel.
        /// </summary>
        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (Equals(_cancelCommand, value)) return;
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        private ICommand _createCommand;

        public ICommand CreateCommand
        {
            get { return _createCommand; }
            set
            {
                if (Equals(_createCommand, value)) return;
                _createCommand = value;
                OnPropertyChanged(nameof(CreateCommand));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resets the form for a fresh entry and reloads the fiber types; Initialize calls it, so
        /// every time the page is initialized the previous input is discarded.
        /// </summary>
        public async Task Refresh()
        {
            LimitName = "";
            MaxLength = "";
            LossPerConnector = "";
            LossPerSlice = "";
            Maxloss850Nm = "";
            Maxloss1300Nm = "";
            Maxloss1310Nm = "";
            Maxloss1490Nm = "";
            Maxloss1550Nm = "";
            Maxloss1625Nm = "";
            // Clearing the list and selection first leaves the picker empty while GetFiberTypes is
            // awaited.
            FiberTypes = null;
            SelectedFiberType = null;
            // Each assignment that changes a value runs UpdateLossInputs again; with index 0 all
            // loss groups end hidden.
            LossSelectedIndex = 0;

            var fiberTypes = await _limitCreateBusinessModel.GetFiberTypes(); 
            FiberTypes = new ObservableCollection<FiberType>(fiberTypes);
            // First throws InvalidOperationException if GetFiberTypes returns no items, and that
            // exception leaves Refresh to its caller.
            SelectedFiberType = FiberTypes.First();
            // Recomputes the flags once more after the selection is settled; with
            // LossSelectedIndex at 0 this leaves all four hidden.
            UpdateLossInputs();
        }

        /// <summary>
        /// Leaves the page without saving; the task returned by GoBack is not awaited, so Cancel
        /// returns right away.
        /// </summary>
        private void Cancel()
        {
            NavigationService.GoBack(true);
        }

        /// <summary>
        /// Validation order is name, then length, then per-splice and per-connector loss, then
        /// wavelength thresholds; the first failure shows a toast and returns with nothing saved.
        /// Example: name "A" with length "12x" stops at the length check even if every loss box is
        /// valid.
        /// </summary>
        private async void Create()
        {
            try
            {
                // A null or empty name is rejected before any number is parsed; a name made only
                // of spaces passes.
                if (string.IsNullOrEmpty(LimitName))
                {
                    _notificationService.Notify(Translations.LimitCreatePage_ToastMessageName);
                    return;
                }

                // Computed once and passed to DetermineLossThresholds, so the saved type and the
                // thresholds list agree.
                var lossThresholdType = DetermineLossThresholdType();

                double result;
                double? maxLength = null;
                // An empty length box leaves MaxLength null, meaning no length limit. Text that
                // does not parse shows a toast and stops before anything is saved.
                if (!string.IsNullOrEmpty(MaxLength))
                {
                    // double.TryParse uses the current culture's number format, so whether "1.5"
                    // or "1,5" is accepted depends on the device settings; the same holds for
                    // every loss box.
                    if (!double.TryParse(MaxLength, out result))
                    {
                        _notificationService.Notify("Please enter a valid number.");
                        return;
                    }
                    maxLength = result;
                }
                double? lossPerSlice = null;
                double? lossPerConnector = null;
                // Index 1 (total loss) skips this block, leaving both per-item losses null; only
                // the wavelength thresholds are stored for it.
                if (IsFiberLoss())
                {
                    // If either box is empty, its stored loss is 0 rather than null. Text that
                    // does not parse shows a toast and stops before anything is saved.
                    if (!double.TryParse(LossPerSlice, out result) && !string.IsNullOrEmpty(LossPerSlice))
                    {
                        _notificationService.Notify("Please enter a valid number.");
                        return;
                    }
                    // result is shared with the length parse above, but each TryParse overwrites
                    // it, so no earlier value carries over.
                    lossPerSlice = result;
                    if (!double.TryParse(LossPerConnector, out result) && !string.IsNullOrEmpty(LossPerConnector))
                    {
                        _notificationService.Notify("Please enter a valid number.");
                        return;
                    }
                    lossPerConnector = result;
                }

                // The limit is built before the thresholds are checked; DetermineLossThresholds
                // runs inside the initializer and shows its own toast on bad input.
                var limit = new Limit
                {
                    Name = LimitName,
                    FiberType = SelectedFiberType,
                    MaxLength = maxLength,
                    LossThresholdType = lossThresholdType,
                    LossThresholds = DetermineLossThresholds(lossThresholdType, SelectedFiberType),
                    LossPerSplice = lossPerSlice,
                    LossPerConnector = lossPerConnector
                };

                // Null thresholds mean a loss box did not parse (a toast was shown) or building
                // them failed; nothing is saved then.
                if (limit.LossThresholds == null)
                {
                    return;
                }

                // Saving and navigating are awaited in order, so the page only goes back after
                // CreateLimit completes; if it throws, the catch below logs it and the page stays
                // open with no toast.
                await _limitCreateBusinessModel.CreateLimit(limit);

                await NavigationService.GoBack(true);
            }
            catch (Exception ex)
            {
                // Because Create is async void, this catch is the only place its exceptions are
                // handled; they are logged, not shown to the user.
                Logger.Exception($"{nameof(LimitCreateViewModel)}: Create Failure ", ex);
            }
        }

        /// <summary>
        /// Builds one threshold per non-empty wavelength box of the fiber's mode. Keys are the
        /// wavelength in nm as text, for example "1310" with value 0.5 when the box holds "0.5".
        /// Empty boxes add no entry. A box that does not parse shows a toast and returns null; if
        /// an exception is thrown it is logged and null is returned instead of a list.
        /// </summary>
        private List<LossThreshold> DetermineLossThresholds(string lossThresholdType, FiberType selectedFiberType)
        {
            try
            {
                var lossThresholds = new List<LossThreshold>();
                // The no-limit type gets an empty list, not null, so Create still saves the limit
                // with no thresholds.
                if (lossThresholdType == Limit.LOSS_THRESHOLD_NONE)
                {
                    return lossThresholds;
                }

                // Total and fiber loss modes read the same wavelength boxes; only the fiber mode
                // picks between the singlemode set and the other set. A null selectedFiberType
                // throws here, which the catch logs, returning null so Create saves nothing.
                if (selectedFiberType.FiberModeId == FiberMode.SINGLEMODE.Id)
                {
                    // Entries are added in wavelength order; a later bad box discards entries
                    // already built, since null is returned instead of the list.
                    if (!string.IsNullOrEmpty(Maxloss1310Nm))
                    {
                        double result;
                        if (!double.TryParse(Maxloss1310Nm, out result))
                        {
                            _notificationService.Notify("Please enter a valid number.");
                            return null;
                        }
                        lossThresholds.Add(new LossThreshold()
                        {
                            Key = "1310",
                            Value = result
                        });
                    }
                    if (!string.IsNullOrEmpty(Maxloss1490Nm))
                    {
                        double result;
                        if (!double.TryParse(Maxloss1490Nm, out result))
                        {
                            _notificationService.Notify("Please enter a valid number.");
                            return null;
                        }
                        lossThresholds.Add(new LossThreshold()
                        {
                            Key = "1490",
                            Value = result
                        });
                    }
                    if (!string.IsNullOrEmpty(Maxloss1550Nm))
                    {
                        double result;
                        if (!double.TryParse(Maxloss1550Nm, out result))
                        {
                            _notificationService.Notify("Please enter a valid number.");
                            return null;
                        }
                        lossThresholds.Add(new LossThreshold()
                        {
                            Key = "1550",
                            Value = result
                        });
                    }
                    if (!string.IsNullOrEmpty(Maxloss1625Nm))
                    {
                        double result;
                        if (!double.TryParse(Maxloss1625Nm, out result))
                        {
                            _notificationService.Notify("Please enter a valid number.");
                            return null;
                        }
                        lossThresholds.Add(new LossThreshold()
                        {
                            Key = "1625",
                            Value = result
                        });
                    }
                }
                else
                {
                    // Any fiber mode other than singlemode takes this branch, with keys "850" and
                    // "1300".
                    if (!string.IsNullOrEmpty(Maxloss850Nm))
                    {
                        double result;
                        if (!double.TryParse(Maxloss850Nm, out result))
                        {
                            _notificationService.Notify("Please enter a valid number.");
                            return null;
                        }
                        lossThresholds.Add(new LossThreshold()
                        {
                            Key = "850",
                            Value = result
                        });
                    }
                    if (!string.IsNullOrEmpty(Maxloss1300Nm))
                    {
                        double result;
                        if (!double.TryParse(Maxloss1300Nm, out result))
                        {
                            _notificationService.Notify("Please enter a valid number.");
                            return null;
                        }
                        lossThresholds.Add(new LossThreshold()
                        {
                            Key = "1300",
                            Value = result
                        });
                    }
                }

                return lossThresholds;
            }
            catch (Exception ex)
            {
                Logger.Exception($"{nameof(LimitCreateViewModel)}: Determine Loss Threshold Failure ", ex);
            }

            // Reached only when an exception was caught above.
            return null;
        }

        /// <summary>
        /// Maps LossSelectedIndex to a threshold type: 2 gives fiber, 1 total, and any other value
        /// none.
        /// </summary>
        private string DetermineLossThresholdType()
        {
            try
            {
                if (IsFiberLoss())
                {
                    return Limit.LOSS_THRESHOLD_FIBER;
                }
                else if (IsTotalLoss())
                {
                    return Limit.LOSS_THRESHOLD_TOTAL;
                }
                else
                {
                    return Limit.LOSS_THRESHOLD_NONE;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception($"{nameof(LimitCreateViewModel)}: Create Failure ", ex);
            }

            return null;
        }

        /// <summary>
        /// Shares the index meaning with UpdateLossInputs, which also treats 1 as total loss.
        /// </summary>
        private bool IsTotalLoss()
        {
            return LossSelectedIndex == 1;
        }

        /// <summary>
        /// Fiber loss mode also turns on the per-splice and per-connector parsing in Create.
        /// </summary>
        private bool IsFiberLoss()
        {
            return LossSelectedIndex == 2;
        }

        /// <summary>
        /// Shows at most one input group chosen by loss mode and fiber mode: index 1 with a
        /// singlemode type sets IsSinglemodeTotalLossVisible, index 2 with a multimode type sets
        /// IsMultimodeFiberLossVisible. An exception is logged and leaves all flags hidden, since
        /// no flag is set before the fiber type is read.
        /// </summary>
        private void UpdateLossInputs()
        {
            try
            {
                // Clearing all four first keeps a mode switch from leaving the previous group
                // visible.
                IsMultimodeFiberLossVisible = false;
                IsSinglemodeFiberLossVisible = false;
                IsSinglemodeTotalLossVisible = false;
                IsMultimodeTotalLossVisible = false;

                // Index 0 stops here with everything hidden, so SelectedFiberType is not read and
                // may be null.
                if (_lossSelectedIndex != 0)
                {
                    if (_lossSelectedIndex == 1)
                    {
                        if (SelectedFiberType.FiberModeId == FiberMode.SINGLEMODE.Id)
                        {
                            IsSinglemodeTotalLossVisible = true;
                        }
                        else
                        {
                            IsMultimodeTotalLossVisible = true;
                        }
                    }
                    else
                    {
                        // Any nonzero index other than 1 reaches this branch.
                        if (SelectedFiberType.FiberModeId == FiberMode.SINGLEMODE.Id)
                        {
                            IsSinglemodeFiberLossVisible = true;
                        }
                        else
                        {
                            IsMultimodeFiberLossVisible = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception($"{nameof(LimitCreateViewModel)}: Update Loss Inputs Failure ", ex);
            }
        }

        #region IViewModel Implementation

        /// <summary>
        /// Each initialization resets the form through Refresh; failures from loading fiber types
        /// surface in the returned task.
        /// </summary>
        public Task Initialize()
        {
            return Refresh();
        }

        /// <summary>
        /// Nothing is released; field values remain until the next Initialize clears them.
        /// </summary>
        public Task Uninitialize()
        {
            return Extensions.CompletedTask;
        }

        /// <summary>
        /// Explicit implementations expose the base class's logger and navigation service through
        /// IBaseViewModel.
        /// </summary>
        ILogger IBaseViewModel.Logger => Logger;
        INavigationService IBaseViewModel.NavigationService => NavigationService;

        #endregion

        #endregion
    }
}
