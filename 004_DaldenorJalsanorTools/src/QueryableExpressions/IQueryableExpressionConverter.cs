using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions
{
    /// <summary>
    /// Rewrites a query expression so that it runs against the given source.
    /// </summary>
    public interface IQueryableExpressionConverter<T>
    {
        Expression GetExpression(IQueryable<T> source, Expression expression);
    }
}
