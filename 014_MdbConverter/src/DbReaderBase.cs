using System.Data;
using System.IO;

namespace MdbConverter
{
    /// <summary>
    /// Reads a database file into a DataSet named after the file.
    /// </summary>
    abstract class DbReaderBase : IDbReader
    {
        protected string dbPath;
        protected bool skipObsolete;
        protected DataSet ds;

        protected DbReaderBase(string dbPath, bool skipObsolete)
        {
            this.dbPath = dbPath;
            this.skipObsolete = skipObsolete;
            this.ds = new DataSet(Path.GetFileNameWithoutExtension(dbPath));
        }

        protected abstract void FillDataset();

        public DataSet GetDataset()
        {
            FillDataset();
            return ds;
        }
    }
}
