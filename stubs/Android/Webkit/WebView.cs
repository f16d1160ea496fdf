// Stand-in for the Android host: Android.Webkit.WebView records what it was asked to load (Url) for the phone.
using Android.Content;

namespace Android.Webkit
{
    public partial class WebView : Android.Views.ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        public void LoadUrl(string url) => Url = url;

        /// <summary>
        /// Ignored here; Android's WebView sends page progress, titles and JavaScript dialogs to
        /// this client.
        /// </summary>
        public void SetWebChromeClient(WebChromeClient client)
        {
        }
    }

    public partial class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
    }

    public partial class WebChromeClient : Java.Lang.Object
    {
    }
}
