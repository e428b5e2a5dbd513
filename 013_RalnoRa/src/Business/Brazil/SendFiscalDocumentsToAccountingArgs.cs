/*
 * Groups the document type flags, the date range and the PDF extract generators that a fiscal
 * document send to accounting works with.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities.Brazil; 
using RalnoRa.Interfaces;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil
{
    class SendFiscalDocumentsToAccountingArgs
    {
        public BRDocumentTypeFlags BrDocumentTypes { get; set; }
        public DateTime InitialDate { get; set; }
        public DateTime FinalDate { get; set; }
        public List<IBRExtractPDFGenerator> ExtractPDFGenerators { get; set; }
    } 
}
