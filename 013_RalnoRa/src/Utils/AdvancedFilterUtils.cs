using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalnoRa.Framework;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The text of an advanced discount's target filter (AdvancedDiscount.Target), as the lists
    /// show it: each condition with its column's caption, groups in brackets joined by their operator.
    /// </summary>
    public static class AdvancedFilterUtils
    {
        public static string Process(this FilterCriteriaGroup group, List<Column> columns)
        {
            return Text(group, columns ?? new List<Column>());
        }

        private static string Text(FilterCriteria criteria, List<Column> columns)
        {
            if (criteria is FilterCriteriaGroup group)
            {
                var parts = (group.Criterias ?? new List<FilterCriteria>()).Select(c => Text(c, columns)).Where(t => !string.IsNullOrEmpty(t)).ToList();
                if (parts.Count == 0)
                    return string.Empty;
                string text = string.Join(" " + (string.IsNullOrEmpty(group.LogicOperator) ? "And" : group.LogicOperator) + " ", parts);
                return parts.Count > 1 ? "(" + text + ")" : text;
            }

            var condition = criteria as FilterCriteriaOperator;
            if (condition == null || string.IsNullOrEmpty(condition.VariableName))
                return string.Empty;
            string caption = columns.FirstOrDefault(c => c.FieldName == condition.VariableName)?.FieldCaption ?? condition.VariableName;
            string value = System.Convert.ToString(condition.Value, CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(condition.FunctionName)
                ? caption + " " + condition.Operation + " " + value
                : caption + " " + condition.FunctionName + " " + value;
        }
    }
}
