/*
 * Finds the XML file on disk for a Brazilian fiscal extract document and returns it in a
 * FunctionResponseExtension<string> whose ResponseData holds the path. GetXMLExtractPath can
 * reject cancelled documents, then branches. SAT documents get a path built from the configured
 * SAT XML folder plus the year, the month and the access key. Every other type is named from its
 * sale record. Both branches read the document header and end in a file-existence check.
 */
using System.IO;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.Brazil
{
    public class BRExtractXMLPathFinder
    {

        /// <summary>
        /// GetXmlSaveLocationPath replaces this with a new ConfigProvider on every SAT call, and
        /// nothing else reads it.
        /// </summary>
        private ConfigProvider configProvider;
        private bool IsDocumentCancelled(BRExtractBE document)
        {
            return document.Status == BRFiscalDocumentStatus.Canceled;
        }

        /// <summary>
        /// Every returned response carries the document, the rejection included, so callers can
        /// report failures by document id. Any type other than SAT takes the NFe branch.
        /// </summary>
        public FunctionResponseExtension<string> GetXMLExtractPath(BRExtractBE document, BRDocumentType documentType, bool allowCancelledDocument = true)
        {
            FunctionResponseExtension<string> responseData;

            // This check runs only when the caller disallows cancelled documents. With the default
            // of true, a cancelled document resolves like any other.
            if (!allowCancelledDocument && IsDocumentCancelled(document))
            {
                responseData = new FunctionResponseExtension<string>(Language.Translate(65), ViewMessageImage.Critical, false);
                responseData.AppendError("Não é possível enviar documentos cancelados");
                responseData.CanShowErrorMessage = true;
                responseData.Document = document;
                return responseData;
            }

            responseData = documentType == BRDocumentType.SAT ? GetSATXMLPath(document) : GetNFeXMLPath(document);
            responseData.Document = document;
            return responseData;
        }

        private FunctionResponseExtension<string> GetSATXMLPath(BRExtractBE selectedDoc)
        {

            var xmlPathResult = GetXmlSaveLocationPath(BRDocumentType.SAT);

            if (!xmlPathResult.Success)
            {
                return xmlPathResult;
            }

            // Adds a trailing separator so the concatenation below stays valid, e.g. a configured
            // "D:\Xml" becomes "D:\Xml\".
            if (!xmlPathResult.ResponseData.EndsWith("\\"))
            {
                xmlPathResult.ResponseData = xmlPathResult.ResponseData + "\\";
            }

            var docHeader = GetExtractDocumentHeader(selectedDoc);

            // With month 3 and access key "CFe123", this gives
            // "<folder>SAT_CONTADOR\<year>\3\Processadas\AD123.xml". The month is not zero-padded.
            var folderPath = $"{xmlPathResult.ResponseData}SAT_CONTADOR\\{docHeader.OsDate.Year}\\{docHeader.OsDate.Month}" +
                             $"\\Processadas\\" + selectedDoc.AccessKey.Replace("CFe", "AD") + ".xml";

            return VerifyPathExistence(folderPath);
        }


        private FunctionResponseExtension<string> GetNFeXMLPath(BRExtractBE document)
        {
            var documentHeader = GetExtractDocumentHeader(document);
            // The sale is looked up by the access key with every "NFe" occurrence removed.
            var sale = SalesNFCeBO.GetInstance().Get(document.AccessKey.Replace("NFe", ""));

            var fileName = SalesNFCeBE.GetFileNameBaseFrom(documentHeader, sale, "procNFe.xml");


            return VerifyPathExistence(fileName);
        }

        /// <summary>
        /// For SAT the folder comes from the stored SAT configuration and must not be empty. For
        /// other types it is the application binary folder plus the enum name, so NFe gives
        /// "&lt;bin&gt;\NFe". In both cases the folder must already exist, or a failed response
        /// with a displayable error is returned.
        /// </summary>
        public FunctionResponseExtension<string> GetXmlSaveLocationPath(BRDocumentType documentType)
        {
            string saveFolder;
            if (documentType == BRDocumentType.SAT)
            {
                var satConfig = new SatConfigBE();
                configProvider = new ConfigProvider();
                configProvider.Get(satConfig);
                saveFolder = satConfig.XmlPath;

                if (string.IsNullOrEmpty(saveFolder))
                {
                    var emptyPathResponse = new FunctionResponseExtension<string>(false);
                    emptyPathResponse.AppendError("O diretório destinado para os XML está vazio");
                    emptyPathResponse.CanShowErrorMessage = true;
                    return emptyPathResponse;
                }
            }
            else
            {
                saveFolder = Constant.GlobalApplicationBinaryFolder + "\\" + documentType.ToString();
            }

            if (!Directory.Exists(saveFolder))
            {
                var directoryNotFoundResponse = new FunctionResponseExtension<string>(false);
                directoryNotFoundResponse.AppendError("O diretório destinado para XML não existe");
                directoryNotFoundResponse.CanShowErrorMessage = true;
                return directoryNotFoundResponse;
            }


            return new FunctionResponseExtension<string>(true) { ResponseData = saveFolder };
        }


        private DocumentHeaderBE GetExtractDocumentHeader(BRExtractBE document)
        {
            DocumentHeaderProvider documentProvider = new DocumentHeaderProvider();
            // Falls back to the cancelled-headers table, so cancelled documents still supply their
            // date. The result is null if neither table holds the guid.
            DocumentHeaderBE docHeader = documentProvider.Get(document.Guid, "documentsheaders");

            if (docHeader == null)
            {
                docHeader = documentProvider.Get(document.Guid, "docheaderscanceled");
            }

            return docHeader;
        }

        private FunctionResponseExtension<string> VerifyPathExistence(string imagePath)
        {
            var fr = new FunctionResponseExtension<string>(true)
            {
                ResponseData = imagePath
            };

            // When the file is missing, Success stays true. The miss shows only in the appended
            // error, the Critical message type and the show flag.
            if (File.Exists(imagePath))
            {
                return fr;
            }

            var responseMessage = "Arquivos XML não encontrados";
            fr.AppendError(responseMessage);
            fr.MessageType = ViewMessageImage.Critical;
            fr.CanShowErrorMessage = true;

            return fr;
        }
    }
}
