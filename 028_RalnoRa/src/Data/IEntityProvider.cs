/*
 * Generic contract for deleting, filling, fetching, listing and saving entities of type T.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public interface IEntityProvider<T>
    {
        bool Delete(T Entity);
        void Fill(T Entity);
        T Get(string id);
        List<T> GetAll();
        bool Save(T Entity, bool isNew);
    }
}
