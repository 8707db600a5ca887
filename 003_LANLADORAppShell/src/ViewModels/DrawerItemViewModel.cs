using System;
using GalaSoft.MvvmLight;
using Xamarin.Forms;

namespace LANLADOR.AppShell.ViewModels
{
    /// <summary>
    /// One entry of the drawer list: a menu row, or a section header when IsSectionHeader is set.
    /// A row belongs to the section at SectionIndex among the headers (-1 for none).
    /// </summary>
    public class DrawerItemViewModel : ViewModelBase
    {
        private string _menuTitle;
        private string _menuImage;
        private string _sectionTitle;
        private int _sectionIndex = -1;
        private FontAttributes _titleFontAttributes;
        private double _titleFontSize;

        public string Tag { get; set; }

        public string MenuTitle
        {
            get { return _menuTitle; }
            set { Set(ref _menuTitle, value); }
        }

        public string MenuImage
        {
            get { return _menuImage; }
            set { Set(ref _menuImage, value); }
        }

        /// <summary>
        /// Runs when the row is tapped.
        /// </summary>
        public Action OnTapped { get; set; }

        public string NavigationUrl { get; set; }

        public object Message { get; set; }

        public int SectionIndex
        {
            get { return _sectionIndex; }
            set { Set(ref _sectionIndex, value); }
        }

        public string SectionTitle
        {
            get { return _sectionTitle; }
            set { Set(ref _sectionTitle, value); }
        }

        public bool IsSectionHeader { get; set; }

        public FontAttributes TitleFontAttributes
        {
            get { return _titleFontAttributes; }
            set { Set(ref _titleFontAttributes, value); }
        }

        public double TitleFontSize
        {
            get { return _titleFontSize; }
            set { Set(ref _titleFontSize, value); }
        }
    }
}
