#region

using System;
using System.ComponentModel;
using LANLADOR.RoguePlatform.CoreServices.FileStorage;
using Xamarin.Forms;

#endregion

namespace LANLADOR.AppShell.ViewModels
{
    public class FileBrowserListItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                // Ordinal comparison, so an identical value raises no PropertyChanged.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        private string _path;

        public string Path
        {
            get { return _path; }
            set
            {
                if (string.Equals(_path, value, StringComparison.Ordinal))
                {
                    return;
                }
                _path = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Path)));
            }
        }

        #region Static Cache of File Icons

        /// <summary>
        /// Shared by every list item so each row reuses one ImageSource per kind instead of
        /// creating its own.
        /// </summary>
        static ImageSource FILE_ICON = ImageSource.FromFile("file");
        static ImageSource DIR_ICON = ImageSource.FromFile("folder");

        #endregion

        private string _description;

        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }
                _description = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        private ImageSource _icon;

        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                if (Equals(_icon, value))
                {
                    return;
                }
                _icon = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Icon)));
            }
        }

        private bool _isDir;

        public bool IsDir
        {
            get { return _isDir; }
            set
            {
                if (_isDir == value)
                {
                    return;
                }
                _isDir = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDir)));
            }
        }

        public FileStorageFile File;

        /// <summary>
        /// file must not be null, since its members are read at once. Every field is copied once
        /// here, so later changes to file are not reflected in this item.
        /// </summary>
        public FileBrowserListItem(FileStorageFile file)
        {
            File = file;
            Name = file.name;
            Path = file.path;
            Description = GetDescription(file);
            IsDir = file.isDirectory;
            // Must follow the IsDir assignment above, because the icon is picked from IsDir rather
            // than file.isDirectory.
            Icon = IsDir ? DIR_ICON : FILE_ICON;
            // Notify tell UI elements using FileBrowserListItem that they can check for updates
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                PropertyChanged(this, new PropertyChangedEventArgs("Size"));
                PropertyChanged(this, new PropertyChangedEventArgs("Permissions"));
                PropertyChanged(this, new PropertyChangedEventArgs("Icon"));
            }
        }

        private string GetDescription(FileStorageFile file)
        {
            // Set Permissions Text
            string permissions = "";
            permissions += (file.canRead ? "r/" : "");
            permissions += (file.canWrite ? "w/" : "");
            permissions += (file.canExecute ? "e" : "");
            // Drops the separator left after the last granted right, e.g. read and write only
            // gives "r/w/" which becomes "r/w". With no rights the string is empty, EndsWith is
            // false and Substring is skipped.
            if (permissions.EndsWith("/", StringComparison.CurrentCultureIgnoreCase))
            {
                permissions = permissions.Substring(0, (permissions.Length - 1));
            }

            // Set Description Text (which will include size and permissions
            string desc = permissions + "\n" + file.size;
            return desc;
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying to a local keeps the null check and the call on the same delegate if a
            // handler is removed in between.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}
