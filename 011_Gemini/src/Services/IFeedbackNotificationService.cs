namespace Gemini.Services
{
    /// <summary>
    /// Interface for a service that shows a text notification to the user.
    /// </summary>
    public interface IFeedbackNotificationService
    {
        /// <summary>
        /// Shows the provided text as a notification. 
        /// </summary>
        /// <param name="text">A string containing the notification text.</param>
        void Show(string text);
    }
}
