using ASDataObjects;

namespace ASRepository
{
    /// <summary>
    /// Base factory for creating databases
    /// </summary>
    public class DatabaseFactory
    {
        /// <summary>
        /// Creates database
        /// </summary>
        public static IDatabase CreateDatabase()
        {
            // Resolves the context manager for the default engine on every call and returns its
            // database.
            return RepositoryFactory.GetDatabaseContextManager(RepositoryFactory.GetEngineDefault()).GetDatabase();
        }
    }
}
