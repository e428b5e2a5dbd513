using System.Text;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
  public class PostMobileItemMessage : INetworkMessage
  {
    public static class Grammar
    {
      /// <summary>
      /// Identifies a message as a POSTMOBILEITEM message
      /// </summary>
      public const string POST_MOBILEITEM_IDENTIFIER = "POSTMOBILEITEM";

      /// <summary>
      /// Parameter that identifies the MOBILEITEM parameter
      /// </summary>
      public const string MOBILEITEM_PARAMETER = "MOBILEITEM";

      /// <summary>
      /// Mobile Item sync completed identifier
      /// </summary>
      public const string MOBILEITEM_SYNC_COMPLETED = "MOBILEITEMSYNCSUCCESS";

      /// <summary>
      /// Value of the sync failure reply.
      /// </summary>
      public const string MOBILEITEM_SYNC_FAILED = "MOBILEITEMSYNCFAILED";
    }

    /// <summary>
    /// Mobile item to send to the server
    /// </summary>
    public MobileItem MobileItem { get; set; }
    private string messageString;

    public int UserId;
    public string Token;

    public PostMobileItemMessage()
    {}

    public string ToMessageString()
    {
      // Empty until MakeDeliverable has built the string.
      return messageString;
    }

    public static PostMobileItemMessage Parse(string networkMessage)
    {
      INetworkMessage nMessage = new PostMobileItemMessage();
      return (PostMobileItemMessage)nMessage.ParseMessage(networkMessage);
    }

    public DeliverableMessage MakeDeliverable()
    {
      DeliverableMessage message = new DeliverableMessage();
      // The item is sent as Base64 of its UTF-8 JSON so the JSON cannot clash with the message's
      // delimiters; ParseMessage reverses both steps.
      string x = JsonConvert.SerializeObject(MobileItem);
      byte[] bytes = System.Text.Encoding.UTF8.GetBytes(x);
      x = System.Convert.ToBase64String(bytes);

      StringBuilder sb = new StringBuilder();
      NetworkMessageUtils.IdentifyMessage(sb,
        PostMobileItemMessage.Grammar.POST_MOBILEITEM_IDENTIFIER);
      NetworkMessageUtils.AddMessageParameter(sb, Grammar.MOBILEITEM_PARAMETER, x);
      NetworkMessageUtils.AddMessageParameter(sb, "USERID", UserId.ToString());
      NetworkMessageUtils.AddMessageParameter(sb, "TOKEN", Token);
      // ToMessageString returns this cached value, so it must be built before the message is
      // delivered.
      messageString = sb.ToString();
      message.AddMessage(typeof(PostMobileItemMessage), this);
      return message;
    }
    
    /// <summary>
    /// Parses a network message
    /// </summary>
    /// <param name="messageToParse">A network string</param>
    /// <returns>A PostMobileItemMessage message</returns>
    public INetworkMessage ParseMessage(string messageToParse)
    {
      string itemListJsonStr = "";
      PostMobileItemMessage message = new PostMobileItemMessage();

      string[] messageParameters = NetworkMessageUtils.GetMessageParameters(messageToParse);
      for (int j = 0; j < messageParameters.Length; j++)
      {
        string[] param;
        try
        {
          // Parameters that cannot be split into key and value are skipped.
          param = NetworkMessageUtils.GetMessageKeyValue(messageParameters[j]);
        }
        catch
        {
          continue;
        }

        if (param.Length < 2)
          continue;

        switch (param[0])
        {
          case "MOBILEITEM":
            itemListJsonStr = param[1];
            break;
          case "USERID":
            // A non-numeric USERID throws and aborts the whole parse.
            message.UserId = int.Parse(param[1]);
          break;
          case "TOKEN":
          message.Token = param[1];
          break;
        }           
      }

      if (itemListJsonStr == "")
      {
        // Without a MOBILEITEM parameter, a fresh message is returned, so any USERID and TOKEN
        // already read are lost.
        return new PostMobileItemMessage();
      }

      try
      {
        byte[] data = System.Convert.FromBase64String(itemListJsonStr);
        itemListJsonStr = System.Text.Encoding.UTF8.GetString(data);
        // If decoding or deserialization fails, the message is still returned with UserId and
        // Token but a null MobileItem.
        message.MobileItem = JsonConvert.DeserializeObject<MobileItem>(itemListJsonStr);
      }
      catch (System.Exception)
      {
      }
      return message;
    }

    /// <summary>
    /// Returns the sync success message
    /// </summary>
    /// <returns>A sync success network string</returns>
    public static string GetSyncSuccessMessage()
    {
      // Must stay equal to Grammar.MOBILEITEM_SYNC_COMPLETED plus the end marker.
      return "MOBILEITEMSYNCSUCCESS[EOM]";
    }

    public static string GetSyncFailureMessage()
    {
      return "MOBILEITEMSYNCFAILED[EOM]";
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
