/*
 * Carries a list of objects of one element type as a text network message. MakeDeliverable turns
 * Object into a List of ObjectType and serializes it to camel-cased, indented JSON. It then
 * Base64-encodes the UTF-8 bytes, writes them with the type name and sync version into
 * _messageString, and wraps this message in a DeliverableMessage. ToMessageString returns null
 * until MakeDeliverable has run. Parse and ParseMessage reverse the encoding, resolving the
 * element type within this class's assembly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class PostDataListMessage : INetworkMessage
    {
        /// <summary>
        /// Assigned only by MakeDeliverable, so it is null until that method runs.
        /// </summary>
        private string _messageString;

        public PostDataListMessage()
        {
        }

        public PostDataListMessage(object obj, Type objectType)
            : this(obj, objectType, 0)
        {
        }

        public PostDataListMessage(object obj, Type objectType, int syncVersion)
        {
            this.Object = obj;
            this.ObjectType = objectType;
            this.SyncVersion = syncVersion;
        }

        public Type ObjectType
        {
            get;
            set;
        }

        public object Object
        {
            get;
            set;
        }

        public int SyncVersion
        {
            get;
            set;
        }

        public string ToMessageString()
        {
            return _messageString;
        }

        public static PostDataListMessage Parse(string networkMessage)
        {
            // ParseMessage ignores the instance it runs on and fills a new one, so a blank
            // throwaway instance is enough here.
            return ((PostDataListMessage)new PostDataListMessage().ParseMessage(networkMessage));
        }

        public static class Grammar
        {
            public const string POST_DATALIST_IDENTIFIER = "POSTDATALIST";

            public const string DATALIST_OBJECTTYPE_PARAMETER = "OBJECTTYPE";

            public const string DATALIST_OBJECT_PARAMETER = "OBJECT";
        }

        public DeliverableMessage MakeDeliverable()
        {
            DeliverableMessage msg = new DeliverableMessage();

            Type toType = typeof(List<>);
            Type genericListType = toType.MakeGenericType(new Type[] { this.ObjectType });
            // Object must already be a List of ObjectType, which Convert.ChangeType returns
            // unchanged; other values generally throw InvalidCastException, because List does not
            // implement IConvertible.
            var tmp = Convert.ChangeType(this.Object, genericListType);

            Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.Indented;
            string txt = Newtonsoft.Json.JsonConvert.SerializeObject(tmp, formatting,
                new Newtonsoft.Json.JsonSerializerSettings()
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                });

            byte[] bytes = Encoding.UTF8.GetBytes(txt);
            // Base64 keeps the indented JSON's line breaks, quotes and punctuation out of the
            // parameter value.
            txt = Convert.ToBase64String(bytes);

            // serialize message
            StringBuilder sb = new StringBuilder();
            NetworkMessageUtils.IdentifyMessage(sb, Grammar.POST_DATALIST_IDENTIFIER);
            NetworkMessageUtils.AddMessageParameter(sb, Grammar.DATALIST_OBJECT_PARAMETER, txt);
            // The full type name, such as RalnoRa.Entities.MobileItem, is what ParseMessage later
            // resolves with Assembly.GetType.
            NetworkMessageUtils.AddMessageParameter(sb, Grammar.DATALIST_OBJECTTYPE_PARAMETER, this.ObjectType.ToString());
            NetworkMessageUtils.AddMessageParameter(sb, "SYNCVERSION", this.SyncVersion);
            // Stored so that ToMessageString returns the built text from now on.
            this._messageString = sb.ToString();
            msg.AddMessage(typeof(PostDataListMessage), this);

            return (msg);
        }
        
        #region INetworkMessage Members

        public INetworkMessage ParseMessage(string messageToParse)
        {
            String typeString = "";
            String objectString = "";

            PostDataListMessage msg = new PostDataListMessage();

            string[] messageParams = NetworkMessageUtils.GetMessageParameters(messageToParse);
            for (int i = 0; i < messageParams.Length; i++)
            {
                string[] kv;
                try
                {
                    // A parameter that fails to split, or that has no value, is skipped. When a
                    // key repeats, its last value wins.
                    kv = NetworkMessageUtils.GetMessageKeyValue(messageParams[i]);
                }
                catch
                {
                    continue;
                }
                if (kv.Length < 2)
                {
                    continue;
                }
                // SYNCVERSION is read when its value parses as an integer; otherwise SyncVersion stays 0.
                switch (kv[0])
                {
                    case "SYNCVERSION":
                        int syncVersion;
                        if (int.TryParse(kv[1], out syncVersion))
                        {
                            msg.SyncVersion = syncVersion;
                        }
                        break;
                    case "OBJECTTYPE":
                        typeString = kv[1];
                        break;
                    case "OBJECT":
                        objectString = kv[1];
                        break;
                    default:
                        break;
                }
            }

            // Both OBJECT and OBJECTTYPE are required. If either is missing, a blank message is
            // returned with null Object and ObjectType and SyncVersion 0, even when SYNCVERSION
            // was read.
            if (typeString == "" || objectString == "")
            {
                return (new PostDataListMessage());
            }

            // Passing false makes GetType return null for an unknown name. MakeGenericType then
            // throws, and the catch below leaves Object null.
            msg.ObjectType = typeof(PostDataListMessage).Assembly.GetType(typeString, false);
            try
            {
                byte[] bytes2 = Convert.FromBase64String(objectString);
                objectString = Encoding.UTF8.GetString(bytes2);

                Type toType = typeof(List<>);
                Type genericListType = toType.MakeGenericType(new Type[] { msg.ObjectType });

                // Json.NET matches property names case-insensitively by default, so the
                // camel-cased names written by MakeDeliverable bind back to the properties.
                msg.Object = Newtonsoft.Json.JsonConvert.DeserializeObject(objectString, genericListType);
            }
            catch (Exception)
            {
                // Any decoding or deserialization failure leaves Object null but keeps ObjectType
                // and SyncVersion as parsed.
                msg.Object = null;
            }
            return (msg);
        }

        #endregion

    }
}
