/*
 * Background tasks for downloading and importing data. UpdateManualsTask fetches an index file and
 * splits each entry into a name and a Date part. It compares these with the manuals already
 * stored, downloads new or changed ones and deletes each replaced file.
 * DownloadAndParseDataSetsTask downloads an XML file to a temporary file, validates it and parses
 * it into the core's DataHandler; ParseDataSetsTask does the same with a file already on the
 * device. The other tasks derive from ServtoothTask, which shows a progress dialog, turns
 * exceptions from DoAsync into a Failure value and dismisses the dialog afterwards; subclasses
 * read Failure in OnPostExecute to report through a callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using QualeVel;
using QualeVel.Internals;
using DorraBex.bluetooth.commandwrapper;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.helper;
using com.synelix.dorrabex.fragments.dataset;
using com.synelix.dorrabex.fragments.dialogs;
using DorraBex.enums;
using DorraBex.interfaces;
using DorraBex.objects;
using DorraBex.xml;
using Java.IO;
using PowerManager = Android.OS.PowerManager;
using File = Java.IO.File;
using static Android.OS.PowerManager;

namespace com.synelix.dorrabex.helper.AsyncTask
{
    internal class UpdateManualsTask : AbstractDownloadTask
    {
        private const string INFO_FILE_NAME = "inhalt.txt";
        /// <summary>
        /// The cleaned index text must start with this header; the rest of that first line may only
        /// be digits.
        /// </summary>
        private const string INFO_FILE_ENTRIES_HEADER = "Eintraege:";
        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(UpdateManualsTask));

        private readonly AbstractDownloadTask.IDownloadTaskCallback _callback;
        /// <summary>
        /// Partial wake lock, acquired in OnPreExecute and released in OnPostExecute, so the CPU
        /// keeps running while the update is in progress.
        /// </summary>
        private PowerManager.WakeLock _mWakeLock;

        /// <summary>
        /// Convenience constructor: task id -1, no progress dialog, no callback, and the Wi‑Fi-only
        /// setting respected.
        /// </summary>
        public UpdateManualsTask(Android.Content.Context context) : this(-1, context, null, false)
        {
        }

        public UpdateManualsTask(int downloadTaskId, Android.Content.Context context, AbstractDownloadTask.IDownloadTaskCallback callback, bool overrideWlanSetting) : this(downloadTaskId, context, null, callback, overrideWlanSetting)
        {
        }

        /// <summary>
        /// Digits stripped from the start of each name by GetDocInfo, so a leading index such as
        /// the 3 in 3Pump_Guide_0042.pdf is dropped.
        /// </summary>
        private readonly char[] _trimCharArray = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        public UpdateManualsTask(int downloadTaskId, Android.Content.Context context, ServtoothProgressDialog progressDialog, AbstractDownloadTask.IDownloadTaskCallback callback, bool overrideWlanSetting = false)
            : base(downloadTaskId, progressDialog, core.ServtoothCore.GetInstance(), context, overrideWlanSetting)
        {
            _callback = callback;
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();

            // Acquired here on the UI thread before DoAsync starts, so the device stays awake for
            // the whole background run.
            PowerManager pm = (PowerManager)_context.GetSystemService(Android.Content.Context.PowerService);
            _mWakeLock = pm.NewWakeLock(WakeLockFlags.Partial, Class.Name);
            _mWakeLock.Acquire();
        }

        /// <summary>
        /// Runs the update as connection check, index download and validation, comparison with
        /// local files, then downloads. Exceptions are caught here, so the base class's handler is
        /// not reached. Failure becomes the ServtoothException's failure, or INTERNAL for any other
        /// exception.
        /// </summary>
        protected override Java.Lang.Void DoAsync(params Java.Lang.Void[] @params)
        {
            File tempFile = null;

            try
            {
                if (CheckConnection())
                {
                    string[] fileContent = DownloadAndValidateInfoFile();
                    List<(string NewName, string OldName)> toBeDownloaded = CheckForNeccessaryUpdates(fileContent);
                    DownladManuals(toBeDownloaded);
                }
            }
            catch (Exception e)
            {
                ServtoothFailure failure = e is ServtoothException se ? se.Failure : ServtoothFailure.INTERNAL;
                Failure = failure;
                LOGGER.Log(e);
            }
            finally
            {
                if (tempFile != null && !tempFile.Delete())
                {
                    LOGGER.Log("Could not delete temp file.");
                }
            }

            return null;
        }
        /// <summary>
        /// Saves the index into the app's files directory under INFO_FILE_NAME, overwriting any
        /// earlier copy, and returns its validated entry lines. A non-200 reply throws
        /// DOWNLOAD_FILE_NOT_FOUND because throwOnError is left true.
        /// </summary>
        private string[] DownloadAndValidateInfoFile()
        {
            using (File tempFile = new File(_context.FilesDir, INFO_FILE_NAME))
            {
                DownloadFileFromServer("https://manuals.example/app/inhalt.txt", tempFile);
                string fileContent = System.IO.File.ReadAllText(tempFile.Path);
                return ValidateAndPrepareInforFileContent(fileContent);
            }
        }

        /// <summary>
        /// Returns one slot per line after the header; a blank line leaves a null slot, which
        /// GetRemoteDocumentList skips. Throws DOWNLOAD_INFO_FILE_INVALID for empty text, a missing
        /// header, no non-blank entry lines, or an entry not starting with a digit.
        /// </summary>
        private string[] ValidateAndPrepareInforFileContent(string fileContent)
        {
            if (string.IsNullOrWhiteSpace(fileContent))
            {
                throw ServtoothException.Create(ServtoothFailure.DOWNLOAD_INFO_FILE_INVALID);
            }

            fileContent = fileContent.Trim();
            // Normalises line breaks: "\r\n" first becomes "\n\n" and then "\n". Replace runs only
            // once, so three newlines in a row still leave one blank line, which the loop below
            // tolerates.
            fileContent = fileContent.Replace("\r", "\n");
            fileContent = fileContent.Replace("\n\n", "\n");
            if (!fileContent.StartsWith(INFO_FILE_ENTRIES_HEADER))
            {
                throw ServtoothException.Create(ServtoothFailure.DOWNLOAD_INFO_FILE_INVALID);
            }

            string[] parts = fileContent.Split("\n");
            if (parts.Length < 2)
            {
                throw ServtoothException.Create(ServtoothFailure.DOWNLOAD_INFO_FILE_INVALID);
            }

            // Accepts the header alone or the header followed by digits; All on an empty string is
            // true.
            if (!parts[0].Replace(INFO_FILE_ENTRIES_HEADER, "").All(char.IsDigit))
            {
                throw ServtoothException.Create(ServtoothFailure.DOWNLOAD_INFO_FILE_INVALID);
            }

            string[] fileContentParts = new string[parts.Length - 1];
            var foundData = false;
            // Starts at 1 to skip the header line; writing to i-1 keeps slots aligned with the
            // input lines.
            for (int i = 1; i < parts.Length; i++)
            {
                string part = parts[i];

                if (string.IsNullOrWhiteSpace(part))
                {
                    continue;
                }

                foundData = true;

                if (!char.IsDigit(part[0]))
                {
                    throw ServtoothException.Create(ServtoothFailure.DOWNLOAD_INFO_FILE_INVALID);
                }
                fileContentParts[i - 1] = part;
            }

            // Rejects an index whose lines after the header are all blank.
            if (!foundData)
            {
                throw ServtoothException.Create(ServtoothFailure.DOWNLOAD_INFO_FILE_INVALID);
            }

            return fileContentParts;
        }

        /// <summary>
        /// Builds (remote file name, local file name to replace or null) pairs. Both lists are
        /// keyed by the lowercased name part. An entry is included when no local manual has that
        /// key, or when the Date parts differ ignoring case. Local manuals missing from the index
        /// are left in place.
        /// </summary>
        private List<(string NewName, string OldName)> CheckForNeccessaryUpdates(string[] remoteDocList)
        {
            var result = new List<(string NewName, string OldName)>();
            using (File filesDir = _core.GetDownloadedManualsDir(_context))
            {
                Dictionary<string, (string Date, string Name)> localDocList = GetLocalDocumentList(filesDir);
                Dictionary<string, (string Date, string Name)> serverDocList = GetRemoteDocumentList(remoteDocList);

                if (serverDocList.Count > 0)
                {
                    foreach (var entry in serverDocList)
                    {
                        if (localDocList.ContainsKey(entry.Key) == false || localDocList[entry.Key].Date.Equals(entry.Value.Date, StringComparison.InvariantCultureIgnoreCase) == false)
                        {
                            if (localDocList.ContainsKey(entry.Key))
                            {
                                result.Add((entry.Value.Name, localDocList[entry.Key].Name));
                            }
                            else
                            {
                                result.Add((entry.Value.Name, null));
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps each local file accepted by UpdateDocumentsFileFilter to its Date part and file
        /// name. When two files share a lowercased name, the later one in ListFiles order wins.
        /// </summary>
        private Dictionary<string, (string Date, string Name)> GetLocalDocumentList(File filesDir)
        {
            var result = new Dictionary<string, (string, string)>();
            Java.IO.IFileFilter fileFilter = new UpdateDocumentsFileFilter();

            foreach (File file in filesDir.ListFiles(fileFilter))
            {
                (string Name, string Date, string Filename) docInfo = GetDocInfo(file.Name);
                result[docInfo.Name.ToLower()] = (docInfo.Date, docInfo.Filename);
            }

            return result;
        }
        /// <summary>
        /// Same mapping for the index entries; a duplicate name keeps its last entry.
        /// </summary>
        private Dictionary<string, (string Date, string Name)> GetRemoteDocumentList(string[] fileContentParts)
        {
            var result = new Dictionary<string, (string, string)>();

            foreach (string docInfoString in fileContentParts)
            {
                if (docInfoString == null)
                {
                    continue;
                }

                (string Name, string Date, string Filename) docInfo = GetDocInfo(docInfoString);
                result[docInfo.Name.ToLower()] = (docInfo.Date, docInfo.Filename);
            }

            return result;
        }

        /// <summary>
        /// Splits a file name at its last underscore after dropping leading digits and the
        /// extension. For 3Pump_Guide_0042.pdf: trimmed to Pump_Guide_0042.pdf, base
        /// Pump_Guide_0042, last underscore at 10 so the split is at 11. This gives Name
        /// Pump_Guide_ (trailing underscore kept), Date 0042 and Filename Pump_Guide_0042.pdf.
        /// </summary>
        private (string Name, string Date, string Filename) GetDocInfo(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.DOWNLOAD_INFO_FILE_INVALID, "file name empty");
            }

            filename = filename.TrimStart(_trimCharArray);
            string filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
            int lastIndexOfUnderscore = filenameWithoutExtension.LastIndexOf("_") + 1;
            // Rejects names with no underscore (index -1 becomes 0) and names ending in one, which
            // would give an empty Date.
            if (lastIndexOfUnderscore <= 0 || lastIndexOfUnderscore >= filenameWithoutExtension.Length)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.DOWNLOAD_INFO_FILE_INVALID, "file name not valid");
            }

            return (filenameWithoutExtension.Substring(0, lastIndexOfUnderscore), filenameWithoutExtension.Substring(lastIndexOfUnderscore), filename);
        }

        /// <summary>
        /// Downloads each pending manual under its lowercased name. A failed directory check or a
        /// non-200 reply sets Failure and moves on, so Failure reflects the last problem seen. An
        /// exception deletes the partial file and stops the whole loop.
        /// </summary>
        private void DownladManuals(List<(string NewName, string OldName)> toBeDownloaded)
        {
            if (toBeDownloaded.Count == 0)
            {
                return;
            }

            using (File targetDir = _core.GetDownloadedManualsDir(_context))
            {
                foreach (var fileInfo in toBeDownloaded)
                {
                    using (File targetFile = new File(targetDir, fileInfo.NewName.ToLower()))
                    {
                        // The name comes from the index file, so one that resolves outside the
                        // manuals directory, for example through .., is not written.
                        if (!IsInsideDirectory(targetDir, targetFile))
                        {
                            LOGGER.Log($"Could not download file: {fileInfo.NewName}");
                            Failure = ServtoothFailure.DOWNLOAD_INFO_FILE_INVALID;
                            continue;
                        }

                        bool success;
                        try
                        {
                            // throwOnError is false so a missing file does not end the loop; the
                            // request uses the name as listed, while the local copy uses the
                            // lowercased name.
                            success = DownloadFileFromServer("https://manuals.example/app/" + fileInfo.NewName, targetFile, false);
                        }
                        catch (Exception)
                        {
                            targetFile.Delete();
                            throw;
                        }
                        // The replaced version is removed only after the new one was fully
                        // written, so a failed download keeps the old manual.
                        if (success && fileInfo.OldName != null)
                        {
                            System.IO.File.Delete(Path.Combine(targetDir.Path, fileInfo.OldName)); 
                        }

                        if (!success)
                        {
                            LOGGER.Log($"Could not download file: {fileInfo.NewName}");
                            Failure = ServtoothFailure.DOWNLOAD_FILE_NOT_FOUND;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Compares canonical paths, which resolve .. and symbolic links. Appending the separator
        /// stops a sibling such as /x/manuals2 from matching /x/manuals; the directory itself does
        /// not count as inside.
        /// </summary>
        private static bool IsInsideDirectory(File dir, File file)
        {
            string dirPath = dir.CanonicalPath;
            string filePath = file.CanonicalPath;
            return filePath.StartsWith(dirPath + File.Separator, StringComparison.Ordinal);
        }

        /// <summary>
        /// Runs on the UI thread after the background work: the base dismisses the dialog, the wake
        /// lock is released, and the callback gets the task id with either the recorded failure or
        /// success.
        /// </summary>
        protected override void OnPostExecute(Java.Lang.Void empty)
        {
            base.OnPostExecute(empty);
            _mWakeLock.Release();

            if (_callback != null)
            {
                if (Failure != null)
                {
                    _callback.DownloadTaskFailed(_downloadTaskId, (ServtoothFailure)Failure);
                }
                else
                {
                    _callback.DownloadTaskDone(_downloadTaskId);
                }
            }
        }
    }

    internal class DownloadAndParseDataSetsTask : AbstractDownloadTask
    {
        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(DownloadAndParseDataSetsTask));

        private readonly AbstractDownloadTask.IDownloadTaskCallback _callback;
        /// <summary>
        /// Source address of the XML file, passed unchanged to DownloadFileFromServer.
        /// </summary>
        private readonly string _urlString;
        private PowerManager.WakeLock _mWakeLock;

        /// <summary>
        /// No callback and no dialog; results are visible only through Failure and the DataHandler.
        /// </summary>
        public DownloadAndParseDataSetsTask(string urlString, Android.Content.Context context, int downloadTaskId = 0)
           : this(null, urlString, context, null, downloadTaskId, false)
        {
        }

        public DownloadAndParseDataSetsTask(AbstractDownloadTask.IDownloadTaskCallback callback, string urlString, Android.Content.Context context, ServtoothProgressDialog progressDialog, int downloadTaskId = 0, bool overrideWifiSetting = false)
            : base(downloadTaskId, progressDialog, core.ServtoothCore.GetInstance(), context, overrideWifiSetting)
        {
            _callback = callback;
            _urlString = urlString;
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();

            PowerManager pm = (PowerManager)_context.GetSystemService(Android.Content.Context.PowerService);
            _mWakeLock = pm.NewWakeLock(WakeLockFlags.Partial, Class.Name);
            _mWakeLock.Acquire();
        }

        /// <summary>
        /// Check, download, then validate and parse. The finally block deletes the temporary XML
        /// whenever DownloadXML returned, including when parsing throws.
        /// </summary>
        protected override Java.Lang.Void DoAsync(params Java.Lang.Void[] @params)
        {
            File tempFile = null;

            try
            {
                if (CheckConnection())
                {
                    tempFile = DownloadXML();
                    ParseXML(tempFile);
                }
            }
            catch (Exception e)
            {
                ServtoothFailure failure = e is ServtoothException se ? se.Failure : ServtoothFailure.INTERNAL;
                Failure = failure;
                LOGGER.Log(e);
            }
            finally
            {
                if (tempFile != null && !tempFile.Delete())
                {
                    LOGGER.Log("Could not delete temp file.");
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the file in the default temp directory. If the download throws, the file is
        /// deleted before rethrowing, because DoAsync never receives it to clean up.
        /// </summary>
        private File DownloadXML()
        {
            File tempFile = File.CreateTempFile("tmp", "xml");
            try
            {
                DownloadFileFromServer(_urlString, tempFile);
            }
            catch (Exception)
            {
                tempFile.Delete();
                throw;
            }
            return tempFile;
        }

        /// <summary>
        /// A validation failure sets DOWNLOAD_XML_INVALID and skips parsing, so this file leaves
        /// DataHandler untouched. Progress 75 marks a validated file and 100 a parsed one.
        /// </summary>
        private void ParseXML(File tempFile)
        {
            var xmlParser = new DorraBexXmlParser();
            bool isValid = xmlParser.ValidateXML(tempFile.Path);
            if (!isValid)
            {
                Failure = ServtoothFailure.DOWNLOAD_XML_INVALID;
                return;
            }
            OnProgressUpdate(75);
            xmlParser.ParseXML(tempFile.Path, _core.DataHandler);
            OnProgressUpdate(100);
        }

        protected override void OnPostExecute(Java.Lang.Void empty)
        {
            base.OnPostExecute(empty);

            _mWakeLock.Release();

            if (_callback != null)
            {
                if (Failure == null)
                {
                    _callback.DownloadTaskDone(_downloadTaskId);
                }
                else
                {
                    _callback.DownloadTaskFailed(_downloadTaskId, (ServtoothFailure)Failure);
                }
            }
        }
    }
    /// <summary>
    /// Validates and parses an XML file already on the device, then hands Failure to the
    /// DataSetFragment.
    /// </summary>
    internal class ParseDataSetsTask : ServtoothTask<Java.Lang.Void, int?, Java.Lang.Void>
    {
       
        private readonly DataSetFragment _callback;
        private readonly core.ServtoothCore _core;
        private readonly Java.IO.File _xmlFile;
        /// <summary>
        /// Passed to the parser as its encoded-data flag.
        /// </summary>
        private readonly bool _encodedData;

        public ParseDataSetsTask(DataSetFragment callback, File xmlFile, bool encodedData, ServtoothProgressDialog progressDialog) : base(progressDialog)
        {
            _callback = callback;
            _xmlFile = xmlFile;
            _core = core.ServtoothCore.GetInstance();
            _encodedData = encodedData;
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();
        }

        /// <summary>
        /// Unlike the download tasks, exceptions here propagate to ServtoothTask.RunInBackground,
        /// which records their failure. A ServtoothException from the parser becomes
        /// DOWNLOAD_XML_INVALID, and any other exception becomes INTERNAL. The file is not deleted.
        /// </summary>
        protected override Java.Lang.Void DoAsync(params Java.Lang.Void[] @params)
        {

            var xmlParser = new DorraBexXmlParser();
            bool isValid = xmlParser.ValidateXML(_xmlFile.Path);
            if (!isValid)
            {
                Failure = ServtoothFailure.DOWNLOAD_XML_INVALID;
                return null;
            }

            try
            {
                xmlParser.ParseXML(_xmlFile.Path, _core.DataHandler, false, _encodedData);
            }
            catch (ServtoothException e)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.DOWNLOAD_XML_INVALID, e);
            }
            catch (Exception e)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.INTERNAL, e.Message, e);
            }

            return null;
        }

        protected override void OnPostExecute(Java.Lang.Void empty)
        {
            base.OnPostExecute(empty);

            if (_callback != null)
            {
                // Failure is null on success, so the fragment can tell the outcomes apart.
                _callback.DownloadAndParseDataSetsTaskCallback(Failure);
            }
        }
    }

    /// <summary>
    /// Wraps Android's AsyncTask: OnPreExecute shows the optional dialog, RunInBackground calls
    /// DoAsync and records failures, and OnPostExecute closes the dialog. The overrides above call
    /// these base hooks first.
    /// </summary>
    public abstract class ServtoothTask<TParams, TProgress, TResult> : Android.OS.AsyncTask<TParams, TProgress, TResult>
    {
        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(ServtoothTask<TParams, TProgress, TResult>));

        private ServtoothProgressDialog _progressDialog;
        private readonly bool _hideProgressOnSuccess;
        /// <summary>
        /// Null means no failure. It is set during background work and read in OnPostExecute on the
        /// UI thread.
        /// </summary>
        private ServtoothFailure? _failure;

        internal ServtoothFailure? Failure
        {
            get { return _failure; }
            set { _failure = value; }
        }

        /// <summary>
        /// Defaults to dismissing the dialog after success as well.
        /// </summary>
        public ServtoothTask(ServtoothProgressDialog progressDialog) : this(progressDialog, true)
        {

        }

        public ServtoothTask(ServtoothProgressDialog progressDialog, bool hideProgressOnSuccess)
        {
            _progressDialog = progressDialog;
            _hideProgressOnSuccess = hideProgressOnSuccess;
        }

        protected override void OnPreExecute()
        {
            base.OnPreExecute();

            if (_progressDialog != null)
            {
                if (_progressDialog.IsShowing == false)
                {
                    _progressDialog.Show();
                }
            }
        }

        /// <summary>
        /// Sealed, so every subclass runs through this handler. A failing DoAsync yields
        /// default(TResult), which is null for the Java.Lang.Void results used here, and Failure
        /// becomes the exception's failure or INTERNAL.
        /// </summary>
        protected sealed override TResult RunInBackground(params TParams[] @params)
        {
            try
            {
                return DoAsync(@params);

            }
            catch (ServtoothException e)
            {
                _failure = e.Failure;
                LOGGER.Log(e);
            }
            catch (Exception e)
            {
                _failure = ServtoothFailure.INTERNAL;
                LOGGER.Log(e);
            }
            return default(TResult);
        }

        protected abstract TResult DoAsync(params TParams[] @params);


        /// <summary>
        /// On failure the dialog is always closed; on success only when hideProgressOnSuccess is
        /// true. The reference is then cleared, so a finished task holds no dialog.
        /// </summary>
        protected override void OnPostExecute(TResult empty)
        {
            if (_progressDialog != null)
            {
                if (_hideProgressOnSuccess || _failure != null)
                {
                    _progressDialog.Dismiss();
                }
            }
            _progressDialog = null;
        }

    }

    /// <summary>
    /// Passes no dialog and does no background work, so a run only goes through the base hooks.
    /// </summary>
    [Obsolete]
    internal class StartCommunicationTask : ServtoothTask<Java.Lang.Void, Java.Lang.Void, Java.Lang.Void>
    {
        private readonly BluetoothCommandWrapper _commandWrapper;
        private core.ServtoothCore _core;

        public StartCommunicationTask(BluetoothCommandWrapper commandWrapper) : base(null)
        {
            _commandWrapper = commandWrapper;
            _core = core.ServtoothCore.GetInstance();
        }

        protected override Java.Lang.Void DoAsync(params Java.Lang.Void[] @params)
        {
            return null;
        }

        protected override void OnPostExecute(Java.Lang.Void empty)
        {
            base.OnPostExecute(empty);
        }
    }
}
