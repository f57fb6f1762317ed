/*
 * Works like AndSpecification but joins the two predicates with OrElse, so the second is evaluated
 * only when the first is false. The first body is rewritten by SwapVisitor to use the second
 * predicate's parameter, and that parameter becomes the parameter of the combined lambda.
 */
using Dashboard.Dominio.Interfaces;
using System.Linq.Expressions;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    public class OrSpecification<T> where T : class
    {
        Expression<System.Func<T, bool>> firstExpression;
        Expression<System.Func<T, bool>> lastExpression;
        Expression<System.Func<T, bool>> finalExpression;

        public OrSpecification(IEspecificacao<T> first, IEspecificacao<T> last)
        {
            firstExpression = first.Satisfeita();
            lastExpression = last.Satisfeita();
            var visitor = new SwapVisitor(firstExpression.Parameters[0], lastExpression.Parameters[0]);
            var firstBody = visitor.Visit(firstExpression.Body);
            var orExpression = Expression.OrElse(firstBody, lastExpression.Body);
            // The first body already refers to the second lambda's parameter, so both branches
            // bind to this single parameter.
            finalExpression = Expression.Lambda<System.Func<T, bool>>(orExpression, lastExpression.Parameters);
        }

        public EspecificacaoBase<T> getExpression()
        {
            return new EspecificacaoBase<T>(finalExpression);
        }
    }
}
