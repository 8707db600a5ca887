/*
 * Contract for a view model that keeps an observable collection of components, adds and removes
 * them by string id, and exposes separator visibility and color.
 */
using System;
using System.Collections.ObjectModel;
using LANLADOR.Components.UI.AppShell.Layouts.Models;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IAboutComponentViewModel
    {
        ObservableCollection<Component> Components { get; set; }

        /// <summary>
        /// Returns a string rather than void, so callers get a value back for each component they
        /// add.
        /// </summary>
        string AddComponent(string componentId, Type componentType, object componentViewmodelObject);

        void RemoveComponent(string componentId);

        bool IsSeparatorVisible { get; set; }

        Color SeparatorColor { get; set; }
    }
}
