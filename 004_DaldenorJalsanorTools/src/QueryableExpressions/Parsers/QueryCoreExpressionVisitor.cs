/*
 * Removes every call above the outermost sorting or Where call over T, and keeps that call with
 * everything below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class QueryCoreExpressionVisitor<T> : ExpressionVisitor
    {
        private readonly String[] _allowMethods = { "OrderByDescending", "OrderBy", "ThenBy", "ThenByDescending", "Where" };

        private bool _isCoreMethod;

        public static Expression Convert(Expression expression)
        {
            return new QueryCoreExpressionVisitor<T>().Visit(expression);
        }

        protected QueryCoreExpressionVisitor()
        {
            _isCoreMethod = false;
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // The flag latches: once the first allowed call returning a sequence of T is met,
            // every call below it is kept, including ones not in the list, such as Select.
            _isCoreMethod |= _allowMethods.Contains(node.Method.Name) && typeof(IEnumerable<T>).IsAssignableFrom(node.Type);

            if (!_isCoreMethod)
            {
                // A call above that point is replaced by its visited first argument; for example,
                // source.Where(p).OrderBy(k).Skip(10).Take(5) becomes source.Where(p).OrderBy(k).
                return Visit(node.Arguments.FirstOrDefault());
            }

            return base.VisitMethodCall(node);
        }
    }
}
