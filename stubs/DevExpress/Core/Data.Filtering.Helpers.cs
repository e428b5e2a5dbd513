// DevExpress WPF stand-in: DevExpress.Data.Filtering.Helpers, the evaluation of filter criteria against an object (a
// tree list's search over its nodes' content) and the filter editor's clause kinds.
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace DevExpress.Data.Filtering.Helpers
{
    /// <summary>The clauses the filter editor offers for a column.</summary>
    public enum ClauseType
    {
        Equals, DoesNotEqual, Greater, GreaterOrEqual, Less, LessOrEqual, Between, NotBetween, Contains,
        DoesNotContain, BeginsWith, EndsWith, Like, NotLike, IsNull, IsNotNull, AnyOf, NoneOf, IsNullOrEmpty,
        IsNotNullOrEmpty
    }

    /// <summary>
    /// Whether an object fits filter criteria: the criteria's properties are read through the property descriptors
    /// given; texts compare without regard to case, numbers and dates by value.
    /// </summary>
    public class ExpressionEvaluator
    {
        readonly PropertyDescriptorCollection _properties;
        readonly CriteriaOperator _criteria;
        readonly bool _caseSensitive;

        public ExpressionEvaluator(PropertyDescriptorCollection properties, CriteriaOperator criteria)
            : this(properties, criteria, false)
        {
        }

        public ExpressionEvaluator(PropertyDescriptorCollection properties, CriteriaOperator criteria, bool caseSensitive)
        {
            _properties = properties;
            _criteria = criteria;
            _caseSensitive = caseSensitive;
        }

        /// <summary>True when the object fits the criteria (no criteria: every object fits).</summary>
        public bool Fit(object theObject)
        {
            return _criteria == null || IsTrue(Evaluate(_criteria, theObject));
        }

        /// <summary>The value of the criteria for the object.</summary>
        public object Evaluate(object theObject)
        {
            return Evaluate(_criteria, theObject);
        }

        static bool IsTrue(object value) => value is bool b && b;

        object Evaluate(CriteriaOperator op, object obj)
        {
            switch (op)
            {
                case null:
                    return null;
                case OperandProperty p:
                    return _properties?.Find(p.PropertyName, true)?.GetValue(obj);
                case OperandValue v:
                    return v.Value;
                case GroupOperator g:
                    if (g.OperatorType == GroupOperatorType.And)
                        return g.Operands.All(o => IsTrue(Evaluate(o, obj)));
                    return g.Operands.Any(o => IsTrue(Evaluate(o, obj)));
                case UnaryOperator u:
                    object operand = Evaluate(u.Operand, obj);
                    switch (u.OperatorType)
                    {
                        case UnaryOperatorType.Not: return !IsTrue(operand);
                        case UnaryOperatorType.IsNull: return operand == null;
                        default: return operand is int i ? ~i : operand;
                    }
                case BinaryOperator b:
                    return Binary(b.OperatorType, Evaluate(b.LeftOperand, obj), Evaluate(b.RightOperand, obj));
                case InOperator inOp:
                    object left = Evaluate(inOp.LeftOperand, obj);
                    return inOp.Operands.Any(o => Compare(left, Evaluate(o, obj)) == 0);
                case BetweenOperator between:
                    object test = Evaluate(between.TestExpression, obj);
                    return Compare(test, Evaluate(between.BeginExpression, obj)) >= 0 && Compare(test, Evaluate(between.EndExpression, obj)) <= 0;
                case FunctionOperator f:
                    return Function(f, obj);
            }
            throw new NotSupportedException("Criteria not evaluated: " + op);
        }

        object Binary(BinaryOperatorType type, object left, object right)
        {
            if (type == BinaryOperatorType.Like)
                return Like(Text(left), Text(right));
            if (left == null || right == null)
            {
                if (type == BinaryOperatorType.Equal) return left == null && right == null;
                if (type == BinaryOperatorType.NotEqual) return !(left == null && right == null);
                return false;
            }
            int c = Compare(left, right);
            switch (type)
            {
                case BinaryOperatorType.Equal: return c == 0;
                case BinaryOperatorType.NotEqual: return c != 0;
                case BinaryOperatorType.Greater: return c > 0;
                case BinaryOperatorType.GreaterOrEqual: return c >= 0;
                case BinaryOperatorType.Less: return c < 0;
                default: return c <= 0;
            }
        }

        object Function(FunctionOperator f, object obj)
        {
            object[] args = f.Operands.Select(o => Evaluate(o, obj)).ToArray();
            StringComparison comparison = _caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            switch (f.OperatorType)
            {
                case FunctionOperatorType.Contains:
                    return args[0] != null && args[1] != null && Text(args[0]).IndexOf(Text(args[1]), comparison) >= 0;
                case FunctionOperatorType.StartsWith:
                    return args[0] != null && args[1] != null && Text(args[0]).StartsWith(Text(args[1]), comparison);
                case FunctionOperatorType.EndsWith:
                    return args[0] != null && args[1] != null && Text(args[0]).EndsWith(Text(args[1]), comparison);
                case FunctionOperatorType.IsNullOrEmpty:
                    return string.IsNullOrEmpty(Text(args[0]));
            }
            throw new NotSupportedException("Function not evaluated: " + f);
        }

        bool Like(string value, string pattern)
        {
            if (value == null || pattern == null)
                return false;
            string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
            var options = _caseSensitive ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase;
            return System.Text.RegularExpressions.Regex.IsMatch(value, regex, options | System.Text.RegularExpressions.RegexOptions.Singleline);
        }

        static string Text(object value) => value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);

        int Compare(object left, object right)
        {
            if (left == null || right == null)
                return left == null && right == null ? 0 : (left == null ? -1 : 1);
            if (left is string || right is string || left is Guid || right is Guid)
                return string.Compare(Text(left), Text(right), _caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            if (left is DateTime dl && right is DateTime dr)
                return dl.CompareTo(dr);
            if (left is bool bl && right is bool br)
                return bl.CompareTo(br);
            if (left is IConvertible && right is IConvertible)
            {
                try
                {
                    return Convert.ToDecimal(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(right, CultureInfo.InvariantCulture));
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                }
            }
            if (left is IComparable comparable && left.GetType() == right.GetType())
                return comparable.CompareTo(right);
            return string.Compare(Text(left), Text(right), StringComparison.Ordinal);
        }
    }
}
