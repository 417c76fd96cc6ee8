/*
 * Creates, loads and merges tables between databases through the IDatabase object that
 * DatabaseFactory creates, and registers migrated or opened databases with DBCleaner for later
 * cleanup. Each public merge method loads the whole destination table with a data adapter whose
 * schema supplies the primary key. It passes that table to a private routine that adds or changes
 * rows in memory, and writes the changes back only when the routine reports any. Merge failures
 * are caught and returned as a LogItem message rather than thrown. Every method that receives a
 * DbConnection opens it itself and disposes it before returning, so each call needs a new
 * connection that is not yet open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ASRepository;
using MigrationCore.Properties;
using ASRepository.Migration;
using System.Data.Common;
using System.Threading;

namespace MigrationCore
{
    public class DatabaseHandler
    {
        /// <summary>
        /// Creates new table in destination database in new location
        /// </summary>
        /// <param name="sourceTable">Source database table</param>
        /// <param name="destinationConnection">destination database connection</param>
        /// <param name="dbtype">sql/access/oledb</param>
        public static void CreateTable(DataTable sourceTable, DbConnection destinationConnection, eDatabase dbtype)
        {
            // The new table takes the source DataTable's own name.
            CreateTable(sourceTable, destinationConnection, dbtype, sourceTable.TableName);
        }

        public static void CreateTable(DataTable sourceTable, DbConnection destinationConnection, eDatabase dbtype, string tableName)
        {
            IDatabase databaseAccess = DatabaseFactory.CreateDatabase();
            // The using block disposes the caller's connection once the table is created, so it
            // cannot be reused afterwards.
            using (destinationConnection)
            {
                destinationConnection.Open();
                List<ColumnInfo> columnInfos = new List<ColumnInfo>();

                // Key names come from the source DataTable's PrimaryKey, which is empty unless the
                // table was loaded with its schema or given a key.
                List<string> primaryKeysList = sourceTable.PrimaryKey.Select(x => x.ColumnName).ToList();
                foreach (DataColumn dc in sourceTable.Columns)
                {
                    ColumnInfo ci = new ColumnInfo();
                    ci.Name = dc.ColumnName;
                    ci.DataType = dc.DataType.ToString();
                    ci.MaxLength = dc.MaxLength;
                    // Key columns are made unique and non-nullable. Every other column is nullable
                    // and not unique.
                    if (primaryKeysList.Contains(dc.ColumnName))
                    {
                        ci.IsKey = true;
                        ci.Unique = true;
                        ci.AllowNull = false;
                    }
                    else
                    {
                        ci.IsKey = false;
                        ci.Unique = false;
                        ci.AllowNull = true;
                    }
                    columnInfos.Add(ci);
                }

                // Each ColumnInfo is formatted against the same IDatabase object that later
                // creates the table.
                IEnumerable<string> strColumnsList = columnInfos.Select(c => c.GetFormatedString(databaseAccess));
                IEnumerable<string> strPrimaryList = new List<string>();

                // Key column names keep the order in which the columns appear in the source table.
                strPrimaryList = columnInfos.Where(c => c.IsKey == true).Select(c => c.Name);

                databaseAccess.CreateTable(destinationConnection, tableName, strColumnsList, strPrimaryList.ToList());
            }
        }

        public static bool DoesTableExist(eDatabase dbtype, string tableName)
        {
            // Delegates to DatabaseAccess with the database kind and the unescaped table name.
            return DatabaseAccess.DoesTableExists(dbtype, tableName);
        }

        /// <summary>
        /// Read source tables, and update destination data tables
        /// </summary>
        /// <param name="destinationConnection">Destination db connection</param>
        /// <param name="tableName">Process table name</param>
        /// <param name="sourceTable">source Table</param>
        /// <param name="shouldUpdate">should overwrite existing row</param>
        /// <returns>log item</returns>
        public static LogItem MergeTable(DbConnection destinationConnection, string tableName, DataTable sourceTable, bool shouldUpdate = false)
        {
            LogItem logItem = new LogItem();
            // The success message is set up front and replaced only when the merge fails.
            logItem.Message = string.Format(Resource.DBCoreSuccess1, tableName);
            DataTable destinationTable;
            IDatabase databaseAccess = DatabaseFactory.CreateDatabase();
            // The using block disposes the passed connection on every path out, including the
            // early return and the catch.
            using (DbConnection db = destinationConnection)
            {
                try
                {
                    destinationTable = new DataTable(tableName);
                    DbDataAdapter destinationAdapter;
                    // Brackets quote the table name and any ] inside it is doubled, so a table
                    // named a]b is queried as [a]]b].
                    string query = string.Format("SELECT * FROM [{0}]", tableName?.Replace("]", "]]"));
                    destinationAdapter = databaseAccess.CreateDataAdapter();
                    destinationAdapter.SelectCommand = databaseAccess.CreateCommand(query, destinationConnection);
                    // The command builder supplies the INSERT and UPDATE commands that Update uses
                    // below. Its quote characters match the bracket style of the SELECT.
                    DbCommandBuilder cb = databaseAccess.CreateCommandBuilder(destinationAdapter);
                    cb.QuotePrefix = "[";
                    cb.QuoteSuffix = "]";
                    destinationConnection.Open();
                    //Map data types and fill the schema
                    destinationAdapter.FillSchema(destinationTable, System.Data.SchemaType.Source);
                    destinationAdapter.Fill(destinationTable);

                    //Verify PKs
                    if (!ComparePrimaryKeys(ref sourceTable, ref destinationTable))
                    {
                        logItem.Success = false;
                        logItem.Message = string.Format(Resource.DBCoreError1, tableName);
                        return logItem;
                    }

                    //Find Diff and merge
                    logItem.ShouldLog = MergeDataTables(sourceTable, ref destinationTable, shouldUpdate);

                    //Update Destination table with diff
                    if (logItem.ShouldLog)
                    {
                        // Update sends only the rows added or modified in memory since Fill.
                        destinationAdapter.Update(destinationTable);
                    }
                    destinationAdapter.Dispose();
                }
                catch (Exception ex)
                {
                    // Any exception, including one from setting a key in ComparePrimaryKeys or
                    // from Update, becomes an error item marked for logging, and the method still
                    // returns normally.
                    logItem.Success = false;
                    logItem.ShouldLog = true;
                    logItem.Message = string.Format(Resource.DBCoreError2, tableName, ex.Message);
                }
            }

            return logItem;
        }

        /// <summary>
        /// Returns the whole table with its schema and primary key, or null on any failure. The
        /// passed connection is opened here and disposed before returning.
        /// </summary>
        public static DataTable LoadTable(DbConnection destinationConnection, string tableName)
        {
            try
            {
                DataTable destinationTable;
                IDatabase databaseAccess = DatabaseFactory.CreateDatabase();
                using (DbConnection db = destinationConnection)
                {
                    try
                    {
                        destinationTable = new DataTable(tableName);
                        DbDataAdapter destinationAdapter;
                        string query = string.Format("SELECT * FROM [{0}]", tableName?.Replace("]", "]]"));
                        destinationAdapter = databaseAccess.CreateDataAdapter();
                        destinationAdapter.SelectCommand = databaseAccess.CreateCommand(query, destinationConnection);
                        DbCommandBuilder cb = databaseAccess.CreateCommandBuilder(destinationAdapter);
                        cb.QuotePrefix = "[";
                        cb.QuoteSuffix = "]";
                        destinationConnection.Open();
                        //Map data types and fill the schema
                        destinationAdapter.FillSchema(destinationTable, System.Data.SchemaType.Source);
                        // No command builder output is used here. The builder is only configured,
                        // and nothing is written back.
                        destinationAdapter.Fill(destinationTable);

                        destinationAdapter.Dispose();
                        return destinationTable;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                // This outer catch also covers failures that occur before the connection is used,
                // such as creating the database object.
                return null;
            }
        }

        /// <summary>
        /// find diff, update destination data table add new rows in destination table
        /// </summary>
        /// <param name="sourceTable">Source Table</param>
        /// <param name="destinationTable">destination</param>
        /// <param name="shouldUpdate">should overwrite existing row</param>
        /// <returns>true if any new data found, else false</returns>
        private static bool MergeDataTables(DataTable sourceTable, ref DataTable destinationTable, bool shouldUpdate)
        {
            bool shouldLog = false;
            // After ComparePrimaryKeys has succeeded, the source and destination keys have the
            // same length, so this size also fits the destination key.
            int keyLength = sourceTable.PrimaryKey.Length;

            foreach (DataRow sourceRow in sourceTable.Rows)
            {
                object[] keyvalues = new object[keyLength];
                // Key values are read from the source row in the destination key's order. For
                // example, a destination key of (Id, Lang) and a source row with Id 4 and Lang
                // "en" give { 4, "en" } for Find.
                for (int i = 0; i < destinationTable.PrimaryKey.Length; i++)
                {
                    keyvalues[i] = sourceRow[destinationTable.PrimaryKey[i].ColumnName];
                }

                // Find uses the destination primary key, so a row counts as existing only if all
                // key values match.
                DataRow destinationRow = destinationTable.Rows.Find(keyvalues);
                if (destinationRow == null)
                {
                    //add new row
                    destinationRow = destinationTable.NewRow();
                    // A new row takes values only from columns that both tables share. Other
                    // destination columns keep their defaults.
                    foreach (DataColumn cloumn in destinationTable.Columns)
                    {
                        if (sourceTable.Columns.Contains(cloumn.ColumnName))
                            destinationRow[cloumn.ColumnName] = sourceRow[cloumn.ColumnName];
                    }

                    destinationTable.Rows.Add(destinationRow);
                    shouldLog = true;
                }
                else if (shouldUpdate)
                {
                    foreach (DataColumn cloumn in destinationTable.Columns)
                    {
                        if (sourceTable.Columns.Contains(cloumn.ColumnName))
                        {
                            // Values are compared with object.Equals, so DBNull against a value
                            // counts as a difference. Only differing columns are written, and only
                            // a real difference sets shouldLog.
                            if (!destinationRow[cloumn.ColumnName].Equals(sourceRow[cloumn.ColumnName]))
                            {
                                destinationRow[cloumn.ColumnName] = sourceRow[cloumn.ColumnName];
                                shouldLog = true;
                            }
                        }
                    }
                }
            }
            // Without shouldUpdate, existing rows are left untouched and only new rows make this
            // true.
            return shouldLog;
        }

        /// <summary>
        /// Read source tables, and update destination data tables with the help of new unique key column
        /// </summary>
        /// <param name="destinationConnection">Destination db connection</param>
        /// <param name="tableName">Process table</param>
        /// <param name="sourceTable">Source table </param>
        /// <param name="checkColumnName">unique column</param>
        /// <param name="shouldCopyKey">copy the source key if it is free</param>
        /// <returns></returns>
        public static LogItem MergeTable(DbConnection destinationConnection, string tableName, DataTable sourceTable, string checkColumnName, bool shouldCopyKey = false)
        {
            LogItem logItem = new LogItem();
            logItem.Message = string.Format(Resource.DBCoreSuccess1, tableName);
            DataTable destinationTable;
            IDatabase databaseAccess = DatabaseFactory.CreateDatabase();
            // The passed connection is disposed when this block ends, whether the merge succeeds
            // or fails.
            using (DbConnection db = destinationConnection)
            {
                try
                {
                    destinationTable = new DataTable(tableName);

                    DbDataAdapter destinationAdapter;
                    string query = string.Format("SELECT * FROM [{0}]", tableName?.Replace("]", "]]"));
                    destinationAdapter = databaseAccess.CreateDataAdapter();
                    destinationAdapter.SelectCommand = databaseAccess.CreateCommand(query, destinationConnection);
                    DbCommandBuilder cb = databaseAccess.CreateCommandBuilder(destinationAdapter);
                    cb.QuotePrefix = "[";
                    cb.QuoteSuffix = "]";
                    destinationConnection.Open();
                    //Map data types and fill the schema
                    destinationAdapter.FillSchema(destinationTable, System.Data.SchemaType.Source);
                    destinationAdapter.Fill(destinationTable);

                    //Find Diff and merge
                    logItem.ShouldLog = MergeDataTablesUsingDiffColumnAsPK(sourceTable, ref destinationTable, checkColumnName, shouldCopyKey);


                    //Update Destination table with diff
                    if (logItem.ShouldLog)
                    {
                        // Only the rows added by the merge routine are sent, since that routine
                        // never modifies existing rows.
                        destinationAdapter.Update(destinationTable);
                    }
                    destinationAdapter.Dispose();
                }
                catch (Exception ex)
                {
                    logItem.Success = false;
                    logItem.ShouldLog = true;
                    logItem.Message = string.Format(Resource.DBCoreError2, tableName, ex.Message);
                }
            }

            return logItem;
        }

        /// <summary>
        /// find diff, update destination data table add new rows in destination table
        /// </summary>
        /// <param name="sourceTable"></param>
        /// <param name="destinationTable"></param>
        /// <param name="column"></param>
        /// <returns>true if any new data found, else false</returns>
        private static bool MergeDataTablesUsingDiffColumnAsPK(DataTable sourceTable, ref DataTable destinationTable, string column, bool copyPrevKey = false)
        {
            bool shouldLog = false;
            foreach (DataRow sourceRow in sourceTable.Rows)
            {
                // Matching uses the value's string form, with single quotes doubled. For example,
                // a value O'Neil in column Name becomes the filter Name= 'O''Neil'. Matched source
                // rows are never updated, and only unmatched ones are added.
                string strFilter = sourceRow[column].ToString();
                if (destinationTable.Select(column + "= '" + strFilter.Replace("'", "''") + "'").Length == 0)
                {
                    //add new row
                    DataRow destinationRow = destinationTable.NewRow();
                    foreach (DataColumn dColumn in destinationTable.Columns)
                    {
                        // Primary key columns of the destination get special handling. All other
                        // columns, and key columns that fall through, are copied from the source.
                        if (destinationTable.PrimaryKey.Contains(dColumn))
                        {
                            try
                            {
                                DataColumn sourcePrimaryKey = destinationTable.PrimaryKey.Where(x => x.ColumnName == dColumn.ColumnName).First();
                                // Auto-increment keys are left empty so the database can assign
                                // them.
                                if (sourcePrimaryKey.AutoIncrement)
                                    continue;
                                // Only int keys are generated. Without copyPrevKey, the key is
                                // always the destination's largest key plus one. Keys of any other
                                // type fall through to a plain copy.
                                if (sourcePrimaryKey.DataType == typeof(int))
                                {
                                    if (copyPrevKey)
                                    {
                                        // With copyPrevKey, the source key is kept whenever the
                                        // destination does not hold it yet.
                                        if (destinationTable.Rows.Find(sourceRow[dColumn.ColumnName]) == null)
                                            destinationRow[dColumn.ColumnName] = sourceRow[dColumn.ColumnName];
                                        else
                                        {
                                            // Otherwise the new key exceeds every key in both
                                            // tables. For example, with destination keys 3 and 7,
                                            // source keys 5 and 9, and a source row keyed 7,
                                            // GetNextKey gives 8 and 10, so the row gets 10.
                                            int nextKeyVal = Math.Max(GetNextKey(destinationTable, dColumn.ColumnName), GetNextKey(sourceTable, dColumn.ColumnName));
                                            destinationRow[dColumn.ColumnName] = nextKeyVal;
                                        }
                                    }
                                    else
                                        destinationRow[dColumn.ColumnName] = GetNextKey(destinationTable, dColumn.ColumnName);
                                    // Once an int key is set, the rest of the loop body is skipped
                                    // so the source value cannot overwrite it.
                                    continue;
                                }
                            }
                            catch
                            {

                            }
                        }

                        // If the key handling above throws, the exception is swallowed and the key
                        // column is copied from the source like any other shared column.
                        if (sourceTable.Columns.Contains(dColumn.ColumnName))
                            destinationRow[dColumn.ColumnName] = sourceRow[dColumn.ColumnName];
                    }

                    // Because the new row joins destinationTable at once, later GetNextKey calls
                    // and Select filters see it, so each added row gets a higher generated key
                    // than the one before.
                    destinationTable.Rows.Add(destinationRow);
                    shouldLog = true;
                }
            }
            return shouldLog;
        }

        /// <summary>
        /// Returns the largest int in the column plus one, and never less than 2. Values 3 and 7
        /// give 8, and an empty table gives 2.
        /// </summary>
        private static int GetNextKey(DataTable table, string column)
        {
            int ret_val = 1;
            foreach (DataRow row in table.Rows)
            {
                int int_val = 0;
                try
                {
                    // A value that is not a boxed int, including DBNull, fails this cast and
                    // counts as 0.
                    int_val = (int)row[column];
                }
                catch
                {
                }
                if (int_val > ret_val) ret_val = int_val;
            }
            return ret_val + 1;
        }

        public static string GetDBExtension()
        {
            // Each call creates a fresh database object through DatabaseFactory and asks it for
            // the extension.
            return DatabaseFactory.CreateDatabase().GetDatabaseFileExtension();
        }

        public static string GetLogExtension()
        {
            return DatabaseFactory.CreateDatabase().GetDatabaseLogFileExtension();
        }

        public static string GetExtensionEarlierVersions()
        {
            // Returned without a leading dot.
            return "mdb";
        }

        /// <summary>
        /// Compares PrimaryKeys of sourceTable and destinationTable.
        /// Modifies the DataTables to handle mismatching Primary keys if possible.
        /// Assuming that either sourceTable is having same PrimaryKey as of destinationTable
        /// or sourceTable is having one of the PrimaryKey column as of destinationTable
        /// </summary>
        /// <param name="sourceTable">Source DataTable</param>
        /// <param name="destinationTable">Destination DataTable</param>
        /// <returns>True if primary keys are similar or modified to similar ones, else false</returns>
        private static bool ComparePrimaryKeys(ref DataTable sourceTable, ref DataTable destinationTable)
        {
            //Comparing every field is tedious as PrimaryKeys is a List.
            //Hence we assume that sourceTable is of type SqlServer/OleDB
            //that may or may not have multiple primary keys
            //and destinationtable is of type Access
            //that may or may not have a single primary key
            //We also assume that fields of destinationTable.PrimaryKey are not more than in SourceTable.PrimaryKey [will fail in this case].

            //Or access database have no primary keys
            if (sourceTable.PrimaryKey.Length == 0 && destinationTable.PrimaryKey.Length == 0)
            {
                // When neither table has a key, the first column becomes the key of both, but only
                // if its name and type agree in the two tables.
                if (sourceTable.Columns[0].ColumnName == destinationTable.Columns[0].ColumnName
                    && sourceTable.Columns[0].DataType == destinationTable.Columns[0].DataType)
                {
                    // Setting PrimaryKey requires the column's values to be unique and non-null.
                    // If they are not, the exception reaches the catch in MergeTable.
                    sourceTable.PrimaryKey = new DataColumn[] { sourceTable.Columns[0] };
                    destinationTable.PrimaryKey = new DataColumn[] { destinationTable.Columns[0] };
                    return true;
                }
            }

            //To make non-compatible PrimaryKeys fit
            bool retVal = true;

            //Below condition usually happens when sourceTable doesnt have PrimaryKeys
            if (sourceTable.PrimaryKey.Length == 0)
            {
                // With no source key, the source takes the destination's key columns by name, in
                // the same order. If any of them is missing from the source, the method fails.
                DataColumn[] dcArray = new DataColumn[destinationTable.PrimaryKey.Length];
                int keepCount = 0;
                foreach (DataColumn dc in destinationTable.PrimaryKey)
                {
                    if (sourceTable.Columns.Contains(dc.ColumnName) == false)
                    {
                        retVal = false;
                        break;
                    }
                    else
                    {
                        dcArray[keepCount++] = sourceTable.Columns[dc.ColumnName];
                    }
                }

                if (true == retVal)
                {
                    // The source columns found by name become its key. Their types are not
                    // compared on this path.
                    sourceTable.PrimaryKey = dcArray;
                    return true;
                }
                else
                    return false;
            }

            //if sourceTable PrimaryKeys are not atleast in destinationtable
            foreach (DataColumn saKey in sourceTable.PrimaryKey)
            {
                // A source key column counts as found only when a destination key column has the
                // same name and type.
                bool strFoundPrimaryKey = false;
                foreach (DataColumn deKey in destinationTable.PrimaryKey)
                {
                    if (saKey.ColumnName == deKey.ColumnName
                        && saKey.DataType == deKey.DataType)
                    {
                        strFoundPrimaryKey = true;
                        break;
                    }
                }

                if (false == strFoundPrimaryKey)
                {
                    //primary key is not found
                    //then chk if ColumnExists in the destination
                    if (destinationTable.Columns.Contains(saKey.ColumnName) == false)
                    {
                        // The destination lacks a source key column entirely, so the keys cannot
                        // be aligned.
                        return false;
                    }
                    else
                    {
                        DataColumn newPrimaryKey = destinationTable.Columns[saKey.ColumnName];
                        List<DataColumn> lstKey = destinationTable.PrimaryKey.ToList();
                        lstKey.Add(newPrimaryKey);
                        // The destination key grows by the matching destination column, which is
                        // appended after its existing key columns.
                        destinationTable.PrimaryKey = lstKey.ToArray();
                    }
                }

            }

            //Solve if destinationTable PrimaryKeys are not atleast in sourceTable
            foreach (DataColumn deKey in destinationTable.PrimaryKey)
            {
                // This reverse pass extends the source key with destination key columns it lacks.
                // For example, a source key (Id) and a destination key (Id, Lang), with a Lang
                // column in the source, give the source key (Id, Lang).
                bool strFoundPrimaryKey = false;
                foreach (DataColumn saKey in sourceTable.PrimaryKey)
                {
                    if (deKey.ColumnName == saKey.ColumnName
                    && deKey.DataType == saKey.DataType)
                    {
                        strFoundPrimaryKey = true;
                        break;
                    }
                }

                if (false == strFoundPrimaryKey)
                {
                    //primary key is not found
                    //then chk if ColumnExists in the source
                    if (sourceTable.Columns.Contains(deKey.ColumnName) == false)
                    {
                        // The source lacks a destination key column entirely, so the keys cannot
                        // be aligned.
                        return false;
                    }
                    else
                    {
                        DataColumn destChangeDC = sourceTable.Columns[deKey.ColumnName];

                        List<DataColumn> lstKey = sourceTable.PrimaryKey.ToList();
                        lstKey.Add(destChangeDC);
                        sourceTable.PrimaryKey = lstKey.ToArray();
                    }
                }

            }

            //making it precise by the end
            if (sourceTable.PrimaryKey.Length != destinationTable.PrimaryKey.Length)
            {
                // Both passes only add columns, so this final length check decides whether the two
                // keys line up for Rows.Find.
                return false;
            }

            return true;
        }

        public static DbConnection GetConnection(eDatabase eDB)
        {
            // The database kind is queued for detaching by DBCleaner before the connection is
            // handed out.
            DBCleaner.Instance.AddDatabaseForDetatch(eDB);
            return DatabaseFactory.CreateDatabase().CreateConnection(eDB);
        }

        public static DbConnection GetSourceConnection(string dbPath, bool addToCleaner = true, bool translateDatabase = false, bool updateVersion = false, bool isMasterDB = false)
        {
            IDatabase accessDatabase = DatabaseFactory.CreateDatabase();
            // The file is migrated first, and every later step uses the path MigrateMdb returns
            // instead of dbPath.
            string newDbPath = DatabaseMigration.MigrateMdb(dbPath, translateDatabase);
            // The connection is requested only after SetConnection has pointed eAccess122 at the
            // migrated file.
            accessDatabase.SetConnection(ASRepository.eDatabase.eAccess122, new DbFile(newDbPath));
            // With addToCleaner false, the migrated file is left out of DBCleaner's delete list.
            if (addToCleaner)
                DBCleaner.Instance.AddDatabaseForDelete(newDbPath);
            return accessDatabase.CreateConnection(ASRepository.eDatabase.eAccess122);
        }

        public static string MigrateDatabase(string dbPath)
        {
            // Migrates without translation and always queues the resulting file for deletion.
            string newDbPath = DatabaseMigration.MigrateMdb(dbPath, false);
            DBCleaner.Instance.AddDatabaseForDelete(newDbPath);
            return newDbPath;
        }

        public static LogItem MergeProfileTables(DbConnection destinationConnection, string tableName, DataTable sourceTable)
        {
            LogItem logItem = new LogItem();
            logItem.Message = string.Format(Resource.DBCoreSuccess1, tableName);
            DataTable destinationTable;
            IDatabase databaseAccess = DatabaseFactory.CreateDatabase();
            using (DbConnection db = destinationConnection)
            {
                try
                {
                    destinationTable = new DataTable(tableName);
                    DbDataAdapter destinationAdapter;
                    string query = string.Format("SELECT * FROM [{0}]", tableName?.Replace("]", "]]"));
                    destinationAdapter = databaseAccess.CreateDataAdapter();
                    destinationAdapter.SelectCommand = databaseAccess.CreateCommand(query, destinationConnection);
                    DbCommandBuilder cb = databaseAccess.CreateCommandBuilder(destinationAdapter);
                    cb.QuotePrefix = "[";
                    cb.QuoteSuffix = "]";
                    destinationConnection.Open();
                    //Map data types and fill the schema
                    destinationAdapter.FillSchema(destinationTable, System.Data.SchemaType.Source);
                    destinationAdapter.Fill(destinationTable);

                    //Find Diff and merge
                    logItem.ShouldLog = MergeProfileDataTables(sourceTable, ref destinationTable);

                    //Update Destination table with diff
                    if (logItem.ShouldLog)
                    {
                        // Only rows whose Value was changed are sent back.
                        destinationAdapter.Update(destinationTable);
                    }
                    destinationAdapter.Dispose();
                }
                catch (Exception ex)
                {
                    logItem.Success = false;
                    logItem.ShouldLog = true;
                    logItem.Message = string.Format(Resource.DBCoreError2, tableName, ex.Message);
                }
            }

            return logItem;
        }

        /// <summary>
        /// find diff, update values of existing rows in destination table
        /// </summary>
        /// <param name="sourceTable">Source Table</param>
        /// <param name="destinationTable">destination</param>
        /// <returns>true if any new data found, else false</returns>
        private static bool MergeProfileDataTables(DataTable sourceTable, ref DataTable destinationTable)
        {
            bool shouldLog = false;
            int keyLength = sourceTable.PrimaryKey.Length;

            foreach (DataRow sourceRow in sourceTable.Rows)
            {
                // Rows are matched through the destination key using the single Key column, so the
                // destination key from FillSchema must be that one column. Source keys not present
                // in the destination are skipped.
                DataRow destinationRow = destinationTable.Rows.Find(sourceRow["Key"]);
                if (destinationRow != null)
                {
                    // Only Value is compared and copied, and a difference sets shouldLog.
                    if (!destinationRow["Value"].Equals(sourceRow["Value"]))
                    {
                        destinationRow["Value"] = sourceRow["Value"];
                        shouldLog = true;
                    }
                }
            }
            return shouldLog;
        }

        /// <summary>
        /// find diff, update destination data table add new rows in destination table
        /// </summary>
        /// <param name="sourceTable">Source Table</param>
        /// <param name="destinationTable">destination</param>
        /// <returns>true if any new data found, else false</returns>
        private static bool MergeGUIAllowedSectionDataTables(DataTable sourceTable, ref DataTable destinationTable)
        {
            bool shouldLog = false;
            // An empty destination starts the keys at 1, and Field<int> throws on DBNull. That
            // error is caught and logged by the caller.
            int nextKey = destinationTable.AsEnumerable().Select(r => r.Field<int>("Key")).DefaultIfEmpty(1).Max();
            // nextKey starts at the largest existing Key, and the probe below moves it past every
            // key already in use.
            foreach (DataRow sourceRow in sourceTable.Rows)
            {
                bool entryExists = false;
                // A source row is new only if no destination row matches on all four columns. Rows
                // added earlier in this loop are checked too, so repeated source rows are added
                // only once.
                foreach (DataRow destinationRow in destinationTable.Rows)
                    if (sourceRow["JointName"].Equals(destinationRow["JointName"]) && sourceRow["JointControl"].Equals(destinationRow["JointControl"]) &&
                        sourceRow["AllowedSectionType"].Equals(destinationRow["AllowedSectionType"]) && sourceRow["AllowedSection"].Equals(destinationRow["AllowedSection"]))
                    {
                        entryExists = true;
                        break;
                    }
                if (!entryExists)
                {
                    while (destinationTable.Rows.Find(nextKey) != null) ++nextKey;
                    // The probe moves nextKey to the first unused key. With keys 1, 2 and 5, the
                    // start value 5 is taken, so the new row gets 6. An empty table gives 1. The
                    // next probe then skips the key just used.
                    DataRow newRow = destinationTable.NewRow();
                    // Only the key and the four matched columns are filled, and other destination
                    // columns keep their defaults.
                    newRow["Key"] = nextKey;
                    newRow["JointName"] = sourceRow["JointName"];
                    newRow["JointControl"] = sourceRow["JointControl"];
                    newRow["AllowedSectionType"] = sourceRow["AllowedSectionType"];
                    newRow["AllowedSection"] = sourceRow["AllowedSection"];
                    destinationTable.Rows.Add(newRow);
                    shouldLog = true;
                }
            }
            return shouldLog;
        }

        public static LogItem MergeGUIAllowedSectionTables(DbConnection destinationConnection, string tableName, DataTable sourceTable)
        {
            LogItem logItem = new LogItem();
            logItem.Message = string.Format(Resource.DBCoreSuccess1, tableName);
            DataTable destinationTable;
            IDatabase databaseAccess = DatabaseFactory.CreateDatabase();
            using (DbConnection db = destinationConnection)
            {
                try
                {
                    destinationTable = new DataTable(tableName);
                    DbDataAdapter destinationAdapter;
                    string query = string.Format("SELECT * FROM [{0}]", tableName?.Replace("]", "]]"));
                    destinationAdapter = databaseAccess.CreateDataAdapter();
                    destinationAdapter.SelectCommand = databaseAccess.CreateCommand(query, destinationConnection);
                    DbCommandBuilder cb = databaseAccess.CreateCommandBuilder(destinationAdapter);
                    cb.QuotePrefix = "[";
                    cb.QuoteSuffix = "]";
                    destinationConnection.Open();
                    //Map data types and fill the schema
                    destinationAdapter.FillSchema(destinationTable, System.Data.SchemaType.Source);
                    destinationAdapter.Fill(destinationTable);

                    //Find Diff and merge
                    logItem.ShouldLog = MergeGUIAllowedSectionDataTables(sourceTable, ref destinationTable);

                    //Update Destination table with diff
                    if (logItem.ShouldLog)
                    {
                        // The adapter inserts only the rows added in memory.
                        destinationAdapter.Update(destinationTable);
                    }
                    destinationAdapter.Dispose();
                }
                catch (Exception ex)
                {
                    logItem.Success = false;
                    logItem.ShouldLog = true;
                    logItem.Message = string.Format(Resource.DBCoreError2, tableName, ex.Message);
                }
            }

            return logItem;
        }

        public static int DetachDatabase(string dbName)
        {
            // Returns the count reported by the database object, and DetachDatabaseWithRetry
            // treats 0 as a failed attempt.
            return DatabaseFactory.CreateDatabase().DetachDatabase(new DbFile(dbName), true);
        }

        public static int DetachDatabaseWithRetry(string dbName, int nRetryCount = 10)
        {
            int count;
            int retryCount = 0;

            // Each attempt that returns 0 is followed by a three-second sleep, even the last one.
            // With the default of 10 attempts, a database that never detaches therefore costs
            // about 30 seconds. A retry count of zero or less still makes one attempt.
            do
            {
                count = DetachDatabase(dbName);
                if (0 == count)
                {
                    Thread.Sleep(3000);
                }

                retryCount++;
            }
            while (0 == count && retryCount < nRetryCount);

            // Returns the last count, which is 0 if every attempt failed.
            return count;
        }
    }
}
