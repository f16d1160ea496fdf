// Stand-in for the vendor's download server: serves the files under a folder on 127.0.0.1, GET only.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Server
{
    public static class FileServer
    {
        public static IDisposable Start(string root, int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            string fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    _ = Task.Run(() => Serve(context, fullRoot));
                }
            });
            return listener;
        }

        private static void Serve(HttpListenerContext context, string root)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                if (context.Request.HttpMethod != "GET")
                {
                    response.StatusCode = 405;
                }
                else if (!path.StartsWith(root, StringComparison.Ordinal) || !File.Exists(path))
                {
                    response.StatusCode = 404;
                }
                else
                {
                    byte[] content = File.ReadAllBytes(path);
                    response.ContentType = ContentType(path);
                    response.ContentLength64 = content.Length;
                    response.OutputStream.Write(content, 0, content.Length);
                }
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {response.StatusCode}");
            }
            finally
            {
                response.Close();
            }
        }

        private static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".xml":
                    return "application/xml";
                case ".txt":
                    return "text/plain; charset=utf-8";
                case ".pdf":
                    return "application/pdf";
                default:
                    return "application/octet-stream";
            }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string root = Path.Combine(AppContext.BaseDirectory, "files");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                stop.Set();
            }) { IsBackground = true }.Start();

            using (Start(root, port))
            {
                Console.WriteLine($"Serving {root} on http://127.0.0.1:{port}/ (Ctrl+C or end of input stops)");
                stop.Wait();
            }
        }
    }
}
