/*
 * Presents the Bluetooth devices already paired with this one so the user can pick one to connect
 * to. OnActivated, which Initialize calls, fills in the directions text, a header capped at 44
 * characters, the list of paired devices whose names pass the serial number check, and a footer
 * showing the first of them. Writing a PairedItemView to SelectedItem navigates back and sends a
 * ConnectToPairedDeviceMessage carrying that item's name. PairedItemView is a small bindable
 * wrapper around one device name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using LANLADOR.RoguePlatform.CoreServices;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;
using LANLADOR.AppShell.Views.XamarinForms.Messages;

namespace LANLADOR.AppShell.ViewModels
{
    public class AlreadyPairedViewModel : BaseViewModel, IAlreadyPairedViewModel
    {
        /// <summary>
        /// Longest header the view gets; longer text is cut so that the kept part plus the
        /// three-dot suffix is exactly this long.
        /// </summary>
        private const int MAX_HEADER_TEXT_LENGTH = 44;

        readonly IDeviceInfoService _deviceInfo;
        private readonly ILocalizeService<Translations> _localize;
        readonly IBluetoothUtility _bluetoothUtility;
        readonly IMessenger _messenger;

        private string _unitHeaderText;
        private string _unitFooterText;
        private string _imageSource;
        private string _userMessage;
        private ObservableCollection<PairedItemView> _pairedItems;

        public AlreadyPairedViewModel(IDeviceInfoService deviceInfo, ILocalizeService<Translations> localize, IBluetoothUtility bluetoothUtility, IMessenger messenger, INavigationService navigation, ILogger logger):base(logger, navigation)
        {
            _deviceInfo = deviceInfo;
            _localize = localize;
            _bluetoothUtility = bluetoothUtility;
            _messenger = messenger;

            // Set once here; no other code in this class changes the image.
            ImageSource = "bluetooth_name.png";
        }

        public void OnActivated()
        {            
            // Both texts come from localized format strings with this device's own Bluetooth name
            // filled in.
            UserMessage = string.Format(_localize.GetString("Already_Paired_Directions"), _deviceInfo.BluetoothName);
            string unitName = string.Format(_localize.GetString("Paired_Waiting_Text"), _deviceInfo.BluetoothName);
            // Example: a 50-character formatted text becomes its first 41 characters plus "...",
            // 44 in all; text of 44 or fewer characters is kept whole.
            if (unitName.Length > MAX_HEADER_TEXT_LENGTH)
            {
                unitName = unitName.Substring(0, MAX_HEADER_TEXT_LENGTH - 3) + "...";
            }
            UnitHeaderText = unitName;
            // Rebuilt from the Bluetooth utility on each activation, so the list reflects the
            // pairings at that moment.
            PairedItems = GetPairedItems();
            // With no qualifying device the footer keeps whatever value it already had.
            if (PairedItems.Count > 0)
            {
                UnitFooterText = PairedItems[0].Name;
            }
            // The setters stay silent when a value is unchanged, so these explicit notifications
            // make the view refresh all four bindings on every activation.
            OnPropertyChanged("UserMessage");
            OnPropertyChanged("PairedItems");
            OnPropertyChanged("UnitHeaderText");
            OnPropertyChanged("UnitFooterText");
        }

        public string UnitHeaderText
        {
            get
            {
                return _unitHeaderText;
            }
            set
            {
                // Ordinal comparison skips notification only for an identical string, including
                // two nulls.
                if (string.Equals(_unitHeaderText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _unitHeaderText = value;
                OnPropertyChanged();
            }
        }
        public string UnitFooterText
        {
            get
            {
                return _unitFooterText;
            }
            set
            {
                if (string.Equals(_unitFooterText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _unitFooterText = value;
                OnPropertyChanged();
            }
        }
        public string ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                if (string.Equals(_imageSource, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _imageSource = value;
                OnPropertyChanged();
            }
        }
        public string UserMessage
        {
            get
            {
                return _userMessage;
            }
            set
            {
                if (string.Equals(_userMessage, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _userMessage = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// If the selected item is a non-null PairedItemView value, sends a message with the item's name and goes back to the previous page.
        /// </summary>
        public PairedItemView SelectedItem
        {
            // Write-only: the view pushes the tapped item in, and nothing reads it back.
            set
            {
                if (value != null)
                {
                    Logger.Information("Selected item name is "+value.Name);
                    // Navigation back is requested before the connect message is sent.
                    NavigationService.GoBack(true);
                    _messenger.Send(new ConnectToPairedDeviceMessage(value.Name));
                }
            }
        }
        public ObservableCollection<PairedItemView> PairedItems
        {
            get
            {
                return _pairedItems;
            }
            set
            {
                if (Equals(_pairedItems, value))
                {
                    return;
                }

                _pairedItems = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<PairedItemView> GetPairedItems()
        {
            // Only devices whose name is a valid serial number are kept; every other paired device
            // is left out of the list.
            List<IBluetoothDevice> _items = _bluetoothUtility.PairedDevices;

            ObservableCollection<PairedItemView> _observableItems = new ObservableCollection<PairedItemView>();

            foreach (IBluetoothDevice _item in _items)
            {
                if (SerialNumberUtility.IsValidSerialNumber(_item.Name))
                {
                    _observableItems.Add(new PairedItemView { Name = _item.Name });
                }
            }

            return _observableItems;
        }

        #region IBaseViewModel

        /// <summary>
        /// Initialization runs synchronously; the returned task is already complete.
        /// </summary>
        public Task Initialize()
        {
            OnActivated();
            return Extensions.CompletedTask;
        }

        public Task Uninitialize()
        {
            return Extensions.CompletedTask;
        }
        
        #endregion
    }
    public class PairedItemView : BaseViewModel
    {
        private string _name;

        /// <summary>
        /// Resolves its base dependencies from the global service locator, so the locator must be
        /// set up before GetPairedItems creates any item.
        /// </summary>
        public PairedItemView() : base(ServiceLocator.Current.GetInstance<ILogger>(), ServiceLocator.Current.GetInstance<INavigationService>())
        {
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (string.Equals(_name, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                OnPropertyChanged();
            }
        }
    }

}
