// Stand-in for the Android host: Android.Util display metrics (a 1080x1920 phone), attribute sets and SparseBooleanArray.
using System.Collections.Generic;

namespace Android.Util
{
    public partial class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// A new instance holds a 1080x1920 density-3 screen here; Android's starts all zero.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3f;
    }

    public partial interface IAttributeSet : Android.Runtime.IJavaObject
    {
    }

    public partial class SparseBooleanArray : Java.Lang.Object
    {
        private readonly SortedList<int, bool> _map = new SortedList<int, bool>();

        internal SparseBooleanArray(IEnumerable<KeyValuePair<int, bool>> states)
        {
            foreach (var state in states)
            {
                _map[state.Key] = state.Value;
            }
        }

        public int Size() => _map.Count;

        public int KeyAt(int index) => _map.Keys[index];

        public bool ValueAt(int index) => _map.Values[index];
    }
}
