/*
 * Whether a Rogue module is present; NoRogueModule is the zero value.
 */
namespace LANLADOR.AppShell.Kernel.Services.RogueConnectivity.Enums
{
    public enum RogueConnectivityStatus
    {
        NoRogueModule,
        RogueModulePresent
    }
}
