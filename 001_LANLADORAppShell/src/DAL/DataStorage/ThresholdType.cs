/*
 * Has only a constructor taking an id and a text, and no properties.
 */
using SQLite;

namespace LANLADOR.AppShell.DAL.DataStorage
{
    public class ThresholdType
    {
        public ThresholdType(string Id, string Text) { }
    } 
}
