namespace RalnoRa.Entities.SMS
{
    /// <summary>
    /// State of an SMS sent through QuameVel.
    /// </summary>
    public enum SmsStatus
    {
        Pending = 0,
        Sent = 1,
        Error = 2
    }
}
