/*
 * Contract exposing a getter-only list of SettingItem objects.
 */
using System.Collections.Generic;
using LANLADOR.AppShell.BusinessModels;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface ISettingsService
    {
        List<SettingItem> SettingItems { get; }
    }
}
