/*
 * Checks the repository's selection and resolution rules against database files built on disk in a
 * fresh temporary folder. The rules covered are which engine is chosen, which database a context
 * reads, how data-source names and paths resolve, how patches apply, and how migration copies and
 * cleans up files. The constructor points the DataPath and DataConfigFilePath settings at that
 * folder and writes a DatabaseConfiguration.xml whose names differ in case. Each test then creates
 * only the files it needs through MakeFile, and Dispose clears the engine overrides and deletes
 * the folder. The shared "ASSettings" collection keeps these tests from running in parallel with
 * RepositoryTests, which changes the same settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ASDataObjects.AstCrtlDb;
using ASDataObjects.AstorProject;
using ASRepository;
using ASRepository.Migration;
using ASRepository.Patch;
using Autodesk.AdvanceSteel.ASSettings;
using ManagementTools;
using Xunit;
using static SteelAddOns.Tests.Repository.RepositoryTests;

namespace SteelAddOns.Tests.Repository
{
    [Collection("ASSettings")]
    public class RepositoryRulesTests : IDisposable
    {
        /// <summary>
        /// Settings key under which RepositoryEngine_Default and RepositoryEngine_&lt;type name&gt;
        /// are written; the engine tests set both values here, and Dispose empties them.
        /// </summary>
        private const string Repositories = @"HKEY_LOCAL_MACHINE\Software\Autodesk\AdvanceSteel\2018\Settings\Repositories";
        /// <summary>
        /// An assembly name and a type name separated by a comma, the same form the settings values
        /// take; the tests use this pair as a working engine.
        /// </summary>
        private const string SqlSrv = "ASRepositorySQLSrv,ASRepositorySQLSrv.DatabaseContextManager";
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and never
        /// sees files another test left behind.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "reporules_" + Guid.NewGuid().ToString("N"));

        public RepositoryRulesTests()
        {
            Directory.CreateDirectory(_dir);
            // Both paths point at the same folder, so relative DataSource values resolve there and
            // the configuration file is looked up there.
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataPath", _dir);
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataConfigFilePath", _dir);
            // The names are written as "astorbase" and "ASTORPROJECT" on purpose: the data-source
            // test relies on names in the file matching without regard to case. No database files
            // are created here, so a test that never calls MakeFile has none.
            File.WriteAllText(Path.Combine(_dir, "DatabaseConfiguration.xml"),
                "<AdvanceSteel><DataSource Name=\"astorbase\" Value=\"DataSource=base.mdf\"/>" +
                "<DataSource Name=\"AstorControlStructure\" Value=\"DataSource=prompts.mdf\"/>" +
                "<DataSource Name=\"ASTORPROJECT\" Value=\"DataSource=project.mdf\"/></AdvanceSteel>");
        }

        public void Dispose()
        {
            // Engine is static; if it were not reset, an override set by one test would decide the
            // engine for every later test in the process.
            RepositoryFactory.Engine = string.Empty;
            // A RepositoryEngine_Default left pointing at a missing assembly makes every later
            // CreateDatabase call throw, as the first test shows, so both values are cleared.
            foreach (string name in new[] { "RepositoryEngine_Default", "RepositoryEngine_Material" })
                ASSettingsHandler.Instance.SetValue(Repositories, name, "");
            // Recursive, because tests create subfolders such as DatabaseUpdate and sub, and log
            // files beside them.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Builds a database file through the configured engine and runs each statement on it in
        /// order. The name may include a subfolder such as "DatabaseUpdate/AstorBase_2.0.mdf", so
        /// the directory is created first. The connection is disposed before the path is returned,
        /// so the file is released before the code under test opens it.
        /// </summary>
        private string MakeFile(string name, params string[] sql)
        {
            string path = Path.Combine(_dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            IDatabase db = DatabaseFactory.CreateDatabase();
            using (DbConnection c = db.CreateConnection(new DbFile(path)))
            {
                c.Open();
                foreach (string s in sql)
                    db.CreateCommand(s, c).ExecuteNonQuery();
            }
            return path;
        }

        [Fact]
        public void EngineIsTakenFromOverrideThenTypeValueThenDefault_BadEnginesFail()
        {
            // One row, so Assert.Single below proves that the read actually went through the
            // chosen engine.
            MakeFile("base.mdf", "CREATE TABLE [Material] ([Key] INT PRIMARY KEY)", "INSERT INTO [Material] VALUES (1)");
            // A value with no type part after the comma is rejected with ArgumentException.
            ASSettingsHandler.Instance.SetValue(Repositories, "RepositoryEngine_Material", "EngineWithoutType");
            Assert.Throws<ArgumentException>(() => RepositoryFactory.GetRepository<Material>(eDatabase.kBase, 0));

            // the Engine field wins over the value of the type
            RepositoryFactory.Engine = SqlSrv;
            // The override is taken even though the type value is still the invalid
            // "EngineWithoutType".
            Assert.Single(RepositoryFactory.GetRepository<Material>(eDatabase.kBase, 0).GetAll());
            RepositoryFactory.Engine = string.Empty;

            // The assembly exists but the type does not; the test expects a NullReferenceException
            // rather than an ArgumentException.
            ASSettingsHandler.Instance.SetValue(Repositories, "RepositoryEngine_Material", "ASRepositorySQLSrv,ASRepositorySQLSrv.NoSuchManager");
            Assert.Throws<NullReferenceException>(() => RepositoryFactory.GetRepository<Material>(eDatabase.kBase, 0));

            // the value of the type wins over the default; the default also serves other types
            ASSettingsHandler.Instance.SetValue(Repositories, "RepositoryEngine_Material", "");
            ASSettingsHandler.Instance.SetValue(Repositories, "RepositoryEngine_Default", "NoSuchEngineAssembly,Engine.Manager");
            // CreateDatabase takes no type, so it goes straight to the default; the missing
            // assembly surfaces as FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => DatabaseFactory.CreateDatabase());
            // With the Material value emptied, Material also falls back to the default and fails
            // the same way.
            Assert.Throws<FileNotFoundException>(() => RepositoryFactory.GetRepository<Material>(eDatabase.kBase, 0));
        }

        [Fact]
        public void ContextTypesReadTheDatabaseOfTheContext_FixedTypesIgnoreIt()
        {
            // Each file holds a different number of rows (base 2, project 1, prompts 1 in
            // ErrorMessages), so the count returned shows which file was read.
            MakeFile("base.mdf", "CREATE TABLE [Material] ([Key] INT PRIMARY KEY)", "INSERT INTO [Material] VALUES (1)", "INSERT INTO [Material] VALUES (2)");
            MakeFile("project.mdf", "CREATE TABLE [Material] ([Key] INT PRIMARY KEY)", "INSERT INTO [Material] VALUES (1)");
            MakeFile("prompts.mdf", "CREATE TABLE [ErrorMessages] ([Key] INT PRIMARY KEY)", "INSERT INTO [ErrorMessages] VALUES (1)");

            Assert.Equal(2, RepositoryFactory.GetRepository<Material>(eDatabase.AstorBase, 0).GetAll().Count());
            // Reads project.mdf, giving one row, even though base.mdf holds a Material table with
            // two.
            Assert.Single(RepositoryFactory.GetRepository<Material>(eDatabase.kProject, 3, false, true).GetAll());
            // Asked for with kBase, ErrorMessages still returns the single prompts.mdf row;
            // base.mdf has no ErrorMessages table at all.
            Assert.Single(RepositoryFactory.GetRepository<ErrorMessages>(eDatabase.kBase, 0).GetAll());

            // no database in the context, or a name of another case: no database to read
            Assert.Throws<ArgumentException>(() => RepositoryFactory.GetRepository<Material>(new Dictionary<string, string>()).GetAll());
            // AS_CONTEXT_DB is matched with case: "kbase" does not name kBase, and the exception
            // message repeats the name it was given.
            var ex = Assert.ThrowsAny<ArgumentException>(() => RepositoryFactory.GetRepository<Material>(
                new Dictionary<string, string> { { RepositoryContextParameters.AS_CONTEXT_DB, "kbase" } }).GetAll());
            Assert.Contains("kbase", ex.Message);
        }

        [Fact]
        public void DataSourcesMapNamesAndResolveRelativeFilesOnly()
        {
            // The data-source name "astorDataBase" stands for the current project database, and
            // names with no mapping give kNotSpecified rather than throwing.
            Assert.Equal(eDatabase.kCurrentProject, AdvanceSteelDataSource.GetDatabase("astorDataBase"));
            Assert.Equal(eDatabase.kNotSpecified, AdvanceSteelDataSource.GetDatabase("AstorUnknown"));

            MakeFile("base.mdf", "CREATE TABLE [T] ([K] INT)");
            MakeFile(Path.Combine("sub", "rel.mdf"), "CREATE TABLE [T] ([K] INT)");
            // Only the Data Source part is rewritten; other keys around it, here Provider and
            // Mode, must survive in their places.
            var existing = new AdvanceSteelDataSource { Name = "AstorBase", Value = "Provider=X;Data Source=sub/rel.mdf;Mode=1" };
            var missing = new AdvanceSteelDataSource { Name = "AstorBase", Value = "Data Source=none.mdf" };
            foreach (var ds in new[] { existing, missing })
                ds.ResolveRelativePath();
            // The relative path is joined to DataPath as written, keeping its forward slash, and
            // only because sub/rel.mdf exists on disk.
            Assert.Equal("Provider=X;Data Source=" + Path.Combine(_dir, "sub/rel.mdf") + ";Mode=1", existing.Value);
            // none.mdf does not exist in the folder, so its value stays relative and unchanged.
            Assert.Equal("Data Source=none.mdf", missing.Value);

            // names in the file ignore case; no file: no data sources; a broken file throws
            Assert.Equal(Path.Combine(_dir, "base.mdf"), DatabaseFactory.CreateDatabase().GetDatabasePath(eDatabase.kBase));
            // The sub folder has no DatabaseConfiguration.xml, so reading gives a null DataSource
            // list and opening any configured database throws.
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataConfigFilePath", Path.Combine(_dir, "sub"));
            Assert.Null(DatabaseConfiguration.ReadConfig().DataSource);
            Assert.Throws<ArgumentException>(() => DatabaseFactory.CreateDatabase().CreateConnection(eDatabase.kBase));
            // Truncated XML; the test expects ReadConfig to throw InvalidOperationException rather
            // than return an empty configuration.
            File.WriteAllText(Path.Combine(_dir, "sub", "DatabaseConfiguration.xml"), "<AdvanceSteel><DataSource Name=");
            Assert.Throws<InvalidOperationException>(() => DatabaseConfiguration.ReadConfig());
        }

        [Fact]
        public void FailingPatchesAreLoggedAndTheOthersStillApply()
        {
            // Note exists only in the target table, so the patch must update matching columns and
            // leave Note as it was.
            MakeFile("base.mdf", "CREATE TABLE [Units] ([Key] INT PRIMARY KEY, [Text] NVARCHAR(20), [Note] NVARCHAR(20))",
                "INSERT INTO [Units] VALUES (1, 'old', 'kept')");
            MakeFile("project.mdf", "CREATE TABLE [Dummy] ([K] INT)");
            // The prefix AstorUnknown maps to no data source, so this patch cannot be placed and
            // must be logged.
            MakeFile("DatabaseUpdate/AstorUnknown_1.0.mdf", "CREATE TABLE [Units] ([Key] INT PRIMARY KEY)", "INSERT INTO [Units] VALUES (9)");
            // Plain text under a database name; opening it fails, and that failure is logged too.
            File.WriteAllText(Path.Combine(_dir, "DatabaseUpdate", "AstorBase_0.5.mdf"), "Standard Jet DB, not this engine");
            // Replaces Text for key 1 and adds key 2, which has no Note value and so reads back as
            // DBNull.
            MakeFile("DatabaseUpdate/AstorBase_2.0.mdf", "CREATE TABLE [Units] ([Key] INT PRIMARY KEY, [Text] NVARCHAR(20))",
                "INSERT INTO [Units] VALUES (1, 'new')", "INSERT INTO [Units] VALUES (2, 'two')");
            // a project patch whose name is no data source goes to the project database
            MakeFile("DatabaseUpdate/Projects/Phases_3.mdf", "CREATE TABLE [Phases] ([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))",
                "INSERT INTO [Phases] VALUES (7, 'P1')");

            // True despite two failing patches: failures are logged and the remaining patches
            // still run.
            Assert.True(new DatabasePatcher().ApplyPatches());

            DataTable units = Read(eDatabase.kBase, "Units");
            // Rows are flattened as Key, Text, Note per row in key order: row 1 keeps "kept" under
            // the new text, and row 2 has no Note.
            Assert.Equal(new object[] { 1, "new", "kept", 2, "two", DBNull.Value },
                units.Rows.Cast<DataRow>().SelectMany(r => new[] { r["Key"], r["Text"], r["Note"] }).ToArray());
            Assert.Equal("P1", Read(eDatabase.kProject, "Phases").Rows[0]["Name"]);
            string log = File.ReadAllText(Path.Combine(_dir, "DatabasePatcher.log"));
            Assert.Contains("AstorUnknown_1.0.mdf", log);
            Assert.Contains("AstorBase_0.5.mdf", log);
            // Patches that apply cleanly leave no entry in the log.
            Assert.DoesNotContain("AstorBase_2.0.mdf", log);
        }

        [Fact]
        public void MigrationCopiesEngineFilesLogsFailuresAndCleansLogFiles()
        {
            string engineFile = MakeFile("current.mdf", "CREATE TABLE [T] ([K] INT)");
            string old = MakeFile("old.mdb", "CREATE TABLE [T] ([K] INT)");
            // _dbUpgradedList is static and filled by every migration, so it is cleared first so
            // that the asserts count only this test's files.
            DatabaseMigration._dbUpgradedList.Clear();

            // a file of the engine already: a working copy of the same name elsewhere
            string copy = DatabaseMigration.MigrateMdb(engineFile, false);
            Assert.NotEqual(engineFile, copy);
            Assert.Equal("current.mdf", Path.GetFileName(copy));
            Assert.True(File.Exists(copy));

            string migrated = DatabaseMigration.MigrateMdb(old, true);
            // Written after migration, beside the source and named after it, to check that cleanup
            // also removes an old_log.ldf.
            string log = Path.Combine(_dir, "old_log.ldf");
            File.WriteAllText(log, "");
            // Both results are recorded in the order they were made: the working copy first, then
            // the migrated file.
            Assert.Equal(new[] { copy, migrated }, DatabaseMigration._dbUpgradedList.ToArray());
            DatabaseMigration.CleanupSQLUpgradedDatabases();
            Assert.False(File.Exists(copy) || File.Exists(migrated) || File.Exists(log));
            // Cleanup removes only recorded results and their logs; both source files stay.
            Assert.True(File.Exists(engineFile) && File.Exists(old));
            // the folder the working copy was made in goes with it
            Assert.False(Directory.Exists(Path.GetDirectoryName(copy)));

            // a missing source is logged and gives nothing, no file either
            string missing = Path.Combine(_dir, "Missing.mdb");
            // A missing source returns an empty string and creates no converted file.
            Assert.Equal(string.Empty, DatabaseMigration.MigrateMdb(missing, false));
            Assert.False(File.Exists(missing) || File.Exists(Path.ChangeExtension(missing, "mdf")));
            // DatabaseMigration.log is written in DataPath and names the method and the failing
            // path.
            Assert.Contains("MigrateMdb " + missing, File.ReadAllText(Path.Combine(_dir, "DatabaseMigration.log")));

            File.WriteAllText(Path.Combine(_dir, "access.mdb"), "Standard Jet DB, not this engine");
            Assert.Equal(string.Empty, DatabaseMigration.MigrateMdb(Path.Combine(_dir, "access.mdb"), false));
            Assert.Contains("MigrateMdb " + Path.Combine(_dir, "access.mdb"), File.ReadAllText(Path.Combine(_dir, "DatabaseMigration.log")));
            // Failed migrations add nothing to the list, and the earlier cleanup has already
            // emptied it.
            Assert.Empty(DatabaseMigration._dbUpgradedList);

            // the first backup is kept
            DatabaseMigration.CreateDBBackupForOldSQLVersions(old);
            File.WriteAllText(old, "changed");
            // The second call finds old.mdb.bak already there and leaves it, so the backup still
            // holds the first content rather than "changed".
            DatabaseMigration.CreateDBBackupForOldSQLVersions(old);
            Assert.NotEqual("changed", File.ReadAllText(old + ".bak"));
        }

        [Fact]
        public void ConvertedFilesStayBesideTheirSource_ImportsConvertWithoutOverwriting()
        {
            string old = MakeFile("old.mdb", "CREATE TABLE [T] ([K] INT)");
            string upper = MakeFile("UPPER.MDB", "CREATE TABLE [T] ([K] INT)");
            string mine = MakeFile("mine.mdb", "CREATE TABLE [T] ([K] INT)");
            string mineMdf = MakeFile("mine.mdf", "CREATE TABLE [Mine] ([K] INT)");
            DatabaseMigration._dbUpgradedList.Clear();

            // the Convert tile on old.mdb and UPPER.MDB, as its progress window runs it
            var convert = (ConvertDatabasesToMDF)FormatterServices.GetUninitializedObject(typeof(ConvertDatabasesToMDF));
            // The result lists start empty; convertDB fills them with converted, skipped and
            // failed files.
            foreach (string list in new[] { "dbListConverted", "dbListSkipped", "dbListFailed" })
                typeof(ConvertDatabasesToMDF).GetField(list, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(convert, new ArrayList());
            typeof(ConvertDatabasesToMDF).GetField("dbList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(convert, new[] { old, upper });
            // NoProgress stands in for the progress window, so convertDB runs with no UI.
            typeof(ConvertDatabasesToMDF).GetMethod("convertDB", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(convert, new object[] { new NoProgress() });

            // then an import of mine.mdb, which has a mine.mdf beside it: converted into a working copy
            string working = DatabaseMigration.MigrateMdb(mine, false);
            Assert.NotEqual(mineMdf, working);
            // A second copy is made from the working file, to check that cleanup also removes
            // copies and their folders.
            string copy = DatabaseMigration.CreateFileCopy(working);
            DatabaseMigration.CleanupSQLUpgradedDatabases();

            // Converted files sit beside their sources, including UPPER.MDB with its upper-case
            // extension.
            Assert.True(File.Exists(Path.ChangeExtension(old, "mdf")) && File.Exists(Path.ChangeExtension(upper, "mdf")));
            // mine.mdf still holds its own Mine table, so the import did not overwrite it.
            Assert.Contains("Mine", Tables(mineMdf));
            Assert.False(File.Exists(working) || Directory.Exists(Path.GetDirectoryName(working)) || Directory.Exists(Path.GetDirectoryName(copy)));
        }

        /// <summary>
        /// Lists table names through the connection's "Tables" schema collection and its TABLE_NAME
        /// column.
        /// </summary>
        private static string[] Tables(string file)
        {
            using (DbConnection c = DatabaseFactory.CreateDatabase().CreateConnection(new DbFile(file)))
            {
                c.Open();
                return c.GetSchema("Tables").Rows.Cast<DataRow>().Select(r => (string)r["TABLE_NAME"]).ToArray();
            }
        }

        /// <summary>
        /// Progress sink that does nothing, so convertDB can run without its window.
        /// </summary>
        private sealed class NoProgress : IProgressContext
        {
            public void SetSteps(double step) { }
            public void Step() { }
            public void Step(string status) { }
            public void SetStatus(string status) { }
            public void Finish() { }
        }
    }
}
