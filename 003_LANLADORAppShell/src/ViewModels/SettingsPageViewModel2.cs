/*
 * Builds the settings list by wrapping each item of the settings service in a
 * SettingItemViewModel2, with debug items filtered by a tap counter. Each load replaces
 * SettingItems with a new collection, which raises PropertyChanged, rather than editing the
 * existing one.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// The settings list: one row per item of the settings service. Debug settings are listed
    /// only after the hidden toolbar button (DebugClicked) has been tapped five times.
    /// </summary>
    public class SettingsPageViewModel2 : BaseViewModel, IBaseViewModel
    {
        private const int DebugClicksToShow = 5;

        private readonly ISettingsService _settingsService;
        private ObservableCollection<SettingItemViewModel2> _settingItems;
        private int _debugClicks;

        public SettingsPageViewModel2(ILogger logger, INavigationService navigationService, ISettingsService settingsService)
            : base(logger, navigationService)
        {
            _settingsService = settingsService;
            DebugClicked = new Command(OnDebugClicked);
            // Loaded here as well as in Initialize, so SettingItems is populated even before
            // Initialize is called.
            LoadItems();
        }

        public ObservableCollection<SettingItemViewModel2> SettingItems
        {
            get { return _settingItems; }
            set
            {
                if (Equals(_settingItems, value))
                    return;
                _settingItems = value;
                OnPropertyChanged();
            }
        }

        public ICommand DebugClicked { get; }

        public bool ShowDebugSettings => _debugClicks >= DebugClicksToShow;

        public Task Initialize()
        {
            // Resetting the counter on every Initialize hides the debug settings again each time
            // the page is initialized.
            _debugClicks = 0;
            LoadItems();
            return Task.CompletedTask;
        }

        public Task Uninitialize()
        {
            return Task.CompletedTask;
        }

        private void OnDebugClicked()
        {
            // Once the threshold is reached, further taps do nothing: taps 1 to 4 only count, tap
            // 5 reloads with debug items included, and tap 6 and later return here.
            if (ShowDebugSettings)
                return;
            _debugClicks++;
            if (ShowDebugSettings)
                LoadItems();
        }

        private void LoadItems()
        {
            // Non-debug items always pass; debug items pass only while ShowDebugSettings is true.
            var items = _settingsService.SettingItems
                .Where(item => !item.DebugSetting || ShowDebugSettings)
                .Select(item => new SettingItemViewModel2(item, NavigationService));
            SettingItems = new ObservableCollection<SettingItemViewModel2>(items);
        }
    }
}
