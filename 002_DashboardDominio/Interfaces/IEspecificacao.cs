using System;
using System.Linq.Expressions;

namespace Dashboard.Dominio.Interfaces
{
    public interface IEspecificacao<TEntity> where TEntity : class
    {
        /// <summary>
        /// It returns an expression tree, so an IQueryable provider can translate it instead of
        /// running it in memory.
        /// </summary>
        Expression<Func<TEntity, bool>> Satisfeita(); // Método que compara alguma observação com algum critério estabelecido na classe // Retorna se é verdadeiro ou falso//
        IEspecificacao<TEntity> And(IEspecificacao<TEntity> specification);
        IEspecificacao<TEntity> Or(IEspecificacao<TEntity> specification);
    }
}
