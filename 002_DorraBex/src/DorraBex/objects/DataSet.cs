/*
 * Holds one complete device configuration record: pump layout, measuring and float setup,
 * switching levels, timings, relay contacts, protection and maintenance options, plus a name and
 * description. Every setting is a plain get/set property over a private field, and the field's
 * initializer supplies the default that a new record starts with. Clone produces a separate record
 * with the same settings. CloneWithIdentity also carries over the Id inherited from
 * ServtoothObject, so the two copies differ only in whether the Id travels with them.
 */
using DorraBex.enums;

namespace DorraBex.objects
{
    public class DataSet : ServtoothObject
    {
        /// <summary>
        /// These are format version numbers; a new record starts at CURRENT_DEFAULT_VERSION, which
        /// is V2, unless DataSetVersion is set afterwards.
        /// </summary>
        internal const int V1 = 1;
        internal const int V2 = 2;

        internal const int CURRENT_DEFAULT_VERSION = V2;

        /// <summary>
        /// The name is empty by default, so a freshly constructed record counts as custom until it
        /// is given a name.
        /// </summary>
        private string _dataSetName = "";
        internal string DataSetName { set => _dataSetName = value; get => _dataSetName; }

        /// <summary>
        /// The constructor is internal, so instances are created inside this assembly, as Clone
        /// does with an object initializer.
        /// </summary>
        internal DataSet()
        {
        }

        /// <summary>
        /// OnlineDataSet is only stored and copied here; nothing in this class reads it.
        /// </summary>
        private bool _onlineDataSet;
        internal bool OnlineDataSet { set => _onlineDataSet = value; get => _onlineDataSet; }

        private int _dataSetVersion = CURRENT_DEFAULT_VERSION;
        internal int DataSetVersion { set => _dataSetVersion = value; get => _dataSetVersion; }

        /// <summary>
        /// Only a few defaults differ from the type's zero value: single pump, FLOAT measuring,
        /// float type ONE, and NC for both relays. All other numbers, flags and enums start at 0,
        /// false or the enum's zero value.
        /// </summary>
        private bool _singlePump = true;
        internal bool SinglePump { set => _singlePump = value; get => _singlePump; }

        private MeasuringSystem _measuringSystem = MeasuringSystem.FLOAT;
        internal MeasuringSystem MeasuringSystem { set => _measuringSystem = value; get => _measuringSystem; }

        private bool _engineProtection;
        internal bool EngineProtection { set => _engineProtection = value; get => _engineProtection; }

        private bool _atexMode;
        internal bool AtexMode { set => _atexMode = value; get => _atexMode; }

        private bool _peakLoad;
        internal bool PeakLoad { set => _peakLoad = value; get => _peakLoad; }

        private SwitchOver _switchOver;
        internal SwitchOver SwitchOver { set => _switchOver = value; get => _switchOver; }

        /// <summary>
        /// Numeric settings accept any int; this class enforces no range, unit or ordering between
        /// them, for example between OnLevelBase and OffLevelBase.
        /// </summary>
        private int _measuringRange;
        internal int MeasuringRange { set => _measuringRange = value; get => _measuringRange; }


        private FloatType _floatType = FloatType.ONE;
        internal FloatType FloatType { set => _floatType = value; get => _floatType; }

        private int _nominalCurrentOne;
        internal int NominalCurrentOne { set => _nominalCurrentOne = value; get => _nominalCurrentOne; }

        private int _nominalCurrentTwo;
        internal int NominalCurrentTwo { set => _nominalCurrentTwo = value; get => _nominalCurrentTwo; }

        private int _offLevelBase;
        internal int OffLevelBase { set => _offLevelBase = value; get => _offLevelBase; }

        private int _onLevelBase;
        internal int OnLevelBase { set => _onLevelBase = value; get => _onLevelBase; }

        private int _offLevelPeak;
        internal int OffLevelPeak { set => _offLevelPeak = value; get => _offLevelPeak; }

        private int _onLevelPeak;
        internal int OnLevelPeak { set => _onLevelPeak = value; get => _onLevelPeak; }

        private int _alarmLevel;
        internal int AlarmLevel { set => _alarmLevel = value; get => _alarmLevel; }

        private int _stoppingTime;
        internal int StoppingTime { set => _stoppingTime = value; get => _stoppingTime; }

        private int _maxOnTime;
        internal int MaxOnTime { set => _maxOnTime = value; get => _maxOnTime; }

        private int _startDelay;
        internal int StartDelay { set => _startDelay = value; get => _startDelay; }

        private int _alarmDelay;
        internal int AlarmDelay { set => _alarmDelay = value; get => _alarmDelay; }

        private int _forcedStartInterval;
        internal int ForcedStartInterval { set => _forcedStartInterval = value; get => _forcedStartInterval; }

        private int _forcedStartDuration;
        internal int ForcedStartDuration { set => _forcedStartDuration = value; get => _forcedStartDuration; }

