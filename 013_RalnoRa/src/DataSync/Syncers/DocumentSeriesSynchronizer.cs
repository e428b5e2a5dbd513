using System.Collections;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    /// <summary>
    /// Keeps the shared list of document series in step with the synchronised changes; series are
    /// matched by Id.
    /// </summary>
    public class DocumentSeriesSynchronizer : InMemoryOperationProvider
    {
        public IEnumerable GetList()
        {
            return GlobalVars.GlobalListXConfigDocumentsSeries;
        }

        public void Save(object entity)
        {
            var series = entity as XConfigDocumentsSeriesBE;
            if (series != null && GlobalVars.GlobalListXConfigDocumentsSeries != null) {
                GlobalVars.GlobalListXConfigDocumentsSeries.Add(series);
            }
        }

        public void Update(object entity)
        {
            var series = entity as XConfigDocumentsSeriesBE;
            int index = series == null || GlobalVars.GlobalListXConfigDocumentsSeries == null ? -1
                : GlobalVars.GlobalListXConfigDocumentsSeries.FindIndex(x => x.Id == series.Id);
            if (index >= 0) {
                GlobalVars.GlobalListXConfigDocumentsSeries[index] = series;
            }
        }

        public void Delete(object entity)
        {
            var series = entity as XConfigDocumentsSeriesBE;
            if (series != null && GlobalVars.GlobalListXConfigDocumentsSeries != null) {
                GlobalVars.GlobalListXConfigDocumentsSeries.RemoveAll(x => x.Id == series.Id);
            }
        }

        public void ReloadList()
        {
            GlobalVars.GlobalListXConfigDocumentsSeries = new DocumentSeriesProvider().GetAll();
        }
    }
}
