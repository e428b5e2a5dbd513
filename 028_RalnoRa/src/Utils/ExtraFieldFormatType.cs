namespace RalnoRa.Utils
{
    /// <summary>How an extra field's text is shown: plain, as an e-mail address or as a web address.</summary>
    public enum ExtraFieldFormatType
    {
        Text,
        Email,
        Url
    }
}
