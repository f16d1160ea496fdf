/*
 * Brings a DataSet into line with the cross-field and version rules that ValidationHelper checks,
 * by zeroing or defaulting settings that do not apply to its measuring system, pump count,
 * peak-load mode or version. CleanUp edits the object in place. Its blocks run in a fixed order so
 * that flags switched off early cascade into later blocks. Downgrade turns a version-2 set into
 * version 1.
 */
using DorraBex.enums;
using DorraBex.objects;

namespace DorraBex.helper
{
    internal class DataSetHelper
    {
        internal void CleanUp(DataSet dataSet) {

            bool isFloatType = MeasuringSystem.FLOAT == dataSet.MeasuringSystem;
            bool isPressureType = MeasuringSystem.PRESSURE == dataSet.MeasuringSystem;

            // The measuring range only matters for the 4-20 mA system; ValidateOverallConfig
            // rejects a non-zero range for any other system.
            if (MeasuringSystem.FOUR_TWENTY_MA != dataSet.MeasuringSystem) {
                dataSet.MeasuringRange = 0;
            }

            if (!isPressureType) {
                dataSet.HasCompressor = false;
                dataSet.StoppingTime = 0;
                if (Outlet230Volt.COMPRESSOR == dataSet.Outlet230Volt) {
                    dataSet.Outlet230Volt = Outlet230Volt.UNUSED;
                }
            }

            // Outside the float system the float type follows the pump count: one pump gives ONE,
            // otherwise TWO. Both pass the float-type rules in ValidateOverallConfig once the
            // peak-load flag is settled below.
            if (!isFloatType) {
                if (dataSet.SinglePump) {
                    dataSet.FloatType = FloatType.ONE;
                } else {
                    dataSet.FloatType = FloatType.TWO;
                }
            }

            if (isFloatType) {
                dataSet.OffLevelBase = 0;
                dataSet.OffLevelPeak = 0;
                dataSet.OnLevelBase = 0;
                dataSet.OnLevelPeak = 0;
                dataSet.AlarmLevel = 0;
                dataSet.DryRunningProtection = false;
                dataSet.LeakageMonitoring = false;
            }

            // This block must stay before the peak-load block: turning PeakLoad off here makes the
            // next block also clear the switch-over and peak levels for single-pump sets.
            if (dataSet.SinglePump) {
                dataSet.NominalCurrentTwo = 0;
                dataSet.PeakLoad = false;
            }

            if (!dataSet.PeakLoad) {
                dataSet.SwitchOver = SwitchOver.NONE;
                dataSet.OffLevelPeak = 0;
                dataSet.OnLevelPeak = 0;
            }

            // Runs after the float block so that leakage monitoring cleared there also clears
            // StopOnLeakage.
            if (!dataSet.LeakageMonitoring) {
                dataSet.StopOnLeakage = false;
            }

            if (dataSet.DataSetVersion < DataSet.V2)
            {
                dataSet.ExternalEngineProtection = false;
                dataSet.DryRunningProtection = false;
                dataSet.LeakageMonitoring = false;
                dataSet.StopOnLeakage = false;
                dataSet.Outlet230Volt = Outlet230Volt.UNUSED;
                dataSet.DataSetDescription = "";
            }

            if (dataSet.DataSetVersion >= DataSet.V2) {
                dataSet.HasCompressor = false;
                dataSet.EngineProtection = false;
            }

        }
        internal void Downgrade(DataSet toBeDowngraded, int targetVersion) {
            // A set already at or below the target is left alone; only the V2-to-V1 step is
            // handled below.
            if (toBeDowngraded.DataSetVersion <= targetVersion) {
                return;
            }

            if (toBeDowngraded.DataSetVersion == DataSet.V2 && targetVersion == DataSet.V1) {
                toBeDowngraded.DryRunningProtection = false;
                toBeDowngraded.LeakageMonitoring = false;
                toBeDowngraded.StopOnLeakage = false;
                // The V2 outlet choice COMPRESSOR maps back to the V1 HasCompressor flag before
                // the outlet is reset.
                if(Outlet230Volt.COMPRESSOR == toBeDowngraded.Outlet230Volt){
                    toBeDowngraded.HasCompressor = true;
                }
                toBeDowngraded.Outlet230Volt = Outlet230Volt.UNUSED;
                toBeDowngraded.DataSetDescription = "";
                toBeDowngraded.ExternalEngineProtection = false;
                toBeDowngraded.DataSetVersion = DataSet.V1;
            }
        }
    }
}
