namespace RalnoRa.Utils
{
	/// <summary>
	/// Kinds of user-defined asset. Values are implicit, so inserting a member renumbers the ones
	/// after it.
	/// </summary>
	public enum AssetsType
	{
		Filter,
		View,
		ExtraTable,
		ExtraField,
		ExtraTableDynamicReport,
		DynamicReport,
		DynamicChart,
		FreeTables,
		/// <summary>Filters of the document lists of the bulk screens (converter, stock documents).</summary>
		AssetsDocStock
	}
	
}
