/*
 * Exports the given visible data using the given path.
 */
using System.Collections;
namespace RalnoRa.Framework
{
    public interface IGContacts
	{
		void Export (string path, IList VisibleData);
	}
}
