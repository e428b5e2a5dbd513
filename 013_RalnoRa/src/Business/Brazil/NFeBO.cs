/*
 * Turns sales documents into NF-e 4.00 lots, sends them to the fiscal web service, and records
 * each outcome on a SalesNFCeBE record with XML files and optional backup copies. The static
 * wrappers check IsActive and that the global config's ServerVersion is v400, then hand off to
 * Version4, which builds messages through NFeElementFactory from the global fiscal config plus an
 * NFeConfigBE. Version4.Send saves the record and writes, backs up and schema-checks the XML
 * before sending; it then parses the reply and passes it to SentNormal, which checks the status
 * codes and updates the record. Void and correction-letter events follow the same build, write,
 * send and check path. State shared across calls lives in GlobalVars and in the static NextCFOP
 * and _lastSyncDate fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Utils;
using RalnoRa.Entities.Brazil.NFCe;
using RalnoRa.Entities.Brazil.NFe.Messages;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using System.Text;
using System.Threading;
using System.Xml;
using static RalnoRa.Utils.GlobalVars;
using static RalnoRa.Utils.IniFile;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// Holds a lazily created shared instance plus static entry points; all NF-e work is static, so
    /// the instance carries no state of its own.
    /// </summary>
    public class NFeBO : IDisposable
    {
        /// <summary>
        /// Created on the first GetInstance call and set back to null by Dispose, so the next
        /// GetInstance builds a new object.
        /// </summary>
        private static NFeBO _instance = null;

        /// <summary>
        /// Returns the same object on every call until Dispose clears the static field.
        /// </summary>
        public static NFeBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new NFeBO();
            }

            return _instance;
        }

        public void Dispose()
        {
            // Clearing the static reference detaches this object from the singleton even though no
            // other resources are released here.
            _instance = null;
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Read by the header/body overload of Version4.Send as its forced CFOP and reset to 0 only
        /// after that send returns normally; if the send throws, the value stays set for the next
        /// attempt.
        /// </summary>
        public static int NextCFOP = 0;

        /// <summary>
        /// Initialized once when the type is first used, so a later change to SalesNFCeBE.NFePath
        /// does not reach the schema folder path built from this field.
        /// </summary>
        static string nfePath = SalesNFCeBE.NFePath;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first Send of a process always writes the module log
        /// entry.
        /// </summary>
        private static DateTime _lastSyncDate;

        /// <summary>
        /// Operations for the 4.00 message layout; each builds a fresh factory from
        /// GlobalBrazilFiscalConfig and the config passed in or the global one.
        /// </summary>
        public class Version4
        {
            #region Methods

            /// <summary>
            /// Adapter for the older header/body entities: it builds a SalesDocument, sends it
            /// through the main overload, then copies the saved access key back onto
            /// header.SatAccessKeyHolder. If any step fails, the NFe record for the document is
            /// deleted and the exception is rethrown with its original stack.
            /// </summary>
            public static NFeDelivery4 Send(DbUniversal dbContext, NFeConfigBE NFeConfig, DocumentHeaderBE header, List<DocumentBodyBE> bodyList)
            {
                if (!IsActive)
                    return null;

                // Only these five invoice types produce an NF-e; any other type returns null
                // before anything is built or saved.
                if (!header.InvoiceType.Equals("FT") &&
                    !header.InvoiceType.Equals("FR") &&
                    !header.InvoiceType.Equals("FS") &&
                    !header.InvoiceType.Equals("DI") &&
                    !header.InvoiceType.Equals("NC"))
                    return null;

                SalesDocument document = new SalesDocumentProvider(dbContext).BuildFromOldEntities<SalesDocument>(header, bodyList, true, false);

                NFeDelivery4 nfe = null;

                SalesNFCeBO salesNFCeBO = new SalesNFCeBO(dbContext);

                try
                {
                    nfe = Send(document, NFeConfig, null, false, NextCFOP);
                    NextCFOP = 0;

                    // The inner Send has just saved a record for this document's Guid, so the
                    // lookup is expected to find it and the first match is taken.
                    SalesNFCeBE nfce = salesNFCeBO.Get(header.Guid)[0];
                    header.SatAccessKeyHolder = nfce.AccessKey;
                }
                catch (Exception ex)
                {
                    // Removing the record means a failed send leaves nothing that later code would
                    // treat as pending or sent.
                    salesNFCeBO.Delete(document);
                    throw;
                }
                return nfe;
            }

            /// <summary>
            /// Main send path. If salesNFCe is null a new record is inserted; otherwise an existing
            /// record, as in an offline retry, is updated with the regenerated key and QR code. The
            /// XML is written, backed up and schema-checked before the network call, and SentNormal
            /// then decides the final status.
            /// </summary>
            public static NFeDelivery4 Send(SalesDocument document, NFeConfigBE NFeConfig, SalesNFCeBE salesNFCe, bool triggeredByOffline, int forcedCFOP = 0)
            {
                if (document == null || !IsActive)
                    return null;

                if (!document.InvoiceType.Equals("FT") &&
                    !document.InvoiceType.Equals("FR") &&
                    !document.InvoiceType.Equals("FS") &&
                    !document.InvoiceType.Equals("DI") &&
                    !document.InvoiceType.Equals("NC"))
                    return null;

                var nfeFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, NFeConfig);

                //need to kick the counter, pointing to the next available number.
                if (document.TypeEntity.InvoiceType == "NC")
                    SetNCCounterFromNFECounter(document);

                // For NC documents SetNCCounterFromNFECounter must run before this point, because
                // it can set document.Number, which FromSalesDocuments then uses to build the
                // document.
                var envioNFCe = nfeFactory.Create<TEnviNFe, NFeDelivery4>();
                // Each lot built in this file carries a single document, so the lot id is always
                // "1".
                envioNFCe.LotId = "1";
                envioNFCe.Documents = NFeDocument4.FromSalesDocuments<TEnviNFe>(document, envioNFCe, forcedCFOP);
                // SentNormal only polls for a delivery receipt when SyncInd is Item0, so a lot
                // sent with Item1 is expected to get its result in the direct reply.
                envioNFCe.SyncInd = TEnviNFeIndSinc.Item1;


                // The access key is the document Id with its "NFe" prefix removed; for example, Id
                // "NFe3519..." becomes "3519...". A new record is inserted with status Unknown and
                // an empty receipt number until SentNormal fills them in.
                if (salesNFCe == null)
                {
                    salesNFCe = new SalesNFCeBE();
                    salesNFCe.AccessKey = envioNFCe.Documents[0].Info.Id.Replace("NFe", "");
                    salesNFCe.QRCode = envioNFCe.Documents[0].QrCode; ;
                    salesNFCe.DocumentGuid = document.Guid.ToString();
                    salesNFCe.Status = BRFiscalDocumentStatus.Unknown;
                    salesNFCe.ReceiptNumber = "";
                    salesNFCe.DocumentType = BRDocumentType.NFe;

                    // The second argument is true here for the first save of a new record and
                    // false in the update branch below.
                    SalesNFCeBO.GetInstance().Save(salesNFCe, true);
                }
                else
                {
                    salesNFCe.QRCode = envioNFCe.Documents[0].QrCode;
                    salesNFCe.AccessKey = envioNFCe.Documents[0].Info.Id.Replace("NFe", "");
                    SalesNFCeBO.GetInstance().Save(salesNFCe, false);
                }


                // Links the record to the built document so later code can reach it from the lot.
                envioNFCe.Documents[0].SalesNFCe = salesNFCe;


                // write to XML File
                string fileName = SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "NFe.xml");

                // The file must exist before Backup.This, which copies from fileName rather than
                // serializing its object argument.
                envioNFCe.ToXML(fileName);

                string backupLocation = Backup.GetFileNameFrom(document, salesNFCe, string.Empty, "NFe.xml");
                Backup.This(envioNFCe, fileName, backupLocation);

                string integrityError = string.Empty;

                try
                {
                    // If validation itself throws, the error is only logged and integrityError
                    // stays empty, so the lot is still sent; only returned error text stops the
                    // send.
                    integrityError = envioNFCe.CheckXMLIntegrity(Path.Combine(nfePath, "Schemas"), fileName);
                }
                catch (Exception e)
                {
                    Log.Write(e);	
                }			

                if (!string.IsNullOrEmpty(integrityError))
                {
                    Log.Write(integrityError);
                    throw new Exception("Foi detetado um erro de schema nesta nota:\n\n" + integrityError);
                }

                // SentNormal works on parallel lists so that it can handle multi-document lots;
                // here each list holds the one document.
                List<SalesNFCeBE> salesNFCeList = new List<SalesNFCeBE>();
                salesNFCeList.Add(salesNFCe);

                List<SalesDocument> salesDocList = new List<SalesDocument>();
                salesDocList.Add(document);


                string response = null;
                // Any exception from the network call is logged and leaves response null, which
                // becomes the communication error just below.
                try
                {
                    response = envioNFCe.Send();
                }
                catch (Exception e)
                {
                    string message = e.Message + "\n\n";
                    Log.Write(e);
                }             
               

                if (response == null)
                    throw new Exception("Erro de Comunicação. Verifique a sua ligação à Internet.");

                // The reply type is chosen by its root element. A reply that starts with neither
                // element skips SentNormal, so the record keeps the Unknown status saved above and
                // the lot is returned.
                if (response.StartsWith("<retEnviNFe"))
                {
                    TRetEnviNFe device = StringToClass<TRetEnviNFe>(response);
                    ToXML(device, SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "rec.xml"));

                    backupLocation = Backup.GetFileNameFrom(document, salesNFCe, "Retornos", "rec.xml");
                    Backup.This(device, fileName, backupLocation);

                    SentNormal(envioNFCe, salesNFCeList, salesDocList, NFeConfig, device, fileName, triggeredByOffline);
                }
                else if(response.StartsWith("<retConsReciNFe"))
                {
                    TRetConsReciNFe device = StringToClass<TRetConsReciNFe>(response);
                    ToXML(device, SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "rec.xml"));

                    backupLocation = Backup.GetFileNameFrom(document, salesNFCe, "Retornos", "rec.xml");
                    Backup.This(device, fileName, backupLocation);

                    SentNormal(envioNFCe, salesNFCeList, salesDocList, NFeConfig, device, fileName, triggeredByOffline);
                }

                return envioNFCe;
            }


            /// <summary>
            /// Rewrites NFe.xml for every record returned by GetAll(4), rebuilding each from its
            /// stored sales document. Nothing is sent and nothing is saved. It always returns null,
            /// and a missing document throws and stops the remaining records.
            /// </summary>
            public static object GenerateArchived()
            {
                //generates the xml from sent database sales

                if (!IsActive)
                    return null;


                var docProvider = new SalesDocumentProvider();

                foreach(SalesNFCeBE salesNFCe in SalesNFCeBO.GetInstance().GetAll(4))
                {
                    SalesDocument document = docProvider.Get<SalesDocument>(Guid.Parse(salesNFCe.DocumentGuid));
                    if (document == null)
                        throw new Exception(salesNFCe.DocumentGuid + "não encontrado.");

                    var nfeFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, GlobalVars.GlobalNfeConfig);
                    var envioNFCe = nfeFactory.Create<TEnviNFe, NFeDelivery4>();
                    envioNFCe.LotId = "1";
                    envioNFCe.Documents = NFeDocument4.FromSalesDocuments<TEnviNFe>(document, envioNFCe, 0);
                    envioNFCe.SyncInd = TEnviNFeIndSinc.Item1;


                    // write to XML File

                    string fileName = SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "NFe.xml");

                    envioNFCe.ToXML(fileName);
                }

                return null;
            }


            //sends a normal last minute sale
            public static void SentNormal(NFeDelivery4 envioNFCe, List<SalesNFCeBE> salesNFCeList, List<SalesDocument> documents, NFeConfigBE NFeConfig,
                                            object deliveryResponseObject, string fileName, bool triggeredByOffline)
            {
                // The defaults of "0" matter when the reply object is neither expected type, such
                // as a null result after polling. In that case statusCode stays "0", the
                // single-document branch throws, and the message ends in "0".
                string statusCode = "0";
                string statusMotive = "0";
                TProtNFe protocol = null;

                if (deliveryResponseObject is TRetEnviNFe)
                {
                    TRetEnviNFe deliveryResponse = (TRetEnviNFe)deliveryResponseObject;
                    statusCode = deliveryResponse.cStat;
                    statusMotive = deliveryResponse.xMotivo;
                    // Three reply shapes are handled: a full protocol, a receipt-only item turned
                    // into a protocol with nProt set to the receipt number and no cStat, or
                    // neither, which gives a protocol holding only the receipt time.
                    if (deliveryResponse.Item is TProtNFe)
                    {
                        protocol = ((TProtNFe)deliveryResponse.Item);
                    }
                    else if (deliveryResponse.Item is TRetEnviNFeInfRec)
                    {
                        // A protocol built here has no cStat and no digVal, so it can never count
                        // as accepted; it can only lead to polling or to being saved as Unknown.
                        TRetEnviNFeInfRec item = (TRetEnviNFeInfRec)deliveryResponse.Item;
                        protocol = new TProtNFe();
                        protocol.infProt = new TProtNFeInfProt();
                        protocol.infProt.nProt = item.nRec;
                        protocol.infProt.dhRecbto = deliveryResponse.dhRecbto;
                    }
                    else
                    {
                        protocol = new TProtNFe();
                        protocol.infProt = new TProtNFeInfProt();
                        protocol.infProt.dhRecbto = deliveryResponse.dhRecbto;
                    }
                }
                else if (deliveryResponseObject is TRetConsReciNFe)
                {
                    TRetConsReciNFe deliveryResponse = (TRetConsReciNFe)deliveryResponseObject;
                    statusCode = deliveryResponse.cStat;
                    statusMotive = deliveryResponse.xMotivo;
                    // Only the first protocol is used; an empty or missing array leaves protocol
                    // null, which the single-document check below rejects.
                    if (deliveryResponse.protNFe != null && deliveryResponse.protNFe.Length > 0)
                    {
                        protocol = deliveryResponse.protNFe[0];
                    }
                }

                //success
                if (envioNFCe.Documents.Count == 1)
                {
                    // A lot status other than 103 or 104 throws with the service's reason; with an
                    // accepted lot status, a missing protocol or infProt still throws.
                    if (statusCode != "104" && statusCode != "103")
                    {
                        throw new Exception(documents[0].DocumentIdentifier + "\n" + statusMotive);
                    }
                    else if (protocol == null || protocol.infProt == null)
                    {
                        throw new Exception(documents[0].DocumentIdentifier + "\n" + "Não foi atribuído um recibo a este documento, pela SEFAZ.");
                    }

                    //has correct status?
                    bool sentCorrectStatus = protocol.infProt.cStat == "100" || protocol.infProt.cStat == "150";

                    string backupLocation;

                    // Protocol codes 100 and 150 count as accepted. In that case the sent document
                    // and its protocol are combined into procNFe.xml and backed up under
                    // "Processadas".
                    if (sentCorrectStatus)
                    {
                        TNfeProc nfeProc = new TNfeProc()
                        {
                            versao = "4.00",
                            NFe = envioNFCe.Documents[0].ToBasic(), //protocol has digest therefore we need to use the same document
                            protNFe = protocol
                        };

                        string nfeProcLocation = SalesNFCeBE.GetFileNameFrom(documents[0], salesNFCeList[0], "procNFe.xml");
                        ToXML(nfeProc, nfeProcLocation);

                        backupLocation = Backup.GetFileNameFrom(documents[0], salesNFCeList[0], "Processadas", "procNFe.xml");
                        Backup.This(nfeProc, nfeProcLocation, backupLocation);

                        // After an NC is accepted, the NC counter's value is raised by one and
                        // saved into the NFE counter of the same series through SetNFECounter. For
                        // example, an NC counter of 41 becomes 42, and the NFE counter is set to
                        // 42.
                        if (documents[0].TypeEntity.InvoiceType == "NC")
                        {
                            var counter = GlobalVars.DocumentsCountersControl.Get(documents[0].TypeEntity.Id, documents[0].Series);
                            int nextInt = counter.Counter + 1;

                            counter.Counter = nextInt;
                            SetNFECounter(counter, documents[0].Series);
                        }
                    }
                    else if (protocol.infProt.cStat != null && protocol.infProt.xMotivo != null)
                    {
                        // The key is expected as the 44 characters after the last colon of
                        // xMotivo. When xMotivo mentions "nRec", the comparison is skipped;
                        // otherwise Substring throws ArgumentOutOfRangeException if fewer than 44
                        // characters follow the colon.
                        int pos = protocol.infProt.xMotivo.LastIndexOf(":");
                        bool nRec = protocol.infProt.xMotivo.Contains("nRec") ? true : false;
   
                        //rejeição: duplicidade de nota-fisca com diferença na chave de ACESSO 
                        //ou
                        //rejeição: cnpj-base do emitente difere do cnpj-base do certificado digital
                        if (protocol.infProt.cStat == "204")
                        {
                            #region Duplicidade,Cnpj-Base Diferente

                            // On code 204 for this same key, the document's status is queried by
                            // key. If that query returns a protocol, it replaces the rejected one,
                            // the document counts as accepted, and procNFe.xml is written as in
                            // the normal accepted case.
                            if (nRec || protocol.infProt.xMotivo.Substring(pos + 1, 44) == envioNFCe.Documents[0].Info.Id.Replace("NFe", ""))
                            {
                                TRetConsSitNFe retSit = CheckDocumentStatus(NFeConfig, envioNFCe.Documents[0].Info.Id.Replace("NFe", ""));
                                if (retSit != null && retSit.protNFe != null)
                                {
                                    protocol = retSit.protNFe;
                                    sentCorrectStatus = true;

                                    TNfeProc nfeProc = new TNfeProc()
                                    {
                                        versao = "4.00",
                                        NFe = envioNFCe.Documents[0].ToBasic(), //protocol has digest therefore we need to use the same document
                                        protNFe = protocol
                                    };

                                    string nfeProcLocation = SalesNFCeBE.GetFileNameFrom(documents[0], salesNFCeList[0], "procNFe.xml");
                                    ToXML(nfeProc, nfeProcLocation);

                                    backupLocation = Backup.GetFileNameFrom(documents[0], salesNFCeList[0], "Processadas", "procNFe.xml");
                                    Backup.This(nfeProc, nfeProcLocation, backupLocation);
                                }
                            }

                            #endregion
                        }
                    }

                    //error code
                    if (!sentCorrectStatus)
                    {
                        // Anything not accepted is first copied to the "Erros" backup folder
                        // before the polling or error decision below.
                        backupLocation = Backup.GetFileNameFrom(documents[0], salesNFCeList[0], "Erros", "NFe.xml");
                        Backup.This(envioNFCe, fileName, backupLocation);

						#region subtraido//não esta sempre a consultar

						// Polling runs only when a receipt number exists without a digest value
						// and the lot was sent with SyncInd Item0. The receipt number is stored
						// first because CheckDeliveryStatus reads it from the record. The loop
						// then makes up to 10 queries, each after a 2-second sleep, for at most
						// about 20 seconds.
						if (protocol.infProt.nProt != null && protocol.infProt.digVal == null && envioNFCe.SyncInd == TEnviNFeIndSinc.Item0)
						{
							//check the delivery status up to 10 times, every 2 seconds
							salesNFCeList[0].ReceiptNumber = protocol.infProt.nProt;

							int checkDeliveryStatusRepeat = 10;
							TRetConsReciNFe deliveryStatus = null;
							for (int a = 0; a < checkDeliveryStatusRepeat; a++)
							{
								Thread.Sleep(2000);
								deliveryStatus = CheckDeliveryStatus(salesNFCeList[0], NFeConfig);
								if (deliveryStatus != null && deliveryStatus.protNFe != null)
									break;
							}

							// The recursive call interprets the last poll result; if every poll
							// returned no protocol, deliveryStatus may be null, and the recursion
							// throws with status "0". The return stops this level from overwriting
							// the record afterwards.
							SentNormal(envioNFCe, salesNFCeList, documents, NFeConfig, deliveryStatus, fileName, triggeredByOffline);
							return;
						}
						else if (protocol.infProt.cStat != null && int.Parse(protocol.infProt.cStat) >= 200)
						{
							// int.Parse throws FormatException on a non-numeric cStat. Codes below
							// 200 that are not 100 or 150, for example 105, fall through and the
							// record is saved as Unknown.
							throw new Exception("Código " + protocol.infProt.cStat + " - " + protocol.infProt.xMotivo);
						}

						#endregion

					}


					//everything looks good
					salesNFCeList[0].ReceiptNumber = protocol.infProt.nProt;
                    // DateTime.Parse throws when dhRecbto is null or not a parsable date, and in
                    // that case nothing is saved.
                    salesNFCeList[0].DeliveryDate = DateTime.Parse(protocol.infProt.dhRecbto);

                    // Only an accepted protocol marks the record Sent; every other outcome that
                    // reaches this point leaves it Unknown so it can be checked again later.
                    if (sentCorrectStatus)
                    {
                        salesNFCeList[0].Status = BRFiscalDocumentStatus.Sent;
                    }
                    else
                    {
                        salesNFCeList[0].Status = BRFiscalDocumentStatus.Unknown;
                    }


                        // This is an update (false), not an insert, because Send already inserted
                        // the record.
                        SalesNFCeBO.GetInstance().Save(salesNFCeList[0], false);
                    return;
                }
                else
                {

                    //error on internet
                    if (statusCode != "103")
                    {
                        // With more than one document, any lot status other than 103 throws with
                        // the file name. On 103 every record gets status Unknown, the same receipt
                        // number and the same receipt time from the single protocol.
                        throw new Exception(fileName + "\n" + statusMotive);
                    }

                    //offline
                    foreach (SalesNFCeBE nfce in salesNFCeList)
                    {
                        nfce.Status = BRFiscalDocumentStatus.Unknown;
                        nfce.DeliveryDate = DateTime.Parse(protocol.infProt.dhRecbto); ;
                        nfce.ReceiptNumber = protocol.infProt.nProt;
                        SalesNFCeBO.GetInstance().Save(nfce, false);
                    }


                    return;
                }


            }

            /// <summary>
            /// Marks documents for a later offline send. When the call was not itself triggered by
            /// an offline retry, it rebuilds the lot, marks every record Pending with its new key
            /// and QR code, rewrites and backs up each NFe.xml, and returns true. When the call was
            /// triggered by offline, nothing is changed and a communication error is thrown.
            /// </summary>
            public static bool WasOffline(NFeDelivery4 envioNFCe, List<SalesNFCeBE> salesNFCeList, List<SalesDocument> documents, bool triggeredByOffline, string errorMessage)
            {
                if (!triggeredByOffline)
                {
                    //set as offline
                    envioNFCe.Documents = NFeDocument4.FromSalesDocuments<TEnviNFe>(documents, envioNFCe, 0);

                    // Index a pairs documents[a], salesNFCeList[a] and envioNFCe.Documents[a], so
                    // all three must have the same length and order.
                    for (int a = 0; a < salesNFCeList.Count; a++)
                    {
                        string fileName = SalesNFCeBE.GetFileNameFrom(documents[a], salesNFCeList[a], "NFe.xml");

                        // The old file is removed before AccessKey and QRCode change, and the file
                        // name is computed again from the updated record afterwards.
                        if (File.Exists(fileName))
                            File.Delete(fileName);

                        salesNFCeList[a].Status = BRFiscalDocumentStatus.Pending;
                        salesNFCeList[a].AccessKey = envioNFCe.Documents[a].Info.Id.Replace("NFe", "");
                        salesNFCeList[a].QRCode = envioNFCe.Documents[a].QrCode;

                        fileName = SalesNFCeBE.GetFileNameFrom(documents[a], salesNFCeList[a], "NFe.xml");

                        envioNFCe.ToXML(fileName);
                        string backupLocation = Backup.GetFileNameFrom(documents[a], salesNFCeList[a], string.Empty, "NFe.xml");
                        Backup.This(envioNFCe, fileName, backupLocation);

                        SalesNFCeBO.GetInstance().Save(salesNFCeList[a], false);
                    }
                }

                // Throwing only on the offline-triggered path lets a first failure be queued as
                // Pending while a failed retry surfaces the error to the caller.
                if (triggeredByOffline)
                    throw new Exception(errorMessage + "Erro de Comunicação. Verifique a sua ligação à Internet.");

                return true;
            }

            /// <summary>
            /// Requests that a range of document numbers be voided for a series and year. It sends
            /// the signed request, combines the request and the reply into procInutNfe.xml, and
            /// returns the parsed reply; a missing reply or a rejected status throws.
            /// </summary>
            public static TRetInutNFe IgnoreNumeration(NFeConfigBE NFeConfig, int startNumber, int endNumber, string docSerie, string reason, int year)
            {
                var nfeFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, NFeConfig);
                var ignore = nfeFactory.Create<TInutNFe, NFeIgnore4>();
                ignore.CNPJ = GlobalVars.GlobalBrazilFiscalConfig.CPFOrCNPJ;



                ignore.Year = year.ToString();
                ignore.NFNumberStart = startNumber.ToString();
                ignore.NFNumberEnd = endNumber.ToString();
                ignore.Serie = docSerie;
                ignore.Reason = RalnoRa.Utils.StringUtils.GetClearString(reason, true);
                // Sign runs before both Send and ToXMLString below, which reads the request back
                // for the stored record.
                ignore.Sign();

                string response = null;
                string message = "";
                try
                {
                    response = ignore.Send();
                }
                catch (Exception e)
                {
                    message = e.Message + "\n\n";
                    Log.Write(e);
                }

                // message holds the caught exception's text, so the thrown error shows the
                // underlying cause ahead of the generic communication message.
                if (response == null)
                    throw new Exception(message + "Erro de Comunicação. Verifique a sua ligação à Internet.");

                var request = StringToClass<TInutNFe>(ignore.ToXMLString());
                var inutilizacaoNFRetorno = StringToClass<RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.TRetInutNFe>(response);

                var procInut = new TProcInutNFe { inutNFe = request, retInutNFe = inutilizacaoNFRetorno };

                // For example, cStat "102" passes because it is below 200, "563" passes as the
                // listed exception, and "241" throws with the service's reason.
                var cStatus = int.Parse(inutilizacaoNFRetorno.infInut.cStat);
                if (cStatus >= 200 && cStatus != 563) //'563': NFe já foi inutilizada na Base de Dados da SEFAZ'
                    throw new Exception(inutilizacaoNFRetorno.infInut.xMotivo);

                // The file path uses the current year and month, not the year argument, and is
                // named by the request Id with "ID" removed.
                string nfeProcLocation = SalesNFCeBE.GetNFeFileNameFrom(DateTime.Now.Year, DateTime.Now.Month, request.infInut.Id.Replace("ID", ""), "procInutNfe.xml");
                Brazil.NFeBO.ToXML(procInut, nfeProcLocation);

                var backupLocation = Backup.GetFileNameFrom(DateTime.Now.Year, DateTime.Now.Month, request.infInut.Id.Replace("ID", ""), "Inutilizações", "procInutNfe.xml");
                Backup.This(procInut, nfeProcLocation, backupLocation);

                return inutilizacaoNFRetorno;
            }

            /// <summary>
            /// Queries the service status for the configured UF and environment and parses the
            /// reply; this method does not check the status itself.
            /// </summary>
            public static TRetConsStatServ CheckServiceStatus(NFeConfigBE NFeConfig)
            {
                var nfeFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, NFeConfig);
                var serviceStatus = nfeFactory.Create<TConsStatServ, NFeServiceStatus>();
                serviceStatus.UFCode = (TCodUfIBGE)GlobalVars.GlobalBrazilFiscalConfig.UFCode;
                serviceStatus.AmbientType = (TAmb)NFeConfig.AmbientType;
                return StringToClass<TRetConsStatServ>(serviceStatus.Send());
            }

            public static TRetConsReciNFe CheckDeliveryStatus(SalesNFCeBE salesNFCe, NFeConfigBE NFeConfig)
            {
                var nfeFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, NFeConfig);
                var request = nfeFactory.Create<TConsReciNFe, NFeDocumentVerification4>();
                request.AmbientType = (TAmb)NFeConfig.AmbientType;
                // The UF code comes from the first two characters of the access key; for example,
                // a key starting "35" gives the value 35. The receipt number must already be on
                // the record, and SentNormal sets it before polling.
                request.UFCode = (TCodUfIBGE)int.Parse(salesNFCe.AccessKey.Substring(0, 2));
                request.ResponseKey = salesNFCe.ReceiptNumber;
                return StringToClass<TRetConsReciNFe>(request.Send());
            }

            /// <summary>
            /// Looks up a document's current status by its access key, without a receipt number;
            /// SentNormal uses it for 204 duplicates and ReGenerate uses it for rebuilding.
            /// </summary>
            public static TRetConsSitNFe CheckDocumentStatus(NFeConfigBE NFeConfig, string key)
            {
                var nfeFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, NFeConfig);
                var request = nfeFactory.Create<TConsSitNFe, NFeDocumentStatus4>();
                request.UFCode = (TCodUfIBGE)GlobalVars.GlobalBrazilFiscalConfig.UFCode;
                request.AmbientType = (TAmb)NFeConfig.AmbientType;
                request.ServerVersion = 2;
                request.NFCeKey = key;
                return StringToClass<TRetConsSitNFe>(request.Send());
            }

            /// <summary>
            /// Rebuilds the XML of a record already sent, left Unknown or canceled. When a status
            /// query by key returns a protocol, it writes procNFe.xml, stores the protocol number,
            /// promotes Unknown to Sent and returns true. Otherwise it writes only NFe.xml and
            /// returns false, leaving the record unsaved.
            /// </summary>
            public static bool ReGenerate(SalesNFCeBE sentSalesNFCe)
            {
                if (!IsActive)
                    return false;

                if (sentSalesNFCe.Status != BRFiscalDocumentStatus.Sent && sentSalesNFCe.Status != BRFiscalDocumentStatus.Unknown && sentSalesNFCe.Status != BRFiscalDocumentStatus.Canceled)
                    return false;

                var docProvider = new SalesDocumentProvider();

                SalesDocument document = docProvider.Get<SalesDocument>(Guid.Parse(sentSalesNFCe.DocumentGuid));
                if (document == null)
                    throw new Exception(sentSalesNFCe.DocumentGuid + "não encontrado.");

                var nfeFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, GlobalVars.GlobalNfeConfig);
                var envioNFCe = nfeFactory.Create<TEnviNFe, NFeDelivery4>();
                envioNFCe.LotId = "1";
                envioNFCe.Documents = NFeDocument4.FromSalesDocuments<TEnviNFe>(document, envioNFCe, 0);
                envioNFCe.SyncInd = TEnviNFeIndSinc.Item1;


                // write to XML File

                string fileName = SalesNFCeBE.GetFileNameFrom(document, sentSalesNFCe, "NFe.xml");
                string backLocation = Backup.GetFileNameFrom(document, sentSalesNFCe, string.Empty, "NFe.xml");


                var deliveryStatus = CheckDocumentStatus(GlobalVars.GlobalNfeConfig, sentSalesNFCe.AccessKey);

                if (deliveryStatus != null && deliveryStatus.protNFe != null)
                {

                    var nfeProc = new TNfeProc()
                    {
                        versao = "4.00",
                        NFe = envioNFCe.Documents[0].ToBasic(),
                        protNFe = deliveryStatus.protNFe
                    };

                    //regenerate
                    if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    }

                    fileName = SalesNFCeBE.GetFileNameFrom(document, sentSalesNFCe, "procNFe.xml");
                    ToXML(nfeProc, fileName);

                    backLocation = Backup.GetFileNameFrom(document, sentSalesNFCe, "Processadas", "procNFe.xml");
                    if (!Directory.Exists(Path.GetDirectoryName(backLocation)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(backLocation));
                    }
                    Backup.This(nfeProc, fileName, backLocation);

                    // DeliveryDate is taken from the document's creation date, not from the
                    // protocol's receipt time.
                    sentSalesNFCe.DeliveryDate = document.CreateDate;
                    if (sentSalesNFCe.Status == BRFiscalDocumentStatus.Unknown)
                    {
                        // Sent and Canceled records keep their status; only Unknown is promoted.
                        sentSalesNFCe.Status = BRFiscalDocumentStatus.Sent;
                    }
                    sentSalesNFCe.ReceiptNumber = deliveryStatus.protNFe.infProt.nProt;
                    SalesNFCeBO.GetInstance().Save(sentSalesNFCe, false);
                    return true; //do not make this document offline
                }
                else
                {
                    // fileName still points to NFe.xml here, because only the branch above
                    // switches it to procNFe.xml.
                    envioNFCe.ToXML(fileName);
                    Backup.This(envioNFCe, fileName, backLocation);
                    return false; //do not make this document offline
                }
            }
            /// <summary>
            /// Cancels an authorized NF-e through a cancel event. It writes and schema-checks
            /// ped-can.xml, sends it, and requires lot code 128 and an event code of 135, 128 or
            /// 136. Only then is the record saved as Canceled with the current time, and
            /// procEventoNFe.xml is written and backed up.
            /// </summary>
            public static bool VoidDocument(DbUniversal dbContext, RalnoRa.Entities.SalesDocument document, NFeConfigBE NFeConfig, SalesNFCeBE salesNFCe, string justification)
            {
                if (!IsActive)
                    return false;

                if (salesNFCe == null)
                    throw new ArgumentNullException(nameof(salesNFCe), "Dados NFe não podem ser nulos");

                var nfeFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, NFeConfig);
                var nfe = nfeFactory.Create<TEnvEvento, NFeEventDelivery4>();
                nfe.LotId = "1";
                nfe.UFCode = (TCodUfIBGE)GlobalVars.GlobalBrazilFiscalConfig.UFCode;
                nfe.Documents = new List<Entities.Brazil.NFe.Messages.NFeEventDocument>();

                var void4 = nfeFactory.Create<TEvento, NFeVoidDocument4>();
                void4.AccessKey = salesNFCe.AccessKey;
                void4.CPFOrCNPJ = GlobalVars.GlobalBrazilFiscalConfig.CPFOrCNPJ;
                void4.EventTime = DateTime.Now;
                void4.OrganCode = (TCOrgaoIBGE)GlobalVars.GlobalBrazilFiscalConfig.UFCode;
                void4.Justification = justification;
                // The cancel event always uses sequence 1, unlike correction letters, which number
                // from EventCount.
                void4.SequentialNumber = 1;

                if (!string.IsNullOrEmpty(salesNFCe.ReceiptNumber))
                    void4.ReceiptNumber = salesNFCe.ReceiptNumber;

                nfe.Documents.Add(void4);
                string fileName = SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "ped-can.xml");

                nfe.ToXML(fileName);

                //check the integrity
                string integrityError = string.Empty;

                try
                {
                    integrityError = nfe.CheckXMLIntegrity(Path.Combine(nfePath,"Schemas"), fileName);
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }

                if (!string.IsNullOrEmpty(integrityError))
                {
                    Log.Write(integrityError);
                    throw new Exception("Foi detetado um erro de schema nesta nota:\n\n" + integrityError);
                }


                // Unlike Send, this call is not wrapped, so a network exception reaches the caller
                // directly; only a null reply gets the communication message.
                var responseString = nfe.Send();

                if (responseString == null)
                    throw new Exception("Erro de Comunicação. Verifique a sua ligação à Internet.");

                var response = StringToClass<TRetEnvEvento>(responseString);


                if (response.cStat != "128")
                    throw new Exception(document.DocumentIdentifier + "\n" + response.xMotivo);

                if (response.retEvento == null || response.retEvento == null || response.retEvento.Length == 0)
                {
                    throw new Exception("A Fazenda não enviou uma resposta válida ao pedido de anulação.");
                }
                else
                {
                    if (response.retEvento[0].infEvento.cStat != "135" && response.retEvento[0].infEvento.cStat != "128" && response.retEvento[0].infEvento.cStat != "136")
                        throw new Exception(response.retEvento[0].infEvento.xMotivo);
                }


                // The record is saved through a BO bound to the caller's dbContext, so the save
                // belongs to that context rather than the shared instance.
                salesNFCe.Status = BRFiscalDocumentStatus.Canceled;
                salesNFCe.CancelationDate = DateTime.Now;
                new SalesNFCeBO(dbContext).Save(salesNFCe, false);


                // Structure procEventoNFe
                var procEventoNFe = new TProcEvento()
                {
                    evento = nfe.ToBasic().evento[0],
                    retEvento = response.retEvento[0]
                };

                // The stored event is taken from nfe.ToBasic(), the event that was sent, and
                // paired with the first event reply.
                fileName = SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "procEventoNFe.xml");

                Brazil.NFeBO.ToXML(procEventoNFe, fileName);

                string backupLocation = Backup.GetFileNameFrom(document, salesNFCe, "Processadas", "procEventoNFe.xml");
                Backup.This(procEventoNFe, fileName, backupLocation);


                return true;
            }
            /// <summary>
            /// Sends a correction-letter event numbered EventCount + 1. Unlike the other entry
            /// points, it throws instead of returning false when the service is inactive, and it
            /// does no schema check or backup.
            /// </summary>
            public static bool CorrectionLetter(NFeConfigBE NFeConfig, SalesNFCeBE salesNFCe, string justification)
            {
                if (!IsActive)
                    throw new ArgumentNullException("Serviço Nfe", "O serviço de NFe não está habilitado.");

                if (salesNFCe == null)
                    throw new ArgumentNullException("Sales NFCe", "Dados NFe não podem ser nulos.");

                var nfeFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, NFeConfig);
                var nfe = nfeFactory.Create<TEnvEvento, NFeEventDelivery4>();
                nfe.LotId = "1";
                nfe.UFCode = (TCodUfIBGE)GlobalVars.GlobalBrazilFiscalConfig.UFCode;
                nfe.Documents = new List<Entities.Brazil.NFe.Messages.NFeEventDocument>();

                var cc = nfeFactory.Create<TEvento, NFeCorrectionLetterDocument4>();
                cc.AccessKey = salesNFCe.AccessKey;
                cc.CPFOrCNPJ = GlobalVars.GlobalBrazilFiscalConfig.CPFOrCNPJ;
                cc.EventTime = DateTime.Now;
                cc.OrganCode = (TCOrgaoIBGE)GlobalVars.GlobalBrazilFiscalConfig.UFCode;
                cc.Justification = justification;
                cc.SequentialNumber = salesNFCe.EventCount + 1;
                if (!string.IsNullOrEmpty(salesNFCe.ReceiptNumber))
                    cc.ReceiptNumber = salesNFCe.ReceiptNumber;

                nfe.Documents.Add(cc);
                // Named by access key under the current year and month rather than the document's
                // date.
                string fileName = SalesNFCeBE.GetNFeFileNameFrom(DateTime.Now.Year, DateTime.Now.Month, salesNFCe.AccessKey, "carta-correcao.xml");

                nfe.ToXML(fileName);



                var responseString = nfe.Send();

                if (responseString == null)
                    throw new Exception("Erro de Comunicação. Verifique a sua ligação à Internet.");

                // The count is raised and saved as soon as any reply arrives, before the status
                // checks. For example, with EventCount 2 the letter goes out as sequence 3 and
                // EventCount becomes 3 even if the event is then rejected.
                salesNFCe.EventCount++;
                SalesNFCeBO.GetInstance().Save(salesNFCe, false);

                var response = StringToClass<TRetEnvEvento>(responseString);
                if (response.cStat != "128")
                    throw new Exception("Chave de NFe: " + salesNFCe.AccessKey + "\n" + response.xMotivo);

                if (response.retEvento == null || response.retEvento.Length == 0)
                {
                    throw new Exception("A Fazenda não enviou uma resposta válida ao envio da carta de correção.");
                }
                else
                {
                    if (response.retEvento[0].infEvento.cStat != "135" && response.retEvento[0].infEvento.cStat != "128" && response.retEvento[0].infEvento.cStat != "136")
                        throw new Exception(response.retEvento[0].infEvento.xMotivo);
                }
                return true;
            }

            #endregion
        }

        /// <summary>
        /// Copies generated XML files into the configured backup root, laid out as
        /// year/month/subfolder/key-name.
        /// </summary>
        public class Backup
        {
            #region Methods

            /// <summary>
            /// Does nothing unless a backup root is configured and exists. Errors inside the copy
            /// block are swallowed, so a failed backup never interrupts the caller.
            /// </summary>
            public static void This(object obj, string xmlLocation, string backupLocation)
            {
                if (GlobalNfeConfig == null || string.IsNullOrEmpty(GlobalNfeConfig.BackupLocation) || !Directory.Exists(GlobalNfeConfig.BackupLocation))
                    return;

                // Delete other backed up XMLs of the same number, outside the internal XML folder.
                try
                {
                    // Backup names are built as key + "-" + name, so the text before the first '-'
                    // is the access key; for example, "KEY-procNFe.xml" gives "KEY". The pattern
                    // KEY*NFe.xml also matches files such as KEY-NFe.xml and KEY-procNFe.xml in
                    // any subfolder, but paths under SalesNFCeBE.NFePath are excluded.
                    string numberPrefix = Path.GetFileName(backupLocation).Split(new char[] { '-' })[0];

                    IEnumerable<string> sameFiles = Directory.EnumerateFiles(GlobalNfeConfig.BackupLocation, numberPrefix + "*" + "NFe.xml", SearchOption.AllDirectories).Where(x => !x.StartsWith(SalesNFCeBE.NFePath, StringComparison.InvariantCultureIgnoreCase));
                    foreach (string delFile in sameFiles)
                    {
                        File.Delete(delFile);
                    }

                    // Creating an existing directory does nothing, so this is safe to repeat
                    // before each copy.
                    Directory.GetParent(backupLocation).Create();

                    //copy file
                    if (File.Exists(xmlLocation))
                    {
                        // File.Copy does not overwrite, so a target the pattern above did not
                        // remove, such as a rec.xml left by an earlier run, makes it throw, and
                        // the empty catch drops that error.
                        File.Copy(xmlLocation, backupLocation);
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Returns null when no backup root is set. Year and month are not zero-padded; for
            /// example, month 3 gives folder "3". Path.Combine skips an empty suffix, so files with
            /// no subfolder land directly in the month folder.
            /// </summary>
            public static string GetFileNameFrom(int year, int month, string accesskey, string suffix, string fileName)
            {
                string filePath = GlobalNfeConfig.BackupLocation;

                if (filePath == null)
                    return null;


                return Path.Combine(filePath, year.ToString(), month.ToString(), suffix, accesskey + "-" + fileName);
            }

            /// <summary>
            /// Uses the document's OsDate for the year/month folders and the record's AccessKey as
            /// the name prefix.
            /// </summary>
            public static string GetFileNameFrom(SalesDocument salesDocument, SalesNFCeBE salesNfce, string suffix, string fileName)
            {
                string filePath = GlobalNfeConfig.BackupLocation;

                return Path.Combine(filePath, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString(), suffix, salesNfce.AccessKey + "-" + fileName);
            }

            #endregion
        }


        #region Helper Methods

        /// <summary>
        /// Returns silently when inactive or not on v400; when a status reply is parsed, its
        /// xMotivo text is thrown as an exception.
        /// </summary>
        public static void CheckServiceStatus()
        {
            if (!IsActive)
                return;

            if (GlobalVars.GlobalNfeConfig.ServerVersion == NFCeVersion.v400)
            {
                TRetConsStatServ response = Version4.CheckServiceStatus(GlobalVars.GlobalNfeConfig);
                if (response != null)
                    throw new Exception(response.xMotivo);
            }
        }

        /// <summary>
        /// A null record returns true at once, since there is nothing to cancel. The header's
        /// StatusReason becomes the cancel justification, and versions other than v400 also return
        /// true.
        /// </summary>
        public static bool VoidDocument(DbUniversal dbContext, RalnoRa.Entities.DocumentHeaderBE header, List<RalnoRa.Entities.DocumentBodyBE> bodyList, SalesNFCeBE salesNFCe)
        {
            if (!IsActive)
                return false;

            if (salesNFCe == null)
                return true;

            SalesDocument document = new SalesDocumentProvider(dbContext).BuildFromOldEntities<SalesDocument>(header, bodyList, true, false);

            if (GlobalVars.GlobalNfeConfig.ServerVersion == NFCeVersion.v400)
            {
                bool result = Version4.VoidDocument(dbContext, document, GlobalVars.GlobalNfeConfig, salesNFCe, header.StatusReason);
                return result;
            }
            return true;
        }

        /// <summary>
        /// Returns false when inactive or without a record, and true for versions other than v400
        /// without sending anything.
        /// </summary>
        public static bool CorrectionLetter(SalesNFCeBE salesNFCe, string reason)
        {

            if (!IsActive)
                return false;

            if (salesNFCe == null)
                return false;

            if (GlobalVars.GlobalNfeConfig.ServerVersion == NFCeVersion.v400)
            {
                bool result = Version4.CorrectionLetter(GlobalVars.GlobalNfeConfig, salesNFCe, reason);
                return result;
            }
            return true;
        }

        /// <summary>
        /// Delegates to the header/body overload of Version4.Send, which uses and resets the static
        /// NextCFOP.
        /// </summary>
        public static NFeDelivery4 Send(DbUniversal dbContext, DocumentHeaderBE header, List<DocumentBodyBE> bodyList)
        {
            if (!IsActive)
                return null;

            if (!header.InvoiceType.Equals("FT") &&
                !header.InvoiceType.Equals("FR") &&
                !header.InvoiceType.Equals("FS") &&
                !header.InvoiceType.Equals("DI") &&
                !header.InvoiceType.Equals("NC"))
                return null;

            if (GlobalVars.GlobalNfeConfig.ServerVersion == NFCeVersion.v400)
            {
                NFeDelivery4 delivery = Version4.Send(dbContext, GlobalVars.GlobalNfeConfig, header, bodyList);
                return delivery;
            }
            return null;
        }
        /// <summary>
        /// The date comparison writes one module log entry per calendar day. For example, a last
        /// entry late one evening and a call just after midnight count as different days, so a new
        /// entry is written.
        /// </summary>
        public static NFeDelivery4 Send(SalesDocument salesDoc,int forcedCFOP = 0)
        {
            if (!IsActive)
                return null;

            if (!salesDoc.InvoiceType.Equals("FT") &&
                !salesDoc.InvoiceType.Equals("FR") &&
                !salesDoc.InvoiceType.Equals("FS") &&
                !salesDoc.InvoiceType.Equals("DI") &&
                !salesDoc.InvoiceType.Equals("NC"))
                return null;


            if (_lastSyncDate.Date < DateTime.Now.Date)
            {
                TorveVoModuleLogger.Write(RalnoRa.Utils.TorveVoModuleLogger.Module.BRNFe);
                _lastSyncDate = DateTime.Now;
            }

            if (GlobalVars.GlobalNfeConfig.ServerVersion == NFCeVersion.v400)
            {
                NFeDelivery4 delivery = Version4.Send(salesDoc, GlobalVars.GlobalNfeConfig,null, false, forcedCFOP);
                return delivery;
            }
            return null;
        }

        /// <summary>
        /// Returns null when inactive or not on v400.
        /// </summary>
        public static TRetConsReciNFe CheckDeliveryStatus(SalesNFCeBE salesNFCe)
        {
            if (!IsActive)
                return null;

            if (GlobalVars.GlobalNfeConfig.ServerVersion == NFCeVersion.v400)
            {
                TRetConsReciNFe delivery = Version4.CheckDeliveryStatus(salesNFCe, GlobalVars.GlobalNfeConfig);
                return delivery;
            }
            return null;
        }

        /// <summary>
        /// Returns false when inactive or not on v400.
        /// </summary>
        public static bool ReGenerate(SalesNFCeBE sentSalesNFCe)
        {
            if (!IsActive)
                return false;

            if (GlobalVars.GlobalNfeConfig.ServerVersion == NFCeVersion.v400)
            {
                bool success = Version4.ReGenerate(sentSalesNFCe);
                return success;
            }
            return false;
        }


        /// <summary>
        /// True only when ClientCountryCode is 55, the global NF-e config exists and the terminal's
        /// NFeActive flag is set; every Version4 entry point checks it first.
        /// </summary>
        public static bool IsActive
        {
            get
            {
                if (SolroMex.ClientCountryCode != 55 || GlobalNfeConfig == null || !TerminalConfiguration.TerminalMisc.NFeActive)
                    return false;
                else
                    return true;



            }
        }

        #region Serializing Helpers

        /// <summary>
        /// Returns null for a missing file instead of throwing; the stream is closed by the using
        /// block even when deserialization fails.
        /// </summary>
        public static T FromXML<T>(string xmlLocation) where T : class
        {
            if (!File.Exists(xmlLocation))
                return null;

            var ser = new XmlSerializer(typeof(T));

            using (var stream = new FileStream(xmlLocation, FileMode.Open))
                return (T)ser.Deserialize(stream);
        }

        /// <summary>
        /// XmlSerializer throws InvalidOperationException when the root element does not match T,
        /// which is why Send checks the reply's root before choosing a type.
        /// </summary>
        public static T StringToClass<T>(string input) where T : class
        {
            var ser = new XmlSerializer(typeof(T));

            using (var sr = new StringReader(input))
                return (T)ser.Deserialize(sr);
        }

        /// <summary>
        /// The existing file is deleted before the try, so any serialization or write failure
        /// returns false and leaves no file at that path. Output has no XML declaration and no
        /// indentation, and it passes through GetClearString before being written.
        /// </summary>
        public static bool ToXML(object obj, string xmlLocation)
        {
            if (File.Exists(xmlLocation))
                File.Delete(xmlLocation);

            try
            {
                XmlSerializer ser = new XmlSerializer(obj.GetType());
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();

                XmlWriterSettings settings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    Indent = false,
                    Encoding = Encoding.UTF8,
                    CheckCharacters = false
                };

               StringBuilder builder = new StringBuilder();

               using (XmlWriter writer = XmlWriter.Create(builder, settings))
               {
                    ser.Serialize(writer, obj, ns);
                    writer.Close();
                }

                string finalString = RalnoRa.Utils.StringUtils.GetClearString(builder.ToString(), false);

                File.WriteAllText(xmlLocation, finalString);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Aligns this document type's counter with the NFE counter of the same series. A missing
        /// NFE counter is created at 1. A missing own counter is created with the NFE value, and
        /// document.Number is left unchanged. Otherwise the own counter takes the NFE value and the
        /// document gets the next number; for example, NFE counter 57 gives own counter 57 and
        /// document.Number 58.
        /// </summary>
        public static void SetNCCounterFromNFECounter(SalesDocument document)
        {
            var nfeType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.KeyId == "NFE");
            if (nfeType == null)
                throw new Exception("Tem de criar o tipo de documento com o id \"NFE\". Poderá usar a base demonstrativa ou o manual de NF-e como exemplo.");

            XConfigDocumentsCountersBE counter = GlobalVars.DocumentsCountersControl.Get(nfeType.Id, document.Series);
            XConfigDocumentsCountersBE myCounter = GlobalVars.DocumentsCountersControl.Get(document.TypeEntity.Id, document.Series);

            if (counter == null)
            {
                counter = new XConfigDocumentsCountersBE();
                counter.Counter = 1;
                counter.SerieId = document.Series;
                counter.DocumentId = nfeType.Id;
                GlobalVars.DocumentsCountersControl.Save(counter, true);
            }

            if (myCounter == null)
            {
                myCounter = new XConfigDocumentsCountersBE();
                myCounter.Counter = counter.Counter;
                myCounter.SerieId = document.Series;
                myCounter.DocumentId = document.TypeEntity.Id;
                GlobalVars.DocumentsCountersControl.Save(myCounter, true);
            }
            else
            {
                myCounter.Counter = counter.Counter;
                document.Number = counter.Counter + 1;
                GlobalVars.DocumentsCountersControl.Save(myCounter, false);
            }
        }

        /// <summary>
        /// Sets the NFE counter of the series to the given counter's value. Unlike SetNCCounterFromNFECounter,
        /// it does not create a missing counter, so one must already exist.
        /// </summary>
        public static void SetNFECounter(XConfigDocumentsCountersBE baseCounter, int serieId)
        {
            var nfeType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.KeyId == "NFE");
            if (nfeType == null)
                throw new Exception("Tem de criar o tipo de documento com o id \"NFE\". Poderá usar a base demonstrativa ou o manual de NF-e como exemplo.");

            XConfigDocumentsCountersBE counter = GlobalVars.DocumentsCountersControl.Get(nfeType.Id, serieId);

            // SentNormal passes the NC counter just after raising it, so NFE numbering in the
            // series continues after the last accepted NC.
            counter.Counter = baseCounter.Counter;
            GlobalVars.DocumentsCountersControl.Save(counter, false);


        }

        #endregion

        #endregion
    }
}
