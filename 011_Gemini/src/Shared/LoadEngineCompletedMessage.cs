namespace Gemini.Shared
{
    /// <summary>
    /// Notification message that the engine file has completed loading.
    /// </summary>
    public class LoadEngineCompletedMessage
    {
        /// <summary>
        /// Gets or sets a bool value to indicate if the load was successful.
        /// </summary>
        public bool CompletedSucessfully { get; set; }
    }
}
