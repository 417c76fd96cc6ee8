// Stand-in for the SQL Server (LocalDB) database access of the engine ASRepositorySQLSrv: SQLite
// files named like the engine's (.mdf, log file _log.ldf), found through DatabaseConfiguration.xml.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Text;
using ASRepository;

namespace ASRepositorySQLSrv
{
    internal class SQLiteDatabase : IDatabase
    {
        private readonly Dictionary<eDatabase, string> _connections = new Dictionary<eDatabase, string>();

        public string GetDatabaseFileExtension()
        {
            return "mdf";
        }

        public string GetDatabaseLogFileExtension()
        {
            return "ldf";
        }

        public string GetTableSchema
        {
            get { return "'table'"; }
        }

        public string GetSQLTypeFromColumnInfo(ColumnInfo columnInfo)
        {
            if (!string.IsNullOrEmpty(columnInfo.SqlDataType))
                return columnInfo.SqlDataType;
            switch (columnInfo.GetDbTypeFromDataType())
            {
                case DbType.Byte: return "TINYINT";
                case DbType.SByte:
                case DbType.Int16: return "SMALLINT";
                case DbType.UInt16:
                case DbType.Int32: return "INT";
                case DbType.UInt32:
                case DbType.Int64:
                case DbType.UInt64: return "BIGINT";
                case DbType.Single: return "REAL";
                case DbType.Double: return "FLOAT";
                case DbType.Decimal: return "DECIMAL";
                case DbType.Boolean: return "BIT";
                case DbType.Guid: return "UNIQUEIDENTIFIER";
                case DbType.DateTime:
                case DbType.DateTimeOffset: return "DATETIME";
                case DbType.Binary: return "IMAGE";
                default:
                    // On SQLite the length in NVARCHAR(n) only names the column type, and a longer
                    // string is stored without error, unlike SQL Server, which rejects it.
                    return columnInfo.MaxLength < 0 || columnInfo.MaxLength > 4000 ? "NTEXT" : "NVARCHAR(" + columnInfo.MaxLength + ")";
            }
        }

        /// <summary>
        /// The file set by SetConnection (for the current project: RepositorySettings'
        /// CurrentProjectFullPath when set), else the file of the first data source of
        /// DatabaseConfiguration.xml that names this database (relative paths resolved against the
        /// data folder); empty when there is none.
        /// </summary>
        public string GetDatabasePath(eDatabase database)
        {
            string path;
            if (_connections.TryGetValue(database, out path))
                return path;
            if (database == eDatabase.kCurrentProject && !string.IsNullOrEmpty(RepositorySettings.Instance.CurrentProjectFullPath))
                return RepositorySettings.Instance.CurrentProjectFullPath;
            AdvanceSteelDataSource[] sources = DatabaseConfiguration.ReadConfig().DataSource;
            if (sources == null)
                return string.Empty;
            foreach (AdvanceSteelDataSource source in sources)
            {
                if (source.GetDatabase() != database)
                    continue;
                source.ResolveRelativePath();
                foreach (string part in source.Value.Split(';'))
                {
                    foreach (string token in part.Split('='))
                    {
                        if (token.Trim().EndsWith("." + GetDatabaseFileExtension(), StringComparison.OrdinalIgnoreCase))
                            return token.Trim();
                    }
                }
            }
            return string.Empty;
        }

        public DbConnection CreateConnection(eDatabase database)
        {
            string path = GetDatabasePath(database);
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("No data source for database " + database + " in DatabaseConfiguration.xml");
            return CreateConnection(new DbFile(path));
        }

        /// <summary>
        /// Connection (not open) to the file; a missing file is created on open. Files that are not
        /// SQLite files (such as Access .mdb files) can't be read here.
        /// </summary>
        public DbConnection CreateConnection(DbFile file)
        {
            if (File.Exists(file.Path) && new FileInfo(file.Path).Length > 0)
            {
                byte[] header = new byte[16];
                using (FileStream fs = File.OpenRead(file.Path))
                    fs.Read(header, 0, header.Length);
                if (Encoding.ASCII.GetString(header) != "SQLite format 3\0")
                    throw new NotSupportedException(file.Path + " is not a database of this engine stand-in (SQLite); Access (.mdb) files need the Access database engine, which is not available here.");
            }
            return new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file.Path }.ToString());
        }

        public void SetConnection(eDatabase database, DbFile file)
        {
            _connections[database] = file.Path;
        }

        public DbDataAdapter CreateDataAdapter()
        {
            return new SQLiteDataAdapter();
        }

        public DbDataAdapter CreateDataAdapter(string sql, DbConnection connection)
        {
            return new SQLiteDataAdapter(sql, (SQLiteConnection)connection);
        }

        public DbCommand CreateCommand(string sql, DbConnection connection)
        {
            return new SQLiteCommand(sql, (SQLiteConnection)connection);
        }

        public DbCommandBuilder CreateCommandBuilder(DbDataAdapter adapter)
        {
            return new SQLiteCommandBuilder((SQLiteDataAdapter)adapter);
        }

        public void CreateTable(DbConnection connection, string tableName, IEnumerable<string> columns, List<string> primaryKeys)
        {
            string sql = "CREATE TABLE [" + tableName + "] (" + string.Join(", ", columns);
            if (primaryKeys.Count > 0)
                sql += ", PRIMARY KEY ([" + string.Join("], [", primaryKeys) + "])";
            using (DbCommand command = CreateCommand(sql + ")", connection))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// SQLite attaches nothing: pooled handles are released; 1 when the file is there.
        /// </summary>
        public int DetachDatabase(DbFile file, bool closeConnections)
        {
            SQLiteConnection.ClearAllPools();
            return File.Exists(file.Path) ? 1 : 0;
        }

        public bool CheckDbEngine(bool showMessage)
        {
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=:memory:"))
                    connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                if (showMessage)
                    Console.Error.WriteLine("SQLite engine not available: " + ex.Message);
                return false;
            }
        }
    }
}
