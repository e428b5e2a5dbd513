namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Print state shared by the TEF clients that wait for the receipts to be printed while a
    /// transaction runs.
    /// </summary>
    public static class TEFGeneric
    {
        /// <summary>
        /// Printing and Checking are wait states. Success and Failed are the results a print
        /// handler reports. NotPrinting is the resting state between prints.
        /// </summary>
        public enum PrintingFlags
        {
            NotPrinting = 0,
            Printing = 1,
            Success = 2,
            Failed = 3,
            Checking = 4
        }

        public static PrintingFlags PrintingStatus = PrintingFlags.NotPrinting;
    }
}
