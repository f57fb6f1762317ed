using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dashboard.Dominio.Interfaces
{
    public interface IRepository<T> where T : class // Interface Generica que sera usada em todo sistema
    {
        IQueryable<T> List();// Metodo List que nao tem parametros
        /// <summary>
        /// Returning IQueryable defers execution until the caller enumerates the result.
        /// </summary>
        IQueryable<T> List(Expression<Func<T, bool>> where);        
        object List(Expression<Func<T, object>> select);
        /// <summary>
        /// Takes a raw SQL string, which is run as given.
        /// </summary>
        List<T> SqlToList(String select);
        IQueryable<T> Find(IEspecificacao<T> especificacao);        
        /// <summary>
        /// The List&lt;type&gt; overloads project and return an in-memory list instead of a
        /// deferred query.
        /// </summary>
        List<type> Find<type>(IEspecificacao<T> especificacao, Expression<Func<T, type>> select);
        List<type> List<type>(Expression<Func<T, type>> select);
        List<type> FindList<type>(IEspecificacao<T> especificacao, Expression<Func<T, type>> select);
        T Find(int id);// Metodo Find com parametro ID
        void Insert(T model);// Metodo Void Insert com modelo entrando "Para tabelas que tem PK"
        /// <summary>
        /// Changes from Insert are persisted only when this is called.
        /// </summary>
        void SaveChanges();
    }
}
