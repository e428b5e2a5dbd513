/*
 * Gives business access to inbox messages. Record operations and the message query forward to
 * static Db methods. CheckMessages turns that query into a yes/no answer and hands the list back
 * through an out parameter.
 */
namespace RalnoRa.Business
{
    using System.Collections.Generic;

    using RalnoRa.Data;
    using RalnoRa.Entities;

    public class InboxBO
    {
        private static InboxBO _instance;

        private InboxBE _inbox;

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
            get
            {
                return _inbox;
            }
            set
            {
                _inbox = value;
            }
        }

        public InboxBO()
        {
        }

        public InboxBO(InboxBE inbox)
        {
            this._inbox = inbox;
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

        /// <summary>
        /// The receiver and message type are passed to Db unchanged, and its list is returned as
        /// is.
        /// </summary>
        public List<InboxBE> DbSelectMessages(string receiver, InboxBE.InboxMessageType messageType)
        {
            return Db.InboxSelectMessages(receiver, messageType);
        }

        /// <summary>
        /// Returns true only when the query yields at least one message. On false the out list may
        /// be empty or null, so callers must test it before use.
        /// </summary>
        public bool CheckMessages(string receiver, InboxBE.InboxMessageType messageType, out List<InboxBE> inboxMessageList)
        {
            inboxMessageList = this.DbSelectMessages(receiver, messageType);

            if (inboxMessageList != null && inboxMessageList.Count > 0)
                return true;
            else
                return false;
        }
    }
}
