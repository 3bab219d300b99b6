/*
 * Replaces every constant whose type is assignable to a target type with a stored expression,
 * usually the root of another queryable. The target type is taken from the source's expression or
 * passed in by a subclass. The same expression instance is placed at every match.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class SourceReplaceExpressionVisitor : ExpressionVisitor
    {
        protected readonly Expression SourceData;
        protected readonly Type FindType;

        public static Expression Convert(Expression expression, IQueryable sourceData)
        {
            return new SourceReplaceExpressionVisitor(sourceData).Visit(expression);
        }

        protected SourceReplaceExpressionVisitor(IQueryable sourceData)
        {
            SourceData = sourceData.Expression;
            FindType = SourceData.Type;
        }

        protected SourceReplaceExpressionVisitor(Expression sourceExpression, Type sourceType)
        {
            SourceData = sourceExpression;
            FindType = sourceType;
        }

        protected override Expression VisitConstant(ConstantExpression c)
        {
            // Only constants whose type is assignable to FindType match; with FindType
            // IQueryable<T>, a constant typed EnumerableQuery<T> matches but one typed
            // IEnumerable<T> does not.
            if (!FindType.IsAssignableFrom(c.Type))
            {
                return base.VisitConstant(c);
            }

            return SourceData;
        }
    }
}
