/*
 * Contract for building a drawer menu: menus live in one observable collection of
 * DrawerItemViewModel, grouped under sections that are addressed either by id or by index, with a
 * template selector for rendering. Menus are added, hidden, fetched or removed by menu id, and
 * sections can be added with or without explicit title font settings.
 */
using System;
using System.Collections.ObjectModel;
using LANLADOR.AppShell.Views.XamarinForms.Controls;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels.Interfaces
{
    public interface IDrawerComponentViewModel
    {
        DrawerTemplateSelector TemplateSelector { get; set; }

        ObservableCollection<DrawerItemViewModel> Menus { get; set; }

        /// <summary>
        /// navigationUrl, msg and section default to null, so a call giving only the first four
        /// arguments binds here.
        /// </summary>
        void AddMenu(string menuId, string title, string menuImage, Action onTapped, string navigationUrl = null, object msg = null, string section = null);

        void HideMenu(string menuId);

        /// <summary>
        /// Takes a section index instead of a section id and has no defaults, so all seven
        /// arguments must be passed.
        /// </summary>
        void AddMenu(string menuId, string title, string menuImage, Action onTapped, string navigationUrl, object msg, int SectionIndex);

        void AddSection(string sectionId, string sectionTitle);

        void AddSection(string sectionId, string sectionTitle, FontAttributes titleFontAttribs, double titleFontSize);

        void RemoveSection(string sectionId);

        void RemoveSection(int sectionIndex);

        /// <summary>
        /// Returns the removed DrawerItemViewModel, unlike the section removals, which return
        /// nothing.
        /// </summary>
        DrawerItemViewModel RemoveMenu(string menuId);

        DrawerItemViewModel GetMenu(string menuId);

        int GetSectionIndex(string sectionId);

        bool IsSeparatorVisible { get; set; }

        Color SeparatorColor { get; set; }

        void RemoveAll();
    }
}
