// Stand-in for the Android host: the phone's UI thread queue, folders, settings and what went to other apps.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Android.Content;

namespace Android.StandIn
{
    public static partial class Host
    {
        private static readonly object _lock = new object();
        private static List<(DateTime Due, long Seq, Action Action)> _queue = new List<(DateTime, long, Action)>();
        private static long _seq;
        private static long _offsetMillis;
        private static int _busy;
        private static Thread _uiThread;
        private static readonly Stopwatch _lastPost = Stopwatch.StartNew();
        private static readonly Dictionary<string, string> _resourceDirs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static string _resourceDirsOf;
        private static Context _appContext;
        private static string _manifestFile;
        private static XDocument _manifest;

        public static string AppDir { get; set; } = System.AppContext.BaseDirectory;
        public static string DataDir { get; set; } = Path.GetFullPath(Environment.GetEnvironmentVariable("PHONE_DATA_DIR") ?? "phone-data");
        public static string NetworkBase { get; set; } = Environment.GetEnvironmentVariable("PHONE_NET_BASE");
        public static List<Intent> ExternalIntents { get; private set; } = new List<Intent>();
        /// <summary>
        /// A clock that AdvanceTime moves ahead and Reset puts back, so delayed posts fall due
        /// without real waiting; a device's uptime clock, which drives its delayed messages, cannot
        /// be moved.
        /// </summary>
        public static DateTime Now => DateTime.Now.AddMilliseconds(Interlocked.Read(ref _offsetMillis));

        public static Context AppContext
        {
            get { return _appContext ??= new Context(); }
            set { _appContext = value; }
        }

        /// <summary>
        /// Whichever thread asks first becomes the UI thread, and RunUntilIdle and Reset take it
        /// over for their caller, whereas on Android the main thread is fixed when the process
        /// starts.
        /// </summary>
        public static bool IsUiThread
        {
            get
            {
                Interlocked.CompareExchange(ref _uiThread, Thread.CurrentThread, null);
                return _uiThread == Thread.CurrentThread;
            }
        }

        // part A resets its own registries here
        static partial void ResetUi();

        // AppDir/AndroidManifest.xml, or AppDir/Properties/AndroidManifest.xml as the build copies it
        public static string ManifestFile => new[] { Path.Combine(AppDir, "AndroidManifest.xml"), Path.Combine(AppDir, "Properties", "AndroidManifest.xml") }.FirstOrDefault(File.Exists);

        public static XDocument Manifest
        {
            get
            {
                string file = ManifestFile;
                if (file != _manifestFile)
                {
                    _manifest = file == null ? null : XDocument.Load(file);
                    _manifestFile = file;
                }
                return _manifest;
            }
        }

        public static string PackageName => (string)Manifest?.Root.Attribute("package");

        // the file behind a file:// or FileProvider content:// uri
        public static string FilePathOf(Android.Net.Uri uri) => uri == null || (uri.Scheme != "file" && uri.Scheme != "content") ? null : uri.Path;

        public static void Post(Action a) => PostDelayed(a, 0);

        /// <summary>
        /// Unlike Android's main looper, nothing runs by itself: a posted action waits in the queue
        /// until RunUntilIdle takes it, earliest due first and, at equal times, in posting order.
        /// </summary>
        public static void PostDelayed(Action a, long delayMillis)
        {
            lock (_lock)
            {
                _queue.Add((Now.AddMilliseconds(Math.Max(0, delayMillis)), _seq++, a));
                _lastPost.Restart();
                Monitor.PulseAll(_lock);
            }
        }

        public static void RemoveCallbacks(Action a)
        {
            lock (_lock) _queue.RemoveAll(q => q.Action == a);
        }

        // background work the stand-in itself started (AsyncTask, ...): RunUntilIdle waits for it
        internal static void BeginWork() => Interlocked.Increment(ref _busy);

