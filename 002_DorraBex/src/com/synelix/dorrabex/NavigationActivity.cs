/*
 * Single activity that hosts the app's pages as fragments swapped into one content frame, with a
 * side drawer and a toolbar around it. The static activity state survives recreation, so a rotated
 * instance shows the core's last active page again and skips the start-up update checks.
 * AttachBaseContext creates or reuses the shared core and applies the chosen language before
 * OnCreate binds the Bluetooth service and builds the toolbar and drawer. NavigateToPage redirects
 * to the connection or login pages when needed, picks the fragment, and sets the title and toolbar
 * actions. Action flags reach the menu only after InvalidateOptionsMenu triggers
 * OnPrepareOptionsMenu.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using QualeVel;
using QualeVel.Internals;
using com.synelix.dorrabex.helper;
using DorraBex.core;
using DorraBex.enums;
using DorraBex.objects;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using ActionBar = AndroidX.AppCompat.App.ActionBar;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
using File = Java.IO.File;
using R = com.synelix.dorrabex.Resource;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.bluetooth;
using com.synelix.dorrabex.fragments.dataset;
using com.synelix.dorrabex.fragments;
using com.synelix.dorrabex.fragments.configuration;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.fragments.help;
using com.synelix.dorrabex.fragments.history;
using com.synelix.dorrabex.fragments.internalTest;
using com.synelix.dorrabex.fragments.introduction;
using com.synelix.dorrabex.fragments.service;
using com.synelix.dorrabex.fragments.sitestatus;
using Uri = Android.Net.Uri;
using com.synelix.dorrabex.uihandler;

namespace com.synelix.dorrabex
{
    /// <summary>
    /// Page and menu state below belongs to one instance; only _activityState and the logger are
    /// static and outlive it.
    /// </summary>
    [Activity(Theme = "@style/Theme.Design")]
    public class NavigationActivity : AppCompatActivity
    {
        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(NavigationActivity));
        /// <summary>
        /// Marker extra set on the launch intent once its file has been imported, so a later
        /// OnStart of the same instance, such as after returning from the background, does not
        /// import the file again.
        /// </summary>
        private const string INTENT_WAS_PROCESSED_EXTRA = "com.synelix.dorrabex.HAS_HANDLED";

        /// <summary>
        /// Static so it carries over from a destroyed instance to the next one; OnCreate and
        /// HandleStartedNormally read it before it is overwritten with CREATED.
        /// </summary>
        private static ActivityState _activityState;

        private DrawerLayout _mDrawerLayout;
        private LinearLayout _mDrawerContainer;
        private ListView _mDrawerList;
        private NavigationArrayAdapter _navigationArrayAdapter;
        /// <summary>
        /// Drawer toggle; it also receives menu clicks and configuration changes, and its indicator
        /// is switched off on intro pages.
        /// </summary>
        private ActionBarDrawerToggle _mDrawerToggle;
        /// <summary>
        /// Shared core, taken or created in AttachBaseContext, so it is already set when OnCreate
        /// runs.
        /// </summary>
        private ServtoothCore _core;

        /// <summary>
        /// Intent handed in by a page through SetShareIntent; while it is null, sharing from the
        /// menu is skipped.
        /// </summary>
        private Intent _shareIntent;

        /// <summary>
        /// True when the activity was opened with a view intent and no intro is due. In OnCreate it
        /// decides whether the auto-updates run, and OnStart recomputes it.
        /// </summary>
        private bool _xmlStart;
        private bool _shouldShowIntro;

        private DorraBexBluetoothService.ServiceActivityConnection _serviceConnection;
        /// <summary>
        /// Binder for the Bluetooth service. It can be null until a binding exists, and
        /// NavigateToPage and OnBackPressed test for that.
        /// </summary>
        private DorraBexBluetoothService.DorraBexBluetoothServiceBinder _btService;

        /// <summary>
        /// Visibility flags for the toolbar actions, set by ToggleActions and the Show and Hide
        /// methods and read only in OnPrepareOptionsMenu.
        /// </summary>
        private bool _showSaveAction;
        private bool _showShareAction;
        private bool _showDeleteAction;
        private bool _showEditAction;
        private bool _showRefreshAction;
        private bool _showUploadAction;
        private bool _showDownloadDataSetsAction;
        private bool _showPauseAction;
        private bool _showResumeAction;
        private bool _showDisconnectAction;
        private bool _showOpenPdfExternally;

        /// <summary>
        /// Read by InitCore of a new instance through the core's stored activity, before the core
        /// is switched to that new instance.
        /// </summary>
        internal DorraBexBluetoothService.DorraBexBluetoothServiceBinder BtService
        {
            get
            {
                return _btService;
            }

            set
            {
                _btService = value;
            }
        }

        /// <summary>
        /// Runs once per process before the first instance is made, so logging is set up before any
        /// lifecycle method logs.
        /// </summary>
        static NavigationActivity()
        {
            SynelixLogger.InitOnAppStart("DorraBex");
            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;
        }

        /// <summary>
        /// Runs before OnCreate, so the core is ready here and its settings can choose the locale
        /// of the base context.
        /// </summary>
        protected override void AttachBaseContext(Context newBase)
        {
            InitCore(newBase);

            ServtoothSettings settings = _core.DataHandler.GetSettings();
            // Settings may be null; the ?. and == true test treat that as logging off, and below
            // as no language set.
            if (settings?.UseRuntimeLogger == true)
            {
                SynelixLoggerBase.ActivateLogR(30);
            }

            string lang = settings?.Language;
            // A blank or missing language keeps the device context; otherwise the code is
            // lower-cased into a Locale, so "DE" becomes "de".
            var ctx = string.IsNullOrWhiteSpace(lang) ? newBase : ServtoothContextWrapper.Wrap(newBase, new Java.Util.Locale(lang.ToLower()));
            base.AttachBaseContext(ctx);
            LOGGER.Log("Completed Activity Lifecycle Event");
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // no fragment is restored from a saved state: the app shows its page again itself (HandleStartedNormally), and a restored dialog would lack what its Show handed it
            base.OnCreate(null);
            // Logs the state left by the previous instance before this method changes it.
            LOGGER.LogVar(nameof(ActivityState), _activityState);

            _serviceConnection = new DorraBexBluetoothService.ServiceActivityConnection(this);
            Intent btServiceIntent = new Intent(this, typeof(DorraBexBluetoothService)); 
            // AutoCreate starts the service if it is needed for the binding; the connection object
            // is given this activity.
            BindService(btServiceIntent, _serviceConnection, Bind.AutoCreate);

            // The intro check comes first because an intro start rules out both the view-intent
            // import and the auto-updates.
            _shouldShowIntro = IntroHelper.ShouldShowIntroDialog(_core, this);
            _xmlStart = !_shouldShowIntro && Intent.Action?.Equals(Intent.ActionView) == true;

            // The layout must be set before InitToolbar and InitDrawer look up their views.
            SetContentView(R.Layout.main);
            Toolbar supportToolbar = InitToolbar(false);
            InitDrawer(supportToolbar);

            // Even a view-intent start shows a normal page first; OnStart then switches to the
            // data-set page for the imported file.
            HandleStartedNormally();

            // After a rotation the auto-update and the update check are skipped, so they run once
            // per real start and not once per recreation.
            if (_activityState != ActivityState.RECONFIGURATION)
            {
                if (!_xmlStart && !_shouldShowIntro)
                {
                    _core.AutoUpdateDataSetsAndManuals(this);
                }

                _core.CheckIfAppWasUpdated(this);
            }

            // Set last, so HandleStartedNormally above still saw the old state.
            _activityState = ActivityState.CREATED;
            LOGGER.Log("Completed Activity Lifecycle Event");
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Recomputed on each start: the extra set below makes a second OnStart of this
            // instance skip the import.
            _xmlStart = !_shouldShowIntro && Intent.Action?.Equals(Intent.ActionView) == true && !Intent.GetBooleanExtra(INTENT_WAS_PROCESSED_EXTRA, false);

            if (_xmlStart)
            {
                Intent.PutExtra(INTENT_WAS_PROCESSED_EXTRA, true);
                HandleStartedWithXMLIntent(Intent);
            }

            LOGGER.Log("Completed Activity Lifecycle Event");
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // Syncs the drawer indicator with the drawer's actual state once view setup has
            // finished.
            _mDrawerToggle.SyncState();
            LOGGER.Log("Completed Activity Lifecycle Event");
        }

        protected override void OnResume()
        {
            base.OnResume();

            // RUNNING and PAUSED only record the state; OnDestroy overwrites it when finishing or
            // reconfiguring.
            _activityState = ActivityState.RUNNING;

            LOGGER.Log("Completed Activity Lifecycle Event");
        }

        protected override void OnPause()
        {
            base.OnPause();

            _activityState = ActivityState.PAUSED;

            LOGGER.Log("Completed Activity Lifecycle Event");
        }

        protected override void OnStop()
        {
            base.OnStop();
            LOGGER.Log("Completed Activity Lifecycle Event");
        }

        protected override void OnDestroy()
        {
            // Only a finishing activity unbinds and tears down the core. A configuration change
            // keeps both and records RECONFIGURATION for the next OnCreate. Any other destroy
            // leaves the state as it was.
            if (IsFinishing)
            {
                try
                {
                    if (_serviceConnection != null)
                    {
                        UnbindService(_serviceConnection);
                        // Nulled so a repeated call does not unbind twice.
                        _serviceConnection = null;
                    }
                }
                catch (System.Exception e)
                {
                    LOGGER.Log(e);
                }

                // Errors in core teardown are ignored, so the state update and base.OnDestroy
                // still run.
                try
                {
                    DorraBexCore.Destroy();
                }
                catch (System.Exception)
                {
                }

                _activityState = ActivityState.FINISHED;
                LOGGER.Log("NavigationActivity destroyed");
            }
            else if (IsChangingConfigurations)
            {
                _activityState = ActivityState.RECONFIGURATION;
                LOGGER.Log("NavigationActivity is changing configurations");
            }

            base.OnDestroy();
            LOGGER.Log("Completed Activity Lifecycle Event");
        }

        private void InitCore(Context currentContext)
        {
            // On recreation the existing core is reused and pointed at this instance. Only the
            // first instance creates it, passing both this activity and the base context.
            if (DorraBexCore.IsInitialized())
            {
                _core = ServtoothCore.GetInstance();
                // an instance made again takes the bound service over, so that the page it shows again can use it at once
                _btService = _core.NavigationActivity?.BtService;
                _core.UpdateNavigationActivity(this);
            }
            else
            {
                _core = ServtoothCore.CreateInstance(this, currentContext);
            }
        }

        /// <summary>
        /// lockedDown hides the home and up button, which is done while intro pages are shown. The
        /// overflow icon becomes the settings drawable, read through Resources.GetDrawable before
        /// Lollipop, where Context.GetDrawable(int) does not exist.
        /// </summary>
        private Toolbar InitToolbar(bool lockedDown)
        {
            var toolbar = (Toolbar)FindViewById(R.Id.toolbar);

            if (toolbar != null)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    toolbar.OverflowIcon = GetDrawable(R.Drawable.ic_settings);
                }
                else
                {
                    toolbar.OverflowIcon = Resources.GetDrawable(R.Drawable.ic_settings);
                }

                SetSupportActionBar(toolbar);
                ActionBar bar = SupportActionBar;

                if (bar != null)
                {
                    bar.SetDisplayShowTitleEnabled(true);
                    bar.SetDisplayHomeAsUpEnabled(!lockedDown);
                    bar.SetHomeButtonEnabled(!lockedDown);
                }
            }

            // Null when the layout has no R.Id.toolbar.
            return toolbar;
        }

        private void HandleStartedNormally()
        {
            int pageToShow;

            // A fresh start (state NEW) or a missing active fragment shows the intro or the start
            // page. Otherwise the core's last page is shown again, for example the history detail
            // page after a rotation.
            if (_activityState != ActivityState.NEW && _core.ActiveFragment != null)
            {
                pageToShow = _core.ActiveFragment.GetNavRuleOfPage();
            }
            else
            {
                pageToShow = _shouldShowIntro ? ServtoothCore.NAV_INTRO_START : ServtoothCore.NAV_START;
            }

            _core.NavigateTo(pageToShow);
        }

        private void HandleStartedWithXMLIntent(Intent intent)
        {
            ContentResolver cr = ContentResolver;

            Uri data = intent.Data;

            try
            {
                File tempXmlFile = File.CreateTempFile("tmp", "xml");
                // The content URI is copied into a temporary file because the core takes the data
                // set as a File.
                tempXmlFile.DeleteOnExit();

                // Both streams are disposed even if the copy throws; the catch below then shows an
                // error dialog instead of navigating.
                using (var inputStream = cr.OpenInputStream(data))
                using (var outputStream = System.IO.File.Create(tempXmlFile.AbsolutePath))
                {
                    _core.CopyStream(inputStream, outputStream);
                }

                // Stored on the core before navigating, so the file is set by the time the
                // data-set page is made.
                _core.TempXmlFile = tempXmlFile;

                _core.NavigateTo(ServtoothCore.NAV_DATA_SET);
            }
            catch (System.Exception e)
            {
                // On failure the data-set page is not opened; ServtoothCore.NAV_START is passed
                // along with the dialog.
                CommonAlertDialog.Show(SupportFragmentManager, R.String.error, GetString(R.String.error_resolving_content_uri), ServtoothCore.NAV_START);
                LOGGER.Log(e);
            }
        }

        /// <summary>
        /// The drawer list shows the core's page navigation list, so list positions map to page ids
        /// by index. The custom toggle refreshes the menu when the drawer opens and closes.
        /// </summary>
        private void InitDrawer(Toolbar myToolbar)
        {
            _mDrawerLayout = (DrawerLayout)FindViewById(R.Id.drawer_layout);
            _mDrawerContainer = (LinearLayout)FindViewById(R.Id.left_drawer);
            _mDrawerList = (ListView)FindViewById(R.Id.left_drawer_list);

            _navigationArrayAdapter = new NavigationArrayAdapter(this, R.Layout.navbar_entry, _core.GetPageNavigationList(), true);
            _mDrawerList.Adapter = _navigationArrayAdapter;
            _mDrawerList.OnItemClickListener = new DrawerItemClickListener();
            _mDrawerToggle = new ServtoothActionBarDrawerToggle(this, _mDrawerLayout, myToolbar, R.String.drawer_open, R.String.drawer_close);
            _mDrawerLayout.AddDrawerListener(_mDrawerToggle);
        }

        /// <summary>
        /// Looks up the core singleton on each click instead of holding the activity.
        /// </summary>
        private class DrawerItemClickListener : Java.Lang.Object, AdapterView.IOnItemClickListener
        {
            public void OnItemClick(AdapterView parent, View view, int position, long id)
            {
                ServtoothCore core = ServtoothCore.GetInstance();
                List<int> navigationList = ServtoothCore.GetInstance().GetPageNavigationList();

                // Clicks at positions past the end of the navigation list are ignored.
                if (position < navigationList.Count)
                {
                    core.NavigateTo(navigationList[position]);
                }
            }
        }

        /// <summary>
        /// targetedPage picks the fragment. highlightedPage is the drawer entry to mark and the
        /// page that the connection and login checks test.
        /// </summary>
        public void NavigateToPage(int targetedPage, int highlightedPage)
        {
            FragmentManager fm = SupportFragmentManager;
            ServtoothFragment activeFragment = _core.ActiveFragment;

            // Redirects to the connect page when the service is bound but disconnected, saving the
            // wanted page in NavigateToAfterConnect. With no binder, the ?. yields null, the test
            // fails and no redirect happens.
            if (_btService?.IsConnected == false && _core.NeedsConnection(highlightedPage))
            {
                _core.NavigateToAfterConnect = highlightedPage;
                targetedPage = ServtoothCore.NAV_CONNECT;
                highlightedPage = ServtoothCore.NAV_CONNECT;
            }

            // Any page change while connected stops the current communication first; errors from
            // stopping are ignored.
            if (_btService != null && _btService.IsConnected)
            {
                try
                {
                    _btService.StopCommunication();
                }
                catch (System.Exception)
                {
                }
            }

            // The internal-test check comes before the normal login check. Both show
            // AuthenticationFragment with the target and return without changing the page.
            if (!_core.IsInternalTestUser && _core.RequireInternalTestUser(highlightedPage))
            {
                AuthenticationFragment.Show(fm, targetedPage, true);
                return;
            }

            if (!_core.Authenticated && _core.NeedsAuthentication(highlightedPage))
            {
                AuthenticationFragment.Show(fm, targetedPage, false);
                return;
            }

            // Ids 300 to 399 are intro pages. Example: going from 310 to a page outside that range
            // re-enables the drawer and the up button.
            bool navIsIntro = targetedPage >= 300 && targetedPage < 400;
            bool currentIsIntro = activeFragment != null && activeFragment.GetNavRuleOfPage() >= 300 && activeFragment.GetNavRuleOfPage() < 400;

            // Only a switch into or out of the intro range changes the drawer lock and the
            // toolbar, so moving between two intro pages leaves them as they are.
            if (navIsIntro && !currentIsIntro)
            {
                _mDrawerToggle.DrawerIndicatorEnabled = false;
                _mDrawerLayout.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed);
                InitToolbar(true);
            }
            else if (!navIsIntro && currentIsIntro)
            {
                _mDrawerToggle.DrawerIndicatorEnabled = true;
                _mDrawerLayout.SetDrawerLockMode(DrawerLayout.LockModeUnlocked);
                InitToolbar(false);
            }

            // Maps a page id to a new fragment; unknown ids fall back to the start page.
            switch (targetedPage)
            {
                case ServtoothCore.NAV_START:
                    activeFragment = new StartFragment();
                    break;
                case ServtoothCore.NAV_CONNECT:
                    activeFragment = new ConnectFragment();
                    break;
                case ServtoothCore.NAV_DATA_SET:
                    activeFragment = new DataSetFragment();
                    break;
                case ServtoothCore.NAV_DATA_SET_DETAIL:
                    activeFragment = new DataSetDetailFragment();
                    break;
                case ServtoothCore.NAV_SITE_STATUS:
                    activeFragment = new SiteStatusFragment();
                    break;
                case ServtoothCore.NAV_SERVICE:
                    activeFragment = new ServiceFragment();
                    break;
                case ServtoothCore.NAV_SERVICE_DATA_SET_DETAIL:
                    activeFragment = new ServiceDataSetFragment();
                    break;
                case ServtoothCore.NAV_SERVICE_INCIDENT_DETAIL:
                    activeFragment = new ServiceIncidentListFragment();
                    break;
                case ServtoothCore.NAV_SERVICE_EVENT_DETAIL:
                    activeFragment = new ServiceEventListFragment();
                    break;
                case ServtoothCore.NAV_PCM_CONFIGURATION:
                case ServtoothCore.NAV_PCM_SITE_PARAMETER:
                case ServtoothCore.NAV_DATA_SET_EDIT_CONFIGURATION:
                case ServtoothCore.NAV_DATA_SET_EDIT_SITE_PARAMETER:
                    // The four configuration ids share one fragment, and the requested tab is
                    // handed over through a static field set before the fragment is made.
                    ConfigurationMainFragment.ACTIVE_TAB_NAV_CASE = targetedPage;
                    activeFragment = new ConfigurationMainFragment();
                    break;
                case ServtoothCore.NAV_HISTORY:
                    activeFragment = new HistoryFragment();
                    break;
                case ServtoothCore.NAV_HISTORY_DETAIL:
                    activeFragment = new HistoryDetailFragment();
                    break;
                case ServtoothCore.NAV_SUPPORT:
                    // Support, help, documents, imprint and privacy all open HelpMainFragment; the
                    // static field tells it which of them was asked for.
                    HelpMainFragment.ACTIVE_TAB_NAV_CASE = targetedPage;
                    activeFragment = new HelpMainFragment();
                    break;
                case ServtoothCore.NAV_HELP:
                    HelpMainFragment.ACTIVE_TAB_NAV_CASE = targetedPage;
                    activeFragment = new HelpMainFragment();
                    break;
                case ServtoothCore.NAV_HELP_SUB:
                    activeFragment = new HelpSubFragment();
                    break;
                case ServtoothCore.NAV_DOCUMENTS:
                    HelpMainFragment.ACTIVE_TAB_NAV_CASE = targetedPage;
                    activeFragment = new HelpMainFragment();
                    break;
                case ServtoothCore.NAV_DOCUMENTS_SUB:
                    activeFragment = new DocumentsSubFragment();
                    break;
                case ServtoothCore.NAV_SETTINGS:
                    activeFragment = new SettingsFragment();
                    break;
                case ServtoothCore.NAV_IMPRINT:
                    HelpMainFragment.ACTIVE_TAB_NAV_CASE = targetedPage;
                    activeFragment = new HelpMainFragment();
                    break;
                case ServtoothCore.NAV_PRIVACY:
                    HelpMainFragment.ACTIVE_TAB_NAV_CASE = targetedPage;
                    activeFragment = new HelpMainFragment();
                    break;
                case ServtoothCore.NAV_INTERNAL_TEST_PAGE:
                    activeFragment = new InternalTestFragment();
                    break;
                case ServtoothCore.NAV_INTRO_START:
                    activeFragment = new IntroStartFragment();
                    break;
                case ServtoothCore.NAV_INTRO_PRIVACY:
                    activeFragment = new IntroPrivacyFragment();
                    break;
                default:
                    activeFragment = new StartFragment();
                    break;
            }

            // Replaces whatever page is in the content frame; Commit schedules the change rather
            // than running it at once.
            FragmentTransaction ft = fm.BeginTransaction();
            ft.Replace(R.Id.content_frame, activeFragment);
            ft.Commit();

            // The drawer highlight uses highlightedPage, so a redirect to the connect page marks
            // the connect entry.
            UpdateHighlightedPageInNavDrawer(highlightedPage);

            if (_mDrawerContainer != null)
            {
                _mDrawerLayout?.CloseDrawer(_mDrawerContainer);
            }

            // The title and toolbar actions come from the new fragment; ToggleActions also
            // refreshes the menu.
            SetTitle(activeFragment.GetTitleForPage(this));
            ToggleActions(activeFragment.RequiredActions());

            // Stored last, so the intro-range check above compared against the page being left.
            _core.ActiveFragment = activeFragment;
        }

        /// <summary>
        /// IndexOf gives -1 when the page has no drawer entry, which then marks no row. Reassigning
        /// the adapter makes the list rebuild its rows with the new selection, and Selected is set
        /// again after the reassignment.
        /// </summary>
        internal void UpdateHighlightedPageInNavDrawer(int highlightedPage)
        {
            if (_mDrawerList != null)
            {
                int listPosition = _core.GetPageNavigationList().IndexOf(highlightedPage);

                if (_navigationArrayAdapter != null)
                {
                    _navigationArrayAdapter.Selected = listPosition;

                    _mDrawerList.Adapter = null;
                    _mDrawerList.Adapter = _navigationArrayAdapter;
                    _navigationArrayAdapter.Selected = listPosition;
                }

                _mDrawerList.SetItemChecked(listPosition, true);
            }
        }

        /// <summary>
        /// The int overload also goes through the string overload, so the support action bar title
        /// follows.
        /// </summary>
        public override void SetTitle(int titleId)
        {
            base.SetTitle(titleId);
            SetTitle(GetString(titleId));
        }

        public void SetTitle(string title)
        {
            ActionBar bar = SupportActionBar;

            if (bar != null)
            {
                // A null title falls back to the app name.
                bar.Title = title ?? "DorraBex";
            }
        }

        /// <summary>
        /// An open drawer is only closed. Otherwise the page's own OnBackPressed decides: -1 means
        /// use the parent mapping below, and any other value is the page to open. Only the start
        /// and intro start pages disconnect Bluetooth and leave; with no active fragment, nothing
        /// happens.
        /// </summary>
        public override void OnBackPressed()
        {
            var mDrawerLayout = (DrawerLayout)FindViewById(R.Id.drawer_layout);
            ServtoothFragment activeFragment = _core.ActiveFragment;
            bool functionalityPageShown = true;

            if (mDrawerLayout != null && mDrawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                mDrawerLayout.CloseDrawer(GravityCompat.Start);
            }
            else if (activeFragment != null)
            {
                int destination = activeFragment.OnBackPressed();

                if (destination == -1)
                {
                    // Detail and sub pages go back to their list or main page, intro privacy goes
                    // back to intro start, and any other page goes to start.
                    switch (activeFragment.GetNavRuleOfPage())
                    {
                        case (ServtoothCore.NAV_HISTORY_DETAIL):
                            _core.NavigateTo(ServtoothCore.NAV_HISTORY);
                            break;
                        case ServtoothCore.NAV_DATA_SET_DETAIL:
                            _core.NavigateTo(ServtoothCore.NAV_DATA_SET);
                            break;
                        case ServtoothCore.NAV_SERVICE_DATA_SET_DETAIL:
                        case ServtoothCore.NAV_SERVICE_EVENT_DETAIL:
                        case ServtoothCore.NAV_SERVICE_INCIDENT_DETAIL:
                            _core.NavigateTo(ServtoothCore.NAV_SERVICE);
                            break;
                        case ServtoothCore.NAV_HELP_SUB:
                            _core.NavigateTo(ServtoothCore.NAV_HELP);
                            break;
                        case ServtoothCore.NAV_DOCUMENTS_SUB:
                            _core.NavigateTo(ServtoothCore.NAV_DOCUMENTS);
                            break;
                        case ServtoothCore.NAV_INTRO_PRIVACY:
                            _core.NavigateTo(ServtoothCore.NAV_INTRO_START);
                            break;
                        case ServtoothCore.NAV_INTRO_START:
                            functionalityPageShown = false;
                            break;
                        case ServtoothCore.NAV_START:
                            functionalityPageShown = false;
                            break;
                        default:
                            _core.NavigateTo(ServtoothCore.NAV_START);
                            break;
                    }
                }
                else
                {
                    _core.NavigateTo(destination);
                }
            }

            if (!functionalityPageShown)
            {
                if (_btService != null)
                {
                    _btService.DoDisconnect();
                }

                // The disconnect runs before base.OnBackPressed, which by default finishes the
                // activity.
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Every action is inflated once; OnPrepareOptionsMenu decides which ones are visible.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(R.Menu.main_menu, menu);
            return true;
        }

        /// <summary>
        /// The toggle is told about configuration changes so its indicator matches the new
        /// configuration.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            _mDrawerToggle.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// The drawer toggle handles the home button first. Then the page gets the item; if there
        /// is no page, or it does not claim the item, and a share intent is set, sharing starts.
        /// The base handler is still called afterwards.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            ServtoothFragment activeFragment = _core.ActiveFragment;

            if (_mDrawerToggle.OnOptionsItemSelected(item))
            {
                return true;
            }

            int id = item.ItemId;

            if (activeFragment == null || !activeFragment.OnOptionsItemSelected(id))
            {
                if (_shareIntent != null)
                {
                    StartShare();
                }
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Opens a chooser that leaves out this activity, and shows an error dialog if the chooser
        /// cannot be started or would hand the content back to this app.
        /// </summary>
        public void StartShare()
        {
            if (_shareIntent != null)
            {
                bool successfullyStasredActivity;
                try
                {
                    Intent intentChooser = Intent.CreateChooser(_shareIntent, GetString(R.String.content_share));
                    // ExtraExcludeComponents drops this app's NavigationActivity from the chooser
                    // list.
                    intentChooser = intentChooser.PutExtra(Intent.ExtraExcludeComponents, new IParcelable[] { new ComponentName("com.synelix.dorrabex", "com.synelix.dorrabex.NavigationActivity") });

                    ComponentName resolvedActivitySource = _shareIntent.ResolveActivity(PackageManager);
                    ComponentName resolvedChooser = intentChooser.ResolveActivity(PackageManager);

                    // From API level R this test passes at once. Below it, the default target of
                    // the share intent must lie outside this package. A null resolution compares
                    // as null, not false, so it counts as a failure.
                    bool mayShareToOtherApps = Build.VERSION.SdkInt >= BuildVersionCodes.R ||
                        resolvedActivitySource?.FlattenToString().Contains("com.synelix.dorrabex") == false;
                    // The chooser itself must resolve to a component outside this package; if it
                    // resolves to nothing, sharing is refused as well.
                    bool preventsSharingToSelf = resolvedChooser?.FlattenToString().Contains("com.synelix.dorrabex") == false;

                    if (mayShareToOtherApps && preventsSharingToSelf)
                    {
                        StartActivity(intentChooser);
                        successfullyStasredActivity = true;
                    }
                    else
                    {
                        successfullyStasredActivity = false;
                    }
                }
                catch (System.Exception)
                {
                    // Any exception while building or starting the chooser leads to the same error
                    // dialog.
                    successfullyStasredActivity = false;
                }

                if (!successfullyStasredActivity)
                {
                    CommonAlertDialog.Show(SupportFragmentManager, R.String.error, GetString(R.String.no_activity_found_for_share));
                }
            }
        }

        /// <summary>
        /// Runs after InvalidateOptionsMenu; while the drawer is open, every action is hidden
        /// whatever its flag says.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            bool isDrawerOpen = _mDrawerLayout.IsDrawerOpen(_mDrawerContainer);

            menu.FindItem(R.Id.action_save).SetVisible(_showSaveAction && !isDrawerOpen);
            menu.FindItem(R.Id.action_share).SetVisible(_showShareAction && !isDrawerOpen);
            menu.FindItem(R.Id.action_delete).SetVisible(_showDeleteAction && !isDrawerOpen);
            menu.FindItem(R.Id.action_edit).SetVisible(_showEditAction && !isDrawerOpen);
            menu.FindItem(R.Id.action_refresh).SetVisible(_showRefreshAction && !isDrawerOpen);
            menu.FindItem(R.Id.action_upload).SetVisible(_showUploadAction && !isDrawerOpen);
            menu.FindItem(R.Id.action_download_data_sets).SetVisible(_showDownloadDataSetsAction && !isDrawerOpen);
            menu.FindItem(R.Id.action_pause).SetVisible(_showPauseAction && !isDrawerOpen);
            menu.FindItem(R.Id.action_resume).SetVisible(_showResumeAction && !isDrawerOpen);
            menu.FindItem(R.Id.action_disconnect).SetVisible(_showDisconnectAction && !isDrawerOpen);
            menu.FindItem(R.Id.action_open_in_external_viewer).SetVisible(_showOpenPdfExternally && !isDrawerOpen);

            return base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// The Show and Hide methods only change flags; this call must follow them for the menu to
        /// change.
        /// </summary>
        public void ToogleVisibilityOfActions()
        {
            InvalidateOptionsMenu();
        }

        /// <summary>
        /// Starts from all hidden, so actions of the previous page never carry over. Null or empty
        /// input leaves everything hidden, and repeated entries are harmless.
        /// </summary>
        private void ToggleActions(CommandBarAction[] commandBarActions)
        {
            HideAllActions();

            if (commandBarActions != null && commandBarActions.Length > 0)
            {
                foreach (var commandBarAction in commandBarActions)
                {
                    // Values without a case are ignored.
                    switch (commandBarAction)
                    {
                        case CommandBarAction.Save:
                            _showSaveAction = true;
                            break;
                        case CommandBarAction.Share:
                            _showShareAction = true;
                            break;
                        case CommandBarAction.Delete:
                            _showDeleteAction = true;
                            break;
                        case CommandBarAction.Edit:
                            _showEditAction = true;
                            break;
                        case CommandBarAction.Refresh:
                            _showRefreshAction = true;
                            break;
                        case CommandBarAction.Upload:
                            _showUploadAction = true;
                            break;
                        case CommandBarAction.DownloadDataSets:
                            _showDownloadDataSetsAction = true;
                            break;
                        case CommandBarAction.Pause:
                            _showPauseAction = true;
                            break;
                        case CommandBarAction.Resume:
                            _showResumeAction = true;
                            break;
                        case CommandBarAction.Disconnect:
                            _showDisconnectAction = true;
                            break;
                        case CommandBarAction.OpenPdfExternally:
                            _showOpenPdfExternally = true;
                            break;
                    }
                }
            }

            ToogleVisibilityOfActions();
        }

        internal void HideAllActions()
        {
            _showSaveAction = false;
            _showShareAction = false;
            _showDeleteAction = false;
            _showEditAction = false;
            _showRefreshAction = false;
            _showUploadAction = false;
            _showDownloadDataSetsAction = false;
            _showPauseAction = false;
            _showResumeAction = false;
            _showDisconnectAction = false;
            _showOpenPdfExternally = false;
        }

        /// <summary>
        /// Lets a page add a single action after navigation; it appears only after
        /// ToogleVisibilityOfActions.
        /// </summary>
        public void ShowSaveAction()
        {
            _showSaveAction = true;
        }

        public void ShowShareAction()
        {
            _showShareAction = true;
        }

        public void ShowDeleteAction()
        {
            _showDeleteAction = true;
        }

        public void ShowEditAction()
        {
            _showEditAction = true;
        }

        public void ShowRefreshAction()
        {
            _showRefreshAction = true;
        }

        public void ShowUploadAction()
        {
            _showUploadAction = true;
        }

        public void ShowDownloadDataSetsAction()
        {
            _showDownloadDataSetsAction = true;
        }

        public void ShowPauseAction()
        {
            _showPauseAction = true;
        }

        public void ShowResumeAction()
        {
            _showResumeAction = true;
        }

        public void ShowDisconnectAction()
        {
            _showDisconnectAction = true;
        }

        public void ShowOpenPdfExternally()
        {
            _showOpenPdfExternally = true;
        }

        /// <summary>
        /// These clear single flags; the menu changes only after ToogleVisibilityOfActions.
        /// </summary>
        public void HideEditAction()
        {
            _showEditAction = false;
        }

        public void HidePauseAction()
        {
            _showPauseAction = false;
        }

        public void HideResumeAction()
        {
            _showResumeAction = false;
        }

        /// <summary>
        /// Passing null turns off sharing in OnOptionsItemSelected and makes StartShare do nothing.
        /// </summary>
        public void SetShareIntent(Intent shareIntent)
        {
            _shareIntent = shareIntent;
        }
    }
}
