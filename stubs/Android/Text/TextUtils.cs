// Stand-in for the Android host: Android.Text (TextUtils.TruncateAt) and the Android.Text.Util namespace the app imports.
namespace Android.Text
{
    public partial class TextUtils : Java.Lang.Object
    {
        public enum TruncateAt
        {
            /// <summary>
            /// Android also has Start, Middle and Marquee; only End here.
            /// </summary>
            End,
        }
    }
}

namespace Android.Text.Util
{
    internal static class Namespace
    {
    }
}
