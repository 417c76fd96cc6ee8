/*
 * Merges the tables of one patch database file into a target database of the product. The
 * constructor splits the file name at its last underscore into a data source name and a version.
 * TargetDatabase maps that name to an eDatabase. Run reads the patch file's tables into one
 * DataSet, creates each table the target lacks, and then upserts its rows by primary key. Run logs
 * any failure and returns false instead of throwing. The two comparers sort patches by parsed
 * version so they can be applied in order, breaking ties by database name or by file path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace ASRepository.Patch
{
    /// <summary>
    /// A patch file named &lt;DataSourceName&gt;_&lt;version&gt; (e.g. AstorBase_2026.1.mdf): its tables
    /// are merged into the database of that data source; rows replace rows of the same key, and
    /// tables the database lacks are created.
    /// </summary>
    public class PatchDatabase
    {
        public enum PatchType
        {
            kAS,
            kProject
        }

        public string FilePath { get; private set; }
        public PatchType Type { get; private set; }
        public string DatabaseName { get; private set; }
        public Version Version { get; private set; }

        public PatchDatabase(string filePath, PatchType type)
        {
            FilePath = filePath;
            Type = type;
            string name = Path.GetFileNameWithoutExtension(filePath);
            // Splitting at the last underscore keeps inner underscores in the name: My_Base_2026.1
            // gives DatabaseName My_Base and version 2026.1.
            int sep = name.LastIndexOf('_');
            DatabaseName = sep < 0 ? name : name.Substring(0, sep);
            Version version;
            // Without an underscore, or with a suffix Version can't parse (Base_old, or
            // AstorBase_2026, since Version needs at least major.minor), Version is 0.0, which
            // sorts the file before versioned ones in both comparers.
            Version = sep >= 0 && Version.TryParse(name.Substring(sep + 1), out version) ? version : new Version(0, 0);
        }

        /// <summary>
        /// Target: the data source named by the file; project patches without a known name go to
        /// the project database.
        /// </summary>
        public eDatabase TargetDatabase
        {
            get
            {
                eDatabase db = AdvanceSteelDataSource.GetDatabase(DatabaseName);
                // An unknown name gives kNotSpecified; only project patches fall back to kProject.
                // The value is recomputed on each read, and Run, CreateTable and MergeTable each
                // read it.
                return db == eDatabase.kNotSpecified && Type == PatchType.kProject ? eDatabase.kProject : db;
            }
        }

        public bool Run()
        {
            try
            {
                IDatabase db = DatabaseFactory.CreateDatabase();
                DataSet patch = new DataSet();
                using (DbConnection source = db.CreateConnection(new DbFile(FilePath)))
                {
                    // The source is closed before merging; the DataSet keeps every patch row in
                    // memory.
                    source.Open();
                    foreach (DataRow row in source.GetSchema("Tables").Select("TABLE_TYPE = " + db.GetTableSchema))
                    {
                        string table = (string)row["TABLE_NAME"];
                        DbDataAdapter adapter = db.CreateDataAdapter(string.Format("SELECT * FROM [{0}]", table), source);
                        // FillSchema before Fill loads the patch's primary key, which CreateTable
                        // uses for key columns.
                        adapter.FillSchema(patch, SchemaType.Source, table);
                        adapter.Fill(patch, table);
                    }
                }

                foreach (DataTable table in patch.Tables)
                {
                    // A missing table is created first so that MergeTable's SELECT on it succeeds.
                    if (!DatabaseAccess.DoesTableExists(TargetDatabase, table.TableName))
                        CreateTable(db, table);
                    MergeTable(db, table);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Each MergeTable saves its own table, so tables merged before a failure stay
                // changed.
                ExceptionLogger.LogException("DatabasePatcher.log", ex, "Patch " + FilePath);
                return false;
            }
        }

        private void CreateTable(IDatabase db, DataTable table)
        {
            List<ColumnInfo> columns = new List<ColumnInfo>();
            foreach (DataColumn dc in table.Columns)
            {
                bool isKey = table.PrimaryKey.Contains(dc);
                // Key columns are made NOT NULL and all others nullable, whatever AllowDBNull the
                // patch column has.
                columns.Add(new ColumnInfo { Name = dc.ColumnName, DataType = dc.DataType.ToString(), MaxLength = dc.MaxLength, IsKey = isKey, AllowNull = !isKey });
            }
            using (DbConnection target = db.CreateConnection(TargetDatabase))
            {
                target.Open();
                db.CreateTable(target, table.TableName, columns.Select(c => c.GetFormatedString(db)),
                    columns.Where(c => c.IsKey).Select(c => c.Name).ToList());
            }
        }

        private void MergeTable(IDatabase db, DataTable patchTable)
        {
            using (DbConnection target = db.CreateConnection(TargetDatabase))
            {
                DbDataAdapter adapter = db.CreateDataAdapter();
                adapter.SelectCommand = db.CreateCommand(string.Format("SELECT * FROM [{0}]", patchTable.TableName), target);
                // The builder derives the INSERT and UPDATE commands for adapter.Update from this
                // SELECT. The bracket quotes match the [name] quoting used elsewhere here.
                DbCommandBuilder cb = db.CreateCommandBuilder(adapter);
                cb.QuotePrefix = "[";
                cb.QuoteSuffix = "]";
                target.Open();
                DataTable table = new DataTable(patchTable.TableName);
                // FillSchema loads the target's primary key, which Rows.Find needs.
                adapter.FillSchema(table, SchemaType.Source);
                adapter.Fill(table);
                foreach (DataRow patchRow in patchTable.Rows)
                {
                    // With no primary key, nothing can match, so every patch row is inserted. A
                    // patch lacking a key column throws here, and Run returns false. Example: with
                    // key Id, patch row Id=5 updates the existing row 5 and Id=9 adds a new row.
                    DataRow row = table.PrimaryKey.Length == 0 ? null
                        : table.Rows.Find(table.PrimaryKey.Select(k => patchRow[k.ColumnName]).ToArray());
                    bool isNew = row == null;
                    if (isNew)
                        row = table.NewRow();
                    foreach (DataColumn dc in table.Columns)
                    {
                        // Only shared columns are copied, and only changed values are written, so
                        // untouched rows stay Unchanged and Update skips them. Target columns the
                        // patch lacks keep their values.
                        if (patchTable.Columns.Contains(dc.ColumnName) && !row[dc].Equals(patchRow[dc.ColumnName]))
                            row[dc] = patchRow[dc.ColumnName];
                    }
                    if (isNew)
                        table.Rows.Add(row);
                }
                // Rows the target has but the patch lacks are left as they are.
                adapter.Update(table);
            }
        }
    }

    /// <summary>
    /// Orders patches of the catalog databases by version, then by database name.
    /// </summary>
    public class PatchDatabaseVersionComparer : IComparer<PatchDatabase>
    {
        public int Compare(PatchDatabase x, PatchDatabase y)
        {
            // 2026.1 sorts before 2026.2 whatever the names; equal versions fall back to the name,
            // ignoring case, so AstorBase_2026.1 precedes AstorRules_2026.1.
            int result = x.Version.CompareTo(y.Version);
            return result != 0 ? result : string.Compare(x.DatabaseName, y.DatabaseName, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Orders project patches by version, then by file name.
    /// </summary>
    public class PatchDatabaseProjectVersionComparer : IComparer<PatchDatabase>
    {
        public int Compare(PatchDatabase x, PatchDatabase y)
        {
            int result = x.Version.CompareTo(y.Version);
            // The full path breaks ties, so same-version project patches still get a fixed order.
            return result != 0 ? result : string.Compare(x.FilePath, y.FilePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
