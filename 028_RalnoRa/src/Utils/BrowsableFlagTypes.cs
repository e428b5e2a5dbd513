namespace RalnoRa.Utils
{
	/// <summary>
	/// Bit flags, without the Flags attribute. Combine them with |, e.g. InLists | InReports is 5.
	/// </summary>
	public enum BrowsableFlagTypes
	{
		
		 IgnoreNotBrowsable= 0,
		 InLists = 1,
		 InQuicksearches= 2,
		 InReports= 4,
		 InEditViews= 8,
		 ReadOnly= 16,
		 IgnoreInList= 32,
		 
		 InQuicksearchesNotDefault= 64,
		 DefaultNotVisible= 128,
		 DefaultNotVisibleInObject= 256
	}
}
