/*
 * Enumerates Dibal ticket control values: Start, Middle and End.
 */
namespace RalnoRa.Scales
{
	public enum DibalTicketControl
	{
		Start,
		Middle,
		End
	}
}
