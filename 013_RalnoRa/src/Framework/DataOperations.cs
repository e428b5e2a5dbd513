namespace RalnoRa.Framework
{
    /// <summary>
    /// The data operations a listener can be told of (see DataOperationsManager); flags, so one listener can take several.
    /// </summary>
    [System.Flags]
    public enum DataOperations
    {
        None = 0,
        Create = 1,
        Read = 2,
        Update = 4,
        Delete = 8,
        /// <summary>The whole list was read again.</summary>
        List = 16,
        All = Create | Read | Update | Delete,
        /// <summary>The writes (the agenda program tells the POS of them, 019).</summary>
        UpdateCustomField = Create | Update | Delete
    }
}
