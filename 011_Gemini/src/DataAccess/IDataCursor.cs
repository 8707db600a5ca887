/*
 * Walks the rows of a query result for the repositories' CreateFromCursor methods. The Move
 * methods return a bool, while Position and the Is flags report where the cursor stands. Typed
 * getters read the current row by column index, which GetColumnIndex resolves from a column name.
 */
using System;

namespace Gemini.DataAccess
{
    public interface IDataCursor: IDisposable
    {
        int ColumnCount { get; }
        int Count { get; }
        bool IsAfterLast { get; }
        bool IsBeforeFirst { get; }
        bool IsClosed { get; }
        bool IsFirst { get; }
        bool IsLast { get; }
        int Position { get; }
        void Close();
        int GetColumnIndex(string columnName);
        string GetColumnName(int columnIndex);
        double GetDouble(int columnIndex);
        float GetFloat(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        short GetShort(int columnIndex);
        string GetString(int columnIndex);
        bool IsNull(int columnIndex);
        bool Move(int offset);
        bool MoveToFirst();
        bool MoveToLast();
        bool MoveToNext();
        bool MoveToPosition(int position);
        bool MoveToPrevious();
    }
}
