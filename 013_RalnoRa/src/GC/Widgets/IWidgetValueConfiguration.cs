using System.ComponentModel;

namespace RalnoRa.GC.Widgets
{
	/// <summary>
	/// Configuration of a cloud widget
	/// </summary>
	public interface IWidgetValueConfiguration
	{
		/// <summary>
		/// Unique name for the element
		/// </summary>
		string Name { get; set; }
		
		/// <summary>
		/// Display name for the element
		/// </summary>
		string DisplayName { get; set; }
		
		/// <summary>
		/// Text, number, date, boolean
		/// </summary>
		WidgetValueDataKind DataType { get; set; }
		
		/// <summary>
		/// Format to apply 
		/// </summary>
		string DataFormat { get; set; }
		
		/// <summary>
		/// Are we able to sort this information
		/// </summary>
		bool Sortable { get; set; }
		
		/// <summary>
		/// How this information is displayed
		/// </summary>
		WidgetValueDisplayKind DisplayType { get; set; }

		/// <summary>
		/// Indicates if it should display the row when there isn't
		/// any value to display, default: false
		/// </summary>
		bool ShowEmpty { get; set; }
		
		/// <summary>
		/// Link to use when the user clicks on this value.
		/// If provided it's considered supported.
		/// </summary>
		string Link { get; set; }
	}
}
