/*
 * Tests for ValidationHelper. Each case starts from one valid dual-pump data set, changes it,
 * validates it and checks that the expected failure is among those reported. Separate tests cover
 * value ranges, the required order of levels, settings that conflict with the kind of unit, and
 * the Bluetooth name rule.
 */
using System;
using System.Collections.Generic;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;
using Xunit;
using static DorraBex.enums.ServtoothFailure;

namespace DorraBex.Tests
{
    // ValidationHelper: the rules that refuse a value before a data set is saved, written to a unit or imported
    public class ValidationTests
    {
        // dual pump, 4-20 mA, peak load: off base <= off peak < on base < on peak < alarm < measuring range
        private static DataSet Valid() => new DataSet
        {
            DataSetName = "T", SinglePump = false, MeasuringSystem = MeasuringSystem.FOUR_TWENTY_MA, PeakLoad = true,
            SwitchOver = SwitchOver.BY_START, FloatType = FloatType.TWO, NominalCurrentOne = 50, NominalCurrentTwo = 255,
            MeasuringRange = 400, OffLevelBase = 20, OffLevelPeak = 30, OnLevelBase = 60, OnLevelPeak = 100, AlarmLevel = 300, MaxOnTime = 255
        };

        private static HashSet<ServtoothFailure> Failures(Action<DataSet> change)
        {
            // A fresh data set for every call, so one case's change never carries into the next.
            DataSet dataSet = Valid();
            change(dataSet);
            // Validate may return null when nothing fails, so null becomes an empty set and
            // Assert.Empty and Contains can still be used.
            return new ValidationHelper().Validate(dataSet) ?? new HashSet<ServtoothFailure>();
        }

        private static void AssertRefused((Action<DataSet> Change, ServtoothFailure Failure)[] cases)
        {
            for (int i = 0; i < cases.Length; i++)
            {
                // Contains rather than equality, because one change can raise several failures.
                // The index in the message identifies which case failed.
                Assert.True(Failures(cases[i].Change).Contains(cases[i].Failure), $"case {i}: {cases[i].Failure} expected");
            }
        }

        [Fact]
        public void AValidDataSetPassesAndEachValueOutsideItsRangeIsRefused()
        {
            // The unchanged baseline must pass, so each refusal below comes from its single change
            // alone.
            Assert.Empty(Failures(d => { }));
            // Most values sit just past a bound of a baseline value that passes: NominalCurrentTwo
            // 255 passes but 256 is refused, and MeasuringRange 400 passes but 2001 is refused.
            // The description is 36 characters long, and the name contains a space and a non-ASCII
            // letter.
            AssertRefused(new (Action<DataSet>, ServtoothFailure)[]
            {
                (d => d.NominalCurrentOne = 0, DS_INVALID_VALUE_NOMINAL_CURRENT_ONE),
                (d => d.NominalCurrentTwo = 256, DS_INVALID_VALUE_NOMINAL_CURRENT_TWO),
                (d => d.MeasuringRange = 2001, DS_INVALID_VALUE_MEASURING_RANGE),
                (d => d.OffLevelBase = -1, DS_INVALID_VALUE_OFF_LEVEL_BASE),
                (d => d.OnLevelBase = -1, DS_INVALID_VALUE_ON_LEVEL_BASE),
                (d => d.OffLevelPeak = -1, DS_INVALID_VALUE_OFF_LEVEL_PEAK),
                (d => d.OnLevelPeak = 2001, DS_INVALID_VALUE_ON_LEVEL_PEAK),
                (d => d.AlarmLevel = 2001, DS_INVALID_VALUE_ALARM_LEVEL),
                (d => d.StoppingTime = 100, DS_INVALID_VALUE_STOPPING_TIME),
                (d => d.MaxOnTime = 256, DS_INVALID_VALUE_MAX_ON_TIME),
                (d => d.StartDelay = -1, DS_INVALID_VALUE_START_DELAY),
                (d => d.AlarmDelay = 256, DS_INVALID_VALUE_ALARM_DELAY),
                (d => d.ForcedStartInterval = 256, DS_INVALID_VALUE_FORCED_START_INTERVAL),
                (d => d.ForcedStartDuration = -1, DS_INVALID_VALUE_FORCED_START_DURATION),
                (d => d.DataSetDescription = new string('x', 36), DS_INVALID_VALUE_DATA_SET_DESCRIPTION),
                (d => d.DataSetName = "Pumpe Süd", DS_INVALID_VALUE_DATA_SET_NAME),
            });
        }

