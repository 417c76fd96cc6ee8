using System.Data.Entity;

namespace ASRepository.Impl
{
    /// <summary>
    /// Context that an engine gives for a repository.
    /// </summary>
    public interface IRepositoryContext
    {
        DbContext Context<T>() where T : class;
    }
}
