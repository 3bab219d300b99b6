/*
 * Replaces the outermost method call or constant whose type fits IEnumerable<T> with the source's
 * own expression, keeping calls above it such as Count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class ExpressionObjectConverter<T> : IQueryableExpressionConverter<T>
    {
        public Expression GetExpression(IQueryable<T> source, Expression expression)
        {
            return ResultReplaceExpressionVisitor.Convert(expression, source.Expression, typeof(IEnumerable<T>));
        }
    }
}
