/*
 * Wraps one SQLite connection for local storage and manages schema versions for the registered
 * tables. The static constructor registers the table wrappers and takes their highest version as
 * the database version. Initialize must run before any instance is created, since it sets the
 * shared connection string and drops and recreates each table that is newer than the version
 * stored in settings. Open and OpenAsync return connected instances that callers dispose, and the
 * helper methods each run one SQL text on a new command.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SQLite;
using Garveno.Client;

namespace Garveno.ProductionClient.LocalStorage
{
    public class SQLiteDb : IDisposable
    {
        /// <summary>
        /// The registered table wrappers; Initialize walks this list to upgrade the tables.
        /// </summary>
        public static List<IDataTableWrapper> DataTables { get; }
        static readonly int Version;

        static string ConnectionString;

        readonly SQLiteConnection Connection;

        static SQLiteDb()
        {
            DataTables = new List<IDataTableWrapper>();
            DataTables.Add(MessagesDataTable.Default);
            DataTables.Add(PrintJobDataTable.Default);
            // Example: tables at versions 2 and 3 give a database version of 3.
            Version = DataTables.Max(dt => dt.Version);
        }

        /// <summary>
        /// Uses the connection string set by Initialize and does not open the connection.
        /// </summary>
        public SQLiteDb() : this(ConnectionString, false)
        {
        }

        public SQLiteDb(String connectionString, bool autoOpen)
        {
            Connection = new SQLiteConnection(connectionString);
            if (autoOpen)
            {
                Connection.Open();
            }
        }

        /// <summary>
        /// Closes the connection if it is still open, then releases it.
        /// </summary>
        public void Dispose()
        {
            if (Connection != null)
            {
                if (Connection.State != System.Data.ConnectionState.Closed)
                {
                    Connection.Close();
                }
                Connection.Dispose();
            }
        }
        public static void Initialize(string dbFileName)
        {
            if (string.IsNullOrEmpty(dbFileName))
            {
                // A null or empty file name is rejected before any directory or connection string
                // is touched.
                throw new ArgumentException();
            }

            var directoryName = Path.GetDirectoryName(dbFileName);
            // A bare file name has no directory part, so nothing is created and the file is
            // resolved against the working directory.
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            ConnectionString = "URI=file:" + dbFileName;

            int dbVersion = Settings.Default.GetIntDefault("DbVersion");

            // Example: stored version 2 with tables at 2 and 3 drops and recreates only the
            // version-3 table, losing its rows, then stores 3.
            if (Version > dbVersion)
            {
                using (var db = Open())
                {
                    foreach (var dt in DataTables)
                    {
                        if (dt.Version > dbVersion)
                        {
                            dt.DropTable(db);
                            dt.CreateTable(db);
                        }
                    }
                }
                // Saved only after every table has been rebuilt, so if a drop or create throws,
                // the old version remains and the next Initialize repeats the upgrade.
                Settings.Default.Set("DbVersion", Version);
            }
        }

        public static SQLiteDb Open()
        {
            return new SQLiteDb(ConnectionString, true);
        }

        public static async Task<SQLiteDb> OpenAsync()
        {
            var db = new SQLiteDb(ConnectionString, false);
            await db.Connection.OpenAsync();
            return db;
        }

        /// <summary>
        /// The row id of the last insert made on this instance's connection.
        /// </summary>
        public long LastInsertRowId => Connection.LastInsertRowId;

        /// <summary>
        /// The command is bound to this connection; the caller owns it and must dispose it.
        /// </summary>
        public SQLiteCommand NewCommand()
        {
            return new SQLiteCommand(Connection);
        }

        public SQLiteCommand NewCommand(string commandText)
        {
            return new SQLiteCommand(commandText, Connection);
        }

        public int ExecuteNonQuery(string commandText)
        {
            if (string.IsNullOrEmpty(commandText))
            {
                throw new ArgumentException();
            }

            using (var cmd = new SQLiteCommand(commandText, Connection))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public async Task<int> ExecuteNonQueryAsync(string commandText)
        {
            if (string.IsNullOrEmpty(commandText))
            {
                throw new ArgumentException();
            }

            using (var cmd = new SQLiteCommand(commandText, Connection))
            {
                return await cmd.ExecuteNonQueryAsync();
            }
        }

        public DbDataReader ExecuteReader(string commandText)
        {
            if (string.IsNullOrEmpty(commandText))
            {
                throw new ArgumentException();
            }

            // A command disposed while its reader is open is disposed by the reader when the
            // caller closes it.
            using (var cmd = new SQLiteCommand(commandText, Connection))
            {
                return cmd.ExecuteReader();
            }
        }

        public async Task<DbDataReader> ExecuteReaderAsync(string commandText)
        {
            if (string.IsNullOrEmpty(commandText))
            {
                throw new ArgumentException();
            }

            using (var cmd = new SQLiteCommand(commandText, Connection))
            {
                // The same command lifetime as the synchronous reader applies to the asynchronous
                // one.
                return await cmd.ExecuteReaderAsync();
            }
        }

        public object ExecuteScalar(string commandText)
        {
            if (string.IsNullOrEmpty(commandText))
            {
                throw new ArgumentException();
            }

            using (var cmd = new SQLiteCommand(Connection))
            {
                cmd.CommandText = commandText;
                return cmd.ExecuteScalar();
            }
        }

        public async Task<object> ExecuteScalarAsync(string commandText)
        {
            if (string.IsNullOrEmpty(commandText))
            {
                throw new ArgumentException();
            }

            using (var cmd = new SQLiteCommand(Connection))
            {
                cmd.CommandText = commandText;
                return await cmd.ExecuteScalarAsync();
            }
        }

        /// <summary>
        /// Doubles single quotes for embedding text inside a quoted SQL literal, for example O'Neil
        /// becomes O''Neil; null is returned unchanged.
        /// </summary>
        public static string SafeString(string text)
        {
            if (text == null)
            {
                return text;
            }
            else
            {
                return text.Replace("'", "''");
            }
        }
    }
}
