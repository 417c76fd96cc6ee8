/*
 * Pins the detailed merge rules behind the migration categories, reusing the release layout and
 * the Db and Table helpers of MigrationTests through the static import. The constructor registers
 * an older release under its registry key and points the current settings at a fresh temporary
 * folder. It then gives both releases a configuration file and empty database files. Each test
 * creates tables, runs one BLManager category through Run and reads the current tables back
 * through Rows, and Dispose removes the registry keys and the folder. The ASSettings collection
 * keeps these tests from running in parallel with the other class that changes the same
 * process-wide settings, registry and static lists.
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
using static SteelAddOns.Tests.Migration.MigrationTests;

namespace SteelAddOns.Tests.Migration
{
    /// <summary>
    /// The rules 012's merges and release discovery rest on: primary keys aligned between an older
    /// and the current table (or the table refused), rows matched by a column with key collisions,
    /// a second Defaults run, where an older release's files are found, and what the UI
    /// customization leaves alone. Releases are laid out as in MigrationTests.
    /// </summary>
    [Collection("ASSettings")]
    public class MigrationRulesTests : IDisposable
    {
        /// <summary>
        /// Registry paths of two older releases under HKLM; only Key2025 gets a DataPath in the
        /// constructor, while Key2023 is created bare in one test and deleted by Dispose in every
        /// case.
        /// </summary>
        private const string Key2023 = @"Software\Autodesk\AutoCAD\R24.2\ACAD-6126", Key2025 = @"Software\Autodesk\AutoCAD\R25.0\ACAD-8126";
        /// <summary>
        /// The database names written into both configuration files, each backed by
        /// Database/&lt;name&gt;.mdf; a name outside this set, such as AstorProfiles, is absent
        /// from the configuration.
        /// </summary>
        private static readonly string[] Databases = { "AstorBase", "AstorSettings", "AstorDetailsBase", "AstorRules" };
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own folder and releases never
        /// share files between tests.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "migr_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// _cur is the current release's data folder, _oldDataPath the DataPath stored under
        /// Key2025 with a trailing '/', and _old the folder the older release's files resolve to.
        /// </summary>
        private readonly string _cur, _old, _oldDataPath;
        private readonly Versions _v2025;

        public MigrationRulesTests()
        {
            // Mono keeps its emulated registry in files under the folder this variable names; the
            // variable is set only when absent, so an existing setting wins.
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(_root, "registry"));
            _cur = Path.Combine(_root, "as2026");
            // The current release is located through these two ASSettings values, the second
            // naming the folder that holds the current DatabaseConfiguration.xml.
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataPath", _cur);
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataConfigFilePath", Path.Combine(_cur, "Configuration"));
            _oldDataPath = Path.Combine(_root, "as2025") + "/";
            // The DataPath under Key2025 makes the older release discoverable, so it must be
            // written before GetAvailableVersions below, whose Single throws unless exactly one
            // matching entry is found.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key2025))
                key.SetValue("DataPath", _oldDataPath);
            // The concatenation has no separator, which is why _oldDataPath ends in '/'; the
            // result matches the base VersionManager.GetBasePath derives, which the Versions test
            // checks with a different DataPath.
            _old = _oldDataPath + _cur;
            _v2025 = new VersionManager().GetAvailableVersions().Single(v => v.Version == VersionsEnum.AutodeskAdvanceSteel2025);
            foreach (string release in new[] { _cur, _old })
            {
                // Each database gets a name and relative path pair, for example {"AstorBase",
                // "Database/AstorBase.mdf"}, so its file resolves under the release folder.
                Config(release, Databases.Select(n => new[] { n, "Database/" + n + ".mdf" }).ToArray());
                Directory.CreateDirectory(Path.Combine(release, "Database"));
                foreach (string n in Databases)
                    File.WriteAllBytes(Db(release, n), new byte[0]);
            }
        }

        public void Dispose()
        {
            // Passing false makes a missing key no error, so both deletions succeed even when a
            // test never created Key2023.
            Registry.LocalMachine.DeleteSubKeyTree(Key2025, false);
            Registry.LocalMachine.DeleteSubKeyTree(Key2023, false);
            // The recursive delete removes both releases, any files left behind and, when the
            // constructor set the variable, the Mono registry folder.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Writes one DataSource element per name and path pair, for example {"AstorBase",
        /// "Database/base.mdf"} becomes Name="AstorBase" with Value
        /// "AutoDetectProvider=True;DataSource=Database/base.mdf". Pairs are written in the order
        /// given and duplicate names are kept, which the Versions test relies on.
        /// </summary>
        private static void Config(string release, params string[][] sources)
        {
            Directory.CreateDirectory(Path.Combine(release, "Configuration"));
            File.WriteAllText(Path.Combine(release, "Configuration", "DatabaseConfiguration.xml"), "<AdvanceSteel>" + string.Concat(sources.Select(s =>
                $"<DataSource Name=\"{s[0]}\" Value=\"AutoDetectProvider=True;DataSource={s[1]}\"/>")) + "</AdvanceSteel>");
        }

        /// <summary>Rows of a current table as sorted "a|b" texts.</summary>
        private string[] Rows(string database, string table)
        {
            // Reads the current release's file directly by its Db path, not through the
            // configuration.
            IDatabase db = DatabaseFactory.CreateDatabase();
            DataTable dt = new DataTable();
            using (DbConnection c = db.CreateConnection(new DbFile(Db(_cur, database))))
                db.CreateDataAdapter("SELECT * FROM [" + table + "]", c).Fill(dt);
            // The ordinal sort makes the order independent of how the engine returns rows; a key
            // widened to two columns can leave two rows with key 1, as "1|A" and "1|X" show below.
            return dt.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        private List<LogItem> Run(Func<Versions, List<LogItem>> category)
        {
            // The run-wide singletons and the static list of upgraded copies are reset first, so
            // state from an earlier test or run cannot leak into this category's result.
            DateTimeHelper.Instance.Reset();
            DBCleaner.Instance.Reset();
            DatabaseMigration._dbUpgradedList.Clear();
            List<LogItem> logs = category(_v2025);
            // Cleanup comes after the category, so the copies recorded during it are handled
            // before the asserts read the current databases.
            DatabaseMigration.CleanupSQLUpgradedDatabases();
            return logs;
        }

        [Fact]
        public void Bolts_AlignPrimaryKeysBetweenReleases_OrRefuseTheTable()
        {
            string old = Db(_old, "AstorBase"), cur = Db(_cur, "AstorBase");
            // The two column lists differ only in PRIMARY KEY on [Key], so each pair below fixes
            // which side has a key.
            const string noKey = "([Key] INT, [Name] NVARCHAR(20))", key = "([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))";
            // neither has a key: the first column serves as one
            Table(old, "CREATE TABLE [Screw] " + noKey, new object[] { 1, "M12" }, new object[] { 2, "M16" });
            Table(cur, "CREATE TABLE [Screw] " + noKey, new object[] { 1, "M12 new" });
            // the older table has no key: it takes the current key
            Table(old, "CREATE TABLE [SetBolts] " + noKey, new object[] { 1, "a" }, new object[] { 3, "c" });
            Table(cur, "CREATE TABLE [SetBolts] " + key, new object[] { 1, "z" });
            // the current table has no key: it takes the older key
            Table(old, "CREATE TABLE [StandardNuts] " + key, new object[] { 1, "N1" }, new object[] { 2, "N2" });
            Table(cur, "CREATE TABLE [StandardNuts] " + noKey, new object[] { 2, "N2 new" });
            // the current key has more columns: the older key is widened to match
            Table(old, "CREATE TABLE [Sources] " + key, new object[] { 1, "A" }, new object[] { 2, "B" });
            Table(cur, "CREATE TABLE [Sources] ([Key] INT, [Name] NVARCHAR(20), PRIMARY KEY ([Key], [Name]))", new object[] { 1, "X" });
            // the older key column is unknown to the current table: refused, left as it is
            Table(old, "CREATE TABLE [Sets] " + key, new object[] { 1, "S1" });
            Table(cur, "CREATE TABLE [Sets] ([Id] INT PRIMARY KEY, [Name] NVARCHAR(20))", new object[] { 5, "S" });
            // only the older release has the table
            Table(old, "CREATE TABLE [Tools] " + key, new object[] { 1, "T" });

            List<LogItem> logs = Run(BLManager.MigrateBolts);

            // On a key collision the current row wins in each merged table: key 1 keeps "M12 new"
            // and "z", and key 2 keeps "N2 new". Keys only the older table has are added.
            Assert.Equal(new[] { "1|M12 new", "2|M16" }, Rows("AstorBase", "Screw"));
            Assert.Equal(new[] { "1|z", "3|c" }, Rows("AstorBase", "SetBolts"));
            Assert.Equal(new[] { "1|N1", "2|N2 new" }, Rows("AstorBase", "StandardNuts"));
            // With the key widened to (Key, Name), the older (1, A) no longer collides with the
            // current (1, X), so both stay.
            Assert.Equal(new[] { "1|A", "1|X", "2|B" }, Rows("AstorBase", "Sources"));
            // The refused table keeps only its current row; the older "1|S1" is not added.
            Assert.Equal(new[] { "5|S" }, Rows("AstorBase", "Sets"));
            Assert.Contains(logs, l => !l.Success && l.Message == "Unable to update the AstorDB: Sets");
            // A table only the older release has is not created; the failure is logged with
            // ShouldLog set and the table name in the message.
            Assert.Contains(logs, l => !l.Success && l.ShouldLog && l.Message.StartsWith("Failed to Initialize DbContext...  Tools"));
            foreach (string merged in new[] { "Screw", "SetBolts", "StandardNuts", "Sources" })
                Assert.Contains(logs, l => l.Success && l.Message == string.Format(Resource.DBCoreSuccess1, merged));
        }

        [Fact]
        public void AdvanceDetailing_MatchesByRunNameWithQuotes_AndMovesCollidingKeysPastBothTables()
        {
            string create = "CREATE TABLE [DetObjQualifier] ([Key] INT PRIMARY KEY, [RunName] NVARCHAR(20))";
            // "O'Neil" is in both tables by RunName, so the apostrophe in the value does not stop
            // the match and the row is not added twice; only "Column" is new.
            Table(Db(_old, "AstorDetailsBase"), create, new object[] { 2, "Column" }, new object[] { 5, "O'Neil" });
            Table(Db(_cur, "AstorDetailsBase"), create, new object[] { 1, "Beam" }, new object[] { 2, "Plate" }, new object[] { 3, "O'Neil" });
            // a text key is taken from the older row as it is
            create = "CREATE TABLE [WeldType] ([Key] NVARCHAR(10) PRIMARY KEY, [RunName] NVARCHAR(20))";
            Table(Db(_old, "AstorBase"), create, new object[] { "W1", "Fillet" }, new object[] { "W2", "V" });
            Table(Db(_cur, "AstorBase"), create, new object[] { "W1", "Fillet" });

            List<LogItem> logs = Run(BLManager.MigrateAdvanceDetailing);

            // key 2 is taken: the new key lies past the keys of both tables (current 1-3, older 2, 5)
            Assert.Equal(new[] { "1|Beam", "2|Plate", "3|O'Neil", "6|Column" }, Rows("AstorDetailsBase", "DetObjQualifier"));
            // "Fillet" matches by RunName, so W1 appears once, and "V" is added with its text key
            // unchanged.
            Assert.Equal(new[] { "W1|Fillet", "W2|V" }, Rows("AstorBase", "WeldType"));
            Assert.Contains(logs, l => l.Success && l.Message == string.Format(Resource.DBCoreSuccess1, "DetObjQualifier"));
        }

        [Fact]
        public void JointsGUI_WithoutTheOlderTable_StopsAndNamesIt()
        {
            // The constructor creates no tables, so neither release has the joints table and the
            // category logs exactly one failure naming it.
            List<LogItem> logs = Run(BLManager.MigrateJointsGUI);

            LogItem error = Assert.Single(logs, l => !l.Success);
            Assert.Equal(string.Format(Resource.dbErrorTableNotFound1, "JointsGUIAllowedSections"), error.Message);
        }

        [Fact]
        public void JointsGUI_IntoAnEmptyTable_CopiesEveryRow()
        {
            // The older keys 7 and 8 do not survive: into an empty table the new rows are numbered
            // from 1, so they arrive as 1 and 2.
            string gui = "CREATE TABLE [JointsGUIAllowedSections] ([Key] INT PRIMARY KEY, [JointName] NVARCHAR(20), [JointControl] NVARCHAR(20), [AllowedSectionType] NVARCHAR(20), [AllowedSection] NVARCHAR(20))";
            Table(Db(_old, "AstorRules"), gui, new object[] { 7, "J1", "C", "I", "HEA" }, new object[] { 8, "J1", "C", "I", "IPE" });
            Table(Db(_cur, "AstorRules"), gui);

            List<LogItem> logs = Run(BLManager.MigrateJointsGUI);

            Assert.All(logs, l => Assert.True(l.Success, l.Message));
            Assert.Equal(new[] { "1|J1|C|I|HEA", "2|J1|C|I|IPE" }, Rows("AstorRules", "JointsGUIAllowedSections"));
        }

        [Fact]
        public void Defaults_SecondRun_KeepsTheFirstSnapshotAndTheProfileTablesOnlyTakeKnownKeys()
        {
            string old = Db(_old, "AstorSettings"), cur = Db(_cur, "AstorSettings");
            // The current database already holds _Original and _Shop tables, as a first run would
            // have left them.
            const string ints = " ([Key] NVARCHAR(20) PRIMARY KEY, [Value] INT)", profiles = "CREATE TABLE [Default_Profile] ([NameProfile] NVARCHAR(20) PRIMARY KEY, [DefaultProfile] BIT)";
            Table(old, profiles, new object[] { "Shop", true });
            Table(old, "CREATE TABLE [Default_INT_Shop]" + ints, new object[] { "Bolts", 8 }, new object[] { "Extra", 3 });
            Table(cur, profiles, new object[] { "Shop", false });
            Table(cur, "CREATE TABLE [Default_INT]" + ints, new object[] { "Bolts", 4 }, new object[] { "Holes", 1 });
            Table(cur, "CREATE TABLE [Default_INT_Original]" + ints, new object[] { "Bolts", 1 }, new object[] { "Holes", 1 });
            Table(cur, "CREATE TABLE [Default_INT_Shop]" + ints, new object[] { "Bolts", 5 }, new object[] { "Holes", 7 });
            Table(cur, "CREATE TABLE [Default_DBL] ([Key] NVARCHAR(20) PRIMARY KEY, [Value] FLOAT)", new object[] { "Gap", 1.5 });
            Table(cur, "CREATE TABLE [Default_STR] ([Key] NVARCHAR(20) PRIMARY KEY, [Value] NVARCHAR(20))", new object[] { "Path", "C" });

            List<LogItem> logs = Run(BLManager.MigrateDefaults);

            Assert.All(logs, l => Assert.True(l.Success, l.Message));
            // The existing _Original snapshot is kept as "Bolts|1", "Holes|1" rather than being
            // retaken from Default_INT's "Bolts|4".
            Assert.Equal(new[] { "Bolts|1", "Holes|1" }, Rows("AstorSettings", "Default_INT_Original"));
            // The older _Shop values replace the current ones for keys the current table has, so
            // Bolts 5 becomes 8 and Holes keeps 7; the older "Extra" is not added because the
            // current table lacks that key.
            Assert.Equal(new[] { "Bolts|8", "Holes|7" }, Rows("AstorSettings", "Default_INT_Shop"));
            // Shop is the older default profile, so its merged values become Default_INT, and
            // Default_Profile marks Shop as the default below.
            Assert.Equal(new[] { "Bolts|8", "Holes|7" }, Rows("AstorSettings", "Default_INT"));
            // The older release has no Default_STR_Shop, so both the Shop and Original tables are
            // made from the current Default_STR.
            Assert.Equal(new[] { "Path|C" }, Rows("AstorSettings", "Default_STR_Shop"));
            Assert.Equal(new[] { "Path|C" }, Rows("AstorSettings", "Default_STR_Original"));
            Assert.Equal(new[] { "Shop|True" }, Rows("AstorSettings", "Default_Profile"));
        }

        [Fact]
        public void Versions_AreFoundByKey_InTheContentFolderOfTheirDataPath_WithTheirLanguage()
        {
            // Key2023 has no DataPath value, yet it is listed, before 2025, once the key exists.
            Registry.LocalMachine.CreateSubKey(Key2023).Close();
            Assert.Equal(new[] { VersionsEnum.AutodeskAdvanceSteel2023, VersionsEnum.AutodeskAdvanceSteel2025 },
                new VersionManager().GetAvailableVersions().Select(v => v.Version).ToArray());

            // an older release's base is its DataPath plus the current data path's last '\' folder
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataPath", _root + "/as2026\\Content");
            // For example "<root>/as2026\Content" ends in "Content" after its last '\', so the
            // older base is "<root>/as2025/" plus "Content".
            string oldBase = _oldDataPath + "Content";
            Assert.Equal(oldBase, VersionManager.GetBasePath(_v2025));

            string rooted = Path.Combine(_root, "elsewhere", "rules.mdf");
            // AstorBase is listed twice and AstorRules points to a rooted path; only base.mdf is
            // written, and nothing is created at the rooted path.
            Config(oldBase, new[] { "AstorBase", "Database/base.mdf" }, new[] { "AstorBase", "Database/second.mdf" }, new[] { "AstorRules", rooted });
            Directory.CreateDirectory(Path.Combine(oldBase, "Database"));
            File.WriteAllText(Path.Combine(oldBase, "Database", "base.mdf"), "base");
            // the first entry of a name counts; a relative file lies under the base, a rooted one stays
            Assert.Equal(Path.Combine(oldBase, "Database/base.mdf"), VersionManager.GetDBPath(DBEnum.AstorBase, _v2025, false));
            // With false the rooted path comes back even though no file exists there; called
            // without false, the same name gives null below.
            Assert.Equal(rooted, VersionManager.GetDBPath(DBEnum.AstorRules, _v2025, false));
            // The list is cleared so the Contains check below sees only the copy made by this
            // call.
            DatabaseMigration._dbUpgradedList.Clear();
            // Without false, the file is copied to another path, which is returned and recorded in
            // _dbUpgradedList; the copy has the same content as the original.
            string copy = VersionManager.GetDBPath(DBEnum.AstorBase, _v2025);
            Assert.NotEqual(Path.Combine(oldBase, "Database/base.mdf"), copy);
            Assert.Equal("base", File.ReadAllText(copy));
            Assert.Contains(copy, DatabaseMigration._dbUpgradedList);
            DatabaseMigration.CleanupSQLUpgradedDatabases();
            // a name the configuration lacks, or a file that is not there, gives no path
            Assert.Null(VersionManager.GetDBPath(DBEnum.AstorProfiles, _v2025));
            Assert.Null(VersionManager.GetDBPath(DBEnum.AstorRules, _v2025));

            // the same language: the release key has a subkey "<key>:<language id>"
            Assert.False(VersionManager.IsSameLanguage(_v2025));
            string languageKey = Key2025 + ":" + ASSettingsUtils.GetLastProductLanguageId();
            // The language key sits beside Key2025 under the same parent, not inside it, so
            // Dispose's deletion of Key2025 does not reach it and it is deleted here.
            Registry.LocalMachine.CreateSubKey(languageKey).Close();
            Assert.True(VersionManager.IsSameLanguage(_v2025));
            Registry.LocalMachine.DeleteSubKeyTree(languageKey, false);
        }

        [Fact]
        public void UICustomization_LeavesTheCurrentFilesWithoutASource_AndLogsOnlyWhatItDid()
        {
            // The older and current UI folders are resolved through the same call, for the older
            // version and for the current one.
            string oldUI = VersionManager.GetUICustomizationPath(_v2025), curUI = VersionManager.GetUICustomizationPath(VersionManager.CurrentVersion);
            Directory.CreateDirectory(oldUI);
            Directory.CreateDirectory(Path.Combine(curUI, "ToolPalette"));
            File.WriteAllText(Path.Combine(curUI, "ToolPalette", "default.atc"), "palette");
            File.WriteAllText(Path.Combine(curUI, "appsettings.json"), "{\"Logging\":\"on\"}");
            // the older settings hold no vault connection
            File.WriteAllText(Path.Combine(oldUI, "appsettings.json"), "{\"Theme\":\"dark\"}");

            List<LogItem> logs = Run(BLManager.MigrateUICustomization);

            Assert.All(logs, l => Assert.True(l.Success, l.Message));
            Assert.Equal("palette", File.ReadAllText(Path.Combine(curUI, "ToolPalette", "default.atc")));
            Assert.Equal("{\"Logging\":\"on\"}", File.ReadAllText(Path.Combine(curUI, "appsettings.json")));
            // Nothing was replaced, so no backup folder is created.
            Assert.False(Directory.Exists(Path.Combine(curUI, FileManager.GenerateBackFolderName())));
            string file = Path.Combine(_root, "log.txt");
            // BuildLogFile writes each category under a "Title:" line with its messages indented
            // by two spaces; the tool palette message is logged as a success line, not an error.
            LogManager.BuildLogFile(logs, file, "log.txt");
            string[] log = File.ReadAllLines(file);
            Assert.Contains("Title: UI Customization", log);
            Assert.Contains("  " + Resource.ToolPalleteError, log);
            // The older settings hold no vault connection, so no vault success line is written.
            Assert.DoesNotContain(log, l => l.Contains(Resource.ConnectionVaultSuccess));

            // unreadable older settings: an error, the current file untouched
            File.WriteAllText(Path.Combine(oldUI, "appsettings.json"), "VAULT_CONNECTION = vault1");
            // The older file is not JSON, so the run logs exactly one failure starting with the
            // vault error text and leaves the current file as it was.
            logs = Run(BLManager.MigrateUICustomization);
            Assert.Single(logs, l => !l.Success && l.Message.StartsWith(Resource.ConnectionVaultError));
            Assert.Equal("{\"Logging\":\"on\"}", File.ReadAllText(Path.Combine(curUI, "appsettings.json")));
        }
    }
}
