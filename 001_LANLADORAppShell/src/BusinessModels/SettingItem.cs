/*
 * Plain data record for one settings entry: display text, image, target page, automation id and a
 * debug-only flag.
 */
namespace LANLADOR.AppShell.BusinessModels
{
    public class SettingItem
    {
        public string Name { get; set; }
        public string Details { get; set; }
        public string ImagePath { get; set; }
        public string PageUrl { get; set; }
        public string AutomationId { get; set; }
        public bool DebugSetting { get; set; }
    }
}
