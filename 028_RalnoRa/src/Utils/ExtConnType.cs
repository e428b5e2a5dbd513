using System.Resources;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Values start at 1, so 0 matches no member.
	/// </summary>
	public enum ExtConnType
	{
		MySQL = 1, SQLServer = 2, Access = 3
	}
}
