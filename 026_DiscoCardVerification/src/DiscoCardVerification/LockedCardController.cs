/*
 * Answers whether a card key is locked, using a list of locked cards cached on
 * CardVerificator_Controller. The cache is reloaded from the LockedCards table when a
 * terminal-specific marker file exists, and the file is then deleted so each marker triggers one
 * reload. It is also reloaded on every call when the database is MySQL. In all other cases the
 * list already cached is searched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using System.IO;
using System.Data;

namespace DiscoCardVerification
{
    public class LockedCardController
    {
        private PreferencesBE preferences;
        Database database;
        public LockedCardController(PreferencesBE preferences, Database database)
        {
            this.preferences = preferences;
            this.database = database;
        }

        public LockedCardsBE VerifyCardIsLocked(string cardKeyId)
        {
            #region Load from xd file
            var terminalId = preferences.TerminalId;
            // DbPath is concatenated directly with the terminal id, so terminal 3 gives DbPath +
            // "3_lockedcards.xd". DbPath must therefore end with its own separator.
            var xdFile = CardVerificator_Controller.GetInstance().DbPath + terminalId + "_lockedcards.xd";
            if (File.Exists(xdFile))
            {
                //*LOAD
                CardVerificator_Controller.GetInstance().GlobalBlockedCards = GetList();

                //*DELETE FILE
                try
                {
                    // Delete failures are ignored. The marker then stays, and the next
                    // verification reloads again.
                    File.Delete(xdFile);
                }
                catch (Exception)
                {
                }
            }
            else
 			if (database.GetType().Equals(typeof(MySQL)))
            {
                // With MySQL the table is queried on every verification. With other databases the
                // cache is refreshed only when a marker appears.
                CardVerificator_Controller.GetInstance().GlobalBlockedCards = GetList();
            }
            #endregion
            // Returns null for an unknown key, and throws InvalidOperationException if two cached
            // rows share the key.
            return (CardVerificator_Controller.GetInstance().GlobalBlockedCards.SingleOrDefault(a => a.KeyId == cardKeyId));
        }

        public List<LockedCardsBE> GetList()
        {
            database.OpenConnection();
            // ifnull turns a NULL description into an empty string.
            string query = "select id, keyId, ifnull(Description,'') as Description, LockedDate from LockedCards;";
            DataTable dataTable = database.GetDataTable(query);

            List<LockedCardsBE> listLockedCardsBE = new List<LockedCardsBE>();
            if (dataTable != null)
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    //insert
                    LockedCardsBE newLockedCardsBE = new LockedCardsBE();
                    // The DataTable looks up the "Id" column case-insensitively, so the lowercase
                    // alias matches. A non-numeric id throws here, and nothing in this method
                    // catches it.
                    newLockedCardsBE.Id = Convert.ToInt32(dataTable.Rows[i]["Id"].ToString());
                    newLockedCardsBE.KeyId = dataTable.Rows[i]["KeyId"].ToString();
                    newLockedCardsBE.Description = dataTable.Rows[i]["Description"].ToString();

                    DateTime lockedDate = DateTime.Now;
                    // A NULL or unparseable LockedDate falls back to the current time instead of
                    // failing the row.
                    if (DateTime.TryParse(dataTable.Rows[i]["LockedDate"].ToString(), out lockedDate))
                    {
                        newLockedCardsBE.LockedDate = lockedDate;
                    }
                    else
                    {
                        newLockedCardsBE.LockedDate = DateTime.Now;
                    }

                    listLockedCardsBE.Add(newLockedCardsBE);
                }
            }
            database.CloseConnection();
            return listLockedCardsBE;
        }
    }
}
