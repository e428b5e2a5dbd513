/*
 * Broker configuration; it exposes only whether the broker is active.
 */
namespace RalnoRa.Business
{
	public interface IFeapConfig
	{
		bool Active { get; }
	}
}
