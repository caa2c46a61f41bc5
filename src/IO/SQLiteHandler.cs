/*
 * Reads and upgrades the schema version of a SQLite database. GetDBVersion reads DB_INFO and falls
 * back to 0. UpdateDB_Universe runs numbered migration steps in a loop until the stored version
 * reaches DB_VERSION_UNIVERSE, and each step advances dbVersion by one.
 */
using System;
using System.Data.SQLite;

namespace SpaceGame.IO
{
    class SQLiteHandler
    {
        /// <summary>
        /// Target schema version for universe databases; the migration loop runs until the database
        /// reaches it.
        /// </summary>
        public const int DB_VERSION_UNIVERSE = 1;

        public static int GetDBVersion(SQLiteConnection openConnection)
        {
            int dbVersion = 0;

            SQLiteCommand sqCMD = openConnection.CreateCommand();
            sqCMD.CommandText = "SELECT DBVersion FROM DB_INFO;";

            // Any exception, such as DB_INFO not existing yet, is swallowed and leaves dbVersion
            // at 0, so a database without DB_INFO is treated as version 0.
            try
            {
                SQLiteDataReader dReader = sqCMD.ExecuteReader();

                if (dReader.HasRows && dReader.Read())
                {
                    dbVersion = Convert.ToInt32(dReader["DBVersion"]);
                } 
            }
            catch (Exception)
            {

            }

            return dbVersion;
        }

        public static void UpdateDB(SQLiteConnection openConnection, DBType dbType)
        {
            // Only UNIVERSE has migrations; any other DBType returns without touching the
            // database.
            if (dbType == DBType.UNIVERSE)
            {
                UpdateDB_Universe(openConnection);
            }
        }

        private static void UpdateDB_Universe(SQLiteConnection openConnection)
        {
            int dbVersion = GetDBVersion(openConnection);

            int currentVersion = DB_VERSION_UNIVERSE;

            // A database already at or above the target skips the loop; with the target at 1, only
            // case 0 runs and case 1 is not reached.
            while (dbVersion < currentVersion)
            {
                switch (dbVersion)
                {
                    // Version 0 creates DB_INFO, records version 1, and adds the CustomName and
                    // DisplayNameInInventory columns to inventoryItems. The steps run in one
                    // transaction, so a failure partway undoes all of them.
                    case 0:
                        {
                            int toDBVersion = 1;

                            using (SQLiteTransaction transaction = openConnection.BeginTransaction())
                            {
                            SQLiteCommand sqCMD = openConnection.CreateCommand();
                            sqCMD.Transaction = transaction;

                            sqCMD.CommandText = "CREATE TABLE DB_INFO(DBVersion INTEGER)";
                            sqCMD.ExecuteNonQuery();

                            // The version is inserted as the quoted text '1'; the INTEGER column's
                            // affinity stores it as an integer, which Convert.ToInt32 reads back.
                            sqCMD.CommandText = "INSERT INTO DB_INFO(DBVersion) VALUES('" + toDBVersion+ "');";
                            sqCMD.ExecuteNonQuery();

                            sqCMD.CommandText = "ALTER TABLE inventoryItems ADD COLUMN CustomName TEXT";
                            sqCMD.ExecuteNonQuery();

                            sqCMD.CommandText = "ALTER TABLE inventoryItems ADD COLUMN DisplayNameInInventory INTEGER";
                            sqCMD.ExecuteNonQuery();

                            transaction.Commit();
                            }

                            // Reached only after Commit, because an exception from any command
                            // leaves the using block and propagates out of UpdateDB.
                            dbVersion = toDBVersion;
                        }
                        break;
                    case 1:
                        {
                            int toDBVersion = 2;

                            SQLiteCommand sqCMD = openConnection.CreateCommand();

                            dbVersion = toDBVersion;
                        }
                        break;
                }
            }
        }
    }
}
