using System.ComponentModel;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Specifies the possible types for a tab.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Types of tabs:
	///	<list type="bullet">
	///		<item>Listing (welcome page)</item> 
	///	    <item>Report (Ex.: Document receipt)</item>
	///		<item>Entity editor (Ex.: Item)</item>
	///	</list>
	/// </para>
	/// <para>
	/// The tab types control the behavior regarding some of the functionalities available and other aspects of the interface.
	/// </para>
	/// <para>Specifies the possible types for a tab</para>
	/// </remarks>
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum WindowTypes
	{
		/// <summary>
		/// Specifies a tab type that is invalid.
		/// </summary>
		None = -1,
		/// <summary>
		/// Specifies that tab is a Listing.
		/// </summary>
		[EnumDisplayName(31462)]
		Listing = 0,
		/// <summary>
		/// Specifies that tab is a Report.
		/// </summary>
		[EnumDisplayName(31463)]
		Report = 1,
		/// <summary>
		/// Specifies that tab is an Entity.
		/// </summary>
		[EnumDisplayName(31464)]
		Entity = 2,
		/// <summary>
		/// Specifies that tab is a Customer
		/// </summary>
		CRM = 3,
		/// <summary>
		/// Specifies that tab is a Document Sale
		/// </summary>
		[EnumDisplayName(31618)]
		Sale = 4,
		/// <summary>
		/// Specifies that tab is a Receipt
		/// </summary>
		[EnumDisplayName(31627)]
		Receipt = 5,
		/// <summary>
		/// Specifies the main window (its commands' shortcuts, e.g. the filters of the bulk screens).
		/// </summary>
		MainWindow = 6
	}
}
