namespace RalnoRa.Service.FA
{
    /// <summary>
    /// Undefined is 0, so an unassigned status reads as Undefined. Declaration order sets each
    /// numeric value.
    /// </summary>
    public enum SafeAccountStatus
    {
        Undefined,
        /// <summary>No account is set up (the same state as Undefined).</summary>
        NoAccount = Undefined,
        Uninitialized,
        AccessTokenExpired,
        RefreshTokenExpired,
        AccountExpired,
        Valid,
    }
}
