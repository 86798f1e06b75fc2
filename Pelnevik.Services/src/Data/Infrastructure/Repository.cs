/*
 * Passes each repository call straight to the NHibernate session it was given. Repositories built
 * on one session therefore see the same loaded objects, and one SaveChanges flushes the work of
 * all of them. It neither opens nor disposes the session.
 */
using System.Linq;
using NHibernate;
using Pelnevik.Domain;

namespace Pelnevik.Data.Infrastructure
{
    /// <summary>
    /// Repository over an NHibernate session; the repositories of one request share its session
    /// </summary>
    public class Repository<T> : IRepository<T> where T : BaseEntity
    {
        private readonly ISession _session;

        public Repository(ISession session)
        {
            _session = session;
        }

        public IQueryable<T> Table
        {
            get { return _session.Query<T>(); }
        }

        public T GetById(object id)
        {
            // Get returns null when no row has this id.
            return _session.Get<T>(id);
        }

        public void Insert(T entity)
        {
            _session.Save(entity);
        }

        public void Update(T entity)
        {
            _session.Update(entity);
        }

        public void Delete(T entity)
        {
            _session.Delete(entity);
        }

        public void SaveChanges()
        {
            _session.Flush();
        }
    }
}
