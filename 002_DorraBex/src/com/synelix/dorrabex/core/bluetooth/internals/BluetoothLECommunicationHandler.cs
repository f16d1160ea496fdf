/*
 * Runs one request/response exchange with a connected BLE device over two GATT characteristics.
 * SendCommand turns a command into bytes. Init checks the device and registers notifications once.
 * SendToDeviceInner splits the bytes into fragments, writes the first one and arms a timeout, and
 * each successful OnCharacteristicWrite writes the next fragment. Answers arrive through
 * OnCharacteristicChanged and collect in a buffer until the end marker; ReceivedData then either
 * sends a second, encoded payload for the first answer to a write command or hands over to
 * NotifyBluetoothHandler. That method reports success or failure to the registered handler at most
 * once per exchange, then calls Reset, which makes the handler idle again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using QualeVel;
using com.synelix.dorrabex.core.objects;
using DorraBex.bluetooth;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;


using System.Threading.Tasks;
using System.Threading;

namespace com.synelix.dorrabex.core.bluetooth.internals
{
    internal class BluetoothLECommunicationHandler : IDisposable, IHOMAppLECommunicationHandler
    {
        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(BluetoothLECommunicationHandler));
        private readonly BluetoothLEHelper _helper;

        private readonly BluetoothCommandHelper _bluetoothCommandHelper;
        private DorraBexBluetoothHandler _dorrabexBluetoothHandler;

        private ServtoothDevice _connectedDevice;
        private ServtoothLEDevice _connectedLeDevice;
        private bool _registeredReadNotifier;
        /// <summary>
        /// True while idle. Reset sets it, and Init refuses to start a new exchange unless it is
        /// set and then clears it. Incoming notifications are only buffered while it is false.
        /// </summary>
        private bool _finished;
        /// <summary>
        /// True until the first answer to a write command has been handled. That answer triggers
        /// the payload send, so only a later answer completes the exchange.
        /// </summary>
        private bool _firstWriteAnswer;
        /// <summary>
        /// Checked and set under _syncLock in NotifyBluetoothHandler, so the timeout task and the
        /// GATT callbacks report an exchange only once. Init clears it and Reset sets it.
        /// </summary>
        private bool _notifyReadCallbackWasCalled;
        /// <summary>
        /// When the answer is an execute command, ReceivedData encodes this stored command instead
        /// of the decoded answer, then clears it.
        /// </summary>
        private BluetoothCommand? _currentExecuteCommand;
        private CancellationTokenSource _timeoutHandlerTokenSource;
        private List<byte> _recievedDataBuffer;
        /// <summary>
        /// Fragments still to be written. One is dequeued per write, and the next only after the
        /// previous write's callback reports success.
        /// </summary>
        private Queue<byte[]> _pendingFragments;
        private readonly object _syncLock = new object();

        public BluetoothLECommunicationHandler(ServtoothDevice connectedDevice, ServtoothGattCallback gattCallback)
        {
            _helper = new BluetoothLEHelper();
            _bluetoothCommandHelper = new BluetoothCommandHelper();
            _registeredReadNotifier = false;
            // The queue must exist before Reset, which clears it.
            _pendingFragments = new Queue<byte[]>();
            // Routes the GATT callback's write and notification events to this instance.
            gattCallback.CommunicationHandlerCallback = this;
            Reset();
            _connectedDevice = connectedDevice;
        }

        /// <summary>
        /// Prepares one exchange. It throws a ServtoothException if the handler is busy, the device
        /// is fake, or the LE device has no Bluetooth device, is not connected or has no GATT.
        /// Other exceptions from registering notifications are wrapped as INTERNAL.
        /// </summary>
        private void Init()
        {
            if (!_finished)
                throw ServtoothException.CreateAndLogR(ServtoothFailure.BUSY_SENDING_OR_RECEIVING);

            _finished = false;
            _notifyReadCallbackWasCalled = false;
            _recievedDataBuffer = new List<byte>();

            if (_connectedDevice.IsFakeDevice)
                throw ServtoothException.CreateAndLogR(ServtoothFailure.CANNOT_SEND_TO_FAKE);
            _connectedLeDevice = (ServtoothLEDevice)_connectedDevice;
            if (_connectedLeDevice.BluetoothDevice == null)
                throw ServtoothException.CreateAndLogR(ServtoothFailure.INTERNAL);
            if (!_connectedLeDevice.Connected)
                throw ServtoothException.CreateAndLogR(ServtoothFailure.CANNOT_SEND_TO_DISCONNECTED);
            if (_connectedLeDevice.BluetoothGatt == null)
                throw ServtoothException.CreateAndLogR(ServtoothFailure.CANNOT_SEND_TO_DISCONNECTED);

            // Registration happens once per handler instance; after it succeeds, later exchanges
            // skip it.
            if (!_registeredReadNotifier)
            {
                try
                {
                    RegisterReadNotifier(_connectedLeDevice);
                }
                catch (Exception e)
                {
                    throw e is ServtoothException serr ? serr : ServtoothException.CreateAndLogR(ServtoothFailure.INTERNAL, e.Message, e);
                }
            }
        }

        /// <summary>
        /// Turns on notifications for the TX characteristic. It writes the enable value to the
        /// client configuration descriptor and enables notification locally, throwing a distinct
        /// failure for each step that returns false. On success it blocks one second before
        /// returning, so the first command is written only after that pause.
        /// </summary>
        private void RegisterReadNotifier(ServtoothLEDevice connectedDevice)
        {
            LOGGER.Log("BluetoothLECommunicationHandler.registerReadNotifier was called");
            BluetoothGatt gatt = connectedDevice.BluetoothGatt;
            BluetoothGattService service = _helper.GetService(gatt);
            if (service == null)
                throw ServtoothException.CreateAndLogR(ServtoothFailure.DEVICE_MISSING_SERVICE);

            BluetoothGattCharacteristic txChar = service.GetCharacteristic(connectedDevice.UuidDef.TX_CHARACTERISTIC);
            if (connectedDevice.ChipVersion == ServtoothLEDevice.BtChipVersion.V_2021_12)
            {
                // special settings for this chip version -> send initial value (enable notification is done with descriptor)
                byte[] initialValue = new byte[3];
                // short.MaxValue is 32767 (0x7FFF), stored low byte first, so the array becomes
                // 0x00, 0xFF, 0x7F.
                int value = short.MaxValue;
                initialValue[0] = 0x00;
                initialValue[1] = (byte)(value & 0xFF);
                initialValue[2] = (byte)((value & 0xFF00) >> 8);

                txChar.SetValue(initialValue);
                gatt.WriteCharacteristic(txChar);
                // Blocks 200 ms after starting this write, before the descriptor write is issued.
                _helper.Sleep(200);
            }

            BluetoothGattDescriptor descriptor = txChar.GetDescriptor(connectedDevice.UuidDef.CLIENT_CHARACTERISTIC_CONFIG);
            if (!descriptor.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray()))
                throw ServtoothException.CreateAndLogR(ServtoothFailure.READ_NOTIFIER_FAILED_SV);

            if (!gatt.WriteDescriptor(descriptor))
                throw ServtoothException.CreateAndLogR(ServtoothFailure.READ_NOTIFIER_FAILED_WD);

            if (!gatt.SetCharacteristicNotification(txChar, true))
                throw ServtoothException.CreateAndLogR(ServtoothFailure.READ_NOTIFIER_FAILED_SCN);

            _registeredReadNotifier = true;
            _helper.Sleep(1000);
        }

        /// <summary>
        /// Returns the handler to idle: it clears the buffer and any unsent fragments and re-arms
        /// the write-answer phase. Cancelling the old token source drops a pending timeout
        /// continuation, and a fresh source is made for the next exchange.
        /// </summary>
        private void Reset()
        {
            LOGGER.Log("BluetoothLECommunicationHandler.reset was called");
            _finished = true;
            _firstWriteAnswer = true;
            _notifyReadCallbackWasCalled = true;
            _recievedDataBuffer = new List<byte>();
            _pendingFragments.Clear();

            if (_timeoutHandlerTokenSource != null)
                _timeoutHandlerTokenSource.Cancel();
            _timeoutHandlerTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Rejects a null or already stopped handler. Results of every later exchange go to the one
        /// registered here, and NotifyBluetoothHandler uses it without a null check.
        /// </summary>
        public void RegisterBluetoothHandler(DorraBexBluetoothHandler dorrabexBluetoothHandler)
        {
            if (dorrabexBluetoothHandler == null || dorrabexBluetoothHandler.IsStopped)
                throw ServtoothException.CreateAndLogR(ServtoothFailure.MISSING_BLUETOOTH_HANDLER);
            _dorrabexBluetoothHandler = dorrabexBluetoothHandler;
        }

        public void SendCommand(BluetoothCommand bluetoothCommand)
        {
            if (!(_connectedDevice is ServtoothLEDevice))
                throw ServtoothException.CreateAndLogR(ServtoothFailure.CANNOT_SEND_TO_FAKE);

            // Execute commands are stored so that the second phase in ReceivedData can encode
            // them.
            if (_bluetoothCommandHelper.IsExecuteCommand(bluetoothCommand))
                _currentExecuteCommand = bluetoothCommand;

            byte[] data = _bluetoothCommandHelper.GetCommandBytes(bluetoothCommand);
            SendToDevice(data);
        }

        /// <summary>
        /// On any failure the handler is reset before the exception is rethrown, and non-Servtooth
        /// exceptions are wrapped as INTERNAL.
        /// </summary>
        private void SendToDevice(byte[] data)
        {
            try
            {
                Init();
                SendToDeviceInner(data);
            }
            catch (Exception e)
            {
                Reset();
                throw e is ServtoothException serr ? serr : ServtoothException.CreateAndLogR(ServtoothFailure.INTERNAL, e.Message, e);
            }
        }

        /// <summary>
        /// Also called by ReceivedData for the second phase. It queues the fragments, writes only
        /// the first one and arms a new timeout on the current token.
        /// </summary>
        private void SendToDeviceInner(byte[] data)
        {
            LOGGER.Log("BluetoothLECommunicationHandler.sendToDeviceInner was called");
            BluetoothGatt gatt = _connectedLeDevice.BluetoothGatt;
            _finished = false;
            BluetoothGattService service;
            try
            {
                service = _helper.GetService(gatt);
            }
            catch (Exception)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.CME_BY_ACCESSING_SERVICES);
            }
            if (service == null)
                throw ServtoothException.CreateAndLogR(ServtoothFailure.DEVICE_MISSING_SERVICE);

            BluetoothGattCharacteristic writeChar = service.GetCharacteristic(_connectedLeDevice.UuidDef.RX_CHARACTERISTIC);
            if (writeChar == null)
                throw ServtoothException.CreateAndLogR(ServtoothFailure.DEVICE_MISSING_WRITE_CHAR);

            int maxDataLength = BluetoothLEHelper.MAX_FRAGMENT_LENGTH; // byte array is for up to 15 bytes
            // Full fragments are queued first, then the remainder. With a limit of 15 and 40
            // bytes, fragmentCount is 2, so bytes 0–15 and 15–30 are queued and the 10-byte tail
            // 30–40 is queued third. An exact multiple queues no empty tail, and empty data queues
            // nothing.
            int fragmentCount = data.Length / maxDataLength;
            for (int i = 0; i < fragmentCount; i++)
                _pendingFragments.Enqueue(ArrayHelper.CopyOfRange(data, maxDataLength * i, maxDataLength * (i + 1)));
            if (fragmentCount * maxDataLength < data.Length)
                _pendingFragments.Enqueue(ArrayHelper.CopyOfRange(data, fragmentCount * maxDataLength, data.Length));

            WriteDataToCharacteristic(writeChar, gatt);
            // Fires after BLUETOOTH_TIME_OUT unless the token is cancelled first. It reports
            // COMMUNICATION_TIMEOUT only if nothing has been reported for this exchange yet.
            Task.Delay(BluetoothLEHelper.BLUETOOTH_TIME_OUT, _timeoutHandlerTokenSource.Token).ContinueWith(_ => {
                if (!_notifyReadCallbackWasCalled)
                    NotifyBluetoothHandler(ServtoothFailure.COMMUNICATION_TIMEOUT);
            }, _timeoutHandlerTokenSource.Token);
        }

        /// <summary>
        /// Each successful write callback sends the next queued fragment, so fragments go out
        /// strictly one at a time. Once the queue is empty nothing more is written and the exchange
        /// waits for the answer. A failed status ends the exchange.
        /// </summary>
        public void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            if (status != GattStatus.Success)
            {
                NotifyBluetoothHandler(ServtoothFailure.SENDING_TO_DEVICE_FAILED_CALLBACK);
                return;
            }

            try
            {
                WriteDataToCharacteristic(characteristic, gatt);
            }
            catch (ServtoothException e)
            {
                NotifyBluetoothHandler(e.Failure);
            }
        }

        /// <summary>
        /// Writes at most one fragment and does nothing when the queue is empty.
        /// </summary>
        private void WriteDataToCharacteristic(BluetoothGattCharacteristic writeChar, BluetoothGatt gatt)
        {
            if (_pendingFragments.Count > 0)
            {
                if (!writeChar.SetValue(_pendingFragments.Dequeue()))
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.SENDING_TO_DEVICE_FAILED_SET);
                if (!gatt.WriteCharacteristic(writeChar))
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.SENDING_TO_DEVICE_FAILED_WRITE);
            }
        }

        public void OnCharacteristicChanged(BluetoothGattCharacteristic characteristic)
        {
            LOGGER.Log("BluetoothLECommunicationHandler.onCharacteristicChanged was called");
            // Only notifications from the TX characteristic are handled; a null value counts as
            // zero length.
            if (characteristic != null && characteristic.Uuid.Equals(_connectedLeDevice.UuidDef.TX_CHARACTERISTIC))
            {
                var newData = characteristic.GetValue();
                var newDataLength = newData?.Length ?? 0;
                // The stop signal is checked even while idle. When it is found, the method returns
                // without touching the buffer.
                if (ReceivedStopSignal(newData, newDataLength))
                {
                    _dorrabexBluetoothHandler?.StopCommunication();
                    return;
                }

                if (!_finished)
                {
                    // An error byte at the end of the first chunk of an answer ends the exchange;
                    // the same byte in later chunks is kept as data.
                    if (_recievedDataBuffer.Count == 0 && newDataLength > 0 && newData[newDataLength - 1] == BluetoothLEHelper.ERROR_BYTE_VALUE)
                    {
                        NotifyBluetoothHandler(ServtoothFailure.RECEIVED_ERROR_BYTE);
                        return;
                    }

                    foreach (byte f in newData)
                        _recievedDataBuffer.Add(f);
                    // Chunks are appended until the buffer ends with the end marker, and only then
                    // is the buffer decoded.
                    if (IsEndOfTransmission(_recievedDataBuffer))
                        ReceivedData();
                }
            }
        }

        /// <summary>
        /// Checks whether the device sent a stop signal, which aborts the running read or execute command.
        /// </summary>
        private bool ReceivedStopSignal(byte[] newData, int newDataLength)
        {
            // Devices with the original chip version are never scanned for a stop signal.
            if (_connectedLeDevice.ChipVersion == ServtoothLEDevice.BtChipVersion.V_2016_Original)
                return false;

            // Checks each position holding '#' that has at least eight bytes from there on. The
            // first such window ending with the end marker decides the result, which is true only
            // if it decodes to STOP_COMMUNICATION_COMMAND.
            if (newDataLength >= 8 && newData.Any(b => b == BluetoothLEHelper.HASH_BYTE_VALUE))
            {
                // look for an 8 byte command starting with '#' in the received data
                for (int i = 0; i + 7 < newDataLength; i++)
                {
                    if (newData[i] == BluetoothLEHelper.HASH_BYTE_VALUE)
                    {
                        List<byte> eightBytes = newData
                            .Skip(i)
                            .Take(8)
                            .ToList();
                        if (IsEndOfTransmission(eightBytes))
                        {
                            BluetoothCommand? decodedCommand = _bluetoothCommandHelper.TryDecodeCommand(eightBytes);
                            return decodedCommand == BluetoothCommand.STOP_COMMUNICATION_COMMAND;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the data ends with '*', 'E', 'T', '#', i.e. bytes 0x2A 0x45 0x54 0x23. Fewer
        /// than four bytes never match.
        /// </summary>
        private bool IsEndOfTransmission(List<byte> data)
        {
            int dataSize = data.Count;
            return dataSize >= 4 && data[dataSize - 1] == '#' && data[dataSize - 4] == '*' && data[dataSize - 3] == 'E' && data[dataSize - 2] == 'T';
        }

        /// <summary>
        /// Decodes the full answer. The first answer to a write command starts a second phase: the
        /// buffer is cleared, the payload is encoded with the current site data and time and sent
        /// with a fresh timeout. Any other answer completes the exchange.
        /// </summary>
        private void ReceivedData()
        {
            LOGGER.Log("BluetoothLECommunicationHandler.receivedData was called");
            try
            {
                BluetoothCommand command = _bluetoothCommandHelper.DecodeCommand(_recievedDataBuffer);
                if (_bluetoothCommandHelper.IsWriteCommand(command) && _firstWriteAnswer)
                {
                    ServtoothCore core = ServtoothCore.GetInstance();
                    _recievedDataBuffer = new List<byte>();
                    _firstWriteAnswer = false;

                    BluetoothCommand sendCommand;
                    if (_bluetoothCommandHelper.IsExecuteCommand(command))
                    {
                        if (_currentExecuteCommand == null)
                            throw ServtoothException.CreateAndLogR(ServtoothFailure.NO_EXECUTE_COMMAND_PRESENT);
                        sendCommand = _currentExecuteCommand.Value;
                    }
                    else
                        sendCommand = command;

                    byte[] data = BluetoothEncoder.Encode(sendCommand, core.CurrentSiteData, DateTime.Now);
                    _currentExecuteCommand = null;
                    // Cancels the first phase's timeout and makes a new source, because
                    // SendToDeviceInner arms its timeout on the current token.
                    _timeoutHandlerTokenSource.Cancel();
                    _timeoutHandlerTokenSource = new CancellationTokenSource();
                    SendToDeviceInner(data);
                }
                else
                    NotifyBluetoothHandler(null);
            }
            catch (Exception e)
            {
                // Failures go through NotifyBluetoothHandler, which also resets the handler.
                ServtoothFailure failure = e is ServtoothException serr ? serr.Failure : ServtoothFailure.INTERNAL;
                NotifyBluetoothHandler(failure);
                LOGGER.Log(e);
            }
        }


        /// <summary>
        /// The single exit point of an exchange. The lock makes the check-and-set of the flag
        /// atomic, so whichever of the timeout, a write callback or a notification arrives first
        /// reports, and all later calls return early.
        /// </summary>
        private void NotifyBluetoothHandler(ServtoothFailure? failure)
        {
            LOGGER.Log("BluetoothLECommunicationHandler.notifyReadCallback was called");
            LOGGER.LogVar("BluetoothLECommunicationHandler.failure", failure);
            LOGGER.LogVar("BluetoothLECommunicationHandler.notifyReadCallbackWasCalled", _notifyReadCallbackWasCalled);
            lock (_syncLock)
            {
                if (_notifyReadCallbackWasCalled)
                    return;
                _notifyReadCallbackWasCalled = true;
            }

            if (!failure.HasValue)
            {
                // A success call while fragments are still queued means the answer arrived before
                // all data was sent.
                if (_pendingFragments.Count > 0)
                    failure = ServtoothFailure.DID_NOT_SEND_COMPLETE_DATA;
                else
                {
                    try
                    {
                        // on every exception in this block failure is set
                        BluetoothCommand receivedCommand = _bluetoothCommandHelper.DecodeCommand(_recievedDataBuffer);
                        // Write answers go to WriteHasFinished; all others go to ReadHasFinished
                        // together with the raw buffer.
                        if (_bluetoothCommandHelper.IsWriteCommand(receivedCommand))
                            _dorrabexBluetoothHandler.WriteHasFinished(receivedCommand);
                        else
                            _dorrabexBluetoothHandler.ReadHasFinished(_recievedDataBuffer, receivedCommand);
                    }
                    catch (Exception e)
                    {
                        failure = e is ServtoothException serr ? serr.Failure : ServtoothFailure.INTERNAL;
                    }
                }
            }

            if (failure.HasValue)
            {
                if (SynelixLogger.R.Activated)
                    SynelixLogger.R.LogR((uint)failure.Value, "<no error text for failure>");
                _dorrabexBluetoothHandler.CommunicationHasFailed(failure);
            }

            // Runs after both success and failure, so the next SendCommand can pass Init.
            Reset();
        }

        /// <summary>
        /// Cancels any pending timeout and releases the token source, ignoring exceptions from
        /// either step.
        /// </summary>
        public void Dispose()
        {
            if (_timeoutHandlerTokenSource != null)
            {
                try
                {
                    _timeoutHandlerTokenSource.Cancel();
                    _timeoutHandlerTokenSource.Dispose();
                }
                catch (Exception)
                {
                }
                _timeoutHandlerTokenSource = null;
            }
        }
    }
}
