using System;

namespace RalnoRa.Entities.Brazil.TEF.TefGeneric
{
    /// <summary>
    /// Asks the program to print the receipts of the transaction; the handler reports the result
    /// back to the TEF processor.
    /// </summary>
    public class PrintingResponseEventArgs : EventArgs
    {
        public Transaction Transaction { get; set; }
    }
}
