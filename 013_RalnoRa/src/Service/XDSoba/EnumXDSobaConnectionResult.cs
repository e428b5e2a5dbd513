namespace RalnoRa.Service.XDSoba
{
    /// <summary>Outcome of testing the connection to the XDSoba service.</summary>
    public enum EnumXDSobaConnectionResult
    {
        Success = 0,
        InvalidCredentials = 1,
        ConnectionError = 2
    }
}
