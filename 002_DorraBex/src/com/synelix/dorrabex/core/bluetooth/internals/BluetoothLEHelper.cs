/*
 * Shared Bluetooth LE support: timing and byte constants, the two known service definitions, an
 * availability check and GATT service lookup. CheckBluetooth throws a ServtoothException for the
 * first unmet requirement. GetBluetoothManager fetches the system Bluetooth service, and both
 * CheckBluetooth and the search handler reach the adapter through it. GetService and
 * GetRelevantServiceUUIDs both draw on UUIDDefs, so a device is recognized only when it offers one
 * of those two service UUIDs. Sleep wraps a Java thread sleep and reports an interruption through
 * its return value instead of an exception.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Java.Util;

using DorraBex.enums;
using DorraBex.objects;

using static Android.Bluetooth.LE.ScanMode;

namespace com.synelix.dorrabex.core.bluetooth.internals
{
    class BluetoothLEHelper
    {
        internal const int BLUETOOTH_TIME_OUT = 10 * 1000;
        /// <summary>
        /// BluetoothLESearchHandler posts StopScan with this delay, so each scan ends 3 * 1000 =
        /// 3000 ms after it starts unless it is stopped earlier.
        /// </summary>
        internal const long SEARCH_TIME_OUT = 3 * 1000;

        internal const byte ERROR_BYTE_VALUE  = (byte)170; // hex 0xaa
        internal const byte ASTERISK_BYTE_VALUE = (byte)42; // hex 0x2a
        internal const byte LETTER_E_BYTE_VALUE = (byte)69; // hex 0x45
        internal const byte LETTER_T_BYTE_VALUE = (byte)84; // hex 0x54
        internal const byte HASH_BYTE_VALUE = (byte)35; // hex 0x23

        internal const int  MAX_FRAGMENT_LENGTH = 15;

        /// <summary>
        /// A single descriptor UUID instance shared by both entries in UUIDDefs.
        /// </summary>
        private static readonly UUID CLIENT_CHARACTERISTIC_CONFIG = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// this structure contains all services along with their characteristics
        ///     used by the different TELROLOR device plattforms (apps)
        /// </summary>
        internal static readonly UUIDDef[] UUIDDefs = new UUIDDef[] {
            new UUIDDef(( Service: UUID.FromString("175f8f23-a570-49bd-9627-815a6a27de2a")
                        , Rx: UUID.FromString("1cce1ea8-bd34-4813-a00a-c76e028fadcb")
                        , Tx: UUID.FromString("cacc07ff-ffff-4c48-8fae-a9ef71b75e26")
                        , Mode: UUID.FromString("20b9794f-da1a-4d14-8014-a0fb9cefb2f7")
                        , ClientCharacteristicConfig: CLIENT_CHARACTERISTIC_CONFIG
                       )
                      ),
            new UUIDDef(( Service: UUID.FromString("331a36f5-2459-45ea-9d95-6142f0c4b307")
                        , Rx: UUID.FromString("a9da6040-0823-4995-94ec-9ce41ca28833")
                        , Tx: UUID.FromString("a73e9a10-628f-4494-a099-12efaf72258f")
                        , Mode: UUID.FromString("75a9f022-af03-4e41-b4bc-9de90a47d50b")
                        , ClientCharacteristicConfig: CLIENT_CHARACTERISTIC_CONFIG
                        )
                      )
        };

        /// <summary>
        /// Immutable holder of one service UUID, its RX, TX and mode characteristics, and the
        /// client config descriptor. All fields are readonly and set once in the constructor.
        /// </summary>
        internal class UUIDDef
        {
            internal readonly UUID SERVICE;
            internal readonly UUID RX_CHARACTERISTIC;
            internal readonly UUID TX_CHARACTERISTIC;
            internal readonly UUID MODE_CHARACTERISTIC;
            internal readonly UUID CLIENT_CHARACTERISTIC_CONFIG;

            /// <summary>
            /// Taking a named tuple labels each UUID at the call site. The tuple items are copied
            /// one to one into the readonly fields.
            /// </summary>
            internal UUIDDef((UUID Service, UUID Rx, UUID Tx, UUID Mode, UUID ClientCharacteristicConfig) uuidDef)
            {
                SERVICE = uuidDef.Service;
                RX_CHARACTERISTIC = uuidDef.Rx;
                TX_CHARACTERISTIC = uuidDef.Tx;
                MODE_CHARACTERISTIC = uuidDef.Mode;
                CLIENT_CHARACTERISTIC_CONFIG = uuidDef.ClientCharacteristicConfig;
            }
        }

        /// <summary>
        /// throws an exception if there is a reason why a BTLE cannot be used.
        /// </summary>
        /// <param name="c">the context to ask for the BTLE</param>
        /// <exception cref="ServtoothException">if you shouldn't connect at the moment</exception>
        public void CheckBluetooth(Context c)
        {
            // The adapter null check must run before IsEnabled is read below. Otherwise a device
            // without an adapter would fail with a null reference instead of
            // BLUETOOTH_NOT_SUPPORTED. Only the first failing check is reported, so a device
            // lacking LE support with Bluetooth off gets LE_NOT_SUPPORTED.
            BluetoothAdapter btAdapter = GetBluetoothManager(c).Adapter;
            PackageManager pm = c.PackageManager;

            // throw if adapter is null
            if (btAdapter == null)
            {
                throw ServtoothException.Create(ServtoothFailure.BLUETOOTH_NOT_SUPPORTED);
            }
            // throw if LE is not supported
            if (!pm.HasSystemFeature(PackageManager.FeatureBluetoothLe))
            {
                throw ServtoothException.Create(ServtoothFailure.LE_NOT_SUPPORTED);
            }
            // throw if bt is disabled
            if (!btAdapter.IsEnabled)
            {
                throw ServtoothException.Create(ServtoothFailure.BLUETOOTH_DEACTIVATED);
            }
        } // EoM CheckBluetooth

        /// <summary>
        /// Casts the system Bluetooth service object. Every adapter lookup in this helper and in
        /// the search handler goes through here.
        /// </summary>
        public BluetoothManager GetBluetoothManager(Context c)
        {
            return (BluetoothManager)c.GetSystemService(Context.BluetoothService);
        } // EoM GetBluetoothManager

        /// <summary>
        /// Returns null when gatt is null, its service list is null, or no service matches either
        /// definition.
        /// </summary>
        public BluetoothGattService GetService(BluetoothGatt gatt)
        {
            BluetoothGattService retService = null;
            if (gatt != null)
            {
                IList<BluetoothGattService> gattServices = gatt.Services;
    
                if (gattServices != null) {
                    int numOfGattServices = gattServices.Count;
                    // The loop stops at the first service in the GATT's own list that matches
                    // either definition. If a device offers both, the order of gatt.Services
                    // decides which one is returned, not the order of the two checks below.
                    for (int i = 0; i < numOfGattServices; i++)
                    {
                        BluetoothGattService service = gattServices[i];
                        if (service.Uuid.Equals( UUIDDefs[1].SERVICE ) ) {
                            retService = service;
                            break;
                        } else if (service.Uuid.Equals( UUIDDefs[0].SERVICE ) ) {
                            retService = service;
                            break;
                        }
                    }
                }
            }
            return retService;
        } // EoM GetService

        /// <summary>
        /// Lists the second definition's service before the first. Both the old and the new scan
        /// APIs use this as their UUID filter.
        /// </summary>
        internal UUID[] GetRelevantServiceUUIDs() {
            return new UUID[] {UUIDDefs[1].SERVICE, UUIDDefs[0].SERVICE};
        } // EoM GetRelevantServiceUUIDs

        /// <summary>
        /// Blocks the calling thread. Returns true after the full wait, or false if the thread was
        /// interrupted; the interruption is swallowed rather than rethrown.
        /// </summary>
        internal bool Sleep(long millis)
        {
            bool ret = true;
            try
            {
                Java.Lang.Thread.Sleep(millis);
            }
            catch (Java.Lang.InterruptedException)
            {
                ret = false;
            }
            return ret;
        } // EoM Sleep

    } // EoC BluetoothLEHelper
} // EoN com.synelix.dorrabex.core.bluetooth.internals
