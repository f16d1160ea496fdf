/*
 * Gives fragment pages a shared link to the Bluetooth service. OnCreate binds to the service and
 * registers a local receiver for the service's broadcast actions. The nested BtBroadcastReceiver
 * turns each intent into a call on the fragment: connect finished, connection lost, communication
 * finished, or, for ConnectFragment only, a search event. While the page is paused, intents are
 * queued, keeping the latest one per action and command, and OnResume replays them. StartConnect
 * registers a bonding receiver that lives until ConnectToDeviceTaskHasFinished or OnDestroy, and
 * subclasses supply OnDataUpdated, OnDataUpdateFailed and ShouldDismissProgressDialog.
 */
using QualeVel;
using com.synelix.dorrabex.core.bluetooth;
using com.synelix.dorrabex.fragments;
using com.synelix.dorrabex.fragments.dialogs;
using DorraBex.bluetooth.commandwrapper;
using static com.synelix.dorrabex.core.bluetooth.DorraBexBluetoothService;
using DorraBex.enums;
using DorraBex.objects;
using System;
using System.Collections.Generic;
using AndroidX.LocalBroadcastManager.Content;
using Android.Content;
using Android.OS;
using Android.Views;
using Bluetooth = Android.Bluetooth;

namespace com.synelix.dorrabex.core
{
    public abstract class ServtoothBtEnabledFragment : ServtoothFragment
    {
        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(ServtoothBtEnabledFragment));

        /// <summary>
        /// Set in OnPause and cleared in OnResume. While it is true, broadcasts are queued, and
        /// communication results and indicator updates are dropped.
        /// </summary>
        private bool _isPaused;
        /// <summary>
        /// Filled by BtBroadcastReceiver while paused and drained by OnResume. It holds at most one
        /// intent per pair of action and command extra.
        /// </summary>
        private readonly List<Intent> _receivedWhilePaused = new List<Intent>();

        private DorraBexBluetoothService.ServiceFragmentConnection _btServiceConnection;
        private DorraBexBluetoothService.DorraBexBluetoothServiceBinder _btService;
        /// <summary>
        /// Returns the binder assigned through the setter once there is one, and otherwise falls
        /// back to Core.NavigationActivity.BtService. Callers therefore get a binder before this
        /// fragment's own binding has been assigned.
        /// </summary>
        internal DorraBexBluetoothService.DorraBexBluetoothServiceBinder BtService {
            get { return _btService != null ? _btService : Core.NavigationActivity.BtService; }
            set { _btService = value; } 
        }

        private BtBroadcastReceiver _btBroadcastReceiver;
        private BondingBroadcastReceiver _bondingBroadcastReceiver;

        /// <summary>
        /// The binding and the receiver registration are made once per instance here and undone
        /// only in OnDestroy, not in OnPause. That is why broadcasts still arrive while paused and
        /// have to be queued.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Only actions added to this filter reach BtBroadcastReceiver.OnReceive. A new branch
            // there also needs its action added here.
            IntentFilter intentFilter = new IntentFilter();
            intentFilter.AddAction(ACTION_BLUETOOTH_BUSY);
            intentFilter.AddAction(ACTION_SEARCH_STARTED);
            intentFilter.AddAction(ACTION_SEARCH_FOUND_DEVICE);
            intentFilter.AddAction(ACTION_SEARCH_NO_RESULTS_UUID);
            intentFilter.AddAction(ACTION_SEARCH_SUCCESSFUL);
            intentFilter.AddAction(ACTION_SEARCH_NO_RESULT_FINAL);
            intentFilter.AddAction(ACTION_CONNECT_HAS_FINISHED);
            intentFilter.AddAction(ACTION_DISCONNECT_HAS_FINISHED);
            intentFilter.AddAction(ACTION_CONNECTION_LOST);
            intentFilter.AddAction(ACTION_COMMUNICATION_FINISHED);

            _btBroadcastReceiver = new BtBroadcastReceiver(this);
            _btServiceConnection = new DorraBexBluetoothService.ServiceFragmentConnection(this);
            var serviceToStart = new Intent(Context, typeof(DorraBexBluetoothService));
            // AutoCreate creates the service if it is not running. The binding holds until
            // UnbindService in OnDestroy.
            Context.BindService(serviceToStart, _btServiceConnection, Bind.AutoCreate);

