/*
 * Sync failure raised on pull, holding a list of per-record SyncResult entries. ToString puts each
 * entry's Record and Error ahead of the usual exception text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LANLADOR.AppShell.DAL.Exceptions
{
    public class LANLADORSyncPullFailedException : LANLADORSyncFailedException
    {
        public List<SyncResult> PullResult { get; set; }

        /// <summary>
        /// The list is stored as given, not copied, and may be null.
        /// </summary>
        public LANLADORSyncPullFailedException(bool isManagedException, List<SyncResult> pullResult)
            : base(isManagedException)
        {
            PullResult = pullResult;
        }

        public LANLADORSyncPullFailedException(bool isManagedException, List<SyncResult> pullResult, string message)
            : base(isManagedException, message)
        {
            PullResult = pullResult;
        }

        /// <summary>
        /// The message is formatted here and passed to the base single-message constructor, so
        /// formatting happens only once.
        /// </summary>
        public LANLADORSyncPullFailedException(bool isManagedException, List<SyncResult> pullResult, string format,
            params object[] args)
            : base(isManagedException, string.Format(format, args))
        {
            PullResult = pullResult;
        }

        public LANLADORSyncPullFailedException(bool isManagedException, List<SyncResult> pullResult, string message,
            Exception innerException)
            : base(isManagedException, message, innerException)
        {
            PullResult = pullResult;
        }

        public LANLADORSyncPullFailedException(bool isManagedException, List<SyncResult> pullResult, string format,
            Exception innerException, params object[] args)
            : base(isManagedException, string.Format(format, args), innerException)
        {
            PullResult = pullResult;
        }

        /// <summary>
        /// Two results give four lines, each with a "Record:" line then an "Error:" line, followed
        /// by the base exception text with its stack trace.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            // A null PullResult is skipped, so the output then holds only the base text.
            if (PullResult != null)
            {
                foreach (var result in PullResult)
                {
                    sb.AppendLine(string.Format("Record: {0}", result.Record));
                    sb.AppendLine(string.Format("Error: {0}", result.Error));
                }
            }

            sb.AppendLine(base.ToString());

            return sb.ToString();
        }
    }
}
