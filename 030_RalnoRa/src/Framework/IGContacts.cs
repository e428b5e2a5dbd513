/*
 * Exports the given visible data list to the given path.
 */
using System.Collections;
namespace RalnoRa.Framework
{
    public interface IGContacts
    {
         void Export(string path, IList VisibleData);
    }
}
