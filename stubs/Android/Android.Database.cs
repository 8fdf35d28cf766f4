// Stand-in for the Android host: the Android.Database types the Android parts call (the cursor a
// ContentResolver query answers with), over rows held in memory.
using System.Collections.Generic;

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject
    {
        bool MoveToNext();

        long GetLong(int columnIndex);

        string GetString(int columnIndex);
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly List<object[]> _rows = new List<object[]>();
        private int _position = -1;

        public MatrixCursor(string[] columnNames)
        {
        }

        public void AddRow(object[] columnValues)
        {
            _rows.Add(columnValues);
        }

        public bool MoveToNext()
        {
            _position = System.Math.Min(_position + 1, _rows.Count);
            return _position < _rows.Count;
        }

        public long GetLong(int columnIndex)
        {
            return System.Convert.ToInt64(_rows[_position][columnIndex]);
        }

        public string GetString(int columnIndex)
        {
            return _rows[_position][columnIndex]?.ToString();
        }
    }
}
