/*
 * Exercises DataHandler's SQLite storage through both the app screens and the handler's own
 * methods, with each test using a fresh data directory set on Host. Fill writes a distinct value
 * into every simple property by reflection, and AssertSame reads the same properties back.
 * Together they let the round trip cover settings, data sets and historic readouts without naming
 * any field. Readout builds a complete historic record that several tests reuse. VersionTwo lays
 * down an older schema that already holds rows, so the upgrade test can check both the migrated
 * data and a full round trip on top of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Database.Sqlite;
using Android.StandIn;
using Android.Widget;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.objects.orm;
using DorraBex.enums;
using DorraBex.objects;
using Xunit;

namespace DorraBex.Tests
{
    // DataHandler on the stand-in's SQLite: the app's settings, data sets and historic readouts
    public class DataTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance, and xUnit makes one instance per test, so no two tests share a
        /// data directory.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dorrabex-data-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Reset runs before DataDir is set, so nothing an earlier test left in Host carries into
        /// the handler opened here.
        /// </summary>
        public DataTests()
        {
            Host.Reset();
            Host.DataDir = _dir;
        }

        /// <summary>
        /// Host is reset before the delete. An IOException from the delete is swallowed, so a
        /// directory that cannot be removed does not fail the test.
        /// </summary>
        public void Dispose()
        {
            Host.Reset();
            try
            {
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Each call builds a new handler. AssertRoundTrips writes with one and reads with another,
        /// so its checks do not rest on a single handler instance.
        /// </summary>
        private static DataHandler Open() => new DataHandler(Host.AppContext);

        /// <summary>
        /// Picks writable properties, public or not, that are declared in the DorraBex.objects
        /// namespace and are a primitive, enum, string or DateTime, minus the names in skip. Nested
        /// objects and lists are never picked, which is why Readout fills DataSet and RealTimeData
        /// on their own.
        /// </summary>
        private static IEnumerable<PropertyInfo> Fields(object o, string[] skip) => o.GetType()
            .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(p => p.DeclaringType.Namespace == "DorraBex.objects" && p.CanWrite && !skip.Contains(p.Name)
                && (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string) || p.PropertyType == typeof(DateTime)));

        // every field a value of its own; in round r a bool gets bit r of its number, so no two bools agree in all rounds
        private static T Fill<T>(T o, int round, params string[] skip)
        {
            // i numbers the picked properties from 1, in reflection order, and every value is
            // built from i and round.
            int i = 0;
            foreach (PropertyInfo p in Fields(o, skip))
            {
                Type t = p.PropertyType;
                i++;
                // Round 2, fifth property: a bool gets (5>>2)&1 = 1, so true; a string gets
                // "v2-5"; a DateTime gets year 2022 plus 5 minutes; an enum with 3 values gets
                // element (5+2)%3 = 1; any other primitive gets 205, converted to its type.
                p.SetValue(o, t == typeof(bool) ? ((i >> round) & 1) == 1
                    : t == typeof(string) ? $"v{round}-{i}"
                    : t == typeof(DateTime) ? new DateTime(2020 + round, 3, 1, 12, 0, 0).AddMinutes(i)
                    : t.IsEnum ? Enum.GetValues(t).GetValue((i + round) % Enum.GetValues(t).Length)
                    : Convert.ChangeType(100 * round + i, t));
            }
            return o;
        }

        /// <summary>
        /// Only the properties Fields picks on expected's type are read, and object.Equals compares
        /// boxed values by value. The message names the property that differs and shows both
        /// values.
        /// </summary>
        private static void AssertSame(object expected, object actual, params string[] skip)
        {
            foreach (PropertyInfo p in Fields(expected, skip))
            {
                Assert.True(Equals(p.GetValue(expected), p.GetValue(actual)), $"{p.Name}: {p.GetValue(expected)} came back as {p.GetValue(actual)}");
            }
        }

        /// <summary>
        /// Property names left out wherever a DataSet or HistoricData is filled or compared.
        /// </summary>
        private static readonly string[] NOT_STORED = { "MaintenanceSignal", "MaintenanceInterval", "Password", "LastUpdate" };

        /// <summary>
        /// Id is skipped on the record itself, so it goes in without a preset key, and
        /// AddHistoricData's result supplies the key used later.
        /// </summary>
        private static HistoricData Readout(int round)
        {
            HistoricData historic = Fill(new HistoricData(), round, "Id");
            historic.DataSet = Fill(new DataSet(), round, NOT_STORED);
            historic.RealTimeData = Fill(new RealTimeData(), round);
            // Codes depend on round so the lists differ between rounds. The second incident leaves
            // Date at its default, so an unset date is compared too.
            historic.RealTimeData.EventList = new List<Incivent> { new Incivent(false) { Code = 10 + round, Date = new DateTime(2021, 5, 1), Acknowledged = true } };
            historic.RealTimeData.IncidentList = new List<Incivent> { new Incivent(true) { Code = 20 + round, Date = new DateTime(2021, 6, 1) }, new Incivent(true) { Code = 30 + round } };
            return historic;
        }

        /// <summary>
        /// Compares in order on four values per entry, so a lost, extra or reordered entry fails.
        /// </summary>
        private static void AssertIncivents(List<Incivent> expected, List<Incivent> actual)
        {
            Assert.Equal(expected.Select(e => (e.Incident, e.Code, e.Date, e.Acknowledged)), actual.Select(e => (e.Incident, e.Code, e.Date, e.Acknowledged)));
        }

        [Fact]
        public void SettingsDataSetsAndHistoryAreStillThereAfterARestart()
        {
            using var app = new AppSession();
            // Spinner position 4 is the fifth entry, and it is read back as SelectedItemPosition 4
            // after the restart.
            app.Do("drawer 11", "tap fab_settings_sp_autoSyncInterval 4", "tap fab_settings_sw_showErrorCodes");
            ServtoothCore.GetInstance().DataHandler.AddDataSet(new DataSet { DataSetName = "MY-OWN" });
            ServtoothCore.GetInstance().DataHandler.AddHistoricData(Readout(1));
            app.Restart();
            app.Do("drawer 11");
            Assert.Equal(4, app.Find<Spinner>("fab_settings_sp_autoSyncInterval").SelectedItemPosition);
            Assert.True(app.Find<Switch>("fab_settings_sw_showErrorCodes").Checked);
            // The printed screens for drawer 4 and drawer 6 must still hold the data-set name and
            // the readout's name.
            Assert.Contains("MY-OWN", app.Do("drawer 4"));
            Assert.Contains(Readout(1).Name, app.Do("drawer 6"));
        }

        [Fact]
        public void EachObjectKindComesBackWithEveryField() => AssertRoundTrips();

        /// <summary>
        /// Six rounds, each storing new values and reading them back through handlers other than
        /// the writer. Settings are checked directly; a data set and a readout are checked first
        /// through their overview entries and then through the full load. The upgrade test runs
        /// this again on a migrated database.
        /// </summary>
        private static void AssertRoundTrips()
        {
            for (int round = 0; round < 6; round++)
            {
                ServtoothSettings settings = Fill(new ServtoothSettings(), round, "Id");
                Open().UpdateSettings(settings);
                AssertSame(settings, Open().GetSettings(), "Id");

                DataHandler handler = Open();
                DataSet dataSet = handler.AddDataSet(Fill(new DataSet(), round, NOT_STORED));
                // On the overview entry only the name, online flag and description are compared.
                // The full load made from that entry is then compared on every picked field.
                DataSet overview = handler.GetDataSetOverviewList().Single(d => d.Id == dataSet.Id);
                Assert.Equal((dataSet.DataSetName, dataSet.OnlineDataSet, dataSet.DataSetDescription), (overview.DataSetName, overview.OnlineDataSet, overview.DataSetDescription));
                AssertSame(dataSet, handler.LoadCompleteDataSets(new List<DataSet> { overview }).Single(), NOT_STORED);

                HistoricData historic = handler.AddHistoricData(Readout(round));
                HistoricData listed = handler.GetHistoricDataOverviewList().Single(h => h.Id == historic.Id);
                // The listed readout is matched by the Id that AddHistoricData returned and is
                // compared on name and save time only.
                Assert.Equal((historic.Name, historic.SavedOn), (listed.Name, listed.SavedOn));
                HistoricData loaded = handler.LoadCompleteHistoricDataObjects(new List<HistoricData> { listed }).Single();
                AssertSame(historic, loaded, NOT_STORED);
                // Id is excluded from the nested data set and the real-time data, so their keys
                // are not compared.
                AssertSame(historic.DataSet, loaded.DataSet, NOT_STORED.Append("Id").ToArray());
                AssertSame(historic.RealTimeData, loaded.RealTimeData, "Id");
                AssertIncivents(historic.RealTimeData.EventList, loaded.RealTimeData.EventList);
                AssertIncivents(historic.RealTimeData.IncidentList, loaded.RealTimeData.IncidentList);
            }
        }

        [Fact]
        public void ARemovedReadoutTakesItsIncidentsAndEventsAlongAndOnlyOnlineDataSetsAreReplaced()
        {
            DataHandler handler = Open();
            HistoricData gone = handler.AddHistoricData(Readout(1));
            HistoricData kept = handler.AddHistoricData(Readout(2));
            // Removing the first of two readouts must leave only the second in the overview list.
            handler.RemoveHistoricData(gone);

            Assert.Equal(new[] { kept.Id }, handler.GetHistoricDataOverviewList().Select(h => h.Id));
            foreach (string table in new[] { "EVENTS", "INCIDENTS" })
            {
                // Rows are counted straight from both child tables by HISTORIC_ID, so leftovers of
                // the removed readout would show up even though no handler method lists them.
                using var rows = handler.ReadableDatabase.RawQuery($"SELECT COUNT(*) FROM {table} WHERE HISTORIC_ID = {gone.Id}", null);
                rows.MoveToFirst();
                Assert.Equal(0, rows.GetInt(0));
            }
            HistoricData loaded = handler.GetHistoricData(kept.Id);
            AssertIncivents(kept.RealTimeData.EventList, loaded.RealTimeData.EventList);
            AssertIncivents(kept.RealTimeData.IncidentList, loaded.RealTimeData.IncidentList);

            // One own data set and two online ones; after RemoveAllOnlineDataSets the full list
            // must hold exactly the own one.
            DataSet own = handler.AddDataSet(new DataSet { DataSetName = "OWN" });
            handler.AddDataSets(new List<DataSet> { new DataSet { DataSetName = "ON-1", OnlineDataSet = true }, new DataSet { DataSetName = "ON-2", OnlineDataSet = true } });
            Assert.True(handler.HasOnlineDataSets());
            handler.RemoveAllOnlineDataSets();
            Assert.False(handler.HasOnlineDataSets());
            Assert.Equal(new[] { own.Id }, handler.GetDataSetList().Select(d => d.Id));
        }

        // a database as version 2 of the app left it: today's tables without the columns that UpgradeTable adds later
        private sealed class VersionTwo : SQLiteOpenHelper
        {
            /// <summary>
            /// The upgrade test relies on this name and version 2, so the later Open() reads this
            /// file as an older database.
            /// </summary>
            public VersionTwo() : base(Host.AppContext, "dorrabexData", null, 2)
            {
            }

            /// <summary>
            /// Takes the CREATE TABLE text from firstLaterColumn to the end, trims closing
            /// parentheses and splits on commas, then drops each part by its first word. From A, "A
            /// INT, B TEXT)" drops A and then B, so no later definition may contain a comma.
            /// </summary>
            private static void DropFrom(SQLiteDatabase db, string table, string createTable, string firstLaterColumn)
            {
                foreach (string column in createTable.Substring(createTable.IndexOf(firstLaterColumn)).TrimEnd(')').Split(','))
                {
                    db.ExecSQL($"ALTER TABLE {table} DROP COLUMN {column.Trim().Split(' ')[0]}");
                }
            }

            /// <summary>
            /// Builds today's schema with DataHandler's own OnCreate, then inserts the rows through
            /// the current mappers while every column still exists. Only after that are the later
            /// columns dropped, which leaves rows shaped as version 2 had them.
            /// </summary>
            public override void OnCreate(SQLiteDatabase db)
            {
                Open().OnCreate(db);
                db.Insert("SETTINGS", null, new SettingsMapper().MapToSQL(new ServtoothSettings { Language = "de", DataSetSyncOnlyWlan = false, DataSetSyncInterval = SyncInterval.WEEKLY }, 101));
                db.Insert("DATA_SETS", null, new DataSetMapper().MapToSQL(new DataSet { DataSetName = "OLD", NominalCurrentOne = 63 }, 1));
                db.Insert("HISTORIC_DATA", null, new HistoricDataMapper().MapToSQL(Readout(3), 1));
                DropFrom(db, "SETTINGS", new SettingsMapper().GetCreateTable(), "ONLINE_DATA_SET_VERSION");
                DropFrom(db, "DATA_SETS", new DataSetMapper().GetCreateTable(), "DATA_SET_VERSION");
                DropFrom(db, "HISTORIC_DATA", new HistoricDataMapper().GetCreateTable(), "VERSION_PCM_HARDWARE");
            }

            /// <summary>
            /// Left empty; the test creates this database from scratch, which goes through
            /// OnCreate.
            /// </summary>
            public override void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion)
            {
            }
        }

        [Fact]
        public void ADatabaseOfAnOlderVersionIsUpgradedAndKeepsItsData()
        {
            var old = new VersionTwo();
            // Reading WritableDatabase creates the file through OnCreate, and Close releases it
            // before DataHandler opens it.
            Assert.NotNull(old.WritableDatabase);
            old.Close();

            DataHandler handler = Open();
            ServtoothSettings settings = handler.GetSettings();
            Assert.Equal(("de", false, SyncInterval.WEEKLY), (settings.Language, settings.DataSetSyncOnlyWlan, settings.DataSetSyncInterval));
            DataSet dataSet = handler.GetDataSet(1);
            // The inserted row never set DataSetVersion or Outlet230Volt, so V1 and UNUSED are the
            // values the upgraded row must carry.
            Assert.Equal(("OLD", 63, DataSet.V1, Outlet230Volt.UNUSED), (dataSet.DataSetName, dataSet.NominalCurrentOne, dataSet.DataSetVersion, dataSet.Outlet230Volt));
            Assert.Equal(Readout(3).BluetoothName, handler.GetHistoricData(1).BluetoothName);

            // the added columns sit where the mappers read them
            AssertRoundTrips();
        }
    }
}
