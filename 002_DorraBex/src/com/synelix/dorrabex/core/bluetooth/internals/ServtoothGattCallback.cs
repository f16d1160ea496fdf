/*
 * Receives the Android GATT events of one connection and routes them. Connection state, service
 * discovery and characteristic reads go to the connection handler; characteristic changes and
 * writes go to the communication handler. Both handlers are attached later through write-only
 * properties, and an event arriving while its handler is unset is dropped. Disconnect events are
 * screened first against the owning DorraBexBluetoothService, which may end a pending connect or
 * tear down a live connection instead of forwarding the event.
 */
using Android.Bluetooth;
using Android.Runtime;

using DorraBex.enums;

namespace com.synelix.dorrabex.core.bluetooth.internals
{
    class ServtoothGattCallback : BluetoothGattCallback
    {
        // connection terminated by the local host
        private const GattStatus GATT_CONN_TERMINATE_LOCAL_HOST = (GattStatus)22;

        /// <summary>
        /// The owning service, fixed at construction and used only in disconnect handling.
        /// </summary>
        private readonly DorraBexBluetoothService _btService;
        private BluetoothLEConnectionHandler _connectionHandlerCallback;
        private BluetoothLECommunicationHandler _communicationHandlerCallback;

        /// <summary>
        /// Write-only and may stay null. Each callback reads the current value when it fires.
        /// </summary>
        internal BluetoothLEConnectionHandler ConnectionHandlerCallback
        {
            set => _connectionHandlerCallback = value;
        }

        internal BluetoothLECommunicationHandler CommunicationHandlerCallback
        {
            set => _communicationHandlerCallback = value;
        }

        internal ServtoothGattCallback ( DorraBexBluetoothService btService )
        {
            _btService = btService;
        } // EoC ServtoothGattCallback
      
        public override void OnConnectionStateChange (BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            base.OnConnectionStateChange(gatt, status, newState);

            // in this case I have to close gatt in order to avoid insufficient resources
            bool canCloseGatt = true;

            // Only disconnects are screened; any other new state goes straight to the connection
            // handler.
            if (newState == ProfileState.Disconnected)
            {
                // A local-host termination (status 22) during connection setup ends the connect
                // attempt with CONNECT_ES_OBSOLETE_BOND. The connection handler does not see this
                // event.
                if (status == GATT_CONN_TERMINATE_LOCAL_HOST && _btService.EstablishingConnection)
                {
                    _btService.ConnectHasFinished(ServtoothFailure.CONNECT_ES_OBSOLETE_BOND);
                    canCloseGatt = false;
                    return;
                }
                // A drop of a live connection makes the service disconnect and broadcast
                // ACTION_CONNECTION_LOST. The connection handler is skipped here too.
                if (_btService.IsConnected)
                {
                    _btService.DoDisconnect ( true );
                    _btService.SendUpdate( DorraBexBluetoothService.ACTION_CONNECTION_LOST );
                    return;
                }
            } // EoI

            // Reached for states other than disconnected and for disconnects matching neither case
            // above. canCloseGatt is true on every path that gets here.
            if(_connectionHandlerCallback != null) {
                _connectionHandlerCallback.OnConnectionStateChange ( gatt, newState, canCloseGatt );
            }

        } // EoM OnConnectionStateChange

        public override void OnServicesDiscovered (BluetoothGatt gatt, GattStatus status)
        {
            base.OnServicesDiscovered(gatt, status);
            if(_connectionHandlerCallback != null) {
                _connectionHandlerCallback.OnServicesDiscovered ( status );
            }
        } // EoM OnServicesDiscovered

        public override void OnCharacteristicChanged (BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            if(_communicationHandlerCallback != null) {
                _communicationHandlerCallback.OnCharacteristicChanged ( characteristic );
            }
        } // EoM OnCharacteristicChanged

        public override void OnCharacteristicWrite (BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            base.OnCharacteristicWrite(gatt, characteristic, status);
            if(_communicationHandlerCallback != null) {
                _communicationHandlerCallback.OnCharacteristicWrite ( gatt, characteristic, status );
            }
        } // EoM OnCharacteristicWrite

        /// <summary>
        /// Reads are reported to the connection handler, not the communication handler, and only
        /// the status is passed on.
        /// </summary>
        public override void OnCharacteristicRead (BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            base.OnCharacteristicRead(gatt, characteristic, status);
            if(_connectionHandlerCallback != null) {
                _connectionHandlerCallback.OnCharacteristicRead ( status );
            }
        } // EoM OnCharacteristicRead

    } // EoC ServtoothGattCallback
} // EoN com.synelix.dorrabex.core.bluetooth.internals
