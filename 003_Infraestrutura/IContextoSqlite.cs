/*
 * Context contract adding explicit SaveChanges and raw SQL execution, implemented by
 * ElmahContexto.
 */
using System;

namespace Infraestrutura
{
    public interface IContextoSqlite : IDisposable
    {
        void SaveChanges();
        void ExecuteSqlCommand(string comando, params object[] paramentros);
    }
}
