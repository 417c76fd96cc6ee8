// Stand-in for the host's settings database singleton AstorSettings (Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess),
// working on the tables of eDatabase.AstorSettings: the default values (Default_INT/DBL/STR, also per profile as
// Default_X_<profile> and Default_X_Original) and the list of defaults profiles, kept in the table
// Default_Profiles ([Name] TEXT, [IsCurrent] INT), made empty on first use when missing.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ASRepository;

namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
    public partial class AstorSettings : DatabaseAccessBasis
    {
        private const string ProfilesTableName = "Default_Profiles";
        private bool _profilesTableChecked;

        private static AstorSettings _instance;
        private readonly Dictionary<string, string> _defaultStrings = new Dictionary<string, string>();

        private AstorSettings() : base(eDatabase.AstorSettings) { }

        public static AstorSettings Instance
        {
            get { return _instance ?? (_instance = new AstorSettings()); }
        }

        /// <summary>Value of a key in Default_STR ("" when absent); read once until ResetCache.</summary>
        public string GetDefaultString(string key)
        {
            if (!_defaultStrings.TryGetValue(key, out string value))
            {
                DataTable rows = ReadWhere("Default_STR", "Key", key);
                value = rows.Rows.Count == 0 ? "" : Convert.ToString(rows.Rows[0]["Value"]);
                _defaultStrings[key] = value;
            }
            return value;
        }

        public void ResetCache()
        {
            _defaultStrings.Clear();
        }

        /// <summary>The profiles table, created when the database has none yet.</summary>
        private string ProfilesTable
        {
            get
            {
                if (!_profilesTableChecked && !ASRepository.DatabaseAccess.DoesTableExists(GetDatabase(), ProfilesTableName))
                {
                    Execute("CREATE TABLE [" + ProfilesTableName + "] ([Name] NVARCHAR(128) PRIMARY KEY, [IsCurrent] INT)");
                }
                _profilesTableChecked = true;
                return ProfilesTableName;
            }
        }

        public string[] GetDefaultsProfiles()
        {
            return ReadTable(ProfilesTable).Rows.Cast<DataRow>().Select(r => Convert.ToString(r["Name"])).ToArray();
        }

        /// <summary>The profile marked current, or "" when none is.</summary>
        public string GetDefaultsCurrentProfile()
        {
            object name = Scalar("SELECT [Name] FROM [" + ProfilesTable + "] WHERE [IsCurrent] <> 0");
            return name == null || name == DBNull.Value ? "" : (string)name;
        }

        public void SetProfileAsDefault(string profile)
        {
            Execute("UPDATE [" + ProfilesTable + "] SET [IsCurrent] = CASE WHEN [Name] = @p0 THEN 1 ELSE 0 END", profile);
        }

        public void AddProfile(string profile)
        {
            Execute("INSERT INTO [" + ProfilesTable + "] ([Name], [IsCurrent]) VALUES (@p0, 0)", profile);
        }

        public void RenameProfile(string oldProfile, string newProfile)
        {
            Execute("UPDATE [" + ProfilesTable + "] SET [Name] = @p0 WHERE [Name] = @p1", newProfile, oldProfile);
        }

        public void DeleteProfile(string profile)
        {
            Execute("DELETE FROM [" + ProfilesTable + "] WHERE [Name] = @p0", profile);
        }

        /// <summary>
        /// Makes target a copy of source (columns, key and, unless structureOnly, rows); an existing
        /// target is replaced.
        /// </summary>
        public void CopyTable(string source, string target, bool structureOnly)
        {
            DataTable table = ReadWithKey(source);
            if (structureOnly)
            {
                table.Clear();
            }
            table.TableName = target;
            CreateTable(table);
        }

        public void RenameTable(string oldName, string newName)
        {
            CopyTable(oldName, newName, false);
            DropTable(oldName);
        }

        public void DropTable(string table)
        {
            if (ASRepository.DatabaseAccess.DoesTableExists(GetDatabase(), table))
            {
                Execute("DROP TABLE [" + table + "]");
            }
        }

        /// <summary>
        /// Puts the rows of the table into the database table of its name: an existing table keeps
        /// its columns and gets these rows instead of its own; a missing one is created.
        /// </summary>
        public void AddTable(DataTable table)
        {
            if (ASRepository.DatabaseAccess.DoesTableExists(GetDatabase(), table.TableName))
            {
                Execute("DELETE FROM [" + table.TableName + "]");
                InsertRows(table, table.TableName);
            }
            else
            {
                CreateTable(table);
            }
        }

        /// <summary>
        /// Creates the table under table.TableName from its columns and primary key, replacing an
        /// existing one, and inserts its rows.
        /// </summary>
        private void CreateTable(DataTable table)
        {
            DropTable(table.TableName);
            IDatabase db = DatabaseFactory.CreateDatabase();
            List<string> columns = new List<string>();
            foreach (DataColumn column in table.Columns)
            {
                ColumnInfo info = new ColumnInfo { Name = column.ColumnName, DataType = column.DataType.ToString() };
                if (column.MaxLength > 0)
                {
                    info.MaxLength = column.MaxLength;
                }
                columns.Add(info.GetFormatedString(db));
            }
            List<string> keys = table.PrimaryKey.Select(c => c.ColumnName).ToList();
            using (DbConnection connection = Open())
            {
                db.CreateTable(connection, table.TableName, columns, keys);
            }
            InsertRows(table, table.TableName);
        }

        /// <summary>
        /// Creates table.TableName with the columns of the live table baseTable (e.g. "Default_INT")
        /// and inserts the rows of table, matched by column name.
        /// </summary>
        public void AddDefaultsTable(DataTable table, string baseTable)
        {
            CopyTable(baseTable, table.TableName, true);
            InsertRows(table, table.TableName);
        }

        public void SetNumberValueInTable(string key, object value, string table)
        {
            object number = IsNull(value) ? (object)DBNull.Value : Convert.ToDouble(value);
            Execute("UPDATE [" + table + "] SET [Value] = @p0 WHERE [Key] = @p1", number, key);
        }

        public void SetStringValueInTable(string key, string value, string table)
        {
            object text = IsNull(value) ? (object)DBNull.Value : value;
            Execute("UPDATE [" + table + "] SET [Value] = @p0 WHERE [Key] = @p1", text, key);
        }

        /// <summary>The editor writes the text "NULL" for an empty value.</summary>
        private static bool IsNull(object value)
        {
            return value == null || value == DBNull.Value || (value as string) == "NULL";
        }

        private DataTable ReadWithKey(string tableName)
        {
            DataTable table = new DataTable(tableName);
            using (DbConnection connection = Open())
            {
                DbDataAdapter adapter = DatabaseFactory.CreateDatabase().CreateDataAdapter("SELECT * FROM [" + tableName + "]", connection);
                adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                adapter.Fill(table);
            }
            return table;
        }

        /// <summary>Inserts the rows of source into the database table target (columns both have).</summary>
        private void InsertRows(DataTable source, string target)
        {
            DataTable rows = ReadTable(target, "SELECT * FROM [" + target + "] WHERE 1 = 0");
            foreach (DataRow row in source.Rows)
            {
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                DataRow newRow = rows.NewRow();
                foreach (DataColumn column in rows.Columns)
                {
                    if (source.Columns.Contains(column.ColumnName))
                    {
                        newRow[column] = row[column.ColumnName];
                    }
                }
                rows.Rows.Add(newRow);
            }
            SaveTable(rows);
        }
    }
}