        [Fact]
        public void LevelsOutOfOrderAreRefused()
        {
            // Off peak may equal off base (20 = 20), so that comparison is not strict.
            Assert.Empty(Failures(d => d.OffLevelPeak = d.OffLevelBase));
            // With a pressure measurement a range of 0 passes, while keeping the baseline range of
            // 400 is refused further down.
            Assert.Empty(Failures(d => { d.MeasuringSystem = MeasuringSystem.PRESSURE; d.MeasuringRange = 0; }));
            // Setting off base to on base (60 = 60) reports both levels. Setting off peak to 10
            // puts it below off base 20. The other equalities each break a strict step of off base
            // <= off peak < on base < on peak < alarm < measuring range.
            AssertRefused(new (Action<DataSet>, ServtoothFailure)[]
            {
                (d => d.OffLevelBase = d.OnLevelBase, DS_INVALID_CONFIG_OFF_LEVEL_BASE),
                (d => d.OffLevelBase = d.OnLevelBase, DS_INVALID_CONFIG_ON_LEVEL_BASE),
                (d => d.OffLevelPeak = 10, DS_INVALID_CONFIG_OFF_LEVEL_PEAK),
                (d => d.OffLevelPeak = d.OnLevelBase, DS_INVALID_CONFIG_OFF_LEVEL_PEAK),
                (d => d.OnLevelPeak = d.OnLevelBase, DS_INVALID_CONFIG_ON_LEVEL_PEAK),
                (d => d.OnLevelPeak = d.AlarmLevel, DS_INVALID_CONFIG_ALARM_LEVEL),
                (d => d.MeasuringRange = d.AlarmLevel, DS_INVALID_CONFIG_MEASURING_RANGE),
            });
        }

        [Fact]
        public void SettingsTheKindOfUnitCannotHaveAreRefused()
        {
            // SinglePump set to true on the baseline reports two failures, because the baseline
            // still has a second nominal current and peak load. DataSet.V1 does not allow the
            // ALARM outlet, and version 3 is reported as unknown.
            AssertRefused(new (Action<DataSet>, ServtoothFailure)[]
            {
                (d => d.HasCompressor = true, DS_INVALID_CONFIG_COMPRESSOR),
                (d => d.Outlet230Volt = Outlet230Volt.COMPRESSOR, DS_INVALID_CONFIG_COMPRESSOR),
                (d => d.StoppingTime = 5, DS_INVALID_CONFIG_STOPPING_TIME),
                (d => d.SinglePump = true, DS_INVALID_CONFIG_NOMINAL_CURRENT_TWO),
                (d => d.SinglePump = true, DS_INVALID_CONFIG_PEAK_LOAD),
                (d => { d.PeakLoad = false; d.FloatType = FloatType.THREE; }, DS_INVALID_CONFIG_FLOAT_TYPE),
                (d => { d.PeakLoad = false; d.SwitchOver = SwitchOver.PUMP_ONE_BASE; }, DS_INVALID_CONFIG_SWITCH_OVER),
                (d => d.PeakLoad = false, DS_INVALID_CONFIG_LEVEL),
                (d => d.FloatType = FloatType.ONE, DS_INVALID_CONFIG_FLOAT_TYPE),
                (d => d.MeasuringSystem = MeasuringSystem.PRESSURE, DS_INVALID_CONFIG_MEASURING_RANGE),
                (d => d.MeasuringSystem = MeasuringSystem.FLOAT, DS_INVALID_CONFIG_LEVEL),
                (d => { d.MeasuringSystem = MeasuringSystem.FLOAT; d.DryRunningProtection = true; }, DS_INVALID_CONFIG_DRY_RUNNING_PROTECTION),
                (d => { d.MeasuringSystem = MeasuringSystem.FLOAT; d.LeakageMonitoring = true; }, DS_INVALID_CONFIG_LEAKAGE_MONITORING),
                (d => d.StopOnLeakage = true, DS_INVALID_CONFIG_LEAKAGE_MONITORING),
                (d => d.ForcedStartDuration = 1, DS_INVALID_CONFIG_FORCED_START),
                (d => { d.DataSetVersion = DataSet.V1; d.Outlet230Volt = Outlet230Volt.ALARM; }, DS_VERSION_FIELD_NOT_AVAILABLE),
                (d => d.EngineProtection = true, DS_VERSION_FIELD_OBSOLETE),
                (d => d.DataSetVersion = 3, DS_VERSION_UNKNOWN),
            });
        }

        [Fact]
        public void TheBluetoothNameIsALetterThenUpToSevenLettersDigitsOrInnerHyphens()
        {
            // ValidateBluetoothName returns null when the name passes, or
            // INVALID_VALUE_BLUETOOTH_NAME otherwise.
            var helper = new ValidationHelper();
            Assert.Null(helper.ValidateBluetoothName("P"));
            // Eight characters: a letter followed by seven more. With "Pump-A123" one more
            // character makes nine, which is refused.
            Assert.Null(helper.ValidateBluetoothName("Pump-A12"));
            Assert.Equal(INVALID_VALUE_BLUETOOTH_NAME, helper.ValidateBluetoothName("1Pump"));
            Assert.Equal(INVALID_VALUE_BLUETOOTH_NAME, helper.ValidateBluetoothName("Pump-A123"));
            // A hyphen is allowed inside the name but not as its last character.
            Assert.Equal(INVALID_VALUE_BLUETOOTH_NAME, helper.ValidateBluetoothName("Pump-"));
            // The two-argument Validate also checks the name and adds its failure to the set it
            // returns.
            Assert.Contains(INVALID_VALUE_BLUETOOTH_NAME, helper.Validate(Valid(), ""));
        }
    }
}