            // LocalBroadcastManager delivers only broadcasts sent inside this app process, through
            // the same manager instance.
            LocalBroadcastManager.GetInstance(Context).RegisterReceiver(_btBroadcastReceiver, intentFilter);
        }

        public override void OnResume()
        {
            base.OnResume();
            _isPaused = false;

            // what the service reported while the page was paused is handled now
            List<Intent> receivedWhilePaused = new List<Intent>(_receivedWhilePaused);
            // The loop walks a copy and the shared list is cleared first. Anything a replayed
            // handler causes to be queued lands in the emptied list rather than in the one being
            // iterated.
            _receivedWhilePaused.Clear();
            foreach (Intent intent in receivedWhilePaused)
            {
                // The null-conditional covers a receiver already released by OnDestroy.
                _btBroadcastReceiver?.OnReceive(Context, intent);
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            _isPaused = true;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Each registration is released only if present, and its field is then nulled.
            // Android's UnregisterReceiver and UnbindService throw for a receiver or connection
            // that is not registered, so a second release would fail.
            if (_btBroadcastReceiver != null)
            {
                LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(_btBroadcastReceiver);
                _btBroadcastReceiver = null;
            }
            if (_btServiceConnection != null)
            {
                Context.UnbindService(_btServiceConnection);
                _btServiceConnection = null;
            }
            if (_bondingBroadcastReceiver != null)
            {
                Context.UnregisterReceiver(_bondingBroadcastReceiver);
                _bondingBroadcastReceiver = null;
            }
        }

        /// <summary>
        /// Both dialog helpers first dismiss any progress dialog. They show the alert only while
        /// IsAdded, because ParentFragmentManager needs an attached fragment. The two differ only
        /// in message and in the ServtoothCore navigation constant handed to the dialog.
        /// </summary>
        internal void ShowNoDataOrConDialog()
        {
            DismissProgressDialog();

            if (IsAdded)
            {
                CommonAlertDialog.Show(ParentFragmentManager, Resource.String.title_error, GetString(Resource.String.error_nodata), ServtoothCore.NAV_CONNECT);
            }
        }

        internal void ShowConnectionLostDialog()
        {
            DismissProgressDialog();

            if (IsAdded)
            {
                CommonAlertDialog.Show(ParentFragmentManager, Resource.String.title_error, GetString(Resource.String.general_connection_lost), ServtoothCore.NAV_START);
            }
        }

        /// <summary>
        /// A successful call returns before the connect completes, and the result arrives later as
        /// ACTION_CONNECT_HAS_FINISHED. A synchronous exception is converted to a failure and
        /// passed straight to ConnectToDeviceTaskHasFinished, which closes the dialog and removes
        /// the bonding receiver.
        /// </summary>
        internal void StartConnect(ServtoothDevice device)
        {
            var dialog = CreateProgressDialog(Resource.String.dialog_connecting);
            if (dialog != null)
            {
                dialog.Show();
            }

            IntentFilter intentFilter = new IntentFilter();
            intentFilter.AddAction(Bluetooth.BluetoothDevice.ActionBondStateChanged);

            // The bonding receiver is registered before the service starts connecting, so a bond
            // state change raised during the connect is passed to BtService.BondingHasFinished.
            _bondingBroadcastReceiver = new BondingBroadcastReceiver(this);
            Context.RegisterReceiver(_bondingBroadcastReceiver, intentFilter);

            try
            {
                BtService.StartConnect(device);
            }
            catch (Exception e)
            {
                ServtoothFailure failure;
                // A ServtoothException carries its own failure code, and any other exception maps
                // to ServtoothFailure.INTERNAL. The enum value is then logged as an unsigned code.
                if (e is ServtoothException)
                {
                    failure = (e as ServtoothException).Failure;
                } else
                {
                    failure = ServtoothFailure.INTERNAL;
                }

                LOGGER.Log(e);
                SynelixLogger.R.LogR((uint)failure, "Connect has failed");
                ConnectToDeviceTaskHasFinished(failure);
            }
        }

        /// <summary>
        /// With any failure the progress dialog is dismissed. On success it is dismissed only when
        /// the flag equals ServtoothCore.NAV_CONNECT, and any other flag leaves the dialog showing.
        /// The bonding receiver is removed in both cases, and the subclass hook runs last.
        /// </summary>
        internal void ConnectToDeviceTaskHasFinished(ServtoothFailure? failure) {
            
            // Only dismiss on CONNECT if no progress action was started by Connect
            if (failure != null || Core.IsEqualToConnectToSendDataFlag(ServtoothCore.NAV_CONNECT))
            {
                DismissProgressDialog();
            }

            if (_bondingBroadcastReceiver != null)
            {
                Context.UnregisterReceiver(_bondingBroadcastReceiver);
                _bondingBroadcastReceiver = null;
            }

            ConnectToDeviceTaskHasFinishedChild(failure);
        }

        /// <summary>
        /// Override point for subclasses. It runs after the dialog and the bonding receiver have
        /// been handled.
        /// </summary>
        internal virtual void ConnectToDeviceTaskHasFinishedChild(ServtoothFailure? failure) { }

        internal void StartCommunication(BluetoothCommandWrapper commandWrapper)
        {
            StartCommunication(commandWrapper, false);
        }

        /// <summary>
        /// When BtService is not connected, nothing happens: no dialog, no request and no callback.
        /// inBackground only suppresses the progress dialog.
        /// </summary>
        internal void StartCommunication(BluetoothCommandWrapper commandWrapper, bool inBackground)
        {
            if (BtService.IsConnected)
            {
                PrepareForStartOfCommunication(inBackground);
                BtService.StartCommunication(commandWrapper);
            }
        }

        private void PrepareForStartOfCommunication(bool inBackground)
        {
            if (!inBackground)
            {
                ShowProgressDialog(Resource.String.dialog_get_data);
            }
        }

        /// <summary>
        /// Results that arrive while paused or detached are dropped without dismissing the dialog.
        /// Otherwise the subclass decides about the dialog, with a null failure, before
        /// OnDataUpdated gets the command.
        /// </summary>
        internal void LeCommunicationSucceeded(BluetoothCommand decodedCommand)
        {
            LOGGER.Log("Got Callback");
            if (_isPaused || IsDetached)
            {
                LOGGER.Log("Fragment is hidden or detached callback will be ignored");
                return;
            }

            if (ShouldDismissProgressDialog(null, decodedCommand)) {
                DismissProgressDialog();
            }
            OnDataUpdated(decodedCommand);
        }

        protected abstract void OnDataUpdated(BluetoothCommand command);

        /// <summary>
        /// Mirrors LeCommunicationSucceeded for failures. decodedCommand may be null, for example
        /// when the failure is NO_COMMAND_PRESENT.
        /// </summary>
        internal void LeCommunicationFailed(ServtoothFailure failure, BluetoothCommand? decodedCommand)
        {
            LOGGER.Log("Got Callback");
            if (_isPaused || IsDetached)
            {
                LOGGER.Log("Fragment is hidden or detached callback will be ignored");
                return;
            }

            if (ShouldDismissProgressDialog(failure, decodedCommand)) {
                DismissProgressDialog();
            }
            OnDataUpdateFailed(failure, decodedCommand);
        }

        protected abstract void OnDataUpdateFailed(ServtoothFailure failure, BluetoothCommand? decodedCommand);

        protected abstract bool ShouldDismissProgressDialog(ServtoothFailure? failure, BluetoothCommand? decodedCommand);

        /// <summary>
        /// Grey marks a good status and red a bad one. The color change is posted to the UI thread,
        /// so callers on other threads may use this method. It returns without effect when the
        /// view, context or indicator is missing, or when the page is paused or detached.
        /// </summary>
        internal void UpdateOnlineIndicator(View view, int indicatorId, bool statusOkay)
        {
            Context context = Context;
            if (view == null || context == null || _isPaused || IsDetached)
            {
                return;
            }

            View indicatorView = view.FindViewById(indicatorId);
            if (indicatorView != null)
            {
                int indicatorColorId = statusOkay ? (Resource.Color.sv_grey) : (Resource.Color.sv_red);

                Activity?.RunOnUiThread(() => {
                    if (context != null)
                    {
                        indicatorView.SetBackgroundColor(Core.GetColorById(context, indicatorColorId));
                    }
                });
            }
        }

        private class BtBroadcastReceiver : BroadcastReceiver
        {
            /// <summary>
            /// The receiver reads and changes the fragment's private pause state and queue
            /// directly.
            /// </summary>
            readonly ServtoothBtEnabledFragment _btEnabledFragment;

            public BtBroadcastReceiver(ServtoothBtEnabledFragment btEnabledFragment)
            {
                _btEnabledFragment = btEnabledFragment;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (_btEnabledFragment._isPaused)
                {
                    // kept for the resume: the last one of each kind, in the order they came
                    _btEnabledFragment._receivedWhilePaused.RemoveAll(kept => kept.Action == intent.Action
                        && kept.GetStringExtra(INTENT_EXTRA_COMMAND) == intent.GetStringExtra(INTENT_EXTRA_COMMAND));
                    // Example: while paused, COMMUNICATION_FINISHED with command A arrives, then
                    // CONNECTION_LOST, then COMMUNICATION_FINISHED with A again. The first A is
                    // removed and the queue ends as CONNECTION_LOST followed by the second A.
                    // Intents without a command compare as equal, so repeated CONNECTION_LOST
                    // intents collapse to one.
                    _btEnabledFragment._receivedWhilePaused.Add(intent);
                    return;
                }

                var intentAction = intent.Action;
                if (intentAction == null) {
                    return;
                }

                // A missing or unparseable extra becomes null, so a bad value reads the same as an
                // absent one.
                ServtoothFailure? failure = GetFailureExtra(intent);
                BluetoothCommand? decodedCommand = GetBluetoothCommandExtra(intent);

                if (ACTION_CONNECT_HAS_FINISHED.Equals(intentAction))
                {
                    _btEnabledFragment.ConnectToDeviceTaskHasFinished(failure);
                }
                else if (ACTION_CONNECTION_LOST.Equals(intentAction))
                {
                    // ConnectFragment gets no connection-lost dialog.
                    if (_btEnabledFragment is ConnectFragment)
                    {
                        /* ignore */
                    }
                    else
                    {
                        _btEnabledFragment.ShowConnectionLostDialog();
                    }
                }
                else if (ACTION_COMMUNICATION_FINISHED.Equals(intentAction))
                {
                    // Example: an intent without failure and without command is treated as failing
                    // with NO_COMMAND_PRESENT. After this step a null failure always comes with a
                    // non-null command, so the success branch's cast has a value.
                    if (failure == null && decodedCommand == null)
                    {
                        failure = ServtoothFailure.NO_COMMAND_PRESENT;
                    }

                    if (failure == null)
                    {
                        _btEnabledFragment.LeCommunicationSucceeded((BluetoothCommand)decodedCommand);
                    }
                    else
                    {
                        _btEnabledFragment.LeCommunicationFailed((ServtoothFailure)failure, decodedCommand);
                    }
                }
                else if (_btEnabledFragment is ConnectFragment)
                {
                    var connectFragment = _btEnabledFragment as ConnectFragment;
                    if (ACTION_SEARCH_STARTED.Equals(intentAction) || ACTION_SEARCH_FOUND_DEVICE.Equals(intentAction))
                    {
                        connectFragment.UpdateView();
                    }
                    else if (ACTION_SEARCH_NO_RESULTS_UUID.Equals(intentAction))
                    {
                        connectFragment.FoundNothingWithUUID();
                    }
                    else if (ACTION_SEARCH_SUCCESSFUL.Equals(intentAction))
                    {
                        connectFragment.SearchDevicesFinished(true);
                    }
                    else if (ACTION_SEARCH_NO_RESULT_FINAL.Equals(intentAction))
                    {
                        connectFragment.SearchDevicesFinished(false);
                    }
                }
            }

            /// <summary>
            /// Enum.Parse matches the string against the ServtoothFailure member names, and a
            /// failed parse is swallowed. For example, "INTERNAL" yields ServtoothFailure.INTERNAL,
            /// while an empty or whitespace string yields null without parsing.
            /// </summary>
            private ServtoothFailure? GetFailureExtra(Intent intent) {
                string failure = intent.GetStringExtra(INTENT_EXTRA_FAILURE);
                ServtoothFailure? failureExtra = null;

                if (!string.IsNullOrWhiteSpace(failure))
                {
                    try
                    {
                        failureExtra = (ServtoothFailure)Enum.Parse(typeof(ServtoothFailure), failure);
                    }
                    catch (Exception) { }
                }
                
                return failureExtra;
            }

            /// <summary>
            /// Works like GetFailureExtra for BluetoothCommand names. The same string extra also
            /// serves as the queue key while paused.
            /// </summary>
            private BluetoothCommand? GetBluetoothCommandExtra(Intent intent)
            {
                string command = intent.GetStringExtra(INTENT_EXTRA_COMMAND);
                BluetoothCommand? commandExtra = null;

                if (!string.IsNullOrWhiteSpace(command))
                {
                    try
                    {
                        commandExtra = (BluetoothCommand)Enum.Parse(typeof(BluetoothCommand), command);
                    }
                    catch (Exception) { }
                }

                return commandExtra;
            }
        }

        private class BondingBroadcastReceiver : BroadcastReceiver
        {
            readonly ServtoothBtEnabledFragment _btEnabledFragment;

            public BondingBroadcastReceiver(ServtoothBtEnabledFragment btEnabledFragment)
            {
                _btEnabledFragment = btEnabledFragment;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // Receives Bonding Intent and passes it directly to service without starting main-service
                var intentAction = intent.Action;
                if (intentAction == null)
                {
                    return;
                }

                if (Bluetooth.BluetoothDevice.ActionBondStateChanged.Equals(intentAction))
                {
                    // When the intent has no bond state extra, -1 is passed on to the service
                    // unchanged.
                    int bondState = intent.GetIntExtra(Bluetooth.BluetoothDevice.ExtraBondState, -1);
                    _btEnabledFragment.BtService.BondingHasFinished(bondState);
                }
            }
        }
    }
}
