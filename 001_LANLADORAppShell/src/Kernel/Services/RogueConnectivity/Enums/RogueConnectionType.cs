/*
 * Kinds of connection to a Rogue: none, carrier, base, or never connecting.
 */
namespace LANLADOR.AppShell.Kernel.Services.RogueConnectivity.Enums
{
    public enum RogueConnectionType
    {
        NotConnectedToRogue,
        ConnectedToRogueCarrier,
        ConnectedToRogueBase,
        NeverConnectsToRogue
    }
}
