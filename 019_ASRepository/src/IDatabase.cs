using System.Collections.Generic;
using System.Data.Common;

namespace ASRepository
{
    /// <summary>
    /// Database engine: its files, connections, commands and tables.
    /// </summary>
    public interface IDatabase
    {
        /// <summary>File extension of a database file, without the dot.</summary>
        string GetDatabaseFileExtension();
        /// <summary>File extension of a database's log file, without the dot.</summary>
        string GetDatabaseLogFileExtension();
        string GetSQLTypeFromColumnInfo(ColumnInfo columnInfo);
        string GetDatabasePath(eDatabase database);
        DbConnection CreateConnection(eDatabase database);
        DbConnection CreateConnection(DbFile file);
        /// <summary>Makes later connections to <paramref name="database"/> open <paramref name="file"/>.</summary>
        void SetConnection(eDatabase database, DbFile file);
        DbDataAdapter CreateDataAdapter();
        DbDataAdapter CreateDataAdapter(string sql, DbConnection connection);
        DbCommand CreateCommand(string sql, DbConnection connection);
        DbCommandBuilder CreateCommandBuilder(DbDataAdapter adapter);
        /// <summary>Creates the table from formatted column definitions (ColumnInfo.GetFormatedString) and key column names.</summary>
        void CreateTable(DbConnection connection, string tableName, IEnumerable<string> columns, List<string> primaryKeys);
        /// <summary>Releases the file from the engine; returns the number of databases detached.</summary>
        int DetachDatabase(DbFile file, bool closeConnections);
        /// <summary>True when the engine can be used.</summary>
        bool CheckDbEngine(bool showMessage);
        /// <summary>Quoted TABLE_TYPE literal of user tables in GetSchema("Tables").</summary>
        string GetTableSchema { get; }
    }
}
