namespace RalnoRa.GC.Widgets
{
	/// <summary>
	/// Configuration of a cloud widget
	/// </summary>
	public interface IWidgetConfiguration
	{
		/// <summary>
		/// Indicates if this widget support configuration
		/// </summary>
		bool SupportsConfig { get; set; }
		
		/// <summary>
		/// Indicates if this widget support Refreshing
		/// </summary>
		bool SupportsRefresh { get; set; }
		
		/// <summary>
		/// Indicates if this widget supports label "showing"
		/// </summary>
		bool ShowLabel { get; set; }
	}
}
