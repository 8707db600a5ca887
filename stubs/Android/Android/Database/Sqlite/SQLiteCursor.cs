// Stands in for Mono.Android's Android.Database.Sqlite.SQLiteCursor: the rows of a query, copied out of SQLite when
// it ran (as a CursorWindow holds them), read at a position; values convert between types as a CursorWindow does.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Database.Sqlite
{
    public class SQLiteCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] _columns;
        private List<object[]> _rows;
        private int _position = -1;

        internal SQLiteCursor(string[] columns, List<object[]> rows)
        {
            _columns = columns;
            _rows = rows;
        }

        public int Count
        {
            get { return _rows == null ? 0 : _rows.Count; }
        }

        public int Position
        {
            get { return _position; }
        }

        public bool Move(int offset)
        {
            return MoveToPosition(_position + offset);
        }

        public bool MoveToPosition(int position)
        {
            int count = Count;
            if (position >= count)
            {
                _position = count;
                return false;
            }
            if (position < 0)
            {
                _position = -1;
                return false;
            }
            _position = position;
            return true;
        }

        public bool MoveToFirst()
        {
            return MoveToPosition(0);
        }

        public bool MoveToLast()
        {
            return MoveToPosition(Count - 1);
        }

        public bool MoveToNext()
        {
            return MoveToPosition(_position + 1);
        }

        public bool MoveToPrevious()
        {
            return MoveToPosition(_position - 1);
        }

        public bool IsFirst
        {
            get { return _position == 0 && Count != 0; }
        }

        public bool IsLast
        {
            get { return _position == Count - 1 && Count != 0; }
        }

        public bool IsBeforeFirst
        {
            get { return Count == 0 || _position == -1; }
        }

        public bool IsAfterLast
        {
            get { return Count == 0 || _position == Count; }
        }

        /// <summary>As SQLiteCursor's: a "table." prefix is dropped, the name is matched exactly, and of two
        /// columns with one name (a join's "_id") the last is found.</summary>
        public int GetColumnIndex(string columnName)
        {
            int period = columnName.LastIndexOf('.');
            if (period != -1)
                columnName = columnName.Substring(period + 1);
            return Array.LastIndexOf(_columns, columnName);
        }

        public int GetColumnIndexOrThrow(string columnName)
        {
            int index = GetColumnIndex(columnName);
            if (index < 0)
                throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist");
            return index;
        }

        public string GetColumnName(int columnIndex)
        {
            return _columns[columnIndex];
        }

        public int ColumnCount
        {
            get { return _columns.Length; }
        }

        /// <summary>A whole number as its digits, a real as C's "%g" gives it; a blob cannot be read as text.</summary>
        public string GetString(int columnIndex)
        {
            object value = Value(columnIndex);
            if (value == null || value is string)
                return (string)value;
            if (value is long)
                return ((long)value).ToString(CultureInfo.InvariantCulture);
            if (value is double)
                return ((double)value).ToString("G6", CultureInfo.InvariantCulture).Replace('E', 'e');
            throw new SQLiteException("Unable to convert BLOB to string");
        }

        public short GetShort(int columnIndex)
        {
            return (short)GetLong(columnIndex);
        }

        public int GetInt(int columnIndex)
        {
            return (int)GetLong(columnIndex);
        }

        /// <summary>A real is cut to its whole part, text gives its leading number (0 when none), null gives 0.</summary>
        public long GetLong(int columnIndex)
        {
            object value = Value(columnIndex);
            if (value == null)
                return 0;
            if (value is long)
                return (long)value;
            if (value is double)
                return (long)(double)value;
            var text = value as string;
            long number;
            if (text != null)
                return long.TryParse(LeadingNumber(text, false), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number) ? number : 0;
            throw new SQLiteException("Unable to convert BLOB to long");
        }

        public float GetFloat(int columnIndex)
        {
            return (float)GetDouble(columnIndex);
        }

        public double GetDouble(int columnIndex)
        {
            object value = Value(columnIndex);
            if (value == null)
                return 0;
            if (value is long)
                return (long)value;
            if (value is double)
                return (double)value;
            var text = value as string;
            double number;
            if (text != null)
                return double.TryParse(LeadingNumber(text, true), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
            throw new SQLiteException("Unable to convert BLOB to double");
        }

        public bool IsNull(int columnIndex)
        {
            return Value(columnIndex) == null;
        }

        public void Close()
        {
            _rows = null;
        }

        public bool IsClosed
        {
            get { return _rows == null; }
        }

        private object Value(int columnIndex)
        {
            if (_rows == null)
                throw new StaleDataException("Attempting to access a closed CursorWindow.Most probable cause: cursor is deactivated prior to calling this method.");
            if (_position < 0 || _position >= _rows.Count)
                throw new CursorIndexOutOfBoundsException(_position, _rows.Count);
            if (columnIndex < 0 || columnIndex >= _columns.Length)
                throw new Java.Lang.IllegalStateException("Couldn't read row " + _position + ", col " + columnIndex + " from CursorWindow.  Make sure the Cursor is initialized correctly before accessing data from it.");
            return _rows[_position][columnIndex];
        }

        // The number at the start of the text, as C's strtoll/strtod read it (leading blanks skipped).
        private static string LeadingNumber(string text, bool real)
        {
            int start = 0;
            while (start < text.Length && char.IsWhiteSpace(text[start]))
                start++;
            int end = start;
            if (end < text.Length && (text[end] == '+' || text[end] == '-'))
                end++;
            while (end < text.Length && char.IsDigit(text[end]))
                end++;
            if (real)
            {
                if (end < text.Length && text[end] == '.')
                {
                    end++;
                    while (end < text.Length && char.IsDigit(text[end]))
                        end++;
                }
                if (end < text.Length && (text[end] == 'e' || text[end] == 'E'))
                {
                    int exponent = end + 1;
                    if (exponent < text.Length && (text[exponent] == '+' || text[exponent] == '-'))
                        exponent++;
                    if (exponent < text.Length && char.IsDigit(text[exponent]))
                    {
                        end = exponent;
                        while (end < text.Length && char.IsDigit(text[end]))
                            end++;
                    }
                }
            }
            return text.Substring(start, end - start);
        }
    }
}
