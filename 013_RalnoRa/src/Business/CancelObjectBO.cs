/*
 * Exposes two Db.CurrentDatabase operations through a lazily created shared instance: listing
 * CancelObjectBE entries filtered by terminal, user and table, and cancelling a payment into a
 * destination table, optionally a temporary one.
 */
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class CancelObjectBO
    {
         private static CancelObjectBO _instance;

        public static CancelObjectBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CancelObjectBO();
            }
            return _instance;
        }

        public CancelObjectBO()
        {

        }

        public List<CancelObjectBE> GetList(bool terminalOnly, bool userOnly, int table)
        {
            return Db.CurrentDatabase.GetCancelObjectsList(terminalOnly, userOnly, table);
        }

        public void CancelPayment(CancelObjectBE cancelObject, int destinationTable, bool sendToTempTable)
        {
            Db.CurrentDatabase.CancelPayment(cancelObject, destinationTable,sendToTempTable);
        }
    }
}
