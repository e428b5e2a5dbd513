/*
 * Converts a MobileDocument and a token to and from a text network message. MakeDeliverable turns
 * the document into JSON, Base64-encodes its UTF-8 bytes, writes it and the token under the
 * POSTINVENTORY identifier, caches that text for ToMessageString and wraps this instance in a
 * DeliverableMessage. ParseMessage reverses the steps, and static helpers build the success and
 * failure replies. ToMessageString returns null until MakeDeliverable has run.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class PostInventoryMessage : INetworkMessage
{
    /// <summary>
    /// Set only by MakeDeliverable.
    /// </summary>
    private string _messageString;

    public MobileDocument Document { get; set; }

    public string Token;

    public string ToMessageString()
    {
        return _messageString;
    }

    public static PostInventoryMessage Parse(string networkMessage)
    {
        // This instance only carries the interface call; ParseMessage builds and returns a fresh
        // message of its own.
        INetworkMessage message = new PostInventoryMessage();
        return (PostInventoryMessage)message.ParseMessage(networkMessage);
    }

    public DeliverableMessage MakeDeliverable()
    {
        DeliverableMessage deliverableMessage = new DeliverableMessage();

        string jsonString = JsonConvert.SerializeObject(Document);
        byte[] inventoryBytes = Encoding.UTF8.GetBytes(jsonString);
        // The JSON travels as Base64 of its UTF-8 bytes, and ParseMessage decodes it in the
        // reverse order.
        jsonString = Convert.ToBase64String(inventoryBytes);

        StringBuilder messageBuilder = new StringBuilder();
        NetworkMessageUtils.IdentifyMessage(messageBuilder, PostInventoryMessage.Grammar.POST_INVENTORY_IDENTIFIER);
        NetworkMessageUtils.AddMessageParameter(messageBuilder, Grammar.DOCUMENT_PARAMETER, jsonString);
        // The literal TOKEN key is not in Grammar, so ParseMessage has to match the same literal.
        NetworkMessageUtils.AddMessageParameter(messageBuilder, "TOKEN", Token);
        _messageString = messageBuilder.ToString();

        deliverableMessage.AddMessage(typeof(PostInventoryMessage), this);
        return deliverableMessage;
    }

    public INetworkMessage ParseMessage(string messageToParse)
    {
        string document = "";

        PostInventoryMessage message = new PostInventoryMessage();
        string[] parameters = NetworkMessageUtils.GetMessageParameters(messageToParse);
        for (int i = 0; i < parameters.Length; i++)
        {
            string[] parts;
            // Parameters that GetMessageKeyValue throws on, or that yield fewer than two parts,
            // are skipped. If a key repeats, the last value wins.
            try
            {
                parts = NetworkMessageUtils.GetMessageKeyValue(parameters[i]);
            }
            catch
            {
                continue;
            }
            if (parts.Length < 2)
            {
                continue;
            }
            switch (parts[0])
            {
                case Grammar.DOCUMENT_PARAMETER:
                    document = parts[1];
                    break;
                case "TOKEN":
                    message.Token = parts[1];
                    break;
            }
        }

        // With no INVENTORY value, a brand-new message is returned, so any token parsed above is
        // dropped.
        if (document == "")
        {
            return new PostInventoryMessage();
        }
        // Bad Base64 or JSON is swallowed, and the message comes back with its token but a null
        // Document.
        try
        {
            byte[] documentBinary = Convert.FromBase64String(document);
            document = Encoding.UTF8.GetString(documentBinary);
            message.Document = JsonConvert.DeserializeObject<MobileDocument>(document);
        }
        catch (Exception) { }

        return message;
    }

    public static class Grammar
    {
        public const string POST_INVENTORY_IDENTIFIER = "POSTINVENTORY";
        public const string DOCUMENT_PARAMETER = "INVENTORY";
        public const string DOCUMENT_SYNC_SUCCESS = "INVENTORYSYNCSUCCESS";
        public const string DOCUMENT_SYNC_FAILURE = "INVENTORYSYNCFAILED";
    }

    /// <summary>
    /// Uses the exception's own code as ERRORID.
    /// </summary>
    public static string GetSyncFailureMessage(MobileException ex)
    {
        return Grammar.DOCUMENT_SYNC_FAILURE + DeliverableMessage.GetNewParameter("ERRORID", ex.Code) + "[EOM]";
    }

    public static string GetSyncFailureMessage(Exception ex)
    {
        // The exception text is sent as Base64 of its UTF-8 bytes and stays empty when Message is
        // null. ERRORID is always 1100 here, as in the overload with no arguments.
        string description = "";
        if (ex.Message != null)
        {
            byte[] messageBytes = Encoding.UTF8.GetBytes(ex.Message);
            description = Convert.ToBase64String(messageBytes);
        }
        return Grammar.DOCUMENT_SYNC_FAILURE + DeliverableMessage.GetNewParameter("ERRORID", 1100) + DeliverableMessage.GetNewParameter("ERRORDESCRIPTION", description) + "[EOM]";
    }

    public static string GetSyncFailureMessage()
    {
        return Grammar.DOCUMENT_SYNC_FAILURE + DeliverableMessage.GetNewParameter("ERRORID", 1100) + "[EOM]";
    }

    public static string GetSyncSuccessMessage()
    {
        return Grammar.DOCUMENT_SYNC_SUCCESS + "[EOM]";
    }

    /// <summary>
    /// The receiving side handles this message by its type, so the message itself has no
    /// work to do.
    /// </summary>
    public void DoWork(object sender)
    {
    }
}
}
