/*
 * Answers commands for a TestDataDevice in place of the radio: SendCommand returns at once and a
 * background task gets the answer from the device, decodes it and calls back into the registered
 * DorraBexBluetoothHandler. A read answer goes to ReadHasFinished. An answer decoded as a write
 * command makes it encode the current site data, pass it to the device with SetData and report
 * WriteHasFinished. Any exception becomes CommunicationHasFailed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QualeVel;
using DorraBex.bluetooth;
using DorraBex.core;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;

namespace com.synelix.dorrabex.core.bluetooth.internals {
    internal class TestDataCommunicationHandler : IHOMAppLECommunicationHandler {
        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(TestDataCommunicationHandler));
        private DorraBexBluetoothHandler _dorrabexBluetoothHandler;
        private BluetoothCommandHelper _bluetoothCommandHelper;
        private readonly BluetoothLECommunicationHandler _realDeviceCommunicationHandler;
        private ServtoothDevice _connectedDevice;

        internal TestDataCommunicationHandler(ServtoothDevice connectedDevice, ServtoothGattCallback gattCallback) {
            _realDeviceCommunicationHandler = new BluetoothLECommunicationHandler(connectedDevice, gattCallback);
            _connectedDevice = connectedDevice;
            Init();
        }

        private void Init() {
            _bluetoothCommandHelper = new BluetoothCommandHelper();
        }

        /// <summary>
        /// The real handler built for the same device is registered first; a null or stopped
        /// handler is then rejected with MISSING_BLUETOOTH_HANDLER and not stored.
        /// </summary>
        public void RegisterBluetoothHandler(DorraBexBluetoothHandler dorrabexBluetoothHandler) {
            _realDeviceCommunicationHandler.RegisterBluetoothHandler(dorrabexBluetoothHandler);

            if (dorrabexBluetoothHandler == null || dorrabexBluetoothHandler.IsStopped) {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.MISSING_BLUETOOTH_HANDLER);
            }

            _dorrabexBluetoothHandler = dorrabexBluetoothHandler;
        }


        /// <summary>
        /// Only TestDataDevice connections are accepted; the call does not wait for the answer,
        /// which reaches the handler from another task.
        /// </summary>
        public void SendCommand(BluetoothCommand command) {
            if (!(_connectedDevice is TestDataDevice)) {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.CANNOT_USE_TEST_WITH_REAL);
            }

            // the bytes the radio would send (none for an unknown command); the unit answers later, like the radio
            _bluetoothCommandHelper.GetCommandBytes(command);
            Task.Run(() => RespondToCommand(command));
        }

        private void RespondToCommand(BluetoothCommand command) {
            TestDataDevice device = (TestDataDevice) _connectedDevice;
            try {
                List<byte> answer = device.GetData(command, _bluetoothCommandHelper);
                BluetoothCommand receivedCommand = DecodeAnswer(answer);

                if (_bluetoothCommandHelper.IsWriteCommand(receivedCommand)) {
                    // the unit acknowledged the write command: it gets the data and answers again
                    byte[] data = BluetoothEncoder.Encode(command, DorraBexCore.GetInstance().CurrentSiteData, DateTime.Now);
                    receivedCommand = DecodeAnswer(device.SetData(command, data, _bluetoothCommandHelper));
                    _dorrabexBluetoothHandler.WriteHasFinished(receivedCommand);
                }
                else {
                    _dorrabexBluetoothHandler.ReadHasFinished(answer, receivedCommand);
                }
            }
            catch (Exception e) {
                LOGGER.Log(e);
                // A ServtoothException keeps its own failure; any other error is reported as
                // INTERNAL.
                _dorrabexBluetoothHandler.CommunicationHasFailed(e is ServtoothException se ? se.Failure : ServtoothFailure.INTERNAL);
            }
        }

        /// <summary>
        /// Example: an answer ending in ERROR_BYTE_VALUE throws RECEIVED_ERROR_BYTE; an empty list
        /// fails on index -1 with ArgumentOutOfRangeException, which RespondToCommand reports as
        /// INTERNAL.
        /// </summary>
        private BluetoothCommand DecodeAnswer(List<byte> answer) {
            if (answer[answer.Count - 1] == BluetoothLEHelper.ERROR_BYTE_VALUE) {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.RECEIVED_ERROR_BYTE);
            }

            return _bluetoothCommandHelper.DecodeCommand(answer);
        }
    }
}
