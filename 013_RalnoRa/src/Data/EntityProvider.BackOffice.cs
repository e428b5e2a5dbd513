using System;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class EntityProvider
    {
        /// <summary>Writes the entity's loyalty (Qero) subscription.</summary>
        public void UpdateQeroSubscriberEntity(Entity entity)
        {
            _currentDb.ExecuteCommand("UPDATE Entities SET QeroSubscriber = @p_subscriber, QeroSubscriptionDate = @p_date WHERE KeyId = @p_keyId",
                _currentDb.CreateParameter("@p_subscriber", entity.QeroSubscriber),
                _currentDb.CreateParameter("@p_date", entity.QeroSubscriptionDate == DateTime.MinValue ? (object)DBNull.Value : entity.QeroSubscriptionDate),
                _currentDb.CreateParameter("@p_keyId", entity.KeyId));
        }

        /// <summary>
        /// The highest number among the codes of the entity type's numbering: the codes that start
        /// with its prefix (without one, those at least its padding long that are numbers); 0 if none.
        /// </summary>
        public int GetEntityKeyIdForEntityType(EntityTypes entityType)
        {
            string prefix = entityType.Prefix ?? string.Empty;
            DataTable table = _currentDb.GetDataTable("SELECT KeyId FROM Entities WHERE KeyId LIKE @p_prefix",
                _currentDb.CreateParameter("@p_prefix", prefix.Trim() + "%"));
            int last = 0;
            foreach (DataRow row in table.Rows)
            {
                string keyId = row["KeyId"].ToString();
                string number = string.IsNullOrWhiteSpace(prefix) ? (keyId.Length >= entityType.Padding ? keyId : null) : keyId.Substring(prefix.Trim().Length);
                if (number != null && int.TryParse(number, out int value) && value > last)
                    last = value;
            }
            return last;
        }

        /// <summary>Gives the members of the group its payment, price line, credit and discount values.</summary>
        public bool UpdateCustomerByEntityGroup(EntityGroups group)
        {
            _currentDb.ExecuteCommand("UPDATE Entities SET DefaultPaymentMode = @p_paymentMode, DefaultPaymentType = @p_paymentType, PriceLine = @p_priceLine, AlertCredit = @p_alertCredit, LimitCreditType = @p_limitCreditType, LimitCredit = @p_limitCredit, LimitDays = @p_limitDays, Discount = @p_discount WHERE EntityGroupId = @p_id",
                _currentDb.CreateParameter("@p_paymentMode", group.DefaultPaymentMode),
                _currentDb.CreateParameter("@p_paymentType", group.DefaultPaymentType),
                _currentDb.CreateParameter("@p_priceLine", group.PriceLine),
                _currentDb.CreateParameter("@p_alertCredit", group.AlertCredit),
                _currentDb.CreateParameter("@p_limitCreditType", (int)group.LimitCreditType),
                _currentDb.CreateParameter("@p_limitCredit", group.LimitCredit),
                _currentDb.CreateParameter("@p_limitDays", group.LimitDays),
                _currentDb.CreateParameter("@p_discount", group.Discount),
                _currentDb.CreateParameter("@p_id", group.Id));
            return true;
        }
    }
}
