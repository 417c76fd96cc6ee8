/*
 * Runs the migration categories as the wizard does, from an older release found through its
 * registry key into a current release under a temporary folder, and checks the resulting rows,
 * backups, log text and copied files. The constructor writes the registry key and settings, then
 * gives each release one configuration that lists all seven databases and creates them as empty
 * files. Table adds tables and rows, Run executes one or more BLManager categories against the
 * older version, and Rows reads the current tables back. Db and Table are internal static, so
 * MigrationRulesTests reuses them with the same layout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using ASRepository;
using ASRepository.Migration;
using Autodesk.AdvanceSteel.ASSettings;
using Microsoft.Win32;
using MigrationCore;
using MigrationCore.Properties;
using Xunit;

namespace SteelAddOns.Tests.Migration
{
    /// <summary>
    /// 012's categories through BLManager, as the wizard's OK runs them, from an older release
    /// (2025, found through its HKLM key and DataPath) into a current release (ASSettings DataPath),
    /// both made in a folder of the test's own with engine-format (SQLite) databases listed in each
    /// release's Configuration\DatabaseConfiguration.xml.
    /// </summary>
    [Collection("ASSettings")]
    public class MigrationTests : IDisposable
    {
        /// <summary>
        /// The older release's registry path; the constructor stores its DataPath there, and
        /// Dispose deletes it.
        /// </summary>
        private const string Key2025 = @"Software\Autodesk\AutoCAD\R25.0\ACAD-8126";
        /// <summary>
        /// Every database both releases list and create, so each category finds its files in both
        /// releases.
        /// </summary>
        private static readonly string[] Databases = { "AstorBase", "AstorProfiles", "AstorSettings", "AstorRules", "AstorGratings", "AstorDetailsBase", "AstorCurrentAddIn" };
        /// <summary>
        /// A new folder per test instance, so no two tests share release files.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "mig_" + Guid.NewGuid().ToString("N"));
        private readonly string _cur, _old;
        private readonly Versions _v2025;

        public MigrationTests()
        {
            // Mono keeps its emulated registry in files under this folder; an existing setting is
            // left as it is.
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(_root, "registry"));
            _cur = Path.Combine(_root, "as2026");
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataPath", _cur);
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataConfigFilePath", Path.Combine(_cur, "Configuration"));
            // The trailing '/' is needed because the older base is built by plain concatenation
            // with no separator.
            string oldDataPath = Path.Combine(_root, "as2025") + "/";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key2025))
                key.SetValue("DataPath", oldDataPath);
            // an older release's base is its DataPath plus the text after the last '\' of the
            // current data path: here, without '\', the whole path
            _old = oldDataPath + _cur;
            // Single throws unless exactly one entry for this version is found, so the registry
            // key must be written first.
            _v2025 = new VersionManager().GetAvailableVersions().Single(v => v.Version == VersionsEnum.AutodeskAdvanceSteel2025);
            foreach (string release in new[] { _cur, _old })
            {
                Directory.CreateDirectory(Path.Combine(release, "Configuration"));
                // Each DataSource names one database with a path relative to the release, for
                // example Database/AstorBase.mdf.
                File.WriteAllText(Path.Combine(release, "Configuration", "DatabaseConfiguration.xml"), "<AdvanceSteel>" + string.Concat(Databases.Select(n =>
                    $"<DataSource Name=\"{n}\" Value=\"AutoDetectProvider=True;DataSource=Database/{n}.mdf\"/>")) + "</AdvanceSteel>");
                Directory.CreateDirectory(Path.Combine(release, "Database"));
                foreach (string n in Databases)
                    File.WriteAllBytes(Db(release, n), new byte[0]);
            }
        }

        public void Dispose()
        {
            // Passing false makes a missing key no error; the recursive delete removes both
            // releases, backups and logs.
            Registry.LocalMachine.DeleteSubKeyTree(Key2025, false);
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Builds &lt;release&gt;/Database/&lt;name&gt;.mdf, the path both configurations list for
        /// each name.
        /// </summary>
        internal static string Db(string release, string name) => Path.Combine(release, "Database", name + ".mdf");

        /// <summary>Creates a table in a database file and adds the rows.</summary>
        internal static void Table(string file, string create, params object[][] rows)
        {
            // The table name is taken from the first bracketed name in the create text: for
            // "CREATE TABLE [Screw] (...)" the split gives "Screw" at index 1. Each row is
            // inserted with one parameter per value (@p0, @p1, …), matched by position to the
            // table's columns, so a row must list every column in order.
            IDatabase db = DatabaseFactory.CreateDatabase();
            using (DbConnection c = db.CreateConnection(new DbFile(file)))
            {
                c.Open();
                // The create runs before any insert, on the same open connection; a table that
                // already exists makes it fail.
                db.CreateCommand(create, c).ExecuteNonQuery();
                foreach (object[] row in rows)
                {
                    DbCommand insert = db.CreateCommand("INSERT INTO [" + create.Split('[', ']')[1] + "] VALUES (" + string.Join(",", row.Select((v, i) => "@p" + i)) + ")", c);
                    for (int i = 0; i < row.Length; i++)
                    {
                        DbParameter p = insert.CreateParameter();
                        p.ParameterName = "@p" + i;
                        p.Value = row[i];
                        insert.Parameters.Add(p);
                    }
                    insert.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The rows of a current database's table as "a|b|c" texts, by first column.</summary>
        private string[] Rows(string database, string table)
        {
            IDatabase db = DatabaseFactory.CreateDatabase();
            DataTable dt = new DataTable();
            using (DbConnection c = db.CreateConnection(new DbFile(Db(_cur, database))))
                db.CreateDataAdapter("SELECT * FROM [" + table + "] ORDER BY 1", c).Fill(dt);
            // Values are joined with '|', so a bool reads "True" or "False" and each row is
            // compared as one string.
            return dt.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        /// <summary>Runs categories as OkBtn_Click does: fresh run state, then cleanup of the copies.</summary>
        private List<LogItem> Run(params Func<Versions, List<LogItem>>[] categories)
        {
            // Resetting the singletons and clearing the list gives each run its own state, so
            // nothing from an earlier test carries over.
            DateTimeHelper.Instance.Reset();
            DBCleaner.Instance.Reset();
            DatabaseMigration._dbUpgradedList.Clear();
            // Categories run in the order given; ToList forces them all before the cleanup, which
            // would otherwise run before the lazy SelectMany had executed anything.
            List<LogItem> logs = categories.SelectMany(c => c(_v2025)).ToList();
            DatabaseMigration.CleanupSQLUpgradedDatabases();
            return logs;
        }

        /// <summary>
        /// The asserts rely on this call returning the same folder name the run used for its
        /// backups.
        /// </summary>
        private string Backup(string folder, string file) => Path.Combine(folder, FileManager.GenerateBackFolderName(), file);

        [Fact]
        public void BaseCategories_AddMissingRows_UpdateAuthors_BackUp_AndWriteTheLog()
        {
            Table(Db(_old, "AstorBase"), "CREATE TABLE [Screw] ([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))", new object[] { 1, "M12" }, new object[] { 2, "M16" });
            Table(Db(_cur, "AstorBase"), "CREATE TABLE [Screw] ([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))", new object[] { 1, "M12 new" });
            Table(Db(_old, "AstorBase"), "CREATE TABLE [MapInternToExtern] ([Key] INT PRIMARY KEY, [Internal] NVARCHAR(20), [External] NVARCHAR(20))", new object[] { 1, "S235", "A" }, new object[] { 2, "S355", "B" });
            Table(Db(_cur, "AstorBase"), "CREATE TABLE [MapInternToExtern] ([Key] INT PRIMARY KEY, [Internal] NVARCHAR(20), [External] NVARCHAR(20))", new object[] { 1, "S235", "A" }, new object[] { 5, "X", "Y" });
            Table(Db(_old, "AstorBase"), "CREATE TABLE [Authors] ([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))", new object[] { 1, "Anna" }, new object[] { 2, "Ben" });
            Table(Db(_cur, "AstorBase"), "CREATE TABLE [Authors] ([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))", new object[] { 1, "Nobody" });

            List<LogItem> logs = Run(BLManager.MigrateBolts, BLManager.MigrateAstorBaseAttributes, BLManager.MigrateAuthors);

            // The current row wins on key 1, and key 2, only in the older table, is added.
            Assert.Equal(new[] { "1|M12 new", "2|M16" }, Rows("AstorBase", "Screw"));
            // matched by Internal; the new row takes the next free key
            Assert.Equal(new[] { "1|S235|A", "5|X|Y", "6|S355|B" }, Rows("AstorBase", "MapInternToExtern"));
            // Unlike the other tables, Authors ends with the older rows only; the current "Nobody"
            // is gone.
            Assert.Equal(new[] { "1|Anna", "2|Ben" }, Rows("AstorBase", "Authors"));
            Assert.True(File.Exists(Backup(Path.Combine(_cur, "Database"), "AstorBase.mdf")));
            // The bolts category also looks for a table the older database lacks here and logs its
            // absence as a failure.
            Assert.Contains(logs, l => !l.Success && l.Message == "Not Found: ScrewNew");
            // The list is empty after Run, because the cleanup leaves no recorded copies.
            Assert.Empty(DatabaseMigration._dbUpgradedList);

            // the log as the run's end writes it, at the path the confirmation links to
            string filename = string.Format(Resource.logName, DateTimeHelper.Instance.Datetime);
            string path = VersionManager.GetMigrationLogPath(true);
            // The file name comes from Resource.logName and the run's DateTimeHelper stamp;
            // reading it back from "<current>/Migration Logs" checks the folder
            // GetMigrationLogPath(true) returned. Failures are written with an "ERROR: " prefix.
            LogManager.BuildLogFile(logs, Path.Combine(path, filename), filename);
            string log = File.ReadAllText(Path.Combine(_cur, "Migration Logs", "ast_migration_log_" + DateTimeHelper.Instance.Datetime + ".txt"));
            Assert.Contains("Title: Bolts", log);
            Assert.Contains("DB Backup: Attempting to source Screw database", log);
            Assert.Contains("ERROR: Not Found: ScrewNew", log);
        }

        [Fact]
        public void MasterTableCategories_CreateListedTables_AndMergeTheMasters()
        {
            string master = "([Key] INT PRIMARY KEY, [TableName] NVARCHAR(30))", rows = "([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))";
            // The master lists HEA, which has a table, and Missing, which has none in the older
            // database.
            Table(Db(_old, "AstorProfiles"), "CREATE TABLE [ProfileMasterTable] " + master, new object[] { 1, "HEA" }, new object[] { 2, "Missing" });
            Table(Db(_old, "AstorProfiles"), "CREATE TABLE [HEA] " + rows, new object[] { 1, "HEA100" });
            Table(Db(_old, "AstorProfiles"), "CREATE TABLE [CompoundMasterTable] " + master, new object[] { 7, "DoubleAngle" });
            Table(Db(_old, "AstorProfiles"), "CREATE TABLE [DoubleAngle] " + rows, new object[] { 1, "2L50" });
            Table(Db(_cur, "AstorProfiles"), "CREATE TABLE [ProfileMasterTable] " + master);
            Table(Db(_cur, "AstorProfiles"), "CREATE TABLE [CompoundMasterTable] " + master);
            Table(Db(_old, "AstorGratings"), "CREATE TABLE [GratingStandardMaster] " + master, new object[] { 3, "Std30" });
            Table(Db(_old, "AstorGratings"), "CREATE TABLE [Std30] " + rows, new object[] { 1, "G30" });
            Table(Db(_cur, "AstorGratings"), "CREATE TABLE [GratingStandardMaster] " + master);

            List<LogItem> logs = Run(BLManager.MigrateProfiles, BLManager.MigrateCompuond, BLManager.MigrateGratings);

            // HEA is created in the current database and filled; Missing gets no table and no
            // master row, and is logged as not found.
            Assert.Equal(new[] { "1|HEA100" }, Rows("AstorProfiles", "HEA"));
            Assert.Equal(new[] { "1|HEA" }, Rows("AstorProfiles", "ProfileMasterTable"));
            Assert.Equal(new[] { "1|2L50" }, Rows("AstorProfiles", "DoubleAngle"));
            // The compound master row keeps its older key 7 in the empty current master.
            Assert.Equal(new[] { "7|DoubleAngle" }, Rows("AstorProfiles", "CompoundMasterTable"));
            Assert.Equal(new[] { "1|G30" }, Rows("AstorGratings", "Std30"));
            Assert.Equal(new[] { "3|Std30" }, Rows("AstorGratings", "GratingStandardMaster"));
            Assert.Contains(logs, l => !l.Success && l.Message.StartsWith("Not Found: Missing"));
            // The gratings category logs this failure even though the standard master and its
            // table merge.
            Assert.Contains(logs, l => !l.Success && l.Message == Resource.errorGratingVariableMaster);
            Assert.True(File.Exists(Backup(Path.Combine(_cur, "Database"), "AstorGratings.mdf")));
        }

        [Fact]
        public void Defaults_KeepOriginals_MergeProfiles_AndApplyTheDefaultProfile()
        {
            // Older profiles: Std, not the default, and Shop, the default; the current database
            // has only Std, marked as the default.
            Table(Db(_old, "AstorSettings"), "CREATE TABLE [Default_Profile] ([NameProfile] NVARCHAR(20) PRIMARY KEY, [DefaultProfile] BIT)", new object[] { "Std", false }, new object[] { "Shop", true });
            Table(Db(_old, "AstorSettings"), "CREATE TABLE [Default_INT_Shop] ([Key] NVARCHAR(20) PRIMARY KEY, [Value] INT)", new object[] { "Bolts", 8 });
            Table(Db(_old, "AstorSettings"), "CREATE TABLE [Default_STR_Shop] ([Key] NVARCHAR(20) PRIMARY KEY, [Value] NVARCHAR(20))", new object[] { "Path", "S" });
            Table(Db(_cur, "AstorSettings"), "CREATE TABLE [Default_Profile] ([NameProfile] NVARCHAR(20) PRIMARY KEY, [DefaultProfile] BIT)", new object[] { "Std", true });
            Table(Db(_cur, "AstorSettings"), "CREATE TABLE [Default_INT] ([Key] NVARCHAR(20) PRIMARY KEY, [Value] INT)", new object[] { "Bolts", 4 }, new object[] { "Holes", 1 });
            Table(Db(_cur, "AstorSettings"), "CREATE TABLE [Default_DBL] ([Key] NVARCHAR(20) PRIMARY KEY, [Value] FLOAT)", new object[] { "Gap", 1.5 });
            Table(Db(_cur, "AstorSettings"), "CREATE TABLE [Default_STR] ([Key] NVARCHAR(20) PRIMARY KEY, [Value] NVARCHAR(20))", new object[] { "Path", "C" });

            List<LogItem> logs = Run(BLManager.MigrateDefaults);

            Assert.All(logs, l => Assert.True(l.Success, l.Message));
            // Shop is added and the default flag follows the older release: Shop becomes True and
            // Std False.
            Assert.Equal(new[] { "Shop|True", "Std|False" }, Rows("AstorSettings", "Default_Profile"));
            // Default_INT_Original is a snapshot of the current Default_INT taken before any
            // change: Bolts 4, Holes 1.
            Assert.Equal(new[] { "Bolts|4", "Holes|1" }, Rows("AstorSettings", "Default_INT_Original"));
            // Std has no older INT table, so its table is copied from the current Default_INT.
            Assert.Equal(new[] { "Bolts|4", "Holes|1" }, Rows("AstorSettings", "Default_INT_Std"));
            // The older Shop value replaces Bolts 4 with 8, while Holes, absent from the older
            // table, keeps 1; as the default profile, Shop's values then become Default_INT.
            Assert.Equal(new[] { "Bolts|8", "Holes|1" }, Rows("AstorSettings", "Default_INT_Shop"));
            Assert.Equal(new[] { "Bolts|8", "Holes|1" }, Rows("AstorSettings", "Default_INT"));
            Assert.Equal(new[] { "Path|S" }, Rows("AstorSettings", "Default_STR"));
            // The older release has no DBL tables, so Shop's copy comes from the current
            // Default_DBL.
            Assert.Equal(new[] { "Gap|1.5" }, Rows("AstorSettings", "Default_DBL_Shop"));
        }

        [Fact]
        public void RulesCategories_MergeKnownLibraries_AndNewAllowedSections()
        {
            // The older library list names LibBasePlate and LibUnknown, and both tables exist in
            // the older database.
            Table(Db(_old, "AstorRules"), "CREATE TABLE [HRLDefinition] ([Key] INT PRIMARY KEY, [LibraryTable] NVARCHAR(30))", new object[] { 1, "LibBasePlate" }, new object[] { 2, "LibUnknown" });
            Table(Db(_old, "AstorRules"), "CREATE TABLE [LibBasePlate] ([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))", new object[] { 1, "BP1" }, new object[] { 2, "BP2" });
            Table(Db(_old, "AstorRules"), "CREATE TABLE [LibUnknown] ([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))", new object[] { 1, "U" });
            Table(Db(_cur, "AstorRules"), "CREATE TABLE [LibBasePlate] ([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))", new object[] { 1, "BP1" });
            string gui = "CREATE TABLE [JointsGUIAllowedSections] ([Key] INT PRIMARY KEY, [JointName] NVARCHAR(20), [JointControl] NVARCHAR(20), [AllowedSectionType] NVARCHAR(20), [AllowedSection] NVARCHAR(20))";
            Table(Db(_old, "AstorRules"), gui, new object[] { 1, "J1", "C", "I", "HEA" }, new object[] { 2, "J1", "C", "I", "IPE" });
            Table(Db(_cur, "AstorRules"), gui, new object[] { 4, "J1", "C", "I", "HEA" });

            List<LogItem> logs = Run(BLManager.MigrateJoint, BLManager.MigrateJointsGUI);

            Assert.All(logs, l => Assert.True(l.Success, l.Message));
            // BP1 matches, so only BP2 is added.
            Assert.Equal(new[] { "1|BP1", "2|BP2" }, Rows("AstorRules", "LibBasePlate"));
            // LibUnknown is listed and has a table in the older database, yet it is not created in
            // the current one.
            Assert.False(DatabaseHandler.DoesTableExist(eDatabase.Rules, "LibUnknown"));
            // The HEA row, equal in all its non-key columns, is not duplicated; the IPE row gets
            // 5, one past the current key 4, not its older key 2.
            Assert.Equal(new[] { "4|J1|C|I|HEA", "5|J1|C|I|IPE" }, Rows("AstorRules", "JointsGUIAllowedSections"));
        }

        [Fact]
        public void AdvanceDetailing_MergesDetailsBaseAndBaseTablesByRunName()
        {
            Table(Db(_old, "AstorDetailsBase"), "CREATE TABLE [DetObjQualifier] ([Key] INT PRIMARY KEY, [RunName] NVARCHAR(20))", new object[] { 1, "Beam" }, new object[] { 3, "Column" });
            Table(Db(_cur, "AstorDetailsBase"), "CREATE TABLE [DetObjQualifier] ([Key] INT PRIMARY KEY, [RunName] NVARCHAR(20))", new object[] { 1, "Beam" }, new object[] { 2, "Plate" });
            Table(Db(_old, "AstorBase"), "CREATE TABLE [WeldShape] ([Key] INT PRIMARY KEY, [RunName] NVARCHAR(20))", new object[] { 1, "Fillet" }, new object[] { 2, "V" });
            Table(Db(_cur, "AstorBase"), "CREATE TABLE [WeldShape] ([Key] INT PRIMARY KEY, [RunName] NVARCHAR(20))", new object[] { 1, "Fillet" });

            Run(BLManager.MigrateAdvanceDetailing);

            // the source key is kept where it is free; otherwise the next key is taken
            Assert.Equal(new[] { "1|Beam", "2|Plate", "3|Column" }, Rows("AstorDetailsBase", "DetObjQualifier"));
            // "V" keeps its older key 2, which is free in the current table.
            Assert.Equal(new[] { "1|Fillet", "2|V" }, Rows("AstorBase", "WeldShape"));
            Assert.True(File.Exists(Backup(Path.Combine(_cur, "Database"), "AstorDetailsBase.mdf")));
        }

        [Fact]
        public void AstorAddIn_ReplacesTheCurrentFile_KeepingABackup()
        {
            Table(Db(_old, "AstorCurrentAddIn"), "CREATE TABLE [AddIns] ([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))", new object[] { 1, "Old add-in" });
            Table(Db(_cur, "AstorCurrentAddIn"), "CREATE TABLE [AddIns] ([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))", new object[] { 1, "New add-in" });

            List<LogItem> logs = Run(BLManager.MigrateAstorAddIn);

            Assert.All(logs, l => Assert.True(l.Success, l.Message));
            // The whole current file is replaced by the older one, so the table holds only the
            // older row, and the replaced file goes to the backup folder.
            Assert.Equal(new[] { "1|Old add-in" }, Rows("AstorCurrentAddIn", "AddIns"));
            Assert.True(File.Exists(Backup(Path.Combine(_cur, "Database"), "AstorCurrentAddIn.mdf")));
        }

        [Fact]
        public void FileCategories_CopyUICustomizationAndSupportFiles()
        {
            string oldUI = VersionManager.GetUICustomizationPath(_v2025), curUI = VersionManager.GetUICustomizationPath(VersionManager.CurrentVersion);
            Action<string, string> write = (file, text) => { Directory.CreateDirectory(Path.GetDirectoryName(file)); File.WriteAllText(file, text); };
            write(Path.Combine(oldUI, "ToolPalette", "Palettes", "steel.atc"), "old palette");
            // Only VAULT_CONNECTION is taken from these older settings; Theme is not.
            write(Path.Combine(oldUI, "appsettings.json"), "{\"VAULT_CONNECTION\":{\"Server\":\"vault1\"},\"Theme\":\"dark\"}");
            write(Path.Combine(oldUI, "BuildingGenerator", "frames.xml"), "frames");
            write(Path.Combine(oldUI, "Toolbars.xml"), "old toolbars");
            write(Path.Combine(curUI, "ToolPalette", "default.atc"), "new palette");
            write(Path.Combine(curUI, "appsettings.json"), "{\"Logging\":\"on\"}");
            write(Path.Combine(curUI, "Toolbars.xml"), "new toolbars");
            // Of the template files, only the .dwt one is expected to be copied.
            write(Path.Combine(_old, @"Shared\Support\Templates", "a.dwt"), "template");
            write(Path.Combine(_old, @"Shared\Support\Templates", "a.txt"), "not a template");
            write(Path.Combine(_old, @"Shared\Support\BOMTemplates", "bom.dwg"), "old bom");
            write(Path.Combine(_cur, @"Shared\Support\BOMTemplates", "bom.dwg"), "new bom");
            // The folder name matches the symbol path value in the older Default_STR below, which
            // is how this folder is found.
            write(Path.Combine(_old, "Shared\\Support\\", "MySymbols", "s.dwg"), "symbol");
            Table(Db(_old, "AstorSettings"), "CREATE TABLE [Default_STR] ([Key] NVARCHAR(20) PRIMARY KEY, [Value] NVARCHAR(20))", new object[] { "C40_SymbolPath", "MySymbols" });

            List<LogItem> logs = Run(BLManager.MigrateUICustomization, BLManager.MoveSupportFiles);

            Assert.All(logs, l => Assert.True(l.Success, l.Message));
            // The current ToolPalette content is replaced by the older one: default.atc moves to
            // the backup folder and steel.atc arrives with its subfolder.
            Assert.Equal("old palette", File.ReadAllText(Path.Combine(curUI, "ToolPalette", "Palettes", "steel.atc")));
            Assert.False(File.Exists(Path.Combine(curUI, "ToolPalette", "default.atc")));
            Assert.True(File.Exists(Backup(curUI, Path.Combine("ToolPalette", "default.atc"))));
            // The vault connection is appended to the current settings, with Logging kept, and the
            // file as it was before the merge is kept as a backup.
            Assert.Equal("{\"Logging\":\"on\",\"VAULT_CONNECTION\":{\"Server\":\"vault1\"}}", File.ReadAllText(Path.Combine(curUI, "appsettings.json")));
            Assert.Equal("{\"Logging\":\"on\"}", File.ReadAllText(Backup(curUI, "appsettings.json")));
            Assert.True(File.Exists(Path.Combine(curUI, "BuildingGenerator", "frames.xml")));
            // Toolbars.xml is replaced by the older file, and the current one is kept as a backup.
            Assert.Equal("old toolbars", File.ReadAllText(Path.Combine(curUI, "Toolbars.xml")));
            Assert.Equal("new toolbars", File.ReadAllText(Backup(curUI, "Toolbars.xml")));
            Assert.True(File.Exists(Path.Combine(_cur, @"Shared\Support\Templates", "a.dwt")));
            Assert.False(File.Exists(Path.Combine(_cur, @"Shared\Support\Templates", "a.txt")));
            // A BOM template the current release already has is not overwritten.
            Assert.Equal("new bom", File.ReadAllText(Path.Combine(_cur, @"Shared\Support\BOMTemplates", "bom.dwg")));
            Assert.True(File.Exists(Path.Combine(_cur, "Shared\\Support\\", "MySymbols", "s.dwg")));
        }
    }
}
