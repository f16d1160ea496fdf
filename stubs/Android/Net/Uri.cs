// Stand-in for the Android host: Android.Net.Uri and the ConnectivityManager (always on Wi-Fi).
namespace Android.Net
{
    public sealed partial class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly System.Uri _uri;

        private Uri(System.Uri uri)
        {
            _uri = uri;
        }

        /// <summary>
        /// A string that System.Uri cannot parse as absolute throws UriFormatException here, while
        /// Android's Uri.Parse takes it without validating.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(new System.Uri(uriString));

        public string Scheme => _uri.Scheme;
        public string Path => System.Uri.UnescapeDataString(_uri.AbsolutePath);

        public override string ToString() => _uri.ToString();
        public override bool Equals(object obj) => obj is Uri u && u._uri == _uri;
        public override int GetHashCode() => _uri.GetHashCode();
    }

    public partial class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
    }

    public partial class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
        public ConnectivityType Type => ConnectivityType.Wifi;
    }

    public enum ConnectivityType
    {
        Wifi = 1,
    }
}
