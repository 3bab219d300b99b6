/*
 * Like its base, replaces constants of the given type with a stored expression. It also replaces
 * the outermost method call whose type fits, dropping that call and everything below it.
 */
using System;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class ResultReplaceExpressionVisitor : SourceReplaceExpressionVisitor
    {
        public static Expression Convert(Expression resultExpression, Expression sourceExpression, Type sourceType)
        {
            return new ResultReplaceExpressionVisitor(sourceExpression, sourceType).Visit(resultExpression);
        }

        protected ResultReplaceExpressionVisitor(Expression sourceExpression, Type sourceType) : base (sourceExpression, sourceType)
        { }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // Calls of other types, such as Count, are visited so that a match can be found among
            // their arguments.
            if (!FindType.IsAssignableFrom(node.Type))
            {
                return base.VisitMethodCall(node);
            }

            return SourceData;
        }
    }
}
