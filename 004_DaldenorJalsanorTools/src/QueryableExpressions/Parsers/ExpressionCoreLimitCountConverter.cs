/*
 * Runs the same pipeline as the core converter, then wraps the result in Take(Limit). Limit can be
 * set, and the value it holds when GetExpression runs is the one used.
 */
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class ExpressionCoreLimitCountConverter<T> : IQueryableExpressionConverter<T>, ICountLimited
    {
        public int Limit { get; set; }
        public ExpressionCoreLimitCountConverter(int limit)
        {
            Limit = limit;
        }

        public Expression GetExpression(IQueryable<T> source, Expression expression)
        {
            expression = SourceReplaceExpressionVisitor.Convert(expression, source);
            expression = QueryCoreExpressionVisitor<T>.Convert(expression);
            expression = AddLimitExpressionVisitor<T>.Convert(expression, Limit);
            return expression;
        }
    }
}
