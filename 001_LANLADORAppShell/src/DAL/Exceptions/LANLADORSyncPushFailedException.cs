/*
 * Sync failure raised on push, holding a list of per-record SyncResult entries. ToString puts each
 * entry's Record and Error ahead of the usual exception text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LANLADOR.AppShell.DAL.Exceptions
{
    public class LANLADORSyncPushFailedException : LANLADORSyncFailedException
    {
        public List<SyncResult> PushResult { get; set; }

        /// <summary>
        /// The list is stored as given, not copied, and may be null.
        /// </summary>
        public LANLADORSyncPushFailedException(bool isManagedException, List<SyncResult> pushResult)
            : base(isManagedException)
        {
            PushResult = pushResult;
        }

        public LANLADORSyncPushFailedException(bool isManagedException, List<SyncResult> pushResult, string message)
            : base(isManagedException, message)
        {
            PushResult = pushResult;
        }

        /// <summary>
        /// The message is formatted here and passed to the base single-message constructor, so
        /// formatting happens only once.
        /// </summary>
        public LANLADORSyncPushFailedException(bool isManagedException, List<SyncResult> pushResult, string format,
            params object[] args)
            : base(isManagedException, string.Format(format, args))
        {
            PushResult = pushResult;
        }

        public LANLADORSyncPushFailedException(bool isManagedException, List<SyncResult> pushResult, string message,
            Exception innerException)
            : base(isManagedException, message, innerException)
        {
            PushResult = pushResult;
        }

        public LANLADORSyncPushFailedException(bool isManagedException, List<SyncResult> pushResult, string format,
            Exception innerException, params object[] args)
            : base(isManagedException, string.Format(format, args), innerException)
        {
            PushResult = pushResult;
        }

        /// <summary>
        /// Two results give four lines, each with a "Record:" line then an "Error:" line, followed
        /// by the base exception text with its stack trace.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            // A null PushResult is skipped, so the output then holds only the base text.
            if (PushResult != null)
            {
                foreach (var result in PushResult)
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
