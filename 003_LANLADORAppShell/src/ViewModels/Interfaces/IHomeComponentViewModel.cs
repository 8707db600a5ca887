/*
 * Contract for a home screen built from sections of menu items, each section a SectionComponent.
 * Sections and items are addressed by title or by index, giving four RemoveItem overloads that mix
 * the two, plus lookups that return a section or its index.
 */
using System.Collections.ObjectModel;
using LANLADOR.AppShell.Views.XamarinForms.ViewModels.Types;
using Xamarin.Forms;
using MenuItem = LANLADOR.AppShell.DAL.DataStorage.MenuItem;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IHomeComponentViewModel
    {
        ObservableCollection<SectionComponent> Sections { get; set; }

        void AddSection(string automationId, string title, ObservableCollection<MenuItem> items);

        void AddItem(string sectionTitle, MenuItem item);

        void AddItem(int index, MenuItem item);

        void RemoveItem(string sectionTitle, string title);

        void RemoveItem(string sectionTitle, int index);

        void RemoveItem(int sectionIndex, string title);

        void RemoveItem(int sectionIndex, int index);

        void RemoveSection(string title);

        void RemoveSection(int index);

        SectionComponent GetSection(string title);

        SectionComponent GetSection(int index);

        int GetSectionIndex(string title);

        bool IsSeparatorVisible { get; set; }

        Color SeparatorColor { get; set; }
    }
}
