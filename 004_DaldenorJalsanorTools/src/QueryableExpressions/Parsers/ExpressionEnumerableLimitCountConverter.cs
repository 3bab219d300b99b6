/*
 * Runs the base enumerable pipeline and wraps its result in Take(Limit), so the limit applies
 * after outer calls such as Count were dropped.
 */
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class ExpressionEnumerableLimitCountConverter<T> : ExpressionEnumerableConverter<T>, ICountLimited
    {
        public int Limit { get; set; }
        public ExpressionEnumerableLimitCountConverter(int limit)
        {
            Limit = limit;
        }

        public override Expression GetExpression(IQueryable<T> source, Expression expression)
        {
            return AddLimitExpressionVisitor<T>.Convert(base.GetExpression(source, expression), Limit);
        }
    }
}
