// Stand-in for the Android host: Android.OS values (Bundle, Binder, Build, LocaleList, ParcelUuid, PowerManager).
using System.Collections.Generic;

namespace Android.OS
{
    public sealed partial class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public string GetString(string key) => Get(key) as string;

        // the value put under key (string, bool, int, string[], Uri, Intent), or null
        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        internal void Put(string key, object value) => _values[key] = value;
    }

    public partial interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public partial interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public partial class Binder : Java.Lang.Object, IBinder
    {
    }

    public static partial class Build
    {
        public static partial class VERSION
        {
            /// <summary>
            /// This is always 34 here, whereas a device reports its own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)34;
        }
    }

    public enum BuildVersionCodes
    {
        JellyBeanMr1 = 17,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        R = 30,
        S = 31,
    }

    public sealed partial class LocaleList : Java.Lang.Object
    {
        private readonly Java.Util.Locale[] _locales;

        public LocaleList(params Java.Util.Locale[] list)
        {
            _locales = list;
        }

        public static LocaleList Default { get; set; }

        public Java.Util.Locale Get(int index) => _locales[index];

        public int Size() => _locales.Length;
    }

    public sealed partial class ParcelUuid : Java.Lang.Object, IParcelable
    {
        private readonly Java.Util.UUID _uuid;

        public ParcelUuid(Java.Util.UUID uuid)
        {
            _uuid = uuid;
        }

        public override string ToString() => _uuid.ToString();
    }

    public sealed partial class PowerManager : Java.Lang.Object
    {
        /// <summary>
        /// The level, flags and tag are ignored here, and the returned lock only sets a flag, while
        /// on a device a partial wake lock keeps the CPU awake.
        /// </summary>
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public sealed partial class WakeLock : Java.Lang.Object
        {
            private bool _held;

            public void Acquire() => _held = true;

            public void Release() => _held = false;
        }
    }

    public enum WakeLockFlags
    {
        Partial = 1,
    }
}
