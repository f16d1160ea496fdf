/*
 * Hosts the four site-status tabs (real-time, data set, incidents, events) in a ViewPager2 and
 * drives the Bluetooth reads behind them. When the service is connected, OnCreateView builds the
 * tabs and queues an initial read of the selected tab, events and incidents. OnDataUpdated records
 * when the event and incident reads have arrived and then switches auto-refresh on. After that,
 * tab changes, the toolbar refresh button and incoming data each lead to a read or to a redraw of
 * only the selected tab's fragment. The save and share menu actions open a chooser whose callback
 * works on a clone of the current site data.
 */
using System;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.Tabs;
using DorraBex.bluetooth.commandwrapper;
using DorraBex.enums;
using DorraBex.objects;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.objects;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.uihandler;
using Activity = Android.App.Activity;
using DorraBex.core;
using Android.Content;
using Android.Net;

namespace com.synelix.dorrabex.fragments.sitestatus;

public class SiteStatusFragment : ServtoothBtEnabledFragment
{
    private TabLayout? _tabLayout;
    private ViewPager2? _viewPager;
    private Toolbar? _myToolbar;

    /// <summary>
    /// When true, every non-initial data update redraws the selected tab; it is switched on
    /// automatically once the initial event and incident reads are done, and the toolbar button
    /// toggles it.
    /// </summary>
    private bool _autoRefreshActive = false;
    /// <summary>
    /// Set by a manual refresh so that the next non-initial update redraws the view once even with
    /// auto-refresh off; OnDataUpdated clears it again.
    /// </summary>
    private bool _refreshRequested = false;

    /// <summary>
    /// These two flags track the initial event and incident reads; until both are true, tab changes
    /// start no read and the progress dialog stays open unless a read fails.
    /// </summary>
    private bool _initialReadEventsDone = false;
    private bool _initialReadIncidentsDone = false;

    /// <summary>
    /// Written by the save/share callback and OnResume, read in OnDataUpdated; while true, incoming
    /// updates only change the online indicator.
    /// </summary>
    private volatile bool _blockIncomingData = false;

    public SiteStatusFragment() : base()
    {
    }

    public override View? OnCreateView(
        LayoutInflater inflater, ViewGroup? container,
        Bundle? savedInstanceState)
    {
        var rootView = inflater.Inflate(Resource.Layout.fragment_site_status, container, false)!;
        // Without a connection the tabs are not built and no read starts; OnResume then shows the
        // no-data or connection dialog.
        if (BtService.IsConnected)
        {
            // Stores the chip version for the real-time tab's debug info before that tab is
            // created.
            SetBtChipInfo();

            _viewPager = rootView.FindViewById<ViewPager2>(Resource.Id.viewpager)!;
            // The adapter is kept because the mediator below needs it to title each tab.
            var adapter = SetupViewPager(_viewPager!);
            _tabLayout = rootView.FindViewById<TabLayout>(Resource.Id.sliding_tabs);
            new TabLayoutMediator(_tabLayout!, _viewPager!, new TabConfigurationStrategy(adapter)).Attach();
            InitSiteStatusToolbar(rootView);
            // Reset so that the initial-read phase in OnDataUpdated runs again for this new view.
            _initialReadEventsDone = false;
            _initialReadIncidentsDone = false;
            var command = GetCommandForTab();
            // Queues four reads in order: the selected tab's data, events, incidents, then the
            // selected tab's data again. The first update arrives while auto-refresh is still off
            // and redraws nothing; by the last one, the event and incident reads have switched
            // auto-refresh on, so it redraws the tab.
            var queuedCommandWrapper = new QueuedCommandWrapper(true, false,
                command, BluetoothCommand.READ_EVENTS_COMMAND, BluetoothCommand.READ_INCIDENTS_COMMAND, command);
            StartCommunication(queuedCommandWrapper, false);
        }

        return rootView;
    }

    public override void OnResume()
    {
        base.OnResume();
        if (!BtService.IsConnected)
        {
            ShowNoDataOrConDialog();
        }

        // Lets incoming data reach OnDataUpdated again whenever the page resumes.
        _blockIncomingData = false;
    }

