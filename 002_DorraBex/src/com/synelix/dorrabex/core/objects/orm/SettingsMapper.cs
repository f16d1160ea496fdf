/*
 * Maps the app settings object to and from one row of the SQLite settings table, and supplies that
 * table's schema and upgrade steps. MapToSQL writes fields under column names, while MapToObject
 * reads them back by position in the table's column order. GetCreateTable and UpgradeTable must
 * define the same columns, so a new setting needs all four methods changed together. Only
 * single-row mapping is offered; list mapping throws.
 */
namespace com.synelix.dorrabex.core.objects.orm
{
	using System.Collections.Generic;

	using Pointer					= DorraBex.helper.Pointer;

	using SyncInterval				= DorraBex.enums.SyncInterval;
	using ServtoothSettings			= DorraBex.objects.ServtoothSettings;

	using ContentValues				= Android.Content.ContentValues;
	using ICursor					= Android.Database.ICursor;
	using SQLiteDatabase			= Android.Database.Sqlite.SQLiteDatabase;

	using StringBuilder				= System.Text.StringBuilder;

	/*
	 * Settings
	 */
	internal class SettingsMapper : Mapper<ServtoothSettings>
	{
	
		/* 
		 * Constants
		 */

		internal const long		SETTINGS_ID							= 101;

		/// <summary>
		/// Booleans are put directly and the sync interval as text via MapEnum. LastDataSetSync is
		/// stored as the long from DateTime.ToBinary, matching its INTEGER column.
		/// </summary>
		internal override ContentValues MapToSQL(ServtoothSettings settings, long id)
		{
			ContentValues contentValues = new ContentValues();

			contentValues.Put("ID", id);
			contentValues.Put("LANGUAGE", settings.Language);
			contentValues.Put("DS_SYNC_ONLY_WLAN", settings.DataSetSyncOnlyWlan);
			contentValues.Put("DS_SYNC_INTERVAL", MapEnum<SyncInterval>(settings.DataSetSyncInterval));
			contentValues.Put("USE_INTERNAL_PDF_VIEWER", settings.UseInternalPdfViewer);
			contentValues.Put("ONLINE_DATA_SET_VERSION", settings.CurrentOnlineDataSetVersion);
			contentValues.Put("LAST_DATA_SET_SYNC", settings.LastDataSetSync.ToBinary());
			contentValues.Put("PRIVACY_USAGE_DATA", settings.PrivacyUsageData);
			contentValues.Put("ACCEPTED_PRIVACY_VERSION", settings.AcceptedVersionOfPrivacy);
			contentValues.Put("ACTIVE_APP_VERSION", settings.ActiveAppVersion);
			contentValues.Put("ADVANCED_ERROR_REPORTING", settings.AdvancedErrorReporting);
			contentValues.Put("SHOW_INTERNAL_TEST_SITE", settings.ShowInternalTestSite);
			contentValues.Put("USE_RUNTIME_LOGGER", settings.UseRuntimeLogger);
			return contentValues;
		}

		/// <summary>
		/// forOverview is not used here. Each read takes the next column position, so the sequence
		/// must match GetCreateTable, from ID and LANGUAGE through to USE_RUNTIME_LOGGER. A flag
		/// reads as true only when the stored integer is exactly 1.
		/// </summary>
		internal override ServtoothSettings MapToObject(ICursor cursor, bool forOverview)
		{
			ServtoothSettings @object	= new ServtoothSettings();
			Pointer pointer					= new Pointer();
			@object.Id						= cursor.GetLong(pointer.Next());
			@object.Language				= cursor.GetString(pointer.Next());
			@object.DataSetSyncOnlyWlan		= cursor.GetInt(pointer.Next()) == 1;
			// SyncInterval.NEVER is passed to MapEnum as the fallback value for the stored
			// interval text.
			@object.DataSetSyncInterval		= MapEnum<SyncInterval>(cursor.GetString(pointer.Next()), SyncInterval.NEVER);
			@object.UseInternalPdfViewer	= cursor.GetInt(pointer.Next()) == 1;
			@object.CurrentOnlineDataSetVersion= cursor.GetString(pointer.Next());
			@object.LastDataSetSync			= MapDateTime(cursor.GetLong(pointer.Next()));
			@object.PrivacyUsageData		= cursor.GetInt(pointer.Next()) == 1;
			@object.AcceptedVersionOfPrivacy= cursor.GetString(pointer.Next());
			@object.ActiveAppVersion		= cursor.GetString(pointer.Next());
			@object.AdvancedErrorReporting	= cursor.GetInt(pointer.Next()) == 1;
			@object.ShowInternalTestSite	= cursor.GetInt(pointer.Next()) == 1;
			@object.UseRuntimeLogger		= cursor.GetInt(pointer.Next()) == 1;

			return @object;
		}

