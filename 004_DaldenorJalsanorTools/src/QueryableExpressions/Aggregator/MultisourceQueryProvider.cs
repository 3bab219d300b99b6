/*
 * Hands LINQ expressions built on MultisourceQueryable to a SourcesAggregator. Creating a query
 * only wraps the expression in a new MultisourceQueryable. Execute sends enumerations of T to
 * GetData and everything else to Calculate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Aggregator
{
    public class MultisourceQueryProvider<T> : IQueryProvider
    {
        private readonly SourcesAggregator<T> _aggregator;

        public MultisourceQueryProvider(SourcesAggregator<T> sources)
        {
            _aggregator = sources;
        }

        public IQueryable CreateQuery(Expression expression)
        {
            var elementType = TypeSystem.GetElementType(expression.Type);
            try
            {
                return (IQueryable)(Activator.CreateInstance(typeof(MultisourceQueryable<>).MakeGenericType(elementType), new object[] { this, expression }));
            }
            catch (TargetInvocationException tie)
            {
                // Rethrows the constructor's own exception instead of the reflection wrapper.
                throw tie.InnerException;
            }
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new MultisourceQueryable<TElement>(this, expression);
        }

        public object Execute(Expression expression)
        {
            // Returns null when no aggregator was given.
            return _aggregator?.Calculate(expression);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            // For example, enumerating a query typed IQueryable<T> goes to GetData and receives a
            // materialised array, while Count() goes to Calculate.
            if (typeof(IEnumerable).IsAssignableFrom(typeof(TResult)) && typeof(IEnumerable<T>).IsAssignableFrom(expression.Type))
                return (TResult)(object)_aggregator.GetData(expression);
            return (TResult)(_aggregator.Calculate(expression));
        }
    }
}
