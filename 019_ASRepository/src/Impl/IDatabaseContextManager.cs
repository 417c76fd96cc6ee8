using System.Collections.Generic;

namespace ASRepository.Impl
{
    /// <summary>
    /// Entry point of a repository engine, loaded by name (RepositoryFactory) through its public
    /// static Instance property.
    /// </summary>
    public interface IDatabaseContextManager
    {
        /// <summary>EF context for T with the given RepositoryContextParameters; null when the engine has none.</summary>
        IRepositoryContext GetContext<T>(Dictionary<string, string> contextParams) where T : class;
        /// <summary>The engine's own repository for T, used when GetContext gave no context.</summary>
        IRepository<T> GetRepository<T>() where T : class;
        IDatabase GetDatabase();
    }
}
