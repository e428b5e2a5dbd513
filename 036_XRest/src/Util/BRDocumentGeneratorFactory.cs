/*
 * Maps a BRDocumentType to the PDF generator for that kind of fiscal document, or builds one
 * generator for each kind the switch handles.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities.Brazil;
using RalnoRa.Interfaces;

namespace XRest.Util
{
    public static class BRDocumentGeneratorFactory
    {
        public static IBRExtractPDFGenerator Create(BRDocumentType documentType)
        {
            return documentType switch
            {
                BRDocumentType.CFe => new CFePDFGenerator(),
                BRDocumentType.NFCE => new NFCePDFGenerator(),
                BRDocumentType.NFE => new DANFEPDFGenerator(),
                _ => throw new NotImplementedException(),
            };
        }
        /// <summary>
        /// Lists the same three generators that Create can return.
        /// </summary>
        public static List<IBRExtractPDFGenerator> CreateAll() => new()
        {
            new CFePDFGenerator(),
            new NFCePDFGenerator(),
            new DANFEPDFGenerator()
        };
    }
}
