/*
 * Wires up the app shell's dependency container and builds its screens in stages that share state
 * through this helper's properties. OnInitPrebootstrap must run first, because it assigns the Ioc
 * that every later stage reads. OnCreateCrossPlatformBootstrapper or OnDefineApplicationConstants
 * then creates a Bootstrapper. OnBuildDrawerMenu creates the menu collection that
 * OnBuildHomeScreen hands to that bootstrapper. Later stages resolve the installer, the
 * module-listening and the about-page view models from the container and configure them.
 */
using CommonServiceLocator;

using GalaSoft.MvvmLight.Messaging;
using Plugin.Connectivity;

using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.AppShell.ViewModels;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Services;
using LANLADOR.Components.UI.AppShell.Framework.Models;
using LANLADOR.Components.UI.AppShell.Views;
using LANLADOR.AppShell.Kernel.Services.RogueConnectivity;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using System.Collections.ObjectModel;
using LANLADOR.Foundation.Common;
using LANLADOR.AppShell.DAL.DataStorage;
using Xamarin.Forms;
using System.Collections.Generic;

namespace LANLADOR.AppShell.Views.XamarinForms
{
    public class AppShellBootstrappingHelper
    {
        // Utilities
        public IAtlasIoc Ioc { get; set; }

        /// <summary>
        /// Starts out null; OnBuildHomeScreen and OnBuildSettingsPage dereference it, so one of the
        /// two creating methods must run before them.
        /// </summary>
        public Bootstrapper AppShellXamarinFormsBootstrapper { get; set; } = null;

        /// <summary>
        /// Assigned a new empty collection by OnBuildDrawerMenu, and passed by OnBuildHomeScreen to
        /// the home view model registration.
        /// </summary>
        public ObservableCollection<LANLADOR.AppShell.DAL.DataStorage.MenuItem> AppSpecificMenuItems {get; set;}

        public IAppShell2DrawerPageViewModel DrawerPageViewModel { get; set; } = null;


        public IAppShell2HomePageViewModel HomePageViewModel { get; set; } = null;

        public NavigationService NavigationService { get; set; } = null;

		public IAboutPageViewModel AboutPageViewModel { get; set; } = null;

		public ObservableCollection<RogueCarrierInformation> RogueSoftwareAboutPageItems { get; set; } = null;

		#region AppShell2 boostrapper modules

		public virtual void OnInitPrebootstrap()
		{
			// Every resolve in the later stages goes through this instance, so those stages fail
			// with a null reference until this method has run.
			Ioc = AtlasIoc.Default;
			Ioc.Reset();

			Ioc.Register<IAtlasIoc>(() => Ioc);
			// Points CommonServiceLocator's ServiceLocator.Current at the same container, so code
			// that resolves through ServiceLocator sees these registrations.
			ServiceLocator.SetLocatorProvider(() => Ioc);
			Ioc.Register<IMessenger>(() => GalaSoft.MvvmLight.Messaging.Messenger.Default);
		}

		public void OnCreateCrossPlatformBootstrapper()
		{
			AppShellXamarinFormsBootstrapper = new Bootstrapper(Ioc);
			AppShellXamarinFormsBootstrapper.RegisterNavigationService();
			// The "as" cast leaves NavigationService null if the registered INavigationService is
			// not this concrete class.
			NavigationService = Ioc.GetInstance<INavigationService>() as NavigationService;
		}

		public void OnDefineApplicationConstants()
		{
			// Replaces any bootstrapper assigned earlier with a new one over the same container.
			// Later stages use whichever instance was assigned last.
			AppShellXamarinFormsBootstrapper = new Bootstrapper(Ioc);
			AppShellXamarinFormsBootstrapper.DefineApplicationConstants();
		}

		public void OnBuildDrawerMenu()
		{
			DrawerPageViewModel = Ioc.GetInstance<IAppShell2DrawerPageViewModel>();
			// This collection must exist before OnBuildHomeScreen, which passes it on. Calling
			// this method again swaps in a fresh empty collection.
			AppSpecificMenuItems = new ObservableCollection<LANLADOR.AppShell.DAL.DataStorage.MenuItem>();
		}

		public void DrawDrawerMenu()
		{
			// Needs OnBuildDrawerMenu to have run first, otherwise DrawerPageViewModel is still
			// null.
			DrawerPageViewModel.InvokeMenuCreate();
		}

