/*
 * Hosts a two-page tab view for editing the active data set held by the ConfigurationHelper
 * singleton, and handles the Save action: validation, then either saving as a new data set or
 * uploading over Bluetooth. The constructor makes sure the helper exists. OnCreateView builds the
 * pager, picks the starting tab from the static ACTIVE_TAB_NAV_CASE, and may resume an upload
 * flagged in Core.ConnectToSendDataFlag. The Save action opens a choice dialog whose callback
 * validates the data set, then opens the save-as dialog or calls ConnectOrUpload. Bluetooth
 * results arrive in OnDataUpdated and OnDataUpdateFailed, which share _writeFinished and
 * _activeDialogFragment to decide which dialog to show.
 */
using AndroidX.Fragment.App;
using Google.Android.Material.Tabs;
using AndroidX.ViewPager2.Widget;
using Android.Content;
using Android.OS;
using Android.Views;
using DorraBex.helper;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.uihandler;
using System;
using System.Linq;
using DorraBex.enums;
using DorraBex.objects;
using static com.synelix.dorrabex.fragments.dialogs.ChooseUploadOrSaveFragment;
using com.synelix.dorrabex.fragments.dialogs;
using System.Collections.Generic;

namespace com.synelix.dorrabex.fragments.configuration
{
    /// <summary>
    /// Implements both dialog callback interfaces so the choice dialog and the save-as dialog can
    /// report their results back to this fragment.
    /// </summary>
    public class ConfigurationMainFragment : ServtoothBtEnabledFragment, CommonSaveAsDataSetFragment.ICallback, ChooseUploadOrSaveFragment.ICallback
    {
        private ViewPager2 _viewPager;
        private TabLayout _tabLayout;
        /// <summary>
        /// Static, so it can be set before the fragment is created. OnCreateView reads it to select
        /// the first tab for the configuration cases and the second tab for the site parameter
        /// cases, and GetNavRuleOfPage returns it unchanged.
        /// </summary>
        public static int ACTIVE_TAB_NAV_CASE;
        private readonly DataSetHelper _dataSetHelper;
        /// <summary>
        /// Last dialog shown after a Bluetooth result. OnDataUpdateFailed dismisses it before
        /// showing an error, so two result dialogs do not stack.
        /// </summary>
        private DialogFragment _activeDialogFragment;
        /// <summary>
        /// Set when a WRITE_DATA_SET_COMMAND result arrives, so a later failure is reported as a
        /// write timeout rather than a failed write. It is cleared on READ_ALL_COMMAND results,
        /// after each failure, and when the view is created.
        /// </summary>
        private bool _writeFinished;

        public ConfigurationMainFragment()
        {
            // Creates the shared helper only when none exists yet, so an existing active data set
            // survives re-creating this fragment.
            if (com.synelix.dorrabex.helper.ConfigurationHelper.GetInstance() == null)
                com.synelix.dorrabex.helper.ConfigurationHelper.CreateAndInit();
            _dataSetHelper = new DataSetHelper();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_configuration_main, container, false);
            var configuration = com.synelix.dorrabex.helper.ConfigurationHelper.GetInstance();
            var activeDataSet = configuration?.ActiveDataSet;
            // Without an active data set the bare layout is returned with no pager or tabs;
            // OnResume then decides whether to show the no-data dialog.
            if (activeDataSet == null)
                return view;
            var viewPagerAdapter = SetupViewPager(view);
            _tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabs);
            // Attach links the tab strip to the pager, so selecting a tab moves the pager and
            // swiping the pager selects the tab.
            new TabLayoutMediator(_tabLayout, _viewPager, new TabConfigurationStrategy(viewPagerAdapter))
                .Attach();
            // Tab 0 is the configuration page and tab 1 the site parameter page, in the order
            // SetupViewPager adds them. Any other nav case leaves the default tab selected.
            if (ACTIVE_TAB_NAV_CASE == ServtoothCore.NAV_PCM_CONFIGURATION
                || ACTIVE_TAB_NAV_CASE == ServtoothCore.NAV_DATA_SET_EDIT_CONFIGURATION)
                _tabLayout.GetTabAt(0).Select();
            else if (ACTIVE_TAB_NAV_CASE == ServtoothCore.NAV_PCM_SITE_PARAMETER
                     || ACTIVE_TAB_NAV_CASE == ServtoothCore.NAV_DATA_SET_EDIT_SITE_PARAMETER)
                _tabLayout.GetTabAt(1).Select();
            // ConnectOrUpload sets the flag to NAV_PCM_SITE_PARAMETER when it parks data and
            // navigates here, so the upload is resumed once this view is shown.
            if (Core.IsEqualToConnectToSendDataFlag(ServtoothCore.NAV_PCM_SITE_PARAMETER))
                ConnectOrUpload();
            // Cleared unconditionally after the check, including any value ConnectOrUpload just
            // set, so the pending upload is not repeated on the next view creation.
            Core.ConnectToSendDataFlag = null;
            _writeFinished = false;
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            var activeDataSet = com.synelix.dorrabex.helper.ConfigurationHelper.GetInstance()?.ActiveDataSet;
            // The dialog appears when there is no active data set and either the connected device
            // is being configured or the helper is missing, because the null-coalescing operator
            // defaults to true.
            if (activeDataSet == null && (com.synelix.dorrabex.helper.ConfigurationHelper.GetInstance()?.ConfigureConnectedDevice ?? true))
                ShowNoDataOrConDialog();
        }

