using System;

namespace RalnoRa.Utils
{
	/// <summary>
	/// A conditional format for the grid column of a property: the rows (or the cells of FieldName)
	/// that meet Expression are drawn with the given colours (names of System.Windows.Media.Brushes),
	/// icon and weight.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public class ConditionFormatAttribute : Attribute
	{
		public ConditionFormatAttribute(string fieldName, string expression, string foreground)
		{
			FieldName = fieldName;
			Expression = expression;
			Foreground = foreground;
		}

		public string FieldName { get; set; }

		public string Expression { get; set; }

		public string Foreground { get; set; }

		public string Background { get; set; }

		public string Icon { get; set; }

		public bool IsBold { get; set; }

		public bool ApplyToRow { get; set; }
	}
}
