// Stand-in for the Android host: AndroidX.Core.Content (FileProvider, ContextCompat) and AndroidX.Core.Content.PM.
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;

namespace AndroidX.Core.Content
{
    public partial class FileProvider : Java.Lang.Object
    {
        // content://<authority>/<absolute path of the file>; Host.FilePathOf maps it back
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // Any path is accepted and kept whole. The real FileProvider maps only its configured
            // roots and throws for files outside them.
            return Android.Net.Uri.Parse("content://" + authority + string.Join("/", file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString)));
        }
    }

    public partial class ContextCompat : Java.Lang.Object
    {
        public static ColorStateList GetColorStateList(Context context, int id)
        {
            context.Resources.GetColor(id);
            return new ColorStateList();
        }
    }
}

namespace AndroidX.Core.Content.PM
{
    public partial class PackageInfoCompat : Java.Lang.Object
    {
        public static long GetLongVersionCode(PackageInfo info) => info.VersionCode;
    }
}
