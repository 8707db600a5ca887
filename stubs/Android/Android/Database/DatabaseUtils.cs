// Stands in for Mono.Android's Android.Database.DatabaseUtils: SQL string literals.

namespace Android.Database
{
    public static class DatabaseUtils
    {
        /// <summary>The value as a SQL string literal: in single quotes, each quote in it doubled.</summary>
        public static string SqlEscapeString(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }
    }
}
