/*
 * Converts the DataSet object to and from rows of one SQLite table and supplies that table's SQL
 * definition and upgrade steps. MapToSQL builds the column values for a write, MapToObject and
 * MapToObjectList read rows back from a cursor, and GetCreateTable and UpgradeTable define and
 * extend the table. These methods must agree on the same column names. MapToObject also depends on
 * the order in which the query returns its columns. The columns added by the upgrade are nullable,
 * so rows written before the upgrade can hold nulls that the reader replaces with default values.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using DorraBex.helper;
using DorraBex.objects;
using System;
using System.Text;
using Object = System.Object;
using DorraBex.enums;

namespace com.synelix.dorrabex.core.objects.orm {
    /// <summary>
    /// Overrides the generic mapper for DataSet; the helpers it calls (MapEnum, GetIntFromNullable,
    /// AddColumnToTable) and the table-name constants come from the Mapper base.
    /// </summary>
    class DataSetMapper : Mapper<DataSet> {
        /// <summary>
        /// The row id comes from the id parameter, not from dataSet.Id, so the caller decides which
        /// key the written row gets.
        /// </summary>
        internal override ContentValues MapToSQL(DataSet dataSet, long id) {
            ContentValues contentValues = new ContentValues();

            contentValues.Put("ID", id);

            // mandatory fields
            contentValues.Put("DATA_SET_NAME", dataSet.DataSetName);
            // Boolean properties are written through ContentValues and read back by comparing the
            // stored integer with 1, so any stored value other than 1 reads as false.
            contentValues.Put("ONLINE_DATA_SET", dataSet.OnlineDataSet);

            contentValues.Put("SINGLE_PUMP", dataSet.SinglePump);
            // MeasuringSystem is stored as its ToString text, and MapToObject reads the same
            // column back through MapEnum with FLOAT as the fallback.
            contentValues.Put("MEASURING_SYSTEM", dataSet.MeasuringSystem.ToString());
            contentValues.Put("ENGINE_PROTECTION", dataSet.EngineProtection);
            contentValues.Put("ATEX_MODE", dataSet.AtexMode);
            contentValues.Put("PEAK_LOAD", dataSet.PeakLoad);
            // Enum columns are TEXT in the table, so the value written here must be something the
            // reading MapEnum call can turn back into the same enum.
            contentValues.Put("SWITCH_OVER", MapEnum(dataSet.SwitchOver));
            contentValues.Put("MEASURING_RANGE", dataSet.MeasuringRange);
            contentValues.Put("FLOAT_TYPE", MapEnum(dataSet.FloatType));
            contentValues.Put("NOMINAL_CURRENT_ONE", dataSet.NominalCurrentOne);
            contentValues.Put("NOMINAL_CURRENT_TWO", dataSet.NominalCurrentTwo);
            contentValues.Put("OFF_LEVEL_BASE", dataSet.OffLevelBase);
            contentValues.Put("ON_LEVEL_BASE", dataSet.OnLevelBase);
            contentValues.Put("OFF_LEVEL_PEAK", dataSet.OffLevelPeak);
            contentValues.Put("ON_LEVEL_PEAK", dataSet.OnLevelPeak);
            contentValues.Put("ALARM_LEVEL", dataSet.AlarmLevel);
            contentValues.Put("STOPPING_TIME", dataSet.StoppingTime);
            contentValues.Put("MAX_ON_TIME", dataSet.MaxOnTime);
            contentValues.Put("START_DELAY", dataSet.StartDelay);
            contentValues.Put("ALARM_DELAY", dataSet.AlarmDelay);
            contentValues.Put("FORCED_START_INTERVAL", dataSet.ForcedStartInterval);
            contentValues.Put("FORCED_START_DURATION", dataSet.ForcedStartDuration);
            contentValues.Put("HAS_COMPRESSOR", dataSet.HasCompressor);
            contentValues.Put("ALARM_HANDLING", MapEnum(dataSet.AlarmHandling));
            contentValues.Put("RELAY_PUMP_ONE", MapEnum(dataSet.RelayPumpOne));
            contentValues.Put("RELAY_PUMP_TWO", MapEnum(dataSet.RelayPumpTwo));
            // additional fields from here
            contentValues.Put("DATA_SET_VERSION", dataSet.DataSetVersion);
            // These columns exist in old databases only after UpgradeTable has added them, which
            // is why the table declares them as nullable.
            contentValues.Put("EXTERNAL_ENGINE_PROTECTION", dataSet.ExternalEngineProtection);
            contentValues.Put("DRY_RUNNING_PROTECTION", dataSet.DryRunningProtection);
            contentValues.Put("LEAKAGE_MONITORING", dataSet.LeakageMonitoring);
            contentValues.Put("STOP_ON_LEAKAGE", dataSet.StopOnLeakage);
            contentValues.Put("OUTLET_230_VOLT", MapEnum(dataSet.Outlet230Volt));
            contentValues.Put("DATA_SET_DESCRIPTION", dataSet.DataSetDescription);
            
            return contentValues;
        }

        /// <summary>
        /// Reads the row under the cursor's current position without moving it; with forOverview
        /// the query must return only ID, name, online flag and description, in that order.
        /// </summary>
        internal override DataSet MapToObject(ICursor cursor, bool forOverview) {
            DataSet dataSet = new DataSet();
            // Every read takes its column position from pointer.Next(), so the code depends on
            // each call yielding the following column; reordering, adding or removing a read
            // shifts all later fields onto the wrong columns.
            Pointer pointer = new Pointer();
            
            // first three fields always the same
            dataSet.Id = cursor.GetLong(pointer.Next());
            dataSet.DataSetName = cursor.GetString(pointer.Next());
            dataSet.OnlineDataSet = (cursor.GetInt(pointer.Next()) == 1);
            if (forOverview) {
                // In overview mode the description is the fourth column, while in the full layout
                // it is the last one.
                dataSet.DataSetDescription = cursor.GetString(pointer.Next());
            } else {
                // The full branch reads the columns in the same order that GetCreateTable declares
                // them, so a query returning every column in table order lines up with it.
                dataSet.SinglePump = (cursor.GetInt(pointer.Next()) == 1);
                // The second argument to MapEnum is the fallback value for this column's enum,
                // such as FLOAT here and NONE, ONE, BLINKING, NC and UNUSED below.
                dataSet.MeasuringSystem = MapEnum(cursor.GetString(pointer.Next()), MeasuringSystem.FLOAT);
                dataSet.EngineProtection = (cursor.GetInt(pointer.Next()) == 1);
                dataSet.AtexMode = (cursor.GetInt(pointer.Next()) == 1);
                dataSet.PeakLoad = (cursor.GetInt(pointer.Next()) == 1);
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
                dataSet.HasCompressor = (cursor.GetInt(pointer.Next()) == 1);
                dataSet.AlarmHandling = MapEnum(cursor.GetString(pointer.Next()), AlarmHandling.BLINKING);
                dataSet.RelayPumpOne = MapEnum(cursor.GetString(pointer.Next()), RelayType.NC);
                dataSet.RelayPumpTwo = MapEnum(cursor.GetString(pointer.Next()), RelayType.NC);
                // These five columns can be null in rows written before the upgrade. The fallbacks
                // make DataSetVersion read as 1 and each flag read as false (0 is not 1).
                dataSet.DataSetVersion = GetIntFromNullable(cursor, pointer.Next(), 1);
                dataSet.ExternalEngineProtection = (GetIntFromNullable(cursor, pointer.Next(), 0) == 1);
                dataSet.DryRunningProtection = (GetIntFromNullable(cursor, pointer.Next(), 0) == 1);
                dataSet.LeakageMonitoring = (GetIntFromNullable(cursor, pointer.Next(), 0) == 1);
                dataSet.StopOnLeakage = (GetIntFromNullable(cursor, pointer.Next(), 0) == 1);
                // OUTLET_230_VOLT is also nullable, and rows from before the upgrade rely on
                // MapEnum's fallback UNUSED.
                dataSet.Outlet230Volt = MapEnum(cursor.GetString(pointer.Next()), Outlet230Volt.UNUSED);
                dataSet.DataSetDescription = cursor.GetString(pointer.Next());
            }

            return dataSet;
        }

        /// <summary>
        /// The cursor must already be on its first row, because the do-while maps the current row
        /// before the first MoveToNext call. A cursor with no rows gives an empty list.
        /// </summary>
        internal override List<DataSet> MapToObjectList(ICursor cursor, bool forOverview) {
            List<DataSet> dataSetList = new List<DataSet>();

            if (cursor.Count > 0) {
                // Stops when MoveToNext returns false after the last row, so a one-row cursor
                // gives one element.
                do {
                    dataSetList.Add(MapToObject(cursor, forOverview));
                } while (cursor.MoveToNext());
            }

            return dataSetList;
        }

        /// <summary>
        /// Builds the CREATE TABLE statement by concatenating the statement start, the table name
        /// and the column definitions. The primary-key text is appended before the other columns.
        /// </summary>
        internal override string GetCreateTable() {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(CREATE_TABLE_START);
            stringBuilder.Append(DATA_SET_TABLE);
            stringBuilder.Append("(");
            stringBuilder.Append(PRIMARY_KEY_COLUMN);
            // Every column up to RELAY_PUMP_TWO is NOT NULL, so MapToSQL must always supply a
            // value for each of them.
            stringBuilder.Append("DATA_SET_NAME TEXT NOT NULL, ");
            stringBuilder.Append("ONLINE_DATA_SET INTEGER NOT NULL, ");
            stringBuilder.Append("SINGLE_PUMP INTEGER NOT NULL, ");
            stringBuilder.Append("MEASURING_SYSTEM TEXT NOT NULL, ");
            stringBuilder.Append("ENGINE_PROTECTION INTEGER NOT NULL, ");
            stringBuilder.Append("ATEX_MODE INTEGER NOT NULL, ");
            stringBuilder.Append("PEAK_LOAD INTEGER NOT NULL, ");
            stringBuilder.Append("SWITCH_OVER TEXT NOT NULL, ");
            stringBuilder.Append("MEASURING_RANGE INTEGER NOT NULL, ");
            stringBuilder.Append("FLOAT_TYPE TEXT NOT NULL, ");
            stringBuilder.Append("NOMINAL_CURRENT_ONE INTEGER NOT NULL, ");
            stringBuilder.Append("NOMINAL_CURRENT_TWO INTEGER NOT NULL, ");
            stringBuilder.Append("OFF_LEVEL_BASE INTEGER NOT NULL, ");
            stringBuilder.Append("ON_LEVEL_BASE INTEGER NOT NULL, ");
            stringBuilder.Append("OFF_LEVEL_PEAK INTEGER NOT NULL, ");
            stringBuilder.Append("ON_LEVEL_PEAK INTEGER NOT NULL, ");
            stringBuilder.Append("ALARM_LEVEL INTEGER NOT NULL, ");
            stringBuilder.Append("STOPPING_TIME INTEGER NOT NULL, ");
            stringBuilder.Append("MAX_ON_TIME INTEGER NOT NULL, ");
            stringBuilder.Append("START_DELAY INTEGER NOT NULL, ");
            stringBuilder.Append("ALARM_DELAY INTEGER NOT NULL, ");
            stringBuilder.Append("FORCED_START_INTERVAL INTEGER NOT NULL, ");
            stringBuilder.Append("FORCED_START_DURATION INTEGER NOT NULL, ");
            stringBuilder.Append("HAS_COMPRESSOR INTEGER NOT NULL, ");
            stringBuilder.Append("ALARM_HANDLING TEXT NOT NULL, ");
            stringBuilder.Append("RELAY_PUMP_ONE TEXT NOT NULL, ");
            stringBuilder.Append("RELAY_PUMP_TWO TEXT NOT NULL, ");
            // The later columns have no NOT NULL constraint, which matches the columns that
            // UpgradeTable adds to existing tables.
            stringBuilder.Append("DATA_SET_VERSION INTEGER, ");
            stringBuilder.Append("EXTERNAL_ENGINE_PROTECTION INTEGER, ");
            stringBuilder.Append("DRY_RUNNING_PROTECTION INTEGER, ");
            stringBuilder.Append("LEAKAGE_MONITORING INTEGER, ");
            stringBuilder.Append("STOP_ON_LEAKAGE INTEGER, ");
            stringBuilder.Append("OUTLET_230_VOLT TEXT, ");
            // This is the last column, so it has no trailing comma before the closing parenthesis.
            stringBuilder.Append("DATA_SET_DESCRIPTION TEXT ");
            stringBuilder.Append(")");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Adds the columns that older schemas lack. SQLite appends added columns at the end, and
        /// they are added here in the same order as in GetCreateTable, so upgraded tables keep the
        /// layout that MapToObject reads.
        /// </summary>
        internal override void UpgradeTable(SQLiteDatabase db, int oldVersion, int newVersion) {
            // When the versions are equal, nothing is changed.
            if (oldVersion == newVersion) { return; }
            // The checks are separate ifs, not else-ifs, so a database that meets both conditions
            // gets every missing column in a single upgrade.
            if (oldVersion <= DataHandler.OLD_DATABASE_VERSION_TEN) {
                AddColumnToTable(db, DATA_SET_TABLE, "DATA_SET_VERSION", "INTEGER", null);
            }
            // Adds the six nullable columns introduced together. Existing rows keep nulls in them
            // until they are written again.
            if (oldVersion <= DataHandler.OLD_DATABASE_VERSION_ELEVEN) {
                AddColumnToTable(db, DATA_SET_TABLE, "EXTERNAL_ENGINE_PROTECTION", "INTEGER", null);
                AddColumnToTable(db, DATA_SET_TABLE, "DRY_RUNNING_PROTECTION", "INTEGER", null);
                AddColumnToTable(db, DATA_SET_TABLE, "LEAKAGE_MONITORING", "INTEGER", null);
                AddColumnToTable(db, DATA_SET_TABLE, "STOP_ON_LEAKAGE", "INTEGER", null);
                AddColumnToTable(db, DATA_SET_TABLE, "OUTLET_230_VOLT", "TEXT", null);
                AddColumnToTable(db, DATA_SET_TABLE, "DATA_SET_DESCRIPTION", "TEXT", null);
            }
        }
    }
}
