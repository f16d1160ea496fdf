/*
 * Persists HistoricData snapshots, each combining a RealTimeData reading and a DataSet
 * configuration, as one flat row of the HISTORIC_DATA SQLite table, and rebuilds them from
 * cursors. MapToSQL writes every field by column name, while MapToObject reads strictly by
 * position. The read order must therefore match the column order that GetCreateTable declares and
 * that UpgradeTable appends. Enums are stored as member names in TEXT columns, and booleans as
 * integers that are compared with 1 on reading. UpgradeTable adds the later nullable columns to
 * older databases and then, once those columns exist, rewrites each row through
 * TryToSwitchVersions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Database;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;

namespace com.synelix.dorrabex.core.objects.orm
{
    /// <summary>
    /// Specialises the generic Mapper for HistoricData; the table name, the SQL fragments and the
    /// date and enum helpers all come from the base class.
    /// </summary>
    internal class HistoricDataMapper : Mapper<HistoricData>
    {
        /// <summary>
        /// Builds the insert values for one snapshot under the id the caller supplies.
        /// ContentValues is keyed by column name, so the order of these Put calls has no effect;
        /// what matters is that each key matches a column in GetCreateTable. Both nested objects
        /// are dereferenced unconditionally, so a HistoricData whose RealTimeData or DataSet is
        /// null cannot be mapped here.
        /// </summary>
        internal override ContentValues MapToSQL(HistoricData historicData, long id)
        {
            ContentValues values = new ContentValues();
            RealTimeData realTimeData = historicData.RealTimeData;
            DataSet dataSet = historicData.DataSet;

            values.Put("ID", id);
            values.Put("HISTORIC_DATA_NAME", historicData.Name);
            // ToBinary packs the ticks and the DateTimeKind into one long, which MapDateTime
            // restores with FromBinary; storing plain ticks would lose the Kind.
            values.Put("SAVED_ON", historicData.SavedOn.ToBinary());
            values.Put("BLUETOOTH_NAME", historicData.BluetoothName);
            values.Put("TIME_OF_PUMP_CONTROL", historicData.CurrentTimeOfPumpControl.ToBinary());
            values.Put("CURRENT_VALUE_ONE", realTimeData.CurrentValueOne);
            values.Put("CURRENT_VALUE_TWO", realTimeData.CurrentValueTwo);
            values.Put("TEMPERATURE_ONE", realTimeData.TemperatureOne);
            values.Put("TEMPERATURE_TWO", realTimeData.TemperatureTwo);
            values.Put("LEVEL", realTimeData.Level);
            // Booleans go in through ContentValues, and MapToObject reads them back as true only
            // when the stored integer equals 1.
            values.Put("FLOAT_ONE_ACTIVE", realTimeData.FloatOneActive);
            values.Put("FLOAT_TWO_ACTIVE", realTimeData.FloatTwoActive);
            values.Put("FLOAT_THREE_ACTIVE", realTimeData.FloatThreeActive);
            values.Put("FLOAT_ALARM_ACTIVE", realTimeData.FloatAlarmActive);
            values.Put("START_COUNT_ONE", realTimeData.StartCountOne);
            values.Put("START_COUNT_TWO", realTimeData.StartCountTwo);
            values.Put("ON_TIME_ONE", realTimeData.OnTimeOne);
            values.Put("ON_TIME_TWO", realTimeData.OnTimeTwo);
            values.Put("MAINTENANCE", realTimeData.Maintenance);
            // Enums are stored as member names via Enum.GetName, so renaming an enum member makes
            // older rows unreadable by MapEnum in MapToObject.
            values.Put("HAND_OFF_AUTO_ONE", MapEnum(realTimeData.HandOffAutoOne));
            values.Put("HAND_OFF_AUTO_TWO", MapEnum(realTimeData.HandOffAutoTwo));
            values.Put("BATTERY_VOLTAGE", realTimeData.BatteryVoltage);
            values.Put("LED_OPERATIONAL", realTimeData.LedOperational);
            values.Put("LED_BLUETOOTH", realTimeData.LedBluetooth);
            values.Put("LED_ALARM", realTimeData.LedAlarm);
            values.Put("LED_MALFUNCTIONING_ONE", realTimeData.LedMalfunctioningOne);
            values.Put("LED_HAND_OFF_ONE", realTimeData.LedHandOffOne);
            values.Put("LED_RUNNING_ONE", realTimeData.LedRunningOne);
            values.Put("LED_MALFUNCTIONING_TWO", realTimeData.LedMalfunctioningTwo);
            values.Put("LED_HAND_OFF_TWO", realTimeData.LedHandOffTwo);
            values.Put("LED_RUNNING_TWO", realTimeData.LedRunningTwo);
            values.Put("DATA_SET_NAME", dataSet.DataSetName);
            values.Put("ONLINE_DATA_SET", dataSet.OnlineDataSet);
            values.Put("SINGLE_PUMP", dataSet.SinglePump);
            values.Put("MEASURING_SYSTEM", MapEnum(dataSet.MeasuringSystem));
            values.Put("ENGINE_PROTECTION", dataSet.EngineProtection);
            values.Put("ATEX_MODE", dataSet.AtexMode);
            values.Put("PEAK_LOAD", dataSet.PeakLoad);
            values.Put("SWITCH_OVER", MapEnum(dataSet.SwitchOver));
            values.Put("MEASURING_RANGE", dataSet.MeasuringRange);
            values.Put("FLOAT_TYPE", MapEnum(dataSet.FloatType));
            values.Put("NOMINAL_CURRENT_ONE", dataSet.NominalCurrentOne);
            values.Put("NOMINAL_CURRENT_TWO", dataSet.NominalCurrentTwo);
            values.Put("OFF_LEVEL_BASE", dataSet.OffLevelBase);
            values.Put("ON_LEVEL_BASE", dataSet.OnLevelBase);
            values.Put("OFF_LEVEL_PEAK", dataSet.OffLevelPeak);
            values.Put("ON_LEVEL_PEAK", dataSet.OnLevelPeak);
            values.Put("ALARM_LEVEL", dataSet.AlarmLevel);
            values.Put("STOPPING_TIME", dataSet.StoppingTime);
            values.Put("MAX_ON_TIME", dataSet.MaxOnTime);
            values.Put("START_DELAY", dataSet.StartDelay);
            values.Put("ALARM_DELAY", dataSet.AlarmDelay);
            values.Put("FORCED_START_INTERVAL", dataSet.ForcedStartInterval);
            values.Put("FORCED_START_DURATION", dataSet.ForcedStartDuration);
            values.Put("HAS_COMPRESSOR", dataSet.HasCompressor);
            values.Put("ALARM_HANDLING", MapEnum(dataSet.AlarmHandling));
            values.Put("RELAY_PUMP_ONE", MapEnum(dataSet.RelayPumpOne));
            values.Put("RELAY_PUMP_TWO", MapEnum(dataSet.RelayPumpTwo));
            // The fields from here on belong to columns that sit at the end of the table, after
            // the original schema, and must keep that position relative to the reads in
            // MapToObject.
            values.Put("VERSION_PCM_HARDWARE", historicData.VersionPCMHardware);
            values.Put("VERSION_PCM_SOFTWARE", historicData.VersionPCMSoftware);
            values.Put("LED_DRY_RUNNING_PROTECTION", realTimeData.LedDryRunningProtection);
            values.Put("LED_REMOTE_LOCK", realTimeData.LedRemoteLock);
            values.Put("LED_LEAKAGE_MONITORING_P1", realTimeData.LedLeackageMonitoringOne);
            values.Put("LED_LEAKAGE_MONITORING_P2", realTimeData.LedLeackageMonitoringTwo);
            values.Put("DATA_SET_VERSION", dataSet.DataSetVersion);
            values.Put("EXTERNAL_ENGINE_PROTECTION", dataSet.ExternalEngineProtection);
            values.Put("DRY_RUNNING_PROTECTION", dataSet.DryRunningProtection);
            values.Put("LEAKAGE_MONITORING", dataSet.LeakageMonitoring);
            values.Put("STOP_ON_LEAKAGE", dataSet.StopOnLeakage);
            values.Put("OUTLET_230_VOLT", MapEnum(dataSet.Outlet230Volt));
            values.Put("DATA_SET_DESCRIPTION", dataSet.DataSetDescription);

            return values;
        }

        /// <summary>
        /// Rebuilds a snapshot from the row the cursor currently points at, without moving the
        /// cursor. Columns are read purely by position, starting with ID, so a query must return
        /// all columns in table order, as a null projection does. With forOverview set, only the
        /// id, name and save time are read, and RealTimeData and DataSet are not assigned here.
        /// </summary>
        internal override HistoricData MapToObject(ICursor cursor, bool forOverview)
        {
            HistoricData historicData = new HistoricData();
            Pointer pointer = new Pointer();

            // Each Next() call stands for one column, so inserting or removing a read shifts every
            // later field onto the wrong column.
            historicData.Id = cursor.GetLong(pointer.Next());
            historicData.Name = cursor.GetString(pointer.Next());
            historicData.SavedOn = MapDateTime(cursor.GetLong(pointer.Next()));

            // The overview path stops after the first three columns and ignores the rest of the
            // row.
            if (!forOverview)
            {
                RealTimeData realTimeData = new RealTimeData();
                DataSet dataSet = new DataSet();

                historicData.BluetoothName = cursor.GetString(pointer.Next());
                historicData.CurrentTimeOfPumpControl = MapDateTime(cursor.GetLong(pointer.Next()));
                realTimeData.CurrentValueOne = cursor.GetInt(pointer.Next());
                realTimeData.CurrentValueTwo = cursor.GetInt(pointer.Next());
                realTimeData.TemperatureOne = cursor.GetInt(pointer.Next());
                realTimeData.TemperatureTwo = cursor.GetInt(pointer.Next());
                realTimeData.Level = cursor.GetInt(pointer.Next());
                realTimeData.FloatOneActive = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.FloatTwoActive = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.FloatThreeActive = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.FloatAlarmActive = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.StartCountOne = cursor.GetInt(pointer.Next());
                realTimeData.StartCountTwo = cursor.GetInt(pointer.Next());
                realTimeData.OnTimeOne = cursor.GetInt(pointer.Next());
                realTimeData.OnTimeTwo = cursor.GetInt(pointer.Next());
                realTimeData.Maintenance = cursor.GetInt(pointer.Next());
                // A null or blank name falls back to the given default, here OFF; an unknown
                // non-blank name makes Enum.Parse throw.
                realTimeData.HandOffAutoOne = MapEnum(cursor.GetString(pointer.Next()), HandOffAuto.OFF);
                realTimeData.HandOffAutoTwo = MapEnum(cursor.GetString(pointer.Next()), HandOffAuto.OFF);
                realTimeData.BatteryVoltage = cursor.GetInt(pointer.Next());
                realTimeData.LedOperational = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.LedBluetooth = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.LedAlarm = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.LedMalfunctioningOne = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.LedHandOffOne = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.LedRunningOne = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.LedMalfunctioningTwo = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.LedHandOffTwo = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.LedRunningTwo = cursor.GetInt(pointer.Next()) == 1;
                dataSet.DataSetName = cursor.GetString(pointer.Next());
                dataSet.OnlineDataSet = cursor.GetInt(pointer.Next()) == 1;
                dataSet.SinglePump = cursor.GetInt(pointer.Next()) == 1;
                dataSet.MeasuringSystem = MapEnum(cursor.GetString(pointer.Next()), MeasuringSystem.FLOAT);
                dataSet.EngineProtection = cursor.GetInt(pointer.Next()) == 1;
                dataSet.AtexMode = cursor.GetInt(pointer.Next()) == 1;
                dataSet.PeakLoad = cursor.GetInt(pointer.Next()) == 1;
                dataSet.SwitchOver = MapEnum(cursor.GetString(pointer.Next()), SwitchOver.NONE);
                dataSet.MeasuringRange = cursor.GetInt(pointer.Next());
                dataSet.FloatType = MapEnum(cursor.GetString(pointer.Next()), FloatType.ONE);
                dataSet.NominalCurrentOne = cursor.GetInt(pointer.Next());
                dataSet.NominalCurrentTwo = cursor.GetInt(pointer.Next());
                dataSet.OffLevelBase = cursor.GetInt(pointer.Next());
                dataSet.OnLevelBase = cursor.GetInt(pointer.Next());
                dataSet.OffLevelPeak = cursor.GetInt(pointer.Next());
                dataSet.OnLevelPeak = cursor.GetInt(pointer.Next());
                dataSet.AlarmLevel = cursor.GetInt(pointer.Next());
                dataSet.StoppingTime = cursor.GetInt(pointer.Next());
                dataSet.MaxOnTime = cursor.GetInt(pointer.Next());
                dataSet.StartDelay = cursor.GetInt(pointer.Next());
                dataSet.AlarmDelay = cursor.GetInt(pointer.Next());
                dataSet.ForcedStartInterval = cursor.GetInt(pointer.Next());
                dataSet.ForcedStartDuration = cursor.GetInt(pointer.Next());
                dataSet.HasCompressor = cursor.GetInt(pointer.Next()) == 1;
                dataSet.AlarmHandling = MapEnum(cursor.GetString(pointer.Next()), AlarmHandling.BLINKING);
                dataSet.RelayPumpOne = MapEnum(cursor.GetString(pointer.Next()), RelayType.NC);
                dataSet.RelayPumpTwo = MapEnum(cursor.GetString(pointer.Next()), RelayType.NC);
                historicData.VersionPCMHardware = cursor.GetInt(pointer.Next());
                historicData.VersionPCMSoftware = cursor.GetInt(pointer.Next());
                realTimeData.LedDryRunningProtection = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.LedRemoteLock = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.LedLeackageMonitoringOne = cursor.GetInt(pointer.Next()) == 1;
                realTimeData.LedLeackageMonitoringTwo = cursor.GetInt(pointer.Next()) == 1;
                // These nullable columns go through GetIntFromNullable so that rows created before
                // the upgrade get defaults: DataSetVersion becomes 1, and each flag becomes 0,
                // which the == 1 comparison turns into false. For example, a row whose
                // DATA_SET_VERSION is NULL yields version 1.
                dataSet.DataSetVersion = GetIntFromNullable(cursor, pointer.Next(), 1);
                dataSet.ExternalEngineProtection = GetIntFromNullable(cursor, pointer.Next(), 0) == 1;
                dataSet.DryRunningProtection = GetIntFromNullable(cursor, pointer.Next(), 0) == 1;
                dataSet.LeakageMonitoring = GetIntFromNullable(cursor, pointer.Next(), 0) == 1;
                dataSet.StopOnLeakage = GetIntFromNullable(cursor, pointer.Next(), 0) == 1;
                // A NULL OUTLET_230_VOLT comes back from a SQLite cursor's GetString as null and
                // therefore maps to UNUSED.
                dataSet.Outlet230Volt = MapEnum(cursor.GetString(pointer.Next()), Outlet230Volt.UNUSED);
                dataSet.DataSetDescription = cursor.GetString(pointer.Next());
                historicData.RealTimeData = realTimeData;
                historicData.DataSet = dataSet;
            }
            return historicData;
        }

        /// <summary>
        /// Collects every row from the cursor's current position to its end. The cursor must
        /// already sit on the first row, as TryToSwitchVersions arranges with MoveToFirst, because
        /// the do-while maps the current row before advancing. An empty cursor (Count 0) yields an
        /// empty list without touching any row; otherwise the loop ends when MoveToNext returns
        /// false after the last row.
        /// </summary>
        internal override List<HistoricData> MapToObjectList(ICursor cursor, bool forOverview)
        {
            List<HistoricData> historicDataList = new List<HistoricData>();

            if (cursor.Count > 0)
            {
                do
                {
                    historicDataList.Add(MapToObject(cursor, forOverview));
                } while (cursor.MoveToNext());
            }
            return historicDataList;
        }

        /// <summary>
        /// Produces a CREATE TABLE IF NOT EXISTS statement, so running it against an existing table
        /// changes nothing; new columns for existing tables must go through UpgradeTable. The
        /// column order here is the order MapToObject reads by.
        /// </summary>
        internal override string GetCreateTable()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(CREATE_TABLE_START);
            sql.Append(HISTORIC_DATA_TABLE);
            sql.Append("(");
            // PRIMARY_KEY_COLUMN ends in a comma and a space, so each fragment below is appended
            // directly; only the last fragment omits the comma before the closing parenthesis.
            sql.Append(PRIMARY_KEY_COLUMN);
            sql.Append("HISTORIC_DATA_NAME TEXT NOT NULL, ");
            sql.Append("SAVED_ON INTEGER NOT NULL, ");
            sql.Append("BLUETOOTH_NAME TEXT NOT NULL, ");
            sql.Append("TIME_OF_PUMP_CONTROL INTEGER NOT NULL, ");
            sql.Append("CURRENT_VALUE_ONE INTEGER NOT NULL, ");
            sql.Append("CURRENT_VALUE_TWO INTEGER NOT NULL, ");
            sql.Append("TEMPERATURE_ONE INTEGER NOT NULL, ");
            sql.Append("TEMPERATURE_TWO INTEGER NOT NULL, ");
            sql.Append("LEVEL INTEGER NOT NULL, ");
            sql.Append("FLOAT_ONE_ACTIVE INTEGER NOT NULL, ");
            sql.Append("FLOAT_TWO_ACTIVE INTEGER NOT NULL, ");
            sql.Append("FLOAT_THREE_ACTIVE INTEGER NOT NULL, ");
            sql.Append("FLOAT_ALARM_ACTIVE INTEGER NOT NULL, ");
            sql.Append("START_COUNT_ONE INTEGER NOT NULL, ");
            sql.Append("START_COUNT_TWO INTEGER NOT NULL, ");
            sql.Append("ON_TIME_ONE INTEGER NOT NULL, ");
            sql.Append("ON_TIME_TWO INTEGER NOT NULL, ");
            sql.Append("MAINTENANCE INTEGER NOT NULL, ");
            sql.Append("HAND_OFF_AUTO_ONE TEXT NOT NULL, ");
            sql.Append("HAND_OFF_AUTO_TWO TEXT NOT NULL, ");
            sql.Append("BATTERY_VOLTAGE INTEGER NOT NULL, ");
            sql.Append("LED_OPERATIONAL INTEGER NOT NULL, ");
            sql.Append("LED_BLUETOOTH INTEGER NOT NULL, ");
            sql.Append("LED_ALARM INTEGER NOT NULL, ");
            sql.Append("LED_MALFUNCTIONING_ONE INTEGER NOT NULL, ");
            sql.Append("LED_HAND_OFF_ONE INTEGER NOT NULL, ");
            sql.Append("LED_RUNNING_ONE INTEGER NOT NULL, ");
            sql.Append("LED_MALFUNCTIONING_TWO INTEGER NOT NULL, ");
            sql.Append("LED_HAND_OFF_TWO INTEGER NOT NULL, ");
            sql.Append("LED_RUNNING_TWO INTEGER NOT NULL, ");
            sql.Append("DATA_SET_NAME TEXT NOT NULL, ");
            sql.Append("ONLINE_DATA_SET INTEGER NOT NULL, ");
            sql.Append("SINGLE_PUMP INTEGER NOT NULL, ");
            sql.Append("MEASURING_SYSTEM TEXT NOT NULL, ");
            sql.Append("ENGINE_PROTECTION INTEGER NOT NULL, ");
            sql.Append("ATEX_MODE INTEGER NOT NULL, ");
            sql.Append("PEAK_LOAD INTEGER NOT NULL, ");
            sql.Append("SWITCH_OVER TEXT NOT NULL, ");
            sql.Append("MEASURING_RANGE INTEGER NOT NULL, ");
            sql.Append("FLOAT_TYPE TEXT NOT NULL, ");
            sql.Append("NOMINAL_CURRENT_ONE INTEGER NOT NULL, ");
            sql.Append("NOMINAL_CURRENT_TWO INTEGER NOT NULL, ");
            sql.Append("OFF_LEVEL_BASE INTEGER NOT NULL, ");
            sql.Append("ON_LEVEL_BASE INTEGER NOT NULL, ");
            sql.Append("OFF_LEVEL_PEAK INTEGER NOT NULL, ");
            sql.Append("ON_LEVEL_PEAK INTEGER NOT NULL, ");
            sql.Append("ALARM_LEVEL INTEGER NOT NULL, ");
            sql.Append("STOPPING_TIME INTEGER NOT NULL, ");
            sql.Append("MAX_ON_TIME INTEGER NOT NULL, ");
            sql.Append("START_DELAY INTEGER NOT NULL, ");
            sql.Append("ALARM_DELAY INTEGER NOT NULL, ");
            sql.Append("FORCED_START_INTERVAL INTEGER NOT NULL, ");
            sql.Append("FORCED_START_DURATION INTEGER NOT NULL, ");
            sql.Append("HAS_COMPRESSOR INTEGER NOT NULL, ");
            sql.Append("ALARM_HANDLING TEXT NOT NULL, ");
            sql.Append("RELAY_PUMP_ONE TEXT NOT NULL, ");
            sql.Append("RELAY_PUMP_TWO TEXT NOT NULL, ");
            // Columns from here on carry no NOT NULL, matching the plain types UpgradeTable adds
            // with ALTER TABLE, so rows written before those additions hold NULL in them.
            sql.Append("VERSION_PCM_HARDWARE INTEGER, ");
            sql.Append("VERSION_PCM_SOFTWARE INTEGER, ");
            sql.Append("LED_DRY_RUNNING_PROTECTION INTEGER, ");
            sql.Append("LED_REMOTE_LOCK INTEGER, ");
            sql.Append("LED_LEAKAGE_MONITORING_P1 INTEGER, ");
            sql.Append("LED_LEAKAGE_MONITORING_P2 INTEGER, ");
            sql.Append("DATA_SET_VERSION INTEGER, ");
            sql.Append("EXTERNAL_ENGINE_PROTECTION INTEGER, ");
            sql.Append("DRY_RUNNING_PROTECTION INTEGER, ");
            sql.Append("LEAKAGE_MONITORING INTEGER, ");
            sql.Append("STOP_ON_LEAKAGE INTEGER, ");
            sql.Append("OUTLET_230_VOLT TEXT, ");
            sql.Append("DATA_SET_DESCRIPTION TEXT ");
            sql.Append(")");
            return sql.ToString();
        }

        /// <summary>
        /// Brings an older HISTORIC_DATA table up to the current column set. The version checks are
        /// independent ifs rather than else-ifs. A database at or below OLD_DATABASE_VERSION_TWO
        /// therefore receives both batches in order, while one above it but at or below
        /// OLD_DATABASE_VERSION_ELEVEN receives only the second. Because ALTER TABLE appends
        /// columns, each batch must add them in the order they appear at the end of GetCreateTable,
        /// or the positional reads in MapToObject will mismatch.
        /// </summary>
        internal override void UpgradeTable(Android.Database.Sqlite.SQLiteDatabase db, int oldVersion, int newVersion)
        {
            // Equal versions mean there is nothing to migrate, so the method returns before
            // issuing any ALTER TABLE; SQLite rejects adding a column that already exists.
            if (oldVersion == newVersion)
            {
                return;
            }

            if (oldVersion <= DataHandler.OLD_DATABASE_VERSION_TWO)
            {
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "VERSION_PCM_HARDWARE", "INTEGER", null);
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "VERSION_PCM_SOFTWARE", "INTEGER", null);
            }

            if (oldVersion <= DataHandler.OLD_DATABASE_VERSION_ELEVEN)
            {
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "LED_DRY_RUNNING_PROTECTION", "INTEGER", null);
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "LED_REMOTE_LOCK", "INTEGER", null);
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "LED_LEAKAGE_MONITORING_P1", "INTEGER", null);
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "LED_LEAKAGE_MONITORING_P2", "INTEGER", null);
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "DATA_SET_VERSION", "INTEGER", null);
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "EXTERNAL_ENGINE_PROTECTION", "INTEGER", null);
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "DRY_RUNNING_PROTECTION", "INTEGER", null);
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "LEAKAGE_MONITORING", "INTEGER", null);
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "STOP_ON_LEAKAGE", "INTEGER", null);
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "OUTLET_230_VOLT", "TEXT", null);
                AddColumnToTable(db, HISTORIC_DATA_TABLE, "DATA_SET_DESCRIPTION", "TEXT", null);
                // Runs only after all eleven new columns exist, because TryToSwitchVersions reads
                // whole rows through MapToObject, which expects every column up to
                // DATA_SET_DESCRIPTION.
                TryToSwitchVersions(db);
            }
        }

        /// <summary>
        /// Rewrites every stored row so that the hardware and software version columns trade
        /// values: each row's software value goes into VERSION_PCM_HARDWARE and its hardware value
        /// into VERSION_PCM_SOFTWARE. For example, a row read with hardware 3 and software 7 is
        /// updated to hardware 7 and software 3. Rows are read in full mode and updated one at a
        /// time by ID. Any exception is caught and discarded, so a failure during the updates
        /// leaves earlier rows changed and later rows untouched, and the upgrade carries on.
        /// </summary>
        private void TryToSwitchVersions(Android.Database.Sqlite.SQLiteDatabase db)
        {
            try
            {
                // A query whose arguments are all null selects every column of every row in table
                // order, which is what the positional MapToObject needs.
                ICursor cursor = db.Query(HISTORIC_DATA_TABLE, null, null, null, null, null, null);
                if (cursor != null)
                {
                    // MoveToFirst is required because MapToObjectList maps the current row before
                    // advancing; on an empty table Count is 0, so the list comes back empty.
                    cursor.MoveToFirst();
                    List<HistoricData> historicDatas = MapToObjectList(cursor, false);
                    if (historicDatas != null && historicDatas.Count > 0)
                    {
                        foreach (HistoricData data in historicDatas)
                        {
                            ContentValues contentValues = new ContentValues();
                            contentValues.Put("VERSION_PCM_HARDWARE", data.VersionPCMSoftware);
                            contentValues.Put("VERSION_PCM_SOFTWARE", data.VersionPCMHardware);
                            // The where clause is built from the row's numeric id, so each update
                            // touches only the row just read.
                            db.Update(HISTORIC_DATA_TABLE, contentValues, "ID=" + data.Id, null);
                        }
                    }
                    cursor.Close();
                }
            }
            catch (Exception) {}
        }
    }
}
