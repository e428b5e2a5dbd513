using System;
using System.Text;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A terminal's reply to an EntityCheckMessage: Status is true when the entity is being edited
    /// there. MessageIdentifier names the check it answers.
    /// </summary>
    public class EntityCheckResponseMessage : INetworkMessageResponse
    {
        public static class Grammar
        {
            public const string MESSAGE_IDENTIFIER = "MESSAGEIDENTIFIER";
            public const string STATUS = "STATUS";
            public const string SERVER_IDENTIFIER = "SERVERIDENTIFIER";
        }

        private string _messageString;

        public Guid MessageIdentifier { get; set; }

        public ServerIdentifier ServerIdentity { get; set; }

        public bool Status { get; set; }

        public string ToMessageString()
        {
            return _messageString;
        }

        /// <summary>
        /// The identity sent is always this terminal's own.
        /// </summary>
        public DeliverableMessage MakeDeliverable()
        {
            ServerIdentity = NetworkSyncUtils.MakeSelfIdentifier();
            string identity = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ServerIdentity)));

            _messageString = Grammar.MESSAGE_IDENTIFIER + "[EQ]" + MessageIdentifier +
                             "[NP]" + Grammar.STATUS + "[EQ]" + Status +
                             "[NP]" + Grammar.SERVER_IDENTIFIER + "[EQ]" + identity;

            DeliverableMessage message = new DeliverableMessage();
            message.AddMessage(typeof(EntityCheckResponseMessage), this);
            return message;
        }

        /// <summary>
        /// A message without a valid identifier gives an empty response (Guid.Empty).
        /// </summary>
        public INetworkMessage ParseMessage(string messageToParse)
        {
            EntityCheckResponseMessage response = new EntityCheckResponseMessage();
            string[] parameters = NetworkMessageUtils.GetMessageParameters(messageToParse);
            if (parameters == null)
                return response;

            foreach (string parameter in parameters)
            {
                string[] keyValue;
                try
                {
                    keyValue = NetworkMessageUtils.GetMessageKeyValue(parameter);
                }
                catch (Exception)
                {
                    continue;
                }
                if (keyValue == null || keyValue.Length <= 1)
                    continue;

                try
                {
                    switch (keyValue[0])
                    {
                        case Grammar.MESSAGE_IDENTIFIER:
                            response.MessageIdentifier = Guid.Parse(keyValue[1]);
                            break;
                        case Grammar.STATUS:
                            response.Status = bool.Parse(keyValue[1]);
                            break;
                        case Grammar.SERVER_IDENTIFIER:
                            response.ServerIdentity = JsonConvert.DeserializeObject<ServerIdentifier>(Encoding.UTF8.GetString(Convert.FromBase64String(keyValue[1])));
                            break;
                    }
                }
                catch (Exception)
                {
                    return new EntityCheckResponseMessage();
                }
            }
            return response;
        }

        public static EntityCheckResponseMessage Parse(string networkMessage)
        {
            return (EntityCheckResponseMessage)new EntityCheckResponseMessage().ParseMessage(networkMessage);
        }

        public void DoWork(object sender)
        {
            NetworkMessageWatchList.ProcessResponse(this);
        }
    }
}
