/*
 * Stores the UI setting list given at construction; the same list instance is exposed, so later
 * changes to it show through.
 */
using System.Collections.Generic;
using LANLADOR.AppShell.BusinessModels;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.Services
{
    /// <summary>
    /// Holds the UI setting items
    /// </summary>
    public class SettingsService : ISettingsService
    {
        public List<SettingItem> SettingItems { get; private set; } 

        public SettingsService(List<SettingItem> uiSettings)
        {
            SettingItems = uiSettings;
        }
    }
}
