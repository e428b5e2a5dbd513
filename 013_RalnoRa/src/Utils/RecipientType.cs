namespace RalnoRa.Utils
{
    /// <summary>
    /// How a mail recipient receives the message: To, CC or BCC.
    /// </summary>
    public enum RecipientType
    {
        Recipients,
        CC_Recipients,
        BCC_Recipients,
        Email,
        FromUserAccount,
        Main = Recipients,
        To = Recipients,
        Primary = Recipients,
        Recipient = Recipients
    }
}
