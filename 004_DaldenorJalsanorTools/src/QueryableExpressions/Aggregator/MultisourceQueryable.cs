/*
 * Presents a SourcesAggregator as a queryable. The root expression is a constant holding an empty
 * query, and LINQ operators are layered on it through the provider. Enumerating hands the whole
 * expression to the provider's Execute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Aggregator
{
    public class MultisourceQueryable<T> : IOrderedQueryable<T>
    {
        public Expression Expression { get; private set; }
        public IQueryProvider Provider { get; private set; }

        public MultisourceQueryable(SourcesAggregator<T> sources)
        {
            Provider = new MultisourceQueryProvider<T>(sources);
            Expression = Expression.Constant(Enumerable.Empty<T>().AsQueryable());
        }

        public MultisourceQueryable(IQueryProvider provider, Expression expression)
        {
            Expression = expression;
            Provider = provider;
        }

        #region IEnumerable<T> members

        public IEnumerator<T> GetEnumerator()
        {
            return Provider.Execute<IEnumerable<T>>(Expression).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Asks the provider for an IEnumerable, which MultisourceQueryProvider still routes to
            // GetData when the expression type is an enumeration of T.
            return Provider.Execute<IEnumerable>(Expression).GetEnumerator();
        }

        #endregion

        #region IQueryable override

        public Type ElementType => typeof(T);
        #endregion
    }
}
