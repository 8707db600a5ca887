/*
 * Holds a file's cloud location, local folder and local file name, and exposes the combined local
 * path for binding. Each setter ignores a value equal to the current one, so bindings get no
 * notification for no-op writes. Changing either local part also notifies FullFilePathLocal,
 * because that path is computed on every read rather than stored.
 */
using GalaSoft.MvvmLight;
using System.IO;

namespace Gemini.ViewModels
{
    public class DownloadableFileViewModel: ViewModelBase
    {
        public string FileLocationCloud {
            get
            {
                return fileLocationCloud;
            }
            set
            {
                if (string.Equals(fileLocationCloud, value))
                {
                    return;
                }
                fileLocationCloud = value;
                RaisePropertyChanged("FileLocationCloud");
            }
        }
        public string FileLocationLocal {
            get
            {
                return fileLocationLocal;
            }
            set
            {
                if (string.Equals(fileLocationLocal, value))
                {
                    return;
                }
                fileLocationLocal = value;
                RaisePropertyChanged("FullFilePathLocal");
                RaisePropertyChanged("FileLocationLocal");
            }
        }
        /// <summary>
        /// Path.Combine throws on a null argument, so reading this before both FileLocationLocal
        /// and FileNameLocal are set fails. For example, folder "/data/files" with name "a.pdf"
        /// gives "/data/files/a.pdf".
        /// </summary>
        public string FullFilePathLocal {
            get
            {
                return Path.Combine(FileLocationLocal, FileNameLocal);
            }
        }

        public string FileNameLocal {
            get
            {
                return fileNameLocal;
            }
            set
            {
                if (string.Equals(fileNameLocal, value))
                {
                    return;
                }
                fileNameLocal = value;
                RaisePropertyChanged("FullFilePathLocal");
                RaisePropertyChanged("FileNameLocal");
            }
        }

        /// <summary>
        /// Starts as null and is then set to true or false. The setter compares nullable values, so
        /// a change from null to false still raises a notification.
        /// </summary>
        public bool? FileLoadSucceeded
        {
            get { return _fileLoadSucceeded; }
            set
            {
                if (_fileLoadSucceeded == value) return;
                _fileLoadSucceeded = value;
                RaisePropertyChanged(nameof(FileLoadSucceeded));
            }
        }

        #region Private Fields

        string fileLocationCloud;
        string fileLocationLocal;
        string fileNameLocal;

        public bool? _fileLoadSucceeded;

        #endregion
    }
}
