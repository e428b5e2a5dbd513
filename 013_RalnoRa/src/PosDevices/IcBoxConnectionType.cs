namespace RalnoRa.PosDevices
{
    /// <summary>
    /// Direction of a call seen by a caller-id box.
    /// </summary>
    public enum IcBoxConnectionType
    {
        EnterCall = 0,
        ExitCall = 1
    }
}
