namespace RalnoRa.Utils
{
    /// <summary>
    /// Where a person's consent to the keeping of personal data stands (IPersonalDataHolder). The POS
    /// names the same states by the step of the consent request: not sent, sent and not answered,
    /// granted, refused, removed (the person asked to be forgotten).
    /// </summary>
    public enum EntityConsentmentState
    {
        Undefined = 0,
        Agreed = 1,
        Refused = 2,
        Revoked = 3,
        Forgetness = 4,
        OK = 5,
        Changed = 6,
        Sended = 7,
        NotSend = Undefined,
        NotResponse = Sended,
        ConsentmentGranted = Agreed,
        Approved = Agreed,
        ConsentmentRefused = Refused,
        ConsentmentRemoved = Forgetness
    }
}
