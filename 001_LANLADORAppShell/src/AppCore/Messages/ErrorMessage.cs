/*
 * MvvmLight message that carries error details; ToString packs every field into one line for
 * logging.
 */
using System;
namespace LANLADOR.AppShell.AppCore.Messages
{
    public class ErrorMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public Type ErrorFrom { get; set; }
        public bool IsGenericError { get { return _isGenericError; } set { _isGenericError = value; } }
        public string Title { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }

        public override string ToString()
        {
            return string.Format("[ErrorMessage: ErrorFrom={0}, IsGenericError={1}, Title={2}, Message={3}, Exception={4}]", ErrorFrom, IsGenericError, Title, Message, Exception);
        }

        /// <summary>
        /// Starts true, so a sender must set IsGenericError to false explicitly to mark a specific
        /// error.
        /// </summary>
        private bool _isGenericError = true;
    }
}
