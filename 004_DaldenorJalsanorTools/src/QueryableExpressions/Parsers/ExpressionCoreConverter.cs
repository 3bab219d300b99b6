/*
 * Replaces the query's root constant with the source's expression, then removes every call above
 * the outermost OrderBy, ThenBy or Where over T, keeping only the filtering and sorting core.
 */
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{

    public class ExpressionCoreConverter<T> : IQueryableExpressionConverter<T>
    {
        public Expression GetExpression(IQueryable<T> source, Expression expression)
        {
            expression = SourceReplaceExpressionVisitor.Convert(expression, source);
            expression = QueryCoreExpressionVisitor<T>.Convert(expression);
            return expression;
        }
    }
}
