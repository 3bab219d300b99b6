/*
 * Reports whether a method call with a given name is among the outermost method calls of a tree.
 * VisitMethodCall returns without visiting the call's object or arguments, so in
 * source.Where(p).Take(5) only Take is checked.
 */
using System;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class MethodFinderExpressionVisitor : ExpressionVisitor
    {
        private bool _isFound;
        private String _linqMethod;

        public static bool Find(Expression expr, string linqMethod)
        {
            var visitor = new MethodFinderExpressionVisitor() { _linqMethod = linqMethod };
            visitor.Visit(expr);
            return visitor._isFound;
        }

        protected override Expression VisitMethodCall(MethodCallExpression expression)
        {
            // The name comparison is ordinal and case-sensitive.
            _isFound = _isFound || _linqMethod.Equals(expression.Method.Name);
            return expression;
        }
    }
}