#nullable enable
        private ViewPagerAdapter SetupViewPager(View view)
        {
            _viewPager = view.FindViewById<ViewPager2>(Resource.Id.viewpager);
            // Pages are held by the child fragment manager, so their lifetime follows this
            // fragment.
            ViewPagerAdapter adapter = new ViewPagerAdapter(ChildFragmentManager, this);

            ConfigurationFragment configurationFragment = new ConfigurationFragment();
            SiteParameterFragment siteParameterFragment = new SiteParameterFragment();
            adapter.AddFragment(configurationFragment, GetString(Resource.String.view_tab1_title));
            adapter.AddFragment(siteParameterFragment, GetString(Resource.String.view_tab2_title));

            _viewPager.Adapter = adapter;
            // Every page change calls ResetFocus on this fragment through OnPageChangeLister.
            _viewPager.RegisterOnPageChangeCallback(new OnPageChangeLister(this));
            return adapter;
        }
#nullable disable

        internal override int GetNavRuleOfPage() => ACTIVE_TAB_NAV_CASE;

        /// <summary>
        /// Configuring the connected device, or having no helper, gives the configuration title;
        /// otherwise the Bluetooth title is used.
        /// </summary>
        internal override string GetTitleForPage(Context c) 
            => com.synelix.dorrabex.helper.ConfigurationHelper.GetInstance()?.ConfigureConnectedDevice ?? true ? 
                    c.GetString(Resource.String.nav_title_configuration) : 
                    c.GetString(Resource.String.nav_title_bluetooth);

        internal override CommandBarAction[] RequiredActions()
        {
            return new CommandBarAction[] { CommandBarAction.Save };
        }

        internal override int OnBackPressed()
        {
            // Returns -1 in connected-device mode or without a helper; otherwise back navigation
            // goes to the data set detail page.
            if (com.synelix.dorrabex.helper.ConfigurationHelper.GetInstance()?.ConfigureConnectedDevice ?? true) return -1;
            return ServtoothCore.NAV_DATA_SET_DETAIL;
        }

        public override bool OnOptionsItemSelected(int itemId)
        {
            if (itemId == Resource.Id.action_save)
            {
                ResetFocus();
                // The choice made in the dialog comes back through
                // HandleChooseUploadOrSaveCallback.
                if (IsAdded) ChooseUploadOrSaveFragment.Show(ParentFragmentManager, this, true);

                return true;
            }
            return base.OnOptionsItemSelected(itemId);
        }
#nullable enable
        /// <summary>
        /// Cleans up and validates the active data set, and stops after showing one error dialog if
        /// any failure is found. Only a data set without failures reaches the save-as dialog or
        /// ConnectOrUpload.
        /// </summary>
        public void HandleChooseUploadOrSaveCallback(Choice choice)
        {
            var validationHelper = new ValidationHelper();
            var configuration = com.synelix.dorrabex.helper.ConfigurationHelper.GetInstance();
            var toValidate = configuration.ActiveDataSet;
            _dataSetHelper.CleanUp(toValidate);
            HashSet<ServtoothFailure> foundFailures;
            // The Bluetooth name is validated as well only for an upload, and only when
            // configuring the connected device or when a name is set. Saving validates the data
            // set alone.
            if (choice == Choice.UPLOAD && (configuration.ConfigureConnectedDevice
                                             || !string.IsNullOrEmpty(configuration.ActiveBluetoothName)))
                foundFailures = validationHelper.Validate(toValidate, configuration.ActiveBluetoothName);
            else
                foundFailures = validationHelper.Validate(toValidate);
            if (foundFailures != null && foundFailures.Count > 0)
            {
                HandleError(foundFailures);
                return;
            }

            if (choice == Choice.SAVE)
            {
                if (IsAdded)
                    CommonSaveAsDataSetFragment.Show(ParentFragmentManager, configuration.ActiveDataSet, this);
                return;
            }
            if (choice == Choice.UPLOAD)
            {
                ConnectOrUpload();
            }
        }
