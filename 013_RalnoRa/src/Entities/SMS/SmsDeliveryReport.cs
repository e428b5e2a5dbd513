namespace RalnoRa.Entities.SMS
{
    /// <summary>
    /// Whether delivery reports are asked for the SMS sent.
    /// </summary>
    public enum SmsDeliveryReport
    {
        Denied = 0,
        Allowed = 1
    }
}
