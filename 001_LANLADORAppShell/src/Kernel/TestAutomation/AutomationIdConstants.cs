/*
 * Fixed automation ids for UI elements: each home screen tile gets a path under appshell/home, and
 * two settings screens get paths under settings, so that UI tests can find them by a stable
 * string.
 */
namespace LANLADOR.AppShell.Kernel.TestAutomation
{
    public static class AutomationIdConstants
    {
        public const string HomeScreenProjectTile = "appshell/home/project-tile";
        public const string HomeScreenTestSetupsTile = "appshell/home/test-setups-tile";
        public const string HomeScreenLimitsTile = "appshell/home/limits-tile";
        /// <summary>
        /// The link map tile id uses otdr-linkmap, so the string does not match the constant's name
        /// exactly.
        /// </summary>
        public const string HomeScreenLinkMapTile = "appshell/home/otdr-linkmap-tile";
        public const string HomeScreenOpmOlsTile = "appshell/home/opm-ols-tile";
        public const string HomeScreenInspectionTile = "appshell/home/inspection-tile";
        public const string HomeScreenVflTile = "appshell/home/vfl-tile";
        public const string HomeScreenResultsTile = "appshell/home/results-tile";
        public const string HomeScreenRemoteModeTile = "appshell/home/remote-mode-tile";
        public const string HomeScreenReferencingTile = "appshell/home/referencing-tile";
        public const string HomeScreenSettingsTile = "appshell/home/settings-tile";
        public const string HomeScreenAboutTile = "appshell/home/about-tile";
        public const string HomeScreenHelpTile = "appshell/home/help-tile";
        public const string HomeScreenSyncTile = "appshell/home/sync-tile";
        /// <summary>
        /// Sign-in and sign-out tiles have separate ids.
        /// </summary>
        public const string HomeScreenSignInTile = "appshell/home/signin-tile";
        public const string HomeScreenSignOutTile = "appshell/home/signout-tile";
        public const string HomeScreenAppStoreTile = "appshell/home/appstore-tile";
        /// <summary>
        /// Settings ids use the settings prefix and a -screen suffix, instead of the appshell/home
        /// prefix and the -tile suffix.
        /// </summary>
        public const string SettingsPreferences = "settings/preferences-screen";
        public const string SettingsAbout = "settings/about-screen";
    }
}
