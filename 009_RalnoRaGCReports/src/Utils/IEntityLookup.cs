using System.Collections.Generic;

namespace RalnoRa.GC.Reports.Utils
{
    /// <summary>
    /// Finds entities of one type by key or through a search, for the lookup parameters of the reports (registered in
    /// Services.EntityLookupService by the program).
    /// </summary>
    public interface IEntityLookup<TEntity, TKey>
    {
        TEntity Find(string searchString, out TKey keyId, out string description);

        TEntity Find(object parent, string searchString, out TKey keyId, out string description);

        TEntity Find(object parent, List<TEntity> list, string searchString, out TKey keyId, out string description);

        string GetDescription(ref TKey keyId, out TEntity entity);

        void GetKeyAndDescription(TEntity value, out TKey keyId, out string description);
    }
}
