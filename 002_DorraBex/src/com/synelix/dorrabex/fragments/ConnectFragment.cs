/*
 * Runs the screen for finding, picking and connecting to a Bluetooth device, then reading its
 * data. Creating the view first checks runtime permissions. Once they are granted, it checks that
 * Bluetooth and location are on, builds the device list and starts a search behind a progress
 * dialog. Tapping a device either connects to it or, if it is already connected, sends READ_ALL
 * again. A successful connect also sends READ_ALL. Then OnDataUpdated decides whether to send
 * WRITE_TIME, navigate to site parameters, or navigate on. Failures open alert dialogs, and an
 * UNKNOWN_COMMAND failure triggers a resend of READ_ALL up to three times.
 */
using System;
using System.Collections.Generic;
using Android;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using QualeVel;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.bluetooth.internals;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;
using com.synelix.dorrabex.uihandler;
using BT = DorraBex.bluetooth.commandwrapper;

namespace com.synelix.dorrabex.fragments
{
    public class ConnectFragment : ServtoothBtEnabledFragment
    {
        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(ConnectFragment));

        private ConnectArrayAdapter _connectArrayAdapter;
        private dialogs.ServtoothProgressDialog _searchProgressDialog;

        /// <summary>
        /// Holds the location permissions and, on Android 12 (S) and newer, also BluetoothScan and
        /// BluetoothConnect. Every permission request asks for this whole set at once.
        /// </summary>
        private readonly string[] _neccessaryPermissions;
        private const int REQUEST_PERMISSIONS_CODE = 101;
        /// <summary>
        /// Set to true when the permission result contains a denial. OnResume shows the error for
        /// it and then resets it to null, so the error appears once per denial.
        /// </summary>
        private bool? _permissionsDenied;
        /// <summary>
        /// Counts how many times READ_ALL was resent after UNKNOWN_COMMAND failures. It is reset to
        /// 0 by any successful data update and when the retries give up.
        /// </summary>
        private uint _initialRaAttempts;

        public ConnectFragment()
        {
            List<string> necessaryPermissions = new List<string>
            {
                Manifest.Permission.AccessFineLocation,
                Manifest.Permission.AccessCoarseLocation
            };

            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                necessaryPermissions.Add(Manifest.Permission.BluetoothScan);
                necessaryPermissions.Add(Manifest.Permission.BluetoothConnect);
            }

