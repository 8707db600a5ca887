/*
 * Sync failure exception that carries an optional Content string alongside the message. The
 * constants give the standard message texts for link, project, test setup and limit failures.
 */
using System;

namespace Gemini.Client
{
    public class SyncException : Exception
    {
        public const string NO_COMMUNICATION_LINK = "No communications link";
        public const string PROJECT_SYNC_FAILURE = "Project sync failure";
        public const string TEST_SETUP_SYNC_FAILURE = "Test setup sync failure";
        public const string LIMITS_SYNC_FAILURE = "Limit sync failure";

        public String Content { get; set; }

        public SyncException(String message, String content = null)
            : base(message)
        {
            this.Content = content;
        }

        /// <summary>
        /// Returns false for every instance; neither the message nor Content is inspected.
        /// </summary>
        public bool IsDataFormatError()
        {
            return false;
        }

        public SyncException(String message, String content, Exception innerException)
            : base(message, innerException)
        {
            this.Content = content;
        }
    }
}
