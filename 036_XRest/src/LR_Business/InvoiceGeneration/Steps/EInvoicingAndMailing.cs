/*
 * Invoicing step that, once a document exists, sends it out electronically and to the customer.
 * Execute first submits to the public-entity channel when the customer and document type qualify.
 * It then takes just one of three branches: AGT sales-document sending when that configuration is
 * on, cloud upload (with SAFE signing first when accounts exist) for private-entity e-invoices, or
 * emailing the exported file when A4 saving or printing is enabled. The upload path blocks the
 * calling thread while a task waits for the PDF, uploads it and stores the shortened link, then
 * archives, emails and texts as configured. Setup must run before Execute, which reads every field
 * it fills.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.EInvoicing;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;
using XRest.UI_Forms;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class EInvoicingAndMailing : IInvoiceStep
	{
		/// <summary>
		/// WaitForGeneratedFile makes up to 20 rounds with 500 ms pauses, so it gives up after
		/// about 10 seconds.
		/// </summary>
		private const int _maxTries = 20;
		/// <summary>
		/// Read once when the step is constructed; when false, RequestCustomerEmail uses the stored
		/// contact email without showing a dialog.
		/// </summary>
		private readonly bool _isCustomerEmailRequest = FlagSettingsManager.HasFlag(AdvancedFlags.RequestCustomerEmailsForInvoiceCopy);

		private BoardInvoiceDetails _invoiceDetails;
		private PrintingProperties _printingProperties;
		private XRestInvoiceProperties _properties;
		/// <summary>
		/// Created in Setup, filled with message parameters before the mail thread starts, and then
		/// used by that thread after Execute has returned.
		/// </summary>
		private HtmlMailingEngine _engine;
		private IInvoicingEngine _context;
		public string Identifier => "EInvoicingAndMailing";

		public void Setup( IInvoicingEngine context )
		{
			_properties = context.GetProperties<XRestInvoiceProperties>();
			_invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
			_printingProperties = context.GetProperties<PrintingProperties>();

			_engine = new HtmlMailingEngine();
			_context = context;
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			// The public-entity submission is independent of the branches below and can run
			// alongside any of them.
			if ( EInvoicingManager.IsElectronicInvoiceToPublicEntity( _properties.Customer, _properties.DocumentType ) )
			{
				// When the configuration says not to attach the PDF, the submission gets a null
				// path; otherwise it gets the "-original.pdf" path.
				var docPath = PublicEntitiesDocumentSubmissionManager.Config.DoNotAttachPdfFile
					? null
					: GetDocumentPath();

				FEAPInvoicing.Submit( _properties.Customer, _invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails,
					docPath );
			}

			// The branches are exclusive: with AGT configured, private-entity upload and export
			// mailing are skipped even if they would apply.
			if ( GlobalVars.IsElectronicInvoiceAOConfigured )
			{
				SendAgtSalesDocument();
			}
			else if ( EInvoicingManager.IsElectronicInvoiceToPrivateEntity( _properties.Customer, _properties.DocumentType ) )
			{
				if ( IsSafeConfigured() )
				{
					SignWithSafe();
				}

				UploadDigitalInvoice();
			}
			else if ( _printingProperties.SaveA4Enabled || _printingProperties.ToPrint )
			{
				SendExportedInvoiceToCustomer();
			}

			// The AGT, upload and mailing paths catch and log their own errors, so their failures
			// do not change this result.
			return InvoicingEngineResponses.DefaultSuccess();
		}

		private void SendAgtSalesDocument()
		{
			// Documents whose key is not an Angola electronic invoice are skipped; a missing
			// header passes a null key to the check.
			if ( !DocumentNature.IsAngolaElectronicInvoice( _invoiceDetails?.InvoiceHeader?.DocumentKeyId ) )
			{
				return;
			}

			try
			{
				var agtDocumentManager = new AgtDocumentManager();
				AgtDocumentType agtDocType = AgtDocumentType.Normal;
				// Exit cashier-flow documents are sent with the origin identifier of their first
				// document reference, and nothing is sent when that identifier is blank.
				if ( _properties.DocumentType.CashierFlow == (int)DocumentTypeCashierFlow.Exit )
				{
					var docGuid = _invoiceDetails.InvoiceHeader.Guid;
					// A document with no references makes the [0] index throw, which the catch
					// below logs.
					var originalHash = new DocumentReferenceProvider().GetAllForDocument( docGuid )[0].OriginDocIdentifier
						.ToString();

					if ( string.IsNullOrWhiteSpace( originalHash ) )
					{
						return;
					}

					agtDocumentManager.SendSalesDocument( _invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails,
						agtDocType, originalHash );
					return;
				}

				var relationDocs = _invoiceDetails.InvoiceHeader.RelationDocumentsList;

				// Only a single related document is considered; e.g. counter type "FT", series "A"
				// and related number 12 set ExtraDocReference to "FT A/12".
				if ( relationDocs != null && relationDocs.Count == 1 )
				{
					var relDoc = relationDocs[0];
					if ( DocumentNature.IsAngolaElectronicInvoice( relDoc.RelatedKeyId ) )
					{
						var relatedDocumentCounter = new DocumentCounterProvider().Get( relDoc.DocumentTypeId,
							relDoc.SerieId );

						if ( relatedDocumentCounter != null
						     && !string.IsNullOrWhiteSpace( relatedDocumentCounter.DocumentSeriesId ) )
						{
							_invoiceDetails.InvoiceHeader.ExtraDocReference =
								$"{relatedDocumentCounter.InvoiceType} {relatedDocumentCounter.DocumentSeriesId}/{relDoc.RelatedNumber}";

							agtDocType = AgtDocumentType.Normal;
						}
					}
				}

				agtDocumentManager.SendSalesDocument( _invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails,
					agtDocType );
			}
			catch ( Exception ex )
			{
				Log.Write( ex );
			}
		}

		private void SignWithSafe()
		{
			SAFEInvoicing.Submit( _context, GetDocumentPath() );
		}

		/// <summary>
		/// Builds "&lt;type KeyId&gt;-&lt;series Id&gt;-&lt;number&gt;-original.pdf" under the
		/// application's documents folder; e.g. KeyId "FR", series 3, number 45 gives
		/// documents/FR-3-45-original.pdf. The FEAP, SAFE and upload paths all use this name.
		/// </summary>
		private string GetDocumentPath()
		{
			var shortDocName = _properties.DocumentType.KeyId + "-" +
			                   _properties.DocumentSeries.Id + "-" +
			                   _invoiceDetails.InvoiceHeader.Number + "-original.pdf";

			return Path.Combine( Constant.GlobalApplicationBinaryFolder, "documents", shortDocName );
		}

		private bool IsSafeConfigured()
		{
			// ConfigProvider.Get fills the object from the invoice's database context; the result
			// is true only when at least one SAFE account is configured.
			var safeConfig = new SafeAccountConfig();
			var configProvider = new ConfigProvider( _properties.DbContext );
			configProvider.Get( safeConfig );

			return safeConfig.SafeAccounts.Count > 0;
		}

		/// <summary>
		/// The pending GTK events are pumped so the message is drawn before Task.WaitAll blocks
		/// this thread; the dialog is closed only after the worker ends.
		/// </summary>
		private void UploadDigitalInvoice()
		{
			ItemsSelectionWT.GetInstance().ShowMessage( Language.Translate( 40172 ) + "..." );
			while ( Gtk.Application.EventsPending() )
			{
				Gtk.Application.RunIteration();
			}

			var uploadTask = Task.Factory.StartNew( UploadDigitalInvoiceWorker );
			Task.WaitAll( uploadTask );

			ItemsSelectionWT.GetInstance().DialogDestroy();
		}

		/// <summary>
		/// Polls every 100 ms with no retry limit, so the worker and the thread waiting on it stay
		/// blocked until the PDF is ready.
		/// </summary>
		private void UploadDigitalInvoiceWorker()
		{
			try
			{
				// First, wait for file be available to prevent cloud sendings failures.
				while ( !RalnoRa.Utils.Utils.IsFileReady( GetDocumentPath() ) )
				{
					Thread.Sleep( 100 );
				}

				var eInvoicingManager = new EInvoicingManager( _properties.DbContext );
				var downloadUrl =
					eInvoicingManager.VerifyAndUploadDocumentToCloud( GlobalVars.GlobalXConfigBE.DatabaseIdentifier.ToString(),
						_invoiceDetails.InvoiceHeader.Guid.ToString(), GetDocumentPath() );

				// The URL is shortened before it is stored, so the extra info, the email and the
				// SMS all carry the short form.
				downloadUrl = XDUrlShortnerServiceManager.GetShortURL( downloadUrl );

				// Null when the database update failed; the archive step then does nothing, while
				// the email and SMS still go out.
				var extraInfo = UpdateDocumentExtraInfo( _invoiceDetails.InvoiceHeader, downloadUrl );

				// Save to Digital Archive
				if ( GlobalVars.GlobalXConfigBE.OtherConfigurations.AdvancedFlags.HasFlag( AdvancedFlags.EnableDigitalArchive ) )
				{
					SaveToDigitalArchive( _properties.Customer, _properties.DocumentType, _properties.DocumentSeries,
						_invoiceDetails.InvoiceHeader, extraInfo );
				}

				if ( GlobalVars.GlobalEInvoicingConfig.SendEmail )
				{
					SendDigitalInvoiceEmail( _properties.Customer, _invoiceDetails.InvoiceHeader, eInvoicingManager,
						downloadUrl );
				}

				if ( GlobalVars.GlobalEInvoicingConfig.SendSMS )
				{
					SendDigitalInvoiceSMS( _properties.Customer, _invoiceDetails.InvoiceHeader, eInvoicingManager,
						downloadUrl );
				}
			}
			catch ( Exception ex )
			{
				// Only failures from waiting, uploading, shortening or archiving reach here,
				// because email and SMS catch their own errors.
				Log.Write( ex );
				MessageDG.ShowExclamation( WidgetUtil.GetActiveWindow(),
					Language.Translate( 40104 ),
					Language.Translate( 40140 ) + "." +
					Language.Translate( 40141 ) + "." );
			}
		}

		/// <summary>
		/// Downloads the uploaded document to a temporary file named without "-original", saves it
		/// into the customer's Entidades/&lt;KeyId&gt;/Documents/EInvoicing folder, then deletes
		/// the temp file, ignoring delete errors.
		/// </summary>
		private void SaveToDigitalArchive( Entity customer, XConfigDocumentsTypesBE currentDocumentTypeObject,
			XConfigDocumentsSeriesBE currentDocumentSerieObject, DocumentHeaderBE documentHeader,
			SalesDocumentExtraInfo extraInfo )
		{
			if ( extraInfo == null )
			{
				return;
			}

			var eManager = new EInvoicingManager( _properties.DbContext );
			var shortDocName = currentDocumentTypeObject.KeyId + "-" +
			                   currentDocumentSerieObject.Id + "-" +
			                   documentHeader.Number + ".pdf";

			// Local path where the PDF file will be saved temporarily.
			var localPDFPath = eManager.DownloadDocumentUntraced( extraInfo.DownloadUrl, shortDocName );

			var digitalArchiveManager = new DigitalArchiveManager( _properties.DbContext );
			var customerFolder = digitalArchiveManager.GetFolder<Entity>( $"Entidades/{( (Account)customer ).KeyId}/Documents/EInvoicing",
				( (Account)customer ).KeyId );
			digitalArchiveManager.SaveDocument( localPDFPath, customerFolder, true, "" ); // Moving here.

			// Remove the temp file from local computer (after saving).
			try
			{
				System.IO.File.Delete( localPDFPath );
			}
			catch { }
		}

		/// <summary>
		/// Reads the existing extra info, sets only DownloadUrl and writes it back; any error is
		/// logged and yields null.
		/// </summary>
		private SalesDocumentExtraInfo UpdateDocumentExtraInfo( DocumentHeaderBE documentHeader,
			string downloadUrl )
		{
			// Storing on database
			try
			{
				var salesDocumentProvider = new SalesDocumentProvider( _properties.DbContext );
				var docExtraInfo = salesDocumentProvider.GetExtraInfo( documentHeader.Guid );
				docExtraInfo.DownloadUrl = downloadUrl;
				salesDocumentProvider.InsertOrUpdateHeaderExtraData( documentHeader.Guid, docExtraInfo );

				return docExtraInfo;
			}
			catch ( Exception ex )
			{
				Log.Write( "Error updating SalesDocumentExtraInfo.DownloadUrl on database for document " +
				           documentHeader.DocumentIdentifier, ex, Constant.LogFile );

				return null;
			}
		}

		/// <summary>
		/// A false result and an exception both show the same warning.
		/// </summary>
		private static void SendDigitalInvoiceEmail( Entity customer, DocumentHeaderBE documentHeader,
			EInvoicingManager eInvoicingManager, string downloadUrl )
		{
			try
			{
				if ( !eInvoicingManager.SendEmailViaMailing( customer, documentHeader, downloadUrl ) )
				{
					MessageDG.ShowExclamation( WidgetUtil.GetActiveWindow(),
						Language.Translate( 40104 ),
						Language.Translate( 40139 ) );
				}
			}
			catch ( Exception ex )
			{
				Log.Write( "Error sending DownloadUrl Email for document " + documentHeader.DocumentIdentifier, ex,
					Constant.LogFile );
				MessageDG.ShowExclamation( WidgetUtil.GetActiveWindow(),
					Language.Translate( 40104 ),
					Language.Translate( 40139 ) );
			}
		}

		/// <summary>
		/// Unlike the email path, an exception here is only logged and shows no warning.
		/// </summary>
		private static void SendDigitalInvoiceSMS( Entity customer, DocumentHeaderBE documentHeader,
			EInvoicingManager eInvoicingManager, string downloadUrl )
		{
			try
			{
				if ( !eInvoicingManager.SendSMS( customer, documentHeader, downloadUrl ) )
				{
					MessageDG.ShowExclamation( WidgetUtil.GetActiveWindow(),
						Language.Translate( 40104 ),
						Language.Translate( 40154 ) );
				}
			}
			catch ( Exception ex )
			{
				Log.Write( "Error sending DownloadUrl SMS for document " + documentHeader.DocumentIdentifier, ex,
					Constant.LogFile );
			}
		}

		/// <summary>
		/// The path has no extension; WaitForGeneratedFile appends the suffix. The thread is not
		/// joined, so Execute returns while the mail is still being prepared.
		/// </summary>
		private void SendExportedInvoiceToCustomer()
		{
			var emails = RequestCustomerEmail();

			if ( emails is null || emails.Count == 0 )
			{
				return;
			}

			_engine.AddMessageParameter( "[DOCUMENT_DESCRIPTION]", _properties.DocumentType.Description );
			_engine.AddMessageParameter( "[CUSTOMER_NAME]", ( (Account)_properties.Customer ).Name );

			var shortDocName = $"{_properties.DocumentType.KeyId}-{_properties.DocumentSeries.Id}-{_invoiceDetails.InvoiceHeader.Number}";
			var docToSendPath = Path.Combine( Constant.GlobalApplicationBinaryFolder, "documents", shortDocName );

			var bgThread = new Thread( SendInvoiceToCustomerWorker );
			// The worker unpacks this array by position: emails at 0, engine at 1, path at 2.
			bgThread.Start( new object[] { emails, _engine, docToSendPath } );
		}

		/// <summary>
		/// Returns the stored contact email as a one-item list, or null when it is missing or
		/// blank, if the request flag is off or the order came from XDOrders; otherwise it shows
		/// the selection dialog and returns the choice, or null when nothing was picked.
		/// </summary>
		private List<string> RequestCustomerEmail()
		{
			if (!_isCustomerEmailRequest || _properties.FromXDOrders)
			{
				return _properties.Customer?.ContactEmail is { } email && !string.IsNullOrWhiteSpace(email) ? new List<string>(1) { email } : null;
			}

			if ( _properties.Customer is null )
			{
				return null;
			}

			var emailSelectionUI = new EmailSelectionUI( WidgetUtil.GetActiveWindow(), _properties.Customer );

			emailSelectionUI.Run();

			return emailSelectionUI.SelectedEmails?.Count > 0 ? emailSelectionUI.SelectedEmails : null;
		}

		/// <summary>
		/// Exits quietly on bad arguments, no recipients or no generated file; all recipients share
		/// one message with a single attachment.
		/// </summary>
		private void SendInvoiceToCustomerWorker( object obj )
		{
			try
			{
				if ( !( obj is object[] arr ) || !( arr[1] is HtmlMailingEngine engine ) )
				{
					return;
				}

				var emails = arr[0] as List<string>;
				if ( emails is null || emails.Count == 0 )
				{
					return;
				}

				var pdfPath = arr[2]?.ToString();

				var generatedFilePath = WaitForGeneratedFile( pdfPath );

				if ( string.IsNullOrEmpty( generatedFilePath ) )
				{
					return;
				}

				var messageEntity = new MessageEntity( engine.GetCurrentConfigUsage(), RecipientType.Main );

				messageEntity.Layout.Subject = engine.DecorateMessage( messageEntity.Layout.Subject, GlobalVars.GlobalDicUserVars );
				messageEntity.Layout.Content = engine.DecorateMessage( messageEntity.Layout.Content, GlobalVars.GlobalDicUserVars );

				foreach (var email in emails)
				{
					messageEntity.AddRecipient( email, RecipientType.Main );
				}

				messageEntity.AddFileAttachment( generatedFilePath );

				engine.Send( messageEntity );
			}
			catch ( Exception ex )
			{
				Log.Write( ex );
				Console.WriteLine( ex.Message );
			}
		}

		/// <summary>
		/// Each round checks the PDF before the PNG; e.g. base ".../FR-3-45" tries
		/// FR-3-45-original.pdf then FR-3-45-original.png, and null is returned after 20 rounds.
		/// </summary>
		private string WaitForGeneratedFile( string basePath )
		{
			var extensions = new[] { "-original.pdf", "-original.png" };

			for ( int i = 0; i < _maxTries; i++ )
			{
				foreach ( var ext in extensions )
				{
					string path = basePath + ext;
					if ( RalnoRa.Utils.Utils.IsFileReady( path ) )
					{
						return path;
					}
				}

				Thread.Sleep( 500 );
			}

			return null;
		}
	}
}
