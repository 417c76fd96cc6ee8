/*
 * Loads the tables listed by a SQL Server database file's schema into the reader's DataSet,
 * attaching the file through the converter's server instance and reading each table's schema
 * before its rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace MdbConverter
{
    class SqlServerReader : DbReaderBase
    {
        public SqlServerReader(string dbPath, bool _skipObsolete) : base(dbPath, _skipObsolete)
        {
            
        }

        protected override void FillDataset()
        {

            using (SqlConnection cn = new SqlConnection("Server=" + SQLServerConverter.defaultSQLServer + ";Integrated Security=true;AttachDbFileName=" + this.dbPath))
            {
                cn.Open();

                // Each row of the Tables schema collection describes one table; index 2 holds its
                // name.
                foreach (DataRow Schema in cn.GetSchema("Tables").Rows)
                {
                    String TableName = (String)Schema[2];
                    // Column index 1 holds TABLE_SCHEMA.
                    String TableSchema = (String)Schema[1];

                    using (SqlDataAdapter da = new SqlDataAdapter($"SELECT * FROM [{TableSchema.Replace("]", "]]")}].[{TableName.Replace("]", "]]")}]", cn))
                    {
                        // FillSchema first gives the DataTable its columns and keys, so Fill can
                        // raise ConstraintException when rows break them; that is logged, and the
                        // next table is read.
                        da.FillSchema(ds, SchemaType.Source, TableName);
                        try
                        {
                            da.Fill(ds, TableName);
                        }
                        catch (ConstraintException ex)
                        {
                            Program.logMessage(ex.Message);
                        }
                    }
                }
            }
        }
    }
}
