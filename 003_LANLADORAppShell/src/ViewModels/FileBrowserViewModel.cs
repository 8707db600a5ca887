using System;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using LANLADOR.RoguePlatform.CoreServices.FileStorage;
using System.Linq;
using LANLADOR.AppShell.Kernel.Services.Interfaces;
using System.Text;
using PCLStorage;
using System.IO;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// View model for the remote file browser. Directory loads, back navigation and dialogs run on
    /// background tasks and the main thread, so shared flags are read and written under _lock.
    /// </summary>
    public class FileBrowserViewModel : BaseViewModel, IFileBrowserViewModel
    {
        #region constants
        /// <summary>
        /// Files larger than 20 * 1024 = 20480 bytes ask for confirmation before download. A file
        /// of exactly 20480 bytes downloads without a prompt.
        /// </summary>
        private const int MAX_SUGGESTED_SIZE = 20*1024;
        /// <summary>
        /// This is applied once to the client in the constructor, in milliseconds, so 10000 gives a
        /// 10 second timeout per client call.
        /// </summary>
        private const int TIMEOUT = 10000;
        #endregion

        #region readonly
        private readonly IFileStorageClient _client;
        private readonly IMessenger _messenger;
        private readonly IToastNotificationService _toastService;
        private readonly IPopupDialogService _dialogService;
        private readonly IPlatformDialogService _platformDialogService;
        private readonly IProgressDialogViewModel _spinnerProgress;
        private readonly IProgressDialogViewModel _thermProgress;
        private readonly IThreadHelperService _threadHelper;
        #endregion

        #region data
        private ObservableCollection<FileBrowserListItem> _items;
        private string _title;
        private bool _clientReady;
        private bool _canBack;
        private string _currentPath;
        private string _lastPath;
        private Stack<string> _navigationStack;
        /// <summary>
        /// This is volatile because progress callbacks on pool threads read it while UI code
        /// replaces it. Null means no dialog is shown.
        /// </summary>
        private volatile IProgressDialogViewModel _currentProgress;
        private ICommand _backClickedCommand;
        private ICommand _refreshClickedCommand;
        private ICommand _searchClickedCommand;
        private ICommand _moduleClickedCommand;
        private ICommand _itemClickedCommand;
        private ICommand _plusClickedCommand;
        private ICommand _editCommand;
        private ICommand _deleteCommand;
        #endregion

        #region properties
        public ICommand BackClickedCommand
        {
            get
            {
                return _backClickedCommand;
            }
            set
            {
                if (Equals(_backClickedCommand, value))
                {
                    return;
                }

                _backClickedCommand = value;
                OnPropertyChanged("BackClickedCommand");
            }
        }

        public ICommand RefreshClickedCommand
        {
            get
            {
                return _refreshClickedCommand;
            }
            set
            {
                if (Equals(_refreshClickedCommand, value))
                {
                    return;
                }

                _refreshClickedCommand = value;
                OnPropertyChanged("RefreshClickedCommand");
            }
        }

        public ICommand SearchClickedCommand
        {
            get
            {
                return _searchClickedCommand;
            }
            set
            {
                if (Equals(_searchClickedCommand, value))
                {
                    return;
                }

                _searchClickedCommand = value;
                OnPropertyChanged("SearchClickedCommand");
            }
        }

        public ICommand ModuleClickedCommand
        {
            get
            {
                return _moduleClickedCommand;
            }
            set
            {
                if (Equals(_moduleClickedCommand, value))
                {
                    return;
                }

                _moduleClickedCommand = value;
                OnPropertyChanged("ModuleClickedCommand");
            }
        }

        public ICommand ItemClickedCommand
        {
            get
            {
                return _itemClickedCommand;
            }
            set
            {
                if (Equals(_itemClickedCommand, value))
                {
                    return;
                }

                _itemClickedCommand = value;
                OnPropertyChanged("ItemClickedCommand");
            }
        }

        public ICommand PlusClickedCommand
        {
            get
            {
                return _plusClickedCommand;
            }
            set
            {
                if (Equals(_plusClickedCommand, value))
                {
                    return;
                }

                _plusClickedCommand = value;
                OnPropertyChanged("PlusClickedCommand");
            }
        }

        public ICommand EditCommand
        {
            get
            {
                return _editCommand;
            }
            set
            {
                if (Equals(_editCommand, value))
                {
                    return;
                }

                _editCommand = value;
                OnPropertyChanged("EditCommand");
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand;
            }
            set
            {
                if (Equals(_deleteCommand, value))
                {
                    return;
                }

                _deleteCommand = value;
                OnPropertyChanged("DeleteCommand");
            }
        }

        public ObservableCollection<FileBrowserListItem> Files
        {
            get
            {
                return _items;
            }
            set
            {
                if (Equals(Files, value))
                {
                    return;
                }

                _items = value;
                OnPropertyChanged("Files");
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if ( String.Equals(_title, value, StringComparison.CurrentCulture) )
                {
                    return;
                }

                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string LastPath
        {
            get
            {
                return _lastPath;
            }
            set
            {
                if ( String.Equals(_lastPath, value, StringComparison.CurrentCulture) )
                {
                    return;
                }

                _lastPath = value;
                OnPropertyChanged("LastPath");
            }
        }

        public string CurrentPath
        {
            get
            {
                return _currentPath;
            }
            set
            {
                if (String.Equals(_currentPath, value, StringComparison.CurrentCulture))
                {
                    return;
                }

                _currentPath = value;
                OnPropertyChanged("CurrentPath");
            }
        }

        public bool IsClientReady
        {
            get
            {
                return _clientReady;
            }
            set
            {
                if ( _clientReady == value )
                {
                    return;
                }

                _clientReady = value;
                OnPropertyChanged("IsClientReady");

                // Becoming ready loads the foundation directory. Losing the client drops the
                // current path and the back history, so stale paths are not reused after a
                // reconnect.
                if (_clientReady)
                {
                    OnClientReady();
                }
                else
                {
                    CurrentPath = "";
                    _navigationStack.Clear();
                }
            }
        }

        public bool CanGoBack
        {
            get
            {
                // Back stays disabled while a back navigation is in flight, even when history
                // exists, so repeated taps cannot pop the stack twice.
                lock (_lock)
                {
                    return _canBack && !_goingBack;
                }
            }
            set
            {
                if ( _canBack == value )
                {
                    return;
                }

                _canBack = value;
                OnPropertyChanged("CanGoBack");
            }
        }
        private bool _gettingFiles;

        private bool _goingBack;

        private bool _visible;

        private object _lock;

        private object _dialogLock;

        public bool IsVisbile
        {
            get
            {
                lock (_lock)
                {
                    return _visible;
                }
            }
            set
            {
                if ( _visible == value )
                {
                    return;
                }

                lock (_lock)
                {
                    _visible = value;
                    // The change event is raised inside the lock, so handlers run while _lock is
                    // held and must not wait on another thread that needs it.
                    this.OnPropertyChanged("IsVisbile");
                }
            }
        }
        #endregion
        public FileBrowserViewModel(IFileStorageClient client, IMessenger messenger, IToastNotificationService toastService, ILogger logger, INavigationService navService, IProgressDialogService progressService, IPopupDialogService dialogService, IPlatformDialogService platformDialog, IThreadHelperService threadHelper) :
        base(logger, navService)
        {
            _client = client;
            _messenger = messenger;
            _toastService = toastService;
            _dialogService = dialogService;
            _platformDialogService = platformDialog;
            _threadHelper = threadHelper;

            _spinnerProgress = progressService.GetProgressDialog(AppCore.Enums.ProgressMeterType.Spinner);
            _thermProgress = progressService.GetProgressDialog(AppCore.Enums.ProgressMeterType.Thermometer);

            // The timeout is set before any call is made. TimeoutExceptions that come from it
            // surface as the "timed out" toast in HandleException.
            _client.SetClientTimeout(TIMEOUT);

            _lock = new object();
            _dialogLock = new object();

            // The setters run here before _navigationStack exists. This works only because
            // IsClientReady is assigned after the stack is created.
            CanGoBack = false;
            _gettingFiles = false;

            CurrentPath = "";
            LastPath = "";

            Title = "Rogue File Browser";
            _navigationStack = new Stack<string>();

            Files = new ObservableCollection<FileBrowserListItem>();
            // Toasts and progress dialogs are suppressed until Initialize makes the view visible.
            IsVisbile = false;

            // If the client is already ready, this starts the first directory load from inside the
            // constructor.
            IsClientReady = _client.IsClientReady();

            ItemClickedCommand = new RelayCommand<FileBrowserListItem>(OnListItemClicked);
            RefreshClickedCommand = new RelayCommand(OnRefreshClicked);

            BackClickedCommand = new RelayCommand(OnBackClicked);
            ModuleClickedCommand = new RelayCommand(OnModuleClicked);
            SearchClickedCommand = new RelayCommand(OnSearchClicked);
            PlusClickedCommand = new RelayCommand(OnPlusClicked);

            EditCommand = new RelayCommand<FileBrowserListItem>(OnEditClicked);
            DeleteCommand = new RelayCommand<FileBrowserListItem>(OnDeleteClicked);

            // Every status report from the client goes through the IsClientReady setter. A
            // repeated value is ignored, so the same state does not trigger a reload twice.
            _messenger.Register<ClientStatusChangedMessage>(this, obj => IsClientReady = obj.IsReady);
            // The device's change notification reuses refresh, so it reloads the current path and
            // does not navigate.
            _messenger.Register<DirectoryChangedMessage>(this, obj =>
                {
                    ShowToast("Directory change detected. Refreshing...");
                    this.OnRefreshClicked();
                });
        }

        void OnClientReady()
        {
            // GetFoundation falls back to "/" on failure, so a load is always attempted after the
            // client becomes ready.
            GetFoundation().ContinueWith( async fnd =>
            {
                await GetFiles(fnd.Result);
            });

        }

        async void CheckSizeRunAction(FileBrowserListItem item, Action action)
        {
            // The size comes from the listing metadata, so the check happens before any bytes are
            // pulled.
            if ( item.File.size > MAX_SUGGESTED_SIZE )
            {
                //large file
                await _platformDialogService.ShowAlertConfirm("Warning : Large File", "The selected file is over 20kB. Are you sure you would like to download?",
                    "Confirm", "Cancel", confirm =>
                    {
                        if ( confirm )
                        {
                            action.Invoke();
                        }
                    });
            }
            else
            {
                action.Invoke();
            }
        }

        private void OnListItemClicked(FileBrowserListItem item)
        {
            if ( item.IsDir )
            {
                OnDirClicked(item);
            }
            else
            {
                OnFileClicked(item);
            }
        }

        private void OnFileClicked(FileBrowserListItem item)
        {
            CheckSizeRunAction(item, () =>
                {
                    PreviewFile(item.File);
                });
        }

        private void OnSearchClicked()
        {
            _dialogService.Show("Go To Directory (type in search)", "", "Search", "Cancel", Search);

        }

        void Search(bool search, string dir)
        {
            try
            {
                if (search)
                {
                    // Existence is checked first because a missing path would make GetFileHandle
                    // return null, and reading isDirectory on null would throw.
                    CheckExists(dir).ContinueWith(exists =>
                        {
                            if ( !exists.Result )
                            {
                                ShowToast("Directory does not exists");
                            }
                            else
                            {
                                GetFileHandle(dir).ContinueWith(handle =>
                                {
                                    if ( handle.Result.isDirectory )
                                    {
                                        NavigateTo(dir);

                                    }
                                    else
                                    {
                                        ShowToast("The specified path is not a directory");
                                    }
                                });
                            }
                        });
                }
            }
            catch (Exception e)
            {
                Logger.Information("Search Error: " + e);
            }
        }

        private void OnModuleClicked()
        {
            try
            {
                GetModuleDir().ContinueWith(moduleDir =>
                {
                    // GetModuleDir yields null when no module is installed. HandleException has
                    // already shown a toast for that case, so nothing is done here.
                    if ( moduleDir.Result != null )
                        NavigateTo(moduleDir.Result);


                });
            }
            catch (Exception e)
            {
                Logger.Information("OnModuleClicked Error: " + e);
            }
        }

        private void OnPlusClicked()
        {
            Task.Run(async () =>
                {
                    await _dialogService.Show("Add : Enter file name", "", "Next", "Cancel", Plus);
                });
            
        }
        async void Plus(bool next, string fileName)
        {
            try
            {
                if ( next )
                {
                    if ( string.IsNullOrEmpty(fileName) )
                    {
                        ShowToast("File name must not be empty");
                    }
                    else
                    {
                        var path = Path.Combine(CurrentPath, fileName);

                        // This blocks on the result inside an async method, so the existence check
                        // runs synchronously before the contents dialog opens.
                        if ( ExecuteTaskSafe(_client.Exists(path, CancellationToken.None), true).Result )
                        {
                            ShowToast("File already exits");
                        }
                        else
                        {
                            await _dialogService.Show("Add : Enter file contents", "", "Save", "Cancel", async (save, contents) =>
                            {
                                if (save)
                                {
                                    await TransferFile(contents, path);
                                }
                            });


                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Information("Plus Error: " + e);
            }
        }

        void OnEditClicked(FileBrowserListItem item)
        {
            CheckSizeRunAction(item, async () =>
            {
                await ShowThermometerProgress("Transferring File from Server...");

                await LoadRemoteFileContents(item.File)
                    .ContinueWith(async textTask =>
                    {
                        await CancelProgress();

                        var text = textTask.Result;

                        if ( text != null )
                        {
                            await _platformDialogService.ShowAlertConfirm(item.File.name, text,
                                "Edit", "Close", edit =>
                            {
                                if (edit)
                                {
                                    EditFile(item.Path, text);
                                }
                            });
                        }
                    });
            });
        }

        async void OnDeleteClicked(FileBrowserListItem item)
        {
            await _dialogService.Show(string.Format("Delete {0} : Type 'delete' to confirm", item.Name), "", "Delete", "Cancel", async (delete, text) =>
            {
                if (delete)
                {
                    // Any letter case of "delete" is accepted. Empty or other text cancels with a
                    // toast.
                    if (string.IsNullOrEmpty(text) || !text.ToLower().Equals("delete"))
                    {
                        ShowToast("Must enter 'delete' to delete file.");
                    }
                    else
                    {
                        // The list is not refreshed here. The device's directory-changed message
                        // is what reloads the view.
                        await ExecuteTaskSafe(_client.Delete(item.Path, CancellationToken.None), false);
                    }

                }
            });
        }

        async void PreviewFile(FileStorageFile file)
        {
            await ShowThermometerProgress("Transferring File from Server...");

            await LoadRemoteFileContents(file).ContinueWith(async textTask =>
                {
                    await CancelProgress();

                    var text = textTask.Result;

                    if (text != null)
                    {
                        await _platformDialogService.ShowAlertConfirm(file.name, text,
                            "Edit", "Close", edit =>
                            {
                                if (edit)
                                {
                                    EditFile(file.path, text);
                                }
                            });
                        
                    }
                });
        }

        async void EditFile(string path, string contents)
        {
            await _dialogService.Show(path, contents, "Send", "Close", (send, newText) =>
            {
                if (send)
                {
                    // The comparison is ordinal and exact, so a whitespace-only change still
                    // counts as an edit and is sent.
                    if (newText.Equals(contents))
                    {
                        ShowToast("No changes detected");
                    }
                    else
                    {
                        SaveTextToRemoteFile(path, newText);
                    }

                }
            });
        }

        private void OnDirClicked(FileBrowserListItem item)
        {
            NavigateTo(item.Path);
        }

        private void OnRefreshClicked()
        {
            _threadHelper.RunOnMainThread((async () =>
                {
                    if ( !_clientReady )
                    {
                        ShowToast("Client not ready");
                    }
                    else
                    {
                        await GetFiles(_currentPath);
                    }
                }));
        }

        private async void OnBackClicked()
        {
            if ( !CanGoBack )
            {
                return;
            }

            // This is set before any awaited work so CanGoBack reports false right away. It is
            // cleared only after GetFiles finishes.
            _goingBack = true;

            var exists = false;

            var newPath = "";

            // Popped paths that no longer exist are skipped. For example, with the stack holding
            // [/a, /a/b] and /a/b deleted, back goes to /a. An empty stack falls back to the
            // foundation directory.
            while ( !exists )
            {
                if ( _navigationStack.Any() )
                {
                    newPath = _navigationStack.Pop();
                    exists = await CheckExists(newPath);
                }
                else
                {
                    newPath = await GetFoundation();
                    exists = true;
                }
            }

            await GetFiles(newPath).ContinueWith(arg =>
                {
                    lock (_lock)
                    {
                        _goingBack = false;
                    }
                });
        }

        void NavigateTo(string path)
        {
            _threadHelper.RunOnMainThread((async () =>
            {
                // Selecting the folder already shown refreshes it, so the same path is not pushed
                // onto the history.
                if ( (CurrentPath != null && path.Equals(CurrentPath)) )
                {
                    OnRefreshClicked();
                }
                else
                {
                    lock (_lock)
                    {
                        // If the top of the stack already equals the current path, the push is
                        // skipped. This keeps duplicate entries out of the history.
                        if ( _navigationStack.Any() && _navigationStack.Peek() == CurrentPath )
                        {
                        }
                        else
                        {
                            _navigationStack.Push(CurrentPath);
                        }
                    }

                    await GetFiles(path);
                }
            }));
        }

        private async Task GetFiles(string path)
        {
            // Only one listing load runs at a time. A request that arrives while one is running is
            // dropped, not queued.
            lock (_lock)
            {
                if ( _gettingFiles )
                {
                    return;
                }

                _gettingFiles = true;
            }

            await ShowSpinnerProgress("Loading...", "Retrieving files from Rogue device");

            await GetRemoteFiles(path).ContinueWith(fileTask =>
            {
                var files = fileTask.Result;

                // Both sorts are stable, so the result is directories first, and within each group
                // names are in order. For example, [b.txt, a/, c/, a.txt] becomes [a/, c/, a.txt,
                // b.txt].
                files = files.OrderBy(f => f.name).ToList();
                files = files.OrderByDescending(f => f.isDirectory).ToList();

                var items = new ObservableCollection<FileBrowserListItem>();

                foreach ( var f in files )
                {
                    items.Add(new FileBrowserListItem(f));
                }

                Files = items;

                // The watcher task is not awaited. Watching starts in the background while the
                // list updates.
                var watcher = StartWatching(path);

                CurrentPath = path;

                if ( _navigationStack.Any() )
                {
                    LastPath = _navigationStack.Peek();
                    CanGoBack = true;
                    // After navigating in, the watcher on the previous folder is dropped, so only
                    // the shown folder stays watched.
                    StopWatching(LastPath);
                }
                else
                {
                    LastPath = "";
                    CanGoBack = false;
                }
            })
            .ContinueWith(async arg =>
            {
                // This second continuation always runs, even if building the list threw, so the
                // spinner is closed and loads are unblocked again.
                await CancelProgress();

                lock (_lock)
                {
                    _gettingFiles = false;
                }
            });
        }


        private void SaveTextToRemoteFile(string path, string text)
        {
            ShowThermometerProgress("Tranferring File to Server...")
                .ContinueWith(arg =>
                {
                    TransferFile(text, path).ContinueWith(arg2 => CancelProgress());
                });

        }
        private Task<List<FileStorageFile>> GetRemoteFiles(string path)
        {
            return ExecuteTaskSafe(_client.GetFiles(path, CancellationToken.None), new List<FileStorageFile>());
        }

        private Task<string> StartWatching(string path)
        {
            return ExecuteTaskSafe(_client.AddDirectoryWatcher(path, CancellationToken.None, 3), path);


        }

        private Task<bool> StopWatching(string path)
        {
            return ExecuteTaskSafe(_client.RemoveDirectoryWatcher(path, CancellationToken.None), false); 
        }
        private Task<string> LoadRemoteFileContents(FileStorageFile file)
        {
            return Task.Run(() =>
                {
                    int lastProgress = 0;

                    // The buffer is sized from the listed file size. A zero-size file yields an
                    // empty string, not null.
                    var arr = new byte[file.size];

                    var path = Path.Combine(_currentPath, file.path);

                    var task = ExecuteTaskSafe(_client.PullBytes( path, arr, CancellationToken.None, handler: p =>
                    {
                        // The client reports cumulative progress, and the dialog applies
                        // increments. For example, reports of 30 then 75 apply +30 then +45.
                        ApplyProgess(p - lastProgress);
                        lastProgress = p;
                    }), -1L);

                    // -1 is the sentinel returned by ExecuteTaskSafe on failure. Callers treat
                    // null text as "nothing to show".
                    if ( task.Result == -1L )
                    {
                        //error occurred
                        return null;
                    }

                    var text = Encoding.UTF8.GetString(arr, 0, arr.Length);

                    return text;
                });
        }

        private Task<bool> TransferFile(string contents, string path)
        {
            return Task.Run(() =>
                {
                    var textBytes = Encoding.UTF8.GetBytes(contents);
                    int lastProgress = 0;

                    // The write replaces an existing file at the path. Blocking on the result is
                    // what keeps this task from completing before the push ends.
                    ExecuteTaskSafe(_client.PushBytes(textBytes, path, CreationCollisionOption.ReplaceExisting, CancellationToken.None, handler: p =>
                    {
                        ApplyProgess(p - lastProgress);
                        lastProgress = p;
                    }), false);


                    // This always returns true, even when the push fell back to false, so callers
                    // cannot detect a failed upload from it.
                    return true;

                });
        }

        private Task<FileStorageFile> GetFileHandle(string path)
        {
            return ExecuteTaskSafe(_client.GetFileHandle(path, CancellationToken.None), null); 
        }

        private Task<string> GetFoundation()
        {
            return ExecuteTaskSafe(_client.GetFoundationDirectory(CancellationToken.None), "/");
        }

        private Task<string> GetModuleDir()
        {
            return ExecuteTaskSafe(_client.GetModuleDirectory(CancellationToken.None), null);
        }

        private Task<bool> CheckExists(string path)
        {
            return ExecuteTaskSafe(_client.Exists(path, CancellationToken.None), false);
        }

        /// <summary>
        /// The given task has already started. This waits for it on a pool thread and turns known
        /// client failures into toasts plus defaultValue. An exception that HandleException does
        /// not accept is rethrown from Handle.
        /// </summary>
        private Task<T> ExecuteTaskSafe<T>(Task<T> method, T defaultValue)
        {
            return Task.Run(() =>
                {
                    try
                    {
                        return method.Result;
                    }
                    catch ( ClientNotReadyException )
                    {
                        ShowToast("Client not ready");
                    }
                    catch ( AggregateException e )
                    {
                        e.Handle(HandleException);
                    }

                    return defaultValue;
                });


        }

        private bool HandleException(Exception e)
        {
            // Timeouts arrive wrapped, so the inner exception is checked. The outer type of a
            // wrapped timeout is not examined further.
            if ( e.InnerException != null && e.InnerException is TimeoutException )
            {
                ShowToast("The operation timed out.");
                return true;
            }

            if ( e is NoModuleException )
            {
                ShowToast("No module is installed");
                return true;
            }

            if ( e is OutOfSpaceException )
            {
                ShowToast(e.Message);
                return true;
            }

            if ( e is FileStorageException )
            {
                ShowToast(e.Message);
                return true;
            }

            return false;

        }

        private void ShowToast(string text)
        {
            // Notices are dropped while the screen is hidden, so background failures produce no
            // toast off-screen.
            if ( !IsVisbile )
            {
                return;
            }

            _threadHelper.RunOnMainThread(() => _toastService.Notify(text));

        }

        async Task ShowThermometerProgress(string title)
        {
            if ( !IsVisbile )
            {
                return;
            }

            // Any open dialog, such as the spinner, is closed first, so only one progress dialog
            // is shown at a time.
            await CancelProgress();

            _currentProgress = _thermProgress;
            await _currentProgress.ShowDialog(true, title, "Percent Complete:", progressMax: 100);
        }

        async Task ShowSpinnerProgress(string title, string message)
        {
            if ( !IsVisbile )
            {
                return;
            }

            _currentProgress = _spinnerProgress;
            await _currentProgress.ShowDialog(title, message);
        }

        Task ApplyProgess(int delta)
        {
            if ( !IsVisbile )
            {
                return Extensions.CompletedTask;
            }

            return Task.Run(() =>
                {
                    // Increments are applied only while the thermometer is the active dialog. Late
                    // callbacks after a cancel are discarded.
                    if ( _currentProgress == null || _currentProgress != _thermProgress )
                    {
                        return;
                    }

                    _thermProgress.ApplyProgress(delta);
                });
        }

        async Task CancelProgress()
        {
            if ( _currentProgress != null )
            {
                await _currentProgress.Cancel();
                // This is cleared after the cancel completes, so a dialog set by another thread in
                // between would also be discarded.
                _currentProgress = null;
            }
        }

        public Task Initialize()
        {
            IsVisbile = true;
            return Extensions.CompletedTask; ;
        }

        public Task Uninitialize()
        {
            IsVisbile = false;
            // Leaving the screen closes any open progress dialog. Later toasts and dialogs are
            // suppressed by the visibility flag.
            return this.CancelProgress();
        }

        ILogger IBaseViewModel.Logger
        {
            get { return Logger; }
        }

        INavigationService IBaseViewModel.NavigationService
        {
            get { return NavigationService; }
        }
    }
}
