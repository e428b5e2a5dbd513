/*
 * Turns sales documents into NFC-e XML requests, sends them through request objects built by
 * NFCeElementFactory, and tracks each document in a SalesNFCeBE record saved through SalesNFCeBO.
 * The batch Send writes the request XML under nfcePath, creates a record at Status 0 and a QR code
 * image for each document, then either registers EPEC events (Status 1) or sends the batch and
 * passes the parsed reply to SentNormal (Status 2). SentNormal then calls TriggerOffline, which
 * reloads Status 0 records and resends their documents as one batch flagged as offline.
 * VoidDocument registers a voiding event and sets Status 3. The other methods query service,
 * receipt and document status, skip a number range, and provide XML and certificate helpers.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using RalnoRa.Entities;
using RalnoRa.Entities.NFCe.Messages;
using EPEC = RalnoRa.Entities.NFCe.SchemaClasses.EPEC;
using RalnoRa.Entities.NFCe.SchemaClasses;
using RalnoRa.Entities.NFCe;
using RalnoRa.Utils;
using Entities = RalnoRa.Entities;
using Data = RalnoRa.Data;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using MessagingToolkit.QRCode.Codec;

namespace RalnoRa.Business
{
    /// <summary>
    /// Business object that handles NFC-e delivery, contingency, voiding and status queries.
    /// </summary>

    public class NFCeBO : IDisposable
    {
        /// <summary>
        /// Shared instance handed out by GetInstance; Dispose clears it, so the next GetInstance
        /// call builds a fresh object.
        /// </summary>
        private static NFCeBO _instance;
        public NFCeBO()
        {
        }
        /// <summary>
        /// Read once when the type is initialized; every request, response and EPEC file path below
        /// is combined with this base.
        /// </summary>
        static string nfcePath = SalesNFCeBE.NFCePath;
        /// <summary>
        /// Evaluated once at type initialization and not reassigned in this class, so later changes
        /// to the country code, the global NFC-e config or the terminal flag are not seen by Send
        /// or VoidDocument.
        /// </summary>
        static bool _isConfigurationSet = SolroMex.ClientCountryCode == 55 && GlobalVars.GlobalNfceConfig != null && IniFile.TerminalConfiguration.TerminalMisc.NFCeActive;

        // Public methods

        public static NFCeBO GetInstance()
        {
            // Created lazily on first request; the check and the assignment are not synchronized.
            if (_instance == null)
            {
                _instance = new NFCeBO();
            }
            return _instance;
        }
        public void Dispose()
        {
            // Clearing the static reference makes the next GetInstance create a new object.
            _instance = null;
            System.GC.SuppressFinalize(this);
        }

        public static void SendDemo()
        {
            string basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "docs");
            string certificatePath = Path.Combine(basePath, "certificate.pfx");
            string certificatePassword = "<certificate-password>";
            NFCeElementFactory factory = new NFCeElementFactory(certificatePath, certificatePassword, TAmb.Item2, TCodUfIBGE.Item35, "3.10");
            NFCeDelivery envioNFCe = factory.Create<TEnviNFe, NFCeDelivery>();

            envioNFCe.LotId = "1";
            envioNFCe.SyncInd = TEnviNFeIndSinc.Item1;
            envioNFCe.Documents = new List<NFCeDocument>();
            envioNFCe.Documents.Add(NFCeDocument.FromSalesDocument<TEnviNFe>(null, envioNFCe, false));

            envioNFCe.ToXML(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "xd.xml"));

            string response = envioNFCe.Send();

            TRetEnviNFe retorno = StringToClass<TRetEnviNFe>(response);
        }
        /// <summary>
        /// Send a NFC-e.
        /// Triggers OFFLINE.
        /// </summary>
        public static bool Send(DocumentHeaderBE header, List<DocumentBodyBE> bodyList)
        {
            // Returns false without touching anything when NFC-e is not configured or the invoice
            // type is not one of "FT", "FR" or "FS"; only those three types reach the batch Send.
            if (!_isConfigurationSet)
            {
                return false;
            }
            if (!header.InvoiceType.Equals("FT") && !header.InvoiceType.Equals("FR") && !header.InvoiceType.Equals("FS"))
            {
                return false;
            }
            // Converts the legacy header and body entities into the SalesDocument model used by
            // NFCeDocument.
            SalesDocument document = new RalnoRa.Data.SalesDocumentProvider().BuildFromOldEntities<SalesDocument>(header, bodyList, true, false);
            try
            {
                // Uses the global configuration; the record created inside is later read back by
                // the header Guid.
                Send(document, GlobalVars.GlobalNfceConfig);

                // Stores only the file name, built the same way GenerateQRCodeImage builds it: an
                // identifier "FR A/7" becomes "FR A-7-QRCode.png".
                header.SatQrcodeHolder = document.DocumentIdentifier.Replace("/", "-") + "-QRCode.png";
                var nfce = SalesNFCeBO.GetInstance().Get(header.Guid);
                header.SatAccessKeyHolder = nfce.AccessKey;
            }
            catch (Exception ex)
            {
                // On any failure the NFC-e record for this document is deleted through SalesNFCeBO
                // before the exception is rethrown, so a failed send does not leave a pending
                // record behind.
                SalesNFCeBO.GetInstance().Delete(document);
                throw ex;
            }
            return true;
        }
        /// <summary>
        /// Wraps the single document and its optional existing record into lists so the batch
        /// overload handles both cases; a null record leaves the list null, and the batch method
        /// then creates one.
        /// </summary>
        public static bool Send(SalesDocument document, NFCeConfigBE NFCeConfig, SalesNFCeBE salesNFCe = null)
        {
            List<SalesDocument> documentList = new List<SalesDocument>();
            documentList.Add(document);
            List<SalesNFCeBE> salesNFCeList = null;
            if (salesNFCe != null)
            {
                salesNFCeList = new List<SalesNFCeBE>();
                salesNFCeList.Add(salesNFCe);
            }
            return Send(documentList, NFCeConfig, salesNFCeList);
        }
        public static bool Send(List<SalesDocument> documents, NFCeConfigBE NFCeConfig, List<SalesNFCeBE> salesNFCeList, bool triggeredByOffline = false)
        {
            if (documents == null || !_isConfigurationSet)
            {
                return false;
            }
            // Rejects the whole batch with false if any document is not "FT", "FR" or "FS", before
            // any XML file or record is written.
            for (int i = documents.Count - 1; i >= 0; i--)
            {
                SalesDocument document = documents[i];
                if (!document.InvoiceType.Equals("FT") && !document.InvoiceType.Equals("FR") && !document.InvoiceType.Equals("FS"))
                {
                    return false;
                }
            }

            NFCeElementFactory factory = new NFCeElementFactory( GlobalVars.GlobalNfceConfig);
            NFCeDelivery envioNFCe = factory.Create<TEnviNFe, NFCeDelivery>();

            // The lot id is always "1"; documents in one batch are matched to records and source
            // documents only by list position.
            envioNFCe.LotId = "1";
            envioNFCe.Documents = NFCeDocument.FromSalesDocuments<TEnviNFe>(documents, envioNFCe, triggeredByOffline);
            envioNFCe.SyncInd = TEnviNFeIndSinc.Item1;

            // Offline resends use the other synchronization value, so the reply can come back as
            // either of the two shapes handled below.
            if (triggeredByOffline)
            {
                envioNFCe.SyncInd = TEnviNFeIndSinc.Item0;
            }

            // The same base name prefixes the request ("envio.xml"), response ("resposta.xml") and
            // receipt ("validação.xml") files, so all files of one batch sit together.
            string fileNameBase = SalesNFCeBE.GetFileNameBaseFrom(documents);
            envioNFCe.ToXML(Path.Combine(nfcePath, fileNameBase + "envio.xml"));

            if (salesNFCeList == null)
            {
                salesNFCeList = new List<SalesNFCeBE>();
            }
            // A new record is created only where the list has no entry for that position yet;
            // records passed in by TriggerOffline or the single-document overload are reused as
            // they are.
            for (int i = 0; i < envioNFCe.Documents.Count; i++)
            {
                var document = envioNFCe.Documents[i];
                if (salesNFCeList.Count == i || salesNFCeList[i] == null)
                {
                    var nfce = new SalesNFCeBE();
                    // The access key is the document Id with "NFe" removed, e.g. "NFe123" gives
                    // "123"; CheckDeliveryStatus later reads the state code from its first two
                    // characters.
                    nfce.AccessKey = envioNFCe.Documents[i].Info.Id.Replace("NFe", "");
                    nfce.QRCode = envioNFCe.Documents[i].QrCode;
                    nfce.DocumentGuid = documents[i].Guid.ToString();
                    // Status 0 means pending: TriggerOffline collects every Status 0 record for
                    // resending.
                    nfce.Status = 0;
                    nfce.ReceiptNumber = "";
                    // Image failures are logged inside GenerateQRCodeImage and do not stop the
                    // send.
                    GenerateQRCodeImage(documents[i], nfce.QRCode);
                    salesNFCeList.Add(nfce);
                    // New records are saved with true here; every later update in this class
                    // passes false.
                    SalesNFCeBO.GetInstance().Save(nfce, true);
                }
            }

            // In contingency mode the batch itself is never sent: each document gets its own EPEC
            // event, matched to its record by index, and the first EPEC failure throws and leaves
            // the remaining documents unregistered.
            if (NFCeConfig.ContingencyEnabled)
            {
                for (int i = 0; i < documents.Count; i++)
                {
                    SendEPEC(documents[i], NFCeConfig, salesNFCeList[i]);
                }
                return true;
            }

            // delivery stays null when Send throws; the exception text is kept and placed in front
            // of the communication error message.
            string delivery = null;
            string error = "";
            try
            {
                delivery = envioNFCe.Send();
            }
            catch (Exception ex)
            {
                error = ex.Message + "\n\n";
                Log.Write(ex);
            }
            // With offline mode enabled, a failed send is not an error: the records are reset to
            // Status 0 and the method returns true, leaving them for TriggerOffline.
            if (delivery == null)
            {
                if (NFCeConfig.OfflineEnabled)
                {
                    return WasOffline(envioNFCe, salesNFCeList, documents);
                }
                throw new Exception(error + "Erro de Comunicação. Verifique a sua ligação à Internet.");
            }
            // The reply type is chosen by its root element; a reply starting with neither prefix
            // is not parsed and the method still returns true.
            if (delivery.StartsWith("<retEnviNFe"))
            {
                // Sincrono
                TRetEnviNFe response = StringToClass<TRetEnviNFe>(delivery);
                ToXML(response, Path.Combine(nfcePath, fileNameBase + "resposta.xml"));
                SentNormal(envioNFCe, response, salesNFCeList, documents, fileNameBase);
            }
            else if (delivery.StartsWith("<retConsReciNFe"))
            {
                // Assincrono
                TRetConsReciNFe response = StringToClass<TRetConsReciNFe>(delivery);
                ToXML(response, Path.Combine(nfcePath, fileNameBase + "resposta.xml"));
                SentNormal(envioNFCe, response, salesNFCeList, documents, fileNameBase);
            }
            return true;
        }
        public static bool SendEPEC(SalesDocument document, NFCeConfigBE NFCeConfig, SalesNFCeBE salesNFCe)
        {
            // Relative path "year\month\identifier-", e.g. an identifier "FR 1/5" dated in March
            // gives "<year>\3\FR 1-5-"; the month is not zero-padded.
            string fileNameBase = Path.Combine(document.OsDate.Year.ToString(), document.OsDate.Month.ToString(), document.DocumentIdentifier.Replace("/", "-") + "-");
            
            NFCeElementFactory factory = new NFCeElementFactory( NFCeConfig);
            NFCeEPECDelivery epecDelivery = factory.Create<EPEC.TEnvEvento, NFCeEPECDelivery>();

            epecDelivery.LotId = "1";
            // UFCode and OrganCode are both cast from the same integer in the configuration.
            epecDelivery.UFCode = (TCodUfIBGE)NFCeConfig.UFCode;
            epecDelivery.Documents = new List<NFCeEPECDocument>();

            NFCeEPECDocument fEvent = factory.Create<EPEC.TEvento, NFCeEPECDocument>();
            fEvent.AccessKey = salesNFCe.AccessKey;
            fEvent.CPFOrCNPJ = NFCeConfig.CPFOrCNPJ;
            // The event time is the local clock at the moment of sending.
            fEvent.EventTime = DateTime.Now;
            fEvent.OrganCode = (EPEC.TCOrgaoIBGE)NFCeConfig.UFCode;
            fEvent.IE = NFCeConfig.IE;
            epecDelivery.Documents.Add(fEvent);

            // The request is written before sending, so it is kept even when sending fails.
            epecDelivery.ToXML(Path.Combine(nfcePath, fileNameBase + "epec.xml"));

            string epecDelivery2 = epecDelivery.Send();
            // A null reply throws before anything is saved, so the record keeps its previous
            // status.
            if (epecDelivery2 == null)
            {
                throw new Exception("Erro de Comunicação. Verifique a sua ligação à Internet.");
            }
            // The raw reply is a string, so ToXML serializes it as a string value; the file holds
            // the reply text as escaped content rather than as its own XML document.
            ToXML(epecDelivery2, Path.Combine(nfcePath, fileNameBase + "epec-resposta.xml"));

            EPEC.TRetEnvEvento response = StringToClass<EPEC.TRetEnvEvento>(epecDelivery2);
            // Only cStat "128" is accepted; any other value throws with the document identifier
            // and the reply's reason, leaving the record unchanged.
            if (response.cStat != "128")
            {
                throw new Exception(document.DocumentIdentifier + "\n" + response.xMotivo);
            }

            // The protocol number of the first returned event becomes the record's ReceiptNumber,
            // and Status 1 marks it as registered by EPEC.
            salesNFCe.ReceiptNumber = response.retEvento[0].infEvento.nProt;
            salesNFCe.Status = 1;
            SalesNFCeBO.GetInstance().Save(salesNFCe, false);

            return true;
        }
        public static void SentNormal(NFCeDelivery envioNFCe, Object deliveryResponseObject, List<SalesNFCeBE> salesNFCeList, List<SalesDocument> documents, string fileName)
        {
            // Both reply shapes are reduced to a batch status, a reason and one receipt so the
            // checks below work the same way for either.
            var responseStatus = "0";
            var responseReason = "0";
            TProtNFe receipt = null;
            if (deliveryResponseObject is TRetEnviNFe)
            {
                var resultTypo = (TRetEnviNFe)deliveryResponseObject;
                responseStatus = resultTypo.cStat;
                responseReason = resultTypo.xMotivo;
                // When the synchronous reply carries no TProtNFe item, a receipt is built holding
                // only the reply's reception time, which is all the multi-document branch reads.
                if (resultTypo.Item is TProtNFe)
                {
                    receipt = (TProtNFe)resultTypo.Item;
                }
                else
                {
                    receipt = new TProtNFe();
                    receipt.infProt = new TProtNFeInfProt();
                    receipt.infProt.dhRecbto = DateTime.Parse(resultTypo.dhRecbto);
                }
            }
            else if (deliveryResponseObject is TRetConsReciNFe)
            {
                var resultTypo = (TRetConsReciNFe)deliveryResponseObject;
                responseStatus = resultTypo.cStat;
                responseReason = resultTypo.xMotivo;
                // Only the first protocol of the asynchronous reply is used.
                if (resultTypo.protNFe != null && resultTypo.protNFe.Length > 0)
                {
                    receipt = (TProtNFe)resultTypo.protNFe[0];
                }
            }

            if (envioNFCe.Documents.Count == 1)
            {
                // A single-document batch must pass three checks in order: batch status "104", a
                // receipt present, receipt cStat "100"; each failure throws and the record is not
                // updated.
                if (responseStatus != "104")
                {
                    throw new Exception(documents[0].DocumentIdentifier + "\n" + responseReason);
                }
                if (receipt == null)
                {
                    throw new Exception(documents[0].DocumentIdentifier + "\nNão foi atribuído um recibo a este documento, pela SEFAZ.");
                }
                if (receipt.infProt.cStat != "100")
                {
                    throw new Exception("Código " + receipt.infProt.cStat + " - " + receipt.infProt.xMotivo);
                }
                // On success the record gets the protocol number, Status 2 and the reception time,
                // and the receipt is saved as "validação.xml" next to the request.
                salesNFCeList[0].ReceiptNumber = receipt.infProt.nProt;
                salesNFCeList[0].Status = 2;
                salesNFCeList[0].DeliveryDate = receipt.infProt.dhRecbto;

                ToXML(receipt, Path.Combine(nfcePath, fileName + "validação.xml"));
                SalesNFCeBO.GetInstance().Save(salesNFCeList[0], false);
            }
            else
            {
                // A multi-document batch must return status "103"; every record then gets Status 2
                // and the reception time of the one receipt, but no per-document protocol number.
                if (responseStatus != "103")
                {
                    throw new Exception(fileName + "\n" + responseReason);
                }
                foreach (var nfceItem in salesNFCeList)
                {
                    nfceItem.Status = 2;
                    nfceItem.DeliveryDate = receipt.infProt.dhRecbto;
                    SalesNFCeBO.GetInstance().Save(nfceItem, false);
                }
            }
            // After a successful send, pending records are retried; errors are only logged and
            // printed, so they never undo the current success. TriggerOffline calls Send, which
            // reaches this method again, so the chain continues while GetAll(0) returns records.
            try
            {
                TriggerOffline();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Resets each record to Status 0 and saves it, so TriggerOffline picks it up later; the
        /// batch and document lists are not read.
        /// </summary>
        public static bool WasOffline(NFCeDelivery envioNFCe, List<SalesNFCeBE> salesNFCeList, List<SalesDocument> documents)
        {
            foreach (var nfceItem in salesNFCeList)
            {
                nfceItem.Status = 0;
                SalesNFCeBO.GetInstance().Save(nfceItem, false);
            }
            return true;
        }
        /// <summary>
        /// Loads every Status 0 record and the sales document behind each, then resends them as one
        /// batch flagged as offline.
        /// </summary>
        public static void TriggerOffline()
        {
            List<SalesNFCeBE> salesNFCe = SalesNFCeBO.GetInstance().GetAll(0);
            List<SalesDocument> documents = new List<SalesDocument>();
            var repo = new Data.SalesDocumentProvider();
            // Walking backwards lets RemoveAt drop records whose document is gone without shifting
            // unvisited items, and Insert(0) keeps documents in the same order as the remaining
            // records, which Send pairs by index. Example: records [A, B, C] with B's document
            // missing end as [A, C] and [docA, docC].
            for (int i = salesNFCe.Count - 1; i >= 0; i--)
            {
                var nfce = salesNFCe[i];
                // Guid.Parse throws on a malformed DocumentGuid, and the exception leaves
                // TriggerOffline.
                var sales = repo.Get<SalesDocument>(Guid.Parse(nfce.DocumentGuid));
                if (sales != null)
                {
                    documents.Insert(0, sales);
                }
                else
                {
                    salesNFCe.RemoveAt(i);
                }
            }
            if (documents.Count > 0 && salesNFCe.Count == documents.Count)
            {
                // Because the record list is non-empty and aligned with the documents, Send reuses
                // these records instead of creating new ones.
                Send(documents, GlobalVars.GlobalNfceConfig, salesNFCe, true);
            }
        }
        /// <summary>
        /// Renders the QR text as a PNG and returns its path, or an empty string when anything
        /// fails; the exception is logged, not rethrown.
        /// </summary>
        public static string GenerateQRCodeImage(SalesDocument document, string qrcode)
        {
            string galleryPath;
            try
            {
                QRCodeEncoder qE = new QRCodeEncoder();
                qE.QRCodeBackgroundColor = System.Drawing.Color.White;
                qE.QRCodeForegroundColor = System.Drawing.Color.Black;
                // Byte encoding, scale 2 and error correction level H are fixed; the image size
                // follows from the QR text length and these settings.
                qE.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                qE.QRCodeScale = 2;
                qE.QRCodeVersion = 0;
                qE.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.H;
                string encodeString = qrcode;
                Image image = qE.Encode(encodeString);
                // The name is appended directly to Constant.PathImage with no separator added, so
                // that value must already end in one; an existing file of the same name is deleted
                // and replaced.
                galleryPath = Constant.PathImage + document.DocumentIdentifier.Replace("/", "-")+"-QRCode.png";
                if (File.Exists(galleryPath))
                {
                    File.Delete(galleryPath);
                }
                image.Save(galleryPath);
            }
            catch (Exception e)
            {
                Log.Write(e);
                galleryPath = string.Empty;
            }
            return galleryPath;
        }

        /// <summary>
        /// Queries the service status for the configured state and environment; unlike Send it does
        /// not check _isConfigurationSet.
        /// </summary>
        public static TRetConsStatServ CheckServiceStatus(NFCeConfigBE NFCeConfig)
        {
            NFCeElementFactory factory = new NFCeElementFactory( NFCeConfig);
            NFCeServiceStatus statusService = factory.Create<TConsStatServ, NFCeServiceStatus>();

            statusService.UFCode = (TCodUfIBGE)NFCeConfig.UFCode;
            statusService.AmbientType = (TAmb)NFCeConfig.AmbientType;
            statusService.ServerVersion = 2;

            string response = statusService.Send();

            // StringToClass throws on a null reply (StringReader rejects null) or on a root
            // element that does not match TRetConsStatServ.
            return StringToClass<TRetConsStatServ>(response);
        }
        /// <summary>
        /// Como validar:
        /// - retornado com o protocolo, o cStat Stat=104 e protNFe/infProtNFe/cStat = 100;
        /// </summary>
        public static TRetConsReciNFe CheckDeliveryStatus(SalesNFCeBE salesNFCe, NFCeConfigBE NFCeConfig)
        {
            NFCeElementFactory factory = new NFCeElementFactory( NFCeConfig);
            NFCeDocumentVerification verification = factory.Create<TConsReciNFe, NFCeDocumentVerification>();

            verification.AmbientType = (TAmb)NFCeConfig.AmbientType;
            // The state code is the first two characters of the access key, e.g. a key starting
            // "35" gives code 35; int.Parse throws if they are not digits.
            verification.UFCode = (TCodUfIBGE)int.Parse(salesNFCe.AccessKey.Substring(0, 2));
            // The stored ReceiptNumber is sent as the response key, so this query only works for a
            // record that already has one.
            verification.ResponseKey = salesNFCe.ReceiptNumber;

            string response = verification.Send();

            return StringToClass<TRetConsReciNFe>(response);
        }
        public static TRetConsSitNFe CheckDocumentStatus(NFCeConfigBE NFCeConfig, string key)
        {
            NFCeElementFactory factory = new NFCeElementFactory( NFCeConfig);
            NFCeDocumentStatus statusDocument = factory.Create<TConsSitNFe, NFCeDocumentStatus>();

            statusDocument.UFCode = (TCodUfIBGE)NFCeConfig.UFCode;
            statusDocument.AmbientType = (TAmb)NFCeConfig.AmbientType;
            statusDocument.ServerVersion = 2;
            // The key is sent unchanged; callers pass the bare access key as stored on the record.
            statusDocument.NFCeKey = key;

            string response = statusDocument.Send();

            return StringToClass<TRetConsSitNFe>(response);
        }
        public static TRetInutNFe IgnoreNumeration(NFCeConfigBE NFCeConfig, int startNumber, int endNumber, int docSerie, string reason, int year)
        {
            NFCeElementFactory factory = new NFCeElementFactory( NFCeConfig);
            NFCeIgnore ignore = factory.Create<TInutNFe, NFCeIgnore>();

            ignore.CNPJ = NFCeConfig.CPFOrCNPJ;
            // Keeps the third and fourth characters of the year, e.g. 1987 gives "87"; a year with
            // fewer than four digits makes Substring throw.
            ignore.Year = year.ToString().Substring(2, 2);
            ignore.NFNumberStart = startNumber.ToString();
            ignore.NFNumberEnd = endNumber.ToString();
            ignore.Serie = docSerie.ToString();
            ignore.Reason = reason;

            string response = ignore.Send();

            return StringToClass<TRetInutNFe>(response);
        }
        public static bool VoidDocument(DocumentHeaderBE header, List<DocumentBodyBE> bodyList, SalesNFCeBE salesNFCe)
        {
            // Returns false when NFC-e is not configured and true without doing anything when the
            // document has no NFC-e record.
            if (!_isConfigurationSet)
            {
                return false;
            }
            if (salesNFCe == null)
            {
                return true;
            }
            SalesDocument document = new RalnoRa.Data.SalesDocumentProvider().BuildFromOldEntities<SalesDocument>(header, bodyList, true, false);
            // The header's StatusReason is sent as the justification for the voiding event.
            VoidDocument(document, GlobalVars.GlobalNfceConfig, salesNFCe, header.StatusReason);

            return true;
        }
        public static bool VoidDocument(SalesDocument document, NFCeConfigBE NFCeConfig, SalesNFCeBE salesNFCe, string justification)
        {
            if (!_isConfigurationSet)
            {
                return false;
            }
            // Unlike the header overload, a missing record is an error here.
            if (salesNFCe == null)
            {
                throw new ArgumentNullException("salesNFCe", "Dados NFCE não podem ser nulos");
            }
            NFCeElementFactory factory = new NFCeElementFactory( NFCeConfig);
            NFCeVoidDelivery voidDelivery = factory.Create<TEnvEvento, NFCeVoidDelivery>();

            voidDelivery.LotId = "1";
            voidDelivery.UFCode = (TCodUfIBGE)NFCeConfig.UFCode;
            voidDelivery.Documents = new List<NFCeVoidDocument>();

            NFCeVoidDocument voidEvent = factory.Create<TEvento, NFCeVoidDocument>();
            voidEvent.AccessKey = salesNFCe.AccessKey;
            voidEvent.CPFOrCNPJ = NFCeConfig.CPFOrCNPJ;
            voidEvent.EventTime = DateTime.Now;
            voidEvent.OrganCode = (TCOrgaoIBGE)NFCeConfig.UFCode;
            voidEvent.Justification = justification;
            // The voiding event needs the protocol number stored when the document was accepted or
            // registered.
            voidEvent.ReceiptNumber = salesNFCe.ReceiptNumber;
            voidDelivery.Documents.Add(voidEvent);

            // The request goes under nfcePath, while the response below is written under the
            // current directory's "NFCe" folder with a year and month path.
            voidDelivery.ToXML(Path.Combine(nfcePath, SalesNFCeBE.GetFileNameBaseFrom(document) + "anulação.xml"));

            string response = voidDelivery.Send();
            if (response == null)
            {
                throw new Exception("Erro de Comunicação. Verifique a sua ligação à Internet.");
            }

            EPEC.TRetEnvEvento responseEvent = StringToClass<EPEC.TRetEnvEvento>(response);

            ToXML(responseEvent, Path.Combine(Directory.GetCurrentDirectory(), "NFCe", document.OsDate.Year.ToString(), document.OsDate.Month.ToString(), document.DocumentIdentifier.Replace("/", "-") + "-anulação-resposta.xml"));
            // Only cStat "128" is accepted; on any other value the record keeps its status and the
            // reason is thrown with the document identifier.
            if (responseEvent.cStat != "128")
            {
                throw new Exception(document.DocumentIdentifier + "\n" + responseEvent.xMotivo);
            }

            // Status 3 marks the record as voided; the cancellation time is the local clock.
            salesNFCe.Status = 3;
            salesNFCe.CancelationDate = DateTime.Now;
            SalesNFCeBO.GetInstance().Save(salesNFCe, false);
            return true;
        }
        /// <summary>
        /// Loads one header and its bodies with fixed arguments and converts them; a missing header
        /// or body list, or any exception (which is logged), gives null.
        /// </summary>
        private static SalesDocument LoadDocument()
        {
            try
            {
                DocumentHeaderBE documentHeaderBE = DocumentHeaderBO.GetInstance().DbSelect(1, 1, 1, "documentsheaders");

                List<DocumentBodyBE> documentBodyBEList = DocumentBodyBO.GetInstance().GetAllDocumentBodyOf(1, 1, 1, "documentsbodys");

                var repo = new Data.SalesDocumentProvider();

                if (documentHeaderBE == null || documentBodyBEList == null)
                {
                    return null;
                }

                return repo.BuildFromOldEntities<SalesDocument>(documentHeaderBE, documentBodyBEList, true, false);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }


        // Helpers

        public static bool ToXML(object obj, string xmlLocation)
        {
            // Returns false instead of throwing on any failure, such as a missing directory or a
            // type XmlSerializer cannot handle; callers in this class ignore the result, so a file
            // that cannot be written never stops a send.
            try
            {
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                XmlWriterSettings settings = new XmlWriterSettings();
                // No XML declaration, no indentation and UTF-8 output; character checking is off,
                // so characters invalid in XML do not throw while writing.
                settings.OmitXmlDeclaration = true;
                settings.Indent = false;
                settings.Encoding = System.Text.Encoding.UTF8;
                settings.CheckCharacters = false;
                // XmlWriter.Create with a path creates or overwrites the file, but the directory
                // must already exist.
                using (XmlWriter xmlWriter = XmlWriter.Create(xmlLocation, settings))
                {
                    serializer.Serialize(xmlWriter, obj, ns);
                    xmlWriter.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static T FromXML<T>(string xmlLocation) where T : class
        {
            // A missing file gives null; a file that exists but does not deserialize as T throws.
            if (!File.Exists(xmlLocation))
            {
                return null;
            }
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (FileStream fs = new FileStream(xmlLocation, FileMode.Open))
            {
                T result = (T)ser.Deserialize(fs);
                return result;
            }
        }
        public static T StringToClass<T>(string input) where T : class
        {
            // The input's root element must match T's XML root, otherwise Deserialize throws
            // InvalidOperationException.
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (StringReader sr = new StringReader(input))
            {
                T result = (T)ser.Deserialize(sr);
                return result;
            }
        }

        // Certificate helpers

        public static class Certificate
        {
            public static System.Security.Cryptography.X509Certificates.X509Certificate2 GetFromStore(string numeroSerial, string senha = null)
            {
                // Searches the current user's personal store for a serial number, ignoring case;
                // an empty serial or no match throws.
                if (string.IsNullOrEmpty(numeroSerial))
                {
                    throw new Exception("O nº de série do certificado não foi informado para a função ObterDoRepositorio!");
                }
                System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = null;
                System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);

                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.MaxAllowed);

                System.Security.Cryptography.X509Certificates.X509Certificate2Enumerator certificateEnumerator = store.Certificates.GetEnumerator();
                while (certificateEnumerator.MoveNext())
                {
                    System.Security.Cryptography.X509Certificates.X509Certificate2 cert = certificateEnumerator.Current;
                    // When several certificates share the serial, the last one enumerated is kept.
                    if (cert.SerialNumber != null && cert.SerialNumber.ToUpper().Equals(numeroSerial.ToUpper(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        certificate = cert;
                    }
                }
                if (certificate == null)
                {
                    throw new Exception(string.Format("Certificado digital nº {0} não encontrado!", numeroSerial.ToUpper()));
                }
                // The store is closed only after a match is found; the certificate object stays
                // usable after closing.
                store.Close();

                // Without a password the certificate is returned exactly as found in the store.
                if (string.IsNullOrEmpty(senha))
                {
                    return certificate;
                }

                // The password is copied into a SecureString because CspParameters takes the key
                // password in that form.
                System.Security.SecureString pass = new System.Security.SecureString();
                char[] passwordChars = senha.ToCharArray();
                foreach (char c in passwordChars)
                {
                    // For each character, append it.
                    pass.AppendChar(c);
                }

                // Only keys held by RSACryptoServiceProvider are reopened with the password; any
                // other key type returns the certificate unchanged.
                System.Security.Cryptography.RSACryptoServiceProvider prov = certificate.PrivateKey as System.Security.Cryptography.RSACryptoServiceProvider;
                if (prov == null)
                {
                    return certificate;
                }

                // Opens the same key container with the password and attaches the new provider as
                // the private key, so later use of the key goes through this password-bearing
                // provider.
                System.Security.Cryptography.CspParameters cspParameters = new System.Security.Cryptography.CspParameters(prov.CspKeyContainerInfo.ProviderType, prov.CspKeyContainerInfo.ProviderName, prov.CspKeyContainerInfo.KeyContainerName, null, pass);
                System.Security.Cryptography.RSACryptoServiceProvider rsaCryptoContainer = new System.Security.Cryptography.RSACryptoServiceProvider(cspParameters);
                certificate.PrivateKey = rsaCryptoContainer;
                return certificate;
            }
            public static System.Security.Cryptography.X509Certificates.X509Certificate2 GetFromFile(string arquivo, string senha)
            {
                // A missing file throws; a wrong password or unreadable file throws from the
                // X509Certificate2 constructor.
                if (!File.Exists(arquivo))
                {
                    throw new Exception(string.Format("Certificado digital {0} não encontrado!", arquivo));
                }
                // MachineKeySet places the imported private key in the machine key store rather
                // than the current user's.
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(arquivo,
                    senha, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.MachineKeySet);

                return cert;
            }
        }
    }
}
