/*
 * Only replaces constants of the source expression's type with that expression, leaving every call
 * in the query as it is.
 */
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{

    public class QueryableExpressionConverter<T> : IQueryableExpressionConverter<T>
    {
        public Expression GetExpression(IQueryable<T> source, Expression expression)
        {
            return SourceReplaceExpressionVisitor.Convert(expression, source);
        }
    }
}
