/*
 * Translates filters, as a WPF value converter, between a stored tree of FilterCriteriaGroup and
 * FilterCriteriaOperator objects and the DevExpress CriteriaOperator tree. Convert walks the
 * stored tree through GetCriteriaOperatorFrom, which recurses into groups and hands function-style
 * leaves to GetCriteriaOperatorFromFunctionName. For non-null input, ConvertBack builds a new
 * group and sends each DevExpress node, by its runtime type, to one of the GetFilterCriteriaFrom
 * overloads, which recurse into group and unary nodes. A single top-level leaf comes back in a
 * group whose LogicOperator is null, and Convert unwraps such a group to its first criterion. The
 * class keeps no state between calls.
 */
using DevExpress.Data.Filtering;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Node types or operator names that no branch recognizes are skipped or become null, so those
    /// parts of a filter are left out of the result rather than raising an error.
    /// </summary>
    public class FilterCriteriaToFilterCriteriaGroupConverter : IValueConverter
    {
        //Convert the stored filter criteria (FilterCriteriaGroup) to DevExpress CriteriaOperator
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // criteriaOperator stays null unless the value is a FilterCriteriaGroup with a
            // non-null Criterias list, so a lone FilterCriteriaOperator bound here also gives
            // null.
            CriteriaOperator criteriaOperator = null;
            // A null LogicOperator is unwrapped like IsNull, because that is the shape ConvertBack
            // gives a single top-level leaf. A null-operator group with no criteria falls to the
            // else branch, where GetCriteriaOperatorFrom returns null for it.
            if (value is FilterCriteriaGroup filterGroup && filterGroup.Criterias != null)
            {
                // An IsNull group is unwrapped: only its first criterion is converted, since that
                // criterion already holds the null check, and any further criteria in the
                // group are ignored.
                if ((filterGroup.LogicOperator == null || filterGroup.LogicOperator.Equals("IsNull")) && filterGroup.Criterias.Count > 0)
                    criteriaOperator = GetCriteriaOperatorFrom(filterGroup.Criterias[0]);
                else
                    criteriaOperator = GetCriteriaOperatorFrom(filterGroup);
            }

            return criteriaOperator;
        }
        //Convert the DevExpress CriteriaOperator to FilterCriteriaGroup
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty filter from the control maps back to null, not to an empty group.
            if(value == null)
                return null;

            // Criterias is created empty up front, so input of an unhandled type, such as a bare
            // OperandProperty, comes back as an empty group with a null LogicOperator, which
            // Convert turns back into null.
            FilterCriteriaGroup filterCriteriaGroup = new FilterCriteriaGroup
            {
                Criterias = new List<FilterCriteria>()
            };

            if (value is GroupOperator groupOp)
            {
                // The enum name is stored as text, such as "And" or "Or", which are the exact
                // strings GetCriteriaOperatorFrom matches when rebuilding.
                filterCriteriaGroup.LogicOperator = groupOp.OperatorType.ToString();
                for (int i = 0; i < groupOp.Operands.Count; i++)
                {
                    var item = groupOp.Operands[i];
                    // Operand types not listed here, such as a bare OperandValue or
                    // OperandProperty, map to null and are dropped by the check below, so the
                    // stored group can hold fewer criteria than the source had operands.
                    var filterCriteria = item is FunctionOperator func ? GetFilterCriteriaFrom(func) :
                                        item is BinaryOperator bin ? GetFilterCriteriaFrom(bin) :
                                        item is GroupOperator group ? GetFilterCriteriaFrom(group) :
                                        item is UnaryOperator una ? GetFilterCriteriaFrom(una) :
                                        item is InOperator ino ? GetFilterCriteriaFrom(ino) :
                                        item is BetweenOperator bet ? GetFilterCriteriaFrom(bet) :
                                        null;
                    if (filterCriteria != null)
                        filterCriteriaGroup.Criterias.Add(filterCriteria);
                }
            }
            else if (value is FunctionOperator func)
            {
                // Single leaf operators at top level leave LogicOperator null, and Convert relies
                // on that to unwrap the group to this one criterion.
                filterCriteriaGroup.Criterias.Add(GetFilterCriteriaFrom(func));
            }
            else if (value is BinaryOperator bin)
            {
                filterCriteriaGroup.Criterias.Add(GetFilterCriteriaFrom(bin));
            }
            else if (value is UnaryOperator una)
            {
                // For a top-level unary operator the type name becomes the group's logic operator.
                // Convert then rebuilds a Not group as a negation and unwraps an IsNull group.
                filterCriteriaGroup.LogicOperator = una.OperatorType.ToString();
                var item = una.Operand;
                // Unlike the group branch, a bare OperandProperty is accepted here and becomes an
                // IsNull leaf, which is how IsNull([Field]) is stored.
                var filterCriteria = item is FunctionOperator func1 ? GetFilterCriteriaFrom(func1) :
                                    item is BinaryOperator bin1 ? GetFilterCriteriaFrom(bin1) :
                                    item is GroupOperator group ? GetFilterCriteriaFrom(group) :
                                    item is UnaryOperator una1 ? GetFilterCriteriaFrom(una1) :
                                    item is InOperator ino ? GetFilterCriteriaFrom(ino) :
                                    item is BetweenOperator bet ? GetFilterCriteriaFrom(bet) :
                                    item is OperandProperty ope ? GetFilterCriteriaFrom(ope) :
                                    null;
                if (filterCriteria != null)
                    filterCriteriaGroup.Criterias.Add(filterCriteria);
            }
            else if (value is BetweenOperator bet)
            {
                filterCriteriaGroup.Criterias.Add(GetFilterCriteriaFrom(bet));
            }
            else if (value is InOperator ino)
            {
                filterCriteriaGroup.Criterias.Add(GetFilterCriteriaFrom(ino));
            }

            return filterCriteriaGroup;
        }

        /// <summary>
        /// Flattens a function call into FunctionName, VariableName and Value. StartsWith([Name],
        /// 'A') gives FunctionName "StartsWith", VariableName "Name", Value "A". For a Custom call
        /// the first operand carries the function name, so i moves past it: operands 'MyFunc',
        /// [Name], 5 give FunctionName "MyFunc", VariableName "Name", Value 5. A call with only the
        /// property, such as IsNullOrEmpty([Name]), leaves Value null.
        /// </summary>
        private FilterCriteriaOperator GetFilterCriteriaFrom(FunctionOperator functionOperator)
        {
            FilterCriteriaOperator filterCriteriaOperator = new FilterCriteriaOperator();
            int i = 0;
            // The enum name is compared as text. For a Custom call the first operand must be an
            // OperandValue holding the function name, or the cast throws.
            if (functionOperator.OperatorType.ToString().Equals("Custom"))
                filterCriteriaOperator.FunctionName = ((OperandValue)functionOperator.Operands[i++]).Value.ToString();
            else
                filterCriteriaOperator.FunctionName = functionOperator.OperatorType.ToString();
            // VariableName is the operand's criteria text with every square bracket removed, so
            // [Name] becomes Name, and brackets inside a longer expression are removed as well.
            filterCriteriaOperator.VariableName = functionOperator.Operands[i++].ToString().Replace("[", "").Replace("]", "");
            // Operands.Count > i decides whether a value exists after the property. A right
            // operand that is neither OperandValue nor OperandProperty fails the cast.
            filterCriteriaOperator.Value = functionOperator.Operands.Count > i ? ((functionOperator.Operands[i].GetType() == typeof(OperandValue)) ? (object)((OperandValue)functionOperator.Operands[i]).Value : (object)((OperandProperty)functionOperator.Operands[i]).PropertyName) : null;
            return filterCriteriaOperator;
        }

        /// <summary>
        /// Between is stored as a function leaf named IsBetween, with the lower bound in Value and
        /// the upper bound in LeftValue, the same slots GetCriteriaOperatorFromFunctionName reads
        /// back. [Age] between 18 and 65 gives VariableName "Age", Value 18, LeftValue 65. A bound
        /// that is neither a constant nor a property is kept as its criteria text.
        /// </summary>
        private FilterCriteriaOperator GetFilterCriteriaFrom(BetweenOperator betweenOperator)
        {
            return new FilterCriteriaOperator
            {
                VariableName = betweenOperator.TestExpression.ToString().Replace("[", "").Replace("]", ""),
                Value = betweenOperator.BeginExpression is OperandValue beginValue ? beginValue.Value : betweenOperator.BeginExpression is OperandProperty beginProperty ? (object)beginProperty.PropertyName : betweenOperator.BeginExpression?.ToString(),
                LeftValue = betweenOperator.EndExpression is OperandValue endValue ? endValue.Value : betweenOperator.EndExpression is OperandProperty endProperty ? (object)endProperty.PropertyName : betweenOperator.EndExpression?.ToString(),
                FunctionName = "IsBetween"
            };
        }
        /// <summary>
        /// Called only for the operand of a unary operator. The bare property is recorded as an
        /// IsNull leaf, so IsNull([Name]) is stored as a group with LogicOperator "IsNull" holding
        /// FunctionName "IsNull" and VariableName "Name".
        /// </summary>
        private FilterCriteriaOperator GetFilterCriteriaFrom(OperandProperty operandProperty)
        {
            return new FilterCriteriaOperator
            {
                VariableName = operandProperty.PropertyName,
                FunctionName = "IsNull"
            };
        }
        /// <summary>
        /// Every operand of the list must be an OperandValue or the cast throws. An empty list is
        /// stored as an empty ValueList. The FunctionName is IsAnyOf, and the property text has
        /// its square brackets removed.
        /// </summary>
        private FilterCriteriaOperator GetFilterCriteriaFrom(InOperator inOperator)
        {
            var valueList = new List<object>();
            if (inOperator.Operands.Count > 0)
            {
                foreach (var item in inOperator.Operands)
                {
                    valueList.Add(((OperandValue)item).Value);
                }
            }
            return new FilterCriteriaOperator
            {
                VariableName = inOperator.LeftOperand.ToString().Replace("[", "").Replace("]", ""),
                ValueList = valueList,
                FunctionName = "IsAnyOf"
            };
        }
        /// <summary>
        /// A nested group keeps its operator name and converts each operand with the same dispatch
        /// as the top-level group branch of ConvertBack. Operands of other types are dropped, and a
        /// group left with no criteria is still returned.
        /// </summary>
        private FilterCriteriaGroup GetFilterCriteriaFrom(GroupOperator groupOperator)
        {
            FilterCriteriaGroup filterCriteriaGroup = new FilterCriteriaGroup
            {
                Criterias = new List<FilterCriteria>(),
                LogicOperator = groupOperator.OperatorType.ToString()
            };
            foreach (var item in groupOperator.Operands)
            {
                var filterCriteria = item is FunctionOperator func ? GetFilterCriteriaFrom(func) :
                                        item is BinaryOperator bin ? GetFilterCriteriaFrom(bin) :
                                        item is GroupOperator group ? GetFilterCriteriaFrom(group) :
                                        item is UnaryOperator una ? GetFilterCriteriaFrom(una) :
                                        item is InOperator ino ? GetFilterCriteriaFrom(ino) :
                                        item is BetweenOperator bet ? GetFilterCriteriaFrom(bet) :
                                        null;
                if (filterCriteria != null)
                    filterCriteriaGroup.Criterias.Add(filterCriteria);
            }
            return filterCriteriaGroup;
        }

        /// <summary>
        /// A unary operator becomes a group with the operator's enum name as LogicOperator and at
        /// most one child. Not(Contains([Name], 'x')) becomes group "Not" holding one Contains
        /// leaf, which GetCriteriaOperatorFrom turns back into a Not around a Contains call.
        /// </summary>
        private FilterCriteria GetFilterCriteriaFrom(UnaryOperator unaryOperator)
        {
            FilterCriteriaGroup filterCriteriaGroup = new FilterCriteriaGroup()
            {
                Criterias = new List<FilterCriteria>(),
                LogicOperator = unaryOperator.OperatorType.ToString()
            };
            CriteriaOperator criteriaOper = unaryOperator.Operand;

            var operand = criteriaOper;
            var filterCriteria = operand is FunctionOperator func ? GetFilterCriteriaFrom(func) :
                                operand is BinaryOperator bin ? GetFilterCriteriaFrom(bin) :
                                operand is GroupOperator group ? GetFilterCriteriaFrom(group) :
                                operand is UnaryOperator una ? GetFilterCriteriaFrom(una) :
                                operand is InOperator ino ? GetFilterCriteriaFrom(ino) :
                                operand is BetweenOperator bet ? GetFilterCriteriaFrom(bet) :
                                operand is OperandProperty ope ? GetFilterCriteriaFrom(ope) :
                                null;
            if (filterCriteria != null)
                filterCriteriaGroup.Criterias.Add(filterCriteria);

            return filterCriteriaGroup;
        }
        /// <summary>
        /// Comparison types map to symbol text, and any type without a case here leaves Operation
        /// as the empty string. The right operand is stored as a constant's value, a property's
        /// name or otherwise its criteria text: [Age] &gt; 30 gives VariableName "Age", Operation
        /// "&gt;", Value 30.
        /// </summary>
        private FilterCriteriaOperator GetFilterCriteriaFrom(BinaryOperator binaryOperator)
        {
            String operation = String.Empty;
            switch (binaryOperator.OperatorType)
            {
                case BinaryOperatorType.Equal:
                    operation = "==";
                    break;
                case BinaryOperatorType.NotEqual:
                    operation = "!=";
                    break;
                case BinaryOperatorType.Greater:
                    operation = ">";
                    break;
                case BinaryOperatorType.Less:
                    operation = "<";
                    break;
                case BinaryOperatorType.LessOrEqual:
                    operation = "<=";
                    break;
                case BinaryOperatorType.GreaterOrEqual:
                    operation = ">=";
                    break;
                case BinaryOperatorType.Like:
                    operation = "like";
                    break;
                default:
                    break;
            }
            return new FilterCriteriaOperator
            {
                VariableName = binaryOperator.LeftOperand.ToString().Replace("[", "").Replace("]", ""),
                Operation = operation,
                Value = binaryOperator.RightOperand is OperandValue rightValue ? rightValue.Value : binaryOperator.RightOperand is OperandProperty rightProperty ? (object)rightProperty.PropertyName : binaryOperator.RightOperand?.ToString()
            };
        }

        /// <summary>
        /// Rebuilds a DevExpress node from a stored criterion, recursing through groups. It returns
        /// null for a group with a null LogicOperator or no children, for an unknown LogicOperator,
        /// for an operator leaf whose Operation matches no case, and for any other FilterCriteria
        /// type.
        /// </summary>
        private CriteriaOperator GetCriteriaOperatorFrom(FilterCriteria filterCriteria)
        {
            if(filterCriteria is FilterCriteriaGroup filterCriteriaGroup)
            {
                if (filterCriteriaGroup.LogicOperator == null || filterCriteriaGroup.Criterias.Count == 0) return null;
                // Every child is converted first, even for the one-operand cases below that read
                // only array[0], and a child that converts to null stays as a null slot.
                CriteriaOperator[] array = new CriteriaOperator[filterCriteriaGroup.Criterias.Count];
                for (int i = 0; i < filterCriteriaGroup.Criterias.Count; i++)
                    array[i] = GetCriteriaOperatorFrom(filterCriteriaGroup.Criterias[i]);
                // The match is exact and case-sensitive against the enum names ConvertBack writes.
                switch (filterCriteriaGroup.LogicOperator)
                {
                    case "And": return new GroupOperator(GroupOperatorType.And, array);
                    case "Or": return new GroupOperator(GroupOperatorType.Or, array);
                    case "Not": return new UnaryOperator(UnaryOperatorType.Not, array[0]);
                    case "BitwiseNot": return new UnaryOperator(UnaryOperatorType.BitwiseNot, array[0]);
                    // A stored IsNull group already holds the null check as its first child, so
                    // that child is returned as it is.
                    case "IsNull": return array[0];
                    case "NotAnd": return new UnaryOperator(UnaryOperatorType.Not, new GroupOperator(array).Operands.FirstOrDefault());
                    case "NotOr": return new UnaryOperator(UnaryOperatorType.Not, new GroupOperator(array).Operands.FirstOrDefault());
                }
            }
            else if(filterCriteria is FilterCriteriaOperator filterCriteriaOperator)
            {
                // A leaf takes the function path only when Operation is null and FunctionName is
                // set. A non-null Operation, even an empty one, goes to the comparison switch
                // instead.
                if (filterCriteriaOperator.Operation == null && !string.IsNullOrEmpty(filterCriteriaOperator.FunctionName))
                    return GetCriteriaOperatorFromFunctionName(filterCriteriaOperator);

                switch (filterCriteriaOperator.Operation)
                {
                    // Each symbol uses the same constructor, with only the BinaryOperatorType
                    // changing, so these symbols have to match the ones the BinaryOperator
                    // overload writes.
                    case "==": return new BinaryOperator(filterCriteriaOperator.VariableName, filterCriteriaOperator.Value, BinaryOperatorType.Equal);
                    case "!=": return new BinaryOperator(filterCriteriaOperator.VariableName, filterCriteriaOperator.Value, BinaryOperatorType.NotEqual);
                    case ">": return new BinaryOperator(filterCriteriaOperator.VariableName, filterCriteriaOperator.Value, BinaryOperatorType.Greater);
                    case ">=": return new BinaryOperator(filterCriteriaOperator.VariableName, filterCriteriaOperator.Value, BinaryOperatorType.GreaterOrEqual);
                    case "<": return new BinaryOperator(filterCriteriaOperator.VariableName, filterCriteriaOperator.Value, BinaryOperatorType.Less);
                    case "<=": return new BinaryOperator(filterCriteriaOperator.VariableName, filterCriteriaOperator.Value, BinaryOperatorType.LessOrEqual);
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a function leaf back by its FunctionName. With NotOperator set, only Contains,
        /// Like, IsBetween, IsNullOrEmpty and IsAnyOf are rebuilt, each wrapped in a Not, and any
        /// other name returns null. Without it, a name outside the listed cases also gives null.
        /// </summary>
        private CriteriaOperator GetCriteriaOperatorFromFunctionName(FilterCriteriaOperator filterCriteriaOperator)
        {
            if (filterCriteriaOperator.NotOperator)
            {
                switch (filterCriteriaOperator.FunctionName)
                {
                    // For Contains, StartsWith and EndsWith the value is turned into its text
                    // before it becomes the second operand, so a stored 5 is searched as "5". A
                    // null Value stays null.
                    case "Contains": return new UnaryOperator(UnaryOperatorType.Not, new FunctionOperator(FunctionOperatorType.Contains, new CriteriaOperator[] { new OperandProperty(filterCriteriaOperator.VariableName), filterCriteriaOperator.Value != null ? filterCriteriaOperator.Value.ToString() : null }));
                    case "Like": return new UnaryOperator(UnaryOperatorType.Not, new BinaryOperator(filterCriteriaOperator.VariableName, filterCriteriaOperator.Value, BinaryOperatorType.Like));
                    // The lower bound is read from Value and the upper bound from LeftValue,
                    // matching how the BetweenOperator overload stored them.
                    case "IsBetween": return new UnaryOperator(UnaryOperatorType.Not, new BetweenOperator(filterCriteriaOperator.VariableName, filterCriteriaOperator.Value, filterCriteriaOperator.LeftValue));
                    case "IsNullOrEmpty": return new UnaryOperator(UnaryOperatorType.Not, new FunctionOperator(FunctionOperatorType.IsNullOrEmpty, new OperandProperty(filterCriteriaOperator.VariableName)));
                    case "IsAnyOf":
                        {
                            var valueList = IsAnyOfListHandler(filterCriteriaOperator.ValueList);
                            return new UnaryOperator(UnaryOperatorType.Not, new InOperator(new OperandProperty(filterCriteriaOperator.VariableName), valueList));
                        }
                    default: return null;
                }
            }
            else
            {
                switch (filterCriteriaOperator.FunctionName)
                {
                    case "StartsWith": return new FunctionOperator(FunctionOperatorType.StartsWith, new CriteriaOperator[] { new OperandProperty(filterCriteriaOperator.VariableName), filterCriteriaOperator.Value != null ? filterCriteriaOperator.Value.ToString() : null });
                    case "EndsWith": return new FunctionOperator(FunctionOperatorType.EndsWith, new CriteriaOperator[] { new OperandProperty(filterCriteriaOperator.VariableName), filterCriteriaOperator.Value != null ? filterCriteriaOperator.Value.ToString() : null });
                    // The Outlook interval functions take only the property, and Value is ignored.
                    case "IsOutlookIntervalBeyondThisYear": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalBeyondThisYear, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsOutlookIntervalLaterThisYear": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalLaterThisYear, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsOutlookIntervalLaterThisMonth": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalLaterThisMonth, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsOutlookIntervalNextWeek": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalNextWeek, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsOutlookIntervalLaterThisWeek": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalLaterThisWeek, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsOutlookIntervalTomorrow": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalTomorrow, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsOutlookIntervalToday": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalToday, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsOutlookIntervalYesterday": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalYesterday, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsOutlookIntervalEarlierThisWeek": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalEarlierThisWeek, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsOutlookIntervalLastWeek": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalLastWeek, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsOutlookIntervalEarlierThisMonth": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalEarlierThisMonth, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsOutlookIntervalEarlierThisYear": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalEarlierThisYear, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsOutlookIntervalPriorThisYear": return new FunctionOperator(FunctionOperatorType.IsOutlookIntervalPriorThisYear, new OperandProperty(filterCriteriaOperator.VariableName));
                    // IsNull is built as a unary operator on the property, the same shape the
                    // OperandProperty overload reads back.
                    case "IsNull": return new UnaryOperator(UnaryOperatorType.IsNull, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "Contains": return new FunctionOperator(FunctionOperatorType.Contains, new CriteriaOperator[] { new OperandProperty(filterCriteriaOperator.VariableName), filterCriteriaOperator.Value != null ? filterCriteriaOperator.Value.ToString() : null });
                    case "Like": return new BinaryOperator(filterCriteriaOperator.VariableName, filterCriteriaOperator.Value, BinaryOperatorType.Like);
                    case "IsBetween": return new BetweenOperator(filterCriteriaOperator.VariableName, filterCriteriaOperator.Value, filterCriteriaOperator.LeftValue);
                    case "IsNullOrEmpty": return new FunctionOperator(FunctionOperatorType.IsNullOrEmpty, new OperandProperty(filterCriteriaOperator.VariableName));
                    case "IsAnyOf":
                        {
                            var valueList = IsAnyOfListHandler(filterCriteriaOperator.ValueList);
                            return new InOperator(new OperandProperty(filterCriteriaOperator.VariableName), valueList);
                        }
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Wraps each stored value in an OperandValue for an InOperator, so [1, 2] becomes two
        /// OperandValue operands. A null or empty list gives an empty list, and the InOperator is
        /// then built with no values.
        /// </summary>
        private List<CriteriaOperator> IsAnyOfListHandler(List<object> filterList)
        {
            List<CriteriaOperator> criteriaOperatorList = new List<CriteriaOperator>();
            // The type pattern also serves as the null check.
            if (filterList is List<object> list && list.Count > 0)
            {
                foreach (var item in list)
                {
                    criteriaOperatorList.Add(new OperandValue(item));
                }
            }
            return criteriaOperatorList;
        }
    }
}
