namespace Gemini.Shared
{
    /// <summary>
    /// Gemini.Shared level interface for translation. May add more to this as 
    /// shared ViewModel views and the like begin to grow.
    /// </summary>
    public interface ITranslationService
    {
        /// <summary>
        /// Gets the text for a given key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        string GetText(Gemini.Models.Constants.TranslationKeys.Key key);
    }
}
