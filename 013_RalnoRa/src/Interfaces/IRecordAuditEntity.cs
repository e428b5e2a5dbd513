/*
 * Lets an audited entity supply its own identifier as a string.
 */
namespace RalnoRa.Interfaces
{
	public interface IRecordAuditEntity
	{
		string GetEntityIdentifier();
	}
}
