// DevExpress WPF stand-in: DevExpress.Data.Filtering, the filter criteria object model that the grids' filters are
// built with: operators with their operands and operator types.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
        public static CriteriaOperator And(params CriteriaOperator[] operands) => GroupOperator.Combine(GroupOperatorType.And, operands);

        /// <summary>A filter text is not read by the stand-in: Parse fails, TryParse gives no criteria.</summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters) =>
            throw new NotSupportedException("Filter texts are not read by the DevExpress stand-in.");
        public static CriteriaOperator TryParse(string criteria, params object[] parameters) => null;

        /// <summary>Custom functions that filter texts may name; kept by name (the stand-in evaluates no filter text).</summary>
        static readonly Dictionary<string, ICustomFunctionOperator> customFunctions = new Dictionary<string, ICustomFunctionOperator>();
        public static void RegisterCustomFunction(ICustomFunctionOperator customFunction) => customFunctions[customFunction.Name] = customFunction;

        public static implicit operator CriteriaOperator(string value) => new OperandValue(value);
        public static implicit operator CriteriaOperator(int value) => new OperandValue(value);

        public static CriteriaOperator operator &(CriteriaOperator left, CriteriaOperator right) => GroupOperator.Combine(GroupOperatorType.And, left, right);
        public static CriteriaOperator operator |(CriteriaOperator left, CriteriaOperator right) => GroupOperator.Combine(GroupOperatorType.Or, left, right);
    }

    /// <summary>A function that filter texts can call by Name, e.g. "IsBirthday([BirthDate])".</summary>
    public interface ICustomFunctionOperator
    {
        string Name { get; }
        object Evaluate(params object[] operands);
        Type ResultType(params Type[] operands);
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty() { }
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue() { }
        public OperandValue(object value) { Value = value; }
        public object Value { get; set; }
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
    }

    public enum UnaryOperatorType { Not, IsNull, BitwiseNot }

    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator() { }
        public UnaryOperator(UnaryOperatorType type, CriteriaOperator operand) { OperatorType = type; Operand = operand; }
        public UnaryOperatorType OperatorType { get; set; }
        public CriteriaOperator Operand { get; set; }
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
    }
}
