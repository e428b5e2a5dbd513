using System;
using System.Text;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Tells the other terminals to reload their in-memory list of one type (e.g. after the
    /// customers or the e-mail configurations changed).
    /// </summary>
    public class ReloadDataListMessage : INetworkMessage
    {
        private string _messageString;

        public ReloadDataListMessage()
        {
        }

        public ReloadDataListMessage(Type objectType)
        {
            ObjectType = objectType;
        }

        public Type ObjectType { get; set; }

        public static class Grammar
        {
            public const string RELOAD_DATALIST_IDENTIFIER = "RELOADDATALIST";
            public const string DATALIST_OBJECTTYPE_PARAMETER = "OBJECTTYPE";
        }

        public string ToMessageString()
        {
            return _messageString;
        }

        public DeliverableMessage MakeDeliverable()
        {
            DeliverableMessage msg = new DeliverableMessage();
            StringBuilder sb = new StringBuilder();
            NetworkMessageUtils.IdentifyMessage(sb, Grammar.RELOAD_DATALIST_IDENTIFIER);
            NetworkMessageUtils.AddMessageParameter(sb, Grammar.DATALIST_OBJECTTYPE_PARAMETER, ObjectType.ToString());
            _messageString = sb.ToString();
            msg.AddMessage(typeof(ReloadDataListMessage), this);
            return msg;
        }

        /// <summary>
        /// The type is looked up in this assembly; an unknown or missing type gives an empty message.
        /// </summary>
        public INetworkMessage ParseMessage(string messageToParse)
        {
            foreach (string parameter in NetworkMessageUtils.GetMessageParameters(messageToParse))
            {
                string[] keyValue;
                try
                {
                    keyValue = NetworkMessageUtils.GetMessageKeyValue(parameter);
                }
                catch (FormatException)
                {
                    continue;
                }
                if (keyValue[0] == Grammar.DATALIST_OBJECTTYPE_PARAMETER)
                {
                    return new ReloadDataListMessage(typeof(ReloadDataListMessage).Assembly.GetType(keyValue[1]));
                }
            }
            return new ReloadDataListMessage();
        }

        /// <summary>
        /// On the receiving terminal: the customers are read again, with their extra tables.
        /// </summary>
        public void DoWork(object sender)
        {
            if (ObjectType == typeof(Entity))
            {
                GlobalVars.LoadListEntities();
                GlobalVars.LoadExtraTablesDictionary();
            }
        }

        public static ReloadDataListMessage Parse(string messageToParse)
        {
            return (ReloadDataListMessage)new ReloadDataListMessage().ParseMessage(messageToParse);
        }
    }
}
