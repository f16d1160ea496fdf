/*
 * a named snapshot of a site taken at local time: Create copies the Bluetooth name, password and
 * both version numbers from a SiteData and clones its DataSet and RealTimeData.
 */
using QualeVel;
using QualeVel.Internals;
using System;

namespace DorraBex.objects
{
    public class HistoricData : SiteData
    {
        private DateTime _savedOn;

        private string _name;

        public DateTime SavedOn { get => _savedOn; set => _savedOn = value; }

        public string Name { get => _name; set => _name = value; }

        internal HistoricData() : base()
        {

        }

        internal static HistoricData Create(string name, SiteData toBeSaved)
        {
            // Id, InternalTestData and LastUpdate are not copied, and the clones throw if the
            // source's DataSet or RealTimeData is null.
            return new HistoricData()
            {
                Name = name,
                SavedOn = DateTime.Now,

                BluetoothName = toBeSaved.BluetoothName,
                Password = toBeSaved.Password,
                VersionPCMHardware = toBeSaved.VersionPCMHardware,
                VersionPCMSoftware = toBeSaved.VersionPCMSoftware,

                DataSet = toBeSaved.DataSet!.Clone(),
                RealTimeData = toBeSaved.RealTimeData!.Clone(),
            };
        }
    }
}
