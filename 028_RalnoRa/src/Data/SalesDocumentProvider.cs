/*
 * Finds the internal id of a sales document from its type, series and number by searching the
 * regular, canceled and manual header tables in turn, returning -1 when none matches or any lookup
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        #region Public Functions


            




        public int GetId(int documentType, int documentSeries, int documentNumber)
        {
            DocumentHeaderBE headerBE = new DocumentHeaderBE();
            int headerId = -1;

            try
            {
                // The first table yielding a header wins, so a document present in several tables
                // resolves to its regular header.
                headerBE = DocumentHeaderSelect(documentNumber, documentSeries, documentType, "DocumentsHeaders");

                if (headerBE == null)
                    headerBE = DocumentHeaderSelect(documentNumber, documentSeries, documentType, "DocHeadersCanceled");

                if (headerBE == null)
                    headerBE = DocumentHeaderSelect(documentNumber, documentSeries, documentType, "DocHeadersManual");

                if (headerBE != null)
                    headerId = headerBE.Id;
            }
            catch { }
            return headerId;
        }

        #endregion
    }
}
