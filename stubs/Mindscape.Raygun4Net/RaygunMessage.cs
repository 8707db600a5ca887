// Stands in for Mindscape.Raygun4Net's crash report message (the members the project reads).
using System;

namespace Mindscape.Raygun4Net.Messages
{
    public class RaygunErrorMessage
    {
        public RaygunErrorMessage(Exception exception)
        {
            ClassName = exception.GetType().FullName;
            Message = exception.Message;
            StackTrace = exception.StackTrace;
            if (exception.InnerException != null)
                InnerError = new RaygunErrorMessage(exception.InnerException);
        }

        public string ClassName { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Holds the raw stack trace text; the library keeps the parsed stack frames as an array
        /// instead.
        /// </summary>
        public string StackTrace { get; set; }
        public RaygunErrorMessage InnerError { get; set; }
    }

    public class RaygunMessageDetails
    {
        public DateTime OccurredOn { get; set; }
        public string User { get; set; }
        public RaygunErrorMessage Error { get; set; }
    }

    public class RaygunMessage
    {
        public RaygunMessageDetails Details { get; set; }
    }
}
