// Stand-in for the Android host: Android.Database.Sqlite on Microsoft.Data.Sqlite, with Android's create/upgrade rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Microsoft.Data.Sqlite;

namespace Android.Database.Sqlite
{
    public sealed partial class SQLiteDatabase : Java.Lang.Object
    {
        private readonly string _path;
        private SqliteConnection _connection;
        private SqliteTransaction _transaction;

        internal SQLiteDatabase(string path)
        {
            _path = path;
        }

        // closed by the app, it opens again on the next call (Android's helper hands out the same object to every thread);
        // foreign keys off, as Android opens a database
        private SqliteConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _path, Pooling = false, ForeignKeys = false }.ToString());
                    _connection.Open();
                }
                return _connection;
            }
        }

        /// <summary>
        /// Errors from ExecSQL, Update, Delete and the queries come out as Microsoft.Data.Sqlite's
        /// SqliteException, not as the SQLiteException below that Android throws.
        /// </summary>
        public void ExecSQL(string sql)
        {
            lock (this) Command(sql, null).ExecuteNonQuery();
        }

        public long Insert(string table, string nullColumnHack, ContentValues values)
        {
            var names = values.Values.Keys.ToList();
            string sql = names.Count == 0
                ? $"INSERT INTO {table} ({nullColumnHack}) VALUES (NULL)"
                : $"INSERT INTO {table} ({string.Join(", ", names)}) VALUES ({string.Join(", ", names.Select((n, i) => "@v" + i))})";
            lock (this)
            {
                try
                {
                    var command = Command(sql + "; SELECT last_insert_rowid();", null);
                    Bind(command, values);
                    return (long)command.ExecuteScalar();
                }
                catch (SqliteException)
                {
                    return -1;
                }
            }
        }

        public int Update(string table, ContentValues values, string whereClause, string[] whereArgs)
        {
            // Empty values build invalid SQL and fail with a SqliteException, where Android throws
            // IllegalArgumentException before running anything.
            string sql = $"UPDATE {table} SET {string.Join(", ", values.Values.Keys.Select((n, i) => n + " = @v" + i))}" + Where(whereClause);
            lock (this)
            {
                var command = Command(sql, whereArgs);
                Bind(command, values);
                return command.ExecuteNonQuery();
            }
        }

        public int Delete(string table, string whereClause, string[] whereArgs)
        {
            lock (this) return Command($"DELETE FROM {table}" + Where(whereClause), whereArgs).ExecuteNonQuery();
        }

        public ICursor Query(string table, string[] columns, string selection, string[] selectionArgs, string groupBy, string having, string orderBy)
        {
            string sql = $"SELECT {(columns == null ? "*" : string.Join(", ", columns))} FROM {table}" + Where(selection)
                + (string.IsNullOrEmpty(groupBy) ? "" : " GROUP BY " + groupBy)
                + (string.IsNullOrEmpty(having) ? "" : " HAVING " + having)
                + (string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY " + orderBy);
            return RawQuery(sql, selectionArgs);
        }

        public ICursor RawQuery(string sql, string[] selectionArgs)
        {
            lock (this)
            {
                using var reader = Command(sql, selectionArgs).ExecuteReader();
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                }
                return new Cursor(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray(), rows);
            }
        }

        public void Close()
        {
            lock (this)
            {
                _transaction?.Dispose();
                _transaction = null;
                _connection?.Dispose();
                _connection = null;
            }
        }

        protected override void Dispose(bool disposing) => Close();

        internal int Version
        {
            get { lock (this) return Convert.ToInt32(Command("PRAGMA user_version", null).ExecuteScalar()); }
            set { lock (this) Command("PRAGMA user_version = " + value, null).ExecuteNonQuery(); }
        }

        internal void BeginTransaction()
        {
            lock (this) _transaction = Connection.BeginTransaction();
        }

        internal void EndTransaction(bool successful)
        {
            lock (this)
            {
                if (successful)
                {
                    _transaction.Commit();
                }
                _transaction.Dispose();
                _transaction = null;
            }
        }

        private static string Where(string clause) => string.IsNullOrEmpty(clause) ? "" : " WHERE " + clause;

        // selectionArgs bind to the ?s in order, as strings (Android binds them so)
        private SqliteCommand Command(string sql, string[] args)
        {
            // Only bare ? placeholders are rewritten to named parameters, so numbered forms such
            // as ?1 are not bound as Android binds them.
            var command = Connection.CreateCommand();
            command.Transaction = _transaction;
            if (args != null && args.Length > 0)
            {
                var text = new System.Text.StringBuilder();
                int n = 0;
                char quote = '\0';
                foreach (char c in sql)
                {
                    if (quote != '\0')
                    {
                        quote = c == quote ? '\0' : quote;
                    }
                    else if (c == '\'' || c == '"')
                    {
                        quote = c;
                    }
                    else if (c == '?')
                    {
                        text.Append("@a" + n++);
                        continue;
                    }
                    text.Append(c);
                }
                sql = text.ToString();
                for (int i = 0; i < args.Length; i++)
                {
                    command.Parameters.AddWithValue("@a" + i, (object)args[i] ?? DBNull.Value);
                }
            }
            command.CommandText = sql;
            return command;
        }

        private static void Bind(SqliteCommand command, ContentValues values)
        {
            int i = 0;
            foreach (object value in values.Values.Values)
            {
                command.Parameters.AddWithValue("@v" + i++, value is bool b ? (b ? 1 : 0) : value ?? DBNull.Value);
            }
        }

        public partial interface ICursorFactory : Android.Runtime.IJavaObject
        {
        }
    }

    public abstract partial class SQLiteOpenHelper : Java.Lang.Object
    {
        private readonly string _name;
        private readonly int _version;
        private SQLiteDatabase _database;

        /// <summary>
        /// The context and cursor factory are ignored. A null name, which gives Android an
        /// in-memory database, makes Path.Combine throw here.
        /// </summary>
        protected SQLiteOpenHelper(Context context, string name, SQLiteDatabase.ICursorFactory factory, int version)
        {
            _name = name;
            _version = version;
        }

        public SQLiteDatabase WritableDatabase => Database;
        /// <summary>
        /// Readable and writable both give the same read-write database, where Android can fall
        /// back to a read-only one when opening for writing fails.
        /// </summary>
        public SQLiteDatabase ReadableDatabase => Database;

        // a new database gets OnCreate, an older one OnUpgrade, a newer one OnDowngrade; then user_version is the helper's
        private SQLiteDatabase Database
        {
            get
            {
                lock (this)
                {
                    if (_database == null)
                    {
                        string dir = Path.Combine(Host.DataDir, "databases");
                        Directory.CreateDirectory(dir);
                        var db = new SQLiteDatabase(Path.Combine(dir, _name));
                        int version = db.Version;
                        if (version != _version)
                        {
                            db.BeginTransaction();
                            bool done = false;
                            try
                            {
                                if (version == 0)
                                {
                                    OnCreate(db);
                                }
                                else if (version > _version)
                                {
                                    OnDowngrade(db, version, _version);
                                }
                                else
                                {
                                    OnUpgrade(db, version, _version);
                                }
                                db.Version = _version;
                                done = true;
                            }
                            finally
                            {
                                db.EndTransaction(done);
                                if (!done)
                                {
                                    db.Close();
                                }
                            }
                        }
                        _database = db;
                    }
                    return _database;
                }
            }
        }

        public abstract void OnCreate(SQLiteDatabase db);

        public abstract void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion);

        public virtual void OnDowngrade(SQLiteDatabase db, int oldVersion, int newVersion)
        {
            throw new SQLiteException($"Can't downgrade database from version {oldVersion} to {newVersion}");
        }

        public void Close()
        {
            lock (this)
            {
                _database?.Close();
            }
        }
    }

    public partial class SQLiteException : Java.Lang.Exception
    {
        public SQLiteException(string error) : base(error)
        {
        }
    }
}
