/*
 * Wraps one node whose type is assignable to IEnumerable<T> in a Queryable.Take call with a fixed
 * count. Checking goes from the root down. The first method call or constant that matches is
 * wrapped, and a flag then stops any further wrapping.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class AddLimitExpressionVisitor<T> : ExpressionVisitor
    {
        private readonly Type _targetType = typeof(IEnumerable<T>);
        private bool _isLimitAppended;
        private readonly int _limit;

        public static Expression Convert(Expression expression, int limit)
        {
            return new AddLimitExpressionVisitor<T>(limit).Visit(expression);
        }

        protected AddLimitExpressionVisitor(int limit)
        {
            _limit = limit;
            _isLimitAppended = false;
        }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            // A method call or constant that does not match is returned without visiting its
            // children, so the search stops there; Count() over a sequence returns int and is left
            // without any Take.
            if (_isLimitAppended || !_targetType.IsAssignableFrom(node.Type))
            {
                return node;
            }

            return AppendLimit(node);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (_isLimitAppended || !_targetType.IsAssignableFrom(node.Type))
            {
                return node;
            }

            return AppendLimit(node);
        }

        private Expression AppendLimit(Expression expression)
        {
            _isLimitAppended = true;

            // Builds Queryable.Take<T>(expression, limit), bound by name and one type argument;
            // the wrapped expression must be assignable to IQueryable<T> for this call to bind.
            var limitExpression = Expression.Call(
                typeof(Queryable),
                nameof(Queryable.Take),
                new Type[] { typeof(T) },
                expression,
                Expression.Constant(_limit)
            );

            return limitExpression;
        }
    }
}
