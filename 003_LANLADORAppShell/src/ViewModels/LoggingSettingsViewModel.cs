/*
 * Lets the user adjust file logging: the level, the maximum number of log files and the maximum
 * file size. Each change is written to the backing field, the matching ApplicationConstants value
 * and the file log writer, and the writer then reapplies its settings. The writer is looked up in
 * the IoC container at construction; without one, an error is logged and neither the level list
 * nor the limits are set up. Initialize later reloads the selection and limits from
 * ApplicationConstants.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Kernel.BusinessModels;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using INavigationService = LANLADOR.AppShell.Services.Interfaces.INavigationService;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Settings.Abstractions;

namespace LANLADOR.AppShell.ViewModels
{
    public class LoggingSettingsViewModel : BaseViewModel, IBaseViewModel
    {
        #region Member Vairables

        private readonly ISettings _settings;
        private readonly IMessenger _messenger;
        private readonly IFileLogWriterSync _logWriter;

        /// <summary>
        /// Used only in the constructor to find out whether a file log writer is available.
        /// </summary>
        private readonly IAtlasIoc _ioc;

        private ObservableCollection<LogLevelItem> _loggingLevelItems;
        private LogLevelItem _selectedLogLevelItem;

        private long _maxLogFileSize;
        private int _maxLogFiles;

        #endregion

        #region Properties

        public ObservableCollection<LogLevelItem> LoggingLevelItems
        {
            get { return _loggingLevelItems; }
            set
            {
                if (Equals(_loggingLevelItems, value)) return;

                _loggingLevelItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Specifies the ISettings object we want to use for persistance throughout this view model
        /// </summary>
        /// <param name="messenger"></param>
        /// <param name="logger"></param>
        /// <param name="settings"></param>
        /// <param name="navigationService"></param>
        /// <param name="ioc"> </param>
        public LoggingSettingsViewModel(
            IMessenger messenger,
            ILogger logger,
            ISettings settings,
            INavigationService navigationService,
            IAtlasIoc ioc
            
            ) : base(logger, navigationService)
        {
            _messenger = messenger;
            _settings = settings;

            _ioc = ioc;

            // The writer is resolved only when the container reports it registered; otherwise
            // _logWriter stays null.
            if (_ioc.IsRegistered<IFileLogWriterSync>())
            {
                _logWriter = _ioc.GetInstance<IFileLogWriterSync>();

                // Fills the level list first so the selection can be made against it.
                InitLoggingLevels();
                // Setting these through the properties copies the writer's current limits into
                // ApplicationConstants and calls ApplySettings.
                MaxLogFiles = _logWriter.CurrentMaxLogFiles;
                MaxLogFileSize = _logWriter.CurrentMaxLogSize;
            }
            else
            {
                Logger.Error($"No logger file writer has been specified in {GetType()}");
            }
        }

        /// <summary>
        /// Specifies the selected log level
        /// </summary>
        public LogLevelItem SelectedLogLevelItem
        {
            get { return _selectedLogLevelItem; }
            set
            {
                if (Equals(_selectedLogLevelItem, value)) return;

                _selectedLogLevelItem = value;
                // A null value only clears the selection; the writer still reapplies its existing
                // settings.
                if (_selectedLogLevelItem != null)
                {
                    // The level is stored globally as its integer value, which Initialize later
                    // uses as a list index.
                    ApplicationConstants.LogLevelCurrent = (int)_selectedLogLevelItem.LogLevelValue;
                    _logWriter.CurrentLogLevel = _selectedLogLevelItem.LogLevelValue;
                }
                
                _logWriter.ApplySettings();

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Specifies the MAX log file size
        /// </summary>
        public long MaxLogFileSize
        {
            get {  return  _maxLogFileSize;  }
            set
            { 
                if (_maxLogFileSize == value) return;
                // The chained assignment writes the same value to the field, the global setting
                // and the writer itself before the writer reapplies its settings.
                _maxLogFileSize = ApplicationConstants.MaxLogFileSizeCurrent = _logWriter.CurrentMaxLogSize = value;

                _logWriter.ApplySettings();

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Specifies the MAX log files to have
        /// </summary>
        public int MaxLogFiles
        {
            get { return _maxLogFiles; }
            set
            {
                // Same three-way write as MaxLogFileSize; an unchanged count does nothing.
                if (_maxLogFiles == value) return;
                _maxLogFiles = ApplicationConstants.MaxLogFilesCurrent = _logWriter.CurrentMaxLogFiles = value;

                _logWriter.ApplySettings();

                OnPropertyChanged();
            }
        }
        #endregion


        #region Private Methods

        private void InitLoggingLevels()
        {
            var items = new ObservableCollection<LogLevelItem>();

            // Items are added in order from Trace to Off; Initialize relies on each item's
            // position matching the integer value of its LogLevel.
            items.Add(new LogLevelItem() { LogLevelDisplay = Translations.LogLevelTrace, LogLevelValue = LogLevel.Trace });
            items.Add(new LogLevelItem() { LogLevelDisplay = Translations.LogLevelDebug, LogLevelValue = LogLevel.Debug });
            items.Add(new LogLevelItem() { LogLevelDisplay = Translations.LogLevelInfo, LogLevelValue = LogLevel.Info });
            items.Add(new LogLevelItem() { LogLevelDisplay = Translations.LogLevelWarn, LogLevelValue = LogLevel.Warn });
            items.Add(new LogLevelItem() { LogLevelDisplay = Translations.LogLevelError, LogLevelValue = LogLevel.Error });
            items.Add(new LogLevelItem() { LogLevelDisplay = Translations.LogLevelFatal, LogLevelValue = LogLevel.Fatal });
            items.Add(new LogLevelItem() { LogLevelDisplay = Translations.LogLevelOff, LogLevelValue = LogLevel.Off });

            LoggingLevelItems = items;

            // When a matching item is found, assigning it through the setter also pushes that
            // level back to the writer and ApplicationConstants.
            SelectedLogLevelItem = LogLevelItem.FindItem(_logWriter.CurrentLogLevel, LoggingLevelItems);
        }

        #endregion

        #region IBaseViewModel

        public System.Threading.Tasks.Task Initialize()
        {
            // Example: a stored value of 2 selects the third item, Info.
            var index = ApplicationConstants.LogLevelCurrent;
            // When LoggingLevelItems is null the lifted comparison is false and the selection is
            // left alone.
            if (index <= LoggingLevelItems?.Count)
            {

                SelectedLogLevelItem = LoggingLevelItems[index];

            }

            // Limits are restored only when a writer exists, since the property setters write to
            // it.
            if (_logWriter != null)
            {
                MaxLogFiles = ApplicationConstants.MaxLogFilesCurrent;
                MaxLogFileSize = ApplicationConstants.MaxLogFileSizeCurrent;
            }

            return Extensions.CompletedTask;
        }

        public System.Threading.Tasks.Task Uninitialize()
        {
            return Extensions.CompletedTask;
        }
        
        #endregion
    }
}
