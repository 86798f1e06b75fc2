/*
 * Generic access to one stored entity type: a queryable Table, lookup by id, changes, and
 * SaveChanges to write them out.
 */
using System.Linq;
using Pelnevik.Domain;

namespace Pelnevik.Data.Infrastructure
{
    public interface IRepository<T> where T : BaseEntity
    {
        IQueryable<T> Table { get; }
        T GetById(object id);
        void Insert(T entity);
        void Update(T entity);
        void Delete(T entity);
        void SaveChanges();
    }
}
