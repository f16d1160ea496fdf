/*
 * one site's state: its DataSet, RealTimeData, optional internal test data, Bluetooth name and
 * password, the controller clock, and version numbers. The parameterless constructor leaves
 * DataSet and RealTimeData null, while the DataSet constructor fills both. CheckIntegrity reports
 * whether both are present, and Clone needs them.
 */
using System;
using QualeVel.Internals;
using DorraBex.helper;
using DorraBex.enums;
using Java.Util;

namespace DorraBex.objects
{
    public class SiteData : ServtoothObject
    {
        /// <summary>
        /// IsProt2Capable compares the software version with this value: 511 gives false, and 512
        /// or more gives true; the hardware version is not checked.
        /// </summary>
        internal const int MIN_PROT_2_CAPABLE_VERSION = 512;

        private DataSet? _dataSet;

        private RealTimeData? _realTimeData;

        private InternalTestData? _internalTestData;

        private string? _bluetoothName;

        private string? _password;

        private DateTime _currentTimeOfPumpControl;

        private DateTime _lastUpdate;

        private int _versionPCMHardware;

        private int _versionPCMSoftware;

        internal DataSet? DataSet { get => _dataSet; set => _dataSet = value; }

        internal RealTimeData? RealTimeData { get => _realTimeData; set => _realTimeData = value; }

        internal InternalTestData? InternalTestData { get => _internalTestData; set => _internalTestData = value; }

        internal string? BluetoothName { get => _bluetoothName; set => _bluetoothName = value; }

        internal string? Password { get => _password; set => _password = value; }

        internal DateTime CurrentTimeOfPumpControl { get => _currentTimeOfPumpControl; set => _currentTimeOfPumpControl = value; }

        internal DateTime LastUpdate { get => _lastUpdate; set => _lastUpdate = value; }

        internal int VersionPCMHardware { get => _versionPCMHardware; set => _versionPCMHardware = value; }

        internal int VersionPCMSoftware { get => _versionPCMSoftware; set => _versionPCMSoftware = value; }

        internal bool IsProt2Capable { get => _versionPCMSoftware >= MIN_PROT_2_CAPABLE_VERSION; }

        internal SiteData() : base()
        {
            // the clock starts at local now. The DataSet constructor also sets LastUpdate, while
            // this one leaves it at DateTime.MinValue.
            _currentTimeOfPumpControl = DateTime.Now;
        }

        internal SiteData(DataSet dataSet) : this()
        {
            _dataSet = dataSet;
            _realTimeData = new RealTimeData();
            _lastUpdate = DateTime.Now;
            _currentTimeOfPumpControl = DateTime.Now;
        }

        internal bool CheckIntegrity()
        {
            return this._dataSet != null && this._realTimeData != null;
        }

        internal SiteData Clone()
        {
            // both Clone calls throw if DataSet or RealTimeData is null, so check CheckIntegrity
            // first. InternalTestData is shared by reference, and Id is not copied.
            return new SiteData()
            {
                DataSet = _dataSet!.Clone(),
                RealTimeData = _realTimeData!.Clone(),
                InternalTestData = _internalTestData,

                BluetoothName = _bluetoothName,
                Password = _password,

                CurrentTimeOfPumpControl = new DateTime(_currentTimeOfPumpControl.Ticks),
                LastUpdate = new DateTime(_lastUpdate.Ticks),

                VersionPCMHardware = _versionPCMHardware,
                VersionPCMSoftware = _versionPCMSoftware
            };
        }
    }
}
