/*
 * Declares the query and write operations that Repository<T> implements over one entity class, and
 * extends IDisposable so a holder can call Dispose. Because it is internal, only this assembly can
 * see it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dashboard.Dominio.Interfaces
{
    internal interface IRepository<T> : IDisposable where T : class
    {
        #region Consultas Por Método
        IQueryable<T> List();
        IQueryable<T> List(Expression<Func<T, Boolean>> where);
        object List(Expression<Func<T, object>> select);
        T Find(int id);
        List<T> SqlToList(String select);
        List<type> List<type>(Expression<Func<T, type>> select);
        List<type> Find<type>(IEspecificacao<T> especificacao, Expression<Func<T, type>> select);
        IQueryable<T> Find(IEspecificacao<T> especificacao);
        List<type> FindList<type>(IEspecificacao<T> especificacao, Expression<Func<T, type>> select);
        #endregion

        void Insert(T model);

        void SaveChanges();

    }
}
