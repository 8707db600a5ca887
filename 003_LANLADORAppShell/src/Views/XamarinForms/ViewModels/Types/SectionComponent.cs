/*
 * Data holder for one menu section, made of a numeric index, automation id, title and observable
 * list of menu items.
 */
using System;

using LANLADOR.AppShell.DAL.DataStorage;

namespace LANLADOR.AppShell.Views.XamarinForms.ViewModels.Types
{
    public class SectionComponent
    {
        public Int32 Index {get;set;}

        public String AutomationId { get; set; }

        public String Title { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<MenuItem> Items { get; set; }
    }
}