		internal override List<ServtoothSettings> MapToObjectList(ICursor cursor, bool forOverview)
		{
			// List mapping is refused with NotSupportedException; settings are read through
			// MapToObject.
			throw new System.NotSupportedException("Operation not supported for SettingsMapper");
		}

		/// <summary>
		/// Only the two sync columns and USE_INTERNAL_PDF_VIEWER are NOT NULL. Every column
		/// UpgradeTable can add has the same type here and no NOT NULL, so new and upgraded tables
		/// match.
		/// </summary>
		internal override string GetCreateTable()
		{
			StringBuilder sb	= new StringBuilder();
			sb.Append(CREATE_TABLE_START);
			sb.Append(SETTINGS_TABLE);
			sb.Append("(");
			sb.Append(PRIMARY_KEY_COLUMN);
			sb.Append("LANGUAGE TEXT, ");
			sb.Append("DS_SYNC_ONLY_WLAN INTEGER NOT NULL, ");
			sb.Append("DS_SYNC_INTERVAL TEXT NOT NULL, ");
			sb.Append("USE_INTERNAL_PDF_VIEWER INTEGER NOT NULL, ");
			sb.Append("ONLINE_DATA_SET_VERSION TEXT, ");
			sb.Append("LAST_DATA_SET_SYNC INTEGER, ");
			sb.Append("PRIVACY_USAGE_DATA INTEGER, ");
			sb.Append("ACCEPTED_PRIVACY_VERSION TEXT, ");
			sb.Append("ACTIVE_APP_VERSION TEXT, ");
			sb.Append("ADVANCED_ERROR_REPORTING INTEGER,");
			sb.Append("SHOW_INTERNAL_TEST_SITE INTEGER, ");
			sb.Append("USE_RUNTIME_LOGGER INTEGER");
			sb.Append(")");

			return sb.ToString();
		}

		/// <summary>
		/// Equal versions do nothing. The checks are independent rather than else-if, so an old
		/// database passes every threshold at or above its version and gets each later column added
		/// in turn. With the version constants ascending, a database above SIX and at most SEVEN
		/// gets ADVANCED_ERROR_REPORTING, SHOW_INTERNAL_TEST_SITE and USE_RUNTIME_LOGGER.
		/// </summary>
		internal override void UpgradeTable(SQLiteDatabase db, int oldVersion, int newVersion)
		{
			if (oldVersion == newVersion)
			{
				return;
			}

			if (oldVersion <= DataHandler.OLD_DATABASE_VERSION_THREE)
			{
				AddColumnToTable(db, SETTINGS_TABLE, "ONLINE_DATA_SET_VERSION", "TEXT", null);
				AddColumnToTable(db, SETTINGS_TABLE, "LAST_DATA_SET_SYNC", "INTEGER", null);
			}

			if(oldVersion <= DataHandler.OLD_DATABASE_VERSION_FOUR)
			{
				AddColumnToTable(db, SETTINGS_TABLE, "PRIVACY_USAGE_DATA", "INTEGER", null);
			}

			if(oldVersion <= DataHandler.OLD_DATABASE_VERSION_FIVE)
			{
				AddColumnToTable(db, SETTINGS_TABLE, "ACCEPTED_PRIVACY_VERSION", "TEXT", null);
			}

			if(oldVersion <= DataHandler.OLD_DATABASE_VERSION_SIX)
			{
				AddColumnToTable(db, SETTINGS_TABLE, "ACTIVE_APP_VERSION", "TEXT", null);
			}

			if (oldVersion <= DataHandler.OLD_DATABASE_VERSION_SEVEN)
			{
				AddColumnToTable(db, SETTINGS_TABLE, "ADVANCED_ERROR_REPORTING", "INTEGER", null);
			}

			if (oldVersion <= DataHandler.OLD_DATABASE_VERSION_EIGHT)
			{
				AddColumnToTable(db, SETTINGS_TABLE, "SHOW_INTERNAL_TEST_SITE", "INTEGER", null);
			}

			if (oldVersion <= DataHandler.OLD_DATABASE_VERSION_NINE)
			{
				AddColumnToTable(db, SETTINGS_TABLE, "USE_RUNTIME_LOGGER", "INTEGER", null);
			}
		}
	}
}
