/*
 * Names increasing database schema version numbers, from the base value 110 up to 114, as static
 * read-only integers.
 */
namespace Gemini.Providers
{
    public static class DatabaseVersions
    {
        public static readonly int DATABASE_BASE_VERSION = 110;
        public static readonly int ALTERLIMITS_V111 = 111;
        public static readonly int DATA_DEPOSIT_VERSION = 112;
        public static readonly int TEST_RESULT_DATA_VERSION = 113;
        public static readonly int ALTERLIMITS_V114 = 114;
    }
}
