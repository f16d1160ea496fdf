/*
 * a mutable holder for one set of internal test values: raw bytes as text, a row of on/off flags,
 * and integer readings for battery, pump currents and temperatures, pressure and the four-twenty
 * value. Every property is a plain get/set over its field with no checks or conversion. SiteData
 * carries one instance, and SiteData.Clone shares that instance rather than copying it.
 */
#pragma warning disable IDE0079
#pragma warning disable IDE0060
#pragma warning disable IDE1006

using QualeVel.Internals;
using QualeVel;

namespace DorraBex.objects
{
    internal class InternalTestData : ServtoothObject
    {
        /// <summary>
        /// RawBytes stays null until set; the numbers start at 0 and the flags at false.
        /// </summary>
        private string? _rawBytes;

        /// <summary>
        /// the LevelOneActive to LevelFourActive properties read and write these _float fields, so
        /// a search for only one of the two names finds only half of the uses.
        /// </summary>
        private bool _floatOneActive;

        private bool _floatTwoActive;

        private bool _floatThreeActive;

        private bool _floatFourActive;

        private bool _spinActive;

        private bool _remoteLockActive;

        private bool _regulatorOneActive;

        private bool _regulatorTwoActive;

        private bool _powerFailActive;

        private int _batteryVoltage;

        private int _currentPumpOne;

        private int _currentPumpTwo;

        /// <summary>
        /// pressure alone is held as a long; the other readings are int, so copying it into one of
        /// them needs a cast.
        /// </summary>
        private long _pressureValue;

        private int _fourTwentyMaValue;

        private int _tempPumpOne;

        private int _tempPumpTwo;

        private bool _pumpOneActive;

        private bool _pumpOneMalfunctioning;

        private bool _pumpTwoActive;

        private bool _pumpTwoMalfunctioning;

        private bool _compressorOrSecondaryAlarmActive;

        private bool _alarmActive;

        private bool _piezoActive;

        private bool _bluetoothActive;

        /// <summary>
        /// the setters are public, but the class is internal, so only code in this assembly can
        /// build or change an instance.
        /// </summary>
        public string? RawBytes { get => _rawBytes; set => _rawBytes = value; }

        public bool LevelOneActive { get => _floatOneActive; set => _floatOneActive = value; }

        public bool LevelTwoActive { get => _floatTwoActive; set => _floatTwoActive = value; }

        public bool LevelThreeActive { get => _floatThreeActive; set => _floatThreeActive = value; }

        public bool LevelFourActive { get => _floatFourActive; set => _floatFourActive = value; }

        public bool SpinActive { get => _spinActive; set => _spinActive = value; }

        public bool RemoteLockActive { get => _remoteLockActive; set => _remoteLockActive = value; }

        public bool RegulatorOneActive { get => _regulatorOneActive; set => _regulatorOneActive = value; }

        public bool RegulatorTwoActive { get => _regulatorTwoActive; set => _regulatorTwoActive = value; }

        public bool PowerFailActive { get => _powerFailActive; set => _powerFailActive = value; }

        public int BatteryVoltage { get => _batteryVoltage; set => _batteryVoltage = value; }

        public int CurrentPumpOne { get => _currentPumpOne; set => _currentPumpOne = value; }

        public int CurrentPumpTwo { get => _currentPumpTwo; set => _currentPumpTwo = value; }

        public long PressureValue { get => _pressureValue; set => _pressureValue = value; }

        public int FourTwentyMaValue { get => _fourTwentyMaValue; set => _fourTwentyMaValue = value; }

        public int TempPumpOne { get => _tempPumpOne; set => _tempPumpOne = value; }

        public int TempPumpTwo { get => _tempPumpTwo; set => _tempPumpTwo = value; }

        public bool PumpOneActive { get => _pumpOneActive; set => _pumpOneActive = value; }

        public bool PumpOneMalfunctioning { get => _pumpOneMalfunctioning; set => _pumpOneMalfunctioning = value; }

        public bool PumpTwoActive { get => _pumpTwoActive; set => _pumpTwoActive = value; }

        public bool PumpTwoMalfunctioning { get => _pumpTwoMalfunctioning; set => _pumpTwoMalfunctioning = value; }

        public bool CompressorOrSecondaryAlarmActive { get => _compressorOrSecondaryAlarmActive; set => _compressorOrSecondaryAlarmActive = value; }

        public bool AlarmActive { get => _alarmActive; set => _alarmActive = value; }

        public bool PiezoActive { get => _piezoActive; set => _piezoActive = value; }

        public bool BluetoothActive { get => _bluetoothActive; set => _bluetoothActive = value; }
    }
}
