/*
 * Tests a query layer that runs one LINQ query over several data sources, plus the expression
 * rewriters behind it. A stub source applies whatever expression and converter it is handed. Its
 * results therefore follow the aggregator's merging, readiness tracking and pause state, all
 * driven by the sources' DataChanged events. The remaining tests feed hand-built expression trees
 * to rewriters that add or strip a row limit, make string matching case-insensitive, detect known
 * equality conditions and find the outermost query method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Daldenor.Jalsanor.Tools.QueryableExpressions;
using Daldenor.Jalsanor.Tools.QueryableExpressions.Aggregator;
using Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers;
using Xunit;

namespace Daldenor.Jalsanor.Tools.Tests
{
    public class QueryableTests
    {
        /// <summary>A source as the library's callers hand in: it answers the query it was given.</summary>
        private sealed class ListSource : ISource<int>
        {
            /// <summary>
            /// Null until SetDataConverter runs; while it is null, Data returns all Items
            /// unfiltered.
            /// </summary>
            private Expression _expression;
            private IQueryableExpressionConverter<int> _converter;

            public List<int> Items = new List<int>();
            public event EventHandler DataChanged;

            public IEnumerable<int> Data
            {
                get
                {
                    var items = Items.AsQueryable();
                    // Rebuilds the received expression over this list through the converter and
                    // materializes it with ToList, so each read re-runs the query against the
                    // current Items.
                    return _expression == null ? items : items.Provider.CreateQuery<int>(_converter.GetExpression(items, _expression)).ToList();
                }
            }

            public void SetDataConverter(Expression expression, IQueryableExpressionConverter<int> converter)
            {
                _expression = expression;
                _converter = converter;
            }

            public void Raise(EventArgs args) => DataChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Both sources hold 3, yet the expected results list it once, so the merge is expected to
        /// yield a shared value only once.
        /// </summary>
        private readonly ListSource _first = new ListSource { Items = { 1, 2, 3 } };
        private readonly ListSource _second = new ListSource { Items = { 3, 4, 5 } };
        private readonly SourcesAggregator<int> _aggregator;
        private readonly IQueryable<int> _query;

        public QueryableTests()
        {
            _aggregator = new SourcesAggregator<int>(new[] { _first, _second });
            // Built once per test; every ToList re-runs Where x > 1 and the descending order over
            // whatever the aggregator currently holds.
            _query = new MultisourceQueryable<int>(_aggregator).Where(x => x > 1).OrderByDescending(x => x);
        }

        [Fact]
        public void AggregatorMergesSourcesForQueryAndCount()
        {
            // Before any source reports data, the query yields nothing and the aggregator stays
            // dirty.
            Assert.Empty(_query.ToList());
            Assert.True(_aggregator.IsDirtyData);

            _first.Raise(DataReadyArgs.Ready);
            _second.Raise(DataReadyArgs.Ready);

            Assert.False(_aggregator.IsDirtyData);
            // Filtering drops the 1 and the shared 3 appears once, giving 5, 4, 3, 2; Count with x
            // < 5 then sees 4, 3 and 2.
            Assert.Equal(new[] { 5, 4, 3, 2 }, _query.ToList());
            Assert.Equal(3, _query.Count(x => x < 5));
        }

        [Fact]
        public void NoReadyKeepsDirtyAndReadyDropsStaleData()
        {
            var progress = new List<SourcesAggregator<int>.OperationProgress>();
            _aggregator.OperationProgressChanged += (s, p) => progress.Add(p);
            _query.ToList();
            _first.Raise(DataReadyArgs.NoReady);
            // NoReady from the first source still exposes its rows 2 and 3, in descending order.
            Assert.Equal(new[] { 3, 2 }, _query.ToList());

            _second.Raise(DataReadyArgs.Ready);

            // Once the second source is ready, the first source's earlier rows are no longer
            // included, leaving only 5, 4 and 3.
            Assert.Equal(new[] { 5, 4, 3 }, _query.ToList());
            // Exactly one change to InProgress and one back to NotInProgress across this sequence.
            Assert.Equal(new[] { "InProgress", "NotInProgress" }, progress.Select(p => p.ToString()));
        }

        [Fact]
        public void PauseFreezesResultsUntilRun()
        {
            _query.ToList();
            _first.Raise(DataReadyArgs.Ready);
            _aggregator.Pause();

            // Readiness reported while paused does not change the results; Run then brings in the
            // second source.
            _second.Raise(DataReadyArgs.Ready);
            Assert.Equal(new[] { 3, 2 }, _query.ToList());

            _aggregator.Run();
            Assert.Equal(new[] { 5, 4, 3, 2 }, _query.ToList());
        }

        [Fact]
        public void LimitIsAddedAndRemoved()
        {
            var source = new[] { 5, 1, 4, 2 }.AsQueryable();
            var expression = source.Where(x => x > 1).OrderBy(x => x).Expression;

            // Sorted ascending, the filtered values are 2, 4, 5; a limit of 2 keeps 2 and 4.
            var limited = new ExpressionCoreLimitCountConverter<int>(2).GetExpression(source, expression);
            Assert.Equal(new[] { 2, 4 }, source.Provider.CreateQuery<int>(limited));

            var removed = RemoveLimitExpressionVisitor.Convert(limited, out int limit);
            Assert.Equal(2, limit);
            // Stripping reports the limit through the out parameter and returns a tree that prints
            // the same as the unlimited one.
            Assert.Equal(expression.ToString(), removed.ToString());

            // A Take sitting directly on the root source is stripped down to the bare source
            // expression, reporting 3.
            Assert.Equal(source.Expression, RemoveLimitExpressionVisitor.Convert(source.Take(3).Expression, out int rootLimit));
            Assert.Equal(3, rootLimit);
        }

        [Fact]
        public void CaseInsensitiveCompareAndContains()
        {
            Expression<Func<string, bool>> equal = s => s == "ABC";
            Expression<Func<string, bool>> contains = s => s.Contains("BC");

            var equalInsensitive = (Expression<Func<string, bool>>)CaseInsensitiveReplaceVisitor.Convert(equal);
            var containsInsensitive = (Expression<Func<string, bool>>)CaseInsensitiveReplaceVisitor.Convert(contains);

            Assert.True(equalInsensitive.Compile()("abc"));
            Assert.True(containsInsensitive.Compile()("xabcx"));
            // Matching is still by substring: "cb" is not "bc", so case folding alone does not
            // make it pass.
            Assert.False(containsInsensitive.Compile()("xacbx"));

            var names = new List<string> { "Gate" };
            // A Contains on a captured list, rather than on a string, must still evaluate after
            // conversion.
            Expression<Func<string, bool>> listed = s => names.Contains(s);
            var listedConverted = (Expression<Func<string, bool>>)CaseInsensitiveReplaceVisitor.Convert(listed);
            Assert.True(listedConverted.Compile()("Gate"));
        }

        private class Camera
        {
            public int Id;
            public string Name;
        }

        [Fact]
        public void KnownConditionsAreFoundAndMethodsAtTheRoot()
        {
            // One group holding a single condition on Id; the outer array allows several groups.
            var known = new[] { new[] { new DropConditionsExpressionVisitor.Condition("Id", 0, typeof(int)) } };
            var cameras = Enumerable.Empty<Camera>().AsQueryable();

            Assert.True(DropConditionsExpressionVisitor.ContainsKnownConditions(known, cameras.Where(c => c.Id == 7).Expression));
            // An OR of equalities on the same known member still counts as known.
            Assert.True(DropConditionsExpressionVisitor.ContainsKnownConditions(known, cameras.Where(c => c.Id == 7 || c.Id == 8).Expression));
            Assert.False(DropConditionsExpressionVisitor.ContainsKnownConditions(known, cameras.Where(c => c.Name == "x").Expression));
            // One unknown branch in an OR, or any comparison other than equality, makes the whole
            // filter unknown.
            Assert.False(DropConditionsExpressionVisitor.ContainsKnownConditions(known, cameras.Where(c => c.Id == 7 || c.Name == "x").Expression));
            Assert.False(DropConditionsExpressionVisitor.ContainsKnownConditions(known, cameras.Where(c => c.Id > 7).Expression));
            Assert.False(DropConditionsExpressionVisitor.ContainsKnownConditions(known, cameras.Where(c => c.Id != 7).Expression));

            var query = cameras.Where(c => c.Id > 1).OrderBy(c => c.Name).Expression;
            // OrderBy wraps the Where call, so only the outermost method is found.
            Assert.True(MethodFinderExpressionVisitor.Find(query, "OrderBy"));
            Assert.False(MethodFinderExpressionVisitor.Find(query, "Where"));
        }
    }
}
