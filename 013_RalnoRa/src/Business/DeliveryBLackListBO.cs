/*
 * Passes DeliveryBlackListBE entities to the Db data layer through a lazily created shared
 * instance, and reads the highest id with a direct query.
 */
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class DeliveryBlackListBO
    {
        private static DeliveryBlackListBO _instance;

        public DeliveryBlackListBO()
        {
        }

        public static DeliveryBlackListBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DeliveryBlackListBO();
            }
            return _instance;
        }

        #region DATABASE FUNCTIONS

        public int DbInsert(DeliveryBlackListBE entity)
        {
            return Db.DeliveryBlackListInsert(entity);
        }

        public int DbUpdate(DeliveryBlackListBE entity)
        {
            return Db.DeliveryBlackListUpdate(entity);
        }

        public int DbDelete(DeliveryBlackListBE entity)
        {
            return Db.DeliveryBlackListDelete(entity);
        }

        /// <summary>
        /// The phone number is passed unchanged to Db.DeliveryBlackListSelectAll, and its list is
        /// returned as is.
        /// </summary>
        public List<DeliveryBlackListBE> DeliveryBlackListSelectAll(string phoneNumber)
        {
            return Db.DeliveryBlackListSelectAll(phoneNumber);
        }

        /// <summary>
        /// Returns max(id) of DeliveryBlackList, or 0 for an empty table or when no row is
        /// returned; exceptions from the query reach the caller.
        /// </summary>
        public int GetLastId()
        {
            var ret = Db.CurrentDatabase.GetDataRow("select ifnull(max(id),0) from DeliveryBlackList;");

            if (ret != null)
                return System.Convert.ToInt32(ret[0].ToString());

            return 0;
        }

        #endregion
    }
}
