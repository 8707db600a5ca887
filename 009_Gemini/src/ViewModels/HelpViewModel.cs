/*
 * Prepares two help documents and loads each one either by download or by copying a bundled copy
 * into the public Downloads folder. LoadHelpFile checks the cloud connection service. When the
 * network is available it asks the file service to download the document, and the result comes
 * back later as a FileDownloadCompleteMessage. Otherwise it copies the bundled asset, unless a
 * file already sits at the local path. Either way the result ends up in the matching
 * DownloadableFileViewModel's FileLoadSucceeded flag, which is what the view observes. The two
 * downloadable properties are the only state shared between the load path and the message handler.
 */
using System;
using Gemini.Models;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using Gemini.Shared;
using Gemini.Services;
using PCLStorage;
using System.IO;

namespace Gemini.ViewModels
{
    public class HelpViewModel : ViewModelBase
    {
        // Local file system paths
        public readonly string HELP_FILE_LOCAL_DOWNLOAD_PATH = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path;

        // Rogue iBase 
        public const string ROGUE_QUICK_REF_CLOUD = "https://www.docs-portal.example/productlist/Product-Lines/Test-and-Inspection/ROGUE-iB1-Intelligent-Base/doc/RG1-QRG-1ENG_AB.aspx";
        /// <summary>
        /// Also used as the local file name, so a downloaded copy and an extracted asset end up at
        /// the same path.
        /// </summary>
        public const string ROGUE_QUICK_REF_ASSSET = "RG1-QRG-1ENG_AB.pdf";

        public const string ROGUE_DEVICE_USER_GUIDE_CLOUD = "https://www.docs-portal.example/productlist/Product-Lines/Test-and-Inspection/ROGUE-iB1-Intelligent-Base/doc/RG1-UG-1000_AB.aspx";

        // Turbo OLTS-CERT  
        public const string TURBO_QUICK_REF_CLOUD = "https://www.docs-portal.example/productlist/Product-Lines/Test-and-Inspection/Rogue-OLTS-Certification-Module/doc/RG-TURBO-1ENG.aspx";

        public const string TURBO_USER_GUIDE_CLOUD = "https://www.docs-portal.example/productlist/Product-Lines/Test-and-Inspection/Rogue-OLTS-Certification-Module/doc/Turbo-OLTS-CERT-User-Guide.aspx";
        public const string TURBO_USER_GUIDE_ASSET = "Turbo-OLTS-CERT-User-Guide.pdf";

        // miteTo
        public const string MITETO_QUICK_REF_URL = "https://www.docs-portal.example/productlist/Product-Lines/Test-and-Inspection/miteTo/doc/MITETO-1ENG.aspx";

        public const string MITETO_USER_GUIDE_URL = "https://www.docs-portal.example/productlist/Product-Lines/Test-and-Inspection/miteTo/doc/miteTo-User-Guide.aspx";

        public const string LANLADOR_TANDI_WEBSITE = "https://www.docs-portal.example/Products/Test-and-Inspection.aspx";

        private CloudConnectionStateService _cloudConnectionStateService;
        private IFileService _fileService;
        private IMessenger _messenger;
        private ILogger _logger;
        
        private DownloadableFileViewModel _turboUserGuideFile;
        /// <summary>
        /// Set only in the constructor. The download handler finds this object by its
        /// FullFilePathLocal.
        /// </summary>
        public DownloadableFileViewModel TurboUserGuideDownloadable
        {
            get { return _turboUserGuideFile; }
            private set
            {
                // Skips the change notification when the same instance is assigned again.
                if (Equals(_turboUserGuideFile, value))
                {
                    return;
                }

                _turboUserGuideFile = value;
                RaisePropertyChanged(() => TurboUserGuideDownloadable);
            }
        }

        private DownloadableFileViewModel _rogueQuickRefDownloadable;
        /// <summary>
        /// Built from the asset and cloud constants in the constructor, like the guide above.
        /// </summary>
        public DownloadableFileViewModel RogueQuickRefDownloadable
        {
            get { return _rogueQuickRefDownloadable; }
            private set
            {
                if (Equals(_rogueQuickRefDownloadable, value))
                {
                    return;
                }

                _rogueQuickRefDownloadable = value;
                RaisePropertyChanged(() => RogueQuickRefDownloadable);
            }
        }

