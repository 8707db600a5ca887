/*
 * Declares a type with no members, so an instance carries no data beyond its type.
 */
namespace LANLADOR.Components.UI.AppShell.Framework.Message
{
	public class MenuMessage
	{
    }
}
