/*
 * Merges two predicate lambdas into one AND lambda over a single parameter, rewriting the second
 * lambda's parameter.
 */
using System.Linq.Expressions;

namespace Solvono.Infrastructure.Extensions
{
    public static class QueryExtensions
    {
        // Both filters must hold
        public static Expression<Func<T, bool>> CombineFilters<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            var parameter = first.Parameters[0];
            // Without the swap the second body would refer to a parameter the new lambda does not
            // declare.
            var body = new ReplaceParameter(second.Parameters[0], parameter).Visit(second.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(first.Body, body!), parameter);
        }

        private class ReplaceParameter(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
        {
            protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : base.VisitParameter(node);
        }
    }
}
