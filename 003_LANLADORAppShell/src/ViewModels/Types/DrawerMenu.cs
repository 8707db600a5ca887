/*
 * Plain data holder for one drawer entry: its Menu identifier, display name and icon.
 */
namespace LANLADOR.AppShell.ViewModels.Types
{
    public class DrawerMenu
	{
		public Menu MenuId { get; set; }
		public string MenuName { get; set; }
		public string MenuIcon { get; set; }
	}
}
