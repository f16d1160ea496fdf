// Stand-in for the Android host: Android.Bluetooth with an adapter that is on and a radio that reaches no unit.
using System.Collections.Generic;
using Android.Bluetooth.LE;
using Android.Content;
using Android.StandIn;
using Java.Util;

namespace Android.Bluetooth
{
    public sealed partial class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();
    }

    public sealed partial class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";

        internal BluetoothAdapter()
        {
        }

        /// <summary>
        /// This is always true here. The real adapter reports whether Bluetooth is currently on.
        /// </summary>
        public bool IsEnabled => true;
        public BluetoothLeScanner BluetoothLeScanner { get; } = new BluetoothLeScanner();

        /// <summary>
        /// Both overloads report a started scan, but no device ever reaches the callback.
        /// </summary>
        public bool StartLeScan(ILeScanCallback callback) => true;
        public bool StartLeScan(UUID[] serviceUuids, ILeScanCallback callback) => true;

        public void StopLeScan(ILeScanCallback callback)
        {
        }

        public partial interface ILeScanCallback : Android.Runtime.IJavaObject
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }
    }

    public sealed partial class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";

        internal BluetoothDevice(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }
        public string Name { get; }

        /// <summary>
        /// This is always false, as if bonding could not start. The real call returns true once
        /// bonding begins.
        /// </summary>
        public bool CreateBond() => false;

        // the unit is out of reach: the callback hears of a failed connection (posted, as Android reports it)
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt();
            Host.Post(() => callback.OnConnectionStateChange(gatt, (GattStatus)133, ProfileState.Disconnected));
            return gatt;
        }
    }

    public sealed partial class BluetoothGatt : Java.Lang.Object
    {
        internal BluetoothGatt()
        {
        }

        public IList<BluetoothGattService> Services { get; } = new List<BluetoothGattService>();

        public BluetoothGattService GetService(UUID uuid) => null;
        /// <summary>
        /// These requests all return false at once, as the real methods do when an operation cannot
        /// be started. No callback follows.
        /// </summary>
        public bool Connect() => false;
        public bool DiscoverServices() => false;
        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic) => false;
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic) => false;
        public bool WriteDescriptor(BluetoothGattDescriptor descriptor) => false;
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) => false;

        public void Disconnect()
        {
        }

        public void Close()
        {
        }
    }

    public abstract partial class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
        }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
        }

        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
        }

        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }

        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
        }
    }

    public sealed partial class BluetoothGattService : Java.Lang.Object
    {
        private BluetoothGattService()
        {
        }

        public UUID Uuid { get; }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => null;
    }

    public sealed partial class BluetoothGattCharacteristic : Java.Lang.Object
    {
        private byte[] _value;

        private BluetoothGattCharacteristic()
        {
        }

        public UUID Uuid { get; }

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value;
            return true;
        }

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => null;
    }

    public sealed partial class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static readonly IList<byte> EnableNotificationValue = new byte[] { 0x01, 0x00 };

        private byte[] _value;

        private BluetoothGattDescriptor()
        {
        }

        public bool SetValue(byte[] value)
        {
            _value = value;
            return true;
        }
    }

    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12,
    }

    public enum GattStatus
    {
        Success = 0,
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connected = 2,
    }
}
