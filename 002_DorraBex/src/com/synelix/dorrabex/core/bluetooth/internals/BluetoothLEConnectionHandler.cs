/*
 * Drives the setup of a GATT connection and reports the result through the
 * DorraBexBluetoothService callback. ConnectToDevice starts ConnectGatt and posts a five-second
 * watchdog on the main looper. OnConnectionStateChange starts service discovery once connected,
 * and either OnServicesDiscovered or the watchdog calls ConnectFinished, which reports once with a
 * failure derived from the flags collected so far. An extended setup reads one characteristic with
 * its own five-second timeout and reports once through ExtendedSetupHasFinished.
 * DisconnectFromDevice turns off reconnecting and closes the GATT.
 */
#nullable enable

using System;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using QualeVel;
using com.synelix.dorrabex.core.objects;
using DorraBex.enums;
using DorraBex.objects;
using Java.Util;

namespace com.synelix.dorrabex.core.bluetooth.internals
{
    public sealed class BluetoothLEConnectionHandler : IDisposable
    {
        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(BluetoothLEConnectionHandler));
        private ProfileState _mConnectionState;
        private bool _connectionChangeWasCalled;
        private bool _connectionChangeWithIllegalState;
        private bool _serviceDiscoverdWasCalled;
        private bool _connectFinishWasCalled;
        private bool _extendedConnectionSetupFinishedCalled;
        private Handler? _connectHandler;
        private DorraBexBluetoothService? _connectCallback;
        /// <summary>
        /// Cleared by DisconnectFromDevice so that the Disconnected state that follows does not
        /// trigger a reconnect; each ConnectToDevice sets it again.
        /// </summary>
        private bool _doAutoReconnect = true;

        internal BluetoothLEConnectionHandler()
        {
            _mConnectionState = ProfileState.Disconnected;
        }

        internal void ConnectToDevice(ServtoothLEDevice servtoothLEDevice, DorraBexBluetoothService connectCallback, Context? context, ServtoothGattCallback gattCallback)
        {
            var device = servtoothLEDevice.BluetoothDevice!;
            _doAutoReconnect = true;

            _connectionChangeWasCalled = false;
            _connectionChangeWithIllegalState = false;
            _serviceDiscoverdWasCalled = false;
            _connectFinishWasCalled = false;

            _connectCallback = connectCallback;
            _connectHandler = new Handler(Android.OS.Looper.MainLooper!);
            // The watchdog is not removed when connecting ends earlier; the
            // _connectFinishWasCalled flag turns its later call into a no-op.
            _connectHandler.PostDelayed(() => ConnectFinished(), 5000);

            gattCallback.ConnectionHandlerCallback = this;
            // Returns at once; the outcome arrives later through gattCallback, which now forwards
            // to this instance.
            var gatt = device.ConnectGatt(context, false, gattCallback);
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (gatt == null)
                throw ServtoothException.CreateAndLogR(ServtoothFailure.CONNECT_GATT_FAILED);
            servtoothLEDevice.BluetoothGatt = gatt;
        }

        /// <summary>
        /// A Connected state starts service discovery unless discovery already succeeded, and
        /// clears an earlier illegal-state mark. Any other state sets that mark. Only Disconnected,
        /// with auto-reconnect on and retryOnFail set, calls Connect again.
        /// </summary>
        internal void OnConnectionStateChange(BluetoothGatt gatt, ProfileState newState, bool retryOnFail)
        {
            _mConnectionState = newState;
            if (_mConnectionState == ProfileState.Connected && !_serviceDiscoverdWasCalled)
            {
                _connectionChangeWasCalled = true;
                _connectionChangeWithIllegalState = false;
                gatt.DiscoverServices();
            }
            else if (_mConnectionState != ProfileState.Connected)
            {
                _connectionChangeWithIllegalState = true;
                if (_doAutoReconnect && retryOnFail && _mConnectionState == ProfileState.Disconnected)
                {
                    gatt.Connect();
                }
            }
        }

