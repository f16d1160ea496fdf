/*
 * Base class for the table mappers. It holds the shared table names and SQL fragments, declares
 * the mapping and schema operations each subclass supplies, and offers helpers for dates, enums,
 * nullable integers and adding columns.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using Android.Runtime;
using Java.Lang;

namespace com.synelix.dorrabex.core.objects.orm
{
    internal abstract class Mapper<T>
    {
        internal const string HISTORIC_DATA_TABLE = "HISTORIC_DATA";
        internal const string DATA_SET_TABLE = "DATA_SETS";
        internal const string EVENT_TABLE = "EVENTS";
        internal const string INCIDENT_TABLE = "INCIDENTS";
        internal const string SETTINGS_TABLE = "SETTINGS";

        internal const string CREATE_TABLE_START = "CREATE TABLE IF NOT EXISTS ";
        internal const string ALTER_TABLE_START = "ALTER TABLE";

        internal const string PRIMARY_KEY_COLUMN = "ID INTEGER PRIMARY KEY, ";

        internal const string ADD_NEW_COLUMN = "ADD COLUMN";

        internal abstract ContentValues MapToSQL(T obj, long id);
        internal abstract T MapToObject(ICursor cursor, bool forOverview);
        internal abstract List<T> MapToObjectList(ICursor cursor, bool forOverview);

        internal abstract string GetCreateTable();
        internal abstract void UpgradeTable(SQLiteDatabase db, int oldVersion, int newVersion);

        internal System.DateTime MapDateTime(long binaryTime) => System.DateTime.FromBinary(binaryTime);

        /// <summary>
        /// Turns a stored enum name back into a member. Null, empty or whitespace-only text yields
        /// defaultValue; any other text goes to Enum.Parse, which is case-sensitive here and throws
        /// on an unknown name.
        /// </summary>
        internal E MapEnum<E>(string value, E defaultValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }
            return (E)System.Enum.Parse(typeof(E), value);
        }
        /// <summary>
        /// Gives the member's name for storage; a value that matches no member makes Enum.GetName
        /// return null.
        /// </summary>
        internal string MapEnum<E>(E value)
        {
            return System.Enum.GetName(typeof(E), value);
        }

        /// <summary>
        /// Builds and executes one ALTER TABLE statement. ALTER_TABLE_START and ADD_NEW_COLUMN
        /// carry no spaces, so spaces are appended between the parts. For example, HISTORIC_DATA,
        /// LED_REMOTE_LOCK and INTEGER with no constraint yield "ALTER TABLE HISTORIC_DATA ADD
        /// COLUMN LED_REMOTE_LOCK INTEGER".
        /// </summary>
        internal void AddColumnToTable(
            SQLiteDatabase db,
            string tableName,
            string columnName,
            string type,
            string constraint
        )
        {
            Java.Lang.StringBuilder stringBuilder = new Java.Lang.StringBuilder();
            stringBuilder.Append(ALTER_TABLE_START);
            stringBuilder.Append(" ");
            stringBuilder.Append(tableName);
            stringBuilder.Append(" ");
            stringBuilder.Append(ADD_NEW_COLUMN);
            stringBuilder.Append(" ");
            stringBuilder.Append(columnName);
            stringBuilder.Append(" ");
            stringBuilder.Append(type);
            if (!string.IsNullOrWhiteSpace(constraint))
            {
                stringBuilder.Append(" ");
                stringBuilder.Append(constraint);
            }

            db.ExecSQL(stringBuilder.ToString());
        }

        /// <summary>
        /// Lets columns added by upgrades, which may hold NULL, read as defaultValue instead of
        /// whatever GetInt returns for NULL.
        /// </summary>
        protected int GetIntFromNullable(ICursor cursor, int index, int defaultValue)
        {
            return cursor.IsNull(index) ? defaultValue : cursor.GetInt(index);
        }
    }
}
