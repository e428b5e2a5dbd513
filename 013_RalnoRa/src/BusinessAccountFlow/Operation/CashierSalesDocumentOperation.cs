/*
 * Describes a sales document posting request. The operator merges and filters SaleDetails in
 * place, fills a null AccountHeading from DocumentType, and deletes ledgers by DocumentGuid when
 * IsNew is false.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.BusinessAccountFlow.Operation {
    public class CashierSalesDocumentOperation : BusinessAccountFlowOperation {
        //params documents
        public List<CashierSaleDetail> SaleDetails { get; set; }
        public System.Guid DocumentGuid { get; set; }
        public int DocumentNumber { get; set; }
        public int DocumentSerieId { get; set; }
        public XConfigDocumentsTypesBE DocumentType { get; set; }
        public string EntityKeyId { get; set; }
        public AccountHeadingBE AccountHeading { get; set; }
        public string SaleObservation { get; set; }
    }
}
