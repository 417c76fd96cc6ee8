using System;
using System.Data;
using System.IO;

namespace MdbConverter
{
    /// <summary>
    /// MdbConverter &lt;source database file&gt; &lt;target .mdf file&gt;: reads every table of the source
    /// and writes them, with their rows and relations, into a new database file named like the
    /// target. Needs SQL Server LocalDB.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                logMessage("Usage: MdbConverter <source database file> <target .mdf file>");
                return 1;
            }
            string source = Path.GetFullPath(args[0]);
            string target = Path.GetFullPath(args[1]);
            try
            {
                DataSet ds = new SqlServerReader(source, false).GetDataset();
                ds.DataSetName = Path.GetFileNameWithoutExtension(target);
                DbConverter converter = new SQLServerConverter(target, ds);
                if (!converter.createDbFile())
                {
                    logMessage("Could not create " + target);
                    return 1;
                }
                foreach (DataTable table in ds.Tables)
                {
                    if (converter.createTable(table))
                        converter.importData(table);
                }
                converter.addRelations();
                converter.detachDatabase();
                return 0;
            }
            catch (Exception ex)
            {
                logMessage(ex.Message);
                return 1;
            }
        }

        public static void logMessage(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
