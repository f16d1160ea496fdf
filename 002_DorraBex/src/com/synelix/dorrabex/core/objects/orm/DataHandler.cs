/*
 * Persists settings, data sets and historic recordings in a local SQLite database through
 * Android's SQLiteOpenHelper, using mapper classes to turn objects into ContentValues and cursor
 * rows back into objects. Historic records own child rows in the EVENTS and INCIDENTS tables,
 * linked through a HISTORIC_ID column, so they are written, read and deleted together with them.
 * Row IDs are not generated by SQLite; each insert path reads MAX(ID) first and numbers new rows
 * from there. The public methods get a readable or writable database and close it when their work
 * succeeds. Settings are cached in a field that is cleared whenever they are written.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using QualeVel;
using QualeVel.Internals;
using com.synelix.dorrabex.core.objects.orm;
using DorraBex.enums;
using DorraBex.interfaces;
using DorraBex.objects;

namespace com.synelix.dorrabex.core.objects.orm
{
	/// <summary>
	/// Implements IDataHandler over SQLiteOpenHelper. Write and delete failures are logged and
	/// rethrown as ServtoothException with a failure code, while read failures are logged and
	/// returned as null (or false).
	/// </summary>
	internal class DataHandler : SQLiteOpenHelper, IDataHandler
	{
		private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(DataHandler));

		private const string DATABASE_NAME = "dorrabexData";

		/// <summary>
		/// Passed to the base helper, which calls OnCreate for a new database file and OnUpgrade
		/// when the stored version is lower than this value.
		/// </summary>
		private const int DATABASE_VERSION = 12;

		/// <summary>
		/// Schema versions below DATABASE_VERSION, one constant per earlier step from 2 to 11.
		/// </summary>
		internal const int OLD_DATABASE_VERSION_TWO = 2;

		internal const int OLD_DATABASE_VERSION_THREE = 3;

		internal const int OLD_DATABASE_VERSION_FOUR = 4;

		internal const int OLD_DATABASE_VERSION_FIVE = 5;

		internal const int OLD_DATABASE_VERSION_SIX = 6;

		internal const int OLD_DATABASE_VERSION_SEVEN = 7;

		internal const int OLD_DATABASE_VERSION_EIGHT = 8;

		internal const int OLD_DATABASE_VERSION_NINE = 9;

		internal const int OLD_DATABASE_VERSION_TEN = 10;

		internal const int OLD_DATABASE_VERSION_ELEVEN = 11;

		/// <summary>
		/// Cached settings: null means not loaded yet. GetSettings fills it and UpdateSettings
		/// resets it to null.
		/// </summary>
		private ServtoothSettings _settings;

		public DataHandler(Context context)
			: base(context, DATABASE_NAME, null, DATABASE_VERSION)
		{
		}

		/// <summary>
		/// Creates the five tables. Events and incidents share the InciventMapper class, and its
		/// flag selects which of the two tables it describes.
		/// </summary>
		public override void OnCreate(SQLiteDatabase db)
		{
			SettingsMapper settingsMapper = new SettingsMapper();
			DataSetMapper dataSetMapper = new DataSetMapper();
			HistoricDataMapper historicDataMapper = new HistoricDataMapper();
			InciventMapper incidentMapper = new InciventMapper(asIncidentMapper: true);
			InciventMapper eventMapper = new InciventMapper(asIncidentMapper: false);
			db.ExecSQL(settingsMapper.GetCreateTable());
			db.ExecSQL(dataSetMapper.GetCreateTable());
			db.ExecSQL(historicDataMapper.GetCreateTable());
			db.ExecSQL(incidentMapper.GetCreateTable());
			db.ExecSQL(eventMapper.GetCreateTable());
		}

		public override void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion)
		{
			SettingsMapper settingsMapper = new SettingsMapper();
			DataSetMapper dataSetMapper = new DataSetMapper();
			HistoricDataMapper historicDataMapper = new HistoricDataMapper();
			InciventMapper incidentMapper = new InciventMapper(asIncidentMapper: true);
			InciventMapper eventMapper = new InciventMapper(asIncidentMapper: false);
			// The create statements run on the existing database first, then each mapper applies
			// its own changes for the range oldVersion to newVersion, in the same table order as
			// OnCreate.
			OnCreate(db);
			settingsMapper.UpgradeTable(db, oldVersion, newVersion);
			dataSetMapper.UpgradeTable(db, oldVersion, newVersion);
			historicDataMapper.UpgradeTable(db, oldVersion, newVersion);
			incidentMapper.UpgradeTable(db, oldVersion, newVersion);
			eventMapper.UpgradeTable(db, oldVersion, newVersion);
		}

		public HistoricData AddHistoricData(HistoricData historicData)
		{
			try
			{
				SQLiteDatabase writableDatabase = base.WritableDatabase;
				HistoricDataMapper historicDataMapper = new HistoricDataMapper();
				InciventMapper eventMapper = new InciventMapper(asIncidentMapper: false);
				InciventMapper incidentMapper = new InciventMapper(asIncidentMapper: true);
				// The next IDs for all three tables are read once before any insert and then
				// counted up locally. For example, if EVENTS holds a maximum ID of 7 and the list
				// has three events, they get 8, 9 and 10.
				long nextId = GetNextId(writableDatabase, "HISTORIC_DATA");
				long nextEventId = GetNextId(writableDatabase, "EVENTS");
				long nextIncidentId = GetNextId(writableDatabase, "INCIDENTS");
				List<Incivent> eventList = historicData.RealTimeData.EventList;
				List<Incivent> incidentList = historicData.RealTimeData.IncidentList;
				// The parent row is inserted first under nextId, and every child row below stores
				// that same value as HISTORIC_ID.
				ContentValues contentValue = historicDataMapper.MapToSQL(historicData, nextId);
				writableDatabase.Insert("HISTORIC_DATA", null, contentValue);
				historicData.Id = nextId;
				// A null list is skipped, and an empty list inserts nothing. The caller's objects
				// get their new IDs written back in place.
				if (eventList != null)
				{
					foreach (Incivent eventItem in eventList)
					{
						AddIncivent(writableDatabase, eventMapper, eventItem, nextEventId, nextId);
						eventItem.Id = nextEventId;
						nextEventId++;
					}
				}
				if (incidentList != null)
				{
					foreach (Incivent incidentItem in incidentList)
					{
						AddIncivent(writableDatabase, incidentMapper, incidentItem, nextIncidentId, nextId);
						incidentItem.Id = nextIncidentId;
						nextIncidentId++;
					}
				}
				writableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				throw ServtoothException.Create(ServtoothFailure.PERSISTENCE_W_HISTORIC_FAILED, ex);
			}
			return historicData;
		}

		/// <summary>
		/// Adds the HISTORIC_ID link column to the mapped values and inserts into whichever table
		/// the mapper names, so one helper serves both events and incidents.
		/// </summary>
		private void AddIncivent(SQLiteDatabase db, InciventMapper mapper, Incivent incivent, long inciventId, long idRef)
		{
			ContentValues contentValue = mapper.MapToSQL(incivent, inciventId);
			contentValue.Put("HISTORIC_ID", idRef);
			db.Insert(mapper.InciventTableName, null, contentValue);
		}

		/// <summary>
		/// Unlike the write methods, this does not throw: any failure is logged and turned into a
		/// null result.
		/// </summary>
		public HistoricData GetHistoricData(long id)
		{
			HistoricData result;
			try
			{
				SQLiteDatabase readableDatabase = base.ReadableDatabase;
				HistoricDataMapper historicDataMapper = new HistoricDataMapper();
				InciventMapper eventMapper = new InciventMapper(asIncidentMapper: false);
				InciventMapper incidentMapper = new InciventMapper(asIncidentMapper: true);
				result = GetHistoricDataInner(readableDatabase, id, historicDataMapper, eventMapper, incidentMapper);
				readableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Reloads each overview entry with all its columns and child lists. Entries that come back
		/// null are left out, but any exception discards the whole list and returns null rather
		/// than a partial one.
		/// </summary>
		public List<HistoricData> LoadCompleteHistoricDataObjects(List<HistoricData> overviewHistoricDataList)
		{
			List<HistoricData> result = new List<HistoricData>();
			try
			{
				SQLiteDatabase readableDatabase = base.ReadableDatabase;
				HistoricDataMapper historicDataMapper = new HistoricDataMapper();
				InciventMapper eventMapper = new InciventMapper(asIncidentMapper: false);
				InciventMapper incidentMapper = new InciventMapper(asIncidentMapper: true);
				foreach (HistoricData overviewHistoricData in overviewHistoricDataList)
				{
					HistoricData historicDataInner = GetHistoricDataInner(readableDatabase, overviewHistoricData.Id, historicDataMapper, eventMapper, incidentMapper);
					if (historicDataInner != null)
					{
						result.Add(historicDataInner);
					}
				}
				readableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Shared by the single and bulk loaders so they can reuse one open database and one set of
		/// mappers. It makes three queries: the parent row, then its events, then its incidents.
		/// </summary>
		private HistoricData GetHistoricDataInner(SQLiteDatabase db, long id, HistoricDataMapper historicDataMapper, InciventMapper eventMapper, InciventMapper incidentMapper)
		{
			ICursor cursor = db.Query("HISTORIC_DATA", null, "ID = " + id.ToString(), null, null, null, null);
			HistoricData historicData;
			if (cursor != null)
			{
				cursor.MoveToFirst();
				try
				{
					// The cursor is positioned on the first matching row, and the mapper reads
					// that row in full mode (false).
					historicData = historicDataMapper.MapToObject(cursor, false);
				}
				finally
				{
					// The finally block closes the cursor even if mapping throws, and the
					// exception still reaches the caller's catch.
					cursor.Close();
				}
			}
			else
			{
				return null;
			}
			cursor = db.Query("EVENTS", null, "HISTORIC_ID = " + id.ToString(), null, null, null, null);
			if (cursor != null)
			{
				cursor.MoveToFirst();
				// Replaces the event list on RealTimeData with whatever rows carry this
				// HISTORIC_ID, possibly none.
				historicData.RealTimeData.EventList = eventMapper.MapToObjectList(cursor, false);
				cursor.Close();
			}
			cursor = db.Query("INCIDENTS", null, "HISTORIC_ID = " + id.ToString(), null, null, null, null);
			if (cursor != null)
			{
				cursor.MoveToFirst();
				historicData.RealTimeData.IncidentList = incidentMapper.MapToObjectList(cursor, false);
				cursor.Close();
			}
			return historicData;
		}

		public List<HistoricData> GetHistoricDataOverviewList()
		{
			List<HistoricData> result;
			try
			{
				SQLiteDatabase readableDatabase = base.ReadableDatabase;
				HistoricDataMapper historicDataMapper = new HistoricDataMapper();
				// The overview reads only ID, name and save time, ordered by SAVED_ON with SQL's
				// default ascending order, and the mapper is told it is mapping this reduced
				// column set.
				string[] columns = new string[3] { "ID", "HISTORIC_DATA_NAME", "SAVED_ON" };
				ICursor cursor = readableDatabase.Query("HISTORIC_DATA", columns, null, null, null, null, "SAVED_ON");
				if (cursor != null)
				{
					cursor.MoveToFirst();
					result = historicDataMapper.MapToObjectList(cursor, forOverview: true);
					cursor.Close();
				}
				else
				{
					result = null;
				}
				readableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				result = null;
			}
			return result;
		}

		public void RemoveHistoricData(HistoricData toBeDeleted)
		{
			try
			{
				SQLiteDatabase writableDatabase = base.WritableDatabase;
				RemoveInner(writableDatabase, toBeDeleted);
				writableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				throw ServtoothException.Create(ServtoothFailure.PERSISTENCE_D_HISTORIC_FAILED, ex);
			}
		}

		public void RemoveHistoricData(List<HistoricData> toBeDeleted)
		{
			try
			{
				SQLiteDatabase writableDatabase = base.WritableDatabase;
				foreach (HistoricData item in toBeDeleted)
				{
					RemoveInner(writableDatabase, item);
				}
				writableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				throw ServtoothException.Create(ServtoothFailure.PERSISTENCE_D_HISTORIC_FAILED, ex);
			}
		}

		/// <summary>
		/// Records with an Id of zero or less are skipped silently. Child events and incidents are
		/// deleted before the parent row, so no child is left pointing at a removed HISTORIC_ID.
		/// </summary>
		private void RemoveInner(SQLiteDatabase db, HistoricData toBeDeleted)
		{
			if (toBeDeleted.Id > 0)
			{
				db.Delete("EVENTS", "HISTORIC_ID = " + toBeDeleted.Id.ToString(), null);
				db.Delete("INCIDENTS", "HISTORIC_ID = " + toBeDeleted.Id.ToString(), null);
				db.Delete("HISTORIC_DATA", "ID = " + toBeDeleted.Id.ToString(), null);
			}
		}

		public DataSet AddDataSet(DataSet dataSet)
		{
			try
			{
				SQLiteDatabase writableDatabase = base.WritableDatabase;
				DataSetMapper dataSetMapper = new DataSetMapper();
				long nextId = GetNextId(writableDatabase, "DATA_SETS");
				AddDataSetInner(writableDatabase, dataSetMapper, dataSet, nextId);
				dataSet.Id = nextId;
				writableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				throw ServtoothException.Create(ServtoothFailure.PERSISTENCE_W_DATA_SET_FAILED, ex);
			}
			return dataSet;
		}

		public void AddDataSets(List<DataSet> dataSets)
		{
			try
			{
				SQLiteDatabase writableDatabase = base.WritableDatabase;
				DataSetMapper dataSetMapper = new DataSetMapper();
				// A single starting ID is read, and post-increment gives each set the current
				// value before advancing. If MAX(ID) is 4, three sets get 5, 6 and 7.
				long id = GetNextId(writableDatabase, "DATA_SETS");
				foreach (DataSet dataSet in dataSets)
				{
					AddDataSetInner(writableDatabase, dataSetMapper, dataSet, id);
					dataSet.Id = id++;
				}
				writableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				throw ServtoothException.Create(ServtoothFailure.PERSISTENCE_W_DATA_SET_FAILED, ex);
			}
		}

		/// <summary>
		/// Used by both the single and bulk add paths. The caller supplies the ID and assigns it
		/// back to the object after the insert.
		/// </summary>
		private void AddDataSetInner(SQLiteDatabase db, DataSetMapper mapper, DataSet dataSet, long id)
		{
			ContentValues contentValue = mapper.MapToSQL(dataSet, id);
			db.Insert("DATA_SETS", null, contentValue);
		}

		public DataSet GetDataSet(long id)
		{
			DataSet result;
			try
			{
				SQLiteDatabase readableDatabase = base.ReadableDatabase;
				DataSetMapper dataSetMapper = new DataSetMapper();
				ICursor cursor = readableDatabase.Query("DATA_SETS", null, "ID = " + id.ToString(), null, null, null, null);
				if (cursor != null)
				{
					cursor.MoveToFirst();
					try
					{
						result = dataSetMapper.MapToObject(cursor, false);
					}
					finally
					{
						cursor.Close();
					}
				}
				else
				{
					result = null;
				}
				readableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				result = null;
			}
			return result;
		}

		public bool HasOnlineDataSets()
		{
			// Starting at -1 means a failed count makes the method return false instead of
			// throwing.
			long count = -1L;
			try
			{
				// The using block disposes the database handle, in place of the explicit Close
				// used elsewhere.
				using (SQLiteDatabase db = base.ReadableDatabase)
				{
					// Counts only the rows flagged as online data sets (ONLINE_DATA_SET = 1).
					count = DatabaseUtils.QueryNumEntries(db, "DATA_SETS", "ONLINE_DATA_SET = 1", null);
				}
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
			}
			return count > 0;
		}

		/// <summary>
		/// Re-queries each overview item by ID with all columns. If any query or mapping throws,
		/// the result is null rather than a partial list.
		/// </summary>
		public List<DataSet> LoadCompleteDataSets(List<DataSet> overviewDataSet)
		{
			List<DataSet> result = new List<DataSet>();
			try
			{
				SQLiteDatabase readableDatabase = base.ReadableDatabase;
				DataSetMapper dataSetMapper = new DataSetMapper();
				foreach (DataSet overviewItem in overviewDataSet)
				{
					ICursor cursor = readableDatabase.Query("DATA_SETS", null, "ID = " + overviewItem.Id.ToString(), null, null, null, null);
					if (cursor != null)
					{
						cursor.MoveToFirst();
						DataSet dataSet = dataSetMapper.MapToObject(cursor, false);
						result.Add(dataSet);
						cursor.Close();
					}
				}
				readableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				result = null;
			}
			return result;
		}

		public List<DataSet> GetDataSetList()
		{
			return GetDataSetListInner(asOverviewList: false);
		}

		public List<DataSet> GetDataSetOverviewList()
		{
			return GetDataSetListInner(asOverviewList: true);
		}

		/// <summary>
		/// Null columns selects every column for full objects. The overview mode selects four
		/// columns and passes the same flag to the mapper so it maps only those.
		/// </summary>
		private List<DataSet> GetDataSetListInner(bool asOverviewList)
		{
			List<DataSet> result;
			try
			{
				SQLiteDatabase readableDatabase = base.ReadableDatabase;
				DataSetMapper dataSetMapper = new DataSetMapper();
				string[] columns;
				if (!asOverviewList)
				{
					columns = null;
				}
				else
				{
					columns = new string[4] { "ID", "DATA_SET_NAME", "ONLINE_DATA_SET", "DATA_SET_DESCRIPTION" };
				}
				ICursor cursor = readableDatabase.Query("DATA_SETS", columns, null, null, null, null, null);
				if (cursor != null)
				{
					cursor.MoveToFirst();
					result = dataSetMapper.MapToObjectList(cursor, asOverviewList);
					cursor.Close();
				}
				else
				{
					result = null;
				}
				readableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				result = null;
			}
			return result;
		}

		public void RemoveDataSet(DataSet toBeDeleted)
		{
			try
			{
				SQLiteDatabase writableDatabase = base.WritableDatabase;
				RemoveInner(writableDatabase, toBeDeleted);
				writableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				throw ServtoothException.Create(ServtoothFailure.PERSISTENCE_D_DATA_SET_FAILED, ex);
			}
		}

		public void RemoveDataSet(List<DataSet> toBeDeleted)
		{
			try
			{
				SQLiteDatabase writableDatabase = base.WritableDatabase;
				foreach (DataSet item in toBeDeleted)
				{
					RemoveInner(writableDatabase, item);
				}
				writableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				throw ServtoothException.Create(ServtoothFailure.PERSISTENCE_D_DATA_SET_FAILED, ex);
			}
		}

		/// <summary>
		/// This overload is chosen by parameter type. It removes only the DATA_SETS row, because
		/// data sets have no child tables here, and the same Id &gt; 0 guard applies.
		/// </summary>
		private void RemoveInner(SQLiteDatabase db, DataSet toBeDeleted)
		{
			if (toBeDeleted.Id > 0)
			{
				db.Delete("DATA_SETS", "ID = " + toBeDeleted.Id.ToString(), null);
			}
		}

		public void RemoveAllOnlineDataSets()
		{
			try
			{
				SQLiteDatabase writableDatabase = base.WritableDatabase;
				// 1.ToString() yields "1", so every row flagged as an online data set is deleted.
				writableDatabase.Delete("DATA_SETS", "ONLINE_DATA_SET = " + 1.ToString(), null);
				writableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				throw ServtoothException.Create(ServtoothFailure.PERSISTENCE_W_DATA_SET_FAILED, ex);
			}
		}

		/// <summary>
		/// Loads the single settings row lazily. Any error is swallowed and replaced by a default
		/// ServtoothSettings instance, which is cached too, so later calls reuse it until
		/// UpdateSettings clears the cache.
		/// </summary>
		internal ServtoothSettings GetSettings()
		{
			if (_settings == null)
			{
				try
				{
					SQLiteDatabase readableDatabase = base.ReadableDatabase;
					SettingsMapper settingsMapper = new SettingsMapper();
					// Settings live in one row whose ID is fixed at SettingsMapper.SETTINGS_ID.
					ICursor cursor = readableDatabase.Query("SETTINGS", null, "ID = " + SettingsMapper.SETTINGS_ID.ToString(), null, null, null, null);
					if (cursor != null)
					{
						cursor.MoveToFirst();
						_settings = settingsMapper.MapToObject(cursor, false);
						cursor.Close();
					}
					readableDatabase.Close();
				}
				catch (Exception)
				{
				}
				if (_settings == null)
				{
					_settings = new ServtoothSettings();
				}
			}
			return _settings;
		}

		public void UpdateSettings(ServtoothSettings settings)
		{
			try
			{
				SQLiteDatabase writableDatabase = base.WritableDatabase;
				SettingsMapper settingsMapper = new SettingsMapper();
				ContentValues contentValue = settingsMapper.MapToSQL(settings, SettingsMapper.SETTINGS_ID);
				// Works as an upsert: Update returns the number of rows changed, and 0 means the
				// fixed settings row does not exist yet, so it is inserted.
				if (writableDatabase.Update("SETTINGS", contentValue, "ID = " + SettingsMapper.SETTINGS_ID.ToString(), null) == 0)
				{
					writableDatabase.Insert("SETTINGS", null, contentValue);
				}
				// The cache is cleared rather than set to the argument, so the next GetSettings
				// reads back what was actually stored.
				_settings = null;
				writableDatabase.Close();
			}
			catch (Exception ex)
			{
				LOGGER.Log(ex);
				throw ServtoothException.Create(ServtoothFailure.PERSISTENCE_W_SETTINGS_FAILED, null);
			}
		}

		/// <summary>
		/// Starts from the cached, loaded or default settings, stamps the new version and the local
		/// time of this sync, then saves. Saving clears the cache again.
		/// </summary>
		public void SetCurrentDataSetListVersion(string currentDataSetListVersion)
		{
			_settings = GetSettings();
			_settings.CurrentOnlineDataSetVersion = currentDataSetListVersion;
			_settings.LastDataSetSync = DateTime.Now;
			UpdateSettings(_settings);
		}

		/// <summary>
		/// Returns one more than the current highest ID in the table. For example, MAX(ID) = 41
		/// gives 42. The starting value of 1 is kept only when the query returns no cursor.
		/// </summary>
		private long GetNextId(SQLiteDatabase db, string table)
		{
			long result = 1L;
			ICursor cursor = db.RawQuery("SELECT MAX(ID) FROM " + table, null);
			if (cursor != null)
			{
				cursor.MoveToFirst();
				result = cursor.GetLong(0) + 1;
				cursor.Close();
			}
			return result;
		}

		/// <summary>
		/// Dispatches on the runtime type to the matching single-item remove. Any other
		/// ServtoothObject is ignored without error.
		/// </summary>
		internal void RemoveItem(ServtoothObject item)
		{
			if (item is DataSet)
			{
				RemoveDataSet((DataSet)item);
			}
			else if (item is HistoricData)
			{
				RemoveHistoricData((HistoricData)item);
			}
		}
	}
}
