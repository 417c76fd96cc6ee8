/*
 * Covers the everyday paths through ASRepository: creating tables and rows in configured
 * databases, migrating and cleaning up files, applying patches in version order, raising the
 * language event, and reading rows through a repository. The constructor points the settings at a
 * fresh folder and writes a configuration in which AstorControlStructure has an absolute path and
 * the others are relative values with extra keys. It also creates the three files empty, so the
 * relative paths can resolve. Exec binds positional @p parameters, MakeFile builds a one-table
 * file from a CREATE statement and rows, and Read, which RepositoryRulesTests imports, loads a
 * whole table in first-column order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using ASDataObjects.AstCrtlDb;
using ASRepository;
using ASRepository.Migration;
using ASRepository.Patch;
using Autodesk.AdvanceSteel.ASSettings;
using Xunit;

namespace SteelAddOns.Tests.Repository
{
    /// <summary>
    /// ASRepository through DatabaseFactory.CreateDatabase() and the SQLite engine stand-in, on
    /// files and a DatabaseConfiguration.xml made in a folder of the test's own.
    /// </summary>
    [Collection("ASSettings")]
    public class RepositoryTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance keeps files and logs from leaking between tests.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "repo_" + Guid.NewGuid().ToString("N"));

        public RepositoryTests()
        {
            Directory.CreateDirectory(_dir);
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataPath", _dir);
            ASSettingsHandler.Instance.SetValue(@"HKEY_LOCAL_MACHINE\Environment", "DataConfigFilePath", _dir);
            File.WriteAllText(Path.Combine(_dir, "DatabaseConfiguration.xml"),
                "<AdvanceSteel>" +
                "<DataSource Name=\"AstorBase\" Value=\"AutoDetectProvider=True;DataSource=base.mdf\"/>" +
                "<DataSource Name=\"AstorControlStructure\" Value=\"" + Path.Combine(_dir, "prompts.mdf") + "\"/>" +
                "<DataSource Name=\"AstorProject\" Value=\"DataSource=project.mdf\"/>" +
                "</AdvanceSteel>");
            // Zero-byte files are enough for the configured paths to exist and resolve; tables are
            // added later by the tests through the engine.
            foreach (string f in new[] { "base.mdf", "prompts.mdf", "project.mdf" })
                File.WriteAllBytes(Path.Combine(_dir, f), new byte[0]);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static void Exec(DbConnection connection, string sql, params object[] values)
        {
            IDatabase db = DatabaseFactory.CreateDatabase();
            using (DbCommand command = db.CreateCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    DbParameter p = command.CreateParameter();
                    p.ParameterName = "@p" + i;
                    p.Value = values[i];
                    command.Parameters.Add(p);
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates the file (and any subfolder) with one table and inserts each row through
        /// parameters, so values such as strings need no quoting.
        /// </summary>
        private string MakeFile(string name, string createSql, params object[][] rows)
        {
            string path = Path.Combine(_dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (DbConnection c = DatabaseFactory.CreateDatabase().CreateConnection(new DbFile(path)))
            {
                c.Open();
                Exec(c, createSql);
                // Splitting on both brackets puts the first bracketed name at index 1: "CREATE
                // TABLE [Bolts] ([Key] ..." gives "Bolts". The createSql must therefore name its
                // table first in brackets.
                string table = createSql.Split('[', ']')[1];
                foreach (object[] row in rows)
                    Exec(c, "INSERT INTO [" + table + "] VALUES (" + string.Join(",", row.Select((v, i) => "@p" + i)) + ")", row);
            }
            return path;
        }

        /// <summary>
        /// Fill opens the closed connection itself and closes it afterwards. ORDER BY 1 sorts on
        /// the first column, so row order is stable for index-based asserts.
        /// </summary>
        internal static DataTable Read(eDatabase database, string table)
        {
            IDatabase db = DatabaseFactory.CreateDatabase();
            DataTable dt = new DataTable(table);
            using (DbConnection c = db.CreateConnection(database))
                db.CreateDataAdapter("SELECT * FROM [" + table + "] ORDER BY 1", c).Fill(dt);
            return dt;
        }

        [Fact]
        public void CreateDatabase_ConfiguredDatabases_TablesRowsAndFiles()
        {
            IDatabase db = DatabaseFactory.CreateDatabase();
            // The engine reports its data and log extensions; the migration tests rely on these,
            // expecting .mdf results and cleaning up _log.ldf files.
            Assert.Equal("mdf", db.GetDatabaseFileExtension());
            Assert.Equal("ldf", db.GetDatabaseLogFileExtension());
            Assert.True(db.CheckDbEngine(false));

            // CreateTable from ColumnInfo as 012 does, then rows through adapter and command builder
            var key = new ColumnInfo { Name = "Key", DataType = typeof(int).ToString(), IsKey = true, Unique = true, AllowNull = false };
            var text = new ColumnInfo { Name = "Text", DataType = typeof(string).ToString(), MaxLength = 50 };
            using (DbConnection c = db.CreateConnection(eDatabase.AstorBase))
            {
                c.Open();
                // Key is passed as the primary-key list, so the command builder below can generate
                // updates keyed on it.
                db.CreateTable(c, "Units", new[] { key, text }.Select(ci => ci.GetFormatedString(db)), new List<string> { "Key" });
            }
            // The table is looked up as "units" in lower case, and kBase, Base and AstorBase all
            // refer to the same configured file.
            Assert.True(DatabaseAccess.DoesTableExists(eDatabase.kBase, "units"));
            Assert.False(DatabaseAccess.DoesTableExists(eDatabase.Base, "Missing"));

            using (DbConnection c = db.CreateConnection(eDatabase.Base))
            {
                DbDataAdapter adapter = db.CreateDataAdapter();
                adapter.SelectCommand = db.CreateCommand("SELECT * FROM [Units]", c);
                DbCommandBuilder cb = db.CreateCommandBuilder(adapter);
                // Brackets quote generated column names such as [Key] and [Text] in the INSERT the
                // builder writes.
                cb.QuotePrefix = "[";
                cb.QuoteSuffix = "]";
                c.Open();
                DataTable dt = new DataTable("Units");
                // FillSchema loads the columns and key, so the rows added below match the table
                // and adapter.Update can insert them.
                adapter.FillSchema(dt, SchemaType.Source);
                dt.Rows.Add(1, "mm");
                dt.Rows.Add(2, "in");
                adapter.Update(dt);
            }

            // the same file, opened as a DbFile at the path the configuration resolves to
            Assert.Equal(Path.Combine(_dir, "base.mdf"), db.GetDatabasePath(eDatabase.kBase));
            using (DbConnection c = db.CreateConnection(new DbFile(Path.Combine(_dir, "base.mdf"))))
            {
                c.Open();
                using (DbDataReader r = db.CreateCommand("SELECT [Key], [Text] FROM [Units] ORDER BY [Key]", c).ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal(1, (int)r.GetValue(0));
                    Assert.Equal("mm", r.GetString(1));
                }
            }

            // a database without data source can't be opened
            Assert.Throws<ArgumentException>(() => db.CreateConnection(eDatabase.kRules));
        }

        [Fact]
        public void DatabaseMigration_MigratesCopiesBacksUpAndCleansUp()
        {
            string old = MakeFile("old.mdb", "CREATE TABLE [Bolts] ([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))", new object[] { 1, "M12" });
            DatabaseMigration._dbUpgradedList.Clear();

            string migrated = DatabaseMigration.MigrateMdb(old, false);
            Assert.Equal(Path.ChangeExtension(old, "mdf"), migrated);
            DatabaseFactory.CreateDatabase().SetConnection(eDatabase.eAccess122, new DbFile(migrated));
            // After SetConnection, eAccess122 resolves to the migrated file, so Read finds the row
            // copied from old.mdb.
            Assert.Equal("M12", Read(eDatabase.eAccess122, "Bolts").Rows[0]["Name"]);

            // The copy goes to a different path, and the cleanup below deletes it along with the
            // migrated file.
            string copy = DatabaseMigration.CreateFileCopy(migrated);
            Assert.NotEqual(migrated, copy);
            Assert.True(File.Exists(copy));

            DatabaseMigration.CreateDBBackupForOldSQLVersions(old);
            // The backup is named by appending .bak to the full source file name.
            Assert.True(File.Exists(old + ".bak"));

            DatabaseMigration.CleanupSQLUpgradedDatabases();
            // Cleanup deletes everything recorded in _dbUpgradedList, keeps the original source,
            // and then empties the list.
            Assert.False(File.Exists(migrated));
            Assert.False(File.Exists(copy));
            Assert.True(File.Exists(old));
            Assert.Empty(DatabaseMigration._dbUpgradedList);

            // a real Access file can't be read by the engine: the migration fails with an empty path
            string access = Path.Combine(_dir, "access.mdb");
            File.WriteAllBytes(access, new byte[] { 0, 1, 0, 0, 0x53, 0x74, 0x61, 0x6E, 0x64, 0x61, 0x72, 0x64, 0x20, 0x4A, 0x65, 0x74 });
            Assert.Equal(string.Empty, DatabaseMigration.MigrateMdb(access, false));
            // A failed migration leaves no partial .mdf beside the source.
            Assert.False(File.Exists(Path.ChangeExtension(access, "mdf")));
        }

        [Fact]
        public void ApplyPatches_AppliesPatchFilesInVersionOrder()
        {
            // Row 2 is not in any patch and must keep "keep"; row 1 is changed by both patches.
            MakeFile("base.mdf", "CREATE TABLE [Units] ([Key] INT PRIMARY KEY, [Text] NVARCHAR(20))", new object[] { 1, "old" }, new object[] { 2, "keep" });
            // "2026.10" sorts before "2026.9" as text: only version order leaves the 2026.10 value
            MakeFile(@"DatabaseUpdate/AstorBase_2026.9.mdf", "CREATE TABLE [Units] ([Key] INT PRIMARY KEY, [Text] NVARCHAR(20))", new object[] { 1, "v9" }, new object[] { 3, "added" });
            MakeFile(@"DatabaseUpdate/AstorBase_2026.10.mdf", "CREATE TABLE [Units] ([Key] INT PRIMARY KEY, [Text] NVARCHAR(20))", new object[] { 1, "v10" });
            MakeFile(@"DatabaseUpdate/Projects/AstorProject_1.0.mdf", "CREATE TABLE [Phases] ([Key] INT PRIMARY KEY, [Name] NVARCHAR(20))", new object[] { 7, "P1" });

            Assert.True(new DatabasePatcher().ApplyPatches());

            DataTable units = Read(eDatabase.kBase, "Units");
            // Row 1 holds the 2026.10 value because that patch is applied last; row 3 was added by
            // the 2026.9 patch.
            Assert.Equal(new object[] { "v10", "keep", "added" }, units.Rows.Cast<DataRow>().Select(r => r["Text"]).ToArray());
            // Patched keys keep their integer type rather than coming back as text.
            Assert.IsType<int>(units.Rows[0]["Key"]);
            // the project patch created its table in the project database
            Assert.Equal("P1", Read(eDatabase.AstorProject, "Phases").Rows[0]["Name"]);
        }

        [Fact]
        public void SettingsAndRepository_LanguageEventAndEngineRepository()
        {
            var settings = RepositorySettings.Instance;
            var seen = new List<eLanguageID>();
            LanguageChangedEventHandler handler = (s, e) => seen.Add(e.Language);
            settings.LanguageChanged += handler;
            settings.Language = eLanguageID.Deutsch;
            // Assigning the same language again still raises the event, so two identical entries
            // are expected.
            settings.Language = eLanguageID.Deutsch;
            // RepositorySettings is a singleton; the handler is removed so later tests do not add
            // to this list.
            settings.LanguageChanged -= handler;
            Assert.Equal(new[] { eLanguageID.Deutsch, eLanguageID.Deutsch }, seen.ToArray());

            // the current project database is the file of the current project
            settings.CurrentProjectFullPath = MakeFile("model.mdf", "CREATE TABLE [Beams] ([Key] INT PRIMARY KEY)");
            Assert.True(DatabaseAccess.DoesTableExists(eDatabase.AstorCurrentProject, "Beams"));
            // Reset so that the singleton does not keep pointing at a file that Dispose deletes.
            settings.CurrentProjectFullPath = null;

            // ErrorMessages belongs to the prompts database; the engine has no EF context, so its own repository reads the rows
            MakeFile("prompts.mdf", "CREATE TABLE [ErrorMessages] ([Key] INT PRIMARY KEY)", new object[] { 1 }, new object[] { 2 });
            // kNotSpecified still reaches prompts.mdf, because the database for ErrorMessages
            // comes from the type, not from the argument.
            IRepository<ErrorMessages> repository = RepositoryFactory.GetRepository<ErrorMessages>(eDatabase.kNotSpecified, 0);
            Assert.Equal(2, repository.GetAll().Count());
        }
    }
}
