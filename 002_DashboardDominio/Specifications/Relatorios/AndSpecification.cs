/*
 * Joins two specification predicates into one lambda whose body is the first predicate AND the
 * second. SwapVisitor rewrites the first predicate's body so each use of its parameter becomes the
 * second predicate's parameter. That lets both bodies share a single lambda parameter, as one
 * expression tree must.
 */
using Dashboard.Dominio.Interfaces;
using System.Linq.Expressions;

namespace Dashboard.Dominio.Specifications.Relatorios
{
    class SwapVisitor : ExpressionVisitor
    {
        private readonly Expression from;
        private readonly Expression to;

        public SwapVisitor(Expression from, Expression to)
        {
            this.from = from;
            this.to = to;
        }

        public override Expression Visit(Expression node)
        {
            // Matching is by reference, so only that exact parameter node is replaced. Every other
            // node is visited and rebuilt as usual.
            return node == from ? to : base.Visit(node);
        }
    }

    public class AndSpecification<T> where T : class
    {
        Expression<System.Func<T, bool>> firstExpression;
        Expression<System.Func<T, bool>> lastExpression;
        Expression<System.Func<T, bool>> finalExpression;

        public AndSpecification(IEspecificacao<T> first, IEspecificacao<T> last)
        {
            firstExpression = first.Satisfeita();
            lastExpression = last.Satisfeita();
            var visitor = new SwapVisitor(firstExpression.Parameters[0], lastExpression.Parameters[0]);
            var firstBody = visitor.Visit(firstExpression.Body);
            // AndAlso short-circuits, so the second predicate is evaluated only when the first one
            // is true.
            var andExpression = Expression.AndAlso(firstBody, lastExpression.Body);
            // The lambda reuses the second predicate's parameters, which is the node the first
            // body was rewritten to point at.
            finalExpression = Expression.Lambda<System.Func<T, bool>>(andExpression, lastExpression.Parameters);
        }

        public EspecificacaoBase<T> getExpression()
        {
            return new EspecificacaoBase<T>(finalExpression);
        }
    }
}
