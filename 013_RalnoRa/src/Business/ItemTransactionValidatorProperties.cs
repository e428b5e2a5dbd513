namespace RalnoRa.Business
{
    /// <summary>
    /// What a document save validates (<see cref="ItemTransactionValidator"/>): whether it is only
    /// being suspended, whether lines, program rules, prices and batches/serials are checked,
    /// whether the user may be asked or told, and the mode the document was made in.
    /// </summary>
    public class ItemTransactionValidatorProperties
    {
        /// <summary>The document is being suspended (kept open), so stock is not checked.</summary>
        public bool Suspending { get; set; }

        /// <summary>Check the licensed program's rules (series, certification).</summary>
        public bool ValidateProgram { get; set; } = true;

        public bool ValidateDetails { get; set; } = true;

        /// <summary>Refuse lines without a price.</summary>
        public bool CheckNullPrice { get; set; } = true;

        /// <summary>Messages may be shown to the user.</summary>
        public bool CanNotify { get; set; } = true;

        /// <summary>Only ask for the batches of lines that have none.</summary>
        public bool OnlyEmptyBatchesHandle { get; set; }

        /// <summary>Only ask for the serial numbers of lines that have none.</summary>
        public bool OnlyEmptySerialNumbersHandle { get; set; }

        /// <summary>The document is a conversion of other documents.</summary>
        public bool Conversion { get; set; }

        /// <summary>The document was made at the POS.</summary>
        public bool PosMode { get; set; }

        /// <summary>Series whose source of billing is external may be used.</summary>
        public bool AllowExternalSourceBilling { get; set; }

        /// <summary>The document is being integrated from an outside system.</summary>
        public bool ForExternalDocsIntegration { get; set; }

        /// <summary>Unknown items may be created while importing.</summary>
        public bool AllowItemAutoCreation { get; set; }

        /// <summary>Checks line stock; null skips the stock check.</summary>
        public SalesDocumentDetailManager DetailManager { get; set; }

        public bool ValidateSalesBelowCostPrice { get; set; } = true;
    }
}
