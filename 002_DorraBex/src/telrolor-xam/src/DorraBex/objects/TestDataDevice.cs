using System.Collections.Generic;
using QualeVel.Internals;
using DorraBex.enums;
using DorraBex.helper;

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

        internal List<byte> GetData(BluetoothCommand command, BluetoothCommandHelper bluetoothCommandHelper)
        {
            return new List<byte>();
        }
    }
}
