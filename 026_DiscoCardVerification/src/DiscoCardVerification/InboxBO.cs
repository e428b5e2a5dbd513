/*
 * Reads and deletes terminal inbox messages in the Inbox table through the shared controller's
 * Database. CheckMessages wraps InboxSelectMessages, which turns each row into an InboxBE ordered
 * by Priority and then CreationDate. The controller's polling timer calls DbDelete for each
 * message it shows.
 */
using System;
using System.Collections.Generic;
using DiscoCardVerification;
using System.Data;
using RalnoRa.Entities;

namespace DiscoCardVerification
{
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
            get { return _inbox; } 
            set { _inbox = value; }
        }

        public InboxBO()
        {
        }

        public InboxBO(InboxBE inbox)
        {
            this._inbox = inbox;
        }

        /// <summary>
        /// Deletes one row by its numeric Id, opening and closing the shared connection around the
        /// command, and returns the result of ExecuteCommand.
        /// </summary>
        public int DbDelete(InboxBE inbox)
        {
            string sqlText = "delete from Inbox Where Id = <<ID>>;";

            CardVerificator_Controller.GetInstance().Database.OpenConnection();

            sqlText = sqlText.Replace("<<ID>>", inbox.Id.ToString());

            var queryResult = CardVerificator_Controller.GetInstance().Database.ExecuteCommand(sqlText);

            CardVerificator_Controller.GetInstance().Database.CloseConnection();

            return queryResult;
        }

        public List<InboxBE> InboxSelectMessages(string receiver, InboxBE.InboxMessageType messageType)
        {
            var inboxList = new List<InboxBE>();
            

            // Receiver is inserted without quotes, so it only matches as a numeric value such as
            // the terminal id the controller passes. MessageType is inserted as the enum's integer
            // value.
            string sqlText = "select Id, Sender, UserId, Receiver, CreationDate, Priority, MessageStatus, MessageType, Message from Inbox where Receiver = <<RECEIVER>> and MessageType = <<MESSAGETYPE>> order by Priority, CreationDate";

            sqlText = sqlText.Replace("<<RECEIVER>>", receiver);
            sqlText = sqlText.Replace("<<MESSAGETYPE>>", ((int)messageType).ToString());

            // Any exception, including a conversion failure on a single row, discards the rows
            // read so far and returns null rather than a partial list.
            try
            {
                CardVerificator_Controller.GetInstance().Database.OpenConnection();

                var dt = CardVerificator_Controller.GetInstance().Database.GetDataTable(sqlText);

                CardVerificator_Controller.GetInstance().Database.CloseConnection();

                if (dt != null)
                {
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        InboxBE inObj = new InboxBE();

                        // Id must be present; every other column is copied only when not NULL,
                        // otherwise the InboxBE default stays.
                        inObj.Id = System.Convert.ToInt32(dr["Id"].ToString());

                        if (!dr.IsNull("Sender"))
                        {
                            inObj.Sender = System.Convert.ToInt32(dr["Sender"].ToString());
                        }

                        if (!dr.IsNull("UserId"))
                        {
                            inObj.UserId = System.Convert.ToInt32(dr["UserId"].ToString());
                        }

                        if (!dr.IsNull("Receiver"))
                        {
                            inObj.Receiver = dr["Receiver"].ToString();
                        }

                        if (!dr.IsNull("CreationDate"))
                        {
                            inObj.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
                        }

                        if (!dr.IsNull("Priority"))
                        {
                            inObj.Priority = (InboxBE.InboxMessagePriority) Convert.ToInt32(dr["Priority"].ToString());
                        }

                        if (!dr.IsNull("MessageStatus"))
                        {
                            inObj.MessageStatus = (InboxBE.InboxMessageStatus) Convert.ToInt32(dr["MessageStatus"].ToString());
                        }

                        if (!dr.IsNull("MessageType"))
                        {
                            inObj.MessageType = (InboxBE.InboxMessageType) Convert.ToInt32(dr["MessageType"].ToString());
                        }

                        if (!dr.IsNull("Message"))
                        {
                            inObj.Message = dr["Message"].ToString();
                        }

                        inboxList.Add(inObj);

                    }
                }
                return inboxList;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true only for a non-empty list. A failed query returns false with
        /// inboxMessageList null, and no messages returns false with an empty list.
        /// </summary>
        public bool CheckMessages(string receiver, InboxBE.InboxMessageType messageType, out List<InboxBE> inboxMessageList)
        {
            inboxMessageList = InboxSelectMessages(receiver, messageType);
            if (inboxMessageList != null && inboxMessageList.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
