/*
 * None is -1 and marked Browsable(false). Inhibited is an alias of None, and Mandatory is 2.
 */
using System.ComponentModel;
namespace RalnoRa.Utils
{
	
		public enum ExtraInfoRequestType
		{

		[EnumDisplayName (39551)]
		Document = 0,
		[EnumDisplayName (39550)]
		Detail = 1,

		[Browsable(false)]
		None = -1,
		Mandatory = 2,
		Inhibited = None
		}
}
