/*
 * Maps User and UserRole to tables in code and points NHibernate at PostgreSQL through the named
 * connection string. It updates the schema before building the session factory; SchemaUpdate only
 * adds what is missing, so existing tables and rows survive each start. It then opens one session
 * to make sure a row exists for each of the two role names. Both the web application and the tests
 * call it once at start.
 */
using System.Linq;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping.ByCode;
using NHibernate.Tool.hbm2ddl;
using Pelnevik.Domain.Users;

namespace Pelnevik.Data.Infrastructure
{
    /// <summary>
    /// Builds the session factory over the named connection string, makes the missing tables
    /// and the user roles
    /// </summary>
    public static class Database
    {
        public static ISessionFactory CreateSessionFactory(string connectionStringName)
        {
            var mapper = new ModelMapper();
            mapper.Class<UserRole>(c =>
            {
                c.Table("UserRoles");
                // Lazy(false) loads plain objects instead of proxies, so the entity classes need
                // no virtual members.
                c.Lazy(false);
                // Ids come from identity columns, so an entity's Id is known only once Save has
                // inserted it.
                c.Id(x => x.Id, m => m.Generator(Generators.Identity));
                c.Property(x => x.Name);
                c.Property(x => x.Active);
            });
            mapper.Class<User>(c =>
            {
                c.Table("Users");
                c.Lazy(false);
                c.Id(x => x.Id, m => m.Generator(Generators.Identity));
                c.Property(x => x.UserGuid);
                c.Property(x => x.Username);
                c.Property(x => x.Email);
                c.Property(x => x.Password);
                c.Property(x => x.PasswordSalt);
                c.Property(x => x.PasswordFormat);
                c.Property(x => x.Active);
                c.Property(x => x.IsAdminAccount);
                c.Property(x => x.CreatedOnUtc);
                c.Property(x => x.LastLoginDateUtc);
                c.Property(x => x.MailingAddress);
                // Users share the roles: deleting a user drops its links, never a role
                c.Bag(x => x.UserRoles, m =>
                {
                    // The link table holds one row per user and role pair, keyed by UserId and
                    // UserRoleId.
                    m.Table("UserUserRoles");
                    m.Key(k => k.Column("UserId"));
                }, r => r.ManyToMany(m => m.Column("UserRoleId")));
            });

            var configuration = new Configuration();
            configuration.DataBaseIntegration(db =>
            {
                db.Dialect<PostgreSQL83Dialect>();
                db.Driver<NpgsqlDriver>();
                // Throws NullReferenceException if the configuration has no connection string of
                // this name.
                db.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;
            });
            configuration.AddMapping(mapper.CompileMappingForAllExplicitlyAddedEntities());
            // Execute(false, true) prints no script but runs the update against the database.
            new SchemaUpdate(configuration).Execute(false, true);

            var sessionFactory = configuration.BuildSessionFactory();
            using (var session = sessionFactory.OpenSession())
            {
                foreach (var roleName in new[] { UserRoleNames.Administrators, UserRoleNames.Members })
                {
                    // Checked name by name, so a second start adds no duplicate role.
                    if (!session.Query<UserRole>().Any(r => r.Name == roleName))
                        session.Save(new UserRole { Name = roleName, Active = true });
                }
                // Sends any pending changes before the session is disposed.
                session.Flush();
            }
            return sessionFactory;
        }
    }
}
