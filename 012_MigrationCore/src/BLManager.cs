/*
 * Copies user data from an older installed version into the current installation, one area at a
 * time: support files, profiles, compound profiles, defaults, add-in, joints, gratings, UI
 * customization, bolts, authors, detailing and base attributes. Most database methods back up the
 * affected database, pass the source file to DetachDatabaseWithRetry, open it with
 * GetSourceConnection, then load tables from it and merge them into the matching eDatabase through
 * DatabaseHandler. Each public method returns its own LogItem list, which usually opens with a
 * Title entry, so the caller can run any subset and concatenate the results. The code asks for a
 * new destination or source connection before almost every load or merge instead of holding one
 * open. CleanupSQLUpgradedDatabases works from the shared DatabaseMigration._dbUpgradedList and
 * empties it when it is done.
 */
using ASLogger;
using ASRepository;
using ASRepository.Migration;
using ASSettings;
using MigrationCore.Properties;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System;

namespace MigrationCore
{
    /// <summary>
    /// Stateless entry points for the migration; every member is static and only the log lists
    /// returned to the caller carry results, so calls do not depend on each other except through
    /// the databases and files they change.
    /// </summary>
    public static class BLManager
    {
        /// <summary>
        /// Copies a custom symbol folder named in the source version's settings. The path is read
        /// from the Default_STR row whose Key is C40_SymbolPath, and the folder is copied only when
        /// that value is a relative name other than the standard symbols folder. Returns the copy
        /// log, or an empty list when there is nothing to copy.
        /// </summary>
        private static List<LogItem> HandleCustomSymbols(Versions version)
        {
            string path = VersionManager.GetDBPath(DBEnum.AstorSettings, version);
            // The settings file is passed to DetachDatabaseWithRetry before GetSourceConnection
            // opens it, the same order every database migration below keeps.
            DatabaseHandler.DetachDatabaseWithRetry(path);

            DbConnection sourceConnection = DatabaseHandler.GetSourceConnection(path, updateVersion: true);
            DataTable defaultSTRTable = DatabaseHandler.LoadTable(sourceConnection, "Default_STR");
            // A missing Default_STR table is not reported; the empty list adds nothing under the
            // Symbols subtitle that MoveSupportFiles writes just before calling this method.
            if (defaultSTRTable == null)
            {
                return new List<LogItem>();
            }

            string symbolPath = "";
            // Linear scan; the break keeps the first row whose Key matches, so any later duplicate
            // keys are ignored.
            foreach (DataRow row in defaultSTRTable.Rows)
            {
                if (row["Key"].ToString() == "C40_SymbolPath")
                {
                    symbolPath = row["Value"].ToString();
                    break;
                }
            }

            // Path.Combine returns a rooted last argument unchanged, so for an absolute path the
            // source and destination folders built below would be the same place; returning here
            // avoids copying a folder onto itself.
            if (Path.IsPathRooted(symbolPath))
            {
                return new List<LogItem>();
            }
            // ToLower makes this check case-insensitive, so "Symbols" and "SYMBOLS" are skipped as
            // well as "symbols".
            if (symbolPath.ToLower() == "symbols")
            {
                return new List<LogItem>();
            }

            // Example: a value of "MySymbols" gives <source base>\Shared\Support\MySymbols here
            // and <current base>\Shared\Support\MySymbols on the next line, with only the base
            // path depending on the version.
            string sourceFolder = Path.Combine(VersionManager.GetBasePath(version), "Shared\\Support\\", symbolPath);
            string destFolder = Path.Combine(VersionManager.GetBasePath(VersionManager.CurrentVersion), "Shared\\Support\\", symbolPath);
            if (!Directory.Exists(destFolder))
            {
                // Directory.CreateDirectory also creates any missing parent folders, so the
                // destination tree need not exist beforehand.
                Directory.CreateDirectory(destFolder);
            }
            // Only *.dwg files are copied, matching the pattern used for the main Symbols folder
            // in MoveSupportFiles.
            return FileManager.CopyEntireFolder(sourceFolder, destFolder, "*.dwg");
        }

        /// <summary>
        /// Copies each support file group from the source version's folders to the current ones.
        /// For every group it adds a Subtitle entry, then the per-file logs from
        /// FileManager.CopyEntireFolder, so the returned list reads as Title, Subtitle, files,
        /// Subtitle, files and so on. Groups are independent: a failing copy is only logged by
        /// CopyEntireFolder and the next group still runs.
        /// </summary>
        public static List<LogItem> MoveSupportFiles(Versions sourceVersion)
        {
            // The list starts with the Title and the first Subtitle together, so the BoM copy
            // results land directly under the BoM heading.
            List<LogItem> logs = new List<LogItem>() { new LogItem() { MessageType = LogItemType.Title, Message = Resource.SupportFiles, Success = true }, new LogItem() { MessageType = LogItemType.Subtitle, Message = Resource.BoMTemplates, Success = true } };

            // GetFilePath with a version argument gives the source location; the overload without
            // one, used on the next line, gives the location for the current installation.
            string sourcePath = VersionManager.GetFilePath(sourceVersion, SupportFileType.BoM);
            string destinationPath = VersionManager.GetFilePath(SupportFileType.BoM);
            logs.AddRange(FileManager.CopyEntireFolder(sourcePath, destinationPath, "*.dwg"));

            logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = Resource.Prototypes, Success = true });
            sourcePath = VersionManager.GetFilePath(sourceVersion, SupportFileType.Prototypes);
            destinationPath = VersionManager.GetFilePath(SupportFileType.Prototypes);
            logs.AddRange(FileManager.CopyEntireFolder(sourcePath, destinationPath, "*.dwg"));


            logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = Resource.Symbols, Success = true });
            sourcePath = VersionManager.GetFilePath(sourceVersion, SupportFileType.Symbols);
            destinationPath = VersionManager.GetFilePath(SupportFileType.Symbols);
            logs.AddRange(FileManager.CopyEntireFolder(sourcePath, destinationPath, "*.dwg"));
            // Custom symbol folders are appended right after the standard symbols, so their file
            // logs appear under the same Symbols subtitle.
            logs.AddRange(HandleCustomSymbols(sourceVersion));

            logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = Resource.Template, Success = true });
            sourcePath = VersionManager.GetFilePath(sourceVersion, SupportFileType.Template);
            destinationPath = VersionManager.GetFilePath(SupportFileType.Template);
            // Templates are the one group copied with *.dwt; transformation files use *.xslt and
            // every other group uses *.dwg.
            logs.AddRange(FileManager.CopyEntireFolder(sourcePath, destinationPath, "*.dwt"));

            logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = Resource.TransformationFiles, Success = true });
            sourcePath = VersionManager.GetFilePath(sourceVersion, SupportFileType.TransformationFiles);
            destinationPath = VersionManager.GetFilePath(SupportFileType.TransformationFiles);
            logs.AddRange(FileManager.CopyEntireFolder(sourcePath, destinationPath, "*.xslt"));

            // The Connection Template subtitle is a literal string rather than a Resource entry,
            // so it is not localized like the other headings.
            logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = "Connection Template", Success = true });
            sourcePath = VersionManager.GetFilePath(sourceVersion, SupportFileType.ConnectionTemplate);
            destinationPath = VersionManager.GetFilePath(SupportFileType.ConnectionTemplate);
            logs.AddRange(FileManager.CopyEntireFolder(sourcePath, destinationPath, "*.dwg"));

            logs.Add(new LogItem() { MessageType = LogItemType.Subtitle, Message = Resource.StandardPart, Success = true });
            sourcePath = VersionManager.GetFilePath(sourceVersion, SupportFileType.StandardPart);
            destinationPath = VersionManager.GetFilePath(SupportFileType.StandardPart);
            logs.AddRange(FileManager.CopyEntireFolder(sourcePath, destinationPath, "*.dwg"));

            return logs;
        }

        /// <summary>
        /// Migrates profile tables from the source AstorProfiles database into eDatabase.Profile.
        /// ProfileMasterTable lists the per-profile tables by TableName; each listed table is
        /// created in the destination if absent and merged, and a new master table holding only the
        /// rows whose table was merged is merged last. Several fixed tables follow through
        /// HandleTableMigration. A failed backup ends the method before anything is detached or
        /// merged.
        /// </summary>
        public static List<LogItem> MigrateProfiles(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>();
            logs.Add(new LogItem() { MessageType = LogItemType.Title, Message = Resource.Profiles, Success = true });

            string sourcePath;
            sourcePath = VersionManager.GetDBPath(DBEnum.AstorProfiles, sourceVersion);

            try
            {
                // Backup comes first; if it throws, the method returns with the Title and one
                // failure entry, leaving both databases untouched.
                FileManager.BackUpDatabase(DBEnum.AstorProfiles);
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbBackUpError1, e.Message), Success = false, ShouldLog = true });
                return logs;
            }

            DatabaseHandler.DetachDatabaseWithRetry(sourcePath);

            // isMasterDB is true for every source connection in this method, as in
            // MigrateCompuond, MigrateAuthors and the detailing methods; Bolts, Defaults, Joint
            // and Gratings pass false.
            DbConnection sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            DbConnection destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);

            // The master table has no null check, so ProfileMasterTable must exist in the source;
            // Clone on the next line would throw otherwise.
            DataTable profileMasterDataTable = DatabaseHandler.LoadTable(sourceConnection, "ProfileMasterTable");

            // DataTable.Clone copies columns and constraints but no rows, so newProfileMasterTable
            // starts empty and is filled by ImportRow below.
            DataTable newProfileMasterTable = profileMasterDataTable.Clone();

            foreach (DataRow row in profileMasterDataTable.Rows)
            {
                string tableName = row["TableName"].ToString();
                // A new source connection is requested for each listed table rather than reusing
                // the one that loaded the master table.
                sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);

                DataTable table = DatabaseHandler.LoadTable(sourceConnection, tableName);
                // A listed table missing from the source is logged and skipped; because continue
                // comes before ImportRow, its master row is also left out of the merged master
                // table.
                if (table == null)
                {
                    logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbErrorTableNotFound, tableName), Success = false, ShouldLog = true });
                    continue;
                }
                    

                // The try/catch is the body of this if, so creation is attempted only when the
                // table is absent from the destination; a creation failure logs, skips the merge
                // and keeps the master row out.
                if (!DatabaseHandler.DoesTableExist(eDatabase.Profile, tableName))
                    try
                    {
                        destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
                        DatabaseHandler.CreateTable(table, destinationConnection, eDatabase.Profile);
                    }
                    catch (Exception e)
                    {
                        logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbErrorCreateNewTable, tableName, e.Message), Success = false, ShouldLog = true });
                        continue;
                    }

                destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
                // The final false is passed through as MergeTable's last argument for every
                // profile table and for the master table below.
                logs.Add(DatabaseHandler.MergeTable(destinationConnection, tableName, table, false));

                // Reached only after a successful merge, so newProfileMasterTable lists exactly
                // the tables that were migrated in this run.
                newProfileMasterTable.ImportRow(row);
            }

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            // The master table is merged after the loop, once all its listed tables exist in the
            // destination.
            logs.Add(DatabaseHandler.MergeTable(destinationConnection, "ProfileMasterTable", newProfileMasterTable, false));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "PointTypeDefinitions"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            // A string fourth argument binds to the HandleTableMigration overload that takes
            // fixLanguageColumn, which merges with the three-argument MergeTable.
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ProfileDynamic", "ClassDesc"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ProfileDynamicClassDesc", "ClassDesc"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ProfileDynamicSubtypes", "Description"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ProfileShapeRunName", "RunName"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ProfileSubtypes", "Description"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ProfileTypeClassDefinition"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "PointTypeDefinitions"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "SectionBehaviour"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "SectionBehaviourAssignment"));

            return logs;
        }

        /// <summary>
        /// Migrates compound profile tables from the source AstorProfiles database into
        /// eDatabase.Profile, driven by CompoundMasterTable in the same way MigrateProfiles is
        /// driven by ProfileMasterTable, followed by a fixed list of compound tables. Its backup
        /// failure uses dbBackUpError2.
        /// </summary>
        public static List<LogItem> MigrateCompuond(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>();
            logs.Add(new LogItem() { MessageType = LogItemType.Title, Message = Resource.CompuondProfiles, Success = true });
            string sourcePath;

            sourcePath = VersionManager.GetDBPath(DBEnum.AstorProfiles, sourceVersion);

            try
            {
                // Backs up AstorProfiles again, independently of MigrateProfiles; a thrown
                // exception returns the Title and one failure entry.
                FileManager.BackUpDatabase(DBEnum.AstorProfiles);
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbBackUpError2, e.Message), Success = false, ShouldLog = true });
                return logs;
            }

            DatabaseHandler.DetachDatabaseWithRetry(sourcePath);

            DbConnection sourceConnection;
            DbConnection destinationConnection;

            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            DatabaseHandler.LoadTable(sourceConnection, "INFO");
            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);

            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            // As with the profile master, CompoundMasterTable must exist in the source; Clone
            // below is called without a null check.
            DataTable compoundMasterDataTable = DatabaseHandler.LoadTable(sourceConnection, "CompoundMasterTable");

            DataTable newCompoundMasterTable = compoundMasterDataTable.Clone();

            foreach (DataRow row in compoundMasterDataTable.Rows)
            {
                // The row is imported at the start of each iteration, so every source master entry
                // reaches newCompoundMasterTable whether or not its table is later created or
                // merged.
                newCompoundMasterTable.ImportRow(row);

                string tableName = row["TableName"].ToString();
                sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
                DataTable table = DatabaseHandler.LoadTable(sourceConnection, tableName);

                // As in MigrateProfiles, the try/catch is the if's body; a creation failure logs
                // dbErrorCreateNewTable and moves to the next row.
                if (!DatabaseHandler.DoesTableExist(eDatabase.Profile, tableName))
                    try
                    {
                        destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
                        DatabaseHandler.CreateTable(table, destinationConnection, eDatabase.Profile);
                    }
                    catch (Exception e)
                    {
                        logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbErrorCreateNewTable, tableName, e.Message), Success = false, ShouldLog = true });
                        continue;
                    }
                // A table that could not be loaded is logged with dbErrorTableNotFound and not
                // merged.
                if (table == null)
                {
                    logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbErrorTableNotFound, tableName), Success = false, ShouldLog = true });
                 continue;
                }

                destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
                logs.Add(DatabaseHandler.MergeTable(destinationConnection, tableName, table, false));
            }
            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            // The rebuilt master table is merged once after all listed tables have been handled.
            logs.Add(DatabaseHandler.MergeTable(destinationConnection, "CompoundMasterTable", newCompoundMasterTable, false));

            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            // The fixed compound tables each go through the bool overload with its default false;
            // a missing table yields a failure entry and the next table still runs.
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "CompoundALUSections_ModelRoles"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "CompoundALUSections_Variants"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "CompoundTRDefaults"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "CompoundTROperators"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "CompoundTRRelations"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "COMPOUND_TAPERED_CONNECTIONS"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "COMPOUND_TAPERED_SEGMENTS"));

            return logs;
        }
        /// <summary>
        /// Migrates default value profiles in the settings database. It snapshots the current
        /// Default_INT, Default_DBL and Default_STR tables into *_Original tables once, merges each
        /// source profile's flag into Default_Profile, ensures per-profile tables
        /// Default_INT_&lt;name&gt;, Default_STR_&lt;name&gt; and Default_DBL_&lt;name&gt; exist in
        /// the destination and merges the source's versions into them, then copies the default
        /// profile's tables into Default_INT, Default_DBL and Default_STR.
        /// </summary>
        public static List<LogItem> MigrateDefaults(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>();
            logs.Add(new LogItem() { MessageType = LogItemType.Title, Message = Resource.Defaults, Success = true });

            string sourcePath = VersionManager.GetDBPath(DBEnum.AstorSettings, sourceVersion);

            try
            {
                // Backs up AstorSettings; on failure the method returns before any snapshot or
                // merge.
                FileManager.BackUpDatabase(DBEnum.AstorSettings);
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbBackUpError3, e.Message), Success = false, ShouldLog = true });
                return logs;
            }

            DatabaseHandler.DetachDatabaseWithRetry(sourcePath);

            // The source settings file is opened with isMasterDB false.
            DbConnection sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            DbConnection destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
            DataTable defaultProfileSourceTable = DatabaseHandler.LoadTable(sourceConnection, "Default_Profile");
            // Default_Profile is read from both sides so source flags can be compared with
            // existing destination rows in memory before writing back.
            DataTable defaultProfileDestinationTable = DatabaseHandler.LoadTable(destinationConnection, "Default_Profile");

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
            // These three tables are the destination's current defaults; they serve as the schema
            // and starting content for every table created in this method.
            DataTable originalTableDefaultINT = DatabaseHandler.LoadTable(destinationConnection, "Default_INT");
            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
            DataTable originalTableDefaultDBL = DatabaseHandler.LoadTable(destinationConnection, "Default_DBL");
            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
            DataTable originalTableDefaultSTR = DatabaseHandler.LoadTable(destinationConnection, "Default_STR");
            // The *_Original copies are made only when absent, so running the migration again
            // keeps the first snapshot instead of overwriting it with already migrated values.
            if (!DatabaseHandler.DoesTableExist(eDatabase.Settings, "Default_INT_Original"))
            {
                destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                DatabaseHandler.CreateTable(originalTableDefaultINT, destinationConnection, eDatabase.Settings, "Default_INT_Original");

                destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                // Merged with true as the last argument, as is every merge into a freshly created
                // table in this method.
                logs.Add(DatabaseHandler.MergeTable(destinationConnection, "Default_INT_Original", originalTableDefaultINT, true));
            }

            if (!DatabaseHandler.DoesTableExist(eDatabase.Settings, "Default_DBL_Original"))
            {
                destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                DatabaseHandler.CreateTable(originalTableDefaultDBL, destinationConnection, eDatabase.Settings, "Default_DBL_Original");

                destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                logs.Add(DatabaseHandler.MergeTable(destinationConnection, "Default_DBL_Original", originalTableDefaultDBL, true));
            }

            if (!DatabaseHandler.DoesTableExist(eDatabase.Settings, "Default_STR_Original"))
            {
                destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                DatabaseHandler.CreateTable(originalTableDefaultSTR, destinationConnection, eDatabase.Settings, "Default_STR_Original");

                destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                logs.Add(DatabaseHandler.MergeTable(destinationConnection, "Default_STR_Original", originalTableDefaultSTR, true));
            }

            string defaultProfile = "";
            // One pass per source profile: update Default_Profile in memory, then create and merge
            // its three typed tables.
            foreach (DataRow row in defaultProfileSourceTable.Rows)
            {
                string profileName = row["NameProfile"].ToString();
                // The direct cast needs DefaultProfile to hold a bool; a DBNull value would throw
                // InvalidCastException here.
                bool isDefault = (bool)row["DefaultProfile"];
                if (isDefault)
                {
                    // If several source rows are flagged, the last one in source order wins; if
                    // none is, defaultProfile stays at its initial value.
                    defaultProfile = profileName;
                }


                bool found = false;
                // Profiles are matched by exact, case-sensitive NameProfile string comparison.
                foreach (DataRow destinationRow in defaultProfileDestinationTable.Rows)
                {
                    if (profileName == destinationRow["NameProfile"].ToString())
                    {
                        found = true;
                        // When the flag already matches nothing changes; otherwise only
                        // DefaultProfile is overwritten, and in both cases the search stops at the
                        // first name match.
                        if (isDefault == (bool)destinationRow["DefaultProfile"])
                        {
                            break;
                        }
                        destinationRow["DefaultProfile"] = isDefault;
                        break;
                    }
                }

                // A profile unknown to the destination gets a new row with only NameProfile and
                // DefaultProfile set; these in-memory changes are written back after the loop.
                if (!found)
                {
                    var destinationRow = defaultProfileDestinationTable.NewRow();
                    destinationRow["NameProfile"] = profileName;
                    destinationRow["DefaultProfile"] = isDefault;
                    defaultProfileDestinationTable.Rows.Add(destinationRow);
                }

                // Example: for profile "Metric" the table Default_INT_Metric is created from the
                // current Default_INT schema and filled with its rows before the source values are
                // merged in.
                if (!DatabaseHandler.DoesTableExist(eDatabase.Settings, $"Default_INT_{profileName}"))
                {
                    destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                    DatabaseHandler.CreateTable(originalTableDefaultINT, destinationConnection, eDatabase.Settings, $"Default_INT_{profileName}");
                    destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                    // This seeding merge's result is not added to logs; only the
                    // MergeProfileTables result below is reported.
                    DatabaseHandler.MergeTable(destinationConnection, $"Default_INT_{profileName}", originalTableDefaultINT, true);
                }
                // A new source connection is opened inline; a profile without this table in the
                // source is skipped silently, keeping the seeded copy.
                DataTable tableDefaultINT = DatabaseHandler.LoadTable(DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false), $"Default_INT_{profileName}");
                if (tableDefaultINT != null)
                {
                    destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                    // MergeProfileTables merges the source profile's values into the destination
                    // table of the same name.
                    logs.Add(DatabaseHandler.MergeProfileTables(destinationConnection, $"Default_INT_{profileName}", tableDefaultINT));
                }

                // The STR and DBL blocks repeat the INT steps with their own templates, so each
                // typed table of a profile is handled independently.
                if (!DatabaseHandler.DoesTableExist(eDatabase.Settings, $"Default_STR_{profileName}"))
                {
                    destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                    DatabaseHandler.CreateTable(originalTableDefaultSTR, destinationConnection, eDatabase.Settings, $"Default_STR_{profileName}");
                    destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                    DatabaseHandler.MergeTable(destinationConnection, $"Default_STR_{profileName}", originalTableDefaultSTR, true);
                }

                DataTable tableDefaultSTR = DatabaseHandler.LoadTable(DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false), $"Default_STR_{profileName}");
                if (tableDefaultSTR != null)
                {
                    destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                    logs.Add(DatabaseHandler.MergeProfileTables(destinationConnection, $"Default_STR_{profileName}", tableDefaultSTR));
                }

                // DBL is handled after STR here, while the snapshot above and the final copy below
                // use the order INT, DBL, STR; the three are independent so the order does not
                // matter to the result.
                if (!DatabaseHandler.DoesTableExist(eDatabase.Settings, $"Default_DBL_{profileName}"))
                {
                    destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                    DatabaseHandler.CreateTable(originalTableDefaultDBL, destinationConnection, eDatabase.Settings, $"Default_DBL_{profileName}");
                    destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                    DatabaseHandler.MergeTable(destinationConnection, $"Default_DBL_{profileName}", originalTableDefaultDBL, true);
                }
                DataTable tableDefaultDBL = DatabaseHandler.LoadTable(DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false), $"Default_DBL_{profileName}");
                if (tableDefaultDBL != null)
                {
                    destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
                    logs.Add(DatabaseHandler.MergeProfileTables(destinationConnection, $"Default_DBL_{profileName}", tableDefaultDBL));
                }
            }

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
            // Default_Profile, with updated flags and added rows, is written once after all
            // profiles have been processed.
            logs.Add(DatabaseHandler.MergeTable(destinationConnection, "Default_Profile", defaultProfileDestinationTable, true));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
            // The default profile's tables are read back from the destination, so they already
            // include the merged source values.
            DataTable tableINTDefault = DatabaseHandler.LoadTable(destinationConnection, $"Default_INT_{defaultProfile}");
            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
            // Copies the default profile's values into the active Default_INT table; the result of
            // this and the two following merges is not logged.
            DatabaseHandler.MergeProfileTables(destinationConnection, $"Default_INT", tableINTDefault);
            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
            DataTable tableDBLDefault = DatabaseHandler.LoadTable(destinationConnection, $"Default_DBL_{defaultProfile}");
            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
            DatabaseHandler.MergeProfileTables(destinationConnection, $"Default_DBL", tableDBLDefault);
            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
            DataTable tableSTRDefault = DatabaseHandler.LoadTable(destinationConnection, $"Default_STR_{defaultProfile}");
            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Settings);
            DatabaseHandler.MergeProfileTables(destinationConnection, $"Default_STR", tableSTRDefault);

            return logs;
        }

        /// <summary>
        /// Replaces the current add-in database file with the source version's one. The source path
        /// comes from GetDBPath with a false third argument and is passed through
        /// DatabaseHandler.MigrateDatabase, whose returned path is the file actually copied. No
        /// backup call is made here, unlike the table-merging methods.
        /// </summary>
        public static List<LogItem> MigrateAstorAddIn(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>()
            {
                new LogItem() { MessageType = LogItemType.Title, Message = Resource.AstorAddIn, Success= true },

            };

            string sourcePath, destinationPath;

            sourcePath = VersionManager.GetDBPath(DBEnum.AstorCurrentAddIn, sourceVersion, false);
            // The overload without a version gives the path in the current installation.
            destinationPath = VersionManager.GetDBPath(DBEnum.AstorCurrentAddIn);

            // sourcePath is replaced by the returned path, so the copy and the log file name below
            // both use the file MigrateDatabase hands back.
            sourcePath = DatabaseHandler.MigrateDatabase(sourcePath);

            if (VersionManager.IsStartedFromAS())
            {
                // The destination file is detached only when IsStartedFromAS returns true, before
                // it is overwritten by the copy.
                DatabaseHandler.DetachDatabase(destinationPath);
            }

            // The copy goes into the destination's folder with a folder name from
            // GenerateBackFolderName; CopyFile returns a single LogItem, hence Add rather than
            // AddRange.
            logs.Add(FileManager.CopyFile(sourcePath, Path.GetDirectoryName(destinationPath), FileManager.GenerateBackFolderName(), false, true));

            // Example: a source named AddIn.mdf and a log extension of ldf give AddIn_log.ldf,
            // which is then deleted from the destination folder.
            var logFileName = Path.GetFileNameWithoutExtension(sourcePath) + "_log." + DatabaseHandler.GetLogExtension();
            FileManager.DeleteFile(Path.Combine(Path.GetDirectoryName(destinationPath), logFileName));

            return logs;
        }

        /// <summary>
        /// Migrates the joint library tables in the rules database. HRLDefinition lists them in its
        /// LibraryTable column, and only tables that already exist in the destination are merged;
        /// nothing is created.
        /// </summary>
        public static List<LogItem> MigrateJoint(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>();
            logs.Add(new LogItem() { MessageType = LogItemType.Title, Message = Resource.Joint, Success = true });

            string sourcePath = VersionManager.GetDBPath(DBEnum.AstorRules, sourceVersion);

            try
            {
                // Backs up AstorRules; a failure returns with the Title and one dbBackUpError4
                // entry.
                FileManager.BackUpDatabase(DBEnum.AstorRules);
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbBackUpError4, e.Message), Success = false, ShouldLog = true });
                return logs;
            }

            DatabaseHandler.DetachDatabaseWithRetry(sourcePath);

            DbConnection sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            DbConnection destinationConnection = DatabaseHandler.GetConnection(eDatabase.Rules);
            DataTable hrlTable = DatabaseHandler.LoadTable(sourceConnection, "HRLDefinition");
            // Without HRLDefinition there is no table list, so the method logs and returns instead
            // of continuing.
            if (hrlTable == null)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbErrorTableNotFound, "HRLDefinition"), Success = false, ShouldLog = true });
                return logs;
            }

            // Rows are enumerated as object, hence the cast to DataRow on the next line.
            foreach (var row in hrlTable.Rows)
            {
                var tableName = ((DataRow)row)["LibraryTable"].ToString();
                // A listed table missing from the destination is skipped without a log entry; one
                // missing from the source is logged below.
                if (DatabaseHandler.DoesTableExist(eDatabase.Rules, tableName))
                {                    
                    DataTable table = DatabaseHandler.LoadTable(DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false), tableName);
                    if (table == null)
                    {
                        logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbErrorTableNotFound, tableName), Success = false, ShouldLog = true });
                        continue;
                    }
                    destinationConnection = DatabaseHandler.GetConnection(eDatabase.Rules);
                    // Uses the three-argument MergeTable, with no shouldUpdate flag.
                    logs.Add(DatabaseHandler.MergeTable(destinationConnection, tableName, table));
                }
            }

            return logs;
        }

        /// <summary>
        /// Migrates the single JointsGUIAllowedSections table of the rules database through
        /// MergeGUIAllowedSectionTables instead of the generic MergeTable.
        /// </summary>
        public static List<LogItem> MigrateJointsGUI(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>();
            logs.Add(new LogItem() { MessageType = LogItemType.Title, Message = Resource.JointsGUI, Success = true });

            string sourcePath = VersionManager.GetDBPath(DBEnum.AstorRules, sourceVersion);
            try
            {
                // Backs up AstorRules independently of MigrateJoint and reports failures with the
                // same dbBackUpError4 message.
                FileManager.BackUpDatabase(DBEnum.AstorRules);
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbBackUpError4, e.Message), Success = false, ShouldLog = true });
                return logs;
            }

            DatabaseHandler.DetachDatabaseWithRetry(sourcePath);

            DbConnection sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            DbConnection destinationConnection = DatabaseHandler.GetConnection(eDatabase.Rules);
            DataTable JointsGUI = DatabaseHandler.LoadTable(sourceConnection, "JointsGUIAllowedSections");
            // A missing table is reported with dbErrorTableNotFound1, and the method returns with
            // no merge.
            if (JointsGUI == null)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbErrorTableNotFound1, "JointsGUIAllowedSections"), Success = false, ShouldLog = true });
                return logs;
            }

            logs.Add(DatabaseHandler.MergeGUIAllowedSectionTables(destinationConnection, "JointsGUIAllowedSections", JointsGUI));
            return logs;
        }

        /// <summary>
        /// Migrates grating tables into eDatabase.Gratings. GratingStandardMaster is required and
        /// drives a per-table create-and-merge loop, GratingVariableMaster is optional and drives
        /// the same loop when present, and a fixed list of bar and spacing tables follows. Each
        /// master table is rebuilt from the rows whose table merged and merged after its loop.
        /// </summary>
        public static List<LogItem> MigrateGratings(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>();
            logs.Add(new LogItem() { MessageType = LogItemType.Title, Message = Resource.Gratings, Success = true });

            string sourcePath = VersionManager.GetDBPath(DBEnum.AstorGratings, sourceVersion);
            try
            {
                FileManager.BackUpDatabase(DBEnum.AstorGratings);
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbBackUpError5, e.Message), Success = false, ShouldLog = true });
                return logs;
            }
            DatabaseHandler.DetachDatabaseWithRetry(sourcePath);

            DbConnection sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            DbConnection destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);

            // GratingStandardMaster has no null check; Clone on the next line needs it to exist in
            // the source.
            DataTable gratingStandardMasterDataTable = DatabaseHandler.LoadTable(sourceConnection, "GratingStandardMaster");
            DataTable newGratingStandardMasterDataTable = gratingStandardMasterDataTable.Clone();

            // Same steps as the profile loop: skip and log a table missing in the source, create
            // it in the destination if absent, merge it, then import its master row.
            foreach (DataRow row in gratingStandardMasterDataTable.Rows)
            {
                string tableName = row["TableName"].ToString();
                sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);

                DataTable table = DatabaseHandler.LoadTable(sourceConnection, tableName);
                if (table == null)
                {
                    logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbErrorTableNotFound, tableName), Success = false, ShouldLog = true });
                    continue;
                }

                // The try/catch is the if's body; when creation throws, the table is not merged
                // and its master row is left out.
                if (!DatabaseHandler.DoesTableExist(eDatabase.Gratings, tableName))
                    try
                    {
                        destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
                        DatabaseHandler.CreateTable(table, destinationConnection, eDatabase.Gratings);
                    }
                    catch (Exception e)
                    {
                        logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbErrorCreateNewTable, tableName, e.Message), Success = false, ShouldLog = true });
                        continue;
                    }

                destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
                logs.Add(DatabaseHandler.MergeTable(destinationConnection, tableName, table));

                // Only reached after a successful merge, so the rebuilt master lists only migrated
                // tables.
                newGratingStandardMasterDataTable.ImportRow(row);
            }

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
            logs.Add(DatabaseHandler.MergeTable(destinationConnection, "GratingStandardMaster", newGratingStandardMasterDataTable));

            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            // Loaded on a new source connection after the standard master has been merged.
            DataTable gratingVariableMasterDataTable = DatabaseHandler.LoadTable(sourceConnection, "GratingVariableMaster");

            // Unlike the standard master, a missing GratingVariableMaster is not fatal; it
            // produces one errorGratingVariableMaster entry and the method continues with the
            // fixed tables.
            if (gratingVariableMasterDataTable != null)
            {
                DataTable newGratingVariableMasterDataTable = gratingVariableMasterDataTable.Clone();
                foreach (DataRow row in gratingVariableMasterDataTable.Rows)
                {
                    string tableName = row["TableName"].ToString();
                    sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);

                    DataTable table = DatabaseHandler.LoadTable(sourceConnection, tableName);
                    if (table == null)
                    {
                        logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbErrorTableNotFound, tableName), Success = false, ShouldLog = true });
                        continue;
                    }

                    if (!DatabaseHandler.DoesTableExist(eDatabase.Gratings, tableName))
                    {
                        try
                        {
                            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
                            DatabaseHandler.CreateTable(table, destinationConnection, eDatabase.Gratings);
                        }
                        catch (Exception e)
                        {
                            logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbErrorCreateNewTable, tableName, e.Message), Success = false, ShouldLog = true });
                            continue;
                        }
                    }
                    destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
                    logs.Add(DatabaseHandler.MergeTable(destinationConnection, tableName, table));

                    newGratingVariableMasterDataTable.ImportRow(row);
                }

                destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
                logs.Add(DatabaseHandler.MergeTable(destinationConnection, "GratingVariableMaster", newGratingVariableMasterDataTable));

            }
            else
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = Resource.errorGratingVariableMaster, Success = false, ShouldLog = true });
            }

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            // The fixed grating tables run even when either master loop logged failures.
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "BarGrating"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "BarGratingSeries"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "BearingBarSpacing"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "BearingBarThickness"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "BearingBarWidth"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "CrossBar"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Gratings);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "CrossBarSpacing"));

            return logs;
        }

        /// <summary>
        /// Migrates UI customization files between the source and current customization folders
        /// through four FileManager calls, appending their logs in order after the Title.
        /// </summary>
        public static List<LogItem> MigrateUICustomization(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>()
            {
                new LogItem() { MessageType = LogItemType.Title, Message = Resource.UICustomization, Success = true },

            };

            // Both paths come from GetUICustomizationPath, the first for the source version and
            // the second for VersionManager.CurrentVersion.
            string sourcePath = VersionManager.GetUICustomizationPath(sourceVersion);
            string destinationPath = VersionManager.GetUICustomizationPath(VersionManager.CurrentVersion);

            logs.AddRange(FileManager.MigrateToolPallete(sourcePath, destinationPath));
            // MigrateConnectionVault returns a single LogItem, so it is added with Add; the other
            // three return lists.
            logs.Add(FileManager.MigrateConnectionVault(sourcePath, destinationPath));
            logs.AddRange(FileManager.MigrateBuildingGenerator(sourcePath, destinationPath));
            logs.AddRange(FileManager.MigrateUIXml(sourcePath, destinationPath));

            return logs;
        }
        /// <summary>
        /// Loads one table from the source and merges it under the same name into the destination,
        /// passing shouldUpdate as MergeTable's last argument. A call with a bool fourth argument,
        /// or none, binds here.
        /// </summary>
        private static LogItem HandleTableMigration(DbConnection sourceConnection, DbConnection destinationConnection, string table, bool shouldUpdate = false)
        {
            var dataTable = DatabaseHandler.LoadTable(sourceConnection, table);
            // A null table means the source has no such table; no merge is attempted.
            if (dataTable != null)
            {
                return DatabaseHandler.MergeTable(destinationConnection, table, dataTable, shouldUpdate);
            }
            // The failure entry sets ShouldLog and Success but no MessageType, so it carries that
            // property's default value.
            return new LogItem { ShouldLog = true, Success = false, Message = string.Format(Resource.dbErrorTableNotFound2, table) };
        }

        /// <summary>
        /// Like HandleTableMigration, but calls the MergeTable overload that takes a comparison
        /// column name and a shouldCopyKey flag, passing both through unchanged.
        /// </summary>
        private static LogItem HandleTableMigrationNoPK(DbConnection sourceConnection, DbConnection destinationConnection, string table, string compareColumnName, bool shouldCopyKey = false)
        {
            var dataTable = DatabaseHandler.LoadTable(sourceConnection, table);
            if (dataTable != null)
            {
                // Example: DetObjQualifier is merged with compareColumnName RunName and
                // shouldCopyKey true; WeldShape passes RunName and leaves shouldCopyKey false.
                return DatabaseHandler.MergeTable(destinationConnection, table, dataTable, compareColumnName, shouldCopyKey);
            }
            return new LogItem { ShouldLog = true, Success = false, Message = string.Format(Resource.dbErrorTableNotFound2, table) };
        }

        /// <summary>
        /// Chosen whenever the fourth argument is a string; loads the table and merges it with the
        /// three-argument MergeTable overload.
        /// </summary>
        private static LogItem HandleTableMigration(DbConnection sourceConnection, DbConnection destinationConnection, string table, string fixLanguageColumn)
        {
            var dataTable = DatabaseHandler.LoadTable(sourceConnection, table);
            if (dataTable != null)
            {
                return DatabaseHandler.MergeTable(destinationConnection, table, dataTable);
            }
            return new LogItem { ShouldLog = true, Success = false, Message = string.Format(Resource.dbErrorTableNotFound2, table) };
        }

        /// <summary>
        /// Migrates bolt, connector and anchor tables in the base database. After a backup and
        /// detach, it runs a fixed sequence of HandleTableMigration calls with default arguments,
        /// each with fresh connections; a missing table adds a failure entry and the sequence goes
        /// on.
        /// </summary>
        public static List<LogItem> MigrateBolts(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>();
            logs.Add(new LogItem() { MessageType = LogItemType.Title, Message = Resource.Bolts, Success = true });

            string sourcePath = VersionManager.GetDBPath(DBEnum.AstorBase, sourceVersion);
            try
            {
                // Backs up AstorBase; a failure returns with dbBackUpError7 before any table is
                // touched. MigrateAuthors, MigrateAdvanceDetailingAstorBase and
                // MigrateAstorBaseAttributes back up the same database on their own.
                FileManager.BackUpDatabase(DBEnum.AstorBase);
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbBackUpError7, e.Message), Success = false, ShouldLog = true });
                return logs;
            }
            DatabaseHandler.DetachDatabaseWithRetry(sourcePath);

            DbConnection sourceConnection;
            DbConnection destinationConnection;

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            // The source base database is opened with isMasterDB false here, while the other
            // AstorBase methods pass true.
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "Screw"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ScrewNew"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "SetBolts"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "SetNutsBolts"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "SetOfBolts"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "Sets"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "Sources"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "Standard"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "StandardNuts"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "StrengthClass"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "Tools"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "BoltsCoating"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "BoltsDiameters"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "BoltsDistances"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ConnectorStandard"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ConnectorRelations"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ConnectorDiameters"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ConnectorDistances"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ConnectorMaterial"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "AnchorsStandard"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "AnchorsName"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "AnchorsDefinition"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: false);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "AnchorsHoleDefinition"));
            return logs;
        }

        /// <summary>
        /// Migrates the Authors table of the base database with shouldUpdate set to true.
        /// </summary>
        public static List<LogItem> MigrateAuthors(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>();
            logs.Add(new LogItem() { MessageType = LogItemType.Title, Message = Resource.AuthorsTable, Success = true });

            string sourcePath;
            sourcePath = VersionManager.GetDBPath(DBEnum.AstorBase, sourceVersion);

            try
            {
                // Backs up AstorBase; failure returns with dbBackUpError7.
                FileManager.BackUpDatabase(DBEnum.AstorBase);
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbBackUpError7, e.Message), Success = false, ShouldLog = true });
                return logs;
            }

            DatabaseHandler.DetachDatabaseWithRetry(sourcePath);

            DbConnection sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            DbConnection destinationConnection = DatabaseHandler.GetConnection(eDatabase.Profile);

            // The merge targets eDatabase.Base; the connection assigned to destinationConnection
            // just above is replaced before it is used.
            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            // The literal true binds to the bool overload, so MergeTable receives true as its last
            // argument.
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "Authors", true));

            return logs;
        }

        /// <summary>
        /// Groups the detailing migrations under one Title, appending the AstorDetailsBase results
        /// first and the AstorBase results second.
        /// </summary>
        public static List<LogItem> MigrateAdvanceDetailing(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>()
            {
                new LogItem() { MessageType = LogItemType.Title, Message = Resource.AdvanceDetailing, Success = true }
            };

            // Each part has its own backup and early return, so a failed backup in the first still
            // lets the second run.
            logs.AddRange(MigrateAdvanceDetailingAstorDetailsBase(sourceVersion));
            logs.AddRange(MigrateAdvanceDetailingAstorBase(sourceVersion));

            return logs;
        }

        /// <summary>
        /// Migrates detailing tables in the AstorDetailsBase database; adds no Title of its own,
        /// relying on MigrateAdvanceDetailing for the heading.
        /// </summary>
        public static List<LogItem> MigrateAdvanceDetailingAstorDetailsBase(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>();
            string sourcePath = VersionManager.GetDBPath(DBEnum.AstorDetailsBase, sourceVersion);

            try
            {
                // Backs up AstorDetailsBase; failure returns with dbBackUpError8 and an otherwise
                // empty list.
                FileManager.BackUpDatabase(DBEnum.AstorDetailsBase);
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbBackUpError8, e.Message), Success = false, ShouldLog = true });
                return logs;
            }

            DatabaseHandler.DetachDatabaseWithRetry(sourcePath);

            DbConnection destinationConnection = DatabaseHandler.GetConnection(eDatabase.AstorDetailsBase);
            DbConnection sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "DetAcadSettings"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.AstorDetailsBase);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            // DetObjQualifier is merged through the comparison-column overload on RunName with
            // shouldCopyKey true.
            logs.Add(HandleTableMigrationNoPK(sourceConnection, destinationConnection, "DetObjQualifier", "RunName", true));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.AstorDetailsBase);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "DetObjQualifierFilter"));
            return logs;
        }

        /// <summary>
        /// Migrates detailing tables in the AstorBase database; like its sibling it adds no Title.
        /// </summary>
        public static List<LogItem> MigrateAdvanceDetailingAstorBase(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>();
            string sourcePath = VersionManager.GetDBPath(DBEnum.AstorBase, sourceVersion);

            try
            {
                FileManager.BackUpDatabase(DBEnum.AstorBase);
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbBackUpError7, e.Message), Success = false, ShouldLog = true });
                return logs;
            }

            DatabaseHandler.DetachDatabaseWithRetry(sourcePath);

            DbConnection destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            DbConnection sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "CameraTypes"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "Scale"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            // WeldShape and WeldType are merged through the comparison-column overload on RunName,
            // with shouldCopyKey left false.
            logs.Add(HandleTableMigrationNoPK(sourceConnection, destinationConnection, "WeldShape", "RunName"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigrationNoPK(sourceConnection, destinationConnection, "WeldType", "RunName"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            // The explicit false binds to the bool overload, the same as omitting the argument.
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "Symbols", false));

            return logs;
        }

        /// <summary>
        /// Migrates attribute tables of the base database, such as approval, coating, material,
        /// model role, notes and texts, through the same backup, detach and per-table merge steps
        /// as MigrateBolts.
        /// </summary>
        public static List<LogItem> MigrateAstorBaseAttributes(Versions sourceVersion)
        {
            List<LogItem> logs = new List<LogItem>();
            logs.Add(new LogItem() { MessageType = LogItemType.Title, Message = Resource.AstorBaseAttributes, Success = true });

            string sourcePath = VersionManager.GetDBPath(DBEnum.AstorBase, sourceVersion);
            try
            {
                // Backs up AstorBase; failure returns with dbBackUpError7.
                FileManager.BackUpDatabase(DBEnum.AstorBase);
            }
            catch (Exception e)
            {
                logs.Add(new LogItem() { MessageType = LogItemType.Message, Message = string.Format(Resource.dbBackUpError7, e.Message), Success = false, ShouldLog = true });
                return logs;
            }

            DatabaseHandler.DetachDatabaseWithRetry(sourcePath);

            DbConnection destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            DbConnection sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ApprovalComment"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ApprovalStatus"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "Coating"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            // MapInternToExtern goes through the comparison-column overload using the Internal
            // column.
            logs.Add(HandleTableMigrationNoPK(sourceConnection, destinationConnection, "MapInternToExtern", "Internal"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "MaterialGroups"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "MaterialClass"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "Material"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "ModelRole"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "Notes"));

            destinationConnection = DatabaseHandler.GetConnection(eDatabase.Base);
            sourceConnection = DatabaseHandler.GetSourceConnection(sourcePath, updateVersion: true, isMasterDB: true);
            logs.Add(HandleTableMigration(sourceConnection, destinationConnection, "Texts"));

            return logs;
        }

        /// <summary>
        /// Runs the DBCleaner singleton's delete step and then its detach step, in that order.
        /// </summary>
        public static void CleanDatabases()
        {
            DBCleaner.Instance.DeleteDatabases();
            DBCleaner.Instance.DetachDatabases();
        }

        /// <summary>
        /// Removes the database files listed in DatabaseMigration._dbUpgradedList together with a
        /// matching log file, then empties the list so a later call starts from nothing.
        /// </summary>
        public static void CleanupSQLUpgradedDatabases()
        {
            
            foreach(var dbFile in DatabaseMigration._dbUpgradedList)
            {
                string certainExtension = "";

                // Only .mdf files get a companion log name; any other extension maps to the path
                // with its extension removed.
                if (Path.GetExtension(dbFile) == ".mdf")
                {
                    certainExtension = "_log.ldf";
                }
                else {
                    certainExtension = "";
                }

                // Example: C:\Data\Profiles.mdf becomes C:\Data\Profiles_log.ldf, and both files
                // are deleted below.
                string logFile = System.IO.Path.GetFullPath(dbFile).Replace(Path.GetExtension(dbFile), certainExtension);
                // Detach failures are swallowed so that the file deletions are still attempted.
                try
                {
                    DatabaseHandler.DetachDatabaseWithRetry(dbFile);
                }
                catch
                {

                }
                FileManager.DeleteFile(dbFile);
                FileManager.DeleteFile(logFile);
            }

            // Cleared after the loop, since changing the list while the foreach enumerates it
            // would throw.
            DatabaseMigration._dbUpgradedList.Clear();
        }
        
    }
}
