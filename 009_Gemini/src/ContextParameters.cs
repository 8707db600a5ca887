/*
 * Holds shared string keys for setup identifiers, each equal to its own name.
 */
namespace Gemini
{
    public class ContextParameters
    {
        public static readonly string SETUP_UID = "SETUP_UID";
        public static readonly string SETUP_TYPE_ID = "SETUP_TYPE_ID";

        public ContextParameters()
        { }
    }
}
