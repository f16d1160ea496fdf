// Stand-in for the Android host: Android.Database cursors (rows read at once) and DatabaseUtils.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Database.Sqlite;

namespace Android.Database
{
    public partial interface ICursor : Android.Runtime.IJavaObject
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        bool IsNull(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        string GetString(int columnIndex);
        void Close();
    }

    internal sealed class Cursor : Java.Lang.Object, ICursor
    {
        private readonly string[] _columns;
        private readonly List<object[]> _rows;
        private int _position = -1;

        internal Cursor(string[] columns, List<object[]> rows)
        {
            _columns = columns;
            _rows = rows;
        }

        public int Count => _rows.Count;

        public bool MoveToFirst() => MoveTo(0);

        public bool MoveToNext() => MoveTo(_position + 1);

        private bool MoveTo(int position)
        {
            _position = Math.Clamp(position, -1, _rows.Count);
            return _position >= 0 && _position < _rows.Count;
        }

        public bool IsNull(int columnIndex) => Value(columnIndex) == null;

        public int GetInt(int columnIndex) => (int)GetLong(columnIndex);

        public long GetLong(int columnIndex) => Value(columnIndex) switch
        {
            null => 0,
            long l => l,
            double d => (long)d,
            string s => long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l
                : double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (long)d : 0,
            var other => Convert.ToInt64(other),
        };

        public string GetString(int columnIndex) => Value(columnIndex) switch
        {
            null => null,
            double d => d == Math.Floor(d) && Math.Abs(d) < 1e15 ? d.ToString("0.0", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture),
            byte[] b => System.Text.Encoding.UTF8.GetString(b),
            var other => Convert.ToString(other, CultureInfo.InvariantCulture),
        };

        /// <summary>
        /// Closing does nothing, so the rows stay readable afterwards, unlike Android, where
        /// reading a closed cursor throws.
        /// </summary>
        public void Close()
        {
        }

        private object Value(int columnIndex)
        {
            if (_position < 0 || _position >= _rows.Count)
            {
                throw new Java.Lang.Exception($"Index {_position} requested, with a size of {_rows.Count}");
            }
            if (columnIndex < 0 || columnIndex >= _columns.Length)
            {
                throw new Java.Lang.Exception($"Couldn't read row {_position}, col {columnIndex} from CursorWindow");
            }
            return _rows[_position][columnIndex];
        }
    }

    public static partial class DatabaseUtils
    {
        public static long QueryNumEntries(SQLiteDatabase db, string table, string selection, string[] selectionArgs)
        {
            using var cursor = db.RawQuery($"SELECT COUNT(*) FROM {table}" + (string.IsNullOrEmpty(selection) ? "" : " WHERE " + selection), selectionArgs);
            cursor.MoveToFirst();
            return cursor.GetLong(0);
        }
    }
}
