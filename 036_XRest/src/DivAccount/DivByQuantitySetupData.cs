/*
 * Carries the settings shared by every part of a split account; PartialDocumentManager reads
 * PeoplePerDoc and ExtraPeople from it to set each saved document's number of people.
 */
using RalnoRa.Data;
using RalnoRa.Entities;

namespace XRest.DivAccount
{
    sealed class DivByQuantitySetupData
    {
        public DbUniversal Context { get; set; }
        public XConfigBE XConfigBE { get; set; }
        public SaleZoneAreaObjectBE CurrentSaleZoneAreaObject { get; set; }
        public UserBE CurrentUser { get; set; }
        public XConfigDocumentsTypesBE CurrentDocumentTypeObject { get; set; }
        public int CurrentDocumentSerie { get; set; }
        public int PeoplePerDoc { get; set; }
        /// <summary>
        /// Added to PeoplePerDoc for the first saved document of a call and for no other.
        /// </summary>
        public int ExtraPeople { get; set; }
        public decimal TotalServiceTax { get; set; }
    }
}
