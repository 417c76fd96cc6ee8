/*
 * Recreates a DataSet as a SQL Server database file on the LocalDB instance named below, using a
 * master connection for create and detach work and a connection string that attaches the file at
 * DatabasePath for everything else. createDbFile builds the file and leaves it detached, and
 * createTable, importData and addRelations reattach it on each connection, so they need that file
 * to exist. Table DDL comes from GetCreateTableSql, rows go in by bulk copy, and foreign keys come
 * from the rows returned by getRelationsTable. Failed table, default and foreign key statements
 * are logged, and the work goes on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;

namespace MdbConverter
{
    public class SQLServerConverter : DbConverter
    {
        /// <summary>
        /// Server instance name, also used by SqlServerReader to open source files.
        /// </summary>
        public static readonly String defaultSQLServer = @"(LocalDB)\AdvanceSteel2026";
        /// <summary>
        /// Targets master so a database can be created or detached without its file being attached.
        /// </summary>
        private static String connectionStringNoDb = $"Data Source={defaultSQLServer};Initial Catalog=master;Integrated Security=True";
        /// <summary>
        /// {0} is the catalog name and {1} the file path; opening a connection with it attaches the
        /// file under that name if it is not already attached.
        /// </summary>
        private static String connectionStringWithDb = "Data Source=" + defaultSQLServer + ";AttachDBFileName={1};Initial Catalog={0};Integrated Security=True;";
        private String connectionString;
        public SQLServerConverter(string _dbPath, DataSet _sourceDataset) : base(_dbPath, _sourceDataset)
        {
            // The catalog name is the source DataSet's name, so the database created here carries
            // that name.
            this.connectionString = String.Format(connectionStringWithDb, this.SourceDatabase.DataSetName, this.DatabasePath);
        }

        public override bool createDbFile()
        {
            return CreateDatabase(SourceDatabase.DataSetName, DatabasePath);
        }

        public override bool createTable(DataTable table)
        {
            // The table and its default constraints are sent as one batch; on a failure the whole
            // statement is logged and false is returned instead of throwing.
            string strSql = GetCreateTableSql(table);
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                SqlCommand sqlCommand = new SqlCommand(strSql, sqlConnection);
                try
                {
                    sqlCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Program.logMessage($"Exception:{ex.Message} while executing statement <{strSql}>");
                    return false;
                }
            }
            return true;
        }

        public override void importData(DataTable table)
        {
            // KeepIdentity writes the source values into IDENTITY columns instead of letting the
            // server number them, so key values referenced by other tables stay the same.
            using (var bulk = new SqlBulkCopy(connectionString, SqlBulkCopyOptions.KeepIdentity))
            {
                // Bracketed and escaped the same way as in GetCreateTableSql, so the name resolves
                // to the table created there.
                bulk.DestinationTableName = String.Format("[{0}]", EscapeIdentifier(table.TableName));
                // No column mappings are set, so source columns are matched by position against
                // the created table.
                bulk.WriteToServer(table);
            }
        }

        #region SQL Server Methods
        /// <summary>
        /// Doubles every closing bracket so a name can sit inside [...]; for example a]b becomes
        /// a]]b, and null becomes an empty name.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return (name ?? String.Empty).Replace("]", "]]");
        }

        private bool CreateDatabase(string dbName, string dbFileName)
        {
            try
            {
                string strSql;
                using (SqlConnection sqlConnection = new SqlConnection(connectionStringNoDb))
                {
                    sqlConnection.Open();
                    var cmd = sqlConnection.CreateCommand();
                    // Any database already registered under this name is removed first; a failure
                    // here is ignored because DetachDatabase returns false instead of throwing.
                    DetachDatabase(dbName);
                    // The name is escaped both as a bracketed identifier and as the logical file
                    // name inside an N'' literal, and the path is quoted as a literal.
                    cmd.CommandText = $"CREATE DATABASE [{dbName.Replace("]", "]]")}] ON (NAME = N'{dbName.Replace("'", "''")}', FILENAME = '{dbFileName.Replace("'", "''")}')";
                    cmd.ExecuteNonQuery();
                }

                //set compatibility level
                int compatibilityLevel = 150;
                // Set through a connection that attaches the new file; a failure is only logged,
                // so the method can still report success.
                strSql = $"ALTER DATABASE [{EscapeIdentifier(dbName)}] SET COMPATIBILITY_LEVEL = {compatibilityLevel}";
                try
                {
                    using (SqlConnection sqlConnection = new SqlConnection(String.Format(connectionStringWithDb, dbName, dbFileName)))
                    {
                        sqlConnection.Open();
                        var cmd = sqlConnection.CreateCommand();
                        cmd.CommandText = strSql;
                        cmd.ExecuteNonQuery();
                    }
                }
                catch(Exception ex)
                {
                    Program.logMessage($"Exception:{ex.Message} while executing statement <{strSql}>");
                }
                
                //detach database and exit
                DetachDatabase(dbName);
                // Success is judged only by the file existing on disk after the detach, whether or
                // not the compatibility or detach steps worked.
                if (File.Exists(dbFileName))
                {
                    return true;
                }

                return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Takes a database off the server and unregisters it, returning false on any error,
        /// including when no database of that name exists.
        /// </summary>
        private bool DetachDatabase(string dbName)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(connectionStringNoDb))
                {
                    sqlConnection.Open();

                    // Drops pooled connections so idle ones held by this process do not keep the
                    // database in use.
                    SqlConnection.ClearPool(sqlConnection);
                    var cmd = sqlConnection.CreateCommand();
                    string quotedName = EscapeIdentifier(dbName);
                    string literalName = dbName.Replace("'", "''");
                    // OFFLINE and then SINGLE_USER WITH ROLLBACK IMMEDIATE end other sessions and
                    // roll back their work so sp_detach_db can run.
                    cmd.CommandText = $"ALTER DATABASE [{quotedName}] SET OFFLINE;\n" +
                                      $"ALTER DATABASE [{quotedName}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;\n" +
                                      $"EXEC dbo.sp_detach_db @dbname = N'{literalName}'";
                    cmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds CREATE TABLE followed by one ALTER TABLE statement per column default. For a
        /// table Parts with an auto-increment int Id (seed 1, step 1), a string Name of MaxLength
        /// 50 defaulting to x, and no primary key, the result is CREATE TABLE [Parts] ( [Id] int
        /// IDENTITY(1,1), [Name] nvarchar(50) ); then ALTER TABLE [Parts] ADD CONSTRAINT
        /// [DF_Parts_Name] DEFAULT ('x') FOR [Name];
        /// </summary>
        public static string GetCreateTableSql(DataTable table)
        {
            StringBuilder sqlsc = new StringBuilder();
            // Default constraints are gathered here and appended after the closing parenthesis, so
            // they run once the table exists.
            StringBuilder strDf = new StringBuilder();
            string tableName = EscapeIdentifier(table.TableName);
            sqlsc.AppendFormat("CREATE TABLE [{0}] (", tableName);
            for (int i = 0; i < table.Columns.Count; i++)
            {
                // numFlag marks types whose default is written unquoted; isSetDefault is cleared
                // for datetime so that no default is emitted for it.
                bool numFlag = false;
                bool isSetDefault = true;
                string columnName = EscapeIdentifier(table.Columns[i].ColumnName);
                sqlsc.AppendFormat("\n\t[{0}]", columnName);
                // Matching is on the upper-cased full .NET type name, such as SYSTEM.INT32.
                string columnType = table.Columns[i].DataType.ToString().ToUpper();
                switch (columnType)
                {
                    case "SYSTEM.INT16":
                        sqlsc.Append(" smallint");
                        numFlag = true;
                        break;
                    case "SYSTEM.INT32":
                        sqlsc.Append(" int");
                        numFlag = true;
                        break;
                    case "SYSTEM.INT64":
                        sqlsc.Append(" bigint");
                        numFlag = true;
                        break;
                    case "SYSTEM.STRING":
                        // MaxLength -1 (no limit) or above 255 becomes nvarchar(max); 100 gives
                        // nvarchar(100), 300 gives nvarchar(max).
                        sqlsc.AppendFormat(" nvarchar({0})", (table.Columns[i].MaxLength == -1) || (table.Columns[i].MaxLength > 255) ? "max" : table.Columns[i].MaxLength.ToString());
                        break;
                    case "SYSTEM.SINGLE":
                        sqlsc.Append(" real");
                        numFlag = true;
                        break;
                    case "SYSTEM.DOUBLE":
                        sqlsc.Append(" float");
                        numFlag = true;
                        break;
                    case "SYSTEM.DECIMAL":
                        sqlsc.AppendFormat(" decimal(18, 6)");
                        numFlag = true;
                        break;
                    case "SYSTEM.DATETIME":
                        sqlsc.Append(" datetime");
                        isSetDefault = false;
                        break;
                    case "SYSTEM.BOOLEAN":
                        sqlsc.Append(" bit");
                        break;
                    case "SYSTEM.BYTE":
                        sqlsc.Append(" tinyint");
                        break;
                    default:
                        // Any unlisted type, such as Guid or byte[], is stored as text sized by
                        // the same MaxLength rule.
                        sqlsc.AppendFormat(" nvarchar({0})", (table.Columns[i].MaxLength == -1) || (table.Columns[i].MaxLength > 255) ? "max" : table.Columns[i].MaxLength.ToString());
                        break;
                }

                // An IDENTITY column never gets a default constraint, since the else branch is
                // skipped.
                if (table.Columns[i].AutoIncrement)
                {
                    sqlsc.AppendFormat(" IDENTITY({0},{1})", table.Columns[i].AutoIncrementSeed, table.Columns[i].AutoIncrementStep);
                }
                else if (!(table.Columns[i].DefaultValue is System.DBNull))
                {
                    if (isSetDefault)
                    {
                        // Numeric defaults are written unquoted, with the invariant culture's
                        // decimal point whatever the current culture.
                        if (numFlag)
                        {
                            strDf.AppendFormat("\nALTER TABLE [{0}] ADD CONSTRAINT [DF_{0}_{1}]  DEFAULT ({2}) FOR [{1}];", tableName, columnName, Convert.ToString(table.Columns[i].DefaultValue, System.Globalization.CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            // Boolean, byte and string defaults land here, written as text
                            // literals with single quotes doubled.
                            strDf.AppendFormat("\nALTER TABLE [{0}] ADD CONSTRAINT [DF_{0}_{1}]  DEFAULT ('{2}') FOR [{1}];", tableName, columnName, table.Columns[i].DefaultValue.ToString().Replace("'", "''"));
                        }
                    }
                }
                if (!table.Columns[i].AllowDBNull)
                {
                    sqlsc.Append(" NOT NULL");
                }

                if (table.Columns[i].Unique)
                {
                    sqlsc.Append(" UNIQUE");
                }

                sqlsc.Append(",");
            }
            // With a primary key, the comma after the last column stays because the PK constraint
            // follows it; without one, that comma is removed.
            if (table.PrimaryKey.Length != 0)
            {
                StringBuilder strKey = new StringBuilder();
                strKey.AppendFormat("\n\tCONSTRAINT [PK_{0}] PRIMARY KEY (", tableName);
                for (int i = 0; i < table.PrimaryKey.Length; i++)
                    strKey.AppendFormat("[{0}],", EscapeIdentifier(table.PrimaryKey[i].ColumnName));

                // Drops the comma after the last key column, so ([A],[B], becomes ([A],[B]).
                strKey.Remove(strKey.Length - 1, 1);
                strKey.Append(")");

                sqlsc.Append(strKey);
            }
            else
                sqlsc.Remove(sqlsc.Length - 1, 1);

            sqlsc.AppendFormat("\n);\n{0}", strDf.ToString());
            return (sqlsc.ToString());
        }
        #endregion

        public override void addRelations()
        {
            DataTable dtRelations = getRelationsTable();
            // A relations table with no columns means there is nothing to add.
            if (dtRelations.Columns.Count == 0) return;
            DataRow[] rels = dtRelations.Select("[TypeProperty]='Relations'");
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                String strSql = String.Empty;
                foreach (DataRow dr in rels)
                {
                    // Rows with a non-blank ReferToDb are skipped, as are rows missing any of the
                    // four names below.
                    if (string.IsNullOrWhiteSpace(dr["ReferToDb"] as string))
                    {
                        string table = dr["TableName"] as string;
                        string referTo = dr["ReferToTable"] as string;
                        string column = dr["ColumnName"] as string;
                        string referToColumn = dr["ReferToBindedColumn"] as string;
                        if (!String.IsNullOrWhiteSpace(table) && !String.IsNullOrWhiteSpace(column) &&
                            !String.IsNullOrWhiteSpace(referTo) && !String.IsNullOrWhiteSpace(referToColumn))
                        {
                            // Brackets are stripped so the name can be escaped and bracketed again
                            // below; [Parts] becomes Parts.
                            referTo = referTo.TrimStart('[');
                            referTo = referTo.TrimEnd(']');
                            //key rel
                            if (table.StartsWith("INFOMAP", StringComparison.InvariantCultureIgnoreCase)) continue;
                            // For table Bolts, column PartId, target Parts and target column Id
                            // this gives ALTER TABLE [dbo].[Bolts] WITH CHECK ADD
                            // CONSTRAINT[FK_dbo.Bolts_PartId_dbo.Parts_Id] FOREIGN KEY([PartId])
                            // REFERENCES[dbo].[Parts] ([Id]); WITH CHECK makes the server validate
                            // rows already in Bolts.
                            strSql = String.Format("ALTER TABLE [dbo].[{0}] WITH CHECK ADD CONSTRAINT" +
                    "[FK_dbo.{0}_{3}_dbo.{1}_{2}] FOREIGN KEY([{3}]) " +
                    "REFERENCES[dbo].[{1}] ([{2}])",
                                                            EscapeIdentifier(table), EscapeIdentifier(referTo),
                                                            EscapeIdentifier(dr["ReferToBindedColumn"] as string), EscapeIdentifier(dr["ColumnName"] as string));

                            SqlCommand sqlCommand = new SqlCommand(strSql, sqlConnection);
                            try
                            {
                                sqlCommand.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // A rejected key, for example one that existing rows break, is
                                // logged, and the loop goes on to the next relation.
                                Program.logMessage($"Exception:{ex.Message} while executing statement <{strSql}>");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike DetachDatabase, this does not take the database offline, and any error reaches
        /// the caller.
        /// </summary>
        public override void detachDatabase()
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(connectionStringNoDb))
                {
                    sqlConnection.Open();
                    var cmd = sqlConnection.CreateCommand();
                    cmd.CommandText = $"ALTER DATABASE [{EscapeIdentifier(this.SourceDatabase.DataSetName)}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;\n" +
                                        $"EXEC master.dbo.sp_detach_db @dbname = N'{this.SourceDatabase.DataSetName.Replace("'", "''")}'";
                    cmd.ExecuteNonQuery();
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
