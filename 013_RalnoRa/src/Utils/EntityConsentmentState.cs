namespace RalnoRa.Utils
{
    /// <summary>
    /// Where a person's consent to the keeping of personal data stands (IPersonalDataHolder).
    /// </summary>
    public enum EntityConsentmentState
    {
        Undefined = 0,
        Agreed = 1,
        Refused = 2,
        Revoked = 3,
        Forgetness = 4,
        OK = 5,
        Changed = 6
    }
}
