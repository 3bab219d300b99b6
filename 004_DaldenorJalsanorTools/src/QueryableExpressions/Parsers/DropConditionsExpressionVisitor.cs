/*
 * Detects and strips Where filters whose predicates consist only of known equality conditions.
 * Each Where predicate body is split on OrElse into branches, and each branch is split on AndAlso
 * into member == constant conditions. A branch is known when its condition list equals one of the
 * given sets. ContainsKnownConditions reports only whether such a Where was found, and it discards
 * the rewritten tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions.Parsers
{
    public class DropConditionsExpressionVisitor : ExpressionVisitor
    {
        /// <summary>
        /// Each inner array is one known branch; the order of conditions matters because matching
        /// uses SequenceEqual.
        /// </summary>
        private readonly Condition[][] _knownConditions;
        private bool _isPresentKnownConditions;

        public static bool ContainsKnownConditions(IEnumerable<Condition[]> conditions, Expression expression)
        {
            var visitor = new DropConditionsExpressionVisitor(conditions);
            visitor.Visit(expression);
            return visitor._isPresentKnownConditions;
        }

        protected DropConditionsExpressionVisitor(IEnumerable<Condition[]> conditions)
        {
            // The sets are copied once into an array so that each predicate check can enumerate
            // them again.
            _knownConditions = conditions.ToArray();
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (node.Method.Name == "Where")
            {
                // Queryable.Where passes its predicate as a quoted lambda in the second argument;
                // Enumerable.Where takes an unquoted lambda and is not matched.
                if ((node.Arguments.Count > 1) && (node.Arguments[1] is UnaryExpression unaryExpression) && (unaryExpression.NodeType == ExpressionType.Quote))
                {
                    if (unaryExpression.Operand is LambdaExpression lambdaExpression)
                    {
                        var body = lambdaExpression.Body;

                        if (IsKnownExpression(body))
                        {
                            _isPresentKnownConditions = true;
                            // The Where call is dropped by returning its visited source argument
                            // in its place, so known Where calls further down are dropped too.
                            return base.Visit(node.Arguments.First());
                        }
                    }
                }
            }

            return base.VisitMethodCall(node);
        }

        /// <summary>
        /// An OrElse is known only if both sides are; any other binary node is read as one AndAlso
        /// chain. For example, x.A == 1 || x.B == 2 is known when both {A} and {B} are among the
        /// sets. A body that is not binary, such as a bool member or a method call, is never known.
        /// </summary>
        private bool IsKnownExpression(Expression expression)
        {
            BinaryExpression binaryExpression = expression as BinaryExpression;
            if (binaryExpression != null)
            {
                if (binaryExpression.NodeType == ExpressionType.OrElse)
                {
                    return IsKnownExpression(binaryExpression.Left ) && IsKnownExpression(binaryExpression.Right);
                }
                else
                {
                    var conditions = ToCompareExpressionConditions(binaryExpression);
                    return IsKnownConditions(conditions);
                }
            }
            return false;
        }

        private bool IsKnownConditions(IEnumerable<Condition> conditions)
        {
            if (conditions != null)
            {
                var findArray = conditions.ToArray();

                // Conditions compare only by Name, so value and type are ignored: x.A == 1 matches
                // a known set that holds A with any value.
                return _knownConditions.Any(cc => cc.SequenceEqual(findArray));
            }

            return false;
        }

        /// <summary>
        /// Flattens an AndAlso chain into a list of conditions, or returns null if any leaf is not
        /// a member == constant comparison.
        /// </summary>
        private static IEnumerable<Condition> ToCompareExpressionConditions(BinaryExpression binaryExpression)
        {
            if (binaryExpression != null)
            {
                if (binaryExpression.NodeType == ExpressionType.AndAlso)
                {
                    var left = ToCompareExpressionConditions(binaryExpression.Left as BinaryExpression);
                    if (left != null)
                    {
                        var right = ToCompareExpressionConditions(binaryExpression.Right as BinaryExpression);
                        // Union drops later conditions with the same Name, so x.A == 1 && x.A == 2
                        // yields one condition for A.
                        return right != null ? left.Union(right) : null;
                    }
                }
                else
                {
                    var condition = ToCompareExpressionCondition(binaryExpression);
                    return condition != null ? new[] { condition } : null;
                }
            }

            return null;
        }

        private static Condition ToCompareExpressionCondition(BinaryExpression binaryExpression)
        {
            Condition condition = null;

            // Only equality counts. The member must be on the left and the constant on the right;
            // 5 == x.A is not recognised.
            if ((binaryExpression != null) && (binaryExpression.NodeType == ExpressionType.Equal))
            {
                var memberExpression = binaryExpression.Left as MemberExpression;
                var constantExpression = binaryExpression.Right as ConstantExpression;

                if ((constantExpression != null) && (memberExpression != null))
                {
                    var type = constantExpression.Type;
                    var value = constantExpression.Value;

                    // Only the member's name is kept, not the object it is read from, so x.A and
                    // x.B.A both give A.
                    condition = new Condition(memberExpression.Member.Name, value, type);
                }
            }

            return condition;
        }

        /// <summary>
        /// A member name together with the compared constant and its type; equality and hashing use
        /// the name alone.
        /// </summary>
        public class Condition
        {
            public Type Type { get; private set; }
            public string Name { get; private set; }
            public object Value { get; private set; }

            public Condition(string name, object value, Type type)
            {
                Type = type;
                Value = value;
                Name = name;
            }

            public override bool Equals(object obj)
            {
                var compare = obj as Condition;

                return compare != null && (compare.Name == Name);
            }

            public override int GetHashCode()
            {
                return Name.GetHashCode();
            }

            public override string ToString()
            {
                // Produces, for example, [Id](Int32)=5.
                return $"[{Name}]({Type.Name})={Value}";
            }
        }
    }
}
