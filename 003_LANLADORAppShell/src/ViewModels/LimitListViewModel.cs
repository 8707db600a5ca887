/*
 * Lists fiber test limits with a live name filter, and lets the user open, add or delete a limit.
 * Refresh loads every limit from the business model behind a spinner dialog and stores them
 * unfiltered. The Limits getter returns either that stored collection or a new one filtered by
 * SearchText. Typing in SearchText raises a Limits change so bound lists re-read the filter.
 * Selecting an item opens its details page and clears the selection, and Delete asks for
 * confirmation before removing a limit and reloading.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Enums;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using GalaSoft.MvvmLight.Ioc;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
  public class LimitListViewModel : BaseViewModel, ILimitListViewModel
  {
    #region Private Fields
    private readonly ILimitListBusinessModel _limitListBusinessModel;
    private ObservableCollection<FiberType> _fiberTypes;
    /// <summary>
    /// Unfiltered list from the last successful Refresh; the Limits getter filters it on each read.
    /// </summary>
    private ObservableCollection<Limit> _limit;
    private Limit _limitSelected;
    private string _searchText = string.Empty;
    private readonly IDialogService _dialogService;
    private IProgressDialogService _progressDialog;
    private ICommand _deleteCommand;
    private ICommand _addCommand;
    private ICommand _searchCommand;
    #endregion
    public LimitListViewModel(INavigationService navigationService, ILimitListBusinessModel limitListBusinessModel, ILogger logger, IProgressDialogService progressDialog, IDialogService dailogService):base(logger, navigationService)
    {
      this._dialogService = dailogService;
      this._limitListBusinessModel = limitListBusinessModel;
      this._progressDialog = progressDialog;
      this.SearchCommand = new Command(this.Search);
      this.AddCommand = new Command(this.Add);
      this.DeleteCommand = new Command<Limit>(this.Delete);
    }

    #region public Properties
    

    /// <summary>
    /// Setting a non-null limit navigates to its details page. OnLimitSelected then sets this back
    /// to null, so the setter runs again with null, raises a change and stops there. Because the
    /// selection is cleared, selecting the same item again later still counts as a change.
    /// </summary>
    public Limit LimitSelected
    {
      get { return this._limitSelected; }
      set
      {
        if (Equals(this._limitSelected, value))
        {
          return;
        }


        this._limitSelected = value;
        this.OnPropertyChanged();
        if (this._limitSelected != null)
        {
          this.OnLimitSelected(value);

        }
      }
    }

    public ObservableCollection<FiberType> FiberTypes
    {
      get { return this._fiberTypes; }
      set
      {
        if (Equals(this._fiberTypes, value))
        {
          return;
        }

        this._fiberTypes = value;
        this.OnPropertyChanged();
      }
    }

    public ICommand DeleteCommand
    {
      get { return this._deleteCommand; }
      set
      {
        if (Equals(this._deleteCommand, value))
        {
          return;
        }


        this._deleteCommand = value;
        this.OnPropertyChanged();
      }
    }

    public ICommand AddCommand
    {
      get { return this._addCommand; }
      set
      {
        if (Equals(this._addCommand, value))
        {
          return;
        }


        this._addCommand = value;
        this.OnPropertyChanged();
      }
    }

    /// <summary>
    /// Raises the Limits change before its own, then runs SearchCommand, which raises Limits again.
    /// Either notification makes bound lists fetch a newly filtered collection.
    /// </summary>
    public string SearchText
    {
      get { return this._searchText; }
      set
      {
        if (this._searchText != value)
        {
          this._searchText = value;
          this.OnPropertyChanged("Limits");
          OnPropertyChanged();

          if (this.SearchCommand.CanExecute(null))
          {
            this.SearchCommand.Execute(null);
          }
        }
      }
    }

    public ICommand SearchCommand
    {
      get { return this._searchCommand; }
      set
      {
        if (Equals(this._searchCommand, value))
        {
          return;
        }


        this._searchCommand = value;
        this.OnPropertyChanged();
      
      }
    }

    /// <summary>
    /// Matching is a case-insensitive substring test on Name through ToLower; with SearchText
    /// "fib", a limit named "Fiber A" matches. Empty or null SearchText returns the stored
    /// collection itself. Otherwise a new collection is built on each read, and it is empty when
    /// nothing matches.
    /// </summary>
    public ObservableCollection<Limit> Limits
    {
      get
      {
        var newList = new ObservableCollection<Limit>();

        if ((this._limit != null) && (string.IsNullOrEmpty(this._searchText)==false))
        {
          var limitList = this._limit.Where(e => e.Name.ToLower().Contains(this._searchText.ToLower())).ToList();
          if (limitList.Any())
          {
            newList = new ObservableCollection<Limit>(limitList);
          }
          
          return newList;
        }
        return this._limit;
      }
      set
      {
        // Compared with the current getter result, which is a filtered copy whenever SearchText is
        // not empty.
        if (Equals(this.Limits, value))
        {
          return;
        }

        this._limit = value;
        this.OnPropertyChanged();
      }
    }


    #endregion

    #region Public Methods

    /// <summary>
    /// The spinner is optional; without a progress dialog service, loading still runs. Limits is
    /// assigned only after a successful load, so a logged failure leaves the previous list in
    /// place.
    /// </summary>
    public async Task Refresh()
    {
      var progressDialog = this._progressDialog?.GetProgressDialog(ProgressMeterType.Spinner);
      try
      {
        
        if(progressDialog!=null)
        await progressDialog.ShowDialog(null, Translations.Text_PleaseWait);

        var limitList = await this._limitListBusinessModel.GetLimitList();

        this.Limits = new ObservableCollection<Limit>(limitList);
      }
      catch (Exception exception)
      {
        this.Logger.Exception("LimitListViewModel: Refresh Failure ", exception);

      }
      finally
      {
        if(this._progressDialog!=null)
        await progressDialog.Cancel();
      }
    }


    #endregion

    #region private Methods

    /// <summary>
    /// Runs from DeleteCommand. As an async void method its exceptions would not reach a caller, so
    /// all of them are caught and logged here.
    /// </summary>
    private async void Delete(Limit limit)
    {
      try
      {
        bool isDeleteLimit =
          await this._dialogService.ShowMessage(Translations.LimitListPage_DeleteMsg, Translations.Text_DeleteTitle + limit.Name, Translations.Text_Yes, Translations.Text_Cancel);
        // Deletes only after confirmation, then reloads the whole list from the business model
        // instead of removing the item locally.
        if (isDeleteLimit)
        {
          await this._limitListBusinessModel.DeleteLimit(limit);
          await this.Refresh();
        }
      }
      catch (Exception exception)
      {
        this.Logger.Exception("LimitListViewModel: Delete Limit Failure ", exception);

      }
    }
    private void OnLimitSelected(Limit selectedLimit)
    {
      try
      { 
        if (selectedLimit != null)
        {
          // The selected limit is passed as the single navigation parameter.
          this.NavigationService.NavigateTo(PageKey.LimitDetailsPageUrl, new object[] { selectedLimit }, true);
          this.LimitSelected = null;
        }
      }
      catch (Exception exception)
      {
        this.Logger.Exception(@"Navigation Failure", exception);
        this._dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
      }
    }

    /// <summary>
    /// Navigation errors are logged and shown to the user as a generic page error message.
    /// </summary>
    private void Add()
    {
      try
      {
        this.NavigationService.NavigateTo(PageKey.LimitCreatePageUrl, true);


      }
      catch (Exception exception)
      {
        this.Logger.Exception(@"Navigation Failure", exception);
        this._dialogService.ShowMessageBox(Translations.PageErrorMessage, ApplicationConstants.ApplicationName);
      }
    }

    /// <summary>
    /// Only raises a Limits change; the filtering itself happens in the Limits getter.
    /// </summary>
    private void Search()
    {
      this.OnPropertyChanged("Limits");
    }

    #endregion

    /// <summary>
    /// Reloads the list every time the page is initialized.
    /// </summary>
    public Task Initialize()
    {
      return this.Refresh();
    }

    public Task Uninitialize()
    {
      return Extensions.CompletedTask;
    }
  }
}
