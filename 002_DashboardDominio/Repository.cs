/*
 * Wraps an Entity Framework DbContext with generic query and insert operations for one entity
 * class. The constructor opens the context's connection if it is not already open. Each query
 * method calls Dispose after building its result, which closes that connection. Writing takes two
 * steps: Insert only adds the entity to the set, and SaveChanges persists the pending changes. The
 * specification-based Find and FindList rerun a failed query and log each failure.
 */
using Dashboard.Dominio.Interfaces;
using Infraestrutura.ElmahLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace Dashboard.Dominio
{
    public class Repository<T> : IRepository<T> where T : class
    {
        public System.Data.Entity.DbContext context;

        // Constructor
        public Repository(System.Data.Entity.DbContext Context)
        {
            this.context = Context;
            if (context.Database.Connection.State != System.Data.ConnectionState.Open)
            {
                // The timeout is set only when the constructor opens the connection itself; 1200
                // seconds is 20 minutes per command.
                context.Database.CommandTimeout = 1200;
                context.Database.Connection.Open();
            }
        }
        ~Repository()
        {
            Dispose();
        }
        public void Dispose()
        {
            try
            {
                // Closing runs only while the connection is open, so repeated calls do nothing,
                // and any exception raised while closing is swallowed.
                if (context.Database.Connection.State == System.Data.ConnectionState.Open)
                {
                    this.context.Database.Connection.Close();
                    this.context.Database.Connection.Dispose();
                }
            }
            catch { }
        }

        public IQueryable<T> List()
        {
            IQueryable<T> retorno = context.Set<T>().AsQueryable();
            Dispose();;
            return retorno;
        }

        public IQueryable<T> List(Expression<Func<T, bool>> where)
        {
            IQueryable<T> retorno = context.Set<T>().Where(where);
            Dispose();
            return retorno;
        }

        public object List(Expression<Func<T, object>> select)
        {
            // Projects each entity, removes duplicates and materializes the list, which is
            // returned typed as object.
            object retorno = context.Set<T>().Select(select).Distinct().ToList();
            Dispose();
            return retorno;
        }
        public List<T> SqlToList(string select)
        {
            List<T> retorno = context.Set<T>().SqlQuery(select).ToList();
            Dispose();
            return retorno;
        }
        public List<type> List<type>(Expression<Func<T, type>> select)
        {
            List<type> retorno = context.Set<T>().Select(select).Distinct().ToList();
            Dispose();
            return retorno;
        }

        public T Find(int id)
        {
             // DbSet.Find first returns an entity with this key that the context already tracks,
             // queries the database otherwise, and gives null when none exists.
             var toRtn = context.Set<T>().Find(id);
             Dispose();
            return toRtn;
           
        }

        public List<type> Find<type>(IEspecificacao<T> especificacao, Expression<Func<T, type>> select)
        {
            // failed counts the attempts. The query reruns until it succeeds or fails for the 50th
            // time, which throws a new Exception carrying only the last message.
            int failed = 0;
            while (true)
            {
                try
                {
                    List<type> retorno = context.Set<T>().Where(especificacao.Satisfeita()).Select(select).Distinct().ToList();
                    Dispose();
                    return retorno;
                }
                catch (Exception ex)
                {
                    failed++;
                    Logger.Error(ex);
                    if (failed < 50)
                        continue; //tenta fazer novamente a query   
                    else
                        throw new Exception(ex.Message);
                }
            }
        }

        public List<type> FindList<type>(IEspecificacao<T> especificacao, Expression<Func<T, type>> select)
        {
            int failed = 0;
            while (true)
            {
                try
                {
                    // Same retry as Find<type> but without Distinct, so duplicate projected values
                    // are kept.
                    List<type> retorno = context.Set<T>().Where(especificacao.Satisfeita()).Select(select).ToList();
                    Dispose();
                    return retorno;
                }
                catch (Exception ex)
                {
                    failed++;
                    Logger.Error(ex);
                    if (failed < 50)
                        continue; //tenta fazer novamente a query   
                    else
                        throw new Exception(ex.Message);
                }
            }
        }

        public IQueryable<T> Find(IEspecificacao<T> especificacao)
        {
            IQueryable<T> retorno = context.Set<T>().Where(especificacao.Satisfeita());
            Dispose();
            return retorno;
        }


   


  

        public void Insert(T model)
        {
            // Nothing is written to the database until SaveChanges is called on this context.
            context.Set<T>().Add(model);
        }

        public void SaveChanges()
        {
            context.SaveChanges();;
        }

    }
}
