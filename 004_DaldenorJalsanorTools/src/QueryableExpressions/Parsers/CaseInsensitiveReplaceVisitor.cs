/*
 * Rewrites string comparisons in an expression tree so that both sides are lowered with ToLower
 * before comparing. Equal and NotEqual between two strings become a.ToLower() == b.ToLower().
 * String instance Contains, StartsWith and EndsWith calls are rebuilt the same way, and all other
 * nodes are visited normally.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class CaseInsensitiveReplaceVisitor : ExpressionVisitor
    {
        private const string ToLowerMethodName = "ToLower";
        private readonly string[] _replacedMethod = { "Contains", "StartsWith", "EndsWith" };

        public static Expression Convert(Expression expression)
        {
            return new CaseInsensitiveReplaceVisitor(expression).Visit(expression);
        }

        private CaseInsensitiveReplaceVisitor(Expression sourceExpression)
        { }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            var nodeType = node.NodeType;
            if (nodeType == ExpressionType.Equal ||
                nodeType == ExpressionType.NotEqual)
            {
                if (node.Left.Type == typeof(string) && node.Right.Type == typeof(string))
                {
                    // Calling by name with an empty type-argument array binds the parameterless
                    // ToLower overload.
                    var toLowerLeft = Expression.Call(node.Left, ToLowerMethodName, new Type[0]);
                    var toLowerRight = Expression.Call(node.Right, ToLowerMethodName, new Type[0]);
                    // The new node is returned without visiting the original operands, so anything
                    // nested inside them is left unchanged.
                    return Expression.MakeBinary(nodeType, toLowerLeft, toLowerRight);
                }
            }
            return base.VisitBinary(node);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var name = node.Method.Name;
            if (_replacedMethod.Contains(name))
            {
                if (node.Object != null)
                {
                    // For s.Contains(x) the instance s and argument x are both lowered and the
                    // string overload is called again; a call without an instance, such as
                    // Enumerable.Contains, or on a list, such as List.Contains, is left as it is.
                    var argument = node.Arguments[0];

                    // Overloads whose first argument is not a string, such as Contains(char), fail
                    // this test and are visited normally.
                    if (node.Object.Type == typeof(string) && argument.Type == typeof(string))
                    {
                        var toLowerArgument = Expression.Call(argument, ToLowerMethodName, new Type[0]);
                        var toLowerInstance = Expression.Call(node.Object, ToLowerMethodName, new Type[0]);

                        // Only Arguments[0] is carried over to the one-string overload, so any
                        // further arguments of the matched call are not passed on.
                        var method = typeof(string).GetMethod(name, new[] { typeof(string) });
                        return Expression.Call(toLowerInstance, method, toLowerArgument);
                    }

                }
            }
            return base.VisitMethodCall(node);
        }
    }
}
