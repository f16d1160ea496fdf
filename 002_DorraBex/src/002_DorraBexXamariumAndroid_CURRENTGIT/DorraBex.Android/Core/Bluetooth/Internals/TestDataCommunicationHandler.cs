using DorraBex.bluetooth;
using DorraBex.core;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;

namespace com.synelix.dorrabex.core.bluetooth.internals {
    internal class TestDataCommunicationHandler {
        private DorraBexBluetoothHandler _dorrabexBluetoothHandler;
        private BluetoothCommandHelper _bluetoothCommandHelper;
        private readonly BluetoothLECommunicationHandler _realDeviceCommunicationHandler;
        private ServtoothDevice _connectedDevice;

        private TestDataCommunicationHandler(ServtoothDevice connectedDevice, ServtoothGattCallback gattCallback) {
            _realDeviceCommunicationHandler = new BluetoothLECommunicationHandler(connectedDevice, gattCallback);
        }

        private void Init() {

        }

        public void RegisterBluetoothHandler(DorraBexBluetoothHandler dorrabexBluetoothHandler) {
            _realDeviceCommunicationHandler.RegisterBluetoothHandler(dorrabexBluetoothHandler);

            if (dorrabexBluetoothHandler == null || dorrabexBluetoothHandler.IsStopped) {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.MISSING_BLUETOOTH_HANDLER);
            }

            _dorrabexBluetoothHandler = dorrabexBluetoothHandler;
        }


        public void SendCommand(BluetoothCommand command) {

        }

        private void RespondToCommand(BluetoothCommand command) {

        }
    }
}
