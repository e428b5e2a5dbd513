namespace RalnoRa.Utils.Messages
{
    /// <summary>
    /// Messages the back office shows by name; Language.Translate shows a plain text as written.
    /// </summary>
    public static class MessageIndex
    {
        public const string Max_Version_Service_Stopped = "The version service stopped the application.";
        public const string Security_Error = "Security";
        public const string Access_Denied_Preferences_Config = "You do not have permission to change these preferences.";
    }
}
