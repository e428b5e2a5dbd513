/*
 * Product identifiers numbered from 1, so 0 matches no member.
 */
namespace RalnoRa.Business
{
	public enum XDProduct
	{
		XRest40 = 1,
		XDGC40 = 2,
		XDWebAPI = 3,
		ao3Pdv = 4,
		ao3Backoffice = 5,
		XRest = 6,
		XDGC = 7
	}
}
