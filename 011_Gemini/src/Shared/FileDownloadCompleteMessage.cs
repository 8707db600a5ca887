/*
 * Messenger payload reporting a finished download by message text and file name, plus the
 * exception when one is supplied.
 */
using GalaSoft.MvvmLight.Messaging;
using System;

namespace Gemini.Shared
{
    public class FileDownloadCompleteMessage : MessageBase
    {
        /// <summary>
        /// The empty-string defaults hold only until a constructor runs. Both constructors
        /// overwrite them, so null arguments yield null.
        /// </summary>
        public string Message { get; private set; } = "";
        public string FileName { get; private set; } = "";
        /// <summary>
        /// Stays null when the two-argument constructor is used.
        /// </summary>
        public Exception Error { get; private set; }

        public FileDownloadCompleteMessage(string msg, string fileName)
        {
            Message = msg;
            FileName = fileName;
        }

        public FileDownloadCompleteMessage(string msg, string fileName, Exception ex)
        {
            Message = msg;
            Error = ex;
            FileName = fileName;
        }
    }
}