		public void OnBuildHomeScreen()
		{
			AppShellXamarinFormsBootstrapper.RegisterHomeViewModel(AppSpecificMenuItems);
			HomePageViewModel = Ioc.GetInstance<IAppShell2HomePageViewModel>();
		}

		public void OnBuildSettingsPage()
		{
			AppShellXamarinFormsBootstrapper.RegisterDefaultSettings();
		}

        /// <summary>
        /// Initializes the installer
        /// </summary>
		public void OnConfigureRogueSoftwareUpdates()
		{
			//Ensure storage has been created and that any requisite members are in place
			Ioc.GetInstance<IBackgroundInstaller>().Start();
            // Picks the installer types below. Foundation gets ONEUBASE and APPLICATION, and
            // anything else gets CARRIER plus a type built by InstallerType.Create.
            bool isFoundation = Ioc.GetInstance<IConfigurationService>().IsFoundation;

			//Init and begin the install service
			var installerService = Ioc.GetInstance<IInstallerService>();
			installerService.NotificationsEnabled = true;

            // The list always holds two entries, chosen per slot by the same isFoundation flag.
            installerService.Start(new List<InstallerType> { (isFoundation ? InstallerType.ONEUBASE: InstallerType.CARRIER), (isFoundation ? InstallerType.APPLICATION : InstallerType.Create(new string[] { "" })) });

            var viewModel = Ioc.GetInstance<IInstallerViewModel>();
			viewModel.Title = "LANLADOR Store";
		}

		public void OnConfigureRogueModules()
		{
			//Register any module addins if any
			var moduleInterfacesToListenFor = new[] {"IOLTS", "ISaturn"};
			var rogueConnectivityStateService = Ioc.GetInstance<IRogueConnectivityStateService>();
			// The service receives the two interface names in the array above.
			rogueConnectivityStateService.ListenForModuleInterfaces(moduleInterfacesToListenFor);
		}

		public void OnBuildAboutScreen()
		{
			var rogueCarrierControlViewModel = Ioc.GetInstance<IRogueCarrierControlViewModel>();
			// The collection assigned here is the same instance stored in
			// RogueSoftwareAboutPageItems, so changes to it are visible through both.
			rogueCarrierControlViewModel.RogueCarrierInformationCollection = LoadAboutScreenItems();
		}

		protected ObservableCollection<RogueCarrierInformation> LoadAboutScreenItems()
		{
			AboutPageViewModel = Ioc.GetInstance<IAboutPageViewModel>();

			// Only wraps the view list in a command. The views are built and assigned each time
			// the command executes, not when this method runs.
			AboutPageViewModel.SetupViewsCommand = new Command(() =>
			{
				var views = new ObservableCollection<View>();

				// With DisableRogue true the page gets four views. With it false the developer and
				// carrier controls are added in between, giving six views in this order.
				bool showCarrierControl = !ApplicationConstants.DisableRogue;
				views.Add(new AboutControlView());
                views.Add(new MitetoAddressView());
                if (showCarrierControl)
				    views.Add(new DeveloperModeView());
				if (showCarrierControl)
					views.Add(new RogueCarrierControlView());
				views.Add(new CompanyInfoView());
				views.Add(new OpenSourceLicenseView());

				AboutPageViewModel.Views = views;
			});

			// Ten entries, each with only its translated Label set here.
			var items = new ObservableCollection<RogueCarrierInformation>();
			items.Add(new RogueCarrierInformation { Label = Translations.SerialNumberLabel });
			items.Add(new RogueCarrierInformation { Label = Translations.LauncherLabel });
			items.Add(new RogueCarrierInformation { Label = Translations.DataStorageServiceLabel });
			items.Add(new RogueCarrierInformation { Label = Translations.PowerManagerServiceLabel });
			items.Add(new RogueCarrierInformation { Label = Translations.PowerManagerFirmwareLabel });
			items.Add(new RogueCarrierInformation { Label = Translations.MpoSwitchServiceLabel });
			items.Add(new RogueCarrierInformation { Label = Translations.BluetoothPairingVersionLabel } );
			items.Add(new RogueCarrierInformation { Label = Translations.RogueModuleLabel } );
			items.Add(new RogueCarrierInformation { Label = Translations.ModelLabel } );
			items.Add(new RogueCarrierInformation { Label = Translations.HardwareVersionLabel });

			RogueSoftwareAboutPageItems = items;

			return RogueSoftwareAboutPageItems;
		}
		#endregion
    }
}
