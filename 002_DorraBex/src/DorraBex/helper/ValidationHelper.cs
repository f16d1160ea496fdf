/*
 * Checks a DataSet, and optionally a Bluetooth name, and gathers every rule violation as a
 * ServtoothFailure code. Single-field range checks run first through CallValidateMethod, some only
 * when the measuring system or peak-load mode makes the field relevant. ValidateOverallConfig then
 * checks fields against each other and hands level ordering to ValidateLevelConfig for the
 * pressure and 4-20 mA systems. ValidateConfigVersion checks which fields the data-set version
 * allows. All failures go into one HashSet, so a code raised by several rules appears once, and
 * the result is null when nothing failed.
 */
using DorraBex.enums;
using DorraBex.objects;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DorraBex.helper
{
    internal class ValidationHelper
    {
        /// <summary>
        /// Shared by every text check below; it holds no state between calls.
        /// </summary>
        private readonly StringHelper _stringHelper = new StringHelper();


        /// <summary>
        /// Allows 1 to 8 characters: a leading letter, then letters, digits or hyphens, with a last
        /// character that is not a hyphen. "Pump-01" passes, while "1Pump", "Pump-" and
        /// nine-character names fail.
        /// </summary>
        internal static readonly Regex BLUETOOTH_NAME_REG_EX_MATCH = new Regex(@"^[a-zA-Z]([a-zA-Z0-9\-]{0,6}[a-zA-Z0-9])?$");

        /// <summary>
        /// The name is checked first into the same set that the data-set checks then fill, so one
        /// result covers both.
        /// </summary>
        internal HashSet<ServtoothFailure> Validate(DataSet dataSet, string bluetoothName) {
            HashSet<ServtoothFailure> foundFailures = new HashSet<ServtoothFailure>();
            CallValidateMethod(ValidateBluetoothName, bluetoothName, foundFailures);
            return Validate(dataSet, foundFailures);
        }

        internal HashSet<ServtoothFailure> Validate(DataSet dataSet) {
            return Validate(dataSet, new HashSet<ServtoothFailure>());
        }
        private HashSet<ServtoothFailure> Validate(DataSet dataSet, HashSet<ServtoothFailure> foundFailures)
        {
            CallValidateMethod(ValidateDataSetName, dataSet, foundFailures);
            CallValidateMethod(ValidateDataSetDescription, dataSet, foundFailures);
            CallValidateMethod(ValidateNominalCurrentOne, dataSet, foundFailures);
            CallValidateMethod(ValidateNominalCurrentTwo, dataSet, foundFailures);

            // The measuring range is range-checked only for the 4-20 mA system; for other systems
            // ValidateOverallConfig instead requires it to be zero.
            if (MeasuringSystem.FOUR_TWENTY_MA == dataSet.MeasuringSystem)
            {
                CallValidateMethod(ValidateMeasuringRange, dataSet, foundFailures);
            }

            // Level checks are skipped for the float system, where ValidateOverallConfig requires
            // all levels to be zero. Peak levels are range-checked only with peak load.
            if (MeasuringSystem.FLOAT != dataSet.MeasuringSystem)
            {
                CallValidateMethod(ValidateOnLevelBase, dataSet, foundFailures);
                CallValidateMethod(ValidateOffLevelBase, dataSet, foundFailures);

                if (dataSet.PeakLoad)
                {
                    CallValidateMethod(ValidateOnLevelPeak, dataSet, foundFailures);
                    CallValidateMethod(ValidateOffLevelPeak, dataSet, foundFailures);
                }

                CallValidateMethod(ValidateAlarmLevel, dataSet, foundFailures);
            }

            CallValidateMethod(ValidateStoppingTime, dataSet, foundFailures);
            CallValidateMethod(ValidateMaxOnTime, dataSet, foundFailures);
            CallValidateMethod(ValidateStartDelay, dataSet, foundFailures);
            CallValidateMethod(ValidateAlarmDelay, dataSet, foundFailures);
            CallValidateMethod(ValidateForcedStartInterval, dataSet, foundFailures);
            CallValidateMethod(ValidateForcedStartDuration, dataSet, foundFailures);

            // Cross-field rules run after the single-field checks and add to the same set, so one
            // value can raise both a range failure and a configuration failure.
            ValidateOverallConfig(dataSet, foundFailures);

            ValidateConfigVersion(dataSet, foundFailures);

            // Returns null rather than an empty set when nothing failed, so callers test for null
            // to detect success.
            return foundFailures.Count == 0 ? null : foundFailures;
        }

        /// <summary>
        /// Adapts any single-value check that returns a failure or null into the shared set; the
        /// cast unwraps the nullable code before adding it.
        /// </summary>
        private void CallValidateMethod<T>(Func<T, ServtoothFailure?> validationMethod, T toBeValidated, HashSet<ServtoothFailure> foundFailures) {
            ServtoothFailure? failure = validationMethod.Invoke(toBeValidated);
            if (failure != null) {
                foundFailures.Add((ServtoothFailure) failure);
            }
        }

        internal ServtoothFailure? ValidateBluetoothName(string bluetoothName) {
            // Both the basic ASCII check and the pattern must pass; a null name fails the basic
            // check before the pattern is tried.
            bool isValid = _stringHelper.CheckString(bluetoothName, BLUETOOTH_NAME_REG_EX_MATCH);

            ServtoothFailure? retVal = null;
            if (!isValid) {
                retVal = ServtoothFailure.INVALID_VALUE_BLUETOOTH_NAME;
            }

            return retVal;
        }

        internal ServtoothFailure? ValidateDataSetName(DataSet dataSet) {
            if (!_stringHelper.CheckString(dataSet.DataSetName)) {
                return ServtoothFailure.DS_INVALID_VALUE_DATA_SET_NAME;
            }
            return null;
        }

        internal ServtoothFailure? ValidateDataSetDescription(DataSet dataSet) {
            // The content check runs first and rejects a null description, so the Length read
            // below cannot hit null; up to 35 characters are allowed.
            if (!_stringHelper.CheckString(dataSet.DataSetDescription)) {
                return ServtoothFailure.DS_INVALID_VALUE_DATA_SET_DESCRIPTION;
            }

            if(dataSet.DataSetDescription.Length > 35) {
                return ServtoothFailure.DS_INVALID_VALUE_DATA_SET_DESCRIPTION;
            }

            return null;
        }

        internal ServtoothFailure? ValidateNominalCurrentOne(DataSet dataSet) {
            // Must lie from 1 to 255 inclusive; zero is rejected here.
            if(dataSet.NominalCurrentOne <= 0 || dataSet.NominalCurrentOne > 255) {
                return ServtoothFailure.DS_INVALID_VALUE_NOMINAL_CURRENT_ONE;
            }
            return null;
        }

        internal ServtoothFailure? ValidateNominalCurrentTwo(DataSet dataSet) {
            // Required only with two pumps; for a single pump this check passes, and
            // ValidateOverallConfig instead demands the value be zero.
            if (!dataSet.SinglePump && (dataSet.NominalCurrentTwo <= 0 || dataSet.NominalCurrentTwo > 255))
            {
                return ServtoothFailure.DS_INVALID_VALUE_NOMINAL_CURRENT_TWO;
            }
            return null;
        }

        internal ServtoothFailure? ValidateMeasuringRange(DataSet dataSet)
        {
            // Range checks here and below accept both bounds. The limits are 0 to 2000 for range
            // and levels, 0 to 99 for stopping time, and 0 to 255 for the remaining fields.
            if (dataSet.MeasuringRange < 0 || dataSet.MeasuringRange > 2000)
            {
                return ServtoothFailure.DS_INVALID_VALUE_MEASURING_RANGE;
            }

            return null;
        }

        internal ServtoothFailure? ValidateOnLevelBase(DataSet dataSet)
        {
            if (dataSet.OnLevelBase < 0 || dataSet.OnLevelBase > 2000)
            {
                return ServtoothFailure.DS_INVALID_VALUE_ON_LEVEL_BASE;
            }

            return null;
        }

        internal ServtoothFailure? ValidateOffLevelBase(DataSet dataSet)
        {
            if (dataSet.OffLevelBase < 0 || dataSet.OffLevelBase > 2000)
            {
                return ServtoothFailure.DS_INVALID_VALUE_OFF_LEVEL_BASE;
            }

            return null;
        }

        internal ServtoothFailure? ValidateOnLevelPeak(DataSet dataSet)
        {
            if (dataSet.OnLevelPeak < 0 || dataSet.OnLevelPeak > 2000)
            {
                return ServtoothFailure.DS_INVALID_VALUE_ON_LEVEL_PEAK;
            }

            return null;
        }

        internal ServtoothFailure? ValidateOffLevelPeak(DataSet dataSet)
        {
            if (dataSet.OffLevelPeak < 0 || dataSet.OffLevelPeak > 2000)
            {
                return ServtoothFailure.DS_INVALID_VALUE_OFF_LEVEL_PEAK;
            }
            return null;
        }

        internal ServtoothFailure? ValidateAlarmLevel(DataSet dataSet)
        {
            if (dataSet.AlarmLevel < 0 || dataSet.AlarmLevel > 2000)
            {
                return ServtoothFailure.DS_INVALID_VALUE_ALARM_LEVEL;
            }
            return null;
        }

        internal ServtoothFailure? ValidateStoppingTime(DataSet dataSet)
        {
            if (dataSet.StoppingTime < 0 || dataSet.StoppingTime > 99)
            {
                return ServtoothFailure.DS_INVALID_VALUE_STOPPING_TIME;
            }
            return null;
        }

        internal ServtoothFailure? ValidateMaxOnTime(DataSet dataSet)
        {
            if (dataSet.MaxOnTime < 0 || dataSet.MaxOnTime > 255)
            {
                return ServtoothFailure.DS_INVALID_VALUE_MAX_ON_TIME;
            }
            return null;
        }

        internal ServtoothFailure? ValidateStartDelay(DataSet dataSet)
        {
            if (dataSet.StartDelay < 0 || dataSet.StartDelay > 255)
            {
                return ServtoothFailure.DS_INVALID_VALUE_START_DELAY;
            }
            return null;
        }

        internal ServtoothFailure? ValidateAlarmDelay(DataSet dataSet)
        {
            if (dataSet.AlarmDelay < 0 || dataSet.AlarmDelay > 255) {
                return ServtoothFailure.DS_INVALID_VALUE_ALARM_DELAY;
            }
            return null;
        }

        internal ServtoothFailure? ValidateForcedStartInterval(DataSet dataSet) {
            if (dataSet.ForcedStartInterval < 0 || dataSet.ForcedStartInterval > 255) {
                return ServtoothFailure.DS_INVALID_VALUE_FORCED_START_INTERVAL;
            }
            return null;
        }

        internal ServtoothFailure? ValidateForcedStartDuration(DataSet dataSet) {
            if (dataSet.ForcedStartDuration < 0 || dataSet.ForcedStartDuration > 255) {
                return ServtoothFailure.DS_INVALID_VALUE_FORCED_START_DURATION;
            }
            return null;
        }

        internal void ValidateOverallConfig(DataSet dataSet, HashSet<ServtoothFailure> foundFailures) {
            bool isFloatType = MeasuringSystem.FLOAT == dataSet.MeasuringSystem;
            bool isPressureType = MeasuringSystem.PRESSURE == dataSet.MeasuringSystem;
            bool isFourTwentyType = MeasuringSystem.FOUR_TWENTY_MA == dataSet.MeasuringSystem;

            // Compressor settings, through either the older flag or the outlet choice, are only
            // allowed with the pressure system. Both rules share one code, which the set stores
            // once.
            if(!isPressureType && dataSet.HasCompressor) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_COMPRESSOR);
            }
            
            if(!isPressureType && Outlet230Volt.COMPRESSOR == dataSet.Outlet230Volt)
            {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_COMPRESSOR);
            }

            // A single-pump set must have no second current and no peak load.
            if (dataSet.SinglePump && 0 != dataSet.NominalCurrentTwo) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_NOMINAL_CURRENT_TWO);
            }

            if (dataSet.SinglePump && dataSet.PeakLoad) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_PEAK_LOAD);
            }

            // Without peak load the switch-over may only be NONE or BY_START.
            if (!dataSet.PeakLoad && SwitchOver.NONE != dataSet.SwitchOver
                                  && SwitchOver.BY_START != dataSet.SwitchOver) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_SWITCH_OVER);
            }

            if (!isFourTwentyType && 0 != dataSet.MeasuringRange) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_MEASURING_RANGE);
            }

            // Outside the float system, peak levels must be zero when peak load is off. In the
            // float system every level and the alarm level must be zero.
            if (!isFloatType && !dataSet.PeakLoad && (0 != dataSet.OnLevelPeak || 0 != dataSet.OffLevelPeak)) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_LEVEL);
            }

            if (isFloatType && (0 != dataSet.OnLevelBase || 0 != dataSet.OnLevelPeak || 0 != dataSet.OffLevelBase || 0 != dataSet.OffLevelPeak || 0 != dataSet.AlarmLevel)) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_LEVEL);
            }

            if (isFloatType && dataSet.DryRunningProtection) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_DRY_RUNNING_PROTECTION);
            }

            if (isFloatType && dataSet.LeakageMonitoring) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_LEAKAGE_MONITORING);
            }

            // StopOnLeakage depends on LeakageMonitoring, whatever the measuring system.
            if (!dataSet.LeakageMonitoring && dataSet.StopOnLeakage) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_LEAKAGE_MONITORING);
            }
            
            // Level ordering applies only to the two systems that measure a level; the flag
            // decides whether the measuring range joins the ordering.
            if(isFourTwentyType || isPressureType) {
                ValidateLevelConfig(dataSet, isFourTwentyType, foundFailures);
            }

            // && binds tighter than ||, so this flags the forced start when exactly one of
            // duration and interval is zero. For example, interval 12 with duration 0 fails, while
            // both zero passes.
            if (dataSet.ForcedStartDuration != 0 && dataSet.ForcedStartInterval == 0 ||
                dataSet.ForcedStartDuration == 0 && dataSet.ForcedStartInterval != 0) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_FORCED_START);
            }

            if (!isPressureType && 0 != dataSet.StoppingTime) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_STOPPING_TIME);
            }

            // Float type THREE needs two pumps with peak load, and ONE is barred whenever peak
            // load is on.
            if (dataSet.SinglePump || !dataSet.PeakLoad) {
                if(FloatType.THREE == dataSet.FloatType) {
                    foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_FLOAT_TYPE);
                }
            }

            if(dataSet.PeakLoad && FloatType.ONE == dataSet.FloatType) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_FLOAT_TYPE);
            }

        }

        internal void ValidateLevelConfig(DataSet dataSet, bool msFourTwenty, HashSet<ServtoothFailure> foundFailures) {
            bool peakLoad = dataSet.PeakLoad;

            int onLevelBase = dataSet.OnLevelBase;
            int offLevelBase = dataSet.OffLevelBase;
            int onLevelPeak = dataSet.OnLevelPeak;
            int offLevelPeak = dataSet.OffLevelPeak;
            int alarmLevel = dataSet.AlarmLevel;
            int measuringRange = dataSet.MeasuringRange;

            // Together the six rules demand offLevelBase <= offLevelPeak < onLevelBase <
            // onLevelPeak < alarmLevel, with peak levels only under peak load and measuringRange
            // above all for 4-20 mA. Each broken pair is reported against both of its fields. For
            // example, a pressure set with offBase 100, offPeak 150, onBase 300, onPeak 250 and
            // alarm 500 raises ON_LEVEL_BASE and ON_LEVEL_PEAK.
            if (offLevelBase >= onLevelBase
                || peakLoad && (offLevelBase > offLevelPeak || offLevelBase >= onLevelPeak)
                || offLevelBase >= alarmLevel
                || msFourTwenty && offLevelBase >= measuringRange) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_OFF_LEVEL_BASE);
            }

            if (onLevelBase <= offLevelBase
                || peakLoad && (onLevelBase <= offLevelPeak || onLevelBase >= onLevelPeak)
                || onLevelBase >= alarmLevel
                || msFourTwenty && onLevelBase >= measuringRange) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_ON_LEVEL_BASE);
            }

            // Off peak may equal off base but must sit below every higher level.
            if (peakLoad && (offLevelPeak < offLevelBase
                || offLevelPeak >= onLevelBase
                || offLevelPeak >= onLevelPeak
                || offLevelPeak >= alarmLevel
                || msFourTwenty && offLevelPeak >= measuringRange)) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_OFF_LEVEL_PEAK);
            }

            if (peakLoad && (onLevelPeak <= offLevelBase
                || onLevelPeak <= onLevelBase
                || onLevelPeak <= offLevelPeak
                || onLevelPeak >= alarmLevel
                || msFourTwenty && onLevelPeak >= measuringRange)) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_ON_LEVEL_PEAK);
            }

            if (alarmLevel <= offLevelBase
                || alarmLevel <= onLevelBase
                || peakLoad && (alarmLevel <= offLevelPeak || alarmLevel <= onLevelPeak)
                || msFourTwenty && alarmLevel >= measuringRange) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_ALARM_LEVEL);
            }

            // The measuring range is the top bound only for 4-20 mA; for the pressure system it
            // takes no part.
            if (msFourTwenty 
                && (measuringRange <= offLevelBase
                || measuringRange <= onLevelBase
                || peakLoad && (measuringRange <= offLevelPeak || measuringRange <= onLevelPeak)
                || measuringRange <= alarmLevel)) {
                foundFailures.Add(ServtoothFailure.DS_INVALID_CONFIG_MEASURING_RANGE);
            }
        }

        private void ValidateConfigVersion(DataSet dataSet, HashSet<ServtoothFailure> foundFailures) {
            // Versions outside V1..V2 are reported, yet the field checks below still run. Any
            // version below V2, unknown ones included, must leave the V2 fields unset.
            if (dataSet.DataSetVersion < DataSet.V1 || dataSet.DataSetVersion > DataSet.V2) {
                foundFailures.Add(ServtoothFailure.DS_VERSION_UNKNOWN);
            }

            if (dataSet.DataSetVersion < DataSet.V2) {
                 if (dataSet.ExternalEngineProtection) {
                    // All V2-only fields share one code, so the set records that such a field is
                    // in use but not which one.
                    foundFailures.Add(ServtoothFailure.DS_VERSION_FIELD_NOT_AVAILABLE);
                 }

                if (dataSet.DryRunningProtection) {
                    foundFailures.Add(ServtoothFailure.DS_VERSION_FIELD_NOT_AVAILABLE);
                }
                if (dataSet.LeakageMonitoring) {
                    foundFailures.Add(ServtoothFailure.DS_VERSION_FIELD_NOT_AVAILABLE);
                }
                if (dataSet.StopOnLeakage) {
                    foundFailures.Add(ServtoothFailure.DS_VERSION_FIELD_NOT_AVAILABLE);
                }
                if (Outlet230Volt.UNUSED != dataSet.Outlet230Volt) {
                    foundFailures.Add(ServtoothFailure.DS_VERSION_FIELD_NOT_AVAILABLE);
                }
                if (!string.IsNullOrWhiteSpace(dataSet.DataSetDescription)) {
                    foundFailures.Add(ServtoothFailure.DS_VERSION_FIELD_NOT_AVAILABLE);
                }
            }

            // From V2 on, the older HasCompressor and EngineProtection flags must be off; CleanUp
            // and Downgrade make the matching changes.
            if (dataSet.DataSetVersion >= DataSet.V2) {
                if (dataSet.HasCompressor) {
                    foundFailures.Add(ServtoothFailure.DS_VERSION_FIELD_OBSOLETE);
                }
                if (dataSet.EngineProtection) {
                    foundFailures.Add(ServtoothFailure.DS_VERSION_FIELD_OBSOLETE);
                }
            }
        }

    }
}
