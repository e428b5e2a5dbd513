/*
 * Issues, voids, regenerates and retransmits NFC-e fiscal documents for sales, handing the
 * protocol work to the nested Version4 class. The public entry points check IsActive and their
 * input, then reach Send, which validates the document and calls Version4.Send. Version4 builds
 * the sending envelope, writes it to an XML file and backups, validates the schema, transmits it
 * and turns the reply into a saved SalesNFCeBE record whose Status, ReceiptNumber and TryCount
 * track progress. When transmission fails and offline mode is on, a contingency record (issue type
 * Item9) is created as Pending. A background process resends it later, and the normal record left
 * behind is then reconciled. GetDetailsFrom separately reads item details back from a stored XML
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RalnoRa.Business.Brazil.NFe.Base;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFCe.Messages;
using RalnoRa.Entities.Brazil.NFe;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFCe.Elements.v4;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Utils.BackgroundProcess;
using RalnoRa.Framework;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// Every public operation that talks to the service first checks IsActive; inactive cases
    /// return an error response, false, or nothing, while GetDetailsFrom has no such check.
    /// </summary>
    public class NFCeManager : INFeBaseServicesManager, IBRFiscalDocumentGenerator
	{
        /// <summary>
        /// Static, so one value is shared by every manager instance; it is passed by ref to
        /// LogModuleUsage so whatever that call stores persists between calls.
        /// </summary>
        private static DateTime _lastSyncDate;
        private readonly SalesNFCeProvider _salesNFCeProvider;
        private readonly Version4 _version4;
        private readonly DbUniversal _dbContext;
        private readonly NFeEventManager _nFeEventManager;

		public BRDocumentType DocumentType => BRDocumentType.NFCe;

		/// <summary>
		/// Requires client country code 55 and an NFC-e config that is both present and Active; a
		/// null config reads as inactive rather than throwing.
		/// </summary>
		public static bool IsActive => SolroMex.ClientCountryCode == 55
			&& GlobalVars.GlobalNfceConfig != null && GlobalVars.GlobalNfceConfig.Active;

		public NFCeManager() : this(Db.CurrentDatabase)
		{
		}

		/// <summary>
		/// The same NFeEventManager is handed to Version4, so voids from VoidDocument and from
		/// Version4's reconciliation go through one instance; the config objects are the ones held
		/// in GlobalVars when the manager is constructed.
		/// </summary>
		public NFCeManager(DbUniversal dbContext)
		{
		    _salesNFCeProvider = new SalesNFCeProvider(dbContext);
		    _nFeEventManager = new NFeEventManager(GlobalVars.GlobalNfceConfig, GlobalVars.GlobalBrazilFiscalConfig, _salesNFCeProvider);
			_version4 = new Version4(dbContext, GlobalVars.GlobalNfceConfig, GlobalVars.GlobalBrazilFiscalConfig, _nFeEventManager);
		    _dbContext = dbContext;
		}

        /// <summary>
        /// Converts the header and details to a SalesDocument through a provider bound to this
        /// manager's db context and attaches the global document references to its details before
        /// sending. Inactive state or missing input comes back in ErrorList, while Send itself may
        /// throw BRFiscalDocumentException.
        /// </summary>
        public FunctionResponse<BRFiscalDocumentInfo> IssueDocument(DocumentHeaderBE invoiceHeader, List<DocumentBodyBE> invoiceDetails)
		{
			if (!IsActive)
			{
				return new FunctionResponse<BRFiscalDocumentInfo>
				{
					ErrorList = new List<string> { "O serviço NFC-e não está ativo." }
				};
			}

	        if (invoiceHeader == null)
			{
				return new FunctionResponse<BRFiscalDocumentInfo>
				{
					ErrorList = new List<string> { "Parametro invoiceHeader não especificado" }
				};
			}

	        if (invoiceDetails == null || invoiceDetails.Count <= 0)
			{
				return new FunctionResponse<BRFiscalDocumentInfo>
				{
					ErrorList = new List<string> { "Nenhum item especificado para o documento" }
				};
			}

			var salesDocument = new SalesDocumentProvider(this._dbContext).BuildFromOldEntities<SalesDocument>(invoiceHeader, invoiceDetails);
			salesDocument.AddDocumentReferencesToDetails(GlobalVars.GlobalDictionaryDocumentReferences);

			return Send(salesDocument);
		}

        /// <summary>
        /// Same checks as the other overload, but the document is already built, so no document
        /// references are attached here.
        /// </summary>
        public FunctionResponse<BRFiscalDocumentInfo> IssueDocument(SalesDocument salesDocument)
		{
			if (!IsActive)
			{
				return new FunctionResponse<BRFiscalDocumentInfo>
				{
					ErrorList = new List<string> { "O serviço NFC-e não está ativo." }
				};
			}

			if (salesDocument == null)
			{
				return new FunctionResponse<BRFiscalDocumentInfo>
				{
					ErrorList = new List<string> { "Parametro salesDocument não especificado" }
				};
			}

			if (salesDocument.Details == null || salesDocument.Details.Count <= 0)
			{
				return new FunctionResponse<BRFiscalDocumentInfo>
				{
					ErrorList = new List<string> { "Nenhum item especificado para o documento" }
				};
			}

			return Send(salesDocument);
		}

		/// <summary>
		/// Looks up NFC-e records by the header's Guid and voids only the first one, using the
		/// header's StatusReason. Both providers here are created without this manager's db
		/// context, and the sales document is built from the header alone, with null details.
		/// </summary>
		public FunctionResponse VoidDocument(DocumentHeaderBE invoiceHeader)
		{
			if (!IsActive)
			{
				return new FunctionResponse
				{
					ErrorList = new List<string> { "O serviço NFC-e não está ativo." }
				};
			}

	        if (invoiceHeader == null)
			{
				return new FunctionResponse
				{
					ErrorList = new List<string> { "Parametro invoiceHeader não especificado" }
				};
			}

			var sales = new SalesNFCeProvider().Get(invoiceHeader.Guid);

			if (sales == null || sales.Count <= 0)
			{
				return new FunctionResponse
				{
					ErrorList = new List<string> { "Não foi possivel encontrar o documento fiscal" }
				};
			}

			var salesDocument = new SalesDocumentProvider().BuildFromOldEntities<SalesDocument>(invoiceHeader, null);

			return new FunctionResponse(
				_nFeEventManager.VoidNFCeDocument(salesDocument, sales.First(), invoiceHeader.StatusReason)
			);
		}

        /// <summary>
        /// Succeeds only when the status service answers with cStat 107; see
        /// Version4.CheckServiceStatus.
        /// </summary>
        public FunctionResponse CheckServiceStatus()
		{
			if (!IsActive)
			{
				return new FunctionResponse
				{
					ErrorList = new List<string> { "O serviço NFC-e não está ativo." }
				};
			}

			return _version4.CheckServiceStatus();
		}

		/// <summary>
		/// Guards run cheapest first: inactive, a process with the shared id already registered,
		/// zero pending records, and only then the network calls for connectivity and service
		/// status. If all pass, a background process is registered that runs the private DoWork
		/// overload below.
		/// </summary>
		public void SendDocumentsIssuedOffline(bool showBackgroundProcessWindow, Action runWorkerCompleted = null)
		{
            if (!IsActive)
				return;
            // The process id is static, so at most one such process can be registered through this
            // check across all manager instances.
            if (BackgroundProcessManager.Exists(_sendDocumentsIssuedOfflineProcessId))
				return;
			if (_salesNFCeProvider.CountPending() == 0)
				return;

			if (!NetworkUtils.CheckForInternetConnection(true) || !this.CheckServiceStatus().Success)
				return;
            var backgroundProcess = new BackgroundProcess(_sendDocumentsIssuedOfflineProcessId)
            {
                Name = "Enviar documentos NFC-e pendentes",
                Description = "Transmite os documentos NFC-e pendentes emitidos offline",
                MaxProgress = 1,
                AllowCancelation = true,
                AllowLog = true,
                DoWork = SendDocumentsIssuedOffline,
                RunWorkerCompleted =
                (sender, e) =>
                {
                    // On completion the process's detail log is written to a file named with its
                    // start time, e.g. SendNFCeDocumentsIssuedOffline_<start>.log under the log
                    // path.
                    var i = sender as BackgroundProcess;
                    if (i != null)
                    {
                        Log.WriteToFile(
                            $"\n{String.Join("\n", i.DetailLogList.Select((d) => { return d.Message; }))}",
                            $"{Constant.PathLog}SendNFCeDocumentsIssuedOffline_{i.StartDateTime:yyyy-MM-dd_HH-mm-ss}.log");
                    }
                    // Unregistering here is what lets the Exists check above admit a later run;
                    // the terminal notification reports whether the run was cancelled or finished.
                    BackgroundProcessManager.Remove(BackgroundProcessManager.GetProcessItem(_sendDocumentsIssuedOfflineProcessId));
                    MessageDispatcher.Notify("Enviar documentos NFC-e pendentes",
                        $"Processo de enviar documentos NFC-e pendentes {(e.Cancelled ? "cancelado" : "terminado")}.",
                        MessageImage.Information, NotificationTarget.Terminal);

                    runWorkerCompleted?.Invoke();
                }
            };
            BackgroundProcessManager.Register(backgroundProcess);
            backgroundProcess.Start(null, showBackgroundProcessWindow);
        }

		/// <summary>
		/// Returns false when inactive; otherwise the result comes from Version4.ReGenerate, which
		/// can also throw when the sales document is not found.
		/// </summary>
		public bool ReGenerate(SalesNFCeBE sentSalesNFCe)
		{
			if (!IsActive) return false;

			return _version4.ReGenerate(sentSalesNFCe);
		}

		public FunctionResponse IgnoreNumeration(int startNumber, int endNumber, string serie, string reason)
		{
			if (!IsActive)
			{
				return new FunctionResponse
				{
					ErrorList = new List<string> { "O serviço NFC-e não está ativo." }
				};
			}

			// The year sent with the range is always the current year.
			return _version4.IgnoreNumeration(startNumber, endNumber, serie, reason, DateTime.Now.Year);
		}

        /// <summary>
        /// Null or any invoice type other than FT, FR or FS throws. Since &amp;&amp; binds tighter
        /// than ||, a null document short-circuits before InvoiceType is read, and a type such as
        /// "NC" throws. Series conflicts and an enabled EPEC contingency also throw before anything
        /// is sent.
        /// </summary>
        private FunctionResponse<BRFiscalDocumentInfo> Send(SalesDocument document)
		{
			if (document == null || document.InvoiceType != "FT" && document.InvoiceType != "FR" && document.InvoiceType != "FS")
			{
				throw new BRFiscalDocumentException("Natureza do documento de venda inválida");
			}

			NFeBaseManagerHelper.ValidateBySeriesConflict(this.DocumentType, document, this._dbContext);

			if (GlobalVars.GlobalNfceConfig.ContingencyEnabled)
			{
				throw new BRFiscalDocumentException("Contingência EPEC não é mais suportada. Contacte seu parceiro para mais detalhes.");
			}

			NFeBaseManagerHelper.LogModuleUsage(ref _lastSyncDate, TorveVoModuleLogger.Module.BRNFCe);

			try
			{
                FunctionResponse<SalesNFCeBE> response = null;

				response = _version4.Send(document);

				if (response ==null || !response.Success)
				{
                    // A null or unsuccessful Version4 response becomes an unsuccessful result
                    // without error text added here.
                    return new FunctionResponse<BRFiscalDocumentInfo>();
				}

				SalesNFCeBE sales = response.ResponseData;
                // The number is copied from the document after sending because
                // IssueDocumentOffline may have incremented document.Number, so the record carries
                // the number actually used.
                sales.Number = document.Number;
				sales.QRCodeFileName = GetQRCodeFilename(document);

                QRCodeImageGeneratorUtil.GenerateQRCodeImage(sales.QRCode, sales.QRCodeFileName);

				// Pending offline documents are retransmitted only after this document went out as
				// a normal issuance; the background window is not shown.
				if (sales != null && !sales.IssuedInContingency)
                {
                    SendDocumentsIssuedOffline(false);
                }

                return new FunctionResponse<BRFiscalDocumentInfo>(true)
				{
                    ResponseData = sales
				};
            }
            catch (System.Security.Cryptography.CryptographicException cryptographicException)
            {
                // Any failure removes the NFC-e record(s) for the document, including the one
                // Version4.Send saved before transmitting. Certificate errors are rewrapped with
                // an A3 hint only when a certificate serial number is configured; other exceptions
                // are rethrown unchanged.
                _salesNFCeProvider.Delete(document);
                var cryptographicMessage = "Erro de certificado:\n" + cryptographicException.Message;
                if (GlobalVars.GlobalNfceConfig != null && !string.IsNullOrEmpty(GlobalVars.GlobalNfceConfig.CertificateSerialNumber))
                {
                    cryptographicMessage += "\n\nVerifique se o seu certificado A3 está devidamente configurado e conectado.";
                }
                throw new BRFiscalDocumentException(cryptographicMessage, cryptographicException);
            }
            catch (Exception)
            {
			    _salesNFCeProvider.Delete(document);

				throw;
			}
		}

		/// <summary>
		/// Runs on a cloned database context with its own providers and Version4, so the worker
		/// does not use this manager's context objects. Records whose sales document cannot be
		/// loaded are skipped, and an exception from one resend ends the loop.
		/// </summary>
		private void SendDocumentsIssuedOffline(object sender, ProcessEventArgs e)
		{
			var dbContext = Db.CurrentDatabase.Clone();

            var salesDocumentProvider = new SalesDocumentProvider(dbContext);
			var salesNFCeProvider = new SalesNFCeProvider(dbContext);
		    var nfEventManager = new NFeEventManager(GlobalVars.GlobalNfceConfig, GlobalVars.GlobalBrazilFiscalConfig, salesNFCeProvider);
		    var version4 = new Version4(dbContext, GlobalVars.GlobalNfceConfig, GlobalVars.GlobalBrazilFiscalConfig, nfEventManager);

			foreach (var salesNFCe in salesNFCeProvider.GetAll())
			{
				var saleDocument = salesDocumentProvider.Get<SalesDocument>(Guid.Parse(salesNFCe.DocumentGuid));

				if (saleDocument == null) continue;

				// TryCount starts at 1 and SendDocumentIssuedOffline adds one before each resend,
				// so it reads 2, 3, 4, 5 over four resends; the run that then finds 5 archives the
				// record as ArchivedError instead of sending again.
				if (salesNFCe.TryCount == 5)
				{
					salesNFCe.Status = BRFiscalDocumentStatus.ArchivedError;

					_salesNFCeProvider.Save(salesNFCe);
				}
				else
                {
                    version4.SendDocumentIssuedOffline(saleDocument, salesNFCe);
				}
			}
		}

		private static string GetQRCodeFilename(SalesDocument document)
		{
			// Slashes in the identifier would create folders, so they become dashes: "FT A/15"
			// gives "FT A-15-QRCode.png".
			return $"{document.DocumentIdentifier.Replace("/", "-")}-QRCode.png";
		}

		/// <summary>
		/// Returns null when the file does not exist. Otherwise three XML shapes are tried in
		/// order: a sending batch (first document), a processed nfeProc, then a bare NFe. Each
		/// failure is logged and the next shape is tried, and null is returned if all three fail.
		/// </summary>
		public static List<Detail> GetDetailsFrom(string xmlLocation)
		{
			if (!System.IO.File.Exists(xmlLocation)) return null;

			List<Detail> details = null;

			try
			{
				details = NFCeDelivery4.FromBasic(
							  XMLStringSerializer.FromXML<TEnviNFe>(xmlLocation)
						  ).Documents[0].Info.Details;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}

			if (details == null)
			{
				try
				{
					details = NFCeDocument4.FromBasic(
								  XMLStringSerializer.FromXML<TNfeProc>(xmlLocation).NFe
							  ).Info.Details;
				}
				catch (Exception ex)
				{
					Log.Write(ex);
				}
			}

			if (details == null)
			{
				try
				{
					details = NFCeDocument4.FromBasic(
								  XMLStringSerializer.FromXML<TNFe>(xmlLocation)
							  ).Info.Details;
				}
				catch (Exception ex)
				{
					Log.Write(ex);
				}
			}

			return details;
		}

        /// <summary>
        /// Generated once when the type is initialised, so every instance shares the same
        /// background process id.
        /// </summary>
        private static Guid _sendDocumentsIssuedOfflineProcessId = Guid.NewGuid();

		/// <summary>
		/// Handles NFC-e model 65 version 4.
		/// </summary>
		private class Version4
		{
			private readonly DbUniversal _dbContext;
			private readonly NFCeConfigBE _nfceConfig;
			private readonly BrazilFiscalConfigBE _brazilFiscalConfig;
			private readonly SalesNFCeProvider _salesNFCeProvider;
			/// <summary>
			/// Used only by Send, SendDocumentIssuedOffline and ReGenerate, which all go through
			/// Create&lt;TEnviNFe, NFCeDelivery4&gt;; the other methods build their own factory.
			/// </summary>
			private readonly NFeElementFactory _nfeElementfactory;
            private readonly NFeEventManager _nFeEventManager;
			private readonly FiscalNumberInvalidationProvider _fiscalNumberInvalidationProvider;

			public Version4(DbUniversal dbContext, NFCeConfigBE nfceConfig, BrazilFiscalConfigBE brazilFiscalConfig, NFeEventManager nFeEventManager)
			{
				_dbContext = dbContext;
				_nfceConfig = nfceConfig;
				_fiscalNumberInvalidationProvider = new FiscalNumberInvalidationProvider(dbContext);
				_brazilFiscalConfig = brazilFiscalConfig;
				_salesNFCeProvider = new SalesNFCeProvider(dbContext);
				_nfeElementfactory = new NFeElementFactory(brazilFiscalConfig, nfceConfig);
				_nFeEventManager = nFeEventManager;
			}

            /// <summary>
            /// Builds a one-document batch with lot id "1" and sync indicator Item1. A
            /// normal-issuance record (Item1, Unknown, TryCount 1) is saved before transmission, so
            /// a record exists even if the send fails; NFCeManager.Send deletes it on exceptions.
            /// </summary>
            public FunctionResponse<SalesNFCeBE> Send(SalesDocument document)
			{
				NFCeDelivery4 envioNFCe;

				envioNFCe = _nfeElementfactory.Create<TEnviNFe, NFCeDelivery4>();

				envioNFCe.LotId = "1";
				envioNFCe.Documents = new List<NFCeDocument4>(1) { NFCeDocument4.FromSalesDocument<TEnviNFe>(_dbContext, document, envioNFCe) };
				envioNFCe.SyncInd = TEnviNFeIndSinc.Item1;

				var sales = new SalesNFCeBE
				{
					DocumentGuid = document.Guid.ToString(),
					IssueType = TNFeInfNFeIdeTpEmis.Item1,
					DocumentType = BRDocumentType.NFCe,
					AccessKey = envioNFCe.Documents[0].Info.Id,
					QRCode = envioNFCe.Documents[0].QrCode,
					Status = BRFiscalDocumentStatus.Unknown,
					ReceiptNumber = "",
					TryCount = 1
				};

				_salesNFCeProvider.Save(sales, true);

                return Send(document, sales, envioNFCe, false);
			}

            /// <summary>
            /// Rebuilds the XML with the offline flag set and saves the incremented TryCount before
            /// sending, so the attempt counts even when Send throws. Passing true stops Send from
            /// issuing yet another contingency document.
            /// </summary>
            public FunctionResponse<SalesNFCeBE> SendDocumentIssuedOffline(SalesDocument document, SalesNFCeBE salesNFCe)
			{
				NFCeDelivery4 envioNFCe;

				envioNFCe = _nfeElementfactory.Create<TEnviNFe, NFCeDelivery4>();

				envioNFCe.LotId = "1";
				envioNFCe.Documents = new List<NFCeDocument4>(1)
									  { NFCeDocument4.FromSalesDocument<TEnviNFe>(_dbContext, document, envioNFCe, true) };
				envioNFCe.SyncInd = TEnviNFeIndSinc.Item1;

				salesNFCe.TryCount++;
				_salesNFCeProvider.Save(salesNFCe);
				
				return Send(document, salesNFCe, envioNFCe, true);
			}

			/// <summary>
			/// Builds a status query for the configured UF and environment. Any cStat other than
			/// 107 returns an error made of xMotivo and xObs joined by a newline.
			/// </summary>
			public FunctionResponse CheckServiceStatus()
			{
				var statusElement = new NFeElementFactory(this._brazilFiscalConfig, this._nfceConfig);
				var consult = statusElement.Create<TConsStatServ, NFCeServiceStatus4>();

				consult.UFCode = EnumHelper.FromXmlValue<TCodUfIBGE>(this._brazilFiscalConfig.UFCode);
				consult.AmbientType = EnumHelper.FromXmlValue<TAmb>(this._nfceConfig.AmbientType);

				var response = XMLStringSerializer.FromString<TRetConsStatServ>(consult.Send());

				if (!response.cStat.Equals("107"))
				{
				    return new FunctionResponse
				    {
				        ErrorList = new List<string>() { string.Concat(response.xMotivo, "\n", response.xObs) }
				    };
				}

				return new FunctionResponse(true);
			}

			/// <summary>
			/// Builds and signs an invalidation request for the inclusive number range, with the
			/// reason passed through GetClearString. Send exceptions are logged and surface only as
			/// a "communication error" exception when no reply was obtained. Status 102 always
			/// passes; other codes that NFeStatusCode classifies as errors return an unsuccessful
			/// response carrying xMotivo.
			/// </summary>
			public FunctionResponse IgnoreNumeration(int startNumber, int endNumber, string docSerie, string reason, int year)
			{
				var ignoreFactory = new NFeElementFactory(_brazilFiscalConfig, _nfceConfig);
				var ignore = ignoreFactory.Create<TInutNFe, NFCeIgnore4>();

				ignore.CNPJ = _brazilFiscalConfig.CPFOrCNPJ;
				ignore.Year = year.ToString();
				ignore.NFNumberStart = startNumber.ToString();
				ignore.NFNumberEnd = endNumber.ToString();
				ignore.Serie = docSerie;
				ignore.Reason = reason.GetClearString(true);
				ignore.Sign();

				string xmlResponseString = null;

				string erro = "";

				try
				{
					xmlResponseString = ignore.Send();
				}
				catch (Exception ex)
				{
					erro = ex.Message + "\n\n";
					Log.Write(ex);
				}

				if (xmlResponseString == null)
				{
					throw new BRFiscalDocumentException(erro + " Erro de Comunicação. Verifique a sua ligação à Internet.");
				}

				var retInut = XMLStringSerializer.FromString<TRetInutNFe>(xmlResponseString);

				var status = retInut.infInut.cStat;
				if ((status != "102") && NFeStatusCode.IsErrorCode(status))
				{
					return new FunctionResponse
					{
						ErrorList = new List<string>() { retInut.infInut.xMotivo }
					};
				}

				var protNum = retInut.infInut.nProt;

				// The signed request is read back from its own XML string to obtain a TInutNFe
				// that can be paired with the reply in TProcInutNFe.
				var inutNFe = XMLStringSerializer.FromString<TInutNFe>(ignore.ToXMLString());

				var procInutNFe = new TProcInutNFe();
				procInutNFe.inutNFe = inutNFe;
				procInutNFe.retInutNFe = retInut;
				// The file name is the request Id without "ID", e.g. "IDabc" gives
				// "abc-procInutNfe.xml", stored under the current year and month and backed up to
				// "Inutilizações".
				var nomeXMLInut = inutNFe.infInut.Id.Replace("ID", "") + "-procInutNfe.xml";
				var fileName = SalesNFCeBE.GetFileNameFrom(DateTime.Now.Year, DateTime.Now.Month, nomeXMLInut);
				XMLStringSerializer.ToXML(procInutNFe, fileName);

				string dest2 = NFCeXmlBackupManager.GetFileNameFrom(DateTime.Now.Year, DateTime.Now.Month, "Inutilizações", nomeXMLInut);
				NFCeXmlBackupManager.Backup(fileName, dest2);

				// The series string goes through Convert.ToInt32, so a non-numeric series throws
				// after the invalidation has already been accepted and written to disk.
				_fiscalNumberInvalidationProvider.Save(new FiscalNumberInvalidation()
				{
					AuthorizationDate = DateTime.Now,
					ProtocolNumber = protNum,
					StartNumber = startNumber,
					EndNumber = endNumber,
					DocType = BRDocumentType.NFCe,
					SerieId = System.Convert.ToInt32(docSerie),
					Environment = (NfeEnvironment) this._nfceConfig.AmbientType,
					Justification = reason,
					Terminal = IniFile.Terminal,
					UserId = GlobalVars.GlobalEmployeeNumber
				}, true);

				return new FunctionResponse(true);
			}

			/// <summary>
			/// Only Sent, Unknown, Canceled and Archived records are processed; any other status
			/// returns false before the sales document is loaded.
			/// </summary>
			public bool ReGenerate(SalesNFCeBE sentSalesNFCe)
			{
				if (!NFCeManager.IsActive) return false;

				var salesDocumentProvider = new SalesDocumentProvider();

				if (sentSalesNFCe.Status != BRFiscalDocumentStatus.Sent
					&& sentSalesNFCe.Status != BRFiscalDocumentStatus.Unknown
					&& sentSalesNFCe.Status != BRFiscalDocumentStatus.Canceled
					&& sentSalesNFCe.Status != BRFiscalDocumentStatus.Archived)
				{
					return false;
				}

				var document = salesDocumentProvider.Get<SalesDocument>(Guid.Parse(sentSalesNFCe.DocumentGuid));

                // A normal-issuance record with a contingency sibling used the number just below
                // the document's current one, as IssueDocumentOffline incremented it; e.g. a
                // document now at 11 is rebuilt as 10, the same Number - 1 used in
                // CheckForDocumentWithNormalIssuanceAndCancelIt.
                if (sentSalesNFCe.IssueType == TNFeInfNFeIdeTpEmis.Item1 && _salesNFCeProvider.Get(Guid.Parse(sentSalesNFCe.DocumentGuid), TNFeInfNFeIdeTpEmis.Item9) != null)
				{
					document.Number--;
				}

				if (document == null)
				{
					throw new BRFiscalDocumentException($"{sentSalesNFCe.DocumentGuid} não encontrado.");
				}

				var nfceElement = new NFeElementFactory(_brazilFiscalConfig, _nfceConfig);
				// Contingency records are rebuilt with the offline flag so the regenerated XML
				// matches the way they were first issued.
				var attemptedToSend = sentSalesNFCe.IssueType == TNFeInfNFeIdeTpEmis.Item9;
				var nfceDelivery = nfceElement.Create<TEnviNFe, NFCeDelivery4>();

				nfceDelivery.LotId = "1";
				nfceDelivery.Documents = new List<NFCeDocument4>(1) { NFCeDocument4.FromSalesDocument<TEnviNFe>(_dbContext, document, nfceDelivery, attemptedToSend) };
				nfceDelivery.SyncInd = TEnviNFeIndSinc.Item1;

				var fileName = SalesNFCeBE.GetFileNameFrom(document, sentSalesNFCe, "NFe.xml");
				var dest = NFCeXmlBackupManager.GetFileNameFrom(document, sentSalesNFCe, "Retornos", "NFe.xml");

				// The rebuilt key is queried first. If the record is Sent or that key is
				// authorized, the record adopts the rebuilt key and QR code; otherwise the stored
				// AccessKey is queried instead.
				var responseStatusDoc = CheckDocumentStatus(nfceDelivery.Documents[0].Info.Id.Replace("NFe", ""));

				if (sentSalesNFCe.Status == BRFiscalDocumentStatus.Sent || (responseStatusDoc != null && responseStatusDoc.protNFe != null))
				{
					sentSalesNFCe.AccessKey = nfceDelivery.Documents[0].Info.Id;
					sentSalesNFCe.QRCode = nfceDelivery.Documents[0].QrCode;
				}
				else
				{
					responseStatusDoc = CheckDocumentStatus(sentSalesNFCe.AccessKey);
				}

				// When authorized: procNFe.xml is written and backed up to "Processadas", the
				// delivery date is set from the document's CreateDate, Unknown or Archived is
				// promoted to Sent, and the protocol number is stored.
				if (responseStatusDoc != null && responseStatusDoc.protNFe != null)
				{
					var nfeProc = new TNfeProc();

					nfeProc.versao = "4.00";
					nfeProc.NFe = nfceDelivery.Documents[0].ToBasic();
					nfeProc.protNFe = responseStatusDoc.protNFe;
					fileName = SalesNFCeBE.GetFileNameFrom(document, sentSalesNFCe, "procNFe.xml");
					XMLStringSerializer.ToXML(nfeProc, fileName);

					dest = NFCeXmlBackupManager.GetFileNameFrom(document, sentSalesNFCe, "Processadas", "procNFe.xml");
					NFCeXmlBackupManager.Backup(fileName, dest);

					sentSalesNFCe.DeliveryDate = document.CreateDate;

					if (sentSalesNFCe.Status == BRFiscalDocumentStatus.Unknown || sentSalesNFCe.Status == BRFiscalDocumentStatus.Archived)
					{
						sentSalesNFCe.Status = BRFiscalDocumentStatus.Sent;
					}

					sentSalesNFCe.ReceiptNumber = responseStatusDoc.protNFe.infProt.nProt;

					_salesNFCeProvider.Save(sentSalesNFCe);

					// Check if cancel event exists
					if (responseStatusDoc.procEventoNFe != null)
					{
						fileName = SalesNFCeBE.GetFileNameFrom(document, sentSalesNFCe, "procEventoNFe.xml");
						XMLStringSerializer.ToXML(responseStatusDoc.procEventoNFe, fileName);

						dest = NFCeXmlBackupManager.GetFileNameFrom(document, sentSalesNFCe, "Processadas", "procEventoNFe.xml");
						NFCeXmlBackupManager.Backup(fileName, dest);

						sentSalesNFCe.Status = BRFiscalDocumentStatus.Canceled;

						_salesNFCeProvider.Save(sentSalesNFCe);
					}

					return true;
				}

				// An unauthorized record still Unknown has its rebuilt XML written and backed up
				// to "Retornos", and its number is invalidated for the current year. Only a
				// successful invalidation marks it None and returns true; exceptions are logged
				// and end in false.
				if (sentSalesNFCe.Status == BRFiscalDocumentStatus.None || sentSalesNFCe.Status == BRFiscalDocumentStatus.Unknown)
				{
					nfceDelivery.ToXML(fileName);
					NFCeXmlBackupManager.Backup(fileName, dest);

					try
					{
					    var response = IgnoreNumeration(document.Number, document.Number, document.Series.ToString(), "Documento foi emitido em contingência", DateTime.Now.Year);

					    if (response.Success)
					    {
					        sentSalesNFCe.Status = BRFiscalDocumentStatus.None;

					        _salesNFCeProvider.Save(sentSalesNFCe);

					        return true;
					    }
					}
					catch (Exception ex)
					{
                        Log.Write(ex);
					}
				}

				return false;
			}

            /// <summary>
            /// Always writes NFe.xml to the outbound folder with an "Enviadas" backup and validates
            /// the schema before any network call; a schema error throws and nothing is sent.
            /// shouldSend is false only while pending documents exist and the service status check
            /// fails.
            /// </summary>
            private FunctionResponse<SalesNFCeBE> Send(SalesDocument document, SalesNFCeBE salesNFCe, NFCeDelivery4 nfceDelivery, bool triggeredBySendDocumentsIssuedOffline)
			{
				// Always keep a version inside outbound folder
				var fileName = SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "NFe.xml");
				nfceDelivery.ToXML(fileName);
				var dest = NFCeXmlBackupManager.GetFileNameFrom(document, salesNFCe, "Enviadas", "NFe.xml");
				NFCeXmlBackupManager.Backup(fileName, dest);
				CheckXmlIntegrity(nfceDelivery, fileName);

				// Send document
				string xmlResponseString = null;
				string errorResponse = "";
				bool shouldSend = false;
				try
				{
					shouldSend = CheckIfShouldSendDocument();
					if (shouldSend)
					{
						xmlResponseString = nfceDelivery.Send();
					}
				}
				catch (Exception ex)
				{
					// On a send exception, errorResponse keeps this text; once a reply is parsed
					// below, the out parameter replaces it with the reply's xMotivo or an empty
					// string.
					errorResponse = ex.Message + "\n\n Erro de Comunicação. Verifique a sua ligação à Internet.";
					Log.Write(ex);
				}

				// || short-circuits, so the service-down check runs only on a non-null reply. Any
				// of the three failures backs the XML up to "Erros", then issues offline when
				// allowed and otherwise throws.
				if (!shouldSend || xmlResponseString == null || ValidateIsServiceDownResponse(xmlResponseString, out errorResponse))
				{
					dest = NFCeXmlBackupManager.GetFileNameFrom(document, salesNFCe, "Erros", "NFe.xml");
					NFCeXmlBackupManager.Backup(fileName, dest);

					// Offline issuance happens only on a first send with OfflineEnabled; resends
					// of offline documents throw instead, which ends the background loop.
					if (!triggeredBySendDocumentsIssuedOffline && _nfceConfig.OfflineEnabled)
					{
						var issueDocumentOfflineResponse = IssueDocumentOffline(nfceDelivery, salesNFCe, document, shouldSend);
						return new FunctionResponse<SalesNFCeBE>(issueDocumentOfflineResponse.Success)
						{
							ResponseData = issueDocumentOfflineResponse.ResponseData
						};
					}

					throw new BRFiscalDocumentException($"{errorResponse}");
				}

				// A normal reply is stored as rec.xml, backed up to "Retornos", and then checked
				// by ValidateResponse, which throws unless the document was authorized.
				var response = XMLStringSerializer.FromString<TRetEnviNFe>(xmlResponseString);
				fileName = SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "rec.xml");
				XMLStringSerializer.ToXML(response, fileName);

				dest = NFCeXmlBackupManager.GetFileNameFrom(document, salesNFCe, "Retornos", "rec.xml");
				NFCeXmlBackupManager.Backup(fileName, dest);

				// Parse response
				ValidateResponse(nfceDelivery, salesNFCe, document, response, fileName);

				return new FunctionResponse<SalesNFCeBE>(true)
				{
					ResponseData = salesNFCe
				};
			}

			/// <summary>
			/// Exceptions from the validator itself are only logged and leave checkIntegrity empty,
			/// so the note passes; a non-empty result is logged and thrown with the schema message.
			/// </summary>
			private void CheckXmlIntegrity(NFCeDelivery4 envioNFCe, string fileName)
			{
				string checkIntegrity = string.Empty;
				try
				{
					checkIntegrity = envioNFCe.CheckXMLIntegrity(SalesNFCeBE.NFeSchemasPath, fileName);
				}
				catch (Exception ex)
				{
					Log.Write(ex);
				}
				if (!string.IsNullOrEmpty(checkIntegrity))
				{
					Log.Write(checkIntegrity);
					throw new BRFiscalDocumentException("Foi detetado um erro de schema nesta nota:\n\n" + checkIntegrity);
				}
			}

			/// <summary>
			/// The batch status must be 104 or 105 and a protocol with infProt must be present, or
			/// the method throws. The document counts as authorized when the protocol cStat is 100
			/// or 150.
			/// </summary>
			private void ValidateResponse(NFCeDelivery4 envioNFCe, SalesNFCeBE salesNFCe, SalesDocument document, TRetEnviNFe response, string fileName)
			{
				try
				{
					string status = response.cStat;
					string xMotivo = response.xMotivo;

					var resp = response.Item as TProtNFe;

					if (status != "104" && status != "105")
					{
						throw new BRFiscalDocumentException($"{document.DocumentIdentifier}\n{xMotivo}");
					}

				    if (resp == null || resp.infProt == null)
				    {
				        throw new BRFiscalDocumentException($"{document.DocumentIdentifier}\n Não foi atribuído um recibo a este documento, pela SEFAZ.");
				    }

                    bool foundProtNFe = resp.infProt?.cStat == "100" ||
									    resp.infProt?.cStat == "150";

					var foundNRec = resp.infProt.xMotivo.Contains("nRec");

					// On protocol cStat 204, if the reason mentions nRec or the returned key
					// equals ours (Id without "NFe"), the key is queried, and an authorization
					// found there replaces the protocol.
					if (!foundProtNFe && resp.infProt.cStat == "204")
					{
						if (foundNRec || resp.infProt.chNFe == envioNFCe.Documents[0].Info.Id.Replace("NFe", ""))
						{
							var nfceDocumentStatus = CheckDocumentStatus(resp.infProt.chNFe);

							if (nfceDocumentStatus != null && nfceDocumentStatus.protNFe != null)
							{
								resp = nfceDocumentStatus.protNFe;
								foundProtNFe = true;
							}
						}
					}

					// When not authorized, NFe.xml is backed up to "Erros" and any pending normal
					// issuance is reconciled before throwing the code and reason.
					if (!foundProtNFe)
					{
						fileName = SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "NFe.xml");
						var errorDest = NFCeXmlBackupManager.GetFileNameFrom(document, salesNFCe, "Erros", "NFe.xml");
						NFCeXmlBackupManager.Backup(fileName, errorDest);

						CheckForDocumentWithNormalIssuanceAndCancelIt(salesNFCe, document);

						throw new BRFiscalDocumentException("Código " + resp.infProt.cStat + " -  " + resp.infProt.xMotivo);
					}

					var nfeProc = new TNfeProc();

					nfeProc.versao = "4.00";
					nfeProc.NFe = envioNFCe.Documents[0].ToBasic();
					nfeProc.protNFe = resp;

					fileName = SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "procNFe.xml");
					XMLStringSerializer.ToXML(nfeProc, fileName);

					string dest = NFCeXmlBackupManager.GetFileNameFrom(document, salesNFCe, "Processadas", "procNFe.xml");
					NFCeXmlBackupManager.Backup(fileName, dest);

					// Atualizar Venda
					salesNFCe.ReceiptNumber = resp.infProt.nProt;
					// The delivery date comes from the protocol's dhRecbto string via
					// DateTime.Parse, so an unparsable value throws and is rethrown after logging.
					salesNFCe.DeliveryDate = DateTime.Parse(resp.infProt.dhRecbto);
					salesNFCe.Status = BRFiscalDocumentStatus.Sent;

					_salesNFCeProvider.Save(salesNFCe);

					// Reconciliation runs after the record is saved as Sent, so a failure inside
					// it still leaves the authorized state stored.
					CheckForDocumentWithNormalIssuanceAndCancelIt(salesNFCe, document);
				}
				catch (Exception ex)
				{
					Log.Write(ex);

					throw;
				}
			}

			/// <summary>
			/// Acts only for a contingency (Item9) record whose normal-issuance sibling for the
			/// same document is still Unknown. That sibling's key is queried to settle whether the
			/// earlier attempt reached the service.
			/// </summary>
			private void CheckForDocumentWithNormalIssuanceAndCancelIt(SalesNFCeBE offlineSalesNFCe, SalesDocument document)
			{
				if (offlineSalesNFCe == null || offlineSalesNFCe.IssueType != TNFeInfNFeIdeTpEmis.Item9) return;

                var onlineNFCe = _salesNFCeProvider.Get(Guid.Parse(offlineSalesNFCe.DocumentGuid), TNFeInfNFeIdeTpEmis.Item1);

				if (onlineNFCe == null || onlineNFCe.Status != BRFiscalDocumentStatus.Unknown) return;

				//check if really cStat=217
				TRetConsSitNFe responseStatusDoc = CheckDocumentStatus(onlineNFCe.AccessKey);

				// With cStat 217 or no protocol, the normal attempt is treated as never
				// authorized: it is marked None, its number (one below the document's, e.g. 10
				// when the document is 11) is invalidated for the document's creation year, and
				// its unused NFe file is deleted.
				if (responseStatusDoc.cStat == "217" || responseStatusDoc.protNFe==null)
				{
					onlineNFCe.Status = BRFiscalDocumentStatus.None;

					_salesNFCeProvider.Save(onlineNFCe);

					//ignorar normal
					IgnoreNumeration(document.Number - 1, document.Number - 1, document.Series.ToString(), "Documento foi emitido em contingência", document.CreateDate.Year);

					SalesNFCeBE.DeleteUnusedDoc(document, onlineNFCe, "NFe");

					return;
				}

				// Otherwise the normal document was authorized. It is marked Sent with its
				// protocol, its stored NFe.xml is wrapped into procNFe.xml with a "Processadas"
				// backup, and it is then voided with reference to the contingency key.
				onlineNFCe.ReceiptNumber = responseStatusDoc.protNFe.infProt.nProt;
				onlineNFCe.Status = BRFiscalDocumentStatus.Sent;

				_salesNFCeProvider.Save(onlineNFCe);

				//Add prot to offline XML and save move to processadas
				var nfceDelivery = XMLStringSerializer.FromXML<TEnviNFe>(SalesNFCeBE.GetFileNameFrom(document, onlineNFCe, "NFe.xml"), false);
				var nfeProc = new TNfeProc();

				nfeProc.versao = "4.00";
				nfeProc.NFe = nfceDelivery.NFe[0];
				nfeProc.protNFe = responseStatusDoc.protNFe;

				var fileName = SalesNFCeBE.GetFileNameFrom(document, onlineNFCe, "procNFe.xml");
				XMLStringSerializer.ToXML(nfeProc, fileName);

				string dest = NFCeXmlBackupManager.GetFileNameFrom(document, onlineNFCe, "Processadas", "procNFe.xml");
				NFCeXmlBackupManager.Backup(fileName, dest);

				try
				{
					// A failed void is only logged, so the contingency authorization already saved
					// is kept.
					_nFeEventManager.VoidNFCeDocument(document, onlineNFCe, "Documento foi enviado de seguida, em contingência offline.", offlineSalesNFCe.AccessKey);
				}
				catch (Exception ex)
				{
					Log.Write(document.DocumentIdentifier + " - " + ex.Message);
				}
			}

            /// <summary>
            /// If a send was attempted, the normal number may already be used: the document number
            /// is incremented and the normal record is left Unknown for later reconciliation, e.g.
            /// attempt 10 stays Unknown and contingency becomes 11. Without an attempt, the normal
            /// record is deleted and the same number is reused.
            /// </summary>
            private FunctionResponse<SalesNFCeBE> IssueDocumentOffline(
                NFCeDelivery4 envioNFCe, SalesNFCeBE salesNFCe,
                SalesDocument document, bool attemptedToSend)
			{
				if (attemptedToSend)
				{
					document.Number++;
					salesNFCe.Status = BRFiscalDocumentStatus.Unknown;
					_salesNFCeProvider.Save(salesNFCe);
				}
				else
				{
					_salesNFCeProvider.Delete(document);
				}

				// The batch is rebuilt with the offline flag, and a Pending contingency record
				// (Item9, TryCount 1) is saved. The QR image and the XML with its "Enviadas"
				// backup are then written, and success is returned without any transmission.
				envioNFCe.Documents = new List<NFCeDocument4>(1) { NFCeDocument4.FromSalesDocument<TEnviNFe>(_dbContext, document, envioNFCe, true) };
				var sales = new SalesNFCeBE
				{
					DocumentGuid = document.Guid.ToString(),
					IssueType = TNFeInfNFeIdeTpEmis.Item9,
					AccessKey = envioNFCe.Documents[0].Info.Id,
					DocumentType = BRDocumentType.NFCe,
					Status = BRFiscalDocumentStatus.Pending,
					QRCode = envioNFCe.Documents[0].QrCode,
					ReceiptNumber = "",
					TryCount = 1
				};
				_salesNFCeProvider.Save(sales, true);

				QRCodeImageGeneratorUtil.GenerateQRCodeImage(sales.QRCode, NFCeManager.GetQRCodeFilename(document));

				var fileName = SalesNFCeBE.GetFileNameFrom(document, sales, "NFe.xml");
				envioNFCe.ToXML(fileName);
				var dest = NFCeXmlBackupManager.GetFileNameFrom(document, sales, "Enviadas", "NFe.xml");

				NFCeXmlBackupManager.Backup(fileName, dest);

				return new FunctionResponse<SalesNFCeBE>(true)
				{
					ResponseData = sales
				};
			}

			/// <summary>
			/// Queries the situation of one access key for the configured UF and environment with
			/// server version TECNOS_2; there is no error handling, so exceptions from Send or
			/// parsing reach the caller.
			/// </summary>
			private TRetConsSitNFe CheckDocumentStatus(string accessKey)
			{
				var statusFactory = new NFeElementFactory(_brazilFiscalConfig, _nfceConfig);
				var statusDocument = statusFactory.Create<TConsSitNFe, NFCeDocumentStatus4>();

				statusDocument.UFCode = EnumHelper.FromXmlValue<TCodUfIBGE>(_brazilFiscalConfig.UFCode);
				statusDocument.AmbientType = EnumHelper.FromXmlValue<TAmb>(_nfceConfig.AmbientType);
				statusDocument.ServerVersion = (int)ServiceVersionEnum.TECNOS_2;
				statusDocument.NFCeKey = accessKey;

				return XMLStringSerializer.FromString<TRetConsSitNFe>(statusDocument.Send());
			}
			
			/// <summary>
			/// Parses the reply and reads the first cStat; a blank value throws with the raw reply
			/// attached. Codes 109, 108 and 999 count as service down: the raw reply is logged and
			/// its xMotivo is returned through errorMessage.
			/// </summary>
			private bool ValidateIsServiceDownResponse(string xmlStringResponse, out string errorMessage)
			{
				errorMessage = string.Empty;
				var doc = new XmlDocument();
				doc.LoadXml(xmlStringResponse);

				string[] serviceDownStatusCodes = { "109", "108", "999" };

				var responseStatusCode = doc.GetElementsByTagName("cStat")?[0].InnerText;

				if (string.IsNullOrWhiteSpace(responseStatusCode))
				{
					throw new BRFiscalDocumentException("Retorno inválido, não contém cStat.\n" +
						$"Retorno:{xmlStringResponse}");
				}

				var serviceDown = Enumerable.Contains(serviceDownStatusCodes, responseStatusCode);
				if (serviceDown)
				{
					Log.Write("NFC-e: Webservice instável/indisponível\n" +
					$"Retorno:\n{xmlStringResponse}");
					errorMessage = doc.GetElementsByTagName("xMotivo")[0].InnerText;
				}

				return serviceDown;
			}

			/// <summary>
			/// Determines whether to send document given some conditions in NFC-e offline issue mode.
			/// </summary>
			/// <returns></returns>
			private bool CheckIfShouldSendDocument()
			{
				// The service status is queried only when pending documents exist, since &&
				// short-circuits. With none pending the result is true without a network call;
				// with pending ones it follows the status check.
				return !(_salesNFCeProvider.HasPendingDocs() && !this.CheckServiceStatus().Success);
			}
		}
	}
}
