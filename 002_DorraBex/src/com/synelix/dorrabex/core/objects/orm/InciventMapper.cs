/*
 * Maps incidents and events, which share one schema, to and from SQLite rows. A constructor flag
 * picks which of the two tables an instance serves and which kind of Incivent it builds. Rows are
 * written by column name and read back by position in GetCreateTable's column order.
 */
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Database;

using DorraBex.helper;
using DorraBex.objects;

namespace com.synelix.dorrabex.core.objects.orm
{
    internal class InciventMapper : Mapper<Incivent>
    {
        // ReSharper disable once InconsistentNaming
        private readonly bool _asIncidentMapper;

        public InciventMapper(bool asIncidentMapper)
        {
            _asIncidentMapper = asIncidentMapper;
        }

        /// <summary>
        /// Resolves the table name from the same flag GetCreateTable uses, so both target the same
        /// table.
        /// </summary>
        internal string InciventTableName => _asIncidentMapper ? INCIDENT_TABLE : EVENT_TABLE;

        internal override ContentValues MapToSQL(Incivent incivent, long id)
        {
            ContentValues contentValues = new ContentValues();

            contentValues.Put("ID", id);
            contentValues.Put("DATE", incivent.Date.ToBinary());
            contentValues.Put("CODE", incivent.Code);
            contentValues.Put("ACKNOWLEDGE", incivent.Acknowledged);

            return contentValues;
        }

        /// <summary>
        /// Reads only the first four columns by position and does not read HISTORIC_ID; the
        /// acknowledgement flag is true only when the stored integer is 1.
        /// </summary>
        internal override Incivent MapToObject(ICursor cursor, bool forOverview)
        {
            Incivent incivent = new Incivent(_asIncidentMapper);
            Pointer pointer = new Pointer();

            incivent.Id = cursor.GetLong(pointer.Next());
            incivent.Date = MapDateTime(cursor.GetLong(pointer.Next()));
            incivent.Code = cursor.GetInt(pointer.Next());
            incivent.Acknowledged = cursor.GetInt(pointer.Next()) == 1;

            return incivent;
        }

        /// <summary>
        /// The cursor must already be on the first row; an empty cursor gives an empty list.
        /// </summary>
        internal override List<Incivent> MapToObjectList(ICursor cursor, bool forOverview)
        {
            List<Incivent> list = new List<Incivent>();

            if (cursor.Count > 0)
            {
                do
                {
                    list.Add(MapToObject(cursor, forOverview));
                } while (cursor.MoveToNext());
            }
            return list;
        }

        internal override string GetCreateTable()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(CREATE_TABLE_START);
            if (_asIncidentMapper)
            {
                sql.Append(INCIDENT_TABLE);
            }
            else
            {
                sql.Append(EVENT_TABLE);
            }
            sql.Append("(");
            sql.Append(PRIMARY_KEY_COLUMN);
            sql.Append("DATE INTEGER NOT NULL, ");
            sql.Append("CODE INTEGER NOT NULL, ");
            sql.Append("ACKNOWLEDGE INTEGER NOT NULL, ");
            // Rows link to a HISTORIC_DATA row and follow its deletions and id changes, but SQLite
            // enforces these cascades only when the connection turns foreign keys on.
            sql.Append("HISTORIC_ID INTEGER REFERENCES ");
            sql.Append(HISTORIC_DATA_TABLE);
            sql.Append("(ID) ");
            sql.Append("ON DELETE CASCADE ");
            sql.Append("ON UPDATE CASCADE");
            sql.Append(")");
            return sql.ToString();
        }

        internal override void UpgradeTable(Android.Database.Sqlite.SQLiteDatabase db, int oldVersion, int newVersion) { }
    }
}
