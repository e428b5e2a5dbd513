/*
 * Full is 0, the default, followed by Partial and None, so None is not the default.
 */
namespace RalnoRa.Utils
{
	public enum EntityAccessResult
	{
		Full,
		Partial,
		None
	}
}
