/*
 * Removes the outermost Take call and records its count in Limit, returning Take's source in its
 * place. The overload with an out parameter hands back that count, which stays 0 when no Take is
 * removed.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class RemoveLimitExpressionVisitor : ExpressionVisitor
    {
        private bool _alreadyFound;

        public int Limit { get; private set; }

        private RemoveLimitExpressionVisitor()
        {
            _alreadyFound = false;
        }

        public static Expression Convert(Expression expression)
        {
            return new RemoveLimitExpressionVisitor().Visit(expression);
        }

        public static Expression Convert(Expression expression, out int limit)
        {
            var visitor = new RemoveLimitExpressionVisitor();
            var result = visitor.Visit(expression);
            limit = visitor.Limit;
            return result;
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (!_alreadyFound && node.Method.Name == "Take")
            {
                _alreadyFound = true;
                // The count must be an int constant in the second argument, otherwise these casts
                // throw InvalidCastException.
                Limit = (int)((ConstantExpression)node.Arguments[1]).Value;
                return Visit(node.Arguments.FirstOrDefault());
            }

            // Any other call is returned without visiting its arguments, so in
            // source.Take(5).Count() nothing is removed.
            return node;
        }
    }
}