        public HelpViewModel(CloudConnectionStateService cloudConnectionStateService, IFileService fileService, IMessenger messenger, ILogger logger)
        {
            _logger = logger;

            _cloudConnectionStateService = cloudConnectionStateService;
            _fileService = fileService;
            _messenger = messenger;
            // Passing false subscribes to this exact message type only, not to subclasses of it.
            _messenger.Register<FileDownloadCompleteMessage>(this, false, msg => HandleFileDownloadComplete(msg));

            // Each downloadable combines the cloud address, the local file name and the Downloads
            // folder. GetDownloadableFromFileName later matches its full local path.
            TurboUserGuideDownloadable = new DownloadableFileViewModel
            {
                FileNameLocal = TURBO_USER_GUIDE_ASSET,
                FileLocationCloud = TURBO_USER_GUIDE_CLOUD,
                FileLocationLocal = HELP_FILE_LOCAL_DOWNLOAD_PATH,
            };

            RogueQuickRefDownloadable = new DownloadableFileViewModel
            {
                FileNameLocal = ROGUE_QUICK_REF_ASSSET,
                FileLocationCloud = ROGUE_QUICK_REF_CLOUD,
                FileLocationLocal = HELP_FILE_LOCAL_DOWNLOAD_PATH,
            };
        }

        /// <summary>
        /// The online branch returns before the download finishes, and success or failure arrives
        /// through HandleFileDownloadComplete. Any network state other than NetworkAvailable takes
        /// the offline branch, which finishes synchronously and discards the returned path.
        /// </summary>
        public void LoadHelpFile(DownloadableFileViewModel fileToLoad)
        {
            if (_cloudConnectionStateService.NetworkState == NetworkStateEnum.NetworkAvailable)
            {
                _fileService.CreateLocalFileFromUrl(fileToLoad.FileLocationCloud, fileToLoad.FileLocationLocal, fileToLoad.FileNameLocal);
            } else
            {
                CheckAndExtractLocalUserHelpFile(fileToLoad);
            }
        }

        /// <summary>
        /// An existing file at the full local path is reused as is, whether it came from an earlier
        /// download or extraction. FileLoadSucceeded is set to true once the asset copy call
        /// returns, and the path is returned to the caller.
        /// </summary>
        public string CheckAndExtractLocalUserHelpFile(DownloadableFileViewModel fileToLoad)
        {
            var filePath = fileToLoad.FullFilePathLocal;

            if (!File.Exists(filePath))
            {
                _fileService.CreateLocalFileFromAsset(fileToLoad.FileNameLocal, fileToLoad.FileLocationLocal);
            }

            fileToLoad.FileLoadSucceeded = true;

            return filePath;
        }

        /// <summary>
        /// A non-null Error marks the matching document as failed. Anything else marks it as
        /// loaded. Both outcomes are logged with the message's extra info.
        /// </summary>
        private void HandleFileDownloadComplete(FileDownloadCompleteMessage msg)
        {
            if (msg.Error != null)
            {
                _logger.Error(string.Format("{0}.HandleFileDownloadComplete failed to download {1}. Additional info: {2} Exception: {3}", this.GetType(), msg.FileName, msg.Message, msg.Error));
                GetDownloadableFromFileName(msg.FileName).FileLoadSucceeded = false;
            }
            else
            {
                _logger.Info(string.Format("{0}.HandleFileDownloadComplete successfully downloaded file {1}.  Additional info: {2}", this.GetType(), msg.FileName, msg.Message));
                GetDownloadableFromFileName(msg.FileName).FileLoadSucceeded = true;
            }
        }

        /// <summary>
        /// Compares the message's file name against each document's full local path with exact
        /// string equality, so the message must carry the whole path and not just the bare file
        /// name. A name matching neither document throws, and that exception escapes the message
        /// handler.
        /// </summary>
        private DownloadableFileViewModel GetDownloadableFromFileName(string fullFileName)
        {
            if (fullFileName.Equals(this.TurboUserGuideDownloadable.FullFilePathLocal))
            {
                return this.TurboUserGuideDownloadable;
            }
            else if (fullFileName.Equals(this.RogueQuickRefDownloadable.FullFilePathLocal))
            {
                return this.RogueQuickRefDownloadable;
            }
            else
            {
                throw new Exception("File name " + fullFileName + " did not match any downloadable doc file.");
            }
        }
    }
}
