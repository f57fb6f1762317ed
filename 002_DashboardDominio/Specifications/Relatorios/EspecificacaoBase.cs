/*
 * Holds one predicate as an expression tree and returns it unchanged from Satisfeita. And and Or
 * each hand this predicate and another one to a combiner, then wrap the merged lambda in a new
 * instance, so calls can be chained.
 */
using System.Linq.Expressions;
using Dashboard.Dominio.Interfaces;


namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class EspecificacaoBase<T> : IEspecificacao<T> where T : class
    {
        private Expression<System.Func<T, bool>> crit;

        public EspecificacaoBase(Expression<System.Func<T, bool>> criterio)
        {
            crit = criterio;
        }

        public Expression<System.Func<T, bool>> Satisfeita()
        {
            return crit;
        }

        public IEspecificacao<T> And(IEspecificacao<T> specification)
        {
            // The result is a new specification; this instance and its argument are left
            // unchanged.
            var spec = new AndSpecification<T>(this, specification);
            return spec.getExpression();
        }

        public IEspecificacao<T> Or(IEspecificacao<T> specification)
        {
            var spec = new OrSpecification<T>(this, specification);
            return spec.getExpression();
        }

    }
}
