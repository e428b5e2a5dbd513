using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The transport documents screen's data: the issued headers of shipment documents between two
    /// dates, split by whether they hold the tax authority's transport code, which is written
    /// through the transportation document manager.
    /// </summary>
    public class TransportDocumentsPresenter : PresenterBase<DocumentHeaderBE>
    {
        public TransportDocumentsPresenter()
        {
            Manager = new TransportationDocumentManager();
        }

        public TransportationDocumentManager Manager { get; private set; }

        /// <summary>The headers issued between the dates whose type is a shipment (transport) document.</summary>
        public List<DocumentHeaderBE> GetTransportDocumentByDate(DateTime initialDate, DateTime finalDate)
        {
            var shipmentTypes = new HashSet<int>((GlobalVars.GlobalListXConfigDocumentsTypes ?? new List<XConfigDocumentsTypesBE>())
                .Where(x => x.IsShipmentDocument()).Select(x => x.Id));
            return new DocumentHeaderProvider().GetAllHeaders(initialDate, finalDate, true).Where(x => shipmentTypes.Contains(x.DocumentTypeId)).ToList();
        }

        /// <summary>The documents with (withCode) or without the transport code.</summary>
        public List<DocumentHeaderBE> GetTransportDocumentListFilter(List<DocumentHeaderBE> documents, bool withCode)
        {
            return (documents ?? new List<DocumentHeaderBE>()).Where(x => string.IsNullOrEmpty(x.ATDocCodeId) != withCode).ToList();
        }

        public override List<DocumentHeaderBE> GetEntityList(bool LoadFullData = false)
        {
            return GetTransportDocumentByDate(DateTime.MinValue, DateTime.MaxValue);
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        /// <summary>Stores the transport code of the document (the only thing this screen changes).</summary>
        public override bool Save(DocumentHeaderBE value, bool isNew)
        {
            return Manager.Provider.UpdateATDocCodeID(value.Number, value.SerieId, value.DocumentTypeId, value.ATDocCodeId);
        }

        /// <summary>Issued documents are not deleted from here.</summary>
        public override bool Delete(DocumentHeaderBE value)
        {
            return false;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((DocumentHeaderBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((DocumentHeaderBE)value);
        }
    }
}