            this._neccessaryPermissions = necessaryPermissions.ToArray();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.connection_device_select, container, false);
            Init(view);
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Compared with true because the field is nullable, so both null and false skip the
            // error.
            if (this._permissionsDenied == true)
            {
                this._permissionsDenied = null;
                this.ShowError(ServtoothFailure.NECESSARY_PERMISSION_DENIED);
            }
        }

        public override void OnDetach()
        {
            base.OnDetach();
            // Clears the flag only while it still equals NAV_CONNECT. A flag already switched to
            // NAV_PCM_SITE_PARAMETER in OnDataUpdated survives leaving this page.
            if (Core.IsEqualToConnectToSendDataFlag(ServtoothCore.NAV_CONNECT))
            {
                Core.ConnectToSendDataFlag = null;
            }
        }

        private void Init(View view)
        {
            // If a permission is missing, CheckPermissions has already started a request. Init
            // then runs again from OnRequestPermissionsResult once the user answers.
            if (this.CheckPermissions())
            {
                InitWithPermissions(view);
            }
        }

        private void InitWithPermissions(View view)
        {
            InitBluetoothAndHelper(view);
        }

        private bool CheckPermissions()
        {
            // Below Android 6 (M) permissions are granted at install time, so there is nothing to
            // check at runtime.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return true;
            }

            // Stops at the first permission that is not granted. RequestPermission then asks for
            // the full set, so one prompt covers every missing permission.
            foreach (string p in this._neccessaryPermissions)
            {
                if (Context.CheckSelfPermission(p) != Permission.Granted)
                {
                    RequestPermission(p);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called back by the rationale dialog. When the user agrees, the full permission set is
        /// requested. When the user declines, the permission error is shown at once.
        /// </summary>
        public void BluetoothPermissionRequestFragmentCallback(string permission, bool okay)
        {
            LOGGER.Log("Permission: " + permission + "granted = " + okay);
            if (okay)
            {
                RequestPermissions(_neccessaryPermissions, REQUEST_PERMISSIONS_CODE);
            }
            else
            {
                ShowError(ServtoothFailure.NECESSARY_PERMISSION_DENIED);
            }
        }

        private void RequestPermission(string permission)
        {
            // When Android wants a rationale, the explanation dialog is shown first, and only if
            // the fragment is attached. Otherwise the system prompt is opened directly.
            if (ShouldShowRequestPermissionRationale(permission))
            {
                if (IsAdded)
                {
                    dialogs.BluetoothPermissionRequestFragment.Show(ParentFragmentManager, this, permission);
                }
            }
            else
            {
                RequestPermissions(this._neccessaryPermissions, REQUEST_PERMISSIONS_CODE);
            }
        }

        #region Callbacks

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);
            // Offers the disconnect entry only for the row whose Uuid matches the connected
            // device. With no service or no connection, selectedUuid is null and Equals returns
            // false, so no entry is added.
            if (v is ListView && menuInfo is AdapterView.AdapterContextMenuInfo)
            {
                AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;
                ServtoothDevice device = (ServtoothDevice)((ListView)v).Adapter.GetItem(info.Position);
                string selectedUuid = BtService?.ConnectedDevice?.Uuid;
                if (device.Uuid.Equals(selectedUuid))
                {
                    menu.Add(Resource.String.connect_disconnect);
                }
            }
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            // Any selected context item disconnects, because disconnect is the only entry ever
            // added.
            BtService.DoDisconnect();
            UpdateView();

            return true;
        }

        [Obsolete]
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode != REQUEST_PERMISSIONS_CODE)
            {
                return;
            }

            // Any denial of a permission in the necessary set sets the flag and returns without
            // re-initialising. For example, on Android 12 granting location but denying
            // BluetoothScan leaves the screen uninitialised and shows the error on the next
            // OnResume.
            for (int i = 0; i < permissions.Length; i++)
            {
                string permission = permissions[i];
                Permission result = grantResults[i];

                if (ArrayHelper.Contains(this._neccessaryPermissions, permission) && result == Permission.Denied)
                {
                    this._permissionsDenied = true;
                    return;
                }
            }

            // When every permission was granted, Init is run again on the current view, which
            // repeats the check and goes on to Bluetooth setup.
            Init(View);
        }

        private void ShowError(ServtoothFailure reason)
        {
            string message;
            // BLUETOOTH_NOT_SUPPORTED and LE_NOT_SUPPORTED share one text. UNKNOWN and any value
            // not listed fall back to the unknown-event text.
            switch (reason)
            {
                case ServtoothFailure.BLUETOOTH_NOT_SUPPORTED:
                    message = GetString(Resource.String.bluetooth_frag_not_supported);
                    break;

                case ServtoothFailure.LE_NOT_SUPPORTED:
                    message = GetString(Resource.String.bluetooth_frag_not_supported);
                    break;

                case ServtoothFailure.BLUETOOTH_DEACTIVATED:
                    message = GetString(Resource.String.bluetooth_frag_is_deactivated);
                    break;

                case ServtoothFailure.NECESSARY_PERMISSION_DENIED:
                    message = GetString(Resource.String.bluetooth_frag_permission_occurred);
                    break;

                case ServtoothFailure.UNKNOWN:
                    message = GetString(Resource.String.connect_toast_event_unknown);
                    break;

                default:
                    message = GetString(Resource.String.connect_toast_event_unknown);
                    break;
            }

            if (IsAdded)
            {
                // NAV_START is passed to every error dialog opened here.
                CommonAlertDialog.Show(ParentFragmentManager, Resource.String.bluetooth_frag_bt_problems_title, message, ServtoothCore.NAV_START);
            }
        }

        private void EnableBluetooth()
        {
            // Opens the system prompt to turn Bluetooth on. Its answer arrives in OnActivityResult
            // under REQUEST_ENABLE_BT.
            Intent intent = new Intent(BluetoothAdapter.ActionRequestEnable);
            StartActivityForResult(intent, ServtoothCore.REQUEST_ENABLE_BT);
        }

        [Obsolete]
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Handles the answers to the enable-Bluetooth prompt and the location settings screen.
            // Ok from either navigates to NAV_CONNECT again so all checks rerun. Canceled on
            // Bluetooth shows the deactivated error, while Canceled on location still navigates
            // and rechecks. Other request codes, such as REQUEST_OBSOLETE_BOND_INTENT, are
            // ignored.
            if (requestCode == ServtoothCore.REQUEST_ENABLE_BT || requestCode == ServtoothCore.REQUEST_ENABLE_LOCATION)
            {
                if (resultCode == (int)Android.App.Result.Ok)
                {
                    Core.NavigateTo(ServtoothCore.NAV_CONNECT);
                }

                if (resultCode == (int)Android.App.Result.Canceled)
                {
                    if (requestCode == ServtoothCore.REQUEST_ENABLE_BT)
                    {
                        ShowError(ServtoothFailure.BLUETOOTH_DEACTIVATED);
                    }
                    else if (requestCode == ServtoothCore.REQUEST_ENABLE_LOCATION)
                    {
                        Core.NavigateTo(ServtoothCore.NAV_CONNECT);
                    }
                }
            }
        }

        /// <summary>
        /// A null failure means the connect succeeded, so the first READ_ALL is sent. An obsolete
        /// bond gets its own dialog that leads to Bluetooth settings. Any other failure shows an
        /// alert and redraws the list.
        /// </summary>
        internal override void ConnectToDeviceTaskHasFinishedChild(ServtoothFailure? failure)
        {
            if (failure == null)
            {
                StartCommunication(new BT.SingleCommandWrapper(BluetoothCommand.READ_ALL_COMMAND));
            }
            else
            {
                if (failure == ServtoothFailure.CONNECT_ES_OBSOLETE_BOND)
                {
                    ObsoleteBondOccured();
                }
                else
                {
                    string message = GetString(Resource.String.tag_frag_read_problem);
                    if (IsAdded)
                    {
                        CommonAlertDialog.Show(ParentFragmentManager, Resource.String.bluetooth_frag_bt_problems_title, message, failure);
                    }
                    LOGGER.Log("ConnectFragment.ConnectToDeviceTaskHasFinishedChild: Could not connect. Failure: " + failure);
                    UpdateView();
                }
            }
        }

        protected override void OnDataUpdated(BluetoothCommand command)
        {
            ServtoothCore core = Core;
            // Any successful update ends the READ_ALL retry sequence.
            this._initialRaAttempts = 0;

            bool? navigate;
            if (command == BluetoothCommand.READ_ALL_COMMAND)
            {
                // A NAV_CONNECT flag marks a connect made to read logger data. Switching the flag
                // before navigating also keeps OnDetach from clearing it.
                if (core.IsEqualToConnectToSendDataFlag(ServtoothCore.NAV_CONNECT))
                {
                    // Reading Logger readout info, navigate to logger readout
                    Activity?.RunOnUiThread(() =>
                    {
                        core.ConnectToSendDataFlag = ServtoothCore.NAV_PCM_SITE_PARAMETER;
                        core.NavigateTo(ServtoothCore.NAV_PCM_SITE_PARAMETER);
                    });
                    navigate = false;
                }
                else
                {
                    // In normal operation: Connect and read all
                    if (core.CurrentSiteData.IsProt2Capable)
                    {
                        // Send write time command if Prot2Cap
                        StartCommunication(new BT.SingleCommandWrapper(BluetoothCommand.WRITE_TIME_COMMAND));
                        navigate = false;
                    }
                    else
                    {
                        // Navigate if not Prot2Cap
                        navigate = true;
                    }
                }
            }
            else if (command == BluetoothCommand.WRITE_TIME_COMMAND)
            {
                // Navigate in normal operation (write time occurred)
                navigate = true;
            }
            else
            {
                // Updates for any other command leave the screen where it is.
                navigate = false;
            }

            if (navigate == true)
            {
                // Activity is null once the fragment has been left. The resulting exception is
                // routed to OnDataUpdateFailed as INTERNAL, which disconnects and shows the
                // readout-problem text instead of navigating.
                try
                {
                    Activity.RunOnUiThread(() =>
                    {
                        core.NavigateAfterConnect();
                    });
                }
                catch (NullReferenceException)
                {
                    // ConnectFragment was left while working, do only finish progress dialog instead
                    OnDataUpdateFailed(ServtoothFailure.INTERNAL, command);
                }
            }
        }

        protected override void OnDataUpdateFailed(ServtoothFailure failure, BluetoothCommand? command)
        {
            // Resends READ_ALL while fewer than 3 retries were made, whichever command failed. For
            // example, with the counter at 0, 1 and 2 the request is resent and the counter rises
            // to 3. The fourth UNKNOWN_COMMAND failure falls through to disconnect and alert.
            if (failure == ServtoothFailure.UNKNOWN_COMMAND && this._initialRaAttempts < 3)
            {
                LOGGER.Log("Initial RA failed.");

                this._initialRaAttempts++;

                // Try again
                StartCommunication(new BT.SingleCommandWrapper(BluetoothCommand.READ_ALL_COMMAND));
            }
            else
            {
                this._initialRaAttempts = 0;

                string message;
                // Some error occurred while communicating or internal exception, show toast and disconnect device
                if (failure == ServtoothFailure.INTERNAL)
                {
                    message = GetString(Resource.String.tag_frag_read_at_readout_problem);
                }
                else
                {
                    message = GetString(Resource.String.tag_frag_read_problem);
                }

                // The device is disconnected before the alert appears. Confirming the alert
                // restarts the device search through OnDataUpdateFailedAlertCallback.
                BtService.DoDisconnect();
                if (IsAdded)
                {
                    CommonAlertDialog alert = CommonAlertDialog.Show(ParentFragmentManager,
                        Resource.String.bluetooth_frag_bt_problems_title,
                        message, failure
                    );
                    alert.Callback = new OnDataUpdateFailedAlertCallback(this);
                }
            }
        }

        protected override bool ShouldDismissProgressDialog(ServtoothFailure? failure, BluetoothCommand? decodedCommand)
        {
            // The progress dialog is dismissed after every outcome, including updates that go on
            // to send a retry or WRITE_TIME.
            return true;
        }

        internal override string GetTitleForPage(Context context)
        {
            return context.GetString(Resource.String.frag_connect_header);
        }

        internal override int GetNavRuleOfPage()
        {
            return ServtoothCore.NAV_CONNECT;
        }

        internal override CommandBarAction[] RequiredActions()
        {
            // The only bar action is Refresh, handled in OnOptionsItemSelected.
            return new CommandBarAction[1] { CommandBarAction.Refresh };
        }

        #endregion

        #region BluetoothOperations

        /// <summary>
        /// Failures surface as ServtoothException. BLUETOOTH_DEACTIVATED opens the enable prompt,
        /// other failures show their error, and any other exception shows the unknown error. When
        /// location is off, the device list is not built here; the Enable button opens location
        /// settings, and the list is built once OnActivityResult navigates back to this page.
        /// </summary>
        private void InitBluetoothAndHelper(View view)
        {
            BluetoothLEHelper helper = new BluetoothLEHelper();

            try
            {
                helper.CheckBluetooth(Context);

                // Check for gps
                if (!CheckLocationAccess())
                {
                    GPSSettingAlertCallback callback = new GPSSettingAlertCallback(this);
                    if (IsAdded)
                    {
                        CommonAlertDialog.Show(ParentFragmentManager, Resource.String.bluetooth_frag_gps_not_activated_title,
                            GetString(Resource.String.bluetooth_frag_gps_not_activated), null, callback, false, Resource.String.enable);
                    }
                }
                else
                {
                    // Everything works as expected, we can init the device list now
                    InitDeviceList(view);
                }
            }
            catch (ServtoothException e)
            {
                if (ServtoothFailure.BLUETOOTH_DEACTIVATED == e.Failure)
                {
                    EnableBluetooth();
                }
                else
                {
                    ShowError(e.Failure);
                }
            }
            catch (System.Exception)
            {
                ShowError(ServtoothFailure.UNKNOWN);
            }
        }

        /// <summary>
        /// This is needed, because it is not possible to kmow if the device disabled the location access within
        /// Android settings. Anyway, it is also not possible if Android kills the system, if location access is needed.
        /// So we have to request the location state here.
        /// </summary>
        /// <returns></returns>
        private bool CheckLocationAccess()
        {
            // On Android 9 (P) and newer the overall location switch is read. Older versions count
            // location as on when either the GPS or the network provider is enabled. An exception
            // leaves false, which is handled like location being off.
            LocationManager manager = (LocationManager)Context.GetSystemService(Context.LocationService);
            bool gpsActivated = false;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                try
                {
                    gpsActivated = manager.IsLocationEnabled;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    gpsActivated = manager.IsProviderEnabled(LocationManager.GpsProvider) || manager.IsProviderEnabled(LocationManager.NetworkProvider);
                }
                catch (Exception)
                {
                }
            }

            return gpsActivated;
        }

        private void InitDeviceList(View view)
        {
            // Without a Bluetooth service no list is built and no search starts, leaving the
            // screen empty.
            if (BtService == null)
            {
                return;
            }

            ListView devicesListView = (ListView)view.FindViewById(Resource.Id.lv_devices);

            _connectArrayAdapter = new ConnectArrayAdapter(Context, Resource.Layout.connection_item_li, BtService.FoundDevices, BtService.ConnectedDevice);
            devicesListView.Adapter = _connectArrayAdapter;
            devicesListView.ItemClick += (sender, e) =>
            {
                // Looks the device up in FoundDevices by row position, so the adapter rows must
                // stay in FoundDevices order. UpdateView keeps this by refilling the adapter from
                // that list.
                ServtoothDevice device = BtService.FoundDevices[e.Position];
                string selectedUuid = device.Uuid;
                // Tapping the connected device only sends READ_ALL again. A device with a null
                // Uuid, or any other device, starts a new connect.
                if (selectedUuid != null && selectedUuid.Equals(BtService.ConnectedDevice?.Uuid))
                {
                    StartCommunication(new BT.SingleCommandWrapper(BluetoothCommand.READ_ALL_COMMAND));
                }
                else
                {
                    StartConnect(device);
                }
            };

            // Adding the context menu
            RegisterForContextMenu(devicesListView);

            // Start searching
            RefreshDevicesList(view);
        }

        /// <summary>
        /// Runs only while attached with an activity and a service. On the UI thread it sets the
        /// connected device first, then replaces every row with the current FoundDevices.
        /// </summary>
        public void UpdateView()
        {
            if (IsAdded && Activity != null && BtService != null)
            {
                Activity.RunOnUiThread(() =>
                {
                    _connectArrayAdapter.ConnectedDevice = BtService.ConnectedDevice;
                    _connectArrayAdapter.Clear();
                    _connectArrayAdapter.AddAll(BtService.FoundDevices);
                });
            }
        }

        /// <summary>
        /// Called when a search ends. It dismisses the search dialog if one is open, redraws the
        /// list, and on failure opens the no-devices dialog if the fragment is attached.
        /// </summary>
        public void SearchDevicesFinished(bool success)
        {
            // Remove searching progress dialog
            if (_searchProgressDialog != null)
            {
                _searchProgressDialog.Dismiss();
                _searchProgressDialog = null;
            }

            UpdateView();

            // Show/Hide No devices found
            if (!success && IsAdded)
            {
                BLEScanUnsuccesfulFragment.Show(ParentFragmentManager, this);
            }
        }

        /// <summary>
        /// Shown on the UI thread. Its open-settings button goes to the Bluetooth settings through
        /// ObsoleteBondAlertCallback.
        /// </summary>
        public void ObsoleteBondOccured()
        {
            if (IsAdded && Activity != null)
            {
                Activity.RunOnUiThread(() =>
                {
                    CommonAlertDialog.Show(ParentFragmentManager,
                        Resource.String.bluetooth_frag_bt_problems_title,
                        GetString(Resource.String.connect_toast_event_obsolete_bond), null,
                        new ObsoleteBondAlertCallback(this), true, Resource.String.open_settings
                    );
                });
            }
        }

        public void FoundNothingWithUUID()
        {
            // Shows the nothing-found element for the current view. RefreshDevicesList hides it
            // again on the next search.
            ShowElement(View, Resource.Id.searching_nothing);
        }

        /// <summary>
        /// Hides the nothing-found element, starts the search, and then shows a progress dialog.
        /// The action handed to the dialog stops the search. SearchDevicesFinished dismisses the
        /// dialog and clears the field.
        /// </summary>
        public void RefreshDevicesList(View view)
        {
            if (BtService != null)
            {
                // Clear no devices found
                HideElement(view, Resource.Id.searching_nothing);

                // Start Search
                BtService.StartSearch();

                // Show bt search dialog
                _searchProgressDialog = CreateProgressDialog(Resource.String.connect_state_searching_bt, () =>
                {
                    BtService?.StopSearch();
                });
                if (_searchProgressDialog != null && IsAdded)
                {
                    _searchProgressDialog.Show(ParentFragmentManager);
                }
            }
        }

        /// <summary>
        /// The Refresh action starts a new search. Any other item goes to the base handling.
        /// </summary>
        public override bool OnOptionsItemSelected(int itemId)
        {
            if (itemId == Resource.Id.action_refresh)
            {
                RefreshDevicesList(View);
                return true;
            }

            return base.OnOptionsItemSelected(itemId);
        }

        #endregion

        #region AlertCallbacks

        /// <summary>
        /// Handles the Enable button of the location dialog. It opens location settings under
        /// REQUEST_ENABLE_LOCATION, whose result makes OnActivityResult navigate back to this page.
        /// </summary>
        private class GPSSettingAlertCallback : CommonAlertDialog.ICallback
        {
            private readonly ConnectFragment _fragment;

            internal GPSSettingAlertCallback(ConnectFragment fragment)
            {
                _fragment = fragment;
            }

            public void HandleAlertDialogCallback()
            {
                Intent gpsOptionsIntent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                _fragment.StartActivityForResult(gpsOptionsIntent, ServtoothCore.REQUEST_ENABLE_LOCATION);
            }
        }

        /// <summary>
        /// Opens the Bluetooth settings under REQUEST_OBSOLETE_BOND_INTENT, a code OnActivityResult
        /// does not act on.
        /// </summary>
        private class ObsoleteBondAlertCallback : CommonAlertDialog.ICallback
        {
            private readonly ConnectFragment _fragment;

            internal ObsoleteBondAlertCallback(ConnectFragment fragment)
            {
                _fragment = fragment;
            }

            public void HandleAlertDialogCallback()
            {
                Intent bluetoothSettingsIntent = new Intent(Android.Provider.Settings.ActionBluetoothSettings);
                _fragment.StartActivityForResult(bluetoothSettingsIntent, ServtoothCore.REQUEST_OBSOLETE_BOND_INTENT);
            }
        }

        private class OnDataUpdateFailedAlertCallback : CommonAlertDialog.ICallback
        {
            private readonly ConnectFragment _fragment;

            internal OnDataUpdateFailedAlertCallback(ConnectFragment fragment)
            {
                _fragment = fragment;
            }

            public void HandleAlertDialogCallback()
            {
                // Restarts the device search with the fragment's current view once the failure
                // alert is confirmed.
                _fragment.RefreshDevicesList(_fragment.View);
            }
        }

        #endregion
    }
}
