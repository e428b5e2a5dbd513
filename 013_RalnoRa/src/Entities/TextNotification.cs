namespace RalnoRa.Entities
{
    /// <summary>
    /// A plain notice in the notification panel (card "TextNotificationCard" of the back office).
    /// </summary>
    public class TextNotification : BaseNotification
    {
    }
}
