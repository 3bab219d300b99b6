/*
 * Removes the outer calls of a query down to the first method call whose result is assignable to
 * IEnumerable<T>, which is kept together with everything below it. Each non-matching call is
 * replaced by its visited first argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class ExtractEnumerableExpressionVisitor<T> : ExpressionVisitor
    {
        private readonly Type _findType = typeof(IEnumerable<T>);

        private bool _isFound;

        public static Expression Convert(Expression expression)
        {
            return new ExtractEnumerableExpressionVisitor<T>().Visit(expression);
        }

        protected ExtractEnumerableExpressionVisitor()
        {
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // The flag latches and stays set for the rest of the walk. For example, in
            // source.Where(p).Count(), Count returns int and is dropped, while Where returns a
            // sequence of T and is kept.
            _isFound |= _findType.IsAssignableFrom(node.Type);

            if (!_isFound)
            {
                return ExtractMethod(node);
            }

            return base.VisitMethodCall(node);
        }

        private Expression ExtractMethod(MethodCallExpression node)
        {
            // The first argument is visited in turn; a call with no arguments is kept as it is.
            return Visit(node.Arguments.FirstOrDefault()) ?? node;
        }
    }
}