        internal void OnServicesDiscovered(GattStatus status)
        {
            if (status == GattStatus.Success)
            {
                try
                {
                    _serviceDiscoverdWasCalled = true;
                    ConnectFinished();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reports once per ConnectToDevice, checking in order: an illegal-state mark, no state
        /// change at all, a non-Connected current state, then missing discovery. For example, if
        /// the device connected but discovery was never reported, the watchdog yields
        /// DISCOVER_SERVICES_TIMEOUT; a passed check list yields a null failure.
        /// </summary>
        internal void ConnectFinished()
        {
            if (_connectFinishWasCalled)
                return;

            ServtoothFailure? failure = null;
            _connectFinishWasCalled = true;
            if (_connectionChangeWithIllegalState)
                failure = ServtoothFailure.CONNECT_GATT_ILLEGAL_STATUS;
            else
            {
                if (!_connectionChangeWasCalled)
                    failure = ServtoothFailure.CONNECTION_CHANGE_TIMEOUT;
                else if (_mConnectionState != ProfileState.Connected)
                    failure = ServtoothFailure.CONNECT_GATT_FAILED;
                else if (!_serviceDiscoverdWasCalled)
                    failure = ServtoothFailure.DISCOVER_SERVICES_TIMEOUT;
            }

            if (_connectCallback != null)
            {
                if (failure.HasValue)
                    SynelixLogger.R.LogR((uint)failure.Value, "Connect has failed");
                _connectCallback!.ConnectHasFinished(failure);
            }
        }

        /// <summary>
        /// Resets the once-only flag and starts reading the setup characteristic. If the read
        /// cannot start, the failure is reported at once and no timeout is posted. Otherwise a
        /// five-second timeout reports CONNECT_ES_TIMEOUT unless the read callback reports first.
        /// </summary>
        internal void ExtendedConnectionSetup(BluetoothGatt gatt, BluetoothGattService? service)
        {
            _extendedConnectionSetupFinishedCalled = false;
            BluetoothGattCharacteristic? bleSetupChar = service!.GetCharacteristic(UUID.FromString("12e868e7-c926-4906-96c8-a7ee81d4b1b3"));
            if (!gatt.ReadCharacteristic(bleSetupChar!))
            {
                ExtendedConnectionSetupFinished(null, ServtoothFailure.CONNECT_ES_READ_FAILED);
                return;
            }

            _connectHandler = new Handler(Looper.MainLooper!);
            _connectHandler.PostDelayed(() => ExtendedConnectionSetupFinished(null, ServtoothFailure.CONNECT_ES_TIMEOUT), 5000);
        }

        /// <summary>
        /// A completed read reports no failure; waitForBond is true when the read status was not
        /// Success.
        /// </summary>
        public void OnCharacteristicRead(GattStatus status)
        {
            ExtendedConnectionSetupFinished(status != GattStatus.Success, null);
        }

        /// <summary>
        /// Only the first of the read callback, the immediate read failure and the timeout reaches
        /// the service.
        /// </summary>
        internal void ExtendedConnectionSetupFinished(bool? waitForBond, ServtoothFailure? failure)
        {
            if (_extendedConnectionSetupFinishedCalled)
                return;

            _extendedConnectionSetupFinishedCalled = true;
            _connectCallback!.ExtendedSetupHasFinished(waitForBond, failure);
        }

        internal void DisconnectFromDevice(ServtoothLEDevice servtoothLEDevice)
        {
            if (servtoothLEDevice == null)
                return;
            // Set first so that the state change caused by the disconnect does not reconnect.
            _doAutoReconnect = false;
            servtoothLEDevice.Connected = false;
            BluetoothGatt? gatt = servtoothLEDevice.BluetoothGatt;
            if (gatt == null)
                return;
            // Disconnect and Close are tried separately, so Close still runs if Disconnect throws;
            // the GATT reference is dropped either way.
            try
            {
                gatt.Disconnect();
            }
            catch (Exception e)
            {
                LOGGER.Log(e);
            }
            try
            {
                gatt.Close();
            }
            catch (Exception e)
            {
                LOGGER.Log(e);
            }
            servtoothLEDevice.BluetoothGatt = null;
        }

        /// <summary>
        /// Disposes the handler used for the timeouts, ignoring exceptions.
        /// </summary>
        public void Dispose()
        {
            if (_connectHandler != null)
            {
                try
                {
                    _connectHandler.Dispose();
                }
                catch (Exception)
                {
                }
                _connectHandler = null;
            }
        }
    }
}
