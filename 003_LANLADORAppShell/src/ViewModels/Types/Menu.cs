/*
 * Enumerates menu entries with implicit values counting up from Home = 0; inserting an entry
 * shifts every later value.
 */
namespace LANLADOR.AppShell.ViewModels.Types
{
    public enum Menu
    {
        Home,
        Projects,
        Limits,
        TestSetups,
        ManualMode,
        RemoteMode,
        Referencing,
        Settings,
        Updates,
        Signin,
        SignOut,
        ConnectRogue,
        SwitchEngineMode,
        Sync,
        ToolsAndLimits,
        AppStore,
        About,
        Help,
        Inspection,
        LinkMap,
        OlsOpm,
        Results,
        DisconnectRogue,
        UserPreferences,
        Vfl,
        VflOn,
        /// <summary>
        /// Last entry, so its implicit value is 26.
        /// </summary>
        ChangeOrganization
    }
}
