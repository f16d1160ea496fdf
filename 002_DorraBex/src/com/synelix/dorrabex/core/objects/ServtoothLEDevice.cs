/*
 * Wraps an Android BluetoothDevice as a ServtoothDevice and keeps its GATT connection and chip
 * version. Until ChipVersion is assigned, it holds the enum default V_2016_Original, so UuidDef
 * returns entry 0.
 */
using Android.Bluetooth;
using Android.OS;
using com.synelix.dorrabex.core.bluetooth.internals;
using DorraBex.objects;

namespace com.synelix.dorrabex.core.objects
{
  public class ServtoothLEDevice : ServtoothDevice
  {
    internal enum BtChipVersion
    {
      V_2016_Original,
      V_2021_12
    }

    private BluetoothDevice _bluetoothDevice;

    private BluetoothGatt _bluetoothGatt;

    private BtChipVersion _chipVersion;

    internal BluetoothDevice BluetoothDevice
    {
      get
      {
        return _bluetoothDevice;
      }
      set
      {
        _bluetoothDevice = value;
      }
    }

    internal BluetoothGatt BluetoothGatt
    {
      get
      {
        return _bluetoothGatt;
      }
      set
      {
        _bluetoothGatt = value;
      }
    }

    internal BtChipVersion ChipVersion
    {
      get
      {
        return _chipVersion;
      }
      set
      {
        _chipVersion = value;
      }
    }

    internal BluetoothLEHelper.UUIDDef UuidDef
    {
      get
      {
        // Only V_2016_Original maps to entry 0; V_2021_12 and any other value fall through to
        // entry 1.
        if (_chipVersion == BtChipVersion.V_2016_Original)
        {
          return BluetoothLEHelper.UUIDDefs[0];
        }
        return BluetoothLEHelper.UUIDDefs[1];
      }
    }

    internal override bool IsFakeDevice => false;

    internal ServtoothLEDevice(BluetoothDevice bluetoothDevice)
    {
      _bluetoothDevice = bluetoothDevice;
      base.Name = bluetoothDevice.Name;
      // The base Uuid holds the device's hardware address, not a service UUID.
      base.Uuid = bluetoothDevice.Address;
    }
  }
}