        internal static void EndWork()
        {
            lock (_lock)
            {
                _busy--;
                _lastPost.Restart();
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Unlike a looper, which never returns, this runs due actions on the calling thread and
        /// returns false if the app does not settle within the timeout.
        /// </summary>
        public static bool RunUntilIdle(int timeoutMillis = 10000)
        {
            _uiThread = Thread.CurrentThread;
            var watch = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            long completed = -1;
            while (watch.ElapsedMilliseconds < timeoutMillis)
            {
                Action next = null;
                lock (_lock)
                {
                    var now = Now;
                    int i = -1;
                    for (int k = 0; k < _queue.Count; k++)
                    {
                        if (_queue[k].Due <= now && (i < 0 || _queue[k].Due < _queue[i].Due || (_queue[k].Due == _queue[i].Due && _queue[k].Seq < _queue[i].Seq)))
                        {
                            i = k;
                        }
                    }
                    if (i >= 0)
                    {
                        next = _queue[i].Action;
                        _queue.RemoveAt(i);
                    }
                    else
                    {
                        // idle: no stand-in work, no pending pool work, and nothing moved (posts, pool items done) for 50 ms
                        long nowCompleted = ThreadPool.CompletedWorkItemCount;
                        if (_busy > 0 || ThreadPool.PendingWorkItemCount > 0 || nowCompleted != completed || _lastPost.ElapsedMilliseconds < quiet.ElapsedMilliseconds)
                        {
                            quiet.Restart();
                        }
                        completed = nowCompleted;
                        if (quiet.ElapsedMilliseconds >= 50)
                        {
                            // a message due within a moment (a short PostDelayed) is not waited for: its time is let pass
                            var soon = _queue.Where(q => (q.Due - now).TotalMilliseconds <= ShortDelayMillis).Select(q => q.Due).DefaultIfEmpty().Max();
                            if (soon == default)
                            {
                                return true;
                            }
                            AdvanceTime((long)Math.Ceiling((soon - now).TotalMilliseconds));
                            continue;
                        }
                        Monitor.Wait(_lock, 10);
                    }
                }
                if (next != null)
                {
                    next();
                    quiet.Restart();
                }
            }
            return false;
        }

        private const int ShortDelayMillis = 500;

        // waits up to the given time for a message that background work posts; true when one is due
        public static bool WaitForPost(int timeoutMillis)
        {
            var watch = Stopwatch.StartNew();
            lock (_lock)
            {
                while (!_queue.Any(q => q.Due <= Now))
                {
                    long left = timeoutMillis - watch.ElapsedMilliseconds;
                    if (left <= 0)
                    {
                        return false;
                    }
                    Monitor.Wait(_lock, (int)Math.Min(left, 50));
                }
                return true;
            }
        }

        public static void AdvanceTime(long millis) => Interlocked.Add(ref _offsetMillis, millis);

        /// <summary>
        /// Only the language qualifier is tried (folder-language, then the plain folder), and only
        /// .xml or .png files match, while Android also weighs region, density, orientation and
        /// other qualifiers.
        /// </summary>
        public static string FindResourceFile(string folder, string name, string language = null)
        {
            language ??= Java.Util.Locale.Default?.Language;
            string dir = FindResourceDir(string.IsNullOrEmpty(language) ? null : folder + "-" + language) ?? FindResourceDir(folder);
            if (dir == null)
            {
                return null;
            }
            foreach (var file in Directory.GetFiles(dir))
            {
                string fileName = Path.GetFileName(file);
                if (string.Equals(fileName, name + ".xml", StringComparison.OrdinalIgnoreCase) || string.Equals(fileName, name + ".png", StringComparison.OrdinalIgnoreCase))
                {
                    return file;
                }
            }
            return string.IsNullOrEmpty(language) ? null : FindResourceFile(folder, name, "");
        }

        internal static string FindResourceDir(string folder)
        {
            if (folder == null)
            {
                return null;
            }
            lock (_resourceDirs)
            {
                string root = Path.Combine(AppDir, "Resources");
                if (_resourceDirsOf != root)
                {
                    _resourceDirs.Clear();
                    _resourceDirsOf = root;
                    if (Directory.Exists(root))
                    {
                        foreach (var d in Directory.GetDirectories(root))
                        {
                            _resourceDirs[Path.GetFileName(d)] = d;
                        }
                    }
                }
                return _resourceDirs.TryGetValue(folder, out var dir) ? dir : null;
            }
        }

        public static void Reset()
        {
            lock (_lock)
            {
                _queue = new List<(DateTime, long, Action)>();
                _offsetMillis = 0;
                _busy = 0;
            }
            _uiThread = Thread.CurrentThread;
            ExternalIntents = new List<Intent>();
            _appContext = null;
            _resourceDirsOf = null;
            Java.Util.Locale.Default = null;
            Context.ResetRegistries();
            AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.ResetAll();
            Android.Content.Res.Resources.ResetCache();
            _manifestFile = null;
            ResetUi();
        }
    }
}
