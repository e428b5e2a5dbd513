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
		FreeTables
	}
	
}
