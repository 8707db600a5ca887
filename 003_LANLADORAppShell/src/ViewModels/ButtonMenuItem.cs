/*
 * Holds the data for one menu button (id, image, title, navigation URL, a message payload and a
 * tap callback) and raises PropertyChanged for each property whose value actually changes, so a
 * bound view can refresh it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using LANLADOR.AppShell.ViewModels.Interfaces;

namespace LANLADOR.AppShell.ViewModels
{
    public class ButtonMenuItem : INotifyPropertyChanged, IButtonViewModel
    {
        private string _menuId;
        private string _menuImage;
        private string _menuTitle;
        private string _navigationUrl;
        private object _message;
        private Action<IButtonViewModel> _onTapped;

        public string MenuId
        {
            get { return _menuId; }
            set
            {
                // String inequality compares by value, so assigning identical text raises no
                // event.
                if (_menuId != value)
                {
                    _menuId = value;
                    OnPropertyChanged();

                }
            }
        }

        public string MenuImage
        {
            get { return _menuImage; }
            set
            {
                if (_menuImage != value)
                {
                    _menuImage = value;
                    OnPropertyChanged();

                }
            }
        }

        public string MenuTitle
        {
            get { return _menuTitle; }
            set
            {
                if (_menuTitle != value)
                {
                    _menuTitle = value;
                    OnPropertyChanged();

                }
            }
        }

        public string NavigationUrl
        {
            get { return _navigationUrl; }
            set
            {
                if (_navigationUrl != value)
                {
                    _navigationUrl = value;
                    OnPropertyChanged();

                }
            }
        }

        public object Message
        {
            get { return _message; }
            set
            {
                // On object this is reference comparison, so a newly boxed value equal to the old
                // one still counts as a change and raises the event.
                if (_message != value)
                {
                    _message = value;

                    OnPropertyChanged();

                }
            }
        }
        public Action<IButtonViewModel> OnTapped
        {
            get { return _onTapped; }
            set
            {
                // Delegate inequality compares target and method, so reassigning the same method
                // on the same instance is treated as unchanged.
                if (_onTapped != value)
                {
                    _onTapped = value;
                    OnPropertyChanged();

                }
            }
        }





        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, e.g. "MenuTitle" from that
        /// setter.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName]string name = null)
        {
            // With no subscribers nothing is raised and no event args are created.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
