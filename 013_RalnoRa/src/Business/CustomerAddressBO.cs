/*
 * Forwards customer-address insert, update, delete and select to Db through a lazily created
 * shared instance, replaces a null list result with an empty one, and adds a max-id query and a
 * postal-code lookup.
 */
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class CustomerAddressBO
    {
        private static CustomerAddressBO _instance;

        public CustomerAddressBO()
        {

        }

        public static CustomerAddressBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CustomerAddressBO();
            }
            return _instance;
        }

        #region Db

        public int DbInsert(CustomerAddressBE entity)
        {
            return Db.CustomerAddressInsert(entity);
        }

        public int DbUpdate(CustomerAddressBE entity)
        {
            return Db.CustomerAddressUpdate(entity);
        }

        public int DbDelete(CustomerAddressBE entity)
        {
            return Db.CustomerAddressDelete(entity);
        }

        public CustomerAddressBE DbSelect(int entityId)
        {
            return Db.CustomerAddressSelect(entityId);
        }

        /// <summary>
        /// The WHERE text is passed to the data layer as given, empty by default; a null result
        /// becomes an empty list, so callers never receive null here.
        /// </summary>
        public List<CustomerAddressBE> DbSelectAll(string WHERE = "")
        {
            var ret = Db.CustomerAddressSelectAll(WHERE);

            if (ret == null)
                return new List<CustomerAddressBE>();
            
            return ret;
        }

        /// <summary>
        /// Returns the largest id in CustomerAddress, or 0 when the table is empty (IFNULL) or no
        /// row comes back; exceptions from the query are not caught.
        /// </summary>
        public int GetLastId()
        {
            var ret = Db.CurrentDatabase.GetDataRow("select ifnull(max(id),0) from CustomerAddress;");

            if (ret != null)
                return System.Convert.ToInt32(ret[0].ToString());

            return 0;
        }
        #endregion

        /// <summary>
        /// Fills tipo, logradouro, bairro and cidade through the ref parameters for the given CEP
        /// and returns the int produced by Db.FindByCep.
        /// </summary>
        public int FindByCep(int CEP, ref string tipo, ref string logradouro, ref string bairro, ref string cidade)
        {
            return Db.FindByCep(CEP, ref tipo, ref logradouro, ref bairro, ref cidade);
        }
    }
}
