using System;
using RalnoRa.Entities;
using System.Data;
using System.Collections.Generic;

namespace AlriMex
{
    /// <summary>
    /// Reads and deletes rows of the Inbox table for a receiver.
    /// </summary>
    public class InboxBO
    {
        // Singleton
        private static InboxBO _instance;
        private InboxBE _inbox;
        private Database _dataBase;

        /// <summary>
        /// Get this class from main controller
        /// </summary>
        /// <returns>
        /// A <see cref="InboxBO"/>
        /// </returns>
        public static InboxBO GetInstance(Database dataBase)
        {
            if (_instance == null)
            {
                _instance = new InboxBO(dataBase);
            }
            return _instance;
        }

        public InboxBE Inbox
        {
            get { return _inbox; }
            set { _inbox = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public InboxBO(Database dataBase)
        {
            _dataBase = dataBase;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataBase">
        /// A <see cref="Database"/>
        /// </param>
        /// <param name="inbox">
        /// A <see cref="InboxBE"/>
        /// </param>
        public InboxBO(Database dataBase, InboxBE inbox)
        {
            _dataBase = dataBase;
            _inbox = inbox;
        }

        /// <summary>
        /// Method to delete an Inbox object
        /// </summary>
        public int DbDelete(InboxBE inbox)
        {
            int result = 0;
            string qry = "delete from Inbox Where Id = <<ID>>;";

            _dataBase.OpenConnection();
            // Replacing query tags for object values
            qry = qry.Replace("<<ID>>", inbox.Id.ToString());

            // Returns the affected row count, 0 when no message had that Id.
            result = _dataBase.ExecuteCommand(qry);
            _dataBase.CloseConnection();

            return result;
        }

        /// <summary>
        /// Method that returns a list of InboxBE objecto of a receiver and
        /// type of message
        /// </summary>
        /// <param name="receiver">
        /// A receiver number
        /// </param>
        /// <param name="messageType">
        /// A message type
        /// </param>
        /// <returns>
        /// A list of InboxBE objects
        /// </returns>
        public List<InboxBE> InboxSelectMessages(string receiver,
                                                 InboxBE.InboxMessageType messageType)
        {
            // A list of messages that will be returned
            var result = new List<InboxBE>();

            string qry = "select Id, Sender, UserId, Receiver, " +
                "CreationDate, Priority, MessageStatus, " +
                "MessageType, Message from Inbox where " +
                "Receiver = '<<RECEIVER>>' and " +
                "MessageType = <<MESSAGETYPE>> " +
                "order by Priority, CreationDate";

            // Replacing query tags for parameter
            qry = qry.Replace("<<RECEIVER>>", (receiver ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''"));
            // The enum's integer value is inlined, matching the numeric MessageType column.
            qry = qry.Replace("<<MESSAGETYPE>>", ((int) messageType).ToString());

            try
            {
                _dataBase.OpenConnection();

                DataTable resultData = _dataBase.GetDataTable(qry);

                _dataBase.CloseConnection();

                // A null DataTable gives an empty list, not null.
                if (resultData != null)
                {
                    for (int i = 0; i < resultData.Rows.Count; i++)
                    {
                        DataRow data = resultData.Rows[i];

                        InboxBE inboxObject = new InboxBE();

                        // Mandatory fields
                        inboxObject.Id = Convert.ToInt32(data["Id"].ToString());

                        // Optional Fields
                        if (!data.IsNull("Sender"))
                            inboxObject.Sender =
                                Convert.ToInt32(data["Sender"].ToString());
                        if (!data.IsNull("UserId"))
                            inboxObject.UserId =
                                Convert.ToInt32(data["UserId"].ToString());

                        if (!data.IsNull("Receiver"))
                            inboxObject.Receiver = data["Receiver"].ToString();

                        // The date goes through ToString and back, so parsing depends on the
                        // current culture.
                        if (!data.IsNull("CreationDate"))
                            inboxObject.CreationDate =
                                Convert.ToDateTime(data["CreationDate"].ToString());

                        // Integer columns are cast to the enums without range checks, so unknown
                        // values pass through.
                        if (!data.IsNull("Priority"))
                            inboxObject.Priority =
                                (InboxBE.InboxMessagePriority)
                                Convert.ToInt32(data["Priority"].ToString());

                        if (!data.IsNull("MessageStatus"))
                            inboxObject.MessageStatus =
                                (InboxBE.InboxMessageStatus)
                                Convert.ToInt32(data["MessageStatus"].ToString());

                        if (!data.IsNull("MessageType"))
                            inboxObject.MessageType =
                                (InboxBE.InboxMessageType)
                                Convert.ToInt32(data["MessageType"].ToString());

                        if (!data.IsNull("Message"))
                            inboxObject.Message = data["Message"].ToString();

                        result.Add(inboxObject);
                    }
                }
                return result;
            }
            catch (Exception)
            {
                // Null means the query or a row conversion failed, distinct from an empty list
                // meaning no messages.
                return null;
            }
        }

        /// <summary>
        /// Verify if a receiver has any message and returns the list in inboxMessageList
        /// </summary>
        /// <param name="receiver">
        /// A <see cref="System.String"/>
        /// </param>
        /// <param name="inboxMessageList">
        /// The list of messages found
        /// </param>
        /// <returns>
        /// True if have any message or False if don't have
        /// </returns>
		public bool CheckMessages(string receiver,
										 InboxBE.InboxMessageType messageType,
										 out List<InboxBE> inboxMessageList)
        {
            // Both a failed query (null) and no rows give false; the out list may still be null.
            inboxMessageList = InboxSelectMessages(receiver,messageType);

            if (inboxMessageList != null && inboxMessageList.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
