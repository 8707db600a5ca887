/*
 * Holds the string keys that view models pass to the navigation service to name a target page, as
 * LoginViewModel does with OrganizationPageUrl and ForgotPasswordPage. Each member is a static
 * read-only property that returns a fixed literal.
 */
namespace LANLADOR.AppShell.ViewModels
{
    public class PageKey
    {
        public static string HomePageUrl => "HomePage";

        public static string ProjectListPageUrl => "ProjectListPage";

        public static string ProjectCreateEditPageUrl => "ProjectCreateEditPage";

        public static string LimitListPageUrl => "LimitListPage";

        public static string LimitCreatePageUrl => "LimitCreatePage";

        public static string LimitDetailsPageUrl => "LimitDetailsPage";

        public static string TestSetupsListPageUrl => "TestSetupsListPage";

        public static string TestSetupsCreateFirstPageUrl => "TestSetupsCreateFirstPage";

        public static string TestSetupsCreateSecondPageUrl => "TestSetupsCreateSecondPage";

        public static string TestSetupsDetailPageUrl => "TestSetupsDetailPage";

        public static string LoginPageUrl => "LoginPage";

        /// <summary>
        /// The value is spelled Fibre while the property says Fiber, so any key written by hand
        /// must use the literal, not the property name.
        /// </summary>
        public static string FiberGroupsListPageUrl => "FibreGroupsListPage";

        public static string FiberGroupCreatePageUrl => "FiberGroupCreatePage";

        public static string FiberGroupsResultPageUrl => "FiberGroupsResultPage";

        public static string TestPageUrl => "TestPage";

        public static string OrganizationPageUrl => "OrganizationPage";

        /// <summary>
        /// The key is "SettingsPage2", not the property name minus its suffix.
        /// </summary>
        public static string SettingsPageUrl => "SettingsPage2";

        /// <summary>
        /// Unlike most of the other keys, this value keeps the Url suffix.
        /// </summary>
        public static string ConnectPageUrl => "ConnectPageUrl";

        public static string HelpPageUrl => "HelpPage";

        public static string ExternalComponentListPageUrl => "ExternalComponentListPage";

        /// <summary>
        /// The key, "AlreadyConnected", does not match the property name.
        /// </summary>
        public static string AlreadyPairedPage => "AlreadyConnected";

        public static string InstallerPageURL => "InstallerPage";

        public static string FileBrowserPageURL => "FileBrowser";

        public static string WakeLockPageURL => "WakeLock";

        /// <summary>
        /// Keys may contain spaces and dots, as here and in AppShell2HomePage.
        /// </summary>
        public static string AppShell2MasterDetailPage => "AppShell 2.0";

        public static string AboutPage => "AboutPage";

        public static string AppShell2HomePage => "AppShell 2.0 HomePage";

        public static string WirelessConfigPage => "WirelessConfigPage";

        public static string ManualModePage => "ManualModePage";

        public static string PreferencesPageUrl => "PreferencesPage";

        public static string LoggingSettingsPageUrl => "LoggingSettingsPage";

        public static string NotificationSettingsPageUrl => "NotificationSettingsPage";

        public static string ForgotPasswordPage => "ForgotPasswordPage";
    }
}
