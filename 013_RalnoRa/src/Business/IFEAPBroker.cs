/*
 * Named broker with a config that creates a submission engine per database context.
 */
using RalnoRa.Data;

namespace RalnoRa.Business
{
	public interface IFEAPBroker
	{
		int Id { get; }

		string Name { get; }

		IFeapConfig Config { get; }

		IFEAPBrokerSubmissionEngine CreateNew(DbUniversal context);

		void ShowConfig();
	}
}