#nullable disable
        /// <summary>
        /// With a connection and connected-device mode, the data set's version is compared with the
        /// device's data set before writing. With a connection in the other mode, the data is
        /// parked and navigation goes to the site parameter page. Without a connection, the data is
        /// parked and navigation goes to the connect page, unless the call is resuming an upload.
        /// </summary>
        private void ConnectOrUpload()
        {
            var configuration = com.synelix.dorrabex.helper.ConfigurationHelper.GetInstance();
            var toUpload = configuration.ActiveDataSet;
            var core = Core;
            if (BtService.IsConnected)
            {
                if (configuration.ConfigureConnectedDevice)
                {
                    // An older data set is refused: for example, version 2 against device version
                    // 3 shows the no-write error and nothing is sent.
                    if (toUpload.DataSetVersion < core.CurrentSiteData.DataSet.DataSetVersion)
                    {
                        if(IsAdded)
                            CommonAlertDialog.Show(ParentFragmentManager, Resource.String.app_error_title,
                                GetString(Resource.String.app_error_dataset_error_no_write));
                        return;
                    }

                    // A newer data set is passed to Downgrade with 1 and becomes the active data
                    // set. Nothing is written in this call, so writing needs another upload, which
                    // compares the versions again.
                    if (toUpload.DataSetVersion > core.CurrentSiteData.DataSet.DataSetVersion)
                    {
                        _dataSetHelper.Downgrade(toUpload, 1);
                        configuration.ActiveDataSet = toUpload;
                        configuration.UpdateViews();

                        if(IsAdded)
                            CommonAlertDialog.Show(ParentFragmentManager,
                            Resource.String.title_alert_dialog_no_dataset_write_yet,
                            GetString(Resource.String.app_error_dataset_version_downgrade));
                        return;
                    }

                    // With equal versions, the data set replaces the device's current site data,
                    // and a non-blank Bluetooth name replaces the stored name, before the write
                    // dialog starts the write command.
                    core.CurrentSiteData.DataSet = toUpload;
                    if (!string.IsNullOrWhiteSpace(configuration.ActiveBluetoothName))
                        core.CurrentSiteData.BluetoothName = configuration.ActiveBluetoothName;

                    core.ConnectToSendDataFlag = null;
                    if (IsAdded)
                        StartUploadFragment.Show(ParentFragmentManager, this, BluetoothCommand.WRITE_DATA_SET_COMMAND);
                }
                else
                {
                    // The data set and name are parked in the InfoTBUHolder singleton for the site
                    // parameter page, and the flag marks that an upload is pending.
                    var tbu = InfoTBUHolder.GetInstance();
                    tbu.Info = (toUpload, configuration.ActiveBluetoothName);
                    core.ConnectToSendDataFlag = ServtoothCore.NAV_PCM_SITE_PARAMETER;
                    core.NavigateTo(ServtoothCore.NAV_PCM_SITE_PARAMETER);
                }
            }
            else
            {

                // If the flag already equals NAV_PCM_SITE_PARAMETER, as when OnCreateView resumes
                // the upload without a connection, the flag is only cleared and no navigation
                // happens.
                if (!core.IsEqualToConnectToSendDataFlag(ServtoothCore.NAV_PCM_SITE_PARAMETER))
                {
                    var tbu = InfoTBUHolder.GetInstance();
                    tbu.Info = (toUpload, configuration.ActiveBluetoothName);
                    core.ConnectToSendDataFlag = ServtoothCore.NAV_CONNECT;
                    core.NavigateTo(ServtoothCore.NAV_CONNECT);
                }
                else
                    core.ConnectToSendDataFlag = null;
            }
        }

#nullable enable
        /// <summary>
        /// Opens the detail page of the saved data set only when it is non-null with an Id of 0 or
        /// more. A null data set makes the lifted comparison false, so nothing happens.
        /// </summary>
        public void HandleSaveDialogCallback(DataSet? newDataSet)
        {
            if (newDataSet?.Id >= 0)
            {
                var core = Core;
                core.DataSetViewActiveId = newDataSet.Id;
                core.NavigateTo(ServtoothCore.NAV_DATA_SET_DETAIL);
            }
        }
