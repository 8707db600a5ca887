/*
 * Holds one menu entry: its name, image path, command to invoke and automation id.
 */
using System.Windows.Input;

namespace LANLADOR.AppShell.DAL.DataStorage
{
    public class MenuItem
    {
        public string Name { get; set; }
        public string ImagePath { get; set; }
        public ICommand Command { get; set; }
        public string AutomationId { get; set; }

    }
}
