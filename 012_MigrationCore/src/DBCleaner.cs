/*
 * Gathers cleanup work in one shared, lazily created instance: database files to delete, database
 * kinds to detach, and backups already recorded. Duplicates are ignored. DeleteDatabases and
 * DetachDatabases then act on what was gathered, and Reset empties all three lists so another run
 * can start.
 */
using System.Collections.Generic;
using System.IO;
using ASRepository;

namespace MigrationCore
{
    public class DBCleaner
    {
        private static DBCleaner instance;

        List<string> databasesForDelete;
        List<eDatabase> databasesForDetatch;
        /// <summary>
        /// In the code shown, only AddBackUps and Reset use this list, to record which values have
        /// been seen.
        /// </summary>
        List<DBEnum> databaseBackups;

        private DBCleaner()
        {
            databasesForDelete = new List<string>();
            databasesForDetatch = new List<eDatabase>();
            databaseBackups = new List<DBEnum>();
        }

        public static DBCleaner Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DBCleaner();
                }

                return instance;
            }
        }

        public void AddDatabaseForDelete(string db)
        {
            // Null or empty paths are ignored, and a path already queued is not added a second
            // time.
            if (string.IsNullOrEmpty(db))
                return;

            if (databasesForDelete.Contains(db))
                return;

            databasesForDelete.Add(db);
        }

        public void AddDatabaseForDetatch(eDatabase db)
        {
            if (databasesForDetatch.Contains(db))
                return;

            databasesForDetatch.Add(db);
        }

        /// <summary>
        /// Returns true only the first time a value is added, and false for every repeat.
        /// </summary>
        public bool AddBackUps(DBEnum db)
        {
            if (databaseBackups.Contains(db))
            {
                return false;
            }

            databaseBackups.Add(db);
            return true;
        }

        public void Reset()
        {
            databasesForDelete.Clear();
            databasesForDetatch.Clear();
            databaseBackups.Clear();
        }

        public void DeleteDatabases()
        {
            foreach (string db in databasesForDelete)
            {
                string logFile = "";
                // For an .mdf file, the log path is the same path with the extension replaced by
                // _log.ldf, so C:\db\site.mdf gives C:\db\site_log.ldf. For any other extension,
                // the extension is simply removed.
                if (Path.GetExtension(db) == ".mdf")
                    logFile = "_log.ldf";
                else
                    logFile = "";
                string tempDBLog = Path.GetFullPath(db).Replace(Path.GetExtension(db), logFile);
                // The detach runs before both deletes, so the files are no longer attached when
                // they are removed.
                DatabaseHandler.DetachDatabase(db);
                FileManager.DeleteFile(db);
                FileManager.DeleteFile(tempDBLog);
            }
        }

        public void DetachDatabases()
        {
            string extension = DatabaseHandler.GetDBExtension();
            foreach (eDatabase db in databasesForDetatch)
            {
                // Each failed detach is swallowed so the remaining databases are still processed.
                try
                {
                    DatabaseHandler.DetachDatabase(DatabaseFactory.CreateDatabase().GetDatabasePath(db));
                }
                catch (System.Exception) { }
            }
        }
    }
}
