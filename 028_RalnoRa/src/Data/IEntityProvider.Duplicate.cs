/*
 * Generic store for entity T: get by key, list all, delete, save with an isNew flag, and fill.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public interface IEntityProvider<T>
    {
        T Get(string KeyId);

        List<T> GetAll();

        bool Delete(T Entity);

        bool Save(T Entity, bool isNew);

        void Fill(T Entity);
    }
}
