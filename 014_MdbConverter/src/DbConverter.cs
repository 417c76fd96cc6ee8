using System.Data;

namespace MdbConverter
{
    /// <summary>
    /// Writes a DataSet into a new database file; DataSetName is the new database's name.
    /// </summary>
    public abstract class DbConverter
    {
        /// <summary>
        /// Table of the source that describes columns (TypeProperty 'Relations' rows name the
        /// foreign keys).
        /// </summary>
        private const string relationsTableName = "InfoTableRelations";

        public DataSet SourceDatabase { get; private set; }
        public string DatabasePath { get; private set; }

        protected DbConverter(string dbPath, DataSet sourceDataset)
        {
            DatabasePath = dbPath;
            SourceDatabase = sourceDataset;
        }

        public abstract bool createDbFile();
        public abstract bool createTable(DataTable table);
        public abstract void importData(DataTable table);
        public abstract void addRelations();
        public abstract void detachDatabase();

        /// <summary>
        /// The source's relations table, or an empty table when it has none.
        /// </summary>
        protected DataTable getRelationsTable()
        {
            return SourceDatabase.Tables.Contains(relationsTableName) ? SourceDatabase.Tables[relationsTableName] : new DataTable();
        }
    }
}
