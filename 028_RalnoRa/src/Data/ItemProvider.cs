/*
 * Binds the provider to either the shared current database or a supplied context, and serves
 * single-key lookups through the two-argument Get overload.
 */
using System.Data.Common;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class ItemProvider : IEntityProvider<ItemBE>
    {

        public ItemProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Lets a caller inject its own database context in place of the shared one.
        /// </summary>
        public ItemProvider(DbUniversal dbContext)
        {
            _currentDb = dbContext;
        }


        #region public Methods

        public ItemBE Get(string KeyId)
        {
            return Get(KeyId, false);
        }
        #endregion
    }
}
