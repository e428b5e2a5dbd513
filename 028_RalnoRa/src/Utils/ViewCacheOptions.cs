namespace RalnoRa.Utils
{
	/// <summary>
	/// Specifies identifiers to indicate view's pages that are able to cache themselves and their UI.
	/// </summary>
	public enum ViewCacheOptions
	{
		/// <summary>
		///Specifies that none allow this view cache itself and its UI.
		/// </summary>
		AllowNone		= 0x00,
		/// <summary>
		/// Specifies that user listing page is able to cache itself and its UI.
		/// </summary>
		AllowList		= 0x01,
		/// <summary>
		/// Specifies that user view page is able to cache itself and its UI.
		/// </summary>
		AllowView		= 0x02,
		/// <summary>
		/// Specifies that user listing and view pages are able to cache themselves and their UI.
		/// </summary>
		AllowPreload	= 0x04,
		/// <summary>
		/// The view is opened once and kept (one instance of the screen for the whole session).
		/// </summary>
		AllowSingleInstance = 0x08,
		// The names the back office (RalnoRa.GC.Core) gives them.
		None = AllowNone,
		AllowEntityBrowser = AllowList,
		Preload = AllowPreload,
		Single = AllowSingleInstance,
		// The names the main window (022) asks with: a list or a detail screen kept when closed, an
		// entity list whose type allows it, a screen kept as the one instance of its type.
		ListView = AllowList,
		DetailView = AllowView,
		OnlyWhenTypeExplicitlyAllows = AllowList,
		OnlyWhenInstanceExplicitlyAllows = AllowSingleInstance,
		// The names a detail screen (the item view) and an entity list ask with on close and show.
		OnlyClosePreviousOpenedViews = AllowView,
		ClearSortingGroupingFilteringOnLoad = AllowList
	}
}
