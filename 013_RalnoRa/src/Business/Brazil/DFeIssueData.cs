using System;
using System.Collections.Generic;
using RalnoRa.Business.Brazil.NFe.Enum;
using RalnoRa.Entities.Brazil;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// Choices made on the issuing screen for the next NF-e (general CFOP, per-line CFOPs, credit
    /// or debit note type, referenced keys, IBS/CBS classification and assessment period). The
    /// document builders read them; Clear resets them after each document.
    /// </summary>
    public static class DFeIssueData
    {
        public static int? GeneralCfop { get; set; }
        public static Dictionary<Guid, int> DocumentBodyCfopOverrides { get; set; }
        public static CreditNoteType? CreditNoteType { get; set; }
        public static DebitNoteType? DebitNoteType { get; set; }
        public static HashSet<string> ManualAccessKeys { get; set; }
        public static IbsCbsTaxClassification IbsCbsTaxClassificationOverride { get; set; }
        public static DateTime? TaxAssessmentPeriod { get; set; }

        /// <summary>
        /// Adds a referenced access key typed by hand; the set is created on first use.
        /// </summary>
        public static void AddManualAccessKeys(string accessKey)
        {
            if (ManualAccessKeys == null)
            {
                ManualAccessKeys = new HashSet<string>();
            }
            ManualAccessKeys.Add(accessKey);
        }

        public static void Clear()
        {
            GeneralCfop = null;
            DocumentBodyCfopOverrides = null;
            CreditNoteType = null;
            DebitNoteType = null;
            ManualAccessKeys = null;
            IbsCbsTaxClassificationOverride = null;
            TaxAssessmentPeriod = null;
        }
    }
}
