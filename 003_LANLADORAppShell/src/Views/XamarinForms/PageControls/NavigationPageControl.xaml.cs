/*
 * Renders a page header bar in one of three layouts: a menu bar, a bar with a back button, or a
 * settings bar. Boolean properties pick the layout by toggling the IsVisible of named XAML
 * elements. Setters write to those elements when values change, so call order matters. Title goes
 * only to the label that matches the back-button mode when it is set. ShowEditButton takes effect
 * only when back-button mode is later switched on.
 */
using System;
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.Foundation.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.PageControls
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class NavigationPageControl : StackLayout
	{
		/// <summary>
		/// Resolved once per type through the service locator, so the locator must be configured
		/// before this control is first used.
		/// </summary>
		private static readonly INavigationService _navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();

		private string title;
		private bool _showEditButton;
		private bool _navgationBarWithBackButton;
		private bool _settingsNavigationBar;

		/// <summary>
		/// Null until back-button mode is switched on; it then points at MoreButtonForEdit.
		/// </summary>
		public Button MoreButtonItem;


		public string Title
		{
			get { return title; }
			set
			{
				// Equal values return early, so no notification is raised and no label is
				// rewritten.
				if (string.Equals(title, value))
					return;

				title = value;
				OnPropertyChanged("Title");
				if (NavgationBarWithBackButton)
				{
					TitleMenuBarWithBackButton.Text = title;
				}
				else
				{
					TitleMenuBar.Text = title;
				}
			}
		}

        public bool ShowEditButton
        {
            get { return _showEditButton; }
            set
            {
                if (_showEditButton == value)
                    return;

                _showEditButton = value;
                OnPropertyChanged("ShowEditButton");
            }
        }

        public bool NavgationBarWithBackButton
        {
            get { return _navgationBarWithBackButton; }
            set
            {
                if (_navgationBarWithBackButton == value)
                    return;

                _navgationBarWithBackButton = value;
                OnPropertyChanged("NavgationBarWithBackButton");
                if (NavgationBarWithBackButton)
                {
                    SettingNavigationBar.IsVisible = false;
                    NavigationWithMenuBar.IsVisible = false;
                    NavigationWithBackBar.IsVisible = true;
                    // ShowEditButton is read only here, so it must be set before this property;
                    // changing it later does not update the button.
                    MoreButtonForEdit.IsVisible = ShowEditButton;
                    MoreButtonItem = MoreButtonForEdit;
                }
                else
                {
                    SettingNavigationBar.IsVisible = false;
                    NavigationWithMenuBar.IsVisible = true;
                    NavigationWithBackBar.IsVisible = false;
                }
            }
        }

        public bool SettingsNavigationBar
        {
            get { return _settingsNavigationBar; }
            set
            {
                if (_settingsNavigationBar == value)
                    return;

                _settingsNavigationBar = value;
                OnPropertyChanged("SettingsNavigationBar");
                // Setting this to false leaves all three bars hidden until
                // NavgationBarWithBackButton changes.
                if (_settingsNavigationBar)
                {
                    SettingNavigationBar.IsVisible = true;
                    NavigationWithMenuBar.IsVisible = false;
                    NavigationWithBackBar.IsVisible = false;
                }
            }
        }

        public NavigationPageControl()
        {
            InitializeComponent();

			// Only iOS keeps the status bar spacer visible.
			if (Device.RuntimePlatform != Device.iOS)
			{
				StatusBarSpacing.IsVisible = false;
			}
        }

        private void SideMenuButton_Clicked(object sender, System.EventArgs e)
        {
            _navigationService.ChangeDrawerState(true);
        }
    }
}
