/*
 * Thin wrapper over one DbSet. The add, update and delete methods only stage changes in the shared
 * context, and those reach the database when the unit of work saves. The Get, GetAll and Count
 * methods run their queries at once, while GetQueryable returns a deferred query for callers to
 * extend.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Data.Services.BaseServices
{
    /// <summary>The operations the services call on one table.</summary>
    public class Repository<T> where T : class
    {
        private readonly DbSet<T> _set;

        public Repository(DbContext context)
        {
            _set = context.Set<T>();
        }

        public T Add(T entity)
        {
            _set.Add(entity);
            return entity;
        }

        public void AddRange(T[] entities) => _set.AddRange(entities);

        public void Update(T entity) => _set.Update(entity);

        public void Delete(T entity) => _set.Remove(entity);

        public void DeleteRange(T[] entities) => _set.RemoveRange(entities);

        public void RemoveRange(IEnumerable<T> entities) => _set.RemoveRange(entities);

        public Task<T?> Get(Expression<Func<T, bool>> predicate) => _set.FirstOrDefaultAsync(predicate);

        /// <summary>
        /// FindAsync returns an entity the context already tracks without a query; otherwise it
        /// looks the entity up by primary key.
        /// </summary>
        public async Task<T?> Get(object id) => await _set.FindAsync(id);

        public Task<List<T>> GetAll(Expression<Func<T, bool>> predicate) => _set.Where(predicate).ToListAsync();

        public IEnumerable<T> GetAll() => _set.ToList();

        public IQueryable<T> GetQueryable(Expression<Func<T, bool>> predicate) => _set.Where(predicate);

        public int Count(Expression<Func<T, bool>> predicate) => _set.Count(predicate);
    }
}
