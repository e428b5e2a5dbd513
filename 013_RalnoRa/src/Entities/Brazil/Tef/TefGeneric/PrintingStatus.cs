namespace RalnoRa.Entities.Brazil.TEF.TefGeneric
{
    /// <summary>
    /// Printing and Checking are wait states. Success and Failed are the results a print handler
    /// reports. NotPrinting is the resting state between prints.
    /// </summary>
    public enum PrintingStatus
    {
        NotPrinting = 0,
        Printing = 1,
        Success = 2,
        Failed = 3,
        Checking = 4
    }
}
