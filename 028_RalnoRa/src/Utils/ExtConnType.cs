using System.Resources;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Values start at 1, so 0 matches no member.
	/// </summary>
	public enum ExtConnType
	{
		MySQL = 1, SQLServer = 2, Access = 3,
		/// <summary>A Microsip source, which the Sage importer (002) reads with queries of its own; no connection is made for it here.</summary>
		Microsip = 4
	}
}
