/*
 * Acts as the app-wide controller that turns integer page ids into navigation, access checks,
 * titles, icons and highlighted menu entries, and also handles a few file, settings and network
 * tasks. One instance is made through CreateInstance and read back through GetInstance from the
 * static slot it shares with DorraBexCore. NavigateTo reads the active fragment's page id and the
 * shared ConfigurationActiveId and DataSetViewActiveId state, tears down ConfigurationHelper when
 * the user leaves or switches configuration pages, and then hands the target and its highlighted
 * menu entry to the NavigationActivity. Settings from the DataHandler drive the menu list, the
 * privacy state, the update check and the periodic data set and manual sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using AndroidX.Core.Content.PM;
using Java.IO;
using com.synelix.dorrabex.core.objects.orm;
using com.synelix.dorrabex.helper;
using com.synelix.dorrabex.helper.AsyncTask;
using DorraBex;
using DorraBex.core;
using DorraBex.enums;
using DorraBex.objects;
using DorraBex.xml;
using Exception = System.Exception;
using File = Java.IO.File;
using Path = System.IO.Path;

namespace com.synelix.dorrabex.core
{
    class ServtoothCore : DorraBexCore
    {
        /// <summary>
        /// Fixed request codes kept distinct from one another; nothing in this class reads them.
        /// </summary>
        internal const int REQUEST_ENABLE_BT = 7701;
        internal const int REQUEST_ENABLE_LOCATION = 7702;
        internal const int REQUEST_OBSOLETE_BOND_INTENT = 7703;

        internal const string DOWNLOADED_MANUALS_DIR = "DownloadedManuals";

        /// <summary>
        /// Page ids below 100 are the only ones GetPageNavigationList puts in the menu; the 100s
        /// and 200s ids are mapped back onto one of them by GetHighligtedPageForTarget, and any
        /// other id, the 300s included, falls to NAV_START.
        /// </summary>
        internal const int NAV_START = 0;
        internal const int NAV_CONNECT = 1;
        internal const int NAV_SITE_STATUS = 2;
        internal const int NAV_DATA_SET = 3;
        internal const int NAV_PCM_CONFIGURATION = 4;
        internal const int NAV_SERVICE = 6;
        internal const int NAV_HISTORY = 7;
        internal const int NAV_HELP = 8;
        internal const int NAV_SUPPORT = 9;
        internal const int NAV_IMPRINT = 10;
        internal const int NAV_PRIVACY = 11;
        internal const int NAV_SETTINGS = 12;
        internal const int NAV_INTERNAL_TEST_PAGE = 13;

        internal const int NAV_HISTORY_DETAIL = 100;
        internal const int NAV_DATA_SET_DETAIL = 101;
        internal const int NAV_SERVICE_DATA_SET_DETAIL = 102;
        internal const int NAV_SERVICE_INCIDENT_DETAIL = 103;
        internal const int NAV_SERVICE_EVENT_DETAIL = 104;
        internal const int NAV_DOCUMENTS = 105;
        internal const int NAV_PCM_SITE_PARAMETER = 106;
        internal const int NAV_DATA_SET_EDIT_CONFIGURATION = 107;
        internal const int NAV_DATA_SET_EDIT_SITE_PARAMETER = 108;

        internal const int NAV_HELP_SUB = 200;

        internal const int NAV_DOCUMENTS_SUB = 201;

        internal const int NAV_INTRO_START = 300;
        internal const int NAV_INTRO_PRIVACY = 301;


        /// <summary>
        /// Created once in the constructor and read-only afterwards, so every settings read and
        /// write in this class goes through the same handler.
        /// </summary>
        private readonly DataHandler _dataHandler;

        /// <summary>
        /// Its GetNavRuleOfPage value is what NavigateTo treats as the page being left; when it is
        /// null, NavigateTo skips all teardown and id clearing.
        /// </summary>
        private ServtoothFragment _activeFragment;

        private NavigationActivity _navigationActivity;
        /// <summary>
        /// One-shot target that NavigateAfterConnect uses instead of the site status page and then
        /// clears; it can be set but not read from outside.
        /// </summary>
        private int? _navigateToAfterConnect;
        public ServtoothFragment ActiveFragment
        {
            get => _activeFragment;
            set => _activeFragment = value;
        }

        internal NavigationActivity NavigationActivity
        {
            get => _navigationActivity;
        }

        private List<int> _pageNavigationArray;
        /// <summary>
        /// The four configuration pages; leaving this group for any page outside it makes
        /// NavigateTo destroy the ConfigurationHelper.
        /// </summary>
        private static readonly int[] CONFIG_PAGES = new int[] {NAV_PCM_CONFIGURATION, NAV_PCM_SITE_PARAMETER,
            NAV_DATA_SET_EDIT_CONFIGURATION, NAV_DATA_SET_EDIT_SITE_PARAMETER};

        internal int? NavigateToAfterConnect
        {
            set => _navigateToAfterConnect = value;
        }

        /// <summary>
        /// Page id compared by IsEqualToConnectToSendDataFlag; it can be set but not read from
        /// outside, and null means no page matches.
        /// </summary>
        private int? _connectToSendDataFlag;

        internal int? ConnectToSendDataFlag
        {
            set => _connectToSendDataFlag = value;
        }

        /// <summary>
        /// Filled lazily by GetBackgroundColorArray and never refreshed afterwards.
        /// </summary>
        private int[] _backgroundColors;

        private File _tempXmlFile;

        internal File TempXmlFile
        {
            get => _tempXmlFile;
            set => _tempXmlFile = value;
        }

        internal DataHandler DataHandler
        {
            get => _dataHandler;
        }

        /// <summary>
        /// Private so that instances come only from CreateInstance, which also stores them in the
        /// shared static slot.
        /// </summary>
        private ServtoothCore(NavigationActivity navigationActivity, Context context)
        {
            _dataHandler = new DataHandler(context);
            UpdateNavigationActivity(navigationActivity);
        }


        /// <summary>
        /// Replaces the activity used by NavigateTo while keeping the existing DataHandler and all
        /// navigation state.
        /// </summary>
        internal void UpdateNavigationActivity(NavigationActivity navigationActivity)
        {
            _navigationActivity = navigationActivity;
        }

        /// <summary>
        /// Built once and cached, so the ShowInternalTestSite setting is read only on the first
        /// call. A later change to it has no effect on the returned list, and callers get the same
        /// list object each time, so changing it changes the cache. Missing settings leave the test
        /// page out.
        /// </summary>
        public List<int> GetPageNavigationList()
        {
            if (_pageNavigationArray == null)
            {
                var settings = DataHandler.GetSettings();
                _pageNavigationArray = new List<int>
                {
                    NAV_START,
                    NAV_CONNECT,
                    NAV_SITE_STATUS,
                    NAV_PCM_CONFIGURATION,
                    NAV_DATA_SET,
                    NAV_SERVICE,
                    NAV_HISTORY,
                    NAV_HELP,
                    NAV_SUPPORT,
                    NAV_IMPRINT,
                    NAV_PRIVACY,
                    NAV_SETTINGS
                };

                if (settings != null && settings.ShowInternalTestSite)
                {
                    _pageNavigationArray.Add(NAV_INTERNAL_TEST_PAGE);
                }

            }

            return _pageNavigationArray;
        }


        /// <summary>
        /// Requires CurrentSiteData, so it must run only after a site is loaded. An unconfigured
        /// site always goes to the data set page and returns before the pending target is cleared,
        /// so that target survives for the next call. Otherwise the pending target is used once and
        /// reset, with site status as the fallback.
        /// </summary>
        public void NavigateAfterConnect()
        {
            if (CurrentSiteData == null)
            {
                throw new InvalidOperationException("currentSiteData must not be null.");
            }

            if (IsUnconfiguredSite())
            {
                NavigateTo(NAV_DATA_SET);
                return;
            }

            if (_navigateToAfterConnect != null)
            {
                NavigateTo(_navigateToAfterConnect.Value);
                _navigateToAfterConnect = null;
            }
            else
            {
                NavigateTo(NAV_SITE_STATUS);
            }
        }


        /// <summary>
        /// Throws when no activity is bound. Teardown depends on the page being left: moving from a
        /// configuration page to a page outside CONFIG_PAGES, or switching between the PCM pair and
        /// the data set edit pair, destroys the ConfigurationHelper. For example, leaving
        /// NAV_PCM_SITE_PARAMETER for NAV_HISTORY destroys it and clears both active ids, but
        /// moving to NAV_DATA_SET_EDIT_CONFIGURATION keeps ConfigurationActiveId and
        /// DataSetViewActiveId.
        /// </summary>
        public void NavigateTo(int targetPage)
        {

            if (_navigationActivity == null)
            {
                throw new InvalidOperationException("navigationActivity must not be null.");
            }

            var activeNavCase = _activeFragment?.GetNavRuleOfPage();
            if (activeNavCase != null)
            {
                if (CONFIG_PAGES.Contains(activeNavCase.Value) && !CONFIG_PAGES.Contains(targetPage))
                {
                    //i overwrite the configurator board, because if I navigate back n forth i need veryfy the installed sites several times before
                    ConfigurationHelper.Destroy();
                }

                else if ((targetPage == NAV_PCM_CONFIGURATION || targetPage == NAV_PCM_SITE_PARAMETER) 
                                      && (activeNavCase == NAV_DATA_SET_EDIT_CONFIGURATION || activeNavCase == NAV_DATA_SET_EDIT_SITE_PARAMETER))
                {
                    //when I enter the pcm after edit dataset
                    ConfigurationHelper.Destroy();
                }
                else if ((targetPage == NAV_DATA_SET_EDIT_CONFIGURATION || targetPage == NAV_DATA_SET_EDIT_SITE_PARAMETER)
                         && (activeNavCase == NAV_PCM_CONFIGURATION || activeNavCase == NAV_PCM_SITE_PARAMETER))
                {
                    //when i edit a dataset after managing pcm site parameter
                    ConfigurationHelper.Destroy();
                }

                // The configuration id survives only a move to the two data set edit pages; any
                // other target drops it.
                if (ConfigurationActiveId != null && targetPage != NAV_DATA_SET_EDIT_CONFIGURATION && targetPage != NAV_DATA_SET_EDIT_SITE_PARAMETER)
                {
                    ConfigurationActiveId = null;
                }
                // The data set view id survives only inside the data set group (list, detail and
                // both edit pages).
                if (DataSetViewActiveId != null && targetPage != NAV_DATA_SET && targetPage != NAV_DATA_SET_DETAIL &&
                    targetPage != NAV_DATA_SET_EDIT_CONFIGURATION && targetPage != NAV_DATA_SET_EDIT_SITE_PARAMETER)
                {
                    DataSetViewActiveId = null;
                }
            }


            // The highlight id, rather than the target, tells the activity which menu entry to
            // mark, because detail pages have no menu entry of their own.
            _navigationActivity.NavigateToPage(targetPage, GetHighligtedPageForTarget(targetPage));
        }

        /// <summary>
        /// Maps detail and sub pages onto their parent menu entry, so NAV_SERVICE_EVENT_DETAIL
        /// gives NAV_SERVICE and NAV_DOCUMENTS_SUB gives NAV_HELP. Ids not listed, such as the
        /// intro pages, give NAV_START.
        /// </summary>
        internal int GetHighligtedPageForTarget(int targetPage)
        {
            switch (targetPage)
            {
                case NAV_CONNECT:
                    return NAV_CONNECT;
                case NAV_SITE_STATUS:
                    return NAV_SITE_STATUS;
                case NAV_DATA_SET:
                case NAV_DATA_SET_DETAIL:
                case NAV_DATA_SET_EDIT_CONFIGURATION:
                case NAV_DATA_SET_EDIT_SITE_PARAMETER:
                    return NAV_DATA_SET;
                case NAV_PCM_CONFIGURATION:
                case NAV_PCM_SITE_PARAMETER:
                    return NAV_PCM_CONFIGURATION;
                case NAV_HELP:
                    return NAV_HELP;
                case NAV_HELP_SUB:
                case NAV_DOCUMENTS:
                case NAV_DOCUMENTS_SUB:
                    return NAV_HELP;
                case NAV_SERVICE:
                case NAV_SERVICE_DATA_SET_DETAIL:
                case NAV_SERVICE_INCIDENT_DETAIL:
                case NAV_SERVICE_EVENT_DETAIL:
                    return NAV_SERVICE;
                case NAV_HISTORY:
                case NAV_HISTORY_DETAIL:
                    return NAV_HISTORY;
                case NAV_SETTINGS:
                    return NAV_SETTINGS;
                case NAV_IMPRINT:
                    return NAV_IMPRINT;
                case NAV_PRIVACY:
                    return NAV_PRIVACY;
                case NAV_SUPPORT:
                    return NAV_SUPPORT;
                case NAV_INTERNAL_TEST_PAGE:
                    return NAV_INTERNAL_TEST_PAGE;
                default:
                    return NAV_START;
            }
        }





        /// <summary>
        /// The pages in the first list are always open. Everything else needs authentication,
        /// including service pages, history detail, help and documents sub pages, the PCM site
        /// parameter page, the intro pages and unknown ids.
        /// </summary>
        public bool NeedsAuthentication(int targetedPage)
        {
            // No authentication for
            if (targetedPage == NAV_CONNECT
                || targetedPage == NAV_SITE_STATUS
                || targetedPage == NAV_DATA_SET
                || targetedPage == NAV_DATA_SET_DETAIL
                || targetedPage == NAV_DATA_SET_EDIT_CONFIGURATION
                || targetedPage == NAV_DATA_SET_EDIT_SITE_PARAMETER
                || targetedPage == NAV_HISTORY
                || targetedPage == NAV_SUPPORT
                || targetedPage == NAV_HELP
                || targetedPage == NAV_SETTINGS
                || targetedPage == NAV_IMPRINT
                || targetedPage == NAV_START
                || targetedPage == NAV_DOCUMENTS
                || targetedPage == NAV_PRIVACY
                || targetedPage == NAV_INTERNAL_TEST_PAGE)
            {
                return false;
            }

            // NAV_DATA_SET already returned false above, so in practice this case only frees
            // NAV_PCM_CONFIGURATION, and only while the loaded site is unconfigured. Checking
            // CurrentSiteData first keeps IsUnconfiguredSite from being called with no site.
            if (CurrentSiteData != null &&
                IsUnconfiguredSite() &&
                (targetedPage == NAV_PCM_CONFIGURATION
                 || targetedPage == NAV_DATA_SET))
            {
                return false;
            }

            return true;
        }

        public bool RequireInternalTestUser(int targetedPage)
        {
            return targetedPage == NAV_INTERNAL_TEST_PAGE;
        }

        /// <summary>
        /// True only for the site status page, the service page and its three detail pages, the
        /// internal test page and the two PCM pages; every other id, unknown ones included, needs
        /// no connection.
        /// </summary>
        public bool NeedsConnection(int targetedPage)
        {
            if (targetedPage == NAV_SITE_STATUS
                || targetedPage == NAV_SERVICE
                || targetedPage == NAV_SERVICE_DATA_SET_DETAIL
                || targetedPage == NAV_SERVICE_INCIDENT_DETAIL
                || targetedPage == NAV_SERVICE_EVENT_DETAIL
                || targetedPage == NAV_INTERNAL_TEST_PAGE
                || targetedPage == NAV_PCM_CONFIGURATION
                || targetedPage == NAV_PCM_SITE_PARAMETER)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Generates an xml file which contains the given data set and returns the xml file.
        /// </summary>
        /// <param name="dataSet">The data set which should become part of the xml file.</param>
        internal async Task<File> GetAsXMLFile(DataSet dataSet, Context c)
        {
            var dataSets = new List<DataSet> { dataSet };
            return await GetAsXMLFile(dataSets, c);
        }

        /// <summary>
        /// Generates an xml file which contains the given data sets and returns the xml file.
        /// </summary>
        /// <param name="dataSets">The data sets which should become part of the xml file.</param>
        internal async Task<File> GetAsXMLFile(List<DataSet> dataSets, Context c)
        {
            // Writes to a fixed "dataSets.dorrabex" file under the app's files directory, so each
            // call replaces the path used by the one before. Any exception, or a file that does
            // not exist after writing, gives null instead of a throw.
            DorraBexXmlWriter writer = new DorraBexXmlWriter(c.GetString(Resource.String.XmlHeader));
            File xmlFile = null;

            try
            {
                string filePath = c.FilesDir.Path;
                // Guards against a doubled or missing separator, since the directory path is
                // joined by plain string concatenation.
                if (!filePath.EndsWith("/"))
                {
                    filePath += "/";
                }
                filePath += "dataSets.dorrabex";

                await writer.CreateXMLFile(dataSets, filePath, true);
                xmlFile = new File(filePath);

                if (!xmlFile.Exists())
                {
                    _logger.Log("XML-File XML File wasn't created.");
                    xmlFile = null;
                }
            }
            catch (Exception ex)
            {
                xmlFile = null;
                _logger.Log(ex);
            }
            finally
            {
                // Runs for the created file whether or not the try block succeeded; the
                // null-conditional skips it when the result is null, and a successful file is only
                // marked for removal at process exit.
                xmlFile?.DeleteOnExit();
            }

            return xmlFile;
        }

        /// <summary>
        /// Expects settings to be present, because DataSetSyncInterval is read without a null
        /// check. The interval is compared against whole days elapsed, so with an interval of 7 and
        /// a last sync 8 days ago, 8 &gt; 7 starts both downloads. The NEVER value stops before any
        /// date math.
        /// </summary>
        internal void AutoUpdateDataSetsAndManuals(Context context)
        {
            var settings = _dataHandler.GetSettings();
            double delay = (double)settings.DataSetSyncInterval;
            if (delay == (int)SyncInterval.NEVER)
            {
                return;
            }

            bool needUpdate = DateTime.Now.Subtract(settings.LastDataSetSync).TotalDays > delay;
            if (needUpdate)
            {
                // Both tasks are started and not awaited, so this method returns before the
                // downloads finish; the timestamp of the last sync is not updated here.
                new DownloadAndParseDataSetsTask(HOMA_XML_URL, context).Execute();
                new UpdateManualsTask(context).Execute();
            }
        }

        /// <summary>
        /// Builds a "VersionName(versionCode)" string, for example "2.1(45)", and compares it with
        /// the stored value. Any difference, including a first run with nothing stored, saves the
        /// new string and then removes old documents. The save happens before the deletion starts,
        /// so a failed deletion is not retried on the next start.
        /// </summary>
        internal void CheckIfAppWasUpdated(Context context)
        {
            ServtoothSettings settings = DataHandler.GetSettings();

            PackageInfo packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            var versionCode = PackageInfoCompat.GetLongVersionCode(packageInfo);
            string appVersion = $"{packageInfo.VersionName}({versionCode})";
            if (!appVersion.Equals(settings.ActiveAppVersion))
            {
                settings.ActiveAppVersion = appVersion;
                DataHandler.UpdateSettings(settings);
                DeleteOldDocuments(context);
            }
        }

        /// <summary>
        /// Declared async void, so CheckIfAppWasUpdated does not wait for it. Exceptions from
        /// listing or deleting are caught and logged here because no caller can observe them. Only
        /// files in the top level of the files directory that the UpdateDocumentsFileFilter accepts
        /// are deleted.
        /// </summary>
        private async void DeleteOldDocuments(Context c)
        {
            var path = c.FilesDir;
            IFileFilter filter = new helper.UpdateDocumentsFileFilter();
            if (path.IsDirectory)
            {

                try
                {
                    var files = await path.ListFilesAsync(filter);
#pragma warning disable VSTHRD003
                    foreach (var f in files)
                    {
                        f.Delete();
                    }
#pragma warning restore VSTHRD003
                }
                catch (Exception ex)
                {
                    _logger.Log("Could not delete files");
                    _logger.Log(ex);
                }
            }
        }

        /// <summary>
        /// If something other than a directory sits at the manuals path, it is deleted first. Then
        /// a directory is created when nothing exists there, so callers normally get an existing
        /// directory.
        /// </summary>
        internal File GetDownloadedManualsDir(Context c)
        {
            var dir = new File(c.FilesDir, DOWNLOADED_MANUALS_DIR);
            if (!dir.IsDirectory)
            {
                dir.Delete();
            }
            if (!dir.Exists())
            {
                dir.Mkdir();
            }

            return dir;
        }

        /// <summary>
        /// True only when both a German and an English PCM manual are found, matched by lowercase
        /// file name prefix. An empty listing, a null listing or an exception all give false. The
        /// directory object is disposed when the method ends.
        /// </summary>
        internal bool HasDownloadedManuals(Context c)
        {
            using var dir = GetDownloadedManualsDir(c);

            IFileFilter filter = new helper.UpdateDocumentsFileFilter();

            try
            {
                File[] files = dir.ListFiles(filter);

                bool containsPcmDeManual = false;
                bool containsPcmEnManual = false;
                string pcmDeManualNamePrefix = "manual_pcm_de";
                string pcmEnManualNamePrefix = "manual_pcm_en";

                if (files != null && files.Length != 0)
                {
                    foreach (var file in files)
                    {

                        var fileName = Path.GetFileName(file.Name)?.ToLower();

                        if (!string.IsNullOrWhiteSpace(fileName))
                        {
                            // Each file counts toward at most one language because the German
                            // prefix is tested first; the order does not matter, since the two
                            // prefixes cannot both match.
                            if (fileName.StartsWith(pcmDeManualNamePrefix))
                            {
                                containsPcmDeManual = true;
                            }
                            else if (fileName.StartsWith(pcmEnManualNamePrefix))
                            {
                                containsPcmEnManual = true;
                            }
                        }
                    }
                }

                _logger.LogEnumerable("Local Files", files);

                return containsPcmDeManual && containsPcmEnManual;
            }
            catch (Exception ex)
            {
                _logger.Log("Could not delete files");
                _logger.Log(ex);
            }

            return false;
        }



        /// <summary>
        /// Page ids not listed here, such as detail and sub pages, get an empty string rather than
        /// null.
        /// </summary>
        public string GetTitleForNavCase(int navCase, Context c)
        {
            var title = "";
            switch (navCase)
            {
                case NAV_START:
                    title = c.GetString(Resource.String.title_display_home);
                    break;
                case NAV_CONNECT:
                    title = c.GetString(Resource.String.title_display_connect);
                    break;
                case NAV_SITE_STATUS:
                    title = c.GetString(Resource.String.title_display_site_ss);
                    break;
                case NAV_DATA_SET:
                    title = c.GetString(Resource.String.title_display_dataset);
                    break;
                case NAV_PCM_CONFIGURATION:
                    title = c.GetString(Resource.String.title_display_config);
                    break;
                case NAV_SERVICE:
                    title = c.GetString(Resource.String.title_display_service_manager);
                    break;
                case NAV_HISTORY:
                    title = c.GetString(Resource.String.title_display_history);
                    break;
                case NAV_INTERNAL_TEST_PAGE:
                    title = c.GetString(Resource.String.title_display_internal_testsite);
                    break;
                case NAV_HELP:
                    title = c.GetString(Resource.String.title_display_help);
                    break;
                case NAV_SUPPORT:
                    title = c.GetString(Resource.String.title_activity_open_source_license);
                    break;
                case NAV_PRIVACY:
                    title = c.GetString(Resource.String.title_privacy);
                    break;
                case NAV_SETTINGS:
                    title = c.GetString(Resource.String.title_settings);
                    break;
                case NAV_IMPRINT:
                    title = c.GetString(Resource.String.appText_imprint);
                    break;
            }

            return title;
        }

        /// <summary>
        /// Ids without a black icon fall back to the plain qr code drawable set at the start.
        /// </summary>
        public int GetBlackIconForNavCase(int navCase)
        {
            var resource = Resource.Drawable.ic_octicons_qr_code_24;
            switch (navCase)
            {
                case NAV_START:
                    resource = Resource.Drawable.ic_black_octicons_home_24;
                    break;
                case NAV_CONNECT:
                    resource = Resource.Drawable.ic_black_octicons_repo_16;
                    break;
                case NAV_SITE_STATUS:
                    resource = Resource.Drawable.ic_black_octicons_info_circle_24;
                    break;
                case NAV_DATA_SET:
                    resource = Resource.Drawable.ic_black_octicons_qr_code_24;
                    break;
                case NAV_PCM_CONFIGURATION:
                    resource = Resource.Drawable.ic_black_octicons_device_mobile_24;
                    break;
                case NAV_SERVICE:
                    resource = Resource.Drawable.ic_black_octicons_tools_24;
                    break;
                case NAV_HISTORY:
                    resource = Resource.Drawable.ic_black_octicons_history_24;
                    break;
                case NAV_INTERNAL_TEST_PAGE:
                    resource = Resource.Drawable.ic_black_octicons_beaker_24;
                    break;
                case NAV_HELP:
                    resource = Resource.Drawable.ic_black_octicons_question_24;
                    break;
                case NAV_SUPPORT:
                    resource = Resource.Drawable.ic_black_octicons_mail_24;
                    break;
                case NAV_PRIVACY:
                    resource = Resource.Drawable.ic_black_octicons_alert_24;
                    break;
                case NAV_SETTINGS:
                    resource = Resource.Drawable.ic_black_octicons_gear_24;
                    break;
                case NAV_IMPRINT:
                    resource = Resource.Drawable.ic_black_octicons_info_24;
                    break;
            }

            return resource;
        }

        /// <summary>
        /// Ids not listed keep the qr code drawable set at the start.
        /// </summary>
        public int GetSmallIconForNavCase(int navCase)
        {
            var resource = Resource.Drawable.ic_octicons_qr_code_24;
            switch (navCase)
            {
                case NAV_START:
                    resource = Resource.Drawable.ic_octicons_home_24;
                    break;
                case NAV_CONNECT:
                    resource = Resource.Drawable.ic_octicons_repo_16;
                    break;
                case NAV_SITE_STATUS:
                    resource = Resource.Drawable.ic_octicons_info_circle_24;
                    break;
                case NAV_DATA_SET:
                    resource = Resource.Drawable.ic_octicons_qr_code_24;
                    break;
                case NAV_PCM_CONFIGURATION:
                    resource = Resource.Drawable.ic_octicons_device_mobile_24;
                    break;
                case NAV_SERVICE:
                    resource = Resource.Drawable.ic_octicons_tools_24;
                    break;
                case NAV_HISTORY:
                    resource = Resource.Drawable.ic_octicons_history_24;
                    break;
                case NAV_INTERNAL_TEST_PAGE:
                    resource = Resource.Drawable.ic_octicons_beaker_24;
                    break;
                case NAV_HELP:
                    resource = Resource.Drawable.ic_octicons_question_24;
                    break;
                case NAV_SUPPORT:
                    resource = Resource.Drawable.ic_octicons_mail_24;
                    break;
                case NAV_PRIVACY:
                    resource = Resource.Drawable.ic_octicons_alert_24;
                    break;
                case NAV_SETTINGS:
                    resource = Resource.Drawable.ic_octicons_gear_24;
                    break;
                case NAV_IMPRINT:
                    resource = Resource.Drawable.ic_octicons_info_24;
                    break;
            }

            return resource;
        }

        /// <summary>
        /// Only six pages have a big icon; every other id keeps the small qr code drawable.
        /// </summary>
        public int GetBigIconForNavCase(int navCase)
        {
            var resource = Resource.Drawable.ic_octicons_qr_code_24;
            switch (navCase)
            {
                case NAV_SITE_STATUS:
                    resource = Resource.Drawable.ic_big_octicons_info_circle_24;
                    break;
                case NAV_SERVICE:
                    resource = Resource.Drawable.ic_big_octicons_tools_24;
                    break;
                case NAV_DATA_SET:
                    resource = Resource.Drawable.ic_big_octicons_qr_code_24;
                    break;
                case NAV_PCM_CONFIGURATION:
                    resource = Resource.Drawable.ic_big_octicons_device_mobile_24;
                    break;
                case NAV_HELP:
                    resource = Resource.Drawable.ic_big_octicons_question_24;
                    break;
                case NAV_SETTINGS:
                    resource = Resource.Drawable.ic_big_octicons_gear_24;
                    break;
                default:
                    break;
            }

            return resource;
        }

        /// <summary>
        /// A null flag never matches, so the result is false until ConnectToSendDataFlag has been
        /// set.
        /// </summary>
        public bool IsEqualToConnectToSendDataFlag(int navCase)
        {
            return _connectToSendDataFlag != null && _connectToSendDataFlag == navCase;
        }

        /// <summary>
        /// Resolved once with the first context passed in and cached. Index 0 is the default
        /// background and index 1 the dark accent color.
        /// </summary>
        public int[] GetBackgroundColorArray(Context context)
        {
            if (_backgroundColors == null)
            {
                _backgroundColors = new int[2] {
                    GetColorIntById(context, Resource.Color.backgroundColorDefault),
                    GetColorIntById(context, Resource.Color.colorAccentDark),
                };
            }
            return _backgroundColors;
        }

        public int GetColorIntById(Context context, int colorId)
        {
#pragma warning disable CA1416 // This call site is reachable on all platforms. See https://learn.microsoft.com/dotnet/fundamentals/code-analysis/configuration-options        
            // API level 23 and later resolve the color through Context.GetColor; older devices use
            // the older Resources.GetColor overload and cast its result to int.
            return Build.VERSION.SdkInt >= BuildVersionCodes.M ? context.GetColor(colorId) : (int)context.Resources.GetColor(colorId);
#pragma warning restore CA1416
        }

        public Color GetColorById(Context context, int colorId)
        {
            return new Color(GetColorIntById(context, colorId));
        }

        /// <summary>
        /// Returns Approved only when the stored accepted version is exactly the string "4". Any
        /// other stored value gives Updated, and no stored value at all gives NotApproved.
        /// </summary>
        internal PrivacyState CheckPrivacyApproved()
        {
            var settings = DataHandler.GetSettings();
            var privacyApproved = "4".Equals(settings.AcceptedVersionOfPrivacy);
            var privacyUpdated = settings.AcceptedVersionOfPrivacy != null;

            if (privacyApproved)
            {
                return PrivacyState.Approved;
            }
            else if (privacyUpdated)
            {
                return PrivacyState.Updated;
            }
            else
            {
                return PrivacyState.NotApproved;
            }
        }

        /// <summary>
        /// Reads the single active network. A missing or disconnected network gives NOT_CONNECTED,
        /// Wi-Fi gives WIFI, and every other connected type is reported as MOBILE.
        /// </summary>
        internal ConnectionState CheckConnectionState(Context context)
        {
            var connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
#pragma warning disable Xamarin.Legacy
            var activeNetwork = connectivityManager.ActiveNetworkInfo;
#pragma warning restore Xamarin.Legacy

            if (activeNetwork == null || !activeNetwork.IsConnected)
            {
                return ConnectionState.NOT_CONNECTED;
            }
            else if (activeNetwork.Type == ConnectivityType.Wifi)
            {
                return ConnectionState.WIFI;
            }
            else
            {
                return ConnectionState.MOBILE;
            }
        }







        /// <summary>
        /// Each call replaces whatever instance the shared static slot held, so earlier references
        /// keep pointing at the old object with its own DataHandler and navigation state.
        /// </summary>
        internal static new ServtoothCore CreateInstance(NavigationActivity navigationActivity, Context context)
        {
            _instance = new ServtoothCore(navigationActivity, context);
            return (ServtoothCore)_instance;
        }

        /// <summary>
        /// Gives null both before CreateInstance has run and when the shared slot holds a
        /// DorraBexCore that is not a ServtoothCore.
        /// </summary>
        internal static ServtoothCore GetInstance()
        {
            return _instance as ServtoothCore;
        }

        /// <summary>
        /// The override only logs; it releases no fields, files or handlers.
        /// </summary>
        protected override void DestroyInstance()
        {
            _logger.Log("ServtoothCore destroyed");
        }
    }
}
