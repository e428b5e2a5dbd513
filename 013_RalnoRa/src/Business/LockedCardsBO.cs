/*
 * Gives business access to locked cards. Record operations and the two bulk lock actions forward
 * to static Db methods. GetList reads the LockedCards table directly and maps each row to a
 * LockedCardsBE. A single card can be selected either by its numeric Id or by its KeyId string.
 */
namespace RalnoRa.Business
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Utils;

    public class LockedCardsBO
    {
        private static LockedCardsBO _instance;
        private LockedCardsBE _lockedCard;

        public static LockedCardsBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new LockedCardsBO();
            }
            return _instance;
        }

        public LockedCardsBO()
        {
        }

        public LockedCardsBO(LockedCardsBE lockedCard)
        {
            this._lockedCard = lockedCard;
        }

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
        /// Looks a card up by its key string instead of its numeric Id; both overloads return Db's
        /// result.
        /// </summary>
        public LockedCardsBE DbSelect(string lockedCardKeyId)
        {
            return Db.LockedCardsSelect(lockedCardKeyId);
        }

        /// <summary>
        /// Nothing here catches exceptions, so a failing query or an unconvertible Id reaches the
        /// caller. A null table gives an empty list.
        /// </summary>
        public List<LockedCardsBE> GetList()
        {
            // ifnull makes a missing Description an empty string, so the unchecked ToString below
            // yields an empty string.
            DataTable lockedTable = Db.CurrentDatabase.GetDataTable("select id, keyId, ifnull(Description,'') as Description, LockedDate from LockedCards;");
            List<LockedCardsBE> returnList = new List<LockedCardsBE>();

            if (lockedTable != null)
            {
                LockedCardsBE auxCard;

                DateTime lockedDate;

                for (int i = 0; i < lockedTable.Rows.Count; i++)
                {
                    auxCard = new LockedCardsBE();

                    // Id and KeyId are read without DBNull checks. A null KeyId becomes an empty
                    // string, while a null Id makes Convert.ToInt32 throw on the empty text.
                    auxCard.Id = Convert.ToInt32(lockedTable.Rows[i]["Id"].ToString());
                    auxCard.KeyId = lockedTable.Rows[i]["KeyId"].ToString();
                    auxCard.Description = lockedTable.Rows[i]["Description"].ToString();

                    // A LockedDate that does not parse, including DBNull whose text is empty, is
                    // replaced by the current time, so every card in the list carries a date.
                    if (DateTime.TryParse(lockedTable.Rows[i]["LockedDate"].ToString(), out lockedDate))
                        auxCard.LockedDate = lockedDate;
                    else
                        auxCard.LockedDate = DateTime.Now;
                        
                    returnList.Add(auxCard);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Both lock operations return Db's int result as is. LockOpenCardsCustomers also passes
        /// its description to Db.
        /// </summary>
        public int LockOpenCards()
        { 
            return Db.LockOpenCards();
        }

        public int LockOpenCardsCustomers(string lockDescription)
        { 
            return Db.LockOpenCardsCustomers(lockDescription);
        }
    }
}
