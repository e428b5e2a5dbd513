using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.BusinessAccountFlow.Utils
{
    public static class BusinessAccountBlindCloseExtension
    {
        /// <summary>
        /// Whether the cashier is closed blind (its BlindCloseConfig, kept per account under the
        /// account's id, is active): the user declares what it holds without being shown what it
        /// should hold.
        /// </summary>
        public static bool HasBlindConfigActive(this BusinessAccount account, DbUniversal context = null)
        {
            if (account == null)
            {
                return false;
            }

            var config = new BlindCloseConfig { SecondaryId = account.Id.ToString() };
            return new ConfigProvider(context ?? Db.CurrentDatabase).Get(config) && config.Active;
        }
    }
}
