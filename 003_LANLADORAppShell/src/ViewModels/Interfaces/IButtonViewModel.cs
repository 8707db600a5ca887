/*
 * Contract for a menu button's data; OnTapped receives the button's own view model, so a handler
 * can read its Message and title.
 */
using System;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IButtonViewModel
    {
        string MenuImage { get; set; }

        string MenuTitle { get; set; }

        object Message { get; set; }

        Action<IButtonViewModel> OnTapped { get; set; }
    }
}
