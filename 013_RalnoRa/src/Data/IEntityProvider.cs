/*
 * Declares synchronous keyed entity access: get one or all, delete, and save with an explicit
 * is-new flag.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public interface IEntityProvider<TEntity, in TPrimaryKey>
    {
        TEntity Get(TPrimaryKey primaryKey);

        List<TEntity> GetAll();

        bool Delete(TEntity entity);

        bool Save(TEntity entity, bool isNew);
    }
}
