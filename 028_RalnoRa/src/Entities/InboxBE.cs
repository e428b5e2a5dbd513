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

        public enum InboxMessageStatus
        {
            UnReaded = 0,
            Readed = 1
        }

        public enum InboxMessagePriority
        {
            Critical = 1,
            Warning = 2,
            Info = 3
        }

        public enum InboxMessageType
        {
            Terminal = 0,
            User = 1,
            Client = 2,
            MessageText = Terminal,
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
