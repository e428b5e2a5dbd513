using RalnoRa.Data;

namespace RalnoRa.Framework
{
    public static partial class DataOperationsManager
    {
        /// <summary>
        /// Saves an entity through its provider and, when the save succeeds, tells the listeners
        /// registered for its type (create for a new entity, update otherwise). Returns the
        /// provider's result; listeners hear nothing of a failed save.
        /// </summary>
        public static bool Save<TEntity, TKey>(IEntityProvider<TEntity, TKey> provider, TEntity entity, bool isNew = false)
        {
            if (provider == null || entity == null)
                return false;

            bool saved = provider.Save(entity, isNew);
            if (saved)
            {
                if (isNew)
                    OnCreate(entity);
                else
                    OnUpdate(entity);
            }
            return saved;
        }

        /// <summary>Same as <see cref="Save{TEntity, TKey}"/> for providers keyed by text.</summary>
        public static bool Save<TEntity>(IEntityProvider<TEntity> provider, TEntity entity, bool isNew = false)
        {
            return Save<TEntity, string>(provider, entity, isNew);
        }

        /// <summary>Deletes an entity through its provider and, when it is gone, tells the delete listeners.</summary>
        public static bool Delete<TEntity, TKey>(IEntityProvider<TEntity, TKey> provider, TEntity entity)
        {
            if (provider == null || entity == null)
                return false;

            bool deleted = provider.Delete(entity);
            if (deleted)
                OnDelete(entity);
            return deleted;
        }
    }
}
