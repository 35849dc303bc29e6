using System;
using System.Collections.Generic;
using System.IO;
using Belbeza.Models;
using SQLite;

namespace Belbeza.Utils
{
    /// <summary>
    /// The local SQLite database shared by ScanTagDataDb, CoreTagDataDb and TestTagDataDb.
    /// One connection is used from every thread, each call holding dbLock.
    /// </summary>
    public static class TagDatabase
    {
        internal static readonly object dbLock = new object();

        internal static SQLiteConnection connection;

        /// <summary>
        /// Opens or creates the database file and its tables; a second call keeps the open connection.
        /// </summary>
        public static void init()
        {
            lock (dbLock)
            {
                if (connection != null)
                {
                    return;
                }
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "belbeza.db3");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                connection = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
                connection.CreateTable<ScanTagData>();
                connection.CreateTable<CoreTagData>();
                connection.CreateTable<TestTagData>();
            }
        }

        /// <summary>
        /// Empties the three tables.
        /// </summary>
        public static void resetDatabase()
        {
            lock (dbLock)
            {
                connection.DeleteAll<ScanTagData>();
                connection.DeleteAll<CoreTagData>();
                connection.DeleteAll<TestTagData>();
            }
        }

        /// <summary>
        /// Runs a query and rebuilds each row's bale fields from its JsonData.
        /// </summary>
        internal static List<T> query<T>(string sql, params object[] args) where T : NeedInitData, new()
        {
            lock (dbLock)
            {
                List<T> list = connection.Query<T>(sql, args);
                foreach (T row in list)
                {
                    row.initData();
                }
                return list;
            }
        }

        internal static int execute(string sql, params object[] args)
        {
            lock (dbLock)
            {
                return connection.Execute(sql, args);
            }
        }

        internal static T insert<T>(T row)
        {
            lock (dbLock)
            {
                connection.Insert(row);
                return row;
            }
        }
    }
}
