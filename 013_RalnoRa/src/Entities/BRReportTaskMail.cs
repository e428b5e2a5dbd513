using System;
using System.Collections.Generic;
using RalnoRa.Business.Brazil;
using RalnoRa.Entities.Brazil;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The accounting mail of the Brazilian report tasks (BRMonthlyReportTask, BRWeeklyReportTask).
    /// Their TaskData flags choose the documents: Shops the SAT receipts, Items the NFC-e, Info the
    /// NF-e, Channels the NFS-e. With the PDF extract generators the POS gives the tasks at start,
    /// the documents' files go with their PDF extracts, as the extract screen sends them; without
    /// them, the documents' backup folders are zipped and mailed.
    /// </summary>
    internal static class BRReportTaskMail
    {
        internal static void Send(int typeTask, DateTime initialDate, DateTime finalDate, List<IBRExtractPDFGenerator> extractPDFGenerators)
        {
            bool sat = (typeTask & (int)TypeFilterTask.Shops) != 0;
            bool nfce = (typeTask & (int)TypeFilterTask.Items) != 0;
            bool nfe = (typeTask & (int)TypeFilterTask.Info) != 0;
            bool nfse = (typeTask & (int)TypeFilterTask.Channels) != 0;

            if (extractPDFGenerators == null || extractPDFGenerators.Count == 0)
            {
                NFCeBO.Backup.SendEmail(sat, nfce, nfe, nfse, initialDate, finalDate);
                return;
            }

            BRDocumentTypeFlags documents = BRDocumentTypeFlags.None;
            if (sat) documents |= BRDocumentTypeFlags.SAT;
            if (nfce) documents |= BRDocumentTypeFlags.NFCe;
            if (nfe) documents |= BRDocumentTypeFlags.NFe;
            if (nfse) documents |= BRDocumentTypeFlags.NFSe;
            new BRFiscalDocumentEmailService().SendFiscalDocumentsFilesToAccounting(documents, initialDate, finalDate, extractPDFGenerators);
        }
    }
}
