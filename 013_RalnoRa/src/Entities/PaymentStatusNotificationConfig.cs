namespace RalnoRa.Entities
{
    /// <summary>
    /// The settings of the notices sent about a payment's status, edited by
    /// PaymentStatusNotificationConfigView with the e-mail and SMS layouts it offers. Nothing
    /// reads a member of it yet.
    /// </summary>
    public class PaymentStatusNotificationConfig
    {
    }
}
