// Stand-in for the Android host: java.net URL connections on HttpClient; Host.NetworkBase takes every request, path and query kept.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.StandIn;

namespace Java.Net
{
    public sealed partial class URL : Java.Lang.Object
    {
        private readonly Uri _uri;

        public URL(string spec)
        {
            // A spec that is not an absolute URI throws plain IOException here, while Java throws
            // MalformedURLException, a subclass of IOException.
            if (!Uri.TryCreate(spec, UriKind.Absolute, out _uri))
            {
                throw new Java.IO.IOException("no protocol: " + spec);
            }
        }

        public URLConnection OpenConnection() => new HttpURLConnection(_uri);

        public override string ToString() => _uri.ToString();
    }

    public abstract partial class URLConnection : Java.Lang.Object
    {
        public abstract void Connect();
    }

    public partial class HttpURLConnection : URLConnection
    {
        private static readonly HttpClient _client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(10) }) { Timeout = TimeSpan.FromSeconds(60) };

        private readonly Uri _uri;
        private HttpResponseMessage _response;

        internal HttpURLConnection(Uri uri)
        {
            _uri = uri;
        }

        public int ResponseCode
        {
            get
            {
                Connect();
                return (int)_response.StatusCode;
            }
        }

        public int ContentLength
        {
            get
            {
                Connect();
                return (int?)_response.Content.Headers.ContentLength ?? -1;
            }
        }

        public Stream InputStream
        {
            get
            {
                if (ResponseCode >= 400)
                {
                    throw new Java.IO.FileNotFoundException(_uri.ToString());
                }
                return _response.Content.ReadAsStream();
            }
        }

        public override void Connect()
        {
            if (_response != null)
            {
                return;
            }
            Uri target = _uri;
            if (!string.IsNullOrEmpty(Host.NetworkBase))
            {
                var baseUri = new Uri(Host.NetworkBase);
                target = new UriBuilder(_uri) { Scheme = baseUri.Scheme, Host = baseUri.Host, Port = baseUri.Port }.Uri;
            }
            try
            {
                _response = _client.Send(new HttpRequestMessage(HttpMethod.Get, target), HttpCompletionOption.ResponseHeadersRead);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                throw new Java.IO.IOException($"failed to connect to {target}: {e.Message}", e);
            }
        }

        protected override void Dispose(bool disposing) => _response?.Dispose();
    }
}
