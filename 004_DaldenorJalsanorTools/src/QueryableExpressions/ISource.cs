using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions
{
    /// <summary>
    /// One data source of SourcesAggregator, handed in by the library's callers. It raises
    /// DataChanged with DataReadyArgs.NoReady while loading and DataReadyArgs.Ready when done.
    /// </summary>
    public interface ISource<T>
    {
        event EventHandler DataChanged;
        IEnumerable<T> Data { get; }
        void SetDataConverter(Expression expression, IQueryableExpressionConverter<T> converter);
    }
}