        private bool _hasCompressor;
        internal bool HasCompressor { set => _hasCompressor = value; get => _hasCompressor; }

        private AlarmHandling _alarmHandling;
        internal AlarmHandling AlarmHandling { set => _alarmHandling = value; get => _alarmHandling; }

        /// <summary>
        /// Both relays default to NC independently, so changing one leaves the other unchanged.
        /// </summary>
        private RelayType _relayPumpOne = RelayType.NC;
        internal RelayType RelayPumpOne { set => _relayPumpOne = value; get => _relayPumpOne; }

        private RelayType _relayPumpTwo = RelayType.NC;
        internal RelayType RelayPumpTwo { set => _relayPumpTwo = value; get => _relayPumpTwo; }

        private bool _maintenanceSignal;
        internal bool MaintenanceSignal { set => _maintenanceSignal = value; get => _maintenanceSignal; }

        private int _maintenanceInterval;
        internal int MaintenanceInterval { set => _maintenanceInterval = value; get => _maintenanceInterval; }

        private bool _externalEngineProtection;
        internal bool ExternalEngineProtection { set => _externalEngineProtection = value; get => _externalEngineProtection; }

        private bool _dryRunningProtection;
        internal bool DryRunningProtection { set => _dryRunningProtection = value; get => _dryRunningProtection; }

        /// <summary>
        /// The protection flags are stored independently; nothing here links them, so StopOnLeakage
        /// can be true while LeakageMonitoring is false.
        /// </summary>
        private bool _leakageMonitoring;
        internal bool LeakageMonitoring { set => _leakageMonitoring = value; get => _leakageMonitoring; }

        private bool _stopOnLeakage;
        internal bool StopOnLeakage { set => _stopOnLeakage = value; get => _stopOnLeakage; }

        private Outlet230Volt _outlet230Volt;
        internal Outlet230Volt Outlet230Volt { set => _outlet230Volt = value; get => _outlet230Volt; }


        /// <summary>
        /// The description defaults to empty; Clone copies it, but it plays no part in
        /// IsCustomDataSet.
        /// </summary>
        private string _dataSetDescription = "";
        internal string DataSetDescription { set => _dataSetDescription = value; get => _dataSetDescription; }

        /// <summary>
        /// Returns true when DataSetName is null, empty or only whitespace; for example "" or "  "
        /// counts as custom, while "Pump A" does not.
        /// </summary>
        internal bool IsCustomDataSet()
        {
            return string.IsNullOrWhiteSpace(DataSetName);
        }



        /// <summary>
        /// Builds on Clone and then also copies Id, giving a copy that carries the same identity as
        /// this record.
        /// </summary>
        internal DataSet CloneWithIdentity()
        {
            DataSet copiedDataSet = Clone();
            copiedDataSet.DataSetName = DataSetName;
            copiedDataSet.Id = Id;
            return copiedDataSet;
        }

        internal DataSet Clone()
        {
            // Copies each setting in this initializer, including DataSetName but not Id. A
            // property added to the class must be added here as well, or copies fall back to its
            // default. _nominalCurrentTwo is assigned through its field instead of the property,
            // which has the same effect because the setter only stores the value.
            return new DataSet()
            {
                DataSetVersion = DataSetVersion,
                AlarmDelay = AlarmDelay,
                AlarmHandling = AlarmHandling,
                AlarmLevel = AlarmLevel,
                AtexMode = AtexMode,
                HasCompressor = HasCompressor,
                DataSetName = DataSetName,
                EngineProtection = EngineProtection,
                FloatType = FloatType,
                ForcedStartDuration = ForcedStartDuration,
                ForcedStartInterval = ForcedStartInterval,
                MaxOnTime = MaxOnTime,
                MeasuringRange = MeasuringRange,
                MeasuringSystem = MeasuringSystem,
                NominalCurrentOne = NominalCurrentOne,
                _nominalCurrentTwo = _nominalCurrentTwo,
                OffLevelBase = OffLevelBase,
                OffLevelPeak = OffLevelPeak,
                OnLevelBase = OnLevelBase,
                OnLevelPeak = OnLevelPeak,
                OnlineDataSet = OnlineDataSet,
                PeakLoad = PeakLoad,
                RelayPumpOne = RelayPumpOne,
                RelayPumpTwo = RelayPumpTwo,
                SinglePump = SinglePump,
                StartDelay = StartDelay,
                StoppingTime = StoppingTime,
                SwitchOver = SwitchOver,
                MaintenanceInterval = MaintenanceInterval,
                MaintenanceSignal = MaintenanceSignal,
                ExternalEngineProtection = ExternalEngineProtection,
                DryRunningProtection = DryRunningProtection,
                LeakageMonitoring = LeakageMonitoring,
                StopOnLeakage = StopOnLeakage,
                Outlet230Volt = Outlet230Volt,
                DataSetDescription = DataSetDescription
            };
        }

    }
}
