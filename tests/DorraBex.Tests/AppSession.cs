using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorraBex.Tests
{
    // The app as the phone starts it: a fresh data folder, the server stand-in, the phone's screen and commands.
    public sealed class AppSession : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port. The probe is stopped so the file server can
        /// bind it. Being Lazy, one server serves the whole test run and starts on first use.
        /// </summary>
        private static readonly Lazy<string> SERVER = new Lazy<string>(() =>
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server.FileServer.Start(Path.Combine(AppContext.BaseDirectory, "files"), port);
            return "http://127.0.0.1:" + port;
        });

        public static string ServerBase => SERVER.Value;

        public Screen Screen { get; } = new Screen();

        public string DataDir { get; }

        // starts the app; throughIntro: the first start's intro (privacy, downloads from the server stand-in) is gone through
        public AppSession(bool throughIntro = true, Intent intent = null, string dataDir = null)
        {
            // A data folder handed in is reused. Otherwise each session gets a new empty one.
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "dorrabex-test-" + Guid.NewGuid().ToString("N"));
            // a new phone: the demo units as they are made, not as an earlier test left them
            typeof(DorraBex.helper.TestDataCreator).GetField("_testDevices", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Start(intent);
            if (throughIntro)
            {
                Do("tap intro_action", "tap intro_action", "tap accept_privacy", "tap intro_action", "tap intro_action");
                Assert.Equal("Home", Screen.Title);
            }
        }

        public void Start(Intent intent = null)
        {
            // DataDir and NetworkBase are set after the reset and before Start, so the started app
            // sees them.
            Host.Reset();
            Host.DataDir = DataDir;
            Host.NetworkBase = ServerBase;
            Host.Start(intent);
            Run();
        }

        // the commands of the phone, one after the other, each run until the app is idle; the screen after them
        public string Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                Screen.Do(command);
                Run();
            }
            return Screen.Print();
        }

        public View Find(string idName) => Screen.Find(idName);

        public T Find<T>(string idName) where T : View => (T)Screen.Find(idName);

        /// <summary>
        /// A false from RunUntilIdle fails the test.
        /// </summary>
        public void Run() => Assert.True(Host.RunUntilIdle(), "the app did not come to rest");

        // a unit answers in the background in real time: runs the app until the condition holds
        public void WaitFor(Func<bool> condition)
        {
            // That is at most 100 rounds of 50 ms, about 5 seconds, before the assertion fails.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
                Run();
            }
            Assert.True(condition());
        }

        // leaves the app as its user does (back until it is closed) and starts it again
        public void Restart(Intent intent = null)
        {
            Quit();
            Start(intent);
        }

        private void Quit()
        {
            // There are at most ten back presses. An activity still open after them is finished
            // directly.
            for (int i = 0; i < 10 && Host.CurrentActivity != null; i++)
            {
                Host.Back();
                Run();
            }
            Host.CurrentActivity?.Finish();
            Run();
        }

        public void Dispose()
        {
            Quit();
            Host.Reset();
            try
            {
                // A folder the app never made throws DirectoryNotFoundException, an IOException,
                // and is ignored like a folder still in use.
                Directory.Delete(DataDir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
