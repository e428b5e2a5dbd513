/*
 * Passes inbox work straight to the Db inbox methods: insert, update, delete, select by id, and
 * select by receiver and message type. CheckMessages builds on that last query to answer whether
 * anything is waiting, and hands the list back as well. GetInstance gives one shared object, and
 * the Inbox property can hold a message for a caller, though none of the database methods read it.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class InboxBO
    {
        /// <summary>
        /// Built on the first GetInstance call and reused after that.
        /// </summary>
        private static InboxBO _instance;
        private InboxBE _inbox;

        public InboxBO() { }
        public InboxBO(InboxBE inbox) 
        {
            _inbox = inbox;
        }

        public static InboxBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new InboxBO();
            }
            return _instance;
        }

        public InboxBE Inbox
        {
            get { return _inbox;  }
            set { _inbox = value;  }
        }

        public int DbInsert(InboxBE inbox)
        {
            return Db.InboxInsert(inbox);
        }
        public int DbUpdate(InboxBE inbox)
        {
            return Db.InboxUpdate(inbox);
        }
        public int DbDelete(InboxBE inbox)
        {
            return Db.InboxDelete(inbox);
        }
        public InboxBE DbSelect(int inboxId)
        {
            return Db.InboxSelect(inboxId);
        }
        public List<InboxBE> DbSelectMessages(string receiver, InboxBE.InboxMessageType messageType)
        {
            return Db.InboxSelectMessages(receiver, messageType);
        }
        /// <summary>
        /// Returns true only when the query gives a non-null list with at least one entry. The list
        /// is passed out in every case, so when the result is false it may be null or empty, and
        /// callers must check it before use.
        /// </summary>
        public bool CheckMessages(string receiver, InboxBE.InboxMessageType messageType, out List<InboxBE> inboxMessageList)
        {
            inboxMessageList = DbSelectMessages(receiver, messageType);
            if (inboxMessageList != null && inboxMessageList.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
