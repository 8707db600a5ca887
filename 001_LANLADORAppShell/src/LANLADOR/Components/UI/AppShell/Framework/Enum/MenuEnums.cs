/*
 * Enums classifying a menu item's action (navigation, message or both) and its kind (button,
 * section, separator).
 */
namespace LANLADOR.Components.UI.AppShell.Framework.Enum
{
    public enum MenuItemActionType
    {
        Navigation = 0,
        Message = 1,
        Both = 2
    }

    public enum MenuType
    {
        Button = 0,
        Section = 1,
        Separator = 2
    }
}
