using System.Collections.Generic;

namespace ASRepository
{
    /// <summary>
    /// Rows of the table of entity type T.
    /// </summary>
    public interface IRepository<T> where T : class
    {
        IEnumerable<T> GetAll();
    }
}
