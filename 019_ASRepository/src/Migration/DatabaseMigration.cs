using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace ASRepository.Migration
{
    /// <summary>
    /// Brings database files of earlier releases into the engine's format and keeps the working
    /// copies it makes, so that they can be removed after use.
    /// </summary>
    public static class DatabaseMigration
    {
        /// <summary>
        /// Files made by MigrateMdb and CreateFileCopy since the last cleanup.
        /// </summary>
        public static List<string> _dbUpgradedList = new List<string>();

        /// <summary>
        /// Folders made by CreateFileCopy; the cleanup removes those that are empty.
        /// </summary>
        private static readonly HashSet<string> _copyFolders = new HashSet<string>();

        /// <summary>
        /// Writes the database beside the source with the engine's extension (a copy under the temp
        /// folder when the source has that extension already, or when a file of that name exists:
        /// none is overwritten) and opens it once through the engine. Returns the new path, or an
        /// empty string when the source is missing or the engine can't read it.
        /// translateDatabase is not used.
        /// </summary>
        public static string MigrateMdb(string dbPath, bool translateDatabase)
        {
            IDatabase db = DatabaseFactory.CreateDatabase();
            string newPath = Path.ChangeExtension(dbPath, db.GetDatabaseFileExtension());
            try
            {
                // the engine would make an empty database of a missing file
                if (!File.Exists(dbPath))
                    throw new FileNotFoundException("No database file", dbPath);
                if (string.Equals(Path.GetFullPath(newPath), Path.GetFullPath(dbPath), StringComparison.OrdinalIgnoreCase))
                    return CreateFileCopy(dbPath);

                // the engine must be able to read the source
                using (DbConnection source = db.CreateConnection(new DbFile(dbPath)))
                {
                    source.Open();
                    source.GetSchema("Tables");
                }
                db.DetachDatabase(new DbFile(dbPath), true);
                if (File.Exists(newPath))
                    newPath = Path.ChangeExtension(CreateFileCopy(dbPath), db.GetDatabaseFileExtension());
                File.Copy(dbPath, newPath, true);
                _dbUpgradedList.Add(newPath);
                return newPath;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException("DatabaseMigration.log", ex, "MigrateMdb " + dbPath);
                return string.Empty;
            }
        }

        /// <summary>
        /// Copies the file under the temp folder for work on it and remembers the copy.
        /// </summary>
        public static string CreateFileCopy(string dbPath)
        {
            // The copy keeps the file's name, in a folder of its own under the temp folder.
            string copyPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), Path.GetFileName(dbPath));
            Directory.CreateDirectory(Path.GetDirectoryName(copyPath));
            _copyFolders.Add(Path.GetDirectoryName(copyPath));
            File.Copy(dbPath, copyPath);
            _dbUpgradedList.Add(copyPath);
            return copyPath;
        }

        /// <summary>
        /// Detaches and deletes the files made since the last cleanup, with their log files, and the
        /// folders of the copies once they are empty.
        /// </summary>
        public static void CleanupSQLUpgradedDatabases()
        {
            IDatabase db = DatabaseFactory.CreateDatabase();
            foreach (string dbPath in _dbUpgradedList)
            {
                try
                {
                    db.DetachDatabase(new DbFile(dbPath), true);
                    File.Delete(dbPath);
                    File.Delete(Path.Combine(Path.GetDirectoryName(dbPath),
                        Path.GetFileNameWithoutExtension(dbPath) + "_log." + db.GetDatabaseLogFileExtension()));
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException("DatabaseMigration.log", ex, "Cleanup " + dbPath);
                }
            }
            _dbUpgradedList.Clear();
            foreach (string folder in _copyFolders)
            {
                if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
                    Directory.Delete(folder);
            }
        }

        /// <summary>
        /// Opening a file of an older engine version upgrades it for good, so the file is saved
        /// once as &lt;file&gt;.bak before it is used.
        /// </summary>
        public static void CreateDBBackupForOldSQLVersions(string dbPath)
        {
            string backupPath = dbPath + ".bak";
            if (File.Exists(dbPath) && !File.Exists(backupPath))
                File.Copy(dbPath, backupPath);
        }
    }
}
