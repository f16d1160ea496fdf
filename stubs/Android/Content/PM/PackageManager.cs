// Stand-in for the Android host: Android.Content.PM, the package manager reads the app's AndroidManifest.xml.
using System.Xml.Linq;
using Android.StandIn;

namespace Android.Content.PM
{
    public partial class PackageManager : Java.Lang.Object
    {
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";

        internal static readonly PackageManager Instance = new PackageManager();

        private static readonly XNamespace _android = "http://schemas.android.com/apk/res/android";

        /// <summary>
        /// Every feature is reported as present, whatever the name, where Android answers from the
        /// device's real hardware and software features.
        /// </summary>
        public bool HasSystemFeature(string name) => true;

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            XElement manifest = Host.Manifest?.Root;
            if (manifest == null || packageName != Host.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo
            {
                VersionName = (string)manifest.Attribute(_android + "versionName"),
                VersionCode = (int?)manifest.Attribute(_android + "versionCode") ?? 0,
            };
        }

        public partial class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    public partial class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}
