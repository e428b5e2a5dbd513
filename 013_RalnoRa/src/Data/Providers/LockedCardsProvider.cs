using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// The locked cards (table LockedCards) of one database context.
    /// </summary>
    public class LockedCardsProvider
    {
        private readonly DbUniversal _currentDb;

        public LockedCardsProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public LockedCardsProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        /// <summary>
        /// The lock of the card with this key, or null when the card is not locked.
        /// </summary>
        public LockedCardsBE VerifyCardIsLocked(string cardKeyId)
        {
            return _currentDb.LockedCardsSelect(cardKeyId);
        }
    }
}
