// Stand-in for the host's AstCrtlDb.ReadTable (Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess): a table of the
// control structure (prompts) database that ASRepository opens (eDatabase.AstorControlStructure).
using System.Data;
using System.Data.Common;
using ASRepository;

namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
    public partial class AstCrtlDb
    {
        public DataTable ReadTable(string tableName)
        {
            DataTable table = new DataTable(tableName);
            IDatabase db = DatabaseFactory.CreateDatabase();
            using (DbConnection connection = db.CreateConnection(eDatabase.AstorControlStructure))
            {
                connection.Open();
                db.CreateDataAdapter("SELECT * FROM [" + tableName + "]", connection).Fill(table);
            }
            return table;
        }
    }
}
