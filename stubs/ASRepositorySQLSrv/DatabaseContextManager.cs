// Stand-in for the repository engine ASRepositorySQLSrv (SQL Server LocalDB), which ASRepository loads
// by name. It works on SQLite files (System.Data.SQLite) that keep the engine's file names (.mdf).
using System;
using System.Collections.Generic;
using System.Reflection;
using ASRepository;
using ASRepository.Impl;

namespace ASRepositorySQLSrv
{
    public class DatabaseContextManager : IDatabaseContextManager
    {
        public static DatabaseContextManager Instance { get; } = new DatabaseContextManager();

        private readonly SQLiteDatabase _database = new SQLiteDatabase();

        [ThreadStatic]
        private static Dictionary<string, string> _lastContextParams;

        public IDatabase GetDatabase()
        {
            return _database;
        }

        /// <summary>
        /// There is no EF6 provider for these files: no context. The parameters are kept for the
        /// GetRepository call that follows.
        /// </summary>
        public IRepositoryContext GetContext<T>(Dictionary<string, string> contextParams) where T : class
        {
            _lastContextParams = contextParams;
            return null;
        }

        public IRepository<T> GetRepository<T>() where T : class
        {
            return new SQLiteRepository<T>(_database, ASDatabaseStructures.GetDatabase<T>(_lastContextParams));
        }
    }

    /// <summary>
    /// Reads the rows of the table named like T into T's writable properties of the same names.
    /// </summary>
    internal class SQLiteRepository<T> : IRepository<T> where T : class
    {
        private readonly IDatabase _database;
        private readonly eDatabase _db;

        public SQLiteRepository(IDatabase database, eDatabase db)
        {
            _database = database;
            _db = db;
        }

        public IEnumerable<T> GetAll()
        {
            List<T> result = new List<T>();
            using (var connection = _database.CreateConnection(_db))
            {
                connection.Open();
                using (var reader = _database.CreateCommand("SELECT * FROM [" + typeof(T).Name + "]", connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T item = Activator.CreateInstance<T>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            PropertyInfo p = typeof(T).GetProperty(reader.GetName(i));
                            if (p == null || !p.CanWrite || reader.IsDBNull(i))
                                continue;
                            Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                            p.SetValue(item, Convert.ChangeType(reader.GetValue(i), type));
                        }
                        result.Add(item);
                    }
                }
            }
            return result;
        }
    }
}
