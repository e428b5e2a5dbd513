namespace RalnoRa.Utils
{
    /// <summary>The groups a list's people fall in when their consent is asked for (each group may be chosen to send to).</summary>
    public enum PersonalDataConsentStatus
    {
        Sended,
        Waiting,
        Refused,
        Undefined,
        RequestRevoked
    }
}
