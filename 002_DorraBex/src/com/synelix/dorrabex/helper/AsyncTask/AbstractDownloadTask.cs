/*
 * Base class for background download tasks. It holds the task id, the shared core and the Android
 * context, and gives subclasses two helpers for their background work. Subclasses call
 * CheckConnection first: it records a failure and returns false when there is no connection, or
 * when the settings allow sync only over Wi‑Fi and the device is not on Wi‑Fi.
 * DownloadFileFromServer then streams a URL into a file, reporting progress and honouring
 * cancellation.
 */
using Android.Content;
using Android.OS;
using QualeVel;
using QualeVel.Internals;
using System;
using System.IO;
using System.Net;
using DorraBex.enums;
using com.synelix.dorrabex.fragments.dialogs;
using DorraBex.objects;
using Java.IO;
using Java.Net;
using File = Java.IO.File;

namespace com.synelix.dorrabex.helper.AsyncTask
{
    /// <summary>
    /// Progress values are nullable ints; the download helper reports them on a 0–80 scale.
    /// </summary>
    internal abstract class AbstractDownloadTask : ServtoothTask<Java.Lang.Void, int?, Java.Lang.Void>
    {
        protected readonly int _downloadTaskId;
        protected readonly core.ServtoothCore _core;
        protected readonly Context _context;
        /// <summary>
        /// When true, CheckConnection ignores the Wi‑Fi-only sync setting.
        /// </summary>
        private readonly bool _overrideWifiSetting;

        public AbstractDownloadTask(int downloadTaskId, ServtoothProgressDialog progressDialog, core.ServtoothCore core, Context context, bool overrideWifiSetting) : base(progressDialog)
        {
            _downloadTaskId = downloadTaskId;
            _core = core;
            _context = context;
            _overrideWifiSetting = overrideWifiSetting;
        }

        /// <summary>
        /// Same as the first constructor, but lets the caller choose whether the base dismisses the
        /// progress dialog after a successful run.
        /// </summary>
        public AbstractDownloadTask(int downloadTaskId, ServtoothProgressDialog progressDialog, bool hideProgressOnSuccess, core.ServtoothCore core, Context context, bool overrideWifiSetting) : base(progressDialog, hideProgressOnSuccess)
        {
            _downloadTaskId = downloadTaskId;
            _core = core;
            _context = context;
            _overrideWifiSetting = overrideWifiSetting;
        }

        /// <summary>
        /// Returns true once the whole body has been written to targetFile. With throwOnError
        /// false, a non-200 reply returns false instead of throwing DOWNLOAD_FILE_NOT_FOUND.
        /// Cancellation always throws DOWNLOAD_CANCELED and leaves any bytes already written in the
        /// file, so callers delete the file on exceptions.
        /// </summary>
        protected bool DownloadFileFromServer(string urlString, File targetFile, bool throwOnError = true)
        {
            using (HttpURLConnection connection = (HttpURLConnection)new URL(urlString).OpenConnection())
            {
                connection.Connect();

                if (connection.ResponseCode != (int) System.Net.HttpStatusCode.OK)
                {
                    if (throwOnError)
                    {
                        throw ServtoothException.CreateAndLogR(ServtoothFailure.DOWNLOAD_FILE_NOT_FOUND);
                    }
                    else
                    {
                        return false;
                    }
                }

                // ContentLength is -1 when the server sends no length; in that case no progress is
                // reported.
                int contentLength = connection.ContentLength;

                using (Stream inStream = connection.InputStream)
                using (Java.IO.OutputStream outStream = new FileOutputStream(targetFile))
                {
                    long total = 0;

                    byte[] buffer = new byte[8192];
                    int readSize;

                    while ((readSize = inStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Checked once per 8 KB chunk, so a cancel takes effect at the next read.
                        if (IsCancelled)
                        {
                            throw ServtoothException.CreateAndLogR(ServtoothFailure.DOWNLOAD_CANCELED);
                        }

                        total += readSize;

                        if (contentLength > 0)
                        {
                            // Scales progress to 0–80, leaving room for later steps. For example,
                            // 500,000 of 1,000,000 bytes gives 500000*80/1000000 = 40. total is a
                            // long, so total*80 does not overflow for large files.
                            OnProgressUpdate(new int?[] { (int)((total * 80) / contentLength) });
                        }

                        outStream.Write(buffer, 0, readSize);
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Sets Failure and returns false, so the caller skips its work and reports that failure in
        /// OnPostExecute.
        /// </summary>
        protected bool CheckConnection()
        {
            var settings = _core.DataHandler.GetSettings();
            var connectionState = _core.CheckConnectionState(_context);
            if (connectionState == ConnectionState.NOT_CONNECTED)
            {
                Failure = ServtoothFailure.DOWNLOAD_NO_CONNECTION;
                return false;
            }
            if (!_overrideWifiSetting && settings.DataSetSyncOnlyWlan && connectionState != ConnectionState.WIFI)
            {
                Failure = ServtoothFailure.DOWNLOAD_NO_WLAN;
                return false;
            }

            return true;
        }

        public interface IDownloadTaskCallback
        {
            void DownloadTaskDone(int downloadTaskId);

            void DownloadTaskFailed(int downloadTaskId, ServtoothFailure failure);
        }
    }
}
