/*
 * Holds the drawer's entries as one flat observable list in which section headers and menu rows
 * sit side by side, each found by its Tag string. A row belongs to a section through its
 * SectionIndex, which counts only header entries in list order, so adding a row by section id
 * resolves that position at call time. Removing a section drops its rows and header and shifts
 * higher indices down so rows keep pointing at the same headers. The template selector built in
 * the constructor lets the view pick a row or a section layout per entry.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Controls;
using Xamarin.Forms;
using LANLADOR.AppShell.Views.XamarinForms.Styles;

namespace LANLADOR.AppShell.ViewModels
{
    public class DrawerComponentViewModel : ViewModelBase, IDrawerComponentViewModel
    {
        private DrawerTemplateSelector _templateSelector;
        private ObservableCollection<DrawerItemViewModel> _menus;
        private bool _isSeparatorVisible;
        private Color _separatorColor;

        /// <summary>
        /// Menus is set first so the list exists once constructed; the selector pairs DrawerRowView
        /// with rows and DrawerSectionView with sections.
        /// </summary>
        public DrawerComponentViewModel()
        {
            Menus = new ObservableCollection<DrawerItemViewModel>();
            var dtRow = new DataTemplate(typeof(DrawerRowView));
            var dtSection = new DataTemplate(typeof(DrawerSectionView));
            TemplateSelector = new DrawerTemplateSelector
            {
                RowTemplate = dtRow,
                SectionTemplate = dtSection
            };
        }

        public DrawerTemplateSelector TemplateSelector
        {
            get { return _templateSelector; }
            set
            {
                // Setters skip assignment and notification when Equals reports the same value, so
                // rebinding the same object raises no PropertyChanged.
                if (Equals(_templateSelector, value))
                    return;

                _templateSelector = value;
                RaisePropertyChanged(() => this.TemplateSelector);
            }
        }
        
        public ObservableCollection<DrawerItemViewModel> Menus
        {
            get { return _menus; }
            set
            {
                if (Equals(_menus, value))
                    return;

                _menus = value;
                RaisePropertyChanged(() => this.Menus);
            }
        }
        
        public bool IsSeparatorVisible
        {
            get { return _isSeparatorVisible; }
            set
            {
                if (_isSeparatorVisible == value)
                    return;

                _isSeparatorVisible = value;
                RaisePropertyChanged(() => this.IsSeparatorVisible);
            }
        }
        
        public Color SeparatorColor
        {
            get { return _separatorColor; }
            set
            {
                if (_separatorColor == value)
                    return;

                _separatorColor = value;
                RaisePropertyChanged(() => this.SeparatorColor);
            }
        }

        /// <summary>
        /// Returns the first entry whose Tag matches, header or row, or null when none does; with
        /// duplicate tags the later ones are never found.
        /// </summary>
        public DrawerItemViewModel GetMenu(string menuId)
        {
            return Menus.Where(arg => arg.Tag == menuId).FirstOrDefault();
        }

        /// <summary>
        /// Unlike GetMenu, a missing id throws rather than returning null, and only the first
        /// matching entry is removed.
        /// </summary>
        public DrawerItemViewModel RemoveMenu(string menuId)
        {
            var menu = Menus.Where(arg => arg.Tag == menuId).FirstOrDefault();
            if (menu != null)
            {
                Menus.Remove(menu);
                return menu;
            }
            else
            {
                throw new System.Exception($"Menu id not found: {menuId}");
            }
        }

        /// <summary>
        /// Appends a row at the end of the list; the default SectionIndex of -1 leaves the row
        /// outside any section.
        /// </summary>
        public void AddMenu(string menuId, string title, string menuImage, System.Action onTapped = null, string navigationUrl = null, object msg = null, int sectionIndex = -1)
        {
            Menus.Add(new DrawerItemViewModel
            {
                Tag = menuId,
                MenuTitle = title,
                MenuImage = menuImage,
                OnTapped = onTapped,
                NavigationUrl = navigationUrl,
                Message = msg,
                SectionIndex = sectionIndex
            });
        }
        
        public void HideMenu(string menuId){
            var menu = Menus.Where(arg => arg.Tag == menuId).FirstOrDefault();
        }

        /// <summary>
        /// Headers get bold text at the shared header size unless the overload below supplies its
        /// own font settings.
        /// </summary>
        public void AddSection(string sectionId, string sectionTitle)
        {
            Menus.Add(new DrawerItemViewModel
            {
                Tag = sectionId,
                SectionTitle = sectionTitle,
                TitleFontAttributes = FontAttributes.Bold,
                TitleFontSize = FontResources.HeaderSize,
                IsSectionHeader = true,
            });
        }

        public void AddSection(string sectionId, string sectionTitle, FontAttributes fontAttribs, double titleFontSize)
        {
            Menus.Add(new DrawerItemViewModel
            {
                Tag = sectionId,
                SectionTitle = sectionTitle,
                TitleFontAttributes = fontAttribs,
                TitleFontSize = titleFontSize,
                IsSectionHeader = true,
            });
        }

        public void AddMenu(string menuId, string title, string menuImage, System.Action onTapped = null, string navigationUrl = null, object msg = null, string section = null)
        {
            var sectionIndex = -1;

            if( section != null ){
                // The position counts headers only, so with headers "a" and "b" and rows between
                // them, section "b" gives 1; an unknown id gives -1, as with no section.
                var sections = Menus.Where(arg => arg.IsSectionHeader).Select(arg => arg.Tag).ToArray();
                sectionIndex = System.Array.IndexOf(sections, section);
            }
            else{
                sectionIndex = -1;
            }
            
            AddMenu(menuId, title, menuImage, onTapped, navigationUrl, msg, sectionIndex);
        }

        public int GetSectionIndex(string sectionId)
        {
            var sections = Menus.Where(arg => arg.IsSectionHeader).Select(arg => arg.Tag).ToArray();
            var sectionIndex = System.Array.IndexOf(sections, sectionId);

            return sectionIndex;
        }

        public void RemoveSection(string sectionId)
        {
            var sections = Menus.Where(arg => arg.IsSectionHeader).Select(arg => arg.Tag).ToArray();
            var sectionIndex = System.Array.IndexOf(sections, sectionId);

            // A missing id gives -1, and nothing is removed.
            if (sectionIndex < 0)
                return;
            RemoveSection(sectionIndex);
        }

        /// <summary>
        /// Works on a position, not a tag: with headers at 0, 1 and 2, removing 1 drops rows with
        /// SectionIndex 1, turns rows at 2 into 1, then drops the second header.
        /// </summary>
        public void RemoveSection(int sectionIndex)
        {
            // The header list is captured before any removal so the header can still be found at
            // its old position afterwards.
            var sections = Menus.Where(arg => arg.IsSectionHeader).ToArray();
            if (sections != null && sections.Count() > sectionIndex)
            {
                // Iterating over a copy lets entries be removed from Menus inside the loop without
                // altering the collection being enumerated.
                foreach (var item in Menus.ToList())
                {
                    if (item.SectionIndex == sectionIndex)
                    {
                        Menus.Remove(item);
                    }
                }
                // Decrementing after the removal keeps each remaining row pointing at the same
                // header once a header ahead of it is gone.
                foreach (var item in Menus)
                {
                    if (item.SectionIndex > sectionIndex)
                    {
                        item.SectionIndex = item.SectionIndex - 1;
                    }
                }

                var menu = sections.ElementAtOrDefault(sectionIndex);
                if (menu != null)
                {
                    Menus.Remove(menu);
                }
            }
        }

        /// <summary>
        /// Clearing first notifies views bound to the old list; the fresh instance then raises a
        /// Menus change for anything bound to the property.
        /// </summary>
        public void RemoveAll()
        {
            Menus.Clear();
            Menus = new ObservableCollection<DrawerItemViewModel>();
        }
    }
}
