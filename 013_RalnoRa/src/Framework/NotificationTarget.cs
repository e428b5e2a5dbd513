namespace RalnoRa.Framework
{
    /// <summary>
    /// Who receives a notification: this terminal only, or every terminal and back office of the installation.
    /// </summary>
    public enum NotificationTarget
    {
        Terminal = 0,
        All = 1
    }
}
