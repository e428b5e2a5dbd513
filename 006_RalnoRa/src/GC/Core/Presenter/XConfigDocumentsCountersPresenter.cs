using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Presenter of the document counters screen (a counter per document type and series),
    /// read from and written to XConfigDocumentsCounters.
    /// </summary>
    public class XConfigDocumentsCountersPresenter : PresenterBase<XConfigDocumentsCountersBE>
    {
        private readonly DocumentCounterProvider _provider = new DocumentCounterProvider();

        public override List<XConfigDocumentsCountersBE> GetEntityList(bool LoadFullData = false) => _provider.GetAll();

        public override IList GetAll(bool LoadFullData = false) => GetEntityList(LoadFullData);

        public override bool Save(object value, bool isNew) => Save((XConfigDocumentsCountersBE)value, isNew);

        public override bool Delete(object value) => Delete((XConfigDocumentsCountersBE)value);

        public override bool Save(XConfigDocumentsCountersBE value, bool isNew) => _provider.Save(value, isNew);

        public override bool Delete(XConfigDocumentsCountersBE value) => _provider.Delete(value);

        /// <summary>
        /// Stores the series' validation code at the tax authority (ATCUD) alone.
        /// </summary>
        public bool UpdateDocumentSeriesId(XConfigDocumentsCountersBE counter) => _provider.UpdateDocumentSeriesId(counter);

        /// <summary>
        /// The validation code may be given only while the stored counter has issued no document.
        /// </summary>
        public bool CanFillDocumentSeriesID(XConfigDocumentsCountersBE counter)
        {
            XConfigDocumentsCountersBE stored = _provider.Get(counter.DocumentId, counter.SerieId);
            return stored == null || stored.Counter == 0;
        }
    }
}
