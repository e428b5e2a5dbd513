/*
 * Saves, updates and deletes entities, and reads or reloads the list.
 */
using System.Collections;
namespace RalnoRa.Framework
{
	public interface InMemoryOperationProvider
	{
		void Save (object entity);
		void Update (object entity);
		void Delete (object entity);
		IEnumerable GetList ();
		void ReloadList ();
	}
}
