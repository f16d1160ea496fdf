using System;
using System.Collections.Generic;
using QualeVel.Internals;
using DorraBex.bluetooth;
using DorraBex.enums;
using DorraBex.helper;
using com.synelix.dorrabex.core.bluetooth.internals;

namespace DorraBex.objects
{
    public class TestDataDevice : ServtoothDevice
    {
        private readonly SiteData _testData;

        internal override bool IsFakeDevice => true;

        internal TestDataDevice(SiteData testData)
        {
            _testData = testData;
        }

        // the answer of the unit to a command (base info: the command echo and two bytes), or the error byte if it cannot give one
        internal List<byte> GetData(BluetoothCommand command, BluetoothCommandHelper bluetoothCommandHelper)
        {
            try
            {
                // The answer starts as the command bytes plus two zero bytes, which the encoder
                // fills from the site data. Any failure gives the single error byte instead of an
                // exception.
                List<byte> answer = new List<byte>(bluetoothCommandHelper.GetCommandBytes(command)) { 0x00, 0x00 };
                return BluetoothEncoder.EncodeAnswer(answer, command, _testData);
            }
            catch (Exception)
            {
                return new List<byte> { BluetoothLEHelper.ERROR_BYTE_VALUE };
            }
        }

        // the unit takes the data of a write command and answers again, or rejects it with the error byte
        internal List<byte> SetData(BluetoothCommand command, byte[] data, BluetoothCommandHelper bluetoothCommandHelper)
        {
            try
            {
                // Decoding writes into the site data itself, so later reads see the new values;
                // the device name follows a written Bluetooth name.
                BluetoothDecoder.DecodeWrite(new List<byte>(data), command, _testData);
                Name = _testData.BluetoothName;
            }
            catch (Exception)
            {
                return new List<byte> { BluetoothLEHelper.ERROR_BYTE_VALUE };
            }

            // After a successful write the unit answers as it would to a read of the same command.
            return GetData(command, bluetoothCommandHelper);
        }
    }
}
