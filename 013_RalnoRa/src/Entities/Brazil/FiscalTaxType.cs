namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// The tax types of the Brazilian tax situation table, as FiscalTaxesBrazilBE.Type stores them
    /// (upper case): the CST/CSOSN code lists of ICMS, PIS, COFINS, IPI and the IBS/CBS of the tax
    /// reform.
    /// </summary>
    public static class FiscalTaxType
    {
        public const string ICMS = "ICMS";
        public const string CST = "CST";
        public const string CSOSN = "CSOSN";
        public const string ICMSSN = "ICMSSN";
        /// <summary>ICMS situations with a zero rate.</summary>
        public const string Zero = "ZERO";
        public const string PIS = "PIS";
        public const string COFINS = "COFINS";
        public const string IPI = "IPI";
        public const string IbsCbs = "IBSCBS";
        public const string IBS_CBS = IbsCbs;
        public const string CODE_TYPE_PIS = PIS;
        public const string CODE_TYPE_COFINS = COFINS;
        public const string CODE_TYPE_IPI = IPI;
    }

    /// <summary>
    /// Which operations a tax situation code is for, as FiscalTaxesBrazilBE.InOrOut stores it: E
    /// (entries, purchases), S (exits, sales) or A (both). Compares with the stored text.
    /// </summary>
    public sealed class FiscalOperationType
    {
        public static readonly FiscalOperationType Input = new FiscalOperationType("E");
        public static readonly FiscalOperationType Output = new FiscalOperationType("S");
        public static readonly FiscalOperationType Both = new FiscalOperationType("A");
        public static readonly FiscalOperationType TYPE_IN = Input;
        public static readonly FiscalOperationType TYPE_OUT = Output;
        /// <summary>Sales are exits.</summary>
        public static readonly FiscalOperationType Sales = Output;
        public static readonly FiscalOperationType Purchases = Input;

        private FiscalOperationType(string code)
        {
            Code = code;
        }

        public string Code { get; }

        public static implicit operator string(FiscalOperationType type)
        {
            return type?.Code;
        }

        public override string ToString()
        {
            return Code;
        }
    }
}