#nullable disable

        protected override void OnDataUpdated(BluetoothCommand command)
        {
            if (command == BluetoothCommand.READ_ALL_COMMAND)
            {
                var helper = com.synelix.dorrabex.helper.ConfigurationHelper.GetInstance();
                if (helper != null)
                    Activity.RunOnUiThread(new Action(() =>
                    {
                        helper.ReloadActiveDataSet();
                        helper.UpdateViews();
                    }));
                _writeFinished = false;
            }
            if (command == BluetoothCommand.WRITE_DATA_SET_COMMAND)
            {
                // Marks the write as complete before showing the success dialog. The dialog is
                // kept so that a later failure can dismiss it.
                _writeFinished = true;
                if (IsAdded)
                    _activeDialogFragment = BluetoothWriteSuccessDialog.Show(ParentFragmentManager, this);
            }
        }

        protected override void OnDataUpdateFailed(ServtoothFailure failure, BluetoothCommand? command)
        {
            _activeDialogFragment?.Dismiss();
            // After a completed write, any failure is shown as a write timeout. Before that, an
            // error byte gets its own message, and other failures get the generic write-failed
            // message together with the failure.
            if (_writeFinished)
            {
                if (IsAdded)
                    _activeDialogFragment = CommonAlertDialog.Show(ParentFragmentManager, Resource.String.app_error_title,
                    GetString(Resource.String.app_error_write_data_set_timout), failure);
            }
            else
            {
                if (failure == ServtoothFailure.RECEIVED_ERROR_BYTE)
                {
                    if (IsAdded)
                        _activeDialogFragment = CommonAlertDialog.Show(ParentFragmentManager, Resource.String.app_error_title,
                            GetString(Resource.String.app_error_error_byte_read));
                }
                else
                {
                    if (IsAdded)
                        _activeDialogFragment = CommonAlertDialog.Show(ParentFragmentManager, Resource.String.app_error_title,
                        GetString(Resource.String.app_error_device_write_failed), failure);
                }
            }
            // Reset after every failure, so the next failure is not treated as following a
            // completed write.
            _writeFinished = false;
        }

        /// <summary>
        /// The progress dialog closes on any failure or on a READ_ALL_COMMAND result; any other
        /// result, such as a WRITE_DATA_SET_COMMAND result, leaves it open.
        /// </summary>
        protected override bool ShouldDismissProgressDialog(ServtoothFailure? failure, BluetoothCommand? decodedCommand)
        {
            if (failure != null)
                return true;
            if (decodedCommand != null && decodedCommand == BluetoothCommand.READ_ALL_COMMAND)
                return true;
            return false;
        }

        /// <summary>
        /// Shows one error for the whole set, taken from the first branch whose failure is present,
        /// so branch order sets the priority. For example, a set holding both
        /// INVALID_VALUE_BLUETOOTH_NAME and DS_INVALID_VALUE_ALARM_LEVEL shows only the Bluetooth
        /// name hint.
        /// </summary>
        private void HandleError(HashSet<ServtoothFailure> foundFailures)
        {
            if (foundFailures == null || foundFailures.Count == 0)
                return;
            int title, description;
            if (foundFailures.Contains(ServtoothFailure.INVALID_VALUE_BLUETOOTH_NAME))
            {
                title = Resource.String.tooltip_title_configuration1;
                description = Resource.String.tooltip_configuration1;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_NOMINAL_CURRENT_ONE))
            {
                title = Resource.String.tooltip_title_nominal_current;
                description = Resource.String.tooltip_nominal_current;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_NOMINAL_CURRENT_TWO))
            {
                title = Resource.String.tooltip_title_nominal_current;
                description = Resource.String.tooltip_nominal_current;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_MEASURING_RANGE)
                     || foundFailures.Contains(ServtoothFailure.DS_INVALID_CONFIG_MEASURING_RANGE))
            {
                title = Resource.String.tooltip_title_configuration6;
                description = Resource.String.tooltip_configuration6;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_ALARM_LEVEL)
                     || foundFailures.Contains(ServtoothFailure.DS_INVALID_CONFIG_ALARM_LEVEL))
            {
                title = Resource.String.tooltip_title_configuration2;
                description = Resource.String.tooltip_configuration2;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_ON_LEVEL_PEAK)
                     || foundFailures.Contains(ServtoothFailure.DS_INVALID_CONFIG_ON_LEVEL_PEAK))
            {
                title = Resource.String.tooltip_title_configuration4_par1;
                description = Resource.String.tooltip_configuration4_par36;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_ON_LEVEL_BASE)
                     || foundFailures.Contains(ServtoothFailure.DS_INVALID_CONFIG_ON_LEVEL_BASE))
            {
                title = Resource.String.tooltip_title_level_base;
                description = Resource.String.tooltip_configuration4_par35;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_OFF_LEVEL_PEAK)
                     || foundFailures.Contains(ServtoothFailure.DS_INVALID_CONFIG_OFF_LEVEL_PEAK))
            {
                title = Resource.String.tooltip_title_configuration4_par1;
                description = Resource.String.tooltip_configuration4_par30;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_OFF_LEVEL_BASE)
                     || foundFailures.Contains(ServtoothFailure.DS_INVALID_CONFIG_OFF_LEVEL_BASE))
            {
                title = Resource.String.tooltip_title_level_base;
                description = Resource.String.tooltip_configuration4_par29;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_STOPPING_TIME))
            {
                title = Resource.String.tooltip_title_configuration3;
                description = Resource.String.tooltip_configuration3;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_MAX_ON_TIME))
            {
                title = Resource.String.tooltip_title_max_on_time;
                description = Resource.String.tooltip_configuration3;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_START_DELAY))
            {
                title = Resource.String.tooltip_title_start_delay;
                description = Resource.String.tooltip_configuration3;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_ALARM_DELAY))
            {
                title = Resource.String.tooltip_title_configuration7;
                description = Resource.String.tooltip_configuration3;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_FORCED_START_DURATION)
                     || foundFailures.Contains(ServtoothFailure.DS_INVALID_CONFIG_FORCED_START))
            {
                title = Resource.String.tooltip_title_configuration8;
                description = Resource.String.tooltip_configuration3;
            }
            else if (foundFailures.Contains(ServtoothFailure.DS_INVALID_VALUE_FORCED_START_INTERVAL)
                     || foundFailures.Contains(ServtoothFailure.DS_INVALID_CONFIG_FORCED_START))
            {
                title = Resource.String.tooltip_title_configuration8;
                description = Resource.String.tooltip_configuration3;
            }
            else
            {
                // Failures that no branch recognises produce a generic alert with the first
                // element of the set. HashSet order is not defined, so with several unknown
                // failures the one shown is not fixed.
                var failure = foundFailures.First();
                if (IsAdded)
                    CommonAlertDialog.Show(ParentFragmentManager, Resource.String.app_error_title,
                        GetString(Resource.String.tooltip_configuration3), failure);
                return;
            }
            if (IsAdded)
                InputErrorFragment.Show(ParentFragmentManager, GetString(title), GetString(description));
        }

        /// <summary>
        /// Forwards page selections to the fragment, so focus is reset on every swipe or tab
        /// change.
        /// </summary>
        public class OnPageChangeLister : ViewPager2.OnPageChangeCallback
        {
            private ConfigurationMainFragment _configurationMainFragment;

            public OnPageChangeLister(ConfigurationMainFragment configurationMainFragment)
            {
                _configurationMainFragment = configurationMainFragment;
            }

            public override void OnPageSelected(int newPosition)
            {
                base.OnPageSelected(newPosition);
                _configurationMainFragment.ResetFocus();
            }
        }

        /// <summary>
        /// Process-wide holder for a data set and Bluetooth name waiting to be uploaded from
        /// another page. ConnectOrUpload stores them here, and ReadAndResetInfo consumes them, so a
        /// stored value is returned once.
        /// </summary>
        internal class InfoTBUHolder
        {
            /// <summary>
            /// Created lazily by GetInstance and kept for the life of the process.
            /// </summary>
            private static InfoTBUHolder INSTANCE;

            private (DataSet dataSet, string btName)? _info = null;

            private InfoTBUHolder()
            {

            }

            /// <summary>
            /// Write-only: setting it replaces any earlier unread value. It is read through HasInfo
            /// or ReadAndResetInfo.
            /// </summary>
            internal (DataSet dataSet, string btName) Info
            {
                set { _info = value; }
            }

            internal bool HasInfo() => _info != null && _info.HasValue;

            /**
             * Reads and resets the current value, If no value was set null is returned
             */
            internal (DataSet dataSet, string btName)? ReadAndResetInfo()
            {
                var res = _info;
                _info = null;
                return res;
            }

            /// <summary>
            /// Creates the single instance on the first call and returns the same instance on later
            /// calls.
            /// </summary>
            internal static InfoTBUHolder GetInstance()
            {
                if (INSTANCE == null)
                    INSTANCE = new InfoTBUHolder();
                return INSTANCE;
            }
        }
    }
}
