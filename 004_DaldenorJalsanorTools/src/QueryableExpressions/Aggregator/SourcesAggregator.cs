/*
 * Merges the data of several ISource<T> into one union list filtered by the current LINQ
 * expression. A query reaching Calculate or GetData that differs from the stored one marks the
 * data dirty and is pushed to every source through SetDataConverter. When sources then raise
 * DataChanged, OnSourceDataChanged merges their data into the union and raises DataChanged and
 * DataReceived. Every read and update of the union happens under a lock on it, and Pause freezes a
 * snapshot that reads return until Run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NLog;
using Daldenor.Jalsanor.Tools.ExtensionMethods;
using Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Aggregator
{
    public class SourcesAggregator<T> : IDisposable
    {
        /// <summary>
        /// Decides which rows count as duplicates in the union, and null falls back to the default
        /// equality of T.
        /// </summary>
        public IEqualityComparer<T> ElementsComparator { get; set; }
        public const string ScreenModesLogName  = "DCScreenModes";
        private static readonly Logger Log = LogManager.GetLogger(ScreenModesLogName);

        /// <summary>
        /// The events start with empty handlers, so they can be raised without null checks.
        /// </summary>
        public event EventHandler<OperationProgress> OperationProgressChanged = (sender, args) => { };
        public event EventHandler DataChanged = (sender, args) => { };
        public event EventHandler DataReceived = (sender, args) => { };

        private readonly ISource<T>[] _sources;

        /// <summary>
        /// True from a new expression or a NoReady signal until the next ready data from a source.
        /// </summary>
        private bool _isDirtyData = false;
        private bool _isDispose = false;
        /// <summary>
        /// Holds the expression after ExpressionCoreConverter, and stays null until the first
        /// query.
        /// </summary>
        private Expression _expression;
        private readonly FixableData<T> _union = new FixableData<T>();

        private void LogExpressions(string logMessage)
        {
            Log.Trace(logMessage);
        }

        public bool IsDirtyData
        {
            get { return _isDirtyData; }
            set
            {
                // OperationProgressChanged fires only on an actual change and before the field is
                // updated, so handlers reading IsDirtyData still see the old value.
                if (value != _isDirtyData)
                {
                    OperationProgressChanged(this, value ? OperationProgress.InProgress : OperationProgress.NotInProgress);
                    _isDirtyData = value;
                }
            }
        }
        private static IQueryable<T> EmptyQuery => Enumerable.Empty<T>().AsQueryable();

        public IQueryableExpressionConverter<T> ExpressionCoreConverter { get; set; }
        public IQueryableExpressionConverter<T> ExpressionSourcesConverter { get; set; }
        public IQueryableExpressionConverter<T> ExpressionUnionEnumerationConverter { get; set; }
        public IQueryableExpressionConverter<T> ExpressionUnionObjectConverter { get; set; }

        public SourcesAggregator(IEnumerable<ISource<T>> sources)
        {
            _sources = sources.ToArray();
            ExpressionCoreConverter = new ExpressionCoreConverter<T>();
            ExpressionSourcesConverter = new ExpressionCoreConverter<T>();
            ExpressionUnionEnumerationConverter = new ExpressionEnumerableConverter<T>();
            ExpressionUnionObjectConverter = new ExpressionObjectConverter<T>();
            SubscribeSourcesChanged();
        }

        private void UnsubscribeSourcesChanged()
        {
            _sources.ForEach(s => s.DataChanged -= OnSourceDataChanged);
        }

        public void SubscribeSourcesChanged()
        {
            _sources.ForEach(s => s.DataChanged += OnSourceDataChanged);
        }

        protected void UpdateDataSources(bool requestNewData)
        {
            // Does nothing until the first query has set an expression.
            if (_expression is null)
                return;
            if (requestNewData)
            {
                IsDirtyData = true;
                _sources.ForEach(s => s.SetDataConverter(_expression, ExpressionSourcesConverter));
            }

            DataChanged(this, EventArgs.Empty);
        }

        private void OnSourceDataChanged(object sender, EventArgs eventArgs)
        {
            var src = sender as ISource<T>;
            // Events from sources not given to the constructor are ignored.
            if (src is not null && _sources.Contains(src))
            {
                bool haveNewData = false;
                lock (_union)
                {
                    // NoReady is compared by reference, so only the DataReadyArgs.NoReady instance
                    // marks the data dirty.
                    if (eventArgs == DataReadyArgs.NoReady)
                    {
                        IsDirtyData = true;
                    }
                    else if (IsDirtyData)
                    {
                        // The first ready data after a dirty period empties the union, so rows
                        // gathered for an earlier expression are not merged with the new ones.
                        IsDirtyData = false;
                        _union.Clear();
                    }

                    List<T> oldData = _union.GetData().ToList();
                    List<T> newData = MergeData(oldData, src.Data).ToList();
                    // The union is replaced only when the merged list differs in content or order,
                    // and only then does DataChanged fire. DataReceived fires for every accepted
                    // event, and both are raised outside the lock.
                    if (!oldData.SequenceEqual(newData))
                    {
                        haveNewData = true;
                        _union.Clear();
                        _union.AddRange(newData);
                    }
                }

                LogExpressions($"SourcesAggregator.OnSourceDataChanged: hasNewData = {haveNewData}");
                if (haveNewData)
                    DataChanged(this, System.EventArgs.Empty);
                DataReceived(this, System.EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The finalizer only sets the disposed flag, and sources are released only through
        /// Dispose().
        /// </summary>
        ~SourcesAggregator()
        {
            Dispose(false);
        }

        public object Calculate(Expression expression)
        {
            lock (_union)
            {
                // The check and any reset run under the same lock as the read below.
                var isNewExpression = IsNewExpression(expression);
                var isEnumerable = typeof(IEnumerable).IsAssignableFrom(expression.Type);
                LogExpressions($"SourcesAggregator.Calculate: Expression: {expression}");
                // NeedCalculate lets a subclass keep the stored expression and the sources'
                // converters even when the query differs.
                if (isNewExpression && NeedCalculate(expression))
                {
                    LogExpressions("SourcesAggregator.Calculate: is new expressions");
                    IsDirtyData = true;
                    _expression = ExpressionCoreConverter.GetExpression(EmptyQuery, expression);
                    // Sources receive the query as given, while the stored copy is the converted
                    // one.
                    _sources.ForEach(s => s.SetDataConverter(expression, ExpressionSourcesConverter));
                }

                // While paused, Read returns the snapshot.
                var dataQuery = _union.Read().AsQueryable();
                var expressionUnion = ExpressionUnionEnumerationConverter.GetExpression(dataQuery, expression);
                var unionQuery = dataQuery.Provider.CreateQuery<T>(expressionUnion);
                var rExpression = ExpressionUnionObjectConverter.GetExpression(unionQuery, expression);
                LogExpressions($"==out=union=exp2======== {expressionUnion}");
                // An enumerable query yields a lazy query over the snapshot, while any other
                // query, such as Count(), is executed now.
                object result = isEnumerable ? unionQuery.Provider.CreateQuery(rExpression) : unionQuery.Provider.Execute(rExpression);

                LogExpressions($"SourcesAggregator.Calculate: Result {result}");
                return result;
            }
        }

        protected virtual bool NeedCalculate(Expression expression)
        {
            return true;
        }

        public IEnumerable<T> GetData(Expression expression)
        {
            // After Dispose, an empty sequence is returned and an error is logged.
            if (_isDispose)
            {
                Log.Error("SourcesAggregator.GetData: вызвали получение данных из уже Disposed-агрегатора!");
                return Enumerable.Empty<T>();
            }
            LogExpressions($"==in==================== {expression}");

            // This check and the reset run under the lock, as in Calculate.
            lock (_union)
            {
                if (IsNewExpression(expression))
                {
                    LogExpressions("==in==================== is new expressions");
                    IsDirtyData = true;
                    _expression = ExpressionCoreConverter.GetExpression(EmptyQuery, expression);
                    _sources.ForEach(s => s.SetDataConverter(expression, ExpressionSourcesConverter));
                }
            }

            lock (_union)
            {
                // The result is materialised under the lock, so callers enumerate a copy.
                var data = UnionDataFromExpression(expression, _union.Read()).ToArray();

                LogExpressions($"==out=union============= {data.Count()} записей");
                return data;
            }
        }

        public IEnumerable<T> GetData()
        {
            // Honours Pause, unlike GetUnsafeData, which always copies the live list.
            lock (_union)
                return _union.Read();
        }

        public IReadOnlyList<T> GetUnsafeData()
        {
            lock (_union)
                return _union.GetData();
        }

        private List<T> UnionDataFromExpression(IEnumerable<T> unionQuery)
        {
            return UnionDataFromExpression(_expression, unionQuery);
        }

        private List<T> UnionDataFromExpression(Expression expression, IEnumerable<T> union)
        {
            var unionQueryable = union.AsQueryable();
            var expressionUnion = ExpressionUnionEnumerationConverter.GetExpression(unionQueryable, expression);
            // The query result is deduplicated with ElementsComparator and then passed to
            // PostUnionDataProcessing.
            var result = unionQueryable.Provider.CreateQuery<T>(expressionUnion).ToList().Distinct(ElementsComparator).ToList();
            LogExpressions($"==out=union============= {expressionUnion}");
            return PostUnionDataProcessing(result);
        }



        protected virtual List<T> PostUnionDataProcessing(List<T> data) => data;

        protected virtual bool IsNewExpression(Expression expression)
        {
            LogExpressions($"==old=expr============== {_expression} записей");
            // Compares the string forms of the trees after ExpressionCoreConverter. A query whose
            // converted text matches the stored one keeps the current data, and a null stored
            // expression makes every query new.
            return _expression == null ||
                   _expression.ToString() != ExpressionCoreConverter.GetExpression(EmptyQuery, expression).ToString();
        }

        protected virtual IEnumerable<T> MergeData(IEnumerable<T> oldData, IEnumerable<T> newData)
        {
            // Rows from both inputs are deduplicated with ElementsComparator and then filtered
            // through the stored expression.
            HashSet<T> union = new HashSet<T>(oldData.Concat(newData), ElementsComparator);
            return UnionDataFromExpression(union);
        }

        private void Dispose(bool disposing)
        {
            if (_isDispose)
            {
                // Те кто вызвал этот метод, уже знают о состоянии объекта.
                return;
            }

            if (disposing)
            {
                UnsubscribeSourcesChanged();
                // Disposable sources are disposed on the thread pool without waiting for them.
                foreach (IDisposable s in _sources.OfType<IDisposable>())
                    Task.Run(s.Dispose);
            }

            _isDispose = true;
        }

        public void Pause()
        {
            _union.FixToRead();
        }

        public void Run()
        {
            _union.UnfixToRead();
        }

        public enum OperationProgress
        {
            InProgress,
            NotInProgress
        }

        private class FixableData<T1>
        {
            public void Clear()
            {
                lock (_data)
                    _data.Clear();
            }

            public void AddRange(List<T1> data)
            {
                lock (_data)
                    _data.AddRange(data);
            }

            public void FixToRead()
            {
                // Takes a copy, so later Clear and AddRange calls leave what Read returns
                // unchanged until UnfixToRead.
                _fixedData = GetData();
            }

            public void UnfixToRead()
            {
                _fixedData = null;
            }

            public IReadOnlyList<T1> Read()
            {
                return _fixedData ?? GetData();
            }

            public IReadOnlyList<T1> GetData()
            {
                // Each call returns a new copy, so callers can enumerate it without holding the
                // lock.
                lock (_data)
                    return _data.ToList().AsReadOnly();
            }

            private readonly List<T1> _data = new List<T1>();
            private IReadOnlyList<T1> _fixedData = null;
        }
    }
}
