/*
 * Mirrors the installer service's current context into a sorted list of package items and page
 * state, and turns list and toolbar taps into launch, install, refresh and navigation calls. The
 * constructor builds the commands and page model and applies the service's context once. It then
 * re-applies each context delivered by an InstallerContextChangedMessage. A context with a
 * different package list rebuilds the items; the same list only refreshes item progress, and
 * re-sorts when ForceSort is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace LANLADOR.AppShell.ViewModels
{
	public class InstallerViewModel : BaseViewModel, IInstallerViewModel
	{
		private IInstallerService _installer;
		private bool _settingsActive;
		private string _title;
		private ObservableCollection<InstallerListItem> _items;
		private InstallerPageModel _page;
		private readonly IThreadMarshalService _marshal;
		private readonly IAppLauncherService _launcher;
		private readonly IToastNotificationService _toast;
		private readonly IInstallerProgressNotifier _notifier;
		private ICommand _listItemButtonClickedCommand;
		private ICommand _itemClickedCommand;
		private ICommand _refreshClickedCommand;
		private ICommand _settingsClickedCommand;
		/// <summary>
		/// Last package list received from a context, compared by reference to tell a new list from
		/// a progress update on the same one.
		/// </summary>
		private List<InstallerPackage> _packages;
		/// <summary>
		/// Serializes ItemButtonClicked so that two taps cannot launch or start installing at the
		/// same time.
		/// </summary>
		private readonly object _lock;

		public string Title
		{
			get => _title;
			set
			{
				if (string.Equals(_title, value, StringComparison.Ordinal))
					return;
				_title = value;
				OnPropertyChanged(nameof(Title));

			}
		}

		public bool IsSettingsShortcutActive
		{
			get => _settingsActive;
			set
			{
				if (_settingsActive == value)
					return;
				_settingsActive = value;
				OnPropertyChanged(nameof(IsSettingsShortcutActive));
			}
		}

		public ObservableCollection<InstallerListItem> Updates
		{
			get => _items;
			set
			{
				if (Equals(Updates, value)) 
					return;
				_items = value;
				OnPropertyChanged(nameof(Updates));
			}
		}

		public InstallerPageModel Page
		{
			get => _page;
			set
			{
				if (Equals(_page, value))
					return;
				_page = value;
				OnPropertyChanged(nameof(Page));
			}
		}

		public InstallerViewModel(ILogger logger, IInstallerService installer, IMessenger messenger, IThreadMarshalService marshal, IAppLauncherService launcher, INavigationService navService, IToastNotificationService toast, IInstallerProgressNotifier notifier) 
			: base(logger, navService)
		{
			_marshal = marshal;
			_launcher = launcher;
			_toast = toast;
			_installer = installer;
			_notifier = notifier;
			_lock = new object();
			SettingsClickedCommand = new Command(SettingsClicked);
			ListItemButtonClickedCommand = new Command<InstallerListItem>(ItemButtonClicked);
			ItemClickedCommand = new Command<InstallerListItem>(ListItemCliked);
			

			RefreshClickedCommand = new Command(RefreshClicked);
			Page = new InstallerPageModel();
			// Page is created before this call because UpdateFromContext ends by updating it.
			UpdateFromContext(_installer.GetContext());

			messenger.Register<InstallerContextChangedMessage>(this, m =>
			{
				UpdateFromContext(m.Context);
			});
		}

		

		private void UpdateFromContext(InstallerContext context)
		{
			var sort = context.ForceSort;
			// Uses reference comparison, so a list whose contents changed but which is the same
			// object takes the progress-only branch below.
			if (_packages == null || _packages != context.Packages)
			{
				_packages = context.Packages;
				SortPackages();
				
			}
			else
			{
				foreach (var update in Updates)
				{
					update.UpdateProgress();
				}

				if (sort)
				{
					SortPackages();
				}
			}

			// The second argument is true when there are no packages, including when the context
			// supplied none.
			Page.UpdatePage(context, _packages == null || _packages.Count == 0);
			
		}

		public ICommand ListItemButtonClickedCommand
		{
			get => _listItemButtonClickedCommand;
			set
			{
				if (Equals(_listItemButtonClickedCommand, value))
					return;
				_listItemButtonClickedCommand = value;
				OnPropertyChanged(nameof(ListItemButtonClickedCommand));
			}
		}

		public ICommand ItemClickedCommand
		{
			get => _itemClickedCommand;
			set
			{
				if (Equals(_itemClickedCommand, value))
					return;
				_itemClickedCommand = value;
				OnPropertyChanged(nameof(ItemClickedCommand));
			}
		}

		public ICommand RefreshClickedCommand
		{
			get => _refreshClickedCommand;
			set
			{
				if (Equals(_refreshClickedCommand, value))
					return;
				_refreshClickedCommand = value;
				OnPropertyChanged(nameof(RefreshClickedCommand));
			}
		}

		public ICommand SettingsClickedCommand
		{
			get => _settingsClickedCommand;

			set
			{
				if (Equals(_settingsClickedCommand, value))
					return;
				_settingsClickedCommand = value;
				OnPropertyChanged(nameof(SettingsClickedCommand));
			}
		}

		/// <summary>
		/// OrderBy is stable, so the last key wins and the earlier keys break ties. Items are
		/// ordered by Installed (not installed first), then by New, then by Name. For example, Zeta
		/// and Alpha, both not installed and equal on New, come out as Alpha, Zeta, ahead of any
		/// installed package.
		/// </summary>
		private void SortPackages()
		{
			var sorted = _packages.OrderBy(p => p.Name).ToList();
			sorted = sorted.OrderBy(p => p.New).ToList();
			sorted = sorted.OrderBy(p => p.Installed).ToList();
			// A new collection of newly built items replaces Updates, so bound views get one
			// property change instead of per-item events.
			var collection = new ObservableCollection<InstallerListItem>();
			foreach (var p in sorted)
				collection.Add(new InstallerListItem(p, _launcher, Logger));
			Updates = collection;
		}

		private void SettingsClicked()
		{
			NavigationService.NavigateTo(PageKey.SettingsPageUrl, true);
		}

		private void RefreshClicked()
		{
			_installer.Refresh();
		}

		/// <summary>
		/// Runs on the UI thread. The tapped item toggles, and every other item is set to
		/// ShowFullDescription true and then toggled, so it ends in whatever state
		/// ToggleDescription gives from true.
		/// </summary>
		private void ListItemCliked(InstallerListItem item)
		{
			_marshal.RunOnUIThread(() =>
			{
				item.ToggleDescription();
				foreach (var i in Updates)
				{
					if (i == item)
						continue;
					i.ShowFullDescription = true;
					i.ToggleDescription();
				}
			});
		}

		private void ItemButtonClicked(InstallerListItem item)
		{
			lock (_lock)
			{
				// Installed packages are launched by name, and a launch failure is shown as a
				// toast instead of propagating.
				if (item.Package.Installed)
				{
					try
					{
						_launcher.LaunchApplication(item.Package.Name);
					}
					catch (Exception exc)
					{
						_toast.Notify(exc.Message);
					}
				}
				else
				{
					if (item.Installing)
						return;

					// The package is marked as installing before the install starts, still inside
					// the lock. No cancellation token is passed, so the install cannot be
					// cancelled from here.
					item.Package.Installing = true;
					_installer.InstallPackage(item.Package, CancellationToken.None);
				}
			}
		}

		

		/// <summary>
		/// No setup or teardown is needed, so both lifecycle calls return an already completed
		/// task.
		/// </summary>
		public Task Initialize()
		{
			return Extensions.CompletedTask;
		}

		public Task Uninitialize()
		{
			return Extensions.CompletedTask;
		}
		ILogger IBaseViewModel.Logger => Logger;

		INavigationService IBaseViewModel.NavigationService => NavigationService;
	}
}
