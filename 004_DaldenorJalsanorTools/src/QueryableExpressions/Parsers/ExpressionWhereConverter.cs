/*
 * Replaces the root constant with the source's expression, then removes every call above the
 * outermost Where over T, such as sorting or paging applied after it.
 */
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class ExpressionWhereConverter<T> : IQueryableExpressionConverter<T>
    {
        public Expression GetExpression(IQueryable<T> source, Expression expression)
        {
            expression = SourceReplaceExpressionVisitor.Convert(expression, source);
            expression = QueryWhereExpressionVisitor<T>.Convert(expression);
            return expression;
        }
    }
}
