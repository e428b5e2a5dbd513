// DevExpress WPF stand-in: DevExpress.Data.Filtering, the filter criteria object model that the grids' filters are
// read and built with: operators with their operands and operator types, written as text as in a filter string.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
        public static CriteriaOperator And(params CriteriaOperator[] operands) => GroupOperator.Combine(GroupOperatorType.And, operands);

        /// <summary>The criteria that a filter text states; each ? takes the next of the parameters.</summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters) =>
            string.IsNullOrWhiteSpace(criteria) ? null : new CriteriaParser(criteria, parameters).ParseAll();

        /// <summary>As Parse, but null for a text that is not a filter.</summary>
        public static CriteriaOperator TryParse(string criteria, params object[] parameters)
        {
            try { return Parse(criteria, parameters); }
            catch (FormatException) { return null; }
        }

        public static implicit operator CriteriaOperator(string value) => new OperandValue(value);
        public static implicit operator CriteriaOperator(int value) => new OperandValue(value);

        public static CriteriaOperator operator &(CriteriaOperator left, CriteriaOperator right) => GroupOperator.Combine(GroupOperatorType.And, left, right);
        public static CriteriaOperator operator |(CriteriaOperator left, CriteriaOperator right) => GroupOperator.Combine(GroupOperatorType.Or, left, right);
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty() { }
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public override string ToString() => "[" + PropertyName + "]";
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue() { }
        public OperandValue(object value) { Value = value; }
        public object Value { get; set; }

        public override string ToString() => Value switch
        {
            null => "null",
            string s => "'" + s.Replace("'", "''") + "'",
            DateTime d => "#" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "#",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => Value.ToString()
        };
    }

    public class CriteriaOperatorCollection : List<CriteriaOperator>
    {
        public CriteriaOperatorCollection() { }
        public CriteriaOperatorCollection(int capacity) : base(capacity) { }
    }

    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like }

    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator() { }
        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
            OperatorType = type;
        }
        public BinaryOperator(string propertyName, object value, BinaryOperatorType type = BinaryOperatorType.Equal)
            : this(new OperandProperty(propertyName), new OperandValue(value), type) { }
        public BinaryOperator(string propertyName, string value, BinaryOperatorType type = BinaryOperatorType.Equal)
            : this(new OperandProperty(propertyName), new OperandValue(value), type) { }
        public BinaryOperator(string propertyName, int value, BinaryOperatorType type = BinaryOperatorType.Equal)
            : this(new OperandProperty(propertyName), new OperandValue(value), type) { }

        public BinaryOperator Clone() => new BinaryOperator(LeftOperand, RightOperand, OperatorType);

        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }

        static readonly string[] Signs = { "=", "<>", ">", "<", "<=", ">=", "Like" };
        public override string ToString() => LeftOperand + " " + Signs[(int)OperatorType] + " " + RightOperand;
    }

    public enum GroupOperatorType { And, Or }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator() { }
        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands) { }
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            OperatorType = type;
            Operands.AddRange(operands);
        }
        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands) : this(type, operands.ToArray()) { }

        public GroupOperatorType OperatorType { get; set; }
        public CriteriaOperatorCollection Operands { get; } = new CriteriaOperatorCollection();

        /// <summary>The operands that are not null joined by the operator; one operand alone is returned as it is.</summary>
        public static CriteriaOperator Combine(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            var present = operands.Where(o => !ReferenceEquals(o, null)).ToArray();
            return present.Length switch { 0 => null, 1 => present[0], _ => new GroupOperator(type, present) };
        }

        public override string ToString() =>
            string.Join(" " + OperatorType + " ", Operands.Select(o => o is GroupOperator ? "(" + o + ")" : o.ToString()));
    }

    public enum UnaryOperatorType { Not, IsNull, BitwiseNot }

    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator() { }
        public UnaryOperator(UnaryOperatorType type, CriteriaOperator operand) { OperatorType = type; Operand = operand; }
        public UnaryOperatorType OperatorType { get; set; }
        public CriteriaOperator Operand { get; set; }

        public override string ToString() => OperatorType switch
        {
            UnaryOperatorType.IsNull => Operand + " Is Null",
            UnaryOperatorType.BitwiseNot => "~(" + Operand + ")",
            _ => Operand is GroupOperator ? "Not (" + Operand + ")" : "Not " + Operand
        };
    }

    public enum FunctionOperatorType
    {
        Custom, Contains, StartsWith, EndsWith, IsNullOrEmpty,
        IsOutlookIntervalBeyondThisYear, IsOutlookIntervalLaterThisYear, IsOutlookIntervalLaterThisMonth,
        IsOutlookIntervalNextWeek, IsOutlookIntervalLaterThisWeek, IsOutlookIntervalTomorrow, IsOutlookIntervalToday,
        IsOutlookIntervalYesterday, IsOutlookIntervalEarlierThisWeek, IsOutlookIntervalLastWeek,
        IsOutlookIntervalEarlierThisMonth, IsOutlookIntervalEarlierThisYear, IsOutlookIntervalPriorThisYear
    }

    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator() { }
        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands)
        {
            OperatorType = type;
            Operands.AddRange(operands);
        }
        public FunctionOperator(FunctionOperatorType type, IEnumerable<CriteriaOperator> operands) : this(type, operands.ToArray()) { }
        public FunctionOperator(string customFunctionName, params CriteriaOperator[] operands)
            : this(FunctionOperatorType.Custom, new CriteriaOperator[] { new OperandValue(customFunctionName) }.Concat(operands)) { }

        public FunctionOperatorType OperatorType { get; set; }
        public CriteriaOperatorCollection Operands { get; } = new CriteriaOperatorCollection();

        public override string ToString() => OperatorType == FunctionOperatorType.Custom
            ? ((OperandValue)Operands[0]).Value + "(" + string.Join(", ", Operands.Skip(1)) + ")"
            : OperatorType + "(" + string.Join(", ", Operands) + ")";
    }

    public class InOperator : CriteriaOperator
    {
        public InOperator() { }
        public InOperator(CriteriaOperator leftOperand, IEnumerable<CriteriaOperator> operands)
        {
            LeftOperand = leftOperand;
            Operands.AddRange(operands);
        }
        public InOperator(string propertyName, System.Collections.IEnumerable values)
            : this(new OperandProperty(propertyName), values.Cast<object>().Select(v => (CriteriaOperator)new OperandValue(v))) { }

        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperatorCollection Operands { get; } = new CriteriaOperatorCollection();
        public override string ToString() => LeftOperand + " In (" + string.Join(", ", Operands) + ")";
    }

    public class BetweenOperator : CriteriaOperator
    {
        public BetweenOperator() { }
        public BetweenOperator(CriteriaOperator testExpression, CriteriaOperator beginExpression, CriteriaOperator endExpression)
        {
            TestExpression = testExpression;
            BeginExpression = beginExpression;
            EndExpression = endExpression;
        }
        public BetweenOperator(string testProperty, object beginValue, object endValue)
            : this(new OperandProperty(testProperty), new OperandValue(beginValue), new OperandValue(endValue)) { }

        public CriteriaOperator TestExpression { get; set; }
        public CriteriaOperator BeginExpression { get; set; }
        public CriteriaOperator EndExpression { get; set; }
        public override string ToString() => TestExpression + " Between(" + BeginExpression + ", " + EndExpression + ")";
    }
}

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Reads a filter text as the operators write it: [Property], 'text', numbers, #date#, True/False/null, ?, f(args),
    /// comparisons (=, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;=, Like), Is [Not] Null, Between(a, b), In (a, b), Not, And, Or, brackets.
    /// </summary>
    internal class CriteriaParser
    {
        static readonly System.Text.RegularExpressions.Regex Token = new System.Text.RegularExpressions.Regex(
            @"\s*(\[[^\]]*\]|'(?:[^']|'')*'|#[^#]*#|<>|<=|>=|!=|[=<>(),?]|[\d.]+|\w+)");

        readonly List<string> _tokens = new List<string>();
        readonly object[] _parameters;
        int _position, _parameter;

        public CriteriaParser(string text, object[] parameters)
        {
            _parameters = parameters ?? new object[0];
            int index = 0;
            for (var m = Token.Match(text); m.Success && m.Index == index; m = m.NextMatch())
            {
                _tokens.Add(m.Groups[1].Value);
                index = m.Index + m.Length;
            }
            if (text.Substring(index).Trim().Length > 0)
                throw new FormatException("Not a filter: " + text);
        }

        public CriteriaOperator ParseAll()
        {
            var result = Or();
            if (_position < _tokens.Count)
                throw new FormatException("Unexpected " + _tokens[_position]);
            return result;
        }

        string Peek => _position < _tokens.Count ? _tokens[_position] : null;
        bool Accept(string token) { if (!string.Equals(Peek, token, StringComparison.OrdinalIgnoreCase)) return false; _position++; return true; }
        void Expect(string token) { if (!Accept(token)) throw new FormatException("Expected " + token); }

        CriteriaOperator Or()
        {
            var left = And();
            while (Accept("Or")) left = GroupOperator.Combine(GroupOperatorType.Or, left, And());
            return left;
        }

        CriteriaOperator And()
        {
            var left = Not();
            while (Accept("And")) left = GroupOperator.Combine(GroupOperatorType.And, left, Not());
            return left;
        }

        CriteriaOperator Not() => Accept("Not") ? new UnaryOperator(UnaryOperatorType.Not, Not()) : Comparison();

        CriteriaOperator Comparison()
        {
            var left = Primary();
            string[] signs = { "=", "<>", ">", "<", "<=", ">=", "Like" };
            int sign = Array.FindIndex(signs, x => string.Equals(x, Peek, StringComparison.OrdinalIgnoreCase));
            if (Peek == "!=") sign = 1;
            if (sign >= 0) { _position++; return new BinaryOperator(left, Primary(), (BinaryOperatorType)sign); }
            if (Accept("Is"))
            {
                bool not = Accept("Not");
                Expect("Null");
                var isNull = new UnaryOperator(UnaryOperatorType.IsNull, left);
                return not ? new UnaryOperator(UnaryOperatorType.Not, isNull) : isNull;
            }
            if (Accept("Between"))
            {
                Expect("(");
                var begin = Or();
                Expect(",");
                var end = Or();
                Expect(")");
                return new BetweenOperator(left, begin, end);
            }
            if (Accept("In")) return new InOperator(left, Arguments());
            return left;
        }

        List<CriteriaOperator> Arguments()
        {
            var arguments = new List<CriteriaOperator>();
            Expect("(");
            if (!Accept(")"))
            {
                do arguments.Add(Or()); while (Accept(","));
                Expect(")");
            }
            return arguments;
        }

        CriteriaOperator Primary()
        {
            string token = Peek ?? throw new FormatException("Unexpected end");
            _position++;
            if (token == "(") { var inner = Or(); Expect(")"); return inner; }
            if (token == "?") return new OperandValue(_parameter < _parameters.Length ? _parameters[_parameter++] : null);
            if (token.StartsWith("[")) return new OperandProperty(token.Substring(1, token.Length - 2));
            if (token.StartsWith("'")) return new OperandValue(token.Substring(1, token.Length - 2).Replace("''", "'"));
            if (token.StartsWith("#")) return new OperandValue(DateTime.Parse(token.Trim('#'), CultureInfo.InvariantCulture));
            if (char.IsDigit(token[0]))
                return new OperandValue(token.Contains(".") ? (object)decimal.Parse(token, CultureInfo.InvariantCulture) : int.Parse(token, CultureInfo.InvariantCulture));
            if (string.Equals(token, "True", StringComparison.OrdinalIgnoreCase)) return new OperandValue(true);
            if (string.Equals(token, "False", StringComparison.OrdinalIgnoreCase)) return new OperandValue(false);
            if (string.Equals(token, "null", StringComparison.OrdinalIgnoreCase)) return new OperandValue(null);
            if (Peek == "(")
                return Enum.TryParse(token, true, out FunctionOperatorType type) && type != FunctionOperatorType.Custom
                    ? new FunctionOperator(type, Arguments())
                    : new FunctionOperator(token, Arguments().ToArray());
            throw new FormatException("Unexpected " + token);
        }
    }
}
