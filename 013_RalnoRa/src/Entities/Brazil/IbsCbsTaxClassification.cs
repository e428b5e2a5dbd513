/*
 * Holds one IBS/CBS tax classification under a CST code. It carries the IBS and CBS reduction
 * percentages, the groups the classification requires, and the document kinds allowed to use it.
 */
namespace RalnoRa.Entities.Brazil
{
    public class IbsCbsTaxClassification
    {
        public int CstCode { get; set; }
        public int ClassificationCode { get; set; }
        public string ClassificationName { get; set; }
        public string RateType { get; set; }
        public decimal IbsReductionPercentage { get; set; }
        public decimal CbsReductionPercentage { get; set; }
        public bool IsRegularTaxationGroupRequired { get; set; }
        public bool IsPresumedCreditAllowed { get; set; }
        public bool IsStandardMonophasicRequired { get; set; }
        public bool IsMonophasicRetentionRequired { get; set; }
        public bool IsMonophasicRetainedRequired { get; set; }
        public bool IsMonophasicDeferredRequired { get; set; }
        public bool IsCreditReversalGroupRequired { get; set; }
        public bool IsAllowedForNFe { get; set; }
        public bool IsAllowedForNFCe { get; set; }
        public bool IsAllowedForCTe { get; set; }
        public bool IsAllowedForNFSe { get; set; }
        public bool IsAllowedForNFSeVia { get; set; }
        /// <summary>
        /// Zero-pads the code to six digits for display: code 1 named "X" gives "000001 - X". Codes
        /// longer than six digits are not cut.
        /// </summary>
        public string FullDescription => $"{ClassificationCode.ToString().PadLeft(6, '0')} - {ClassificationName}";
    }
}
