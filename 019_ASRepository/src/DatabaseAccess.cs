using System;
using System.Data;
using System.Data.Common;

namespace ASRepository
{
    /// <summary>
    /// Queries on the databases of the current configuration.
    /// </summary>
    public static class DatabaseAccess
    {
        /// <summary>
        /// True when the database holds a user table of that name (case-insensitive).
        /// </summary>
        public static bool DoesTableExists(eDatabase database, string tableName)
        {
            IDatabase db = DatabaseFactory.CreateDatabase();
            using (DbConnection connection = db.CreateConnection(database))
            {
                connection.Open();
                DataTable tables = connection.GetSchema("Tables");
                foreach (DataRow row in tables.Select("TABLE_TYPE = " + db.GetTableSchema))
                {
                    if (string.Equals((string)row["TABLE_NAME"], tableName, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }
    }
}
