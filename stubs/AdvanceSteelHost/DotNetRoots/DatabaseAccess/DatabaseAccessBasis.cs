// Stand-in for the host's common base of its database access singletons
// (Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess): reads and writes the tables of one database
// that ASRepository opens (DatabaseFactory.CreateDatabase().CreateConnection(eDatabase)).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Common;
using ASRepository;

namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
    public class DatabaseAccessBasis
    {
        private readonly eDatabase _database;

        protected DatabaseAccessBasis(eDatabase database)
        {
            _database = database;
        }

        public eDatabase GetDatabase()
        {
            return _database;
        }

        public DataTable GetMaterialTable() => ReadTable("Material");
        public DataTable GetCoatingTable() => ReadTable("Coating");
        public DataTable GetModelRoleTable() => ReadTable("ModelRole");
        public DataTable GetBoltsCoatingTable() => ReadTable("BoltsCoating");
        public DataTable GetNotesTable() => ReadTable("Notes");
        public DataTable GetApprovalCommentTable() => ReadTable("ApprovalComment");
        public DataTable GetApprovalStatusTable() => ReadTable("ApprovalStatus");
        public DataTable GetTextsTable() => ReadTable("Texts");

        /// <summary>
        /// The rows of tableName whose keyColumn value is one of the items' itemsKeyColumn values,
        /// with the key and run name columns, in the run field order.
        /// </summary>
        public DataTable getSelectionForPSList(DataTable items, string itemsKeyColumn, string tableName, string keyColumn, string runFieldOrder, string runNameColumn)
        {
            HashSet<string> keys = new HashSet<string>();
            foreach (DataRow item in items.Rows)
                keys.Add(Convert.ToString(item[itemsKeyColumn]));
            DataTable table = ReadTable(tableName);
            DataTable selected = table.Clone();
            foreach (DataRow row in table.Rows)
            {
                if (keys.Contains(Convert.ToString(row[keyColumn])))
                    selected.ImportRow(row);
            }
            return SelectionTable(selected, keyColumn, runFieldOrder, runNameColumn);
        }

        /// <summary>The key and run name columns of the rows, sorted by runFieldOrder (or the run name).</summary>
        protected static DataTable SelectionTable(DataTable table, string keyColumn, string runFieldOrder, string runNameColumn)
        {
            string sort = string.IsNullOrEmpty(runFieldOrder) || !table.Columns.Contains(runFieldOrder) ? runNameColumn : runFieldOrder;
            table.DefaultView.Sort = "[" + sort + "] ASC";
            return keyColumn == runNameColumn ? table.DefaultView.ToTable(false, keyColumn) : table.DefaultView.ToTable(false, keyColumn, runNameColumn);
        }

        /// <summary>Updates the row whose keyColumn is key, or adds it when there is none.</summary>
        protected void Upsert(string tableName, string keyColumn, object key, string[] columns, params object[] values)
        {
            object[] args = new object[values.Length + 1];
            args[0] = key;
            Array.Copy(values, 0, args, 1, values.Length);
            string set = string.Join(", ", columns.Select((c, i) => "[" + c + "] = @p" + (i + 1)));
            if (Execute("UPDATE [" + tableName + "] SET " + set + " WHERE [" + keyColumn + "] = @p0", args) == 0)
            {
                string names = string.Join(", ", new[] { keyColumn }.Concat(columns).Select(c => "[" + c + "]"));
                string parameters = string.Join(", ", args.Select((a, i) => "@p" + i));
                Execute("INSERT INTO [" + tableName + "] (" + names + ") VALUES (" + parameters + ")", args);
            }
        }

        protected DbConnection Open()
        {
            DbConnection connection = DatabaseFactory.CreateDatabase().CreateConnection(_database);
            connection.Open();
            return connection;
        }

        public DataTable ReadTable(string tableName)
        {
            return ReadTable(tableName, "SELECT * FROM [" + tableName + "]");
        }

        /// <summary>Fills a table named tableName with the rows the query returns (values as @p0, @p1, ...).</summary>
        public DataTable ReadTable(string tableName, string sql, params object[] values)
        {
            DataTable table = new DataTable(tableName);
            using (DbConnection connection = Open())
            {
                IDatabase db = DatabaseFactory.CreateDatabase();
                DbCommand command = db.CreateCommand(sql, connection);
                AddParameters(command, values);
                DbDataAdapter adapter = db.CreateDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(table);
            }
            return table;
        }

        /// <summary>Reads the rows of a table where column = value (value passed as a parameter).</summary>
        protected DataTable ReadWhere(string tableName, string column, object value)
        {
            return ReadTable(tableName, "SELECT * FROM [" + tableName + "] WHERE [" + column + "] = @p0", value);
        }

        /// <summary>Writes the added, changed and deleted rows of a table read with ReadTable(name).</summary>
        protected void SaveTable(DataTable table)
        {
            using (DbConnection connection = Open())
            {
                IDatabase db = DatabaseFactory.CreateDatabase();
                DbDataAdapter adapter = db.CreateDataAdapter("SELECT * FROM [" + table.TableName + "]", connection);
                DbCommandBuilder builder = db.CreateCommandBuilder(adapter);
                builder.QuotePrefix = "[";
                builder.QuoteSuffix = "]";
                adapter.Update(table);
            }
            table.AcceptChanges();
        }

        /// <summary>Runs a statement whose values are the parameters @p0, @p1, ...</summary>
        protected int Execute(string sql, params object[] values)
        {
            using (DbConnection connection = Open())
            {
                DbCommand command = DatabaseFactory.CreateDatabase().CreateCommand(sql, connection);
                AddParameters(command, values);
                return command.ExecuteNonQuery();
            }
        }

        protected object Scalar(string sql, params object[] values)
        {
            using (DbConnection connection = Open())
            {
                DbCommand command = DatabaseFactory.CreateDatabase().CreateCommand(sql, connection);
                AddParameters(command, values);
                return command.ExecuteScalar();
            }
        }

        private static void AddParameters(DbCommand command, params object[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? System.DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }
    }
}
