/*
 * Removes every call above the outermost Where over T, and keeps that Where with everything below
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class QueryWhereExpressionVisitor<T> : ExpressionVisitor
    {
        private bool _isWhereMethod;

        public static Expression Convert(Expression expression)
        {
            return new QueryWhereExpressionVisitor<T>().Visit(expression);
        }

        protected QueryWhereExpressionVisitor()
        {
            _isWhereMethod = false;
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // Once the flag is set, the rest of the tree is kept. For example,
            // source.Where(p).OrderBy(k).Take(5) becomes source.Where(p). With no Where present,
            // all calls are peeled down to the root.
            _isWhereMethod |= "Where".Equals(node.Method.Name) && typeof(IEnumerable<T>).IsAssignableFrom(node.Type);

            if (!_isWhereMethod)
            {
                return Visit(node.Arguments.FirstOrDefault());
            }

            return base.VisitMethodCall(node);
        }
    }
}
