// Stand-in for the Android host: Android.Content.Res assets (Assets/ of Host.AppDir), Configuration and ColorStateList.
using System.IO;
using Android.OS;
using Android.StandIn;

namespace Android.Content.Res
{
    public sealed partial class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public Stream Open(string fileName) => File.OpenRead(PathOf(fileName));

        public AssetFileDescriptor OpenFd(string fileName) => new AssetFileDescriptor(PathOf(fileName));

        private static string PathOf(string fileName)
        {
            string path = Path.Combine(Host.AppDir, "Assets", fileName);
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return path;
        }
    }

    public partial class AssetFileDescriptor : Java.Lang.Object
    {
        private readonly string _path;

        internal AssetFileDescriptor(string path)
        {
            _path = path;
        }

        public Stream CreateInputStream() => File.OpenRead(_path);
    }

    public partial class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
            // A new configuration starts with the default locale here, and the Locale getter falls
            // back to it. Android's defaults leave the locale list empty.
            Locales = new LocaleList(Java.Util.Locale.Default);
        }

        public Configuration(Configuration o)
        {
            Locales = o.Locales;
        }

        public LocaleList Locales { get; set; }

        public Java.Util.Locale Locale
        {
            get { return Locales != null && Locales.Size() > 0 ? Locales.Get(0) : Java.Util.Locale.Default; }
            set { Locales = new LocaleList(value); }
        }
    }

    public partial class ColorStateList : Java.Lang.Object
    {
    }
}
