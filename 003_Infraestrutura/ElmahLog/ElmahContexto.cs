/*
 * Entity Framework context reached through the ElmahContexto connection string, exposing
 * ElmahError rows as Logs. Table names stay singular because pluralizing is removed, and no
 * database initializer runs, so the schema must already exist.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Infraestrutura.ElmahLog
{
    public class ElmahContexto : DbContext, IContextoSqlite
    {
        public ElmahContexto()
            : base("name=ElmahContexto")
        {
            Database.SetInitializer<ElmahContexto>(null);
        }

        public DbSet<ElmahError> Logs { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        public void ExecuteSqlCommand(string comando, params object[] paramentros)
        {
            Database.ExecuteSqlCommand(comando, paramentros);
        }

        public new void SaveChanges()
        {
            base.SaveChanges();
        }
    }
}