    private void InitSiteStatusToolbar(View view)
    {
        // The first call inflates the menu and attaches the click listener once; later calls only
        // update the two menu items below.
        if (_myToolbar == null)
        {
            _myToolbar = view.FindViewById<Toolbar>(Resource.Id.sitestatus_toolbar);
            _myToolbar.InflateMenu(Resource.Menu.sitestatus_actions);
            _myToolbar.SetTitle(Resource.String.button_Sitestatus);

            // Set up the menu item click listener
            _myToolbar.MenuItemClick += (object? sender, Toolbar.MenuItemClickEventArgs e) =>
            {
                var id = e.Item?.ItemId;
                if (id == Resource.Id.sitestatus_auto_refresh)
                {
                    // Toggling re-runs this method to swap the icon and enable or disable manual
                    // refresh; switching on also starts an immediate read.
                    _autoRefreshActive = !_autoRefreshActive;
                    InitSiteStatusToolbar(View!);
                    if (_autoRefreshActive)
                    {
                        DoRefresh();
                    }
                }
                else if (id == Resource.Id.sitestatus_refresh)
                {
                    DoRefresh();
                }
            };
        }

        var menu = _myToolbar.Menu;
        if (menu != null)
        {
            // The icon reflects the auto-refresh state, and the manual refresh item is disabled
            // while auto-refresh is on.
            var autoId = _autoRefreshActive ? Resource.Drawable.baseline_auto_mode_24_black : Resource.Drawable.baseline_attach_money_24_black;
            menu.FindItem(Resource.Id.sitestatus_auto_refresh).SetIcon(autoId);
            menu.FindItem(Resource.Id.sitestatus_refresh).SetEnabled(!_autoRefreshActive);
        }
    }

    /// <summary>
    /// Tab order here fixes the positions used by GetCommandForTab and OnTabChanged: 0 real-time, 1
    /// data set, 2 incidents, 3 events.
    /// </summary>
    private ViewPagerAdapter SetupViewPager(ViewPager2 viewPager)
    {
        var adapter = new ViewPagerAdapter(ChildFragmentManager, this);
        adapter.AddFragment(new SiteStatusRTFragment(), GetString(Resource.String.TabTitle_RealTime)!);
        adapter.AddFragment(new SiteStatusDSFragment(), GetString(Resource.String.TabTitle_Data_Set)!);
        adapter.AddFragment(new SiteStatusILFragment(), GetString(Resource.String.TabTitle_Incients)!);
        adapter.AddFragment(new SiteStatusELFragment(), GetString(Resource.String.TabTitle_Events)!);
        viewPager.Adapter = adapter;
        // Page changes reach OnTabChanged through the nested callback class.
        viewPager.RegisterOnPageChangeCallback(new OnPageChangeCallback(this));
        return adapter;
    }

