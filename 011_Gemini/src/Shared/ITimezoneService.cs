namespace Gemini.Shared
{
    /// <summary>
    /// Service that provide access to timezone information on 
    /// the platform in question.
    /// </summary>
    public interface ITimezoneService
    {
        /// <summary>
        /// Gets the timezone identifier.
        /// </summary>
        /// <returns>The timezone identifier.</returns>
        string GetLocalTimezone();

        /// <summary>
        /// Gets the tz abbreviation.
        /// </summary>
        /// <param name="timezoneId">The timezone identifier.</param>
        /// <param name="date">The UTC date.</param>
        /// <returns></returns>
        string GetTzAbbreviation(string timezoneId, long date);
    }
}
