namespace RalnoRa.Business
{
    /// <summary>
    /// Outcome of storing a resource in the database.
    /// </summary>
    public enum ResultCode
    {
        Success,
        MySqlFileSize,
        MySqlGeneric,
        Unknown
    }
}