    /// <summary>
    /// Copies the connected LE device's chip version into the static field shown by the real-time
    /// tab; any exception is swallowed, leaving the previous value in place.
    /// </summary>
    [Obsolete]
    private void SetBtChipInfo()
    {
        try
        {
            if (BtService?.ConnectedDevice is ServtoothLEDevice device)
            {
                SiteStatusRTFragment.BT_CHIP_INFO = device.ChipVersion.ToString();
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private BluetoothCommand GetCommandForTab()
    {
        // Needs the tab layout, so this works only after OnCreateView has built the tabs with a
        // connection.
        return GetCommandForTab(_tabLayout!.SelectedTabPosition);
    }

    private BluetoothCommand GetCommandForTab(int selectedTab)
    {
        // Any position outside 0 to 3, such as -1 when no tab is selected, falls back to the
        // real-time read.
        return selectedTab switch
        {
            0 => (BluetoothCommand.READ_REAL_TIME_COMMAND),
            1 => (BluetoothCommand.READ_DATA_SET_COMMAND),
            2 => (BluetoothCommand.READ_INCIDENTS_COMMAND),
            3 => (BluetoothCommand.READ_EVENTS_COMMAND),
            _ => (BluetoothCommand.READ_REAL_TIME_COMMAND),
        };
    }

    /// <summary>
    /// Connected: flags a requested refresh and starts a repeated read of the selected tab, whose
    /// update then redraws it. Not connected: redraws the selected tab from the data already held.
    /// </summary>
    private void DoRefresh()
    {
        var command = GetCommandForTab();
        if (BtService.IsConnected)
        {
            _refreshRequested = true;
            StartCommunication(new RepeatedCommandWrapper(command, false), true);
        }
        else
        {
            RefreshView();
        }
    }

    #region Overrides from ServtoothFragment

    internal override string GetTitleForPage(Context c) => c.GetString(Resource.String.TabTitle_SiteStatus)!;

    internal override int GetNavRuleOfPage()
    {
        return ServtoothCore.NAV_SITE_STATUS;
    }

    /// <summary>
    /// Save and Share are needed in the command bar on every tab; the edit action is shown
    /// separately, only for the data set tab.
    /// </summary>
    internal override CommandBarAction[] RequiredActions()
    {
        return [CommandBarAction.Save, CommandBarAction.Share];
    }

    private void OnTabChanged(int newPosition)
    {
        // Reload data
        if (_initialReadEventsDone && _initialReadIncidentsDone)
        {
            // Tab changes start a read only after both initial reads are done, so no reads are
            // added while the queued startup reads are pending.
            var command = GetCommandForTab(newPosition);
            StartCommunication(new RepeatedCommandWrapper(command, false), true);
        }

        // Show / hide edit action
        if (newPosition == 1)
        {
            // Editing is offered only on the data set tab; the edit item opens the configuration
            // page in OnOptionsItemSelected.
            ShowEditAction();
        }
        else
        {
            HideEditAction();
        }

        // Finally toggle visibility for Save/Share
        ToggleVisibilityOfActions();
    }

    /// <summary>
    /// Save and share open the chooser only while the fragment is attached, but consume the item
    /// either way; edit navigates to the configuration page; anything else goes to the base class.
    /// </summary>
    public override bool OnOptionsItemSelected(int itemId)
    {
        if (itemId == Resource.Id.action_save)
        {
            if (IsAdded)
            {
                ChooseShareOrSaveAndHowFragment.ShowAsSaveStatusOrDataSet(ParentFragmentManager, this, itemId);
            }

            return true;
        }

        if (itemId == Resource.Id.action_share)
        {
            if (IsAdded)
            {
                ChooseShareOrSaveAndHowFragment.ShowAsShareStatusOrDataSet(ParentFragmentManager, this, itemId);
            }

            return true;
        }

        if (itemId == Resource.Id.action_edit)
        {
            Core.NavigateTo(ServtoothCore.NAV_PCM_CONFIGURATION);
            return true;
        }

        return base.OnOptionsItemSelected(itemId);
    }

    /// <summary>
    /// Receives the chooser's result and works on the object returned by Clone rather than
    /// CurrentSiteData itself. Site status saves to history or shares the whole site data; the data
    /// set choices either open a save-as dialog or export the data set to an XML file and share it.
    /// </summary>
    internal override async void ChooseShareOrSaveAndHowFragmentCallBack(int actionId, ChooseShareOrSaveAndHowFragment.Choice choice)
    {
        // OnDataUpdated ignores updates while this is set, so no redraw starts during the clone.
        _blockIncomingData = true;
        var dataCopy = Core.CurrentSiteData!.Clone();
        _blockIncomingData = false;

        if (actionId == Resource.Id.action_save)
        {
            if (choice == ChooseShareOrSaveAndHowFragment.Choice.SITE_STATUS)
            {
                if (IsAdded)
                {
                    SaveToHistoryFragment.Show(ParentFragmentManager, dataCopy);
                }
            }

            if (choice == ChooseShareOrSaveAndHowFragment.Choice.DS_FREE)
            {
                // Default name is the Bluetooth name, an underscore, and the data set title with
                // spaces as underscores; e.g. "Pump1" and "Data Set" give "Pump1_Data_Set".
                var nameDs = dataCopy.BluetoothName + "_" + GetString(Resource.String.title_data_set)!.Replace(" ", "_");
                if (IsAdded)
                {
                    CommonSaveAsDataSetFragment.Show(ParentFragmentManager, dataCopy.DataSet, nameDs);
                }
            }
        }

        if (actionId == Resource.Id.action_share)
        {
            if (choice == ChooseShareOrSaveAndHowFragment.Choice.SITE_STATUS)
            {
                SetSiteDataAsShareIntent(dataCopy);
                StartShare();
            }
            else
            {
                // Every share choice other than site status exports the data set as XML; if no
                // file is returned, nothing is shared.
                var dataSet = dataCopy.DataSet;
                var file = await Core!.GetAsXMLFile(dataSet, Context!);
                if (file != null)
                {
                    // The file is handed to other apps as a content URI from the app's
                    // FileProvider authority rather than as a file path.
                    var uri = FileProvider.GetUriForFile(Context!, "com.synelix.dorrabex.fileprovider", file);
                    var shareIntent = new Intent();
                    shareIntent.SetAction(Intent.ActionSend);
                    shareIntent.PutExtra(Intent.ExtraStream, uri);

                    // This choice turns the share into an e-mail with a fixed recipient and
                    // subject.
                    if (choice == ChooseShareOrSaveAndHowFragment.Choice.DS_TO_NORNEMEX)
                    {
                        shareIntent.SetType("message/rfc822");
                        shareIntent.PutExtra(Intent.ExtraEmail, new string[] { "datasets@pump-vendor.example" });
                        shareIntent.PutExtra(Intent.ExtraSubject, "DorraBex data set request");
                    }

                    if (choice == ChooseShareOrSaveAndHowFragment.Choice.DS_FREE)
                    {
                        // The free choice uses the app's own MIME type instead.
                        shareIntent.SetType("text/dorrabex");
                    }

                    UpdateShareIntent(shareIntent);
                    StartShare();
                }
            }
        }
    }

    internal override void RefreshView()
    {
        // Without an attached activity there is no UI thread to post to, so the refresh is
        // dropped.
        if (Activity == null)
        {
            return;
        }
        Activity.RunOnUiThread(() =>
        {
            if (_viewPager!.Adapter != null)
            {
                if (_viewPager!.Adapter is ViewPagerAdapter adapter)
                {
                    // Only the fragment at the selected tab position is redrawn.
                    var itemPosition = _tabLayout!.SelectedTabPosition;
                    var fragment = adapter.GetFragmentAt(itemPosition);
                    fragment?.RefreshView();
                }
            }
        });
    }

    protected override void OnDataUpdated(BluetoothCommand command)
    {
        // The online indicator is updated before the block check, so it stays current even while
        // updates are ignored.
        UpdateOnlineIndicator(View!, Resource.Id.sliding_tabs_online_status, true);

        if (_blockIncomingData)
        {
            return;
        }

        bool oneTimeUpdate = false;
        // Initial phase: an event or incident read arriving before both flags are set only marks
        // its flag and does not redraw. When the second of them arrives, auto-refresh turns on and
        // the toolbar is updated once. Later event and incident reads fall into the else branch.
        if (command is BluetoothCommand.READ_EVENTS_COMMAND or BluetoothCommand.READ_INCIDENTS_COMMAND && (!_initialReadEventsDone || !_initialReadIncidentsDone))
        {
            if (command == BluetoothCommand.READ_EVENTS_COMMAND)
            {
                _initialReadEventsDone = true;
            }
            else if (command == BluetoothCommand.READ_INCIDENTS_COMMAND)
            {
                _initialReadIncidentsDone = true;
            }

            if (_initialReadEventsDone && _initialReadIncidentsDone)
            {
                _autoRefreshActive = true;
                oneTimeUpdate = true;
            }
        }
        else
        {
            // After startup the view redraws on every update while auto-refresh is on, or once
            // after a manual refresh request.
            if (_autoRefreshActive || _refreshRequested)
            {
                _refreshRequested = false;
                RefreshView();
            }
        }

        if (oneTimeUpdate)
        {
            // Needed to update the button state
            Activity!.RunOnUiThread(() =>
            {
                // Menu items are changed here, so this is posted to the UI thread.
                InitSiteStatusToolbar(View!);
            });
        }
    }

    protected override void OnDataUpdateFailed(ServtoothFailure failure, BluetoothCommand? command)
    {
        // A failed read only marks the tabs offline; the data shown stays as it was.
        UpdateOnlineIndicator(View!, Resource.Id.sliding_tabs_online_status, false);
    }

    protected override bool ShouldDismissProgressDialog(ServtoothFailure? failure,
        BluetoothCommand? decodedCommand)
    {
        // The progress dialog closes on any failure, or on success only after both initial event
        // and incident reads are done.
        return failure is not null || (_initialReadEventsDone && _initialReadIncidentsDone);
    }

    #endregion

    #region Nested

    /// <summary>
    /// Forwards ViewPager2 page selection to the owning fragment's OnTabChanged; with a null owner
    /// it does nothing beyond the base call.
    /// </summary>
    public class OnPageChangeCallback : ViewPager2.OnPageChangeCallback
    {

        private readonly SiteStatusFragment? _callback;

        public OnPageChangeCallback(SiteStatusFragment? callback)
        {
            _callback = callback;
        }

        public override void OnPageSelected(int newPosition)
        {
            base.OnPageSelected(newPosition);
            _callback?.OnTabChanged(newPosition);
        }
    }

    #endregion
}
