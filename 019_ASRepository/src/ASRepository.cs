using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ASRepository.Impl;

namespace ASRepository
{
    /// <summary>
    /// Repository over the EF context of an engine; without tracking, entities are read detached.
    /// </summary>
    public class ASRepository<T> : IRepository<T> where T : class
    {
        private readonly IRepositoryContext _context;
        private readonly bool _trackEntities;

        public ASRepository(IRepositoryContext context, bool trackEntities)
        {
            _context = context;
            _trackEntities = trackEntities;
        }

        public IEnumerable<T> GetAll()
        {
            DbSet<T> set = _context.Context<T>().Set<T>();
            return _trackEntities ? set.ToList() : set.AsNoTracking().ToList();
        }
    }
}
