namespace RalnoRa.Entities.Brazil.TEF.TefGeneric
{
    /// <summary>
    /// The latest subfield values returned by continuaTransacaoCTF. The two print-status
    /// markers, "9001" and "9002", are also written into SubFieldData.
    /// </summary>
    public class PendingTransactionData
    {
        public System.Text.StringBuilder Command { get; set; }

        public System.Text.StringBuilder SubFieldId { get; set; }

        public System.Text.StringBuilder SubFieldData { get; set; }

        public System.Text.StringBuilder SubFieldLength { get; set; }

        public System.Text.StringBuilder AuxField { get; set; }
    }
}
