namespace RalnoRa.PosDevices
{
    /// <summary>
    /// What a caller-id box reported about a call (stored with the call's event).
    /// </summary>
    public enum IcBoxConnectionInfo
    {
        IdentifiedCall = 0,
        AnsweredCall = 1,
        ClosedCall = 2,
        DialBufferCall = 3
    }
}
