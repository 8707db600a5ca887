// Stands in for Mono.Android's Android.Database.Sqlite.SQLiteQueryBuilder: builds a SELECT from the tables, the
// where clause appended to it and the caller's selection, and runs it with the selection's arguments.
using System.Text;
using System.Text.RegularExpressions;

namespace Android.Database.Sqlite
{
    public class SQLiteQueryBuilder : Java.Lang.Object
    {
        private static readonly Regex s_limitPattern = new Regex(@"^\s*\d+\s*(,\s*\d+\s*)?$");

        private readonly StringBuilder _where = new StringBuilder();

        public string Tables { get; set; }

        /// <summary>Adds the text to the builder's where clause as it is (callers put in their own " AND ").</summary>
        public void AppendWhere(string inWhere)
        {
            _where.Append(inWhere);
        }

        /// <summary>Runs "SELECT columns FROM tables WHERE (appended) AND (selection) ... ORDER BY ... LIMIT ...".</summary>
        public ICursor Query(SQLiteDatabase db, string[] projectionIn, string selection, string[] selectionArgs,
            string groupBy, string having, string sortOrder, string limit)
        {
            if (Tables == null)
                return null;
            if (string.IsNullOrEmpty(groupBy) && !string.IsNullOrEmpty(having))
                throw new Java.Lang.IllegalArgumentException("HAVING clauses are only permitted when using a groupBy clause");
            if (!string.IsNullOrEmpty(limit) && !s_limitPattern.IsMatch(limit))
                throw new Java.Lang.IllegalArgumentException("invalid LIMIT clauses:" + limit);

            var query = new StringBuilder("SELECT ");
            query.Append(projectionIn != null && projectionIn.Length != 0 ? string.Join(", ", projectionIn) + " " : "* ");
            query.Append("FROM ").Append(Tables);
            AppendClause(query, " WHERE ", ComputeWhere(selection));
            AppendClause(query, " GROUP BY ", groupBy);
            AppendClause(query, " HAVING ", having);
            AppendClause(query, " ORDER BY ", sortOrder);
            AppendClause(query, " LIMIT ", limit);
            return db.Query(query.ToString(), selectionArgs);
        }

        private string ComputeWhere(string selection)
        {
            bool hasInternal = _where.Length > 0;
            bool hasExternal = !string.IsNullOrEmpty(selection);
            if (!hasInternal && !hasExternal)
                return null;
            var where = new StringBuilder();
            if (hasInternal)
                where.Append('(').Append(_where).Append(')');
            if (hasInternal && hasExternal)
                where.Append(" AND ");
            if (hasExternal)
                where.Append('(').Append(selection).Append(')');
            return where.ToString();
        }

        private static void AppendClause(StringBuilder query, string name, string clause)
        {
            if (!string.IsNullOrEmpty(clause))
                query.Append(name).Append(clause);
        }
    }
}
