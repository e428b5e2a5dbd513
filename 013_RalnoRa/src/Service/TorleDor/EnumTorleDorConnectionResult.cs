namespace RalnoRa.Service.TorleDor
{
    /// <summary>
    /// Success is 0, so a default-initialized result reads as Success, not as an error.
    /// </summary>
    public enum EnumTorleDorConnectionResult
    {
        Success,
        ErrorUnspecified,
        InvalidCredentials,
        CancellationRequested,
        Timeout,
        /// <summary>The service's gateway could not be reached.</summary>
        GatewayError,
    }
}
