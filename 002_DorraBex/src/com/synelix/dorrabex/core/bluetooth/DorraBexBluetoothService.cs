/*
 * Android bound service that runs Bluetooth device search, connection, disconnection and command
 * exchange for the app. It reports outcomes as local broadcasts whose action is one of the
 * constants below, with the failure and decoded command names as extras. Clients bind through
 * DorraBexBluetoothServiceBinder, which the two IServiceConnection classes hand to an activity or
 * fragment. Search, GATT and communication results come back through HandleScanFinished,
 * ConnectHasFinished, ExtendedSetupHasFinished, BondingHasFinished, Notify and NotifyWithFailure.
 * The _bluetoothBusy flag, checked under _syncLock, lets one search, connect or disconnect run at
 * a time, and a call made while it is set is answered with ACTION_BLUETOOTH_BUSY.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using QualeVel;
using Fragment = AndroidX.Fragment.App.Fragment;
using LocalBroadcastManager = AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager;
using DorraBex.bluetooth;
using DorraBex.core;
using DorraBex.objects;
using DorraBex.enums;
using com.synelix.dorrabex.core.bluetooth.internals;
using com.synelix.dorrabex.core.objects;
using Activity = Android.App.Activity;



namespace com.synelix.dorrabex.core.bluetooth {
    /// <summary>
    /// Registered as an Android service through the Service attribute; it implements
    /// IHOMAppBluetoothSubject through Notify and NotifyWithFailure, which turn command results
    /// into ACTION_COMMUNICATION_FINISHED broadcasts.
    /// </summary>
    [Service]
    public class DorraBexBluetoothService : Service, IHOMAppBluetoothSubject  {
        //Intent extra
        internal const string INTENT_EXTRA_FAILURE = "com.synelix.dorrabex.FAILURE";
        /// <summary>
        /// Both extras hold the enum member name as text (Enum.GetName), not its numeric value.
        /// </summary>
        internal const string INTENT_EXTRA_COMMAND = "com.synelix.dorrabex.COMMAND";

        //Actions
        internal const string ACTION_BLUETOOTH_BUSY = "com.synelix.dorrabex.BUSY";
        /// <summary>
        /// SEARCH_NO_RESULTS_UUID is sent when a UUID-filtered scan found nothing and an unfiltered
        /// scan has been started; SEARCH_NO_RESULT_FINAL when no further scan follows.
        /// </summary>
        internal const string ACTION_SEARCH_STARTED = "com.synelix.dorrabex.SEARCH_STARTED";
        internal const string ACTION_SEARCH_FOUND_DEVICE = "com.synelix.dorrabex.SEARCH_FOUND_DEVICE";
        internal const string ACTION_SEARCH_NO_RESULTS_UUID = "com.synelix.dorrabex.SEARCH_NO_RESULTS_UUID";
        internal const string ACTION_SEARCH_SUCCESSFUL = "com.synelix.dorrabex.SEARCH_SUCCESSFUL";
        internal const string ACTION_SEARCH_NO_RESULT_FINAL = "com.synelix.dorrabex.SEARCH_NO_RESULT_FINAL";

        /// <summary>
        /// FinalizeConnect sends CONNECT_FINISHED for success and failure alike; a failure is told
        /// apart only by the FAILURE extra.
        /// </summary>
        internal const string ACTION_CONNECT_HAS_FINISHED = "com.synelix.dorrabex.CONNECT_FINISHED";
        internal const string ACTION_DISCONNECT_HAS_FINISHED = "com.synelix.dorrabex.DISCONNECT_FINISHED";
        /// <summary>
        /// Sent after a fifth consecutive failed communication, once the disconnect in
        /// NotifyWithFailure leaves no device connected.
        /// </summary>
        internal const string ACTION_CONNECTION_LOST = "com.synelix.dorrabex.CONNECTION_LOST";

        internal const string ACTION_COMMUNICATION_FINISHED = "com.synelix.dorrabex.COMMUNICATION_FINISHED";

        protected static SynelixLogger _logger = new SynelixLogger(typeof(DorraBexBluetoothService));

        //Connecting
        private bool _bluetoothBusy;
        /// <summary>
        /// Set only for LE connects in StartConnect and cleared in FinalizeConnect.
        /// </summary>
        private bool _establishingConnection;
        /// <summary>
        /// Kept across StartConnect calls with isRetry true; reset to 0 on a fresh connect or after
        /// the retries are used up.
        /// </summary>
        private uint _connectionAttempts;
        
        //Communication
        private uint _failedBtComAttempts;

        //Device
        private readonly Binder _binder;
        /// <summary>
        /// Replaced with a new list by each StartSearch, so a FoundDevices reference a client
        /// already holds keeps the previous results.
        /// </summary>
        private List<ServtoothDevice> _foundDevices;
        /// <summary>
        /// Set by StopSearch and cleared by StartSearch; while set, HandleScanFinished does not
        /// fall back to an unfiltered scan.
        /// </summary>
        private bool _userStoppedSearch;

        //Helpers
        private DorraBexBluetoothHandler _dorrabexBluetoothHandler;

        //Bluetooth
        private readonly BluetoothLEConnectionHandler _connectionHandler;
        private BluetoothLESearchHandler _searchHandler;
        private ServtoothGattCallback _gattCallback;
        
        /// <summary>
        /// Device of the current or pending connection; assigned in StartConnect before connecting
        /// and set to null by DoDisconnect.
        /// </summary>
        private ServtoothDevice _connectedDevice;

        /// <summary>
        /// Created on first use and dropped in DoDisconnect, so the first connection after a
        /// disconnect gets a fresh callback bound to this service.
        /// </summary>
        internal ServtoothGattCallback GattCallback {
            get {
                if (_gattCallback == null) {
                    _gattCallback = new ServtoothGattCallback(this);
                }

                return _gattCallback;
            }
        }

        /// <summary>
        /// A device picked by StartConnect but not yet connected does not count; only its Connected
        /// flag makes this true.
        /// </summary>
        internal bool IsConnected => _connectedDevice != null && _connectedDevice.Connected;

        internal ServtoothDevice ConnectedDevice => _connectedDevice;

        internal List<ServtoothDevice> FoundDevices => _foundDevices;

        public bool EstablishingConnection => _establishingConnection;
        private readonly object _syncLock = new object();

        /// <summary>
        /// The binder and connection handler live as long as the service; the search handler is
        /// made per search and the GATT callback and communication handler on demand.
        /// </summary>
        public DorraBexBluetoothService() {
            _bluetoothBusy = false;
            _binder = new DorraBexBluetoothServiceBinder(this);
            _connectionHandler = new BluetoothLEConnectionHandler();
            _foundDevices = new List<ServtoothDevice>();
        }

        public override IBinder OnBind(Intent intent) {
            return _binder;
        }

        public override void OnDestroy() {
            base.OnDestroy();
            StopSearch();
            // Cleared before DoDisconnect because that method returns with a busy broadcast while
            // the flag is set, for example when the service is destroyed during a search.
            lock (_syncLock) {
                _bluetoothBusy = false;
            }
            DoDisconnect(true);
        }

        internal void SendUpdate(string action) => SendUpdate(action, null, null);
        internal void SendUpdate(string action, ServtoothFailure? failure) => SendUpdate(action, failure, null);
        internal void SendUpdate(string action, BluetoothCommand? decodedCommand) => SendUpdate(action, null, decodedCommand);
        /// <summary>
        /// Sent through LocalBroadcastManager, so only receivers registered with that manager
        /// inside this app get it; a null failure or command leaves the matching extra out.
        /// </summary>
        internal void SendUpdate(string action, ServtoothFailure? failure, BluetoothCommand? decodedCommand) {
            Intent intent = new Intent(action);
            if (failure != null){
                intent.PutExtra(INTENT_EXTRA_FAILURE, Enum.GetName(typeof(ServtoothFailure), failure));
            }
            if (decodedCommand != null) {
                intent.PutExtra(INTENT_EXTRA_COMMAND, Enum.GetName(typeof(BluetoothCommand), decodedCommand));
            }

            LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
        }

        /// <summary>
        /// Claims the busy flag or, if another operation holds it, only broadcasts
        /// ACTION_BLUETOOTH_BUSY. withUUIDs is passed on to the scan; results arrive later through
        /// FoundNewDevice and HandleScanFinished.
        /// </summary>
        internal void StartSearch(bool withUUIDs) {

            lock(_syncLock) {
                if (_bluetoothBusy) {
                    SendUpdate(ACTION_BLUETOOTH_BUSY);
                    return;
                }

                _bluetoothBusy = true;
            }

            _userStoppedSearch = false;
            _searchHandler = new BluetoothLESearchHandler();
            _foundDevices = new List<ServtoothDevice>();
            
            // In debug override mode the list starts with test devices, which is why
            // HandleScanFinished then needs more than that many entries to count the search as
            // successful.
            if (DorraBexCore.DEBUG_OVERRIDE) {
                _foundDevices.AddRange(DorraBex.helper.TestDataCreator.GetTestDevices());
            }

            _searchHandler.StartScan(this, withUUIDs);

            SendUpdate(ACTION_SEARCH_STARTED);
        }

        /// <summary>
        /// Leaves the busy flag set by StartSearch untouched; on the search path it is cleared in
        /// HandleScanFinished.
        /// </summary>
        internal void StopSearch() {
            _userStoppedSearch = true;
            _searchHandler?.StopScan(this);
        }

        /// <summary>
        /// Duplicates are filtered with List.Contains equality, so a device reported again by the
        /// scan gives no second ACTION_SEARCH_FOUND_DEVICE.
        /// </summary>
        internal void FoundNewDevice(ServtoothDevice newDevice) {
            if (_foundDevices == null) {
                _foundDevices = new List<ServtoothDevice>();
            }
            
            if (!_foundDevices.Contains(newDevice)) {
                _foundDevices.Add(newDevice);
                SendUpdate(ACTION_SEARCH_FOUND_DEVICE);
            }
        }

        /// <summary>
        /// Clears the busy flag, then picks a fallback scan or a final result. Example: a
        /// UUID-filtered scan, not stopped by the user, that found nothing calls StartSearch(false)
        /// and sends ACTION_SEARCH_NO_RESULTS_UUID; that second scan ends here with withUUID false
        /// and sends SUCCESSFUL or NO_RESULT_FINAL.
        /// </summary>
        internal void HandleScanFinished(bool withUUID) {
            bool searchSucceeded;
            lock (_syncLock) {
                _bluetoothBusy = false;

                // Keeps the currently connected device in the result list even when the scan did
                // not report it.
                if (ConnectedDevice != null && !_foundDevices.Contains(ConnectedDevice)) {
                    //https://developer.android.com/guide/topics/connectivity/bluetooth-le
                    //Once a GATT connection is established, the server's service UUIDs are cached. 
                    //In some cases, GATT connection requires the service discovery every time as the services of the device can be changed.
                    //In such cases the cache must be cleared after disconnecting from the GATT server.
                    //UNSUPPORTED HIDDEN METHOD "refreshDevice" belonging to android.bluetooth.BluetoothGatt
                    _foundDevices.Add(ConnectedDevice);
                }

                int minimumResults;
                if (DorraBexCore.DEBUG_OVERRIDE) {
                    minimumResults = DorraBex.helper.TestDataCreator.GetNumberOfTestDevices();
                }
                else {
                    minimumResults = 0;
                }
                
                // Example: with 3 test devices in debug mode, 3 entries means no real device was
                // found and the search fails, while 4 succeeds; in normal mode a single device is
                // enough.
                searchSucceeded = _foundDevices.Count > minimumResults;
            }

            // A user stop skips the fallback, so the result is reported from what was found so
            // far.
            if (withUUID && !_userStoppedSearch) {
                if (_foundDevices == null || !searchSucceeded) {
                    //Try without UUIDs
                    StartSearch(false);
                    // Sent after StartSearch, which has already broadcast ACTION_SEARCH_STARTED
                    // for the new scan; the busy flag was cleared above, so that scan is not
                    // rejected.
                    SendUpdate(ACTION_SEARCH_NO_RESULTS_UUID);
                    return;
                }
            }

            if (searchSucceeded) {
                SendUpdate(ACTION_SEARCH_SUCCESSFUL);
            }
            else {
                SendUpdate(ACTION_SEARCH_NO_RESULT_FINAL);
            }
        }

        /// <summary>
        /// A call made while another operation holds the busy flag only gets ACTION_BLUETOOTH_BUSY.
        /// Connecting to the already connected device (same Uuid) finishes at once with success,
        /// while any other device, or a connected one with a null Uuid, is disconnected first.
        /// isRetry keeps _connectionAttempts for the retry loop in ConnectionFailed.
        /// </summary>
        internal void StartConnect(ServtoothDevice device, bool isRetry = false) {

            lock (_syncLock) {
                if (_bluetoothBusy) {
                    SendUpdate(ACTION_BLUETOOTH_BUSY);
                    return;
                }
                else if (IsConnected) {
                    if (_connectedDevice.Uuid == null || !_connectedDevice.Uuid.Equals(device.Uuid)) {
                        // C# locks are reentrant and the busy flag is still clear here, so
                        // DoDisconnect runs instead of answering busy.
                        DoDisconnect(true);
                    }
                    else {
                        FinalizeConnect(ACTION_CONNECT_HAS_FINISHED);
                        return;
                    }
                }

                _bluetoothBusy = true;
                // Assigned before connecting so ConnectionEstablished and ConnectionFailed can
                // reach the device; IsConnected stays false until its Connected flag is set.
                _connectedDevice = device;

                if (!isRetry) {
                    _connectionAttempts = 0;
                }
            }

            if (device is ServtoothLEDevice leDevice) {
                _establishingConnection = true;
                _connectionHandler.ConnectToDevice(leDevice, this, this, GattCallback);
            }
            else {
                // A device that is not LE needs no radio link here and is treated as connected at
                // once.
                ConnectHasFinished(null);
            }

        }


        /// <summary>
        /// Result of a connect attempt: null means the link is up, anything else enters the retry
        /// logic.
        /// </summary>
        internal void ConnectHasFinished(ServtoothFailure? failure) {
            if (failure == null) {
                ConnectionEstablished();
            }
            else {
                ConnectionFailed((ServtoothFailure) failure);
            }
        }

        /// <summary>
        /// A device cleared by a disconnect in the meantime ends the connect with an INTERNAL
        /// failure.
        /// </summary>
        private void ConnectionEstablished() {
            lock (_syncLock) {
                if (_connectedDevice == null) {
                    _bluetoothBusy = false;
                    FinalizeConnect(ACTION_CONNECT_HAS_FINISHED, ServtoothFailure.INTERNAL);
                }
                else {
                    _connectedDevice.Connected = true;

                    // For LE devices the GATT services decide the rest. With the first UUIDDefs
                    // service the connect is complete. Otherwise the device must offer the fixed
                    // service below, which starts extended setup whose result arrives in
                    // ExtendedSetupHasFinished; without it the attempt counts as failed.
                    if (_connectedDevice is ServtoothLEDevice leDevice) {
                        BluetoothGatt bluetoothGatt = ( (ServtoothLEDevice) _connectedDevice).BluetoothGatt;
                        
                        //Find service: Available in both versions
                        if (bluetoothGatt.GetService(BluetoothLEHelper.UUIDDefs[0].SERVICE) != null){
                            FinalizeConnect(ACTION_CONNECT_HAS_FINISHED);
                            ((ServtoothLEDevice) _connectedDevice).ChipVersion = ServtoothLEDevice.BtChipVersion.V_2016_Original;
                            return;
                        }
                        ((ServtoothLEDevice) _connectedDevice).ChipVersion = ServtoothLEDevice.BtChipVersion.V_2021_12;

                        //New version: Available after 12.2021, Service available only after entering pin
                        var service = bluetoothGatt.GetService(Java.Util.UUID.FromString("169b52a0-b7fd-40da-998c-dd9238327e55"));
                        if (service != null) {
                            _connectionHandler.ExtendedConnectionSetup(bluetoothGatt, service);
                        }
                        else {
                            // Goes through ConnectionFailed, so a missing service is retried like
                            // any other failed attempt before DEVICE_MISSING_SERVICE is reported.
                            ConnectionFailed(ServtoothFailure.DEVICE_MISSING_SERVICE);
                        }
                    }
                    else {
                        FinalizeConnect(ACTION_CONNECT_HAS_FINISHED);
                    }
                }
            }
        }

        /// <summary>
        /// Clears busy so DoDisconnect runs, keeps the device because DoDisconnect sets
        /// _connectedDevice to null, then reconnects with isRetry true. Example: the first failure
        /// raises _connectionAttempts from 0 to 1 and retries; failures at 1 and 2 retry again; a
        /// failure at 3 resets it to 0 and reports the failure, so a device gets at most four
        /// attempts.
        /// </summary>
        private void ConnectionFailed(ServtoothFailure failure) {
            lock (_syncLock) {
                _logger.Log($"Connection attempt failed.");
                _logger.LogVar(nameof(failure), failure);
                _logger.LogVar(nameof(_connectionAttempts), _connectionAttempts);

                _bluetoothBusy = false;

                ServtoothDevice tempConnectedDevice = _connectedDevice;
                DoDisconnect(true);

                if (_connectionAttempts < 3) {
                    _connectionAttempts++;
                    StartConnect(tempConnectedDevice, true);
                }
                else {
                    _connectionAttempts = 0;
                    FinalizeConnect(ACTION_CONNECT_HAS_FINISHED, failure);
                }
            }
        }

        /// <summary>
        /// A failure joins the retry loop in ConnectionFailed; waitForBond null or false finishes
        /// the connect; true starts bonding and leaves the connect open until BondingHasFinished.
        /// </summary>
        internal void ExtendedSetupHasFinished(bool? waitForBond, ServtoothFailure? failure) {
            lock (_syncLock) {
                if (failure != null) {
                    ConnectionFailed((ServtoothFailure) failure);
                    return;
                }

                //We don't want to wait -> finish
                if (waitForBond != true) {
                    FinalizeConnect(ACTION_CONNECT_HAS_FINISHED);
                }
                else if (waitForBond == true) {
                    //Wait for bond
                    if (_connectedDevice is ServtoothLEDevice leDevice) {
                        //Might be better to use the entries in the ACTION_BOND_STATE_CHANGED intent, however it is HIDDEN
                        //https://developer.android.com/reference/android/bluetooth/BluetoothDevice#BOND_BONDED
                        //https://developer.android.com/reference/android/bluetooth/BluetoothDevice#getIntentSender()
                        try {
                            leDevice.BluetoothDevice.CreateBond();
                        }
                        catch (Exception e) {
                            _logger.Log(e);
                            // FinalizeConnect clears the busy flag first; DoDisconnect would
                            // otherwise return at once with ACTION_BLUETOOTH_BUSY.
                            FinalizeConnect(ACTION_CONNECT_HAS_FINISHED, ServtoothFailure.CONNECT_ES_BOND_FAILED);
                            DoDisconnect(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bond states are compared as ints against Android's Bond values. Bonding is an
        /// intermediate state and changes nothing, so the connect stays open until Bonded or None
        /// arrives.
        /// </summary>
        internal void BondingHasFinished(int bondState) {
            lock (_syncLock) {
                if (bondState == (int) Bond.Bonded) {
                    FinalizeConnect(ACTION_CONNECT_HAS_FINISHED);
                }
                //Bond.None
                else if (bondState == (int)Bond.None) {
                    FinalizeConnect(ACTION_CONNECT_HAS_FINISHED, ServtoothFailure.CONNECT_ES_BOND_FAILED);
                    // Runs after FinalizeConnect so the busy flag is already clear and the
                    // disconnect is not rejected.
                    DoDisconnect(true);
                }
                //else Bond.Bonding - ignore
            }
        }

        /// <summary>
        /// Clears both flags and broadcasts ACTION_CONNECT_HAS_FINISHED, with the failure name as
        /// extra when one is given.
        /// </summary>
        private void FinalizeConnect(string action, ServtoothFailure? failure = null) {
            _bluetoothBusy = false;
            _establishingConnection = false;
            SendUpdate(ACTION_CONNECT_HAS_FINISHED, failure);
        }

        /// <summary>
        /// internalCall true is used inside the service: it tears down even with no connected
        /// device and sends no ACTION_DISCONNECT_HAS_FINISHED. A binder call (false) with nothing
        /// connected only releases the flag. The busy flag is held during teardown, so a concurrent
        /// search or connect is answered busy.
        /// </summary>
        internal void DoDisconnect(bool internalCall) {
            lock (_syncLock) {
                if (_bluetoothBusy) {
                    SendUpdate(ACTION_BLUETOOTH_BUSY);
                    return;
                }

                _bluetoothBusy = true;

                if (!internalCall && !IsConnected) {
                    _bluetoothBusy = false;
                    return;
                }
            }

            ServtoothCore dorraBexCore = ServtoothCore.GetInstance();

            // Halts a running command exchange before its device goes away.
            StopCommunication();
            if (_connectedDevice is ServtoothLEDevice leDevice) {
                _connectionHandler.DisconnectFromDevice(leDevice);
            }
            else if (_connectedDevice != null) {
                _connectedDevice.Connected = false;
            }
            
            // Dropping the callback and communication handler makes the next connect and
            // StartCommunication build new ones; the core's authentication and site data belong to
            // the dropped connection and are reset too.
            _connectedDevice = null;
            _gattCallback = null;
            _dorrabexBluetoothHandler = null;
            dorraBexCore.ResetAuthentication();
            dorraBexCore.CurrentSiteData = null;
            
            if (!internalCall) {
                SendUpdate(ACTION_DISCONNECT_HAS_FINISHED);
            }

            lock(_syncLock) {
                _bluetoothBusy = false;
            }
        }

        internal void ForceDisconnect() {

        }

        /// <summary>
        /// Called on a worker task by the binder. The handler is built for the first command after
        /// a connect, using the test data handler when the connected device is fake, and
        /// _failedBtComAttempts restarts at 0 for each new command.
        /// </summary>
        internal void StartCommunication(DorraBex.bluetooth.commandwrapper.BluetoothCommandWrapper commandWrapper) {
            ServtoothFailure? failure = null;
            DorraBexBluetoothHandler dorrabexBluetoothHandler;

            lock (_syncLock) {
                if (_dorrabexBluetoothHandler == null) {
                    // Is not created until required to have a clean start!
                    IHOMAppLECommunicationHandler communicationHandler = _connectedDevice?.IsFakeDevice == true
                        ? new TestDataCommunicationHandler(_connectedDevice, GattCallback)
                        : new BluetoothLECommunicationHandler(_connectedDevice, GattCallback);
                    _dorrabexBluetoothHandler = new DorraBexBluetoothHandler(this, communicationHandler);
                }

                // Copied under the lock so SetNext below works on this handler even if
                // DoDisconnect clears the field meanwhile.
                dorrabexBluetoothHandler = _dorrabexBluetoothHandler;
                _failedBtComAttempts = 0;
            }

            // A ServtoothException keeps its own failure; any other exception becomes INTERNAL.
            // Both are reported like a failed exchange instead of being thrown.
            try {
                dorrabexBluetoothHandler.SetNext(commandWrapper);
            }
            catch (ServtoothException se) {
                failure = se.Failure;
                _logger.Log(se);
            }
            catch (Exception e) {
                failure = ServtoothFailure.INTERNAL;
                _logger.Log(e);
            }

            if (failure != null) {
                dorrabexBluetoothHandler.IHOMAppBluetoothSubject.NotifyWithFailure(failure, null);
            }
        }

        /// <summary>
        /// Does nothing without a handler; errors are logged, not thrown, so DoDisconnect continues
        /// its teardown.
        /// </summary>
        internal void StopCommunication() {
            try {
                if (_dorrabexBluetoothHandler != null) {
                    _dorrabexBluetoothHandler.StopCommunication();
                }
            }
            catch (Exception e) {
                _logger.Log(e);
            }
        }

        /// <summary>
        /// Success resets the consecutive-failure counter and broadcasts the decoded command name.
        /// </summary>
        public void Notify(BluetoothCommand decodedCommand) {
            lock (_syncLock) {
                _failedBtComAttempts = 0;
            }

            SendUpdate(ACTION_COMMUNICATION_FINISHED, decodedCommand);
        }

        /// <summary>
        /// The failure is broadcast first, then the counter decides. Example: starting from 0,
        /// failures one to four raise it to 4; the fifth finds 4 &gt; 3, disconnects and, if no
        /// device is left connected, sends ACTION_CONNECTION_LOST. A null failure is reported as
        /// UNKNOWN.
        /// </summary>
        public void NotifyWithFailure(ServtoothFailure? failure, BluetoothCommand? decodedCommand) {
            if (failure == null) {
                failure = ServtoothFailure.UNKNOWN;
            }

            SendUpdate(ACTION_COMMUNICATION_FINISHED, failure, decodedCommand);

            lock (_syncLock) {
                if (_failedBtComAttempts > 3) {
                    DoDisconnect(true);
                    if (!IsConnected) {
                        SendUpdate(ACTION_CONNECTION_LOST);
                    }
                }
                else {
                    _failedBtComAttempts++;
                }
            }
        }

        /// <summary>
        /// Returned from OnBind; each member forwards to the service, with disconnects marked as
        /// external and searches starting with the UUID filter.
        /// </summary>
        internal class DorraBexBluetoothServiceBinder : Binder {
            private readonly DorraBexBluetoothService _service;

            public DorraBexBluetoothServiceBinder(DorraBexBluetoothService service) {
                _service = service;
            }

            internal bool IsConnected => _service.IsConnected;

            internal ServtoothDevice ConnectedDevice => _service.ConnectedDevice;

            internal List<ServtoothDevice> FoundDevices => _service.FoundDevices;

            internal void StartSearch() {
                _service.StartSearch(true);
            }

            internal void StopSearch() {
                _service.StopSearch();
            }

            internal void StartConnect(ServtoothDevice device) {
                _service.StartConnect(device);
            }

            internal void BondingHasFinished(int bondState) {
                _service.BondingHasFinished(bondState);
            }

            internal void DoDisconnect() {
                _service.DoDisconnect(false);
            }

            internal void StartCommunication(DorraBex.bluetooth.commandwrapper.BluetoothCommandWrapper commandWrapper) {
                //Done in new thread, since sending messages (waiting for response) doesn't work on UI thread (communicationDone)
                System.Threading.Tasks.Task.Run(
                    () => _service.StartCommunication(commandWrapper)
                ); // Run -> Task

            }

            internal void StopCommunication() {
                _service.StopCommunication();
            }
        }



        /// <summary>
        /// Stores the binder on the activity when the service is bound and clears it when the
        /// connection drops; the cast matches the binder type OnBind returns.
        /// </summary>
        internal class ServiceActivityConnection : Java.Lang.Object, IServiceConnection {
            private readonly NavigationActivity _activity;

            public ServiceActivityConnection(NavigationActivity activity) {
                this._activity = activity;
            }

            public void OnServiceConnected(ComponentName name, IBinder service) {
                _activity.BtService = (DorraBexBluetoothServiceBinder) service;
            }

            public void OnServiceDisconnected(ComponentName name) {
                _activity.BtService = null;
            }
        }

        /// <summary>
        /// Same as ServiceActivityConnection, for a fragment.
        /// </summary>
        internal class ServiceFragmentConnection : Java.Lang.Object, IServiceConnection {
            private readonly ServtoothBtEnabledFragment _fragment;

            public ServiceFragmentConnection(ServtoothBtEnabledFragment fragment) {
                this._fragment = fragment;
            }

            public void OnServiceConnected(ComponentName name, IBinder service) {
                _fragment.BtService = (DorraBexBluetoothServiceBinder) service;
            }

            public void OnServiceDisconnected(ComponentName name) {
                _fragment.BtService = null;
            }
        }

    }
}
