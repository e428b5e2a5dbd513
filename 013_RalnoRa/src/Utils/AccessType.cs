namespace RalnoRa.Utils
{
    /// <summary>
    /// The licence notices that an unlock code from support lets the user pass (the function code
    /// the code is made for).
    /// </summary>
    public enum AccessType
    {
        /// <summary>The warning that the licence work date is about to run out.</summary>
        WarningMessage = 1
    }
}
