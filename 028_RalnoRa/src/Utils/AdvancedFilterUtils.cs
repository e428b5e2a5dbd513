using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalnoRa.Framework;

namespace RalnoRa.Utils
{
	/// <summary>
	/// The text of a filter as the user reads it (an advanced discount's Target): each condition
	/// names its column by caption, groups are joined by their operator and bracketed when nested.
	/// </summary>
	public static class AdvancedFilterUtils
	{
		public static string Process(this FilterCriteriaGroup group, IEnumerable<Column> columns)
		{
			var captions = (columns ?? Enumerable.Empty<Column>()).Where(c => !string.IsNullOrEmpty(c.FieldName))
				.GroupBy(c => c.FieldName).ToDictionary(g => g.Key, g => g.First().FieldCaption);
			return Text(group, captions, false);
		}

		private static string Text(FilterCriteria criteria, Dictionary<string, string> captions, bool nested)
		{
			if (criteria is FilterCriteriaGroup group)
			{
				var parts = (group.Criterias ?? new List<FilterCriteria>()).Select(c => Text(c, captions, true)).Where(t => t.Length > 0).ToList();
				if (parts.Count == 0)
					return string.Empty;
				string joined = string.Join(" " + (string.IsNullOrEmpty(group.LogicOperator) ? "And" : group.LogicOperator) + " ", parts);
				return nested && parts.Count > 1 ? "(" + joined + ")" : joined;
			}

			var op = criteria as FilterCriteriaOperator;
			if (op == null || string.IsNullOrEmpty(op.VariableName))
				return string.Empty;

			string caption;
			if (!captions.TryGetValue(op.VariableName, out caption) || string.IsNullOrEmpty(caption))
				caption = op.VariableName;
			string value = "'" + Convert.ToString(op.Value, CultureInfo.InvariantCulture) + "'";
			return string.IsNullOrEmpty(op.FunctionName)
				? caption + " " + op.Operation + " " + value
				: caption + "." + op.FunctionName + "(" + value + ")";
		}
	}
}
