/*
 * Contract for sending one BluetoothCommand and registering a DorraBexBluetoothHandler instance.
 */
using DorraBex.enums;

namespace DorraBex.bluetooth
{
    interface IHOMAppLECommunicationHandler
    {
        void SendCommand ( BluetoothCommand bluetoothCommand );
        void RegisterBluetoothHandler ( DorraBexBluetoothHandler dorrabexBluetoothHandler );
    }
}
