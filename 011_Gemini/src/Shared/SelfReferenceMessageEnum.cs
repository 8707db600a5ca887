namespace Gemini.Shared
{
    /// <summary>
    /// Values begin at 100, so the enum default 0 is not a valid member.
    /// </summary>
    public enum SelfReferenceMessageEnum
    {
        /// <summary>
        /// No reference.
        /// </summary>
        NO_REFERENCE = 100,

        /// <summary>
        /// Old reference.
        /// </summary>
        OLD_REFERENCE = 101,

        /// <summary>
        /// Success.
        /// </summary>
        SUCCESS = 102,

        /// <summary>
        /// Unknown error.
        /// </summary>
        UNKOWN_ERROR = 103
    }
}
