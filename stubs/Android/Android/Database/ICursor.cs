// Stands in for Mono.Android's Android.Database.ICursor: rows of a query result read at a position.
using System;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }

        /// <summary>-1 before the first row, Count after the last.</summary>
        int Position { get; }

        bool Move(int offset);

        bool MoveToPosition(int position);

        bool MoveToFirst();

        bool MoveToLast();

        bool MoveToNext();

        bool MoveToPrevious();

        bool IsFirst { get; }

        bool IsLast { get; }

        bool IsBeforeFirst { get; }

        bool IsAfterLast { get; }

        /// <summary>The index of the column, or -1.</summary>
        int GetColumnIndex(string columnName);

        int GetColumnIndexOrThrow(string columnName);

        string GetColumnName(int columnIndex);

        int ColumnCount { get; }

        string GetString(int columnIndex);

        short GetShort(int columnIndex);

        int GetInt(int columnIndex);

        long GetLong(int columnIndex);

        float GetFloat(int columnIndex);

        double GetDouble(int columnIndex);

        bool IsNull(int columnIndex);

        void Close();

        bool IsClosed { get; }
    }
}
