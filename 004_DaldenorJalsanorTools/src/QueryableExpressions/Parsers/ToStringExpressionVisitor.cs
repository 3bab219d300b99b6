/*
 * Rewrites an expression tree so that each method call whose name contains "Convert" becomes a
 * ToString() call on that call's first argument, while all other nodes are visited as usual.
 */
namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers;

using System;
using System.Linq.Expressions;

public class ToStringExpressionVisitor : ExpressionVisitor {
    public static Expression Convert(Expression expression) => new ToStringExpressionVisitor(expression).Visit(expression);

    protected ToStringExpressionVisitor(Expression sourceExpression)
    {
        
    }

    protected override Expression VisitConstant(ConstantExpression c)
    {
        return base.VisitConstant(c);
    }

    protected override Expression VisitMethodCall(MethodCallExpression node)
    {
        if (node.Method.Name.Contains("Convert"))
        {
            // For example, Convert.ToInt32(x) becomes x.ToString() and the node's type turns into
            // string. Further arguments are dropped and the first one is not visited further.
            return Expression.Call(node.Arguments[0], "ToString", [], Array.Empty<Expression>());
        }

        return base.VisitMethodCall(node);
    }
}
