/*
 * Shows the read-only details of one fiber test limit. A caller sets SelectedLimit, and Initialize
 * then runs Refresh, which fills the string and visibility properties a page binds to. Refresh
 * blanks the displayed values first. It then copies the name, custom flag and length from the
 * limit, and fetches the fiber type and the per-wavelength loss thresholds through the business
 * model. It turns on only the rows that hold a value. Each setter skips equal values, so a
 * repeated refresh notifies only what changed, and CancelCommand just navigates back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
  public class LimitDetailsViewModel : BaseViewModel, ILimitDetailsViewModel
  {
    //---------------------------------------------------------------------------

    private readonly ILimitDetailsBusinessModel _limitDetailsBusinessModel;

    //---------------------------------------------------------------------------

    #region Private Fields

    private string _isCustomTestLimit;

    /// <summary>
    /// True when the limit's loss threshold type is the per-fiber constant; the connector and
    /// splice rows can only appear in that case.
    /// </summary>
    private bool _isFiberLossvisible;

    private bool _isLossPerConnectorvisible;

    private bool _isLossPerSlicevisible;

    /// <summary>
    /// Wavelength row flags: Refresh sets one only when a threshold with that wavelength key exists
    /// for the limit.
    /// </summary>
    private bool _isMaxloss1300Nmvisible;

    private bool _isMaxloss1310Nmvisible;

    private bool _isMaxloss1490Nmvisible;

    private bool _isMaxloss1550Nmvisible;

    private bool _isMaxloss1625Nmvisible;

    private bool _isMaxloss850Nmvisible;

    private bool _isTotalLossvisible;

    private string _limitName;

    private string _lossPerConnector;

    private string _lossPerSlice;

    private string _maxLength;

    /// <summary>
    /// Per-wavelength loss values kept as display text; each stays empty when the limit has no
    /// threshold for that wavelength.
    /// </summary>
    private string _maxloss1300Nm;

    private string _maxloss1310Nm;

    private string _maxloss1490Nm;

    private string _maxloss1550Nm;

    private string _maxloss1625Nm;

    private string _maxloss850Nm;

    private string _selectedFiberType;

    /// <summary>
    /// The limit to display. It must be set before Initialize, because Refresh reads it without a
    /// null check and any resulting exception is only logged.
    /// </summary>
    private Limit _selectedLimit;

    private string _selectedLoss;

    private string _title;

    private ICommand _cancelCommand;

    #endregion


    public LimitDetailsViewModel(INavigationService navigationService, ILimitDetailsBusinessModel limitDetailsBusinessModel, ILogger logger) : base(logger, navigationService)
    {
      this._limitDetailsBusinessModel = limitDetailsBusinessModel;
      // Cancel only navigates back; nothing shown on this page is written anywhere.
      this.CancelCommand = new Command(() => this.Back());
    }

    #region public Properties

    /// <summary>
    /// Setter pattern used by every property below: an equal value returns early so bindings get no
    /// redundant notification; otherwise the field is stored and OnPropertyChanged is called with
    /// no argument.
    /// </summary>
    public bool IsMaxloss850Nmvisible
    {
      get { return this._isMaxloss850Nmvisible; }
      set
      {
        if (this._isMaxloss850Nmvisible == value)
        {
          return;
        }


        this._isMaxloss850Nmvisible = value;
        this.OnPropertyChanged();
      }
    }


    public bool IsMaxloss1300Nmvisible
    {
      get { return this._isMaxloss1300Nmvisible; }
      set
      {
        if (this._isMaxloss1300Nmvisible == value)
        {
          return;
        }


        this._isMaxloss1300Nmvisible = value;
        this.OnPropertyChanged();
      }
    }

    public bool IsMaxloss1310Nmvisible
    {
      get { return this._isMaxloss1310Nmvisible; }
      set
      {
        if (this._isMaxloss1310Nmvisible == value)
        {
          return;
        }


        this._isMaxloss1310Nmvisible = value;
        this.OnPropertyChanged();
      }
    }

    public bool IsMaxloss1490Nmvisible
    {
      get { return this._isMaxloss1490Nmvisible; }
      set
      {
        if (this._isMaxloss1490Nmvisible == value)
        {
          return;
        }


        this._isMaxloss1490Nmvisible = value;
        this.OnPropertyChanged();
      }
    }

    public bool IsMaxloss1550Nmvisible
    {
      get { return this._isMaxloss1550Nmvisible; }
      set
      {
        if (this._isMaxloss1550Nmvisible == value)
        {
          return;
        }


        this._isMaxloss1550Nmvisible = value;
        this.OnPropertyChanged();
      }
    }

    public bool IsMaxloss1625Nmvisible
    {
      get { return this._isMaxloss1625Nmvisible; }
      set
      {
        if (this._isMaxloss1625Nmvisible == value)
        {
          return;
        }


        this._isMaxloss1625Nmvisible = value;
        this.OnPropertyChanged();
      }
    }

    public bool IsTotalLossvisible
    {
      get { return this._isTotalLossvisible; }
      set
      {
        if (this._isTotalLossvisible == value)
        {
          return;
        }


        this._isTotalLossvisible = value;
        this.OnPropertyChanged();
      }
    }

    public bool IsFiberLossvisible
    {
      get { return this._isFiberLossvisible; }
      set
      {
        if (this._isFiberLossvisible == value)
        {
          return;
        }


        this._isFiberLossvisible = value;
        this.OnPropertyChanged();
      }
    }

    public bool IsLossPerConnectorvisible
    {
      get { return this._isLossPerConnectorvisible; }
      set
      {
        if (this._isLossPerConnectorvisible == value)
        {
          return;
        }


        this._isLossPerConnectorvisible = value;
        this.OnPropertyChanged();
      }
    }

    public bool IsLossPerSlicevisible
    {
      get { return this._isLossPerSlicevisible; }
      set
      {
        if (this._isLossPerSlicevisible == value)
        {
          return;
        }


        this._isLossPerSlicevisible = value;
        this.OnPropertyChanged();
      }
    }

    public ICommand CancelCommand
    {
      get { return this._cancelCommand; }
      set
      {
        if (Equals(this._cancelCommand, value))
        {
          return;
        }


        this._cancelCommand = value;
        this.OnPropertyChanged();
      }
    }
    
    /// <summary>
    /// String properties compare ordinally, so a value that differs only in letter case still
    /// counts as a change.
    /// </summary>
    public string Title
    {
      get { return this._title; }
      set
      {
        if (string.Equals(this._title, value, StringComparison.Ordinal))
        {
          return;
        }


        this._title = value;
        this.OnPropertyChanged();
      }
    }

    public string MaxLength
    {
      get { return this._maxLength; }
      set
      {
        if (string.Equals(this._maxLength, value, StringComparison.Ordinal))
        {
          return;
        }


        this._maxLength = value;
        this.OnPropertyChanged();
      }
    }

    public string LimitName
    {
      get { return this._limitName; }
      set
      {
        if (string.Equals(this._limitName, value, StringComparison.Ordinal))
        {
          return;
        }


        this._limitName = value;
        this.OnPropertyChanged();
      }
    }

    public string LossPerConnector
    {
      get { return this._lossPerConnector; }
      set
      {
        if (string.Equals(this._lossPerConnector, value, StringComparison.Ordinal))
        {
          return;
        }

        this._lossPerConnector = value;
        this.OnPropertyChanged();
      }
    }

    public string LossPerSlice
    {
      get { return this._lossPerSlice; }
      set
      {
        if (string.Equals(this._lossPerSlice, value, StringComparison.Ordinal))
        {
          return;
        }

        this._lossPerSlice = value;
        this.OnPropertyChanged();
      }
    }

    public string Maxloss850Nm
    {
      get { return this._maxloss850Nm; }
      set
      {
        if (string.Equals(this._maxloss850Nm, value, StringComparison.Ordinal))
        {
          return;
        }

        this._maxloss850Nm = value;
        this.OnPropertyChanged();
      }
    }

    public string Maxloss1300Nm
    {
      get { return this._maxloss1300Nm; }
      set
      {
        if (string.Equals(this._maxloss1300Nm, value, StringComparison.Ordinal))
        {
          return;
        }

        this._maxloss1300Nm = value;
        this.OnPropertyChanged();
      }
    }

    public string Maxloss1310Nm
    {
      get { return this._maxloss1310Nm; }
      set
      {
        if (string.Equals(this._maxloss1310Nm, value, StringComparison.Ordinal))
        {
          return;
        }

        this._maxloss1310Nm = value;
        this.OnPropertyChanged();
      }
    }

    public string Maxloss1490Nm
    {
      get { return this._maxloss1490Nm; }
      set
      {
        if (string.Equals(this._maxloss1490Nm, value, StringComparison.Ordinal))
        {
          return;
        }

        this._maxloss1490Nm = value;
        this.OnPropertyChanged();
      }
    }

    public string Maxloss1550Nm
    {
      get { return this._maxloss1550Nm; }
      set
      {
        if (string.Equals(this._maxloss1550Nm, value, StringComparison.Ordinal))
        {
          return;
        }

        this._maxloss1550Nm = value;
        this.OnPropertyChanged();
      }
    }

    public string Maxloss1625Nm
    {
      get { return this._maxloss1625Nm; }
      set
      {
        if (string.Equals(this._maxloss1625Nm, value, StringComparison.Ordinal))
        {
          return;
        }

        this._maxloss1625Nm = value;
        this.OnPropertyChanged();
      }
    }

    public string SelectedFiberType
    {
      get { return this._selectedFiberType; }
      set
      {
        if (string.Equals(this._selectedFiberType, value, StringComparison.Ordinal))
        {
          return;
        }

        this._selectedFiberType = value;
        this.OnPropertyChanged();
      }
    }

    public string SelectedLoss
    {
      get { return this._selectedLoss; }
      set
      {
        if (string.Equals(this._selectedLoss, value, StringComparison.Ordinal))
        {
          return;
        }

        this._selectedLoss = value;
        this.OnPropertyChanged();
      }
    }

    public string IsCustomTestLimit
    {
      get { return this._isCustomTestLimit; }
      set
      {
        if (string.Equals(this._isCustomTestLimit, value, StringComparison.Ordinal))
        {
          return;
        }

        this._isCustomTestLimit = value;
        this.OnPropertyChanged();

      }
    }

    /// <summary>
    /// object.Equals handles null on either side; otherwise the stored limit's own Equals decides
    /// whether the value changed.
    /// </summary>
    public Limit SelectedLimit
    {
      get { return this._selectedLimit; }
      set
      {
        if (Equals(this._selectedLimit, value))
        {
          return;
        }

        this._selectedLimit = value;
        this.OnPropertyChanged();
      }
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// Rebuilds the whole display from SelectedLimit. If a lookup throws, or no limit was set, the
    /// exception is logged and every value set before that point stays as it is.
    /// </summary>
    public async Task Refresh()
    {
      try
      {
        // Reset first so that values from a previously shown limit cannot survive. For example, a
        // new limit without a 1550 threshold would otherwise keep the old 1550 row visible.
        this.Title = "";
        this.LimitName = "";
        this.MaxLength = "";
        this.SelectedFiberType = "";
        this.LossPerConnector = "";
        this.LossPerSlice = "";
        this.Maxloss850Nm = "";
        this.Maxloss1300Nm = "";
        this.Maxloss1310Nm = "";
        this.Maxloss1490Nm = "";
        this.Maxloss1550Nm = "";
        this.Maxloss1625Nm = "";
        this.IsCustomTestLimit = "";
        this.IsFiberLossvisible = false;
        this.IsLossPerSlicevisible = false;
        this.IsLossPerConnectorvisible = false;
        this.IsMaxloss850Nmvisible = false;
        this.IsMaxloss1300Nmvisible = false;
        this.IsMaxloss1310Nmvisible = false;
        this.IsMaxloss1490Nmvisible = false;
        this.IsMaxloss1550Nmvisible = false;
        this.IsMaxloss1625Nmvisible = false;

        this.LimitName = this.SelectedLimit.Name;
        this.Title = Translations.ViewModel_LimitDetails_Title + " - " + this.SelectedLimit.Name;
        this.IsCustomTestLimit = this.SelectedLimit.IsCustomTestLimit ? Translations.Text_Yes : Translations.Text_No;
        // MaxLength is nullable and the field stays empty when it is absent. Appending "" turns
        // the number into text using the current culture's formatting.
        if (this.SelectedLimit.MaxLength != null)
        {
          this.MaxLength = this.SelectedLimit.MaxLength.Value + "";
        }
        // Declared outside the if so the wavelength branch further down can read the fiber mode.
        FiberType fiberType = null;
        // GetFiberTypeText returns null when the lookup fails or finds nothing, so the ?. leaves
        // SelectedFiberType null in that case.
        if (!string.IsNullOrEmpty(this.SelectedLimit.FiberTypeId))
        {
          fiberType = await this.GetFiberTypeText(this.SelectedLimit.FiberTypeId);
          this.SelectedFiberType = fiberType?.Text;
        }
        this.SelectedLoss = this.SelectedLimit.LossThresholdType;
        // At most one of these two flags is true. When LossThresholdType matches neither constant,
        // both stay false.
        this.IsFiberLossvisible = this.IsFiberLoss();
        this.IsTotalLossvisible = this.IsTotalLoss();
        // Connector and splice losses belong only to the per-fiber threshold type, and each row
        // appears only if the limit holds that value.
        if (this.SelectedLimit.LossThresholdType == Limit.LOSS_THRESHOLD_FIBER)
        {
          if (this.SelectedLimit.LossPerConnector != null)
          {
            this.IsLossPerConnectorvisible = true;
            this.LossPerConnector = this.SelectedLimit.LossPerConnector.Value + "";
          }
          if (this.SelectedLimit.LossPerSplice != null)
          {
            this.IsLossPerSlicevisible = true;
            this.LossPerSlice = this.SelectedLimit.LossPerSplice.Value + "";
          }
          
        }

        // Thresholds are matched by their wavelength key below. When a key repeats, FirstOrDefault
        // takes the first matching entry.
        var limitLosses = await this._limitDetailsBusinessModel.GetLossThresholds(this.SelectedLimit.Id);
        
        // Single-mode fiber shows the 1310, 1490, 1550 and 1625 keys, and any other fiber mode
        // shows 850 and 1300. For example, a non-single-mode limit with entries for 850 and 1310
        // displays only the 850 row.
        if (fiberType.FiberModeId == FiberMode.SINGLEMODE.Id)
        {
          var lossThreshold = limitLosses.FirstOrDefault(e => e.Key == "1310");
          if (lossThreshold != null)
          {
            this.IsMaxloss1310Nmvisible = true;
            this.Maxloss1310Nm = lossThreshold.Value + "";
          }
          lossThreshold = limitLosses.FirstOrDefault(e => e.Key == "1490");
          if (lossThreshold != null)
          {
            this.IsMaxloss1490Nmvisible = true;
            this.Maxloss1490Nm = lossThreshold.Value + "";
          }
          lossThreshold = limitLosses.FirstOrDefault(e => e.Key == "1550");
          if (lossThreshold != null)
          {
            this.IsMaxloss1550Nmvisible = true;
            this.Maxloss1550Nm = lossThreshold.Value + "";
          }
          lossThreshold = limitLosses.FirstOrDefault(e => e.Key == "1625");
          if (lossThreshold != null)
          {
            this.IsMaxloss1625Nmvisible = true;
            this.Maxloss1625Nm = lossThreshold.Value + "";
          }
          
        }
        else
        {
          var lossThreshold = limitLosses.FirstOrDefault(e => e.Key == "850");
          if (lossThreshold != null)
          {
            this.IsMaxloss850Nmvisible = true;
            this.Maxloss850Nm = lossThreshold.Value + "";
          }
          lossThreshold = limitLosses.FirstOrDefault(e => e.Key == "1300");
          if (lossThreshold != null)
          {
            this.IsMaxloss1300Nmvisible = true;
            this.Maxloss1300Nm = lossThreshold.Value + "";
          }
          
        }
      }
      catch (Exception exception)
      {
        this.Logger.Exception("LimitDetailsViewModel: Create Failure ", exception);

      }
    }
    #endregion

    #region private Methods

    private bool IsFiberLoss()
    {
      return this.SelectedLimit.LossThresholdType == Limit.LOSS_THRESHOLD_FIBER;
    }

    private bool IsTotalLoss()
    {
      return this.SelectedLimit.LossThresholdType == Limit.LOSS_THRESHOLD_TOTAL;
    }

    /// <summary>
    /// Returns the fiber type for the id, or null when the business model returns none or throws.
    /// The exception is logged here, so Refresh never sees it.
    /// </summary>
    private async Task<FiberType> GetFiberTypeText(string fiberTypeId)
    {
      try
      {
        var fiberType = await this._limitDetailsBusinessModel.GetFiberType(fiberTypeId);
        if (fiberType != null)
        {
          return fiberType;
        }
      }
      catch (Exception exception)
      {
        this.Logger.Exception("LimitDetailsViewModel: Get Fiber Type Text Failure ", exception);
      }
      return null;
    }

    private void Back()
    {
      this.NavigationService.GoBack(true);

    }
    #endregion

    /// <summary>
    /// Runs when the page is set up, and returns Refresh's task so the caller can await the fill.
    /// </summary>
    public Task Initialize()
    {
      return this.Refresh();
    }

    /// <summary>
    /// Has no teardown work and returns an already completed task.
    /// </summary>
    public Task Uninitialize()
    {
      return Extensions.CompletedTask;
    }
  }
}
