/*
 * Business object for locked cards. The CRUD calls, both select overloads and the two card-locking
 * operations forward to static Db methods. GetList instead runs its own query through
 * Db.CurrentDatabase and maps each LockedCards row into a LockedCardsBE by hand. GetInstance
 * lazily creates one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Entities;
using System.Data;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    /// <summary>
    /// Business Object for Locked Cards
    /// </summary>
    public class LockedCardsBO
    {
        #region "Members"

        private static LockedCardsBO _instance;

        private LockedCardsBE _lockedCard;
        #endregion

        #region "Constructors"

        public LockedCardsBO()
        {

        }

        public LockedCardsBO(LockedCardsBE lockedCard)
        {
            _lockedCard = lockedCard;
        }

        public static LockedCardsBO GetInstance()
        {
            if (LockedCardsBO._instance == null)
            {
                LockedCardsBO._instance = new LockedCardsBO();
            }
            return LockedCardsBO._instance;
        }
        #endregion

        #region "Properties"

        public LockedCardsBE LockedCards
        {
            get
            {
                return _lockedCard;
            }
            set
            {
                _lockedCard = value;
            }
        }
        #endregion

        #region "Methods"

        public int DbInsert(LockedCardsBE lockedCard)
        {
            return Db.LockedCardsInsert(lockedCard);
        }

        public int DbUpdate(LockedCardsBE lockedCard)
        {
            return Db.LockedCardsUpdate(lockedCard);
        }

        public int DbDelete(LockedCardsBE lockedCard)
        {
            return Db.LockedCardsDelete(lockedCard);
        }

        public LockedCardsBE DbSelect(int lockedCardId)
        {
            return Db.LockedCardsSelect(lockedCardId);
        }

        /// <summary>
        /// Same lookup as the int overload, but by the card's string KeyId instead of its numeric
        /// Id.
        /// </summary>
        public LockedCardsBE DbSelect(string lockedCardKeyId)
        {
            return Db.LockedCardsSelect(lockedCardKeyId);
        }
        public List<LockedCardsBE> GetList()
        {
            // ifnull turns a NULL Description into an empty string. The query aliases id and keyId
            // in lower case, and the reads below use "Id" and "KeyId". That still works because
            // DataTable column lookup falls back to a case-insensitive match.
            DataTable tbCards = Db.CurrentDatabase.GetDataTable("select id, keyId, ifnull(Description,'') as Description, LockedDate from LockedCards;");
            List<LockedCardsBE> lstCards = new List<LockedCardsBE>();

            // A null table gives an empty list, not null.
            if (tbCards != null)
            {
                for (int i = 0; i < tbCards.Rows.Count; i++)
                {
                    LockedCardsBE card = new LockedCardsBE();
                    // Id goes through ToString and Convert.ToInt32, so a NULL or non-numeric id
                    // throws a FormatException, which is not caught in this method.
                    card.Id = Convert.ToInt32(tbCards.Rows[i]["Id"].ToString());
                    card.KeyId = tbCards.Rows[i]["KeyId"].ToString();
                    card.Description = tbCards.Rows[i]["Description"].ToString();
                    DateTime tmp;
                    // A LockedDate that is NULL or does not parse gets the current time, so one
                    // bad date cannot fail the whole list. For example, an empty value fails
                    // TryParse, and that card appears locked at the moment GetList ran.
                    if (DateTime.TryParse(tbCards.Rows[i]["LockedDate"].ToString(), out tmp))
                        card.LockedDate = tmp;
                    else
                        card.LockedDate = DateTime.Now;
                    lstCards.Add(card);
                }
            }
            return lstCards;
        }


        // Cards Business functions
        public int LockOpenCards()
        {
            return Db.LockOpenCards();
        }
        /// <summary>
        /// Passes the description through unchanged and returns the Db layer's integer result.
        /// </summary>
        public int LockOpenCardsCustomers(string lockDescription)
        {
            return Db.LockOpenCardsCustomers(lockDescription);
        }
		#endregion
    }
}
