// Stand-in for the Android host: Android.Content.ContentValues and ContentResolver.
using System.Collections.Generic;
using System.IO;
using Android.StandIn;

namespace Android.Content
{
    public sealed partial class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void Put(string key, string value) => Values[key] = value;
        public void Put(string key, long value) => Values[key] = value;
        public void Put(string key, int value) => Values[key] = value;
        public void Put(string key, bool value) => Values[key] = value;
    }

    public partial class ContentResolver : Java.Lang.Object
    {
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            string path = Host.FilePathOf(uri);
            if (path == null || !File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            }
            return File.OpenRead(path);
        }

        /// <summary>
        /// The type is guessed only from the file extension, with application/octet-stream as the
        /// fallback, where Android asks the content provider, which can give null.
        /// </summary>
        public string GetType(Android.Net.Uri url)
        {
            switch (Path.GetExtension(Host.FilePathOf(url) ?? "").ToLowerInvariant())
            {
                case ".pdf":
                    return "application/pdf";
                case ".xml":
                case ".dorrabex":
                    return "text/xml";
                case ".txt":
                    return "text/plain";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
