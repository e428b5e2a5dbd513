namespace RalnoRa.GC.HtmlEngine
{
    /// <summary>
    /// What the layout editor edits: an HTML layout, an SMS text, a printer (dok) layout or an e-mail with its subject.
    /// </summary>
    public enum DesingTypes
    {
        Html,
        Sms,
        Dok,
        Email
    }
}
