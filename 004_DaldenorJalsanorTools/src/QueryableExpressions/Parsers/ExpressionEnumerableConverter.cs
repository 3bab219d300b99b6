/*
 * Replaces the root constant with the source's expression, drops outer calls whose result is not a
 * sequence of T, then applies ToStringExpressionVisitor. The method is virtual so that a subclass
 * can post-process the result.
 */
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class ExpressionEnumerableConverter<T> : IQueryableExpressionConverter<T>
    {
        public virtual Expression GetExpression(IQueryable<T> source, Expression expression)
        {
            expression = SourceReplaceExpressionVisitor.Convert(expression, source);
            expression = ExtractEnumerableExpressionVisitor<T>.Convert(expression);
            expression = ToStringExpressionVisitor.Convert(expression);
            return expression;
        }
    }
}
