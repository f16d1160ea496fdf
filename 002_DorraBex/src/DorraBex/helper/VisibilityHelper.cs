/*
 * Turns a unit's data set, and optionally its site readout, into yes/no flags for each field the
 * pages can show. Nothing is cached: the properties read the fields again on each call, so a flag
 * follows any later change to the data set. The field flags are built from a few base checks
 * (Version2, the measuring system checks, the single or double pump check and PeakLoadActive),
 * combined with the data set's own switches. The two flags that need firmware numbers or live
 * readings are false when the helper was built from a data set alone.
 */
using DorraBex.enums;
using DorraBex.objects;

namespace DorraBex.helper
{
    /// <summary>
    /// Says which fields a unit of the given data set has; the rules follow DataSetHelper.CleanUp and ValidationHelper
    /// (what a data set of that kind cannot hold is not shown).
    /// </summary>
    internal class VisibilityHelper
    {
        private readonly DataSet _dataSet;
        /// <summary>
        /// Stays null when the helper is built from a DataSet alone; only VersionPCMVisible and
        /// MaintenanceBannerVisible read it, and both give false then.
        /// </summary>
        private readonly SiteData _siteData;

        internal VisibilityHelper(DataSet dataSet)
        {
            _dataSet = dataSet;
        }

        /// <summary>
        /// A null siteData throws a NullReferenceException before this body runs, because
        /// siteData.DataSet is read to call the chained constructor.
        /// </summary>
        internal VisibilityHelper(SiteData siteData) : this(siteData.DataSet)
        {
            _siteData = siteData;
        }

        /// <summary>
        /// Any version at or above DataSet.V2 counts, so later data set versions get the version 2
        /// fields as well.
        /// </summary>
        private bool Version2 => _dataSet.DataSetVersion >= DataSet.V2;

        /// <summary>
        /// A PeakLoad flag on a single pump unit is ignored: this needs both a second pump and
        /// PeakLoad switched on.
        /// </summary>
        private bool PeakLoadActive => VisibilityDouble && _dataSet.PeakLoad;

        // measuring system and site type

        internal bool VisibilityFourTwenty => MeasuringSystem.FOUR_TWENTY_MA == _dataSet.MeasuringSystem;

        internal bool VisibilityPressure => MeasuringSystem.PRESSURE == _dataSet.MeasuringSystem;

        internal bool VisibilityDouble => !_dataSet.SinglePump;

        // data set

        internal bool BluetoothNameVisible => true;

        /// <summary>
        /// Shown when either version number is non-zero; a unit that reports both as 0 hides the
        /// line.
        /// </summary>
        internal bool VersionPCMVisible => _siteData != null && (_siteData.VersionPCMSoftware != 0 || _siteData.VersionPCMHardware != 0);

        internal bool DataSetDescriptionVisible => Version2;

        internal bool EngineProtectionVisible => !Version2;

        internal bool ExternalEngineProtectionVisible => Version2;

        internal bool CompressorVisible => !Version2 && VisibilityPressure;

        internal bool Outlet230VoltVisible => Version2;

        internal bool NominalCurrentTwoVisible => VisibilityDouble;

        internal bool PeakLoadVisible => VisibilityDouble;

        internal bool SwitchOverVisible => PeakLoadActive;

        internal bool MeasuringRangeVisible => VisibilityFourTwenty;

        internal bool FloatTypeVisible => MeasuringSystem.FLOAT == _dataSet.MeasuringSystem;

        internal bool OffLevelBaseVisible => LevelVisible;

        internal bool OnLevelBaseVisible => LevelVisible;

        internal bool OffLevelPeakVisible => LevelVisible && PeakLoadActive;

        internal bool OnLevelPeakVisible => LevelVisible && PeakLoadActive;

        internal bool AlarmLevelVisible => LevelVisible;

        internal bool StoppingTimeVisible => VisibilityPressure;

        internal bool MaxOnTimeVisible => true;

        internal bool StartDelayVisible => true;

        internal bool RelayPumpTwoVisible => VisibilityDouble;

        internal bool DryRunningProtectionVisible => Version2 && LevelVisible;

        internal bool LeakageMonitoringVisible => Version2 && LevelVisible;

        /// <summary>
        /// Needs version 2, a level measuring system (4–20 mA or pressure) and LeakageMonitoring
        /// switched on in the data set.
        /// </summary>
        internal bool StopOnLeakageVisible => LeakageMonitoringVisible && _dataSet.LeakageMonitoring;

        // real time data

        internal bool LevelVisible => VisibilityFourTwenty || VisibilityPressure;

        internal bool FloatLevelVisible => FloatTypeVisible;

        /// <summary>
        /// These three float lines do not check FloatTypeVisible, so they follow FloatType even
        /// when the measuring system is not FLOAT.
        /// </summary>
        internal bool FloatOneVisible => _dataSet.FloatType >= FloatType.ONE;

        internal bool FloatTwoVisible => _dataSet.FloatType >= FloatType.TWO;

        internal bool FloatThreeVisible => _dataSet.FloatType >= FloatType.THREE;

        internal bool TemperatureOneVisible => true;

        internal bool TemperatureTwoVisible => VisibilityDouble;

        internal bool CurrentValueTwoVisible => VisibilityDouble;

        internal bool HandOffAutoTwoVisible => VisibilityDouble;

        internal bool StartCountTwoVisible => VisibilityDouble;

        internal bool OnTimeTwoVisible => VisibilityDouble;

        internal bool LedMalfunctioningTwoVisible => VisibilityDouble;

        internal bool LedRunningTwoVisible => VisibilityDouble;

        // the LEDs of protocol 2 units (data set version 2), as BluetoothDecoder reads them

        internal bool LedRemoteLock => Version2;

        internal bool LedDryRunningProtection => DryRunningProtectionVisible && _dataSet.DryRunningProtection;

        internal bool LedLeakageMonitoringOneVisible => LeakageMonitoringVisible && _dataSet.LeakageMonitoring;

        internal bool LedLeakageMonitoringTwoVisible => LedLeakageMonitoringOneVisible && VisibilityDouble;

        /// <summary>
        /// Example: with an interval of 500, a maintenance counter of 500 already shows the banner,
        /// since the check is &gt;=; it also needs live data and MaintenanceSignal switched on.
        /// </summary>
        internal bool MaintenanceBannerVisible => _siteData?.RealTimeData != null && _dataSet.MaintenanceSignal
                                                  && _siteData.RealTimeData.Maintenance >= _dataSet.MaintenanceInterval;
    }
}
