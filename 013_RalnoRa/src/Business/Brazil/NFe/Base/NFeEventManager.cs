/*
 * Sends fiscal events for an already issued NF-e or NF-C-e: cancellation, cancellation by
 * substitution, correction letter, IBS/CBS debit acceptance, and cancellation of an earlier event.
 * Every public method follows the same path. It builds a delivery and one event document through
 * NFeElementFactory and fills the shared fields. SendAndProcessEvent then writes, backs up,
 * schema-checks, sends and parses the event. SaveEventResponse stores the reply, and
 * ValidateEventResponse judges it. A rejection backs up the request under "Erros" and raises an
 * error. Acceptance updates the stored document where relevant and writes the combined
 * processed-event file. The document type chosen by the constructor decides every file path and
 * backup folder.
 */
using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFCe.Messages;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Entities.Brazil.NFe.Messages;
using RalnoRa.Entities.Brazil.NFe.Messages.v4;
using RalnoRa.Utils;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace RalnoRa.Business.Brazil.NFe.Base
{
	/// <summary>
	/// Each instance serves one document type, fixed at construction: the NFe constructor sets
	/// _nfeConfig and the NFCe constructor sets _nfceConfig, leaving the other null.
	/// </summary>
	public class NFeEventManager
	{
		private readonly NFeConfigBE _nfeConfig;

		private readonly NFCeConfigBE _nfceConfig;

		private readonly BrazilFiscalConfigBE _brazilFiscalConfig;

		private readonly SalesNFCeProvider _salesNFCeProvider;

		/// <summary>
		/// Selects the NFe or NFCe branch in GetFilePath, GetBackupFilePath and ExecuteBackup, and
		/// is copied onto every delivery.
		/// </summary>
		private readonly BRDocumentType _documentType;

		public NFeEventManager(NFeConfigBE nfeConfig, BrazilFiscalConfigBE brazilFiscalConfig, SalesNFCeProvider salesNFCeProvider)
		{
			_nfeConfig = nfeConfig;
			_brazilFiscalConfig = brazilFiscalConfig;
			_salesNFCeProvider = salesNFCeProvider;
			_documentType = BRDocumentType.NFe;
		}

		public NFeEventManager(NFCeConfigBE nfceConfig, BrazilFiscalConfigBE brazilFiscalConfig, SalesNFCeProvider salesNFCeProvider)
		{
			_nfceConfig = nfceConfig;
			_brazilFiscalConfig = brazilFiscalConfig;
			_salesNFCeProvider = salesNFCeProvider;
			_documentType = BRDocumentType.NFCe;
		}

		/// <summary>
		/// Cancels an NF-e using _nfeConfig, which only the NFe constructor sets. It throws on a
		/// null salesNFCe, throws BRFiscalDocumentException on communication, schema or SEFAZ
		/// rejection, and returns true only after the status is saved.
		/// </summary>
		public bool VoidNFeDocument(SalesDocument document, SalesNFCeBE salesNFCe, string justification)
        {
			if (salesNFCe == null) { throw new ArgumentNullException("salesNFCe", "Dados NFe não podem ser nulos"); }

			// ----------------------------------
			// Event details
			// ----------------------------------

			FiscalEventType eventType = FiscalEventType.InvoiceCancellation;
			// Cancellation always goes out as sequence number 1, and the stored EventCount is left
			// unchanged here.
			int sequentialNumber = 1;

			// ----------------------------------
			// Document references
			// ----------------------------------

			string accessKey = salesNFCe.AccessKey;
			string receiptNumber = salesNFCe.ReceiptNumber;

			// ----------------------------------
			// NF-e element configuration
			// ----------------------------------

			NFeElementFactory factory = new NFeElementFactory(_brazilFiscalConfig, _nfeConfig);

			NFeEventDelivery4 eventDelivery = CreateAndConfigureEventDelivery(eventType, factory);

			NFeVoidDocument4 nfeEventVoidDocument = factory.Create<TEvento, NFeVoidDocument4>();
			ConfigureEventDocumentCommonProperties(nfeEventVoidDocument, accessKey, eventType);
			nfeEventVoidDocument.Justification = justification;
			nfeEventVoidDocument.SequentialNumber = sequentialNumber;

			// The receipt number is attached only when one was stored for the note.
			if (!String.IsNullOrEmpty(receiptNumber))
			{
				nfeEventVoidDocument.ReceiptNumber = receiptNumber;
			}

			eventDelivery.Documents.Add(nfeEventVoidDocument);

			// ----------------------------------
			// Send event to SEFAZ
			// ----------------------------------

			EventFileData eventFileData = new EventFileData()
			{
				EventNameSuffix = "ped-can",
				EventNameResponseSuffix = "ped-can-ret",
				AccessKey = accessKey,
				SequentialNumber = sequentialNumber,
				EventType = eventType
			};

			// This writes the request file and schema-checks it before sending, so a schema error
			// throws before anything reaches SEFAZ.
			var eventResponse = SendAndProcessEvent(eventDelivery, eventFileData);

			// ----------------------------------
			// Save response files
			// ----------------------------------

			SaveEventResponse(eventResponse, eventFileData);
			
			// ----------------------------------
			// Check response and update database
			// ----------------------------------

			var responseValidation = ValidateEventResponse(eventResponse, document.DocumentIdentifier);
			// The reply file is already saved at this point, so a rejection keeps both the request
			// and the reply on disk.
			if (!responseValidation.Success)
			{
				SaveEventErrorResponse(eventFileData);
				throw new BRFiscalDocumentException(responseValidation.GetErrorMessage());
			}

			// The status and date change only in memory until the Save below; a rejection throws
			// before them and leaves the stored row untouched.
			salesNFCe.Status = BRFiscalDocumentStatus.Canceled;
			salesNFCe.CancelationDate = System.DateTime.Now;

			_salesNFCeProvider.Save(salesNFCe, false);

			// This reads retEvento[0], which exists only because validation passed above.
			SaveProcessedEvent(eventDelivery, eventResponse, eventFileData);

			return true;
		}
		
		/// <summary>
		/// Cancels an NF-C-e using _nfceConfig, which only the NFCe constructor sets. A non-empty
		/// replacingNFCe turns the event into a cancellation by substitution and is copied onto the
		/// document.
		/// </summary>
		public bool VoidNFCeDocument(SalesDocument document, SalesNFCeBE salesNFCe, string justification, string replacingNFCe = null)
        {
			if (salesNFCe == null) { throw new ArgumentNullException("salesNFCe", "Dados NFCE não podem ser nulos"); }

			// ----------------------------------
			// Event details
			// ----------------------------------

			FiscalEventType eventType = string.IsNullOrEmpty(replacingNFCe) ? FiscalEventType.InvoiceCancellation : FiscalEventType.InvoiceCancellationBySubstitution;
			int sequentialNumber = 1;

			// ----------------------------------
			// Document references
			// ----------------------------------

			string accessKey = salesNFCe.AccessKey;

			// ----------------------------------
			// NF-e element configuration
			// ----------------------------------

			NFeElementFactory factory = new NFeElementFactory(_brazilFiscalConfig, _nfceConfig);

			NFeEventDelivery4 eventDelivery = CreateAndConfigureEventDelivery(eventType, factory);

			NFCeVoidDocument4 nfeEventVoidDocument = factory.Create<TEvento, NFCeVoidDocument4>();
			ConfigureEventDocumentCommonProperties(nfeEventVoidDocument, accessKey, eventType);
			nfeEventVoidDocument.Justification = justification;
			nfeEventVoidDocument.SequentialNumber = sequentialNumber;
			// When the organ code derived from the configured UF code is TCOrgaoIBGE.Item51, the
			// justification is first run through StringUtils.GetClearString.
			if (nfeEventVoidDocument.OrganCode == TCOrgaoIBGE.Item51)
			{
				nfeEventVoidDocument.Justification = StringUtils.GetClearString(justification);
			}

			if (!String.IsNullOrEmpty(salesNFCe.ReceiptNumber))
			{
				nfeEventVoidDocument.ReceiptNumber = salesNFCe.ReceiptNumber;
			}

			// Set even when null or empty, in which case the event type chosen above is a plain
			// cancellation.
			nfeEventVoidDocument.ReplacingNFCe = replacingNFCe;
			
			eventDelivery.Documents.Add(nfeEventVoidDocument);

			// ----------------------------------
			// Send event to SEFAZ
			// ----------------------------------

			EventFileData eventFileData = new EventFileData()
			{
				EventNameSuffix = "ped-can",
				EventNameResponseSuffix = "can",
				AccessKey = accessKey,
				SequentialNumber = sequentialNumber,
				EventType = eventType
			};

			var eventResponse = SendAndProcessEvent(eventDelivery, eventFileData);

			// ----------------------------------
			// Save response files
			// ----------------------------------

			SaveEventResponse(eventResponse, eventFileData);

			// ----------------------------------
			// Check response and update database
			// ----------------------------------

			var responseValidation = ValidateEventResponse(eventResponse, document.DocumentIdentifier);
			if (!responseValidation.Success)
			{
				SaveEventErrorResponse(eventFileData);
				throw new BRFiscalDocumentException(responseValidation.GetErrorMessage());
			}

			salesNFCe.Status = BRFiscalDocumentStatus.Canceled;
			salesNFCe.CancelationDate = System.DateTime.Now;
			// Unlike the NF-e path, a successful NF-C-e cancellation also raises EventCount, which
			// is saved below.
			salesNFCe.EventCount++;

			_salesNFCeProvider.Save(salesNFCe, false);

			SaveProcessedEvent(eventDelivery, eventResponse, eventFileData);

			return true;
		}

		/// <summary>
		/// Sends a correction letter for an NF-e. Its sequence number continues from the stored
		/// EventCount, so a note with two earlier events sends sequence 3.
		/// </summary>
		public bool CorrectionLetter(SalesNFCeBE salesNFCe, string correction)
        {
			if (salesNFCe == null) { throw new ArgumentNullException("salesNFCe", "Dados NFe não podem ser nulos." ); }

			// ----------------------------------
			// Event details
			// ----------------------------------

			FiscalEventType eventType = FiscalEventType.CorrectionLetter;
			int sequentialNumber = salesNFCe.EventCount + 1;

			// ----------------------------------
			// Document references
			// ----------------------------------

			string accessKey = salesNFCe.AccessKey;

			// ----------------------------------
			// NF-e element configuration
			// ----------------------------------

			NFeElementFactory factory = new NFeElementFactory(_brazilFiscalConfig, _nfeConfig);

			NFeEventDelivery4 eventDelivery = CreateAndConfigureEventDelivery(eventType, factory);
			
			NFeCorrectionLetterDocument4 nfeEventCorrectionLetter = factory.Create<TEvento, NFeCorrectionLetterDocument4>();
			ConfigureEventDocumentCommonProperties(nfeEventCorrectionLetter, accessKey, eventType);
			nfeEventCorrectionLetter.Correction = correction;
			nfeEventCorrectionLetter.SequentialNumber = sequentialNumber;

			eventDelivery.Documents.Add(nfeEventCorrectionLetter);

			// ----------------------------------
			// Send event to SEFAZ
			// ----------------------------------

			EventFileData eventFileData = new EventFileData()
			{
				EventNameSuffix = "carta-correcao",
				EventNameResponseSuffix = "carta-correcao-ret",
				AccessKey = accessKey,
				SequentialNumber = sequentialNumber,
				EventType = eventType
			};

			var eventResponse = SendAndProcessEvent(eventDelivery, eventFileData);

			// The counter is raised in memory right after sending. It reaches the database only
			// through the Save that follows a successful validation.
			salesNFCe.EventCount++;

			// ----------------------------------
			// Save response files
			// ----------------------------------
			SaveEventResponse(eventResponse, eventFileData);

			// ----------------------------------
			// Check response and update database
			// ----------------------------------

			var responseValidation = ValidateEventResponse(eventResponse, accessKey);
			
			if (!responseValidation.Success)
			{
				SaveEventErrorResponse(eventFileData);
				throw new BRFiscalDocumentException(responseValidation.GetErrorMessage());
			}

			_salesNFCeProvider.Save(salesNFCe, false);

			SaveProcessedEvent(eventDelivery, eventResponse, eventFileData);

			return true;
		}

		
		/// <summary>
		/// Sends the IBS/CBS debit acceptance (or refusal, by isAccepted) with sequence number 1.
		/// Unlike the cancellation methods, any exception, including a rejection, is caught and
		/// returned as an error in the FunctionResponse instead of being thrown.
		/// </summary>
		public FunctionResponse SendIbsCbsDebitAcceptance(string accessKey, bool isAccepted)
		{
			var response = new FunctionResponse(true);

			try
			{
				FiscalEventType eventType = FiscalEventType.IbsCbsDebitAcceptance;

				NFeElementFactory factory = new NFeElementFactory(_brazilFiscalConfig, _nfeConfig);

				NFeEventDelivery4 eventDelivery = CreateAndConfigureEventDelivery(eventType, factory);

				var eventDocument = factory.Create<TEvento, NFeIbsCbsDebitAcceptanceDocument4>();

				ConfigureEventDocumentCommonProperties(eventDocument, accessKey, eventType);

				eventDocument.AccessKey = accessKey;
				eventDocument.AcceptedIndication = isAccepted;

				int sequentialNumber = 1;
				eventDocument.SequentialNumber = sequentialNumber;

				eventDelivery.Documents.Add(eventDocument);

				EventFileData eventFileData = new EventFileData()
				{
					EventNameSuffix = "aceite-de-debito",
					EventNameResponseSuffix = "aceite-de-debito-ret",
					AccessKey = accessKey,
					SequentialNumber = sequentialNumber,
					EventType = eventType
				};

				var eventResponse = SendAndProcessEvent(eventDelivery, eventFileData);

				SaveEventResponse(eventResponse, eventFileData);

				var responseValidation = ValidateEventResponse(eventResponse, accessKey);
				if (!responseValidation.Success)
				{
					SaveEventErrorResponse(eventFileData);
					throw new BRFiscalDocumentException(responseValidation.GetErrorMessage());
				}

				SaveProcessedEvent(eventDelivery, eventResponse, eventFileData);

			}
			catch (Exception ex)
			{
				response.AppendError(ex);
				return response;
			}

			return response;
		}
		
		/// <summary>
		/// Cancels an earlier event, identified by eventToCancel and the caller's receipt and
		/// sequence numbers. The sequence number also goes into every file name, and failures come
		/// back in the FunctionResponse rather than as exceptions.
		/// </summary>
		public FunctionResponse SendEventCancellation(string accessKey, int sequentialNumber, string receiptNumber, FiscalEventType eventToCancel)
		{
			var response = new FunctionResponse(true);

			try
			{
				FiscalEventType eventType = FiscalEventType.EventCancellation;

				NFeElementFactory factory = new NFeElementFactory(_brazilFiscalConfig, _nfeConfig);

				NFeEventDelivery4 eventDelivery = CreateAndConfigureEventDelivery(eventType, factory);

				var eventDocument = factory.Create<TEvento, NFeEventCancellationDocument4>();

				ConfigureEventDocumentCommonProperties(eventDocument, accessKey, eventType);

				eventDocument.ReceiptNumber = receiptNumber;
				eventDocument.SequentialNumber = sequentialNumber;
				eventDocument.EventToCancel = eventToCancel;

				eventDelivery.Documents.Add(eventDocument);

				EventFileData eventFileData = new EventFileData()
				{
					EventNameSuffix = "cancelamento-de-evento",
					EventNameResponseSuffix = "cancelamento-de-evento-ret",
					AccessKey = accessKey,
					SequentialNumber = sequentialNumber,
					EventType = eventType
				};

				var eventResponse = SendAndProcessEvent(eventDelivery, eventFileData);

				SaveEventResponse(eventResponse, eventFileData);

				var responseValidation = ValidateEventResponse(eventResponse, accessKey);
				if (!responseValidation.Success)
				{
					SaveEventErrorResponse(eventFileData);
					throw new BRFiscalDocumentException(responseValidation.GetErrorMessage());
				}
				
				SaveProcessedEvent(eventDelivery, eventResponse, eventFileData);

			}
			catch (Exception ex)
			{
				response.AppendError(ex);
				return response;
			}

			return response;
		}

		/// <summary>
		/// Accepts a reply in stages and stops at the first failure. The batch cStat must be 128,
		/// and at least one retEvento must be present. The first retEvento must then carry 135, 136
		/// or 128; only that first entry is examined. For example, batch 128 with retEvento 135
		/// succeeds, while batch 128 with retEvento 204 fails with that entry's xMotivo.
		/// </summary>
		private FunctionResponse ValidateEventResponse(TRetEnvEvento eventResponse, string identifier)
		{
			FunctionResponse response = new FunctionResponse(true);
			if (eventResponse.cStat != NFeStatusCode.BatchEventProcessed)
			{
				// The batch-level error is prefixed with the caller's identifier on its own line.
				response.AppendError($"{identifier}\n{eventResponse.xMotivo}");
				return response;
			}

			if (eventResponse.retEvento == null || eventResponse.retEvento.Length == 0)
			{
				response.AppendError("A Fazenda não enviou uma resposta válida ao evento.");
				return response;
			}

			string retEventoStatus = eventResponse.retEvento[0].infEvento.cStat;
			if (retEventoStatus != NFeStatusCode.EventRegisteredLinkedToNFe
				&& retEventoStatus != NFeStatusCode.EventRegisteredNotLinkedToNFe
				&& retEventoStatus != NFeStatusCode.BatchEventProcessed)
				
			{
				response.AppendError(eventResponse.retEvento[0].infEvento.xMotivo);
				return response;
			}

			// For the three codes accepted above, IsErrorCode returns false, because each is below
			// 200 and is neither 108 nor 109.
			if (NFeStatusCode.IsErrorCode(retEventoStatus))
			{
				response.AppendError(eventResponse.retEvento[0].infEvento.xMotivo);
				return response;
			}

			return response;
		}

		private NFeEventDelivery4 CreateAndConfigureEventDelivery(FiscalEventType eventType, NFeElementFactory factory)
		{
			var eventDelivery = factory.Create<TEnvEvento, NFeEventDelivery4>();
			// Every delivery uses lot id "1" and starts with an empty document list that the
			// callers fill with exactly one event.
			eventDelivery.LotId = "1";
			// The delivery's UF is parsed from the configured code through its XML value, while
			// the event's organ code below is a direct cast of the same code.
			eventDelivery.UFCode = EnumHelper.FromXmlValue<TCodUfIBGE>(_brazilFiscalConfig.UFCode);
			eventDelivery.EventType = eventType;
			eventDelivery.DocumentType = _documentType;
			eventDelivery.Documents = new List<NFeEventDocument>();

			return eventDelivery;
		}

		private void ConfigureEventDocumentCommonProperties(NFeEventDocument eventDocument, string accessKey, FiscalEventType eventType)
		{
			eventDocument.AccessKey = accessKey;
			eventDocument.CPFOrCNPJ = _brazilFiscalConfig.CPFOrCNPJ;
			// The event time is the local clock at the moment the document is built, before the
			// file is written and sent.
			eventDocument.EventTime = DateTime.Now;
			eventDocument.OrganCode = (TCOrgaoIBGE)_brazilFiscalConfig.UFCode;
			eventDocument.EventType = eventType;
		}

		/// <summary>
		/// Files are named access key, numeric event type, sequence number and suffix, as in
		/// K_N_1-ped-can.xml for access key K, event type N and sequence 1. The request is written
		/// before the backup and the schema check because both work on the file at pathName.
		/// </summary>
		private TRetEnvEvento SendAndProcessEvent(NFeEventDelivery4 eventDelivery, EventFileData eventFileData)
		{
			string fileName = $"{eventFileData.AccessKey}_{eventFileData.EventType.ToNumericString()}_{eventFileData.SequentialNumber}-{eventFileData.EventNameSuffix}.xml";
			string pathName = GetFilePath(fileName);
			eventDelivery.ToXML(pathName);

			string backupPathName = GetBackupFilePath(fileName, "Enviadas");
			ExecuteBackup(pathName, backupPathName);

			CheckXmlIntegrity(eventDelivery, pathName);

			// A null reply from Send is treated as a lost connection and throws. Otherwise the raw
			// reply is parsed into TRetEnvEvento.
			var eventResponse = eventDelivery.Send() ?? throw new BRFiscalDocumentException("Erro de Comunicação. Verifique a sua ligação à Internet.");

			return eventResponse.FromString<TRetEnvEvento>();
		}

		private void SaveEventResponse(TRetEnvEvento eventResponse, EventFileData eventFileData)
		{
			// Same name pattern as the request, but with the response suffix, and backed up under
			// "Retornos".
			string fileName = $"{eventFileData.AccessKey}_{eventFileData.EventType.ToNumericString()}_{eventFileData.SequentialNumber}-{eventFileData.EventNameResponseSuffix}.xml";
			string pathName = GetFilePath(fileName);
			eventResponse.ToXML(pathName);

			string backupPathName = GetBackupFilePath(fileName, "Retornos");
			ExecuteBackup(pathName, backupPathName);
		}

		/// <summary>
		/// Joins the first sent event with the first returned event into one TProcEvento file,
		/// named with "procEventoNFe" for both document types and backed up under "Processadas".
		/// </summary>
		private void SaveProcessedEvent(NFeEventDelivery4 eventDelivery, TRetEnvEvento eventResponse, EventFileData eventFileData)
		{
			var processedEvent = new TProcEvento();
			processedEvent.evento = eventDelivery.ToBasic().evento[0];
			processedEvent.retEvento = eventResponse.retEvento[0];

			string fileName = $"{eventFileData.AccessKey}_{eventFileData.EventType.ToNumericString()}_{eventFileData.SequentialNumber}-procEventoNFe.xml";
			string pathName = GetFilePath(fileName);
			processedEvent.ToXML(pathName);

			string backupPathName = GetBackupFilePath(fileName, "Processadas");
			ExecuteBackup(pathName, backupPathName);
		}

		/// <summary>
		/// Writes nothing new: it rebuilds the request file's name and passes that path for backup
		/// under "Erros".
		/// </summary>
		private void SaveEventErrorResponse(EventFileData eventFileData)
		{
			string fileName = $"{eventFileData.AccessKey}_{eventFileData.EventType.ToNumericString()}_{eventFileData.SequentialNumber}-{eventFileData.EventNameSuffix}.xml";
			string pathName = GetFilePath(fileName);

			string backupPathName = GetBackupFilePath(fileName, "Erros");
			ExecuteBackup(pathName, backupPathName);
		}

		/// <summary>
		/// A non-empty answer from the schema check counts as failure. An exception during the
		/// check is turned into its message, so it is logged and raised the same way as a schema
		/// error.
		/// </summary>
		private void CheckXmlIntegrity(NFeEventDelivery4 envioNFe, string fileName)
		{
			string schemasPath = SalesNFCeBE.NFeSchemasPath;
			string answer;
			try
			{
				answer = envioNFe.CheckXMLIntegrity(schemasPath, fileName);
			}
			catch (Exception ex)
			{
				answer = ex.Message;
			}

			if (!string.IsNullOrEmpty(answer))
			{
				Log.Write(answer);
				throw new BRFiscalDocumentException("Foi detetado um erro de schema nesta nota:\n\n" + answer);
			}
		}

		private string GetFilePath(string fileName)
		{
			string pathName;

			// The constructors set only NFe or NFCe, so the default branch here and in the two
			// methods below is not reached through them.
			switch (_documentType)
			{
				case BRDocumentType.NFe:
					// Year and month come from the current clock, so files land in the folder of
					// the month in which each step runs.
					pathName = SalesNFCeBE.GetNFeFileNameFrom(DateTime.Now.Year, DateTime.Now.Month, fileName);
					break;
				case BRDocumentType.NFCe:
					pathName = SalesNFCeBE.GetFileNameFrom(DateTime.Now.Year, DateTime.Now.Month, fileName);
					break;
				default:
					throw new NotSupportedException($"Tipo de documento {_documentType} não suportado para eventos.");
			}

			return pathName;
		}

		private string GetBackupFilePath(string fileName, string folderSuffix)
		{
			string backupPathName;

			switch (_documentType)
			{
				case BRDocumentType.NFe:
					backupPathName = NFeXmlBackupManager.GetFileNameFrom(DateTime.Now.Year, DateTime.Now.Month, folderSuffix, fileName);
					break;
				case BRDocumentType.NFCe:
					backupPathName = NFCeXmlBackupManager.GetFileNameFrom(DateTime.Now.Year, DateTime.Now.Month, folderSuffix, fileName);
					break;
				default:
					throw new NotSupportedException($"Tipo de documento {_documentType} não suportado para eventos.");
			}

			return backupPathName;
		}

		private void ExecuteBackup(string xmlLocation, string backupLocation)
		{
			switch (_documentType)
			{
				case BRDocumentType.NFe:
					NFeXmlBackupManager.Backup(xmlLocation, backupLocation);
					break;
				case BRDocumentType.NFCe:
					NFCeXmlBackupManager.Backup(xmlLocation, backupLocation);
					break;
				default:
					throw new NotSupportedException($"Tipo de documento {_documentType} não suportado para eventos.");
			}
		}

		/// <summary>
		/// Carries the naming parts shared by the request, reply, error and processed-event files
		/// of one event.
		/// </summary>
		private sealed class EventFileData
		{
			public string EventNameSuffix { get; set; }
			public string EventNameResponseSuffix { get; set; }
			public string AccessKey { get; set; }
			public int SequentialNumber { get; set; }
			public FiscalEventType EventType { get; set; }
		}
	}
}
