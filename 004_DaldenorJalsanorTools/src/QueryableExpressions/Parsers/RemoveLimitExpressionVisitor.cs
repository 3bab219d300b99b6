using System;
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    /// <summary>
    /// Removes the first Take met and records its count in Limit; Limit stays 0 if there is none.
    /// </summary>
    public class RemoveLimitExpressionVisitor : ExpressionVisitor
    {
        private bool _allreadyFind;

        public int Limit { get; private set; }

        private RemoveLimitExpressionVisitor()
        {
            _allreadyFind = false;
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
            if (!_allreadyFind && node.Method.Name == "Take")
            {
                _allreadyFind = true;
                // The count must be a constant int; a Take with a computed count throws here.
                Limit = (int)((ConstantExpression)node.Arguments[1]).Value;
                return Visit(node.Arguments.FirstOrDefault());
            }

            // Visiting stops at the first call that is not Take, so a Take under another call such
            // as Where is never removed.
            return node;
        }
    }
}
