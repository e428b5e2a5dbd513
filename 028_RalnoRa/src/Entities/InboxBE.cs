using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Inbox message entity. Change detection compares against the hash code captured at
    /// construction.
    /// </summary>
    public class InboxBE
    {
        /// <summary>
        /// Set once in the constructor and never updated, so HasChanges compares against the object
        /// as first built.
        /// </summary>
        private int _initialHashCode;

        private int id;

        private int _sender;
        private int _userId;
        private string _receiver;
        private DateTime _creationDate;
        private InboxMessagePriority _priority;

        private InboxMessageStatus _messageStatus;

        private InboxMessageType _messageType;
        private string _message;

        /// <summary>
        /// A message is unread until its receiver reads it: a message just sent is unread
        /// (Unread and InboxMessageStatus_Sent are the POS's names of UnReaded).
        /// </summary>
        public enum InboxMessageStatus
        {
            UnReaded = 0,
            Readed = 1,
            Unread = UnReaded,
            InboxMessageStatus_Sent = UnReaded
        }

        /// <summary>The POS names the three levels High, Default and Low (or InboxMessagePriority_High, _Normal, _Low).</summary>
        public enum InboxMessagePriority
        {
            Critical = 1,
            Warning = 2,
            Info = 3,
            High = Critical,
            Default = Warning,
            Low = Info,
            InboxMessagePriority_High = Critical,
            InboxMessagePriority_Normal = Warning,
            InboxMessagePriority_Low = Info
        }

        /// <summary>
        /// Who a message goes to: a terminal (news), a user (a message), a customer; XDOrders
        /// messages are for the waiters' handhelds, UpdateNeeded ones tell them an item changed.
        /// </summary>
        public enum InboxMessageType
        {
            Terminal = 0,
            User = 1,
            Client = 2,
            MessageText = Terminal,
            XDOrders = 3,
            UpdateNeeded = 4,
            InboxMessageType_News = Terminal,
            InboxMessageType_Message = User
        }

        public InboxBE()
        {
            // GetHashCode is not overridden in this class, so it is the reference-based default
            // and does not change when properties are set.
            _initialHashCode = this.GetHashCode();
            // New messages are stamped with local time at creation; loaded rows overwrite it
            // through the setter.
            CreationDate = DateTime.Now;
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public int Sender
        {
            get { return _sender; }
            set { _sender = value; }
        }

        public string Receiver
        {
            get { return _receiver; }
            set { _receiver = value; }
        }

        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        public InboxMessagePriority Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        public InboxMessageStatus MessageStatus
        {
            get { return _messageStatus; }
            set { _messageStatus = value; }
        }

        public InboxMessageType MessageType
        {
            get { return _messageType; }
            set { _messageType = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

         /// <summary>
         /// Shallow copy: the clone keeps the original's _initialHashCode, but its own reference
         /// hash differs, so HasChanges on a clone returns true.
         /// </summary>
         public InboxBE Clone()
         {
             return (InboxBE)MemberwiseClone();
         }

         /// <summary>
         /// With the default GetHashCode, setting properties does not change the result; only
         /// comparing a clone against its copied code does.
         /// </summary>
         public bool HasChanges()
         {
             if (_initialHashCode != GetHashCode())
                 return true;
             return false;
         }
    }
}
