/*
 * Drives the app's downloads against HTTP servers reached through Host.NetworkBase: data sets
 * fetched by the intro and the data-set page, the update at start, and manuals through
 * UpdateManualsTask. Some tests use the base AppSession sets up. Others point it at their own
 * server, either Server.FileServer over a temp folder or a TcpListener loop that can cut a
 * response short. Tasks report through Callback, and app.Run or app.WaitFor lets the work finish
 * before the asserts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Android.StandIn;
using com.synelix.dorrabex;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.objects.orm;
using com.synelix.dorrabex.helper.AsyncTask;
using DorraBex.enums;
using DorraBex.objects;
using Xunit;

namespace DorraBex.Tests
{
    // the vendor's server: the intro's downloads, the data-set page's download, the update at start, manuals
    public class DownloadTests
    {
        /// <summary>
        /// Loopback port 9; the failure tests expect requests here to fail.
        /// </summary>
        private const string CLOSED_PORT = "http://127.0.0.1:9";

        /// <summary>
        /// Resolved on every access, so after a restart it reaches the handler the core holds at
        /// that moment.
        /// </summary>
        private static DataHandler Data => ServtoothCore.GetInstance().DataHandler;

        /// <summary>
        /// Read through the current activity, so the expected text is in the app's current
        /// language.
        /// </summary>
        private static string Text(int id) => Host.CurrentActivity.GetString(id);

        [Fact]
        public void TheIntroStoresTheServersDataSetsAndManualsAndTheDataSetPageReplacesTheOnlineOnes()
        {
            using var app = new AppSession();
            Assert.True(ServtoothCore.GetInstance().HasDownloadedManuals(Host.CurrentActivity));
            // The intro run by AppSession has already downloaded, so the online version and
            // E-FLOAT-1's values are checked field by field.
            Assert.Equal("200", Data.GetSettings().CurrentOnlineDataSetVersion);
            DataSet single = Data.GetDataSetList().Single(d => d.DataSetName == "E-FLOAT-1");
            Assert.Equal((true, true, 63, FloatType.TWO, RelayType.NO, RelayType.NC, AlarmHandling.CONTINUOUS, 7, true, Outlet230Volt.ALARM, "Single pump, float switches"),
                (single.OnlineDataSet, single.SinglePump, single.NominalCurrentOne, single.FloatType, single.RelayPumpOne, single.RelayPumpTwo, single.AlarmHandling,
                single.ForcedStartInterval, single.ExternalEngineProtection, single.Outlet230Volt, single.DataSetDescription));

            // An own data set added before the download must survive it. The online sets come back
            // with Ids above own.Id and in the same number as before, so the total is that number
            // plus one.
            DataSet own = Data.AddDataSet(new DataSet { DataSetName = "MY-OWN" });
            int online = Data.GetDataSetList().Count(d => d.OnlineDataSet);
            Assert.Contains(Text(Resource.String.dataset_done), app.Do("drawer 4", "menu action_download_data_sets"));
            Assert.Contains("E-FLOAT-1", app.Do("tap button1"));
            var list = Data.GetDataSetList();
            Assert.Equal(online, list.Count(d => d.OnlineDataSet && d.Id > own.Id));
            Assert.Equal(online + 1, list.Count);
        }

        [Fact]
        public void TheUpdateAtStartRunsOnlyWhenTheSyncIntervalIsDue()
        {
            using var app = new AppSession();
            // Stores a DAILY interval with the last sync set ago before now, restarts, and returns
            // the stored last sync. It is unchanged if no update ran and near now if one did.
            DateTime LastSyncAfterRestart(TimeSpan ago)
            {
                ServtoothSettings settings = Data.GetSettings();
                settings.DataSetSyncInterval = SyncInterval.DAILY;
                settings.LastDataSetSync = DateTime.Now - ago;
                Data.UpdateSettings(settings);
                app.Restart();
                return Data.GetSettings().LastDataSetSync;
            }

            DateTime notDue = DateTime.Now.AddHours(-20);
            // 20 hours is within a day, so the value must stay within five seconds of the one
            // written. Two days is past due, so the restart must have stamped a time within the
            // last minute.
            Assert.InRange(LastSyncAfterRestart(TimeSpan.FromHours(20)), notDue.AddSeconds(-5), notDue.AddSeconds(5));
            Assert.InRange(LastSyncAfterRestart(TimeSpan.FromDays(2)), DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        /// <summary>
        /// DownloadTaskDone clears Failure to null and DownloadTaskFailed stores the reported
        /// failure, so a caller that presets a value can tell when either one has been called.
        /// </summary>
        private sealed class Callback : AbstractDownloadTask.IDownloadTaskCallback
        {
            public ServtoothFailure? Failure;

            public void DownloadTaskDone(int downloadTaskId) => Failure = null;

            public void DownloadTaskFailed(int downloadTaskId, ServtoothFailure failure) => Failure = failure;
        }

        [Fact]
        public void AManualsIndexThatIsRejectedDownloadsNoManual()
        {
            using var app = new AppSession(throughIntro: false);
            string root = Path.Combine(app.DataDir, "server");
            Directory.CreateDirectory(Path.Combine(root, "app"));
            File.WriteAllText(Path.Combine(root, "app", "manual_pcm_de_20240301.pdf"), "%PDF-1.4");
            // Binding to port 0 gets a free port number, which is then released for the file
            // server to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using IDisposable server = Server.FileServer.Start(root, port);
            Host.NetworkBase = "http://127.0.0.1:" + port;

            // no header; an entry that does not start with its number; a file name without a date
            foreach (string index in new[] { "2\n1manual_pcm_de_20240301.pdf\n", "Eintraege:1\nmanual_pcm_de_20240301.pdf\n", "Eintraege:1\n1manual.pdf\n" })
            {
                // Each case rewrites the index before running. Each must fail with
                // DOWNLOAD_INFO_FILE_INVALID and leave the manuals folder empty, so the one real
                // file is never fetched.
                File.WriteAllText(Path.Combine(root, "app", "inhalt.txt"), index);
                var callback = new Callback();
                new UpdateManualsTask(1, Host.CurrentActivity, callback, true).Execute();
                // app.Run is called so the task has finished before its callback is read.
                app.Run();
                Assert.Equal(ServtoothFailure.DOWNLOAD_INFO_FILE_INVALID, callback.Failure);
                Assert.Empty(ServtoothCore.GetInstance().GetDownloadedManualsDir(Host.CurrentActivity).ListFiles());
            }
        }

        [Fact]
        public void AManualWhoseDownloadBreaksOffIsDownloadedAgainByTheNextUpdate()
        {
            using var app = new AppSession(throughIntro: false);
            // 9 header bytes plus 4000 gives 4009, so a cut at 100 bytes falls far short of the
            // announced length.
            byte[] manual = Encoding.ASCII.GetBytes("%PDF-1.4\n" + new string('x', 4000));
            bool breakOff = true;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // the index in full; the manual cut off after 100 bytes while breakOff holds
            Task.Run(async () =>
            {
                while (true)
                {
                    using TcpClient client = await listener.AcceptTcpClientAsync();
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    // The request line picks the body, the index for inhalt.txt and the manual for
                    // anything else, and the loop then skips headers up to the blank line.
                    bool index = reader.ReadLine().Contains("inhalt.txt");
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    byte[] body = index ? Encoding.ASCII.GetBytes("Eintraege:1\n1manual_pcm_de_20240301.pdf\n") : manual;
                    // Content-Length always gives the full body length, so when the response stops
                    // at 100 bytes and the connection closes, the client sees a short body.
                    stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
                    stream.Write(body, 0, index || !breakOff ? body.Length : 100);
                }
            });
            Host.NetworkBase = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

            // Presets UNKNOWN and waits until the callback changes it. Null then means done, and
            // any other value is the reported failure.
            ServtoothFailure? Update()
            {
                var callback = new Callback { Failure = ServtoothFailure.UNKNOWN };
                new UpdateManualsTask(1, Host.CurrentActivity, callback, true).Execute();
                app.WaitFor(() => callback.Failure != ServtoothFailure.UNKNOWN);
                return callback.Failure;
            }

            // The cut run must report a failure. The full run must then succeed and leave a file
            // byte for byte equal to the manual, so the broken first copy did not stop the retry.
            Assert.NotNull(Update());
            breakOff = false;
            Assert.Null(Update());
            listener.Stop();
            string file = Path.Combine(ServtoothCore.GetInstance().GetDownloadedManualsDir(Host.CurrentActivity).Path, "manual_pcm_de_20240301.pdf");
            Assert.Equal(manual, File.ReadAllBytes(file));
        }

        [Fact]
        public void WithTheServerStoppedTheIntroOffersRetryOrDefaultAndTheDataSetPageShowsItsError()
        {
            using (var app = new AppSession())
            {
                Host.NetworkBase = CLOSED_PORT;
                int count = Data.GetDataSetList().Count;
                // The data-set page's download against the closed port must show the error title
                // and leave the list size unchanged.
                Assert.Contains(Text(Resource.String.dataset_download_error_title), app.Do("drawer 4", "menu action_download_data_sets"));
                Assert.Equal(count, Data.GetDataSetList().Count);
            }

            using (var app = new AppSession(throughIntro: false))
            {
                Host.NetworkBase = CLOSED_PORT;
                // Two intro steps and the privacy acceptance come first; the next tap starts the
                // download, which fails.
                app.Do("tap intro_action", "tap intro_action", "tap accept_privacy");
                Assert.Contains(Text(Resource.String.intro_get_site_description_fail), app.Do("tap intro_action"));
                // button1 retries and fails again; button2 moves on to the manuals, which fail
                // too. One more button2 and the last step reach Home with no online data sets
                // stored.
                Assert.Contains(Text(Resource.String.intro_get_site_description_fail), app.Do("tap button1"));
                Assert.Contains(Text(Resource.String.intro_get_manuals_fail), app.Do("tap button2"));
                app.Do("tap button2", "tap intro_action");
                Assert.Equal("Home", app.Screen.Title);
                Assert.False(Data.HasOnlineDataSets());
            }
        }
    }
}
