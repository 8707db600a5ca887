/*
 * Holds the state of one update row for the update activity: its packages, a position in a
 * sequence, its progress and an installer status. StatusText derives the displayed text from
 * Status using localized strings from the stored context. The context must therefore stay usable
 * for as long as the item is displayed.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Widget;

using Gemini.Olts;

namespace Gemini.Installer
{
    /// <summary>
    /// Represents an item in the data set for the Update Activity
    /// </summary>
    public class UpdateItem
    {
        private readonly Context _context;
        /// <summary>
        /// Backing value for the StatusText setter, returned only when Status is Complete.
        /// </summary>
        private string statusText;

        public UpdateItem(Context context)
        {
            _context = context;
        }

        public List<FoundationPackageInfo> PackageUpdates
        {
            get;
            set;
        }

        public string PackageText
        {
            get;
            set;
        }

        public int CurrentIndex
        {
            get;
            set;
        }

        public int MaxIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Example: Status Downlaoding with CurrentIndex 2, MaxIndex 5 and Progress 40 fills the
        /// downloading string with 2, 5 and 40 as its three arguments, and Pushing is formatted the
        /// same way. Error returns ErrorMessage, which may be null. Any status not listed returns
        /// the unknown update error string.
        /// </summary>
        public string StatusText
        {
            get
            {
                if(Status == InstallerStatusType.Downlaoding)
                {
                    return string.Format(_context.Resources.GetString(Resource.String.downloading), CurrentIndex, MaxIndex, Progress);
                }
                else if(Status == InstallerStatusType.PendingDownload)
                {
                    return _context.Resources.GetString(Resource.String.pending_download);
                }
                else if(Status == InstallerStatusType.PendingPush)
                {
                    return _context.Resources.GetString(Resource.String.pending_push);
                }
                else if(Status == InstallerStatusType.Pushing)
                {
                    return string.Format(_context.Resources.GetString(Resource.String.pushing), CurrentIndex, MaxIndex, Progress);
                }
                else if(Status == InstallerStatusType.PendingInstall)
                {
                    return _context.Resources.GetString(Resource.String.pending_install);
                }
                else if (Status == InstallerStatusType.Complete)
                {
                    return statusText;
                }
                else if (Status == InstallerStatusType.Error)
                {
                    return ErrorMessage;
                }
                return _context.Resources.GetString(Resource.String.unknown_update_error);
            }
            set
            {
                statusText = value;
            }
        }

        public string ErrorMessage
        {
            get;
            set;
        }

        public InstallerStatusType Status
        {
            get;
            set;
        }

        public int Progress
        {
            get;
            set;
        }
    }
}
