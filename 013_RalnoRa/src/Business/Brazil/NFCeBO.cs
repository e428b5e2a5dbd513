/*
 * Turns finished sales into Brazilian NFC-e electronic invoices. It writes each one as XML, keeps
 * a copy in a backup folder and sends it to the Fazenda (SEFAZ) web services. The outer static
 * methods check IsActive and then pass the work to Version4 when the configured server version is
 * v400. Version4.Send saves a SalesNFCeBE record, writes and schema-checks NFe.xml and sends it.
 * It then either records the authorization through SentNormal or, when there is no reply, moves
 * the document to contingency through WasOffline, which TriggerOffline later re-sends. Backup
 * copies files into the configured backup tree and zips monthly folders for email. Certificate
 * loads X509 certificates. All of them read the static GlobalVars configuration.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Serialization;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFCe.Elements.v4;
using RalnoRa.Entities.Brazil.NFCe.Messages;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Utils;
namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// Static front end for NFC-e operations. It also keeps one lazily created instance, which
    /// Dispose releases so the next GetInstance call builds a new one.
    /// </summary>
    public class NFCeBO : IDisposable
    {
        #region Public Static Methods

        /// <summary>
        /// Creates the instance on the first call and returns that same object until Dispose sets
        /// _instance back to null.
        /// </summary>
        public static NFCeBO GetInstance() => _instance ?? ( _instance = new NFCeBO() );

        /// <summary>
        /// Does nothing while NFC-e is inactive. For v400, any parsed reply, whatever its status,
        /// reaches the caller as an Exception carrying xMotivo. Only a null reply returns normally.
        /// </summary>
        public static void CheckServiceStatus ()
        {
            if ( !IsActive )
            {
                return;
            }

            if ( GlobalVars.GlobalNfceConfig.ServerVersion == NFCeVersion.v400 )
            {
	            TRetConsStatServ retorno = Version4.CheckServiceStatus( GlobalVars.GlobalNfceConfig );
	            if ( retorno != null ) throw new Exception( retorno.xMotivo );
            }
            else
            {
                // Every server version other than v400 is rejected with a message asking the user
                // to change it in the general settings.
                throw new Exception( "Versão de NFCe incompatível. Altere-a nas configurações gerais." );
            }
        }

        [Obsolete("This method is deprecated, as of 08/2018.")]
        public static List<string> JoinDeliveryAndValidation(List<DocumentHeaderBE> list)
        {
			if ( !IsActive )
			{
				return new List<string>();
			}

			if ( GlobalVars.GlobalNfceConfig.ServerVersion == NFCeVersion.v400 )
            {
                return Version4.JoinDeliveryAndValidation(list);
            }
            else
            {
                throw new Exception("Versão de NFCe incompatível. Altere-a nas configurações gerais.");
            }
        }

        /// <summary>
        /// Unlike the other entry points, a server version other than v400 is silently ignored here
        /// instead of throwing.
        /// </summary>
        public static void TriggerOffline(DbUniversal dbContext)
        {
			if ( !IsActive )
			{
				return;
			}

			if ( GlobalVars.GlobalNfceConfig.ServerVersion == NFCeVersion.v400 )
            {
                Version4.TriggerOffline(dbContext);
            }
        }

        /// <summary>
        /// Voids a document in the Fazenda.
        /// </summary>
        /// <param name="header">Document header entity.</param>
        /// <param name="bodyList">List of document body entity.</param>
        /// <returns><c>bool</c> if there was no error.</returns>
        public static bool VoidDocument(DbUniversal dbContext, DocumentHeaderBE header, List<DocumentBodyBE> bodyList, SalesNFCeBE salesNFCe )
        {
			if ( !IsActive )
			{
				return false;
			}

			if ( salesNFCe == null )
            {
                return true;
            }

            // Converts the legacy header and body entities into the SalesDocument model that the
            // Version4 builders expect.
            var document = new SalesDocumentProvider( dbContext ).BuildFromOldEntities<SalesDocument>( header, bodyList, true, false );

            if ( GlobalVars.GlobalNfceConfig.ServerVersion == NFCeVersion.v400 && !Version4.VoidDocument( dbContext, document, GlobalVars.GlobalNfceConfig, salesNFCe, header.StatusReason ) )
                return false;

            return true;
        }

        /// <summary>
        /// Send a document to delivery/validation in the Fazenda.
        /// </summary>
        /// <param name="dbContext">Database context.</param>
        /// <param name="header">Document header entity.</param>
        /// <param name="bodyList">List of document body entity.</param>
        /// <returns><c>bool</c> if there was no error.</returns>
        public static bool Send(DbUniversal dbContext, DocumentHeaderBE header, List<DocumentBodyBE> bodyList)
        {
			if ( !IsActive )
			{
				return false;
			}

			if ( !header.InvoiceType.Equals( "FT" ) && !header.InvoiceType.Equals( "FR" ) && !header.InvoiceType.Equals( "FS" ) )
                return false;

            // Rejects a series that more than one sale document type counts on. The error message
            // warns that sharing a series leads to duplicate document numbers.
            int series = new DocumentCounterProvider( dbContext ).CountSaleDocumentsCounterUsingSerie( header.SerieId );
            if ( series > 1 )
                throw new Exception( "Esta série está a ser usada em outros documentos de venda. Deverá limitar cada série para apenas um documento de venda. Caso contrário, terá problemas de duplicidade." );

            var document = new SalesDocumentProvider( dbContext ).BuildFromOldEntities<SalesDocument>( header, bodyList, true, false );
            // This business object is used both to read back the record that Version4.Send saved
            // and to delete that record in the catch blocks below.
            var salesNFCe = new SalesNFCeBO( dbContext );
            try
            {
                switch ( GlobalVars.GlobalNfceConfig.ServerVersion )
                {
                    case NFCeVersion.v400:
                        Version4.Send( dbContext, document, GlobalVars.GlobalNfceConfig, null, false );
                        break;
                }

                // Reads back the record keyed by the header Guid. If nothing was saved, indexing
                // the first element throws, and the generic catch deletes the record and rethrows.
                var dbn = salesNFCe.Get( header.Guid );
                var comingNfce = dbn[0];

                // Must match the file name GenerateQRCodeImage builds, without its folder: "/"
                // becomes "-" and "-QRCode.png" is appended. For example "FT 1/25" becomes "FT
                // 1-25-QRCode.png".
                header.SatQrcodeHolder = document.DocumentIdentifier.Replace( "/", "-" ) + "-QRCode.png";
                header.SatAccessKeyHolder = comingNfce.AccessKey;

                // Writes the module usage log at most once per calendar day per process.
                // _lastSyncDate starts at DateTime.MinValue, so the first successful send of the
                // run always logs.
                if (_lastSyncDate.Date < DateTime.Now.Date)
                {
	                TorveVoModuleLogger.Write( TorveVoModuleLogger.Module.BRNFCe );
	                _lastSyncDate = DateTime.Now;
                }
            }
            catch ( CryptographicException e )
            {
                salesNFCe.Delete( document );
                string r = $"Erro de certificado:\n{e.Message}";
                if ( GlobalVars.GlobalNfceConfig != null &&
                     !string.IsNullOrEmpty( GlobalVars.GlobalNfceConfig.CertificateSerialNumber ) )
                {
                    r += "\n\nVerifique se o seu certificado A3 está devidamente configurado e conectado.";
                }
                throw new Exception( r );
            }
            catch ( Exception )
            {
                salesNFCe.Delete( document );
                throw;
            }

            return true;
        }

        /// <summary>
        /// Checks the NFe delivery early times.
        /// </summary>
        public static TRetConsReciNFe CheckDeliveryStatus (SalesNFCeBE salesNFCe )
        {
			if ( !IsActive )
			{
				return null;
			}

			if ( GlobalVars.GlobalNfceConfig.ServerVersion == NFCeVersion.v400 )
            {
                return Version4.CheckDeliveryStatus( salesNFCe, GlobalVars.GlobalNfceConfig );
            }

            return null;
        }

        /// <summary>
        /// Short-circuit evaluation means Version4.ReGenerate is only reached for v400
        /// configurations.
        /// </summary>
        public static bool ReGenerate (SalesNFCeBE sentSalesNFCe )
        {
			if ( !IsActive )
			{
				return false;
			}

			return GlobalVars.GlobalNfceConfig.ServerVersion == NFCeVersion.v400 && Version4.ReGenerate( sentSalesNFCe );
        }
        #endregion

        #region No Interface Methods

        /// <summary>
        /// Only clears the shared instance; the class holds no unmanaged resources.
        /// SuppressFinalize is called anyway, following the usual IDisposable pattern.
        /// </summary>
        public void Dispose()
        {
            _instance = null;
            System.GC.SuppressFinalize( this );
        }

        #endregion

        #region Util Methods

        /// <summary>
        /// All three conditions must hold: client country code 55, a loaded NFC-e configuration,
        /// and the terminal's NFC-e switch turned on. It is evaluated on every access, so
        /// configuration changes take effect at once. The static and Version4 entry points check it
        /// first.
        /// </summary>
        public static bool IsActive => SolroMex.ClientCountryCode == 55 && GlobalVars.GlobalNfceConfig != null && RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.NFCeActive;

        /// <summary>
        /// Returns null only when the file does not exist. A file whose root element does not match
        /// T makes XmlSerializer throw, and that exception reaches the caller.
        /// </summary>
        public static T FromXML<T>( string xmlLocation ) where T : class
        {
            if ( !File.Exists( xmlLocation ) )
            {
                return null;
            }
            var serializer = new XmlSerializer( typeof( T ) );
            T obj;
            using ( var fs = new FileStream( xmlLocation, FileMode.Open ) )
            {
                obj = (T) serializer.Deserialize( fs );
            }
            return obj;
        }

        /// <summary>
        /// Tries three XML shapes in turn and keeps the first that yields details. First a delivery
        /// batch (its first document), then a processed TNfeProc (its inner NFe), then a bare TNFe.
        /// For example, a procNFe.xml fails the first attempt on its root element, that error is
        /// logged, and the second attempt succeeds. Returns null when the file is missing or no
        /// shape fits.
        /// </summary>
        public static List<Detail> GetDetailsFrom( string xmlLocation )
        {
            if ( !File.Exists( xmlLocation ) )
            {
                return null;
            }

            List<Detail> details = null;
            try
            {
                details = NFCeDelivery4.FromBasic( FromXML<TEnviNFe>( xmlLocation ) ).Documents[0].Info.Details;
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            if (details == null)
            {
                try
                {
					details = NFCeDocument4.FromBasic( FromXML<TNfeProc>( xmlLocation ).NFe ).Info.Details;
				}
                catch (Exception e)
                {
                    Log.Write(e);
                }
            }

            if (details == null)
            {
                try
                {
	                details = NFCeDocument4.FromBasic( FromXML<TNFe>( xmlLocation ) ).Info.Details;
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }
            }

            return details;
        }

        /// <summary>
        /// Used to parse every SEFAZ reply in this file. A null input makes the StringReader
        /// constructor throw, and malformed XML or an unexpected root element makes Deserialize
        /// throw.
        /// </summary>
        public static T StringToClass<T>(string input) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            using ( StringReader reader = new StringReader(input))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Save a object to a XML file
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="xmlLocation"></param>
        /// <returns></returns>
        public static bool ToXML( object obj, string xmlLocation )
        {
            if ( File.Exists( xmlLocation ) )
            {
                File.Delete( xmlLocation );
            }

            try
            {
                // Creates the whole parent folder chain; this does nothing when the folder already
                // exists.
                Directory.GetParent( xmlLocation ).Create();

                var serializer = new XmlSerializer( obj.GetType() );
                // An empty namespace set stops XmlSerializer from adding its default xsi and xsd
                // declarations to the root element.
                var xmlNameSpaces = new XmlSerializerNamespaces();
                // The settings give compact UTF-8 with no XML declaration. CheckCharacters false
                // writes characters that the writer would otherwise refuse with an exception.
                var xmlWriterSettings = new System.Xml.XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    Indent = false,
                    Encoding = Encoding.UTF8,
                    CheckCharacters = false
                };
                using ( var writer = System.Xml.XmlWriter.Create( xmlLocation, xmlWriterSettings ) )
                {
                    serializer.Serialize( writer, obj, xmlNameSpaces );
                    writer.Close();
                }

                return true;
            }
            catch ( Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Generates the QR code image of a NFe
        /// </summary>
        /// <param name="qrcode">The QR Code as a string.</param>
        /// <returns>The local location of the QR Code image.</returns>
        public static string GenerateQRCodeImage( DocumentHeaderBE header, string qrcode )
        {
            return GenerateQRCodeImage( header.DocumentIdentifier, qrcode );
        }

        /// <summary>
        /// Generates the QR code image of a NFe
        /// </summary>
        /// <param name="qrcode">The QR Code as a string.</param>
        /// <returns>The local location of the QR Code image.</returns>
        public static string GenerateQRCodeImage( SalesDocument document, string qrcode )
        {
            return GenerateQRCodeImage( document.DocumentIdentifier, qrcode );
        }

        /// <summary>
        /// Generates the QR code image of a NFe
        /// </summary>
        /// <param name="qrcode">The QR Code as a string.</param>
        /// <returns>The local location of the QR Code image.</returns>
        private static string GenerateQRCodeImage(string documentIdentifier, string qrcode)
        { 
            try
            {
                var path = Constant.PathImage + documentIdentifier.Replace("/", "-") + "-QRCode.png";

                // Byte mode encodes the QR URL text as given, and error correction level H is the
                // highest redundancy level in the QR standard.
                var qrCodeEncoder = new MessagingToolkit.QRCode.Codec.QRCodeEncoder()
                {
                    QRCodeBackgroundColor = Color.White,
                    QRCodeForegroundColor = Color.Black,
                    QRCodeEncodeMode = MessagingToolkit.QRCode.Codec.QRCodeEncoder.ENCODE_MODE.BYTE,
                    QRCodeScale = 2,
                    QRCodeVersion = 0,
                    QRCodeErrorCorrect = MessagingToolkit.QRCode.Codec.QRCodeEncoder.ERROR_CORRECTION.H
                };

                var bitmap = qrCodeEncoder.Encode(qrcode);

                if ( File.Exists( path ) )
                {
                    File.Delete( path );
                }
                bitmap.Save( path );

                return path;
            }
            catch ( Exception e )
            {
                Log.Write( e );
                return string.Empty;
            }
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Backing field for GetInstance, cleared by Dispose.
        /// </summary>
        private static NFCeBO _instance;
        /// <summary>
        /// Date of the last daily module log written by Send. It is static and in memory only, so
        /// it resets when the process restarts.
        /// </summary>
        private static DateTime _lastSyncDate;
        /// <summary>
        /// Read once when the type initializes. Used to find the "Schemas" folder that the XML
        /// integrity checks validate against.
        /// </summary>
        private static string nfcePath = SalesNFCeBE.NFCePath;

        #endregion

        /// <summary>
        /// Operations for the v4.00 layout. Each one asks NFeElementFactory, built from the Brazil
        /// fiscal configuration and an NFC-e configuration, for a message object, fills it, and
        /// sends it. The reply string is parsed with StringToClass and the processed XML is saved
        /// with ToXML plus a Backup copy.
        /// </summary>
        public class Version4
        {
	        /// <summary>
	        /// Send a document to delivery/validation in the Fazenda.
	        /// </summary>
	        /// <param name="dbContext"></param>
	        /// <param name="document">The SalesDocument.</param>
	        /// <param name="NFCeConfig">NFe configuration file.</param>
	        /// <param name="salesNFCe">Specific salesNFCe</param>
	        /// <param name="triggeredByOffline">Indica se a chamada veio do metodo TriggerOffline</param>
	        /// <returns><c>bool</c> if there was no error.</returns>
	        public static bool Send( DbUniversal dbContext, SalesDocument document, NFCeConfigBE NFCeConfig, SalesNFCeBE salesNFCe, bool triggeredByOffline )
	        {
		        // Returns false instead of throwing, so both a null document and an inactive
		        // module look like "not sent" to the caller.
		        if ( document == null || !IsActive )
		        {
			        return false;
		        }

		        if ( !document.InvoiceType.Equals( "FT" ) && !document.InvoiceType.Equals( "FR" ) &&
		             !document.InvoiceType.Equals( "FS" ) )
		        {
			        return false;
		        }

		        // Every delivery built in this file uses lot id "1" and carries one document per
		        // SalesDocument passed in. triggeredByOffline is passed to FromSalesDocuments so
		        // retries from TriggerOffline build the same way as the original contingency XML.
		        var configFactory = new NFeElementFactory( GlobalVars.GlobalBrazilFiscalConfig, NFCeConfig );
		        var document4 = configFactory.Create<TEnviNFe, NFCeDelivery4>();
		        document4.LotId = "1";

		        document4.Documents = NFCeDocument4.FromSalesDocuments<TEnviNFe>( dbContext, document, document4, triggeredByOffline );
		        //Sincrono
		        document4.SyncInd = TEnviNFeIndSinc.Item1;

		        // First attempt: the access key is the document Id without its "NFe" prefix. The
		        // record starts as Unknown with TryCount 1 and issue type Item1, which WasOffline
		        // later replaces with Item9. It is saved with flag true here and with false on
		        // retries.
		        if ( salesNFCe == null )
		        {
			        salesNFCe = new SalesNFCeBE
			        {
				        AccessKey = document4.Documents[ 0 ].Info.Id.Replace( "NFe", "" ),
				        QRCode = document4.Documents[ 0 ].QrCode,
				        DocumentGuid = document.Guid.ToString(),
				        Status = BRFiscalDocumentStatus.Unknown,
				        ReceiptNumber = "",
				        DocumentType = BRDocumentType.NFCe,
				        IssueType = TNFeInfNFeIdeTpEmis.Item1,
				        TryCount = 1
			        };
			        GenerateQRCodeImage( document, salesNFCe.QRCode );
			        new SalesNFCeBO( dbContext ).Save( salesNFCe, true );
		        }
		        else
		        {
			        salesNFCe.QRCode = document4.Documents[ 0 ].QrCode;
			        salesNFCe.TryCount++;
			        salesNFCe.AccessKey = document4.Documents[ 0 ].Info.Id.Replace( "NFe", "" );
			        new SalesNFCeBO( dbContext ).Save( salesNFCe, false );
		        }

		        // The XML is written and copied to the backup root before sending, so a copy
		        // exists even if the send fails.
		        var fileName = SalesNFCeBE.GetFileNameFrom( document, salesNFCe, "NFe.xml" );
		        document4.ToXML( fileName );
		        var backupLocation = Backup.GetFileNameFrom( document, salesNFCe, string.Empty, "NFe.xml" );

		        Backup.This( document4, fileName, backupLocation );

		        // Check errors
		        string schemaError = string.Empty;
		        // A failure inside the validator itself is only logged and does not block sending.
		        // A non-empty error text aborts before anything reaches SEFAZ, and the outer Send
		        // then deletes the saved record.
		        try
		        {
			        schemaError = document4.CheckXMLIntegrity(Path.Combine(nfcePath, "Schemas"), fileName);
		        }
		        catch (Exception e)
		        {
			        Log.Write(e);
		        }

		        if (!string.IsNullOrEmpty(schemaError))
		        {
			        Log.Write(schemaError);
			        throw new Exception("Foi detetado um erro de schema nesta nota:\n\n" + schemaError);
		        }

		        var salesNFCes = new List<SalesNFCeBE> {salesNFCe};
		        var documents = new List<SalesDocument> {document};

		        // Checked after the record and XML already exist, so this refusal is also cleaned
		        // up by the outer Send's catch block.
		        if ( NFCeConfig.ContingencyEnabled )
		        {
			        throw new Exception( "Contingência EPEC não é mais suportada. Contacte seu parceiro para mais detalhes." );
		        }

		        string deliveryResponse = null;
		        string errorMessage = "";
		        // The transport exception is turned into a message prefix so the null-reply branch
		        // below handles every communication failure the same way.
		        try
		        {
			        deliveryResponse = document4.Send();
		        }
		        catch ( Exception e )
		        {
			        errorMessage = e.Message + "\n\n";
			        Log.Write( e );
		        }

		        // No reply: the XML is also copied into "Erros". With offline mode enabled,
		        // WasOffline returns true on a first attempt, leaving the sale in contingency, and
		        // throws on retries. Without offline mode the communication error is thrown.
		        if ( deliveryResponse == null )
		        {
			        backupLocation = Backup.GetFileNameFrom( document, salesNFCe, "Erros", "NFe.xml" );
			        Backup.This( document4, fileName, backupLocation );
			        if ( NFCeConfig.OfflineEnabled )
			        {
				        return WasOffline( dbContext, document4, salesNFCes, documents, triggeredByOffline, errorMessage );
			        }
			        throw new Exception( $"{errorMessage}Erro de Comunicação. Verifique a sua ligação à Internet." );
		        }

		        // The reply type is chosen by the text of its root element. A synchronous answer
		        // and a receipt answer are both saved as rec.xml and handed to SentNormal. A reply
		        // with any other root skips both branches, and true is returned with the record
		        // still Unknown.
		        if ( deliveryResponse.StartsWith( "<retEnviNFe" ) )
		        {
			        var enviNFeRetorno = StringToClass<TRetEnviNFe>( deliveryResponse );
			        ToXML( enviNFeRetorno, SalesNFCeBE.GetFileNameFrom( document, salesNFCe, "rec.xml" ) );
			        backupLocation = Backup.GetFileNameFrom( document, salesNFCe, "Retornos", "rec.xml" );

			        Backup.This( enviNFeRetorno, fileName, backupLocation );

			        SentNormal( dbContext, document4, salesNFCes, documents, NFCeConfig, enviNFeRetorno, fileName, triggeredByOffline );
		        }
		        else if ( deliveryResponse.StartsWith( "<retConsReciNFe" ) )
		        {
			        var consReciRetorno = StringToClass<TRetConsReciNFe>( deliveryResponse );
			        ToXML( consReciRetorno, SalesNFCeBE.GetFileNameFrom( document, salesNFCe, "rec.xml" ) );
			        backupLocation = Backup.GetFileNameFrom( document, salesNFCe, "Retornos", "rec.xml" );

			        Backup.This( consReciRetorno, fileName, backupLocation );

			        SentNormal( dbContext, document4, salesNFCes, documents, NFCeConfig, consReciRetorno, fileName, triggeredByOffline );
		        }

		        return true;
	        }

	        /// <summary>
	        /// Send a document to delivery/validation in the Fazenda.
	        /// </summary>
	        /// <param name="document">List of sales document.</param>
	        /// <param name="triggeredByOffline">Indica se a chamada veio do metodo TriggerOffline</param>
	        /// <returns><c>bool</c> if there was no error.</returns>
	        [Obsolete("This method is deprecated. Use the one above. Ask Bruno why.")]
	        public static bool Send( List<SalesDocument> documents, List<SalesNFCeBE> salesNFCeList, NFCeConfigBE NFCeConfig, bool triggeredByOffline = false )
	        {
		        if ( documents == null || !IsActive )
		        {
			        return false;
		        }

		        for ( int i = documents.Count - 1; i >= 0; i-- )
		        {
			        SalesDocument document = documents[ i ];
			        if ( !document.InvoiceType.Equals( "FT" ) && !document.InvoiceType.Equals( "FR" ) &&
			             !document.InvoiceType.Equals( "FS" ) )
			        {
				        return false;
			        }
		        }

		        var configFactory = new NFeElementFactory( GlobalVars.GlobalBrazilFiscalConfig, NFCeConfig );
		        var deliveryNFCe = configFactory.Create<TEnviNFe, NFCeDelivery4>();
		        deliveryNFCe.LotId = "1";
		        deliveryNFCe.Documents = NFCeDocument4.FromSalesDocuments<TEnviNFe>( Db.CurrentDatabase, documents, deliveryNFCe, triggeredByOffline );
		        deliveryNFCe.SyncInd = TEnviNFeIndSinc.Item1;
		        if ( triggeredByOffline )
		        {
			        deliveryNFCe.SyncInd = TEnviNFeIndSinc.Item0;
		        }

		        return true;
	        }


	        /// <summary>
	        /// For every record returned by GetAll(4), loads its sales document and rewrites
	        /// NFe.xml from a fresh build; nothing is sent. A record whose document cannot be found
	        /// throws and stops the rest of the loop. The method always returns null.
	        /// </summary>
	        public static object GenerateArchived()
	        {
		        if ( !IsActive )
		        {
			        return null;
		        }

		        var provider = new SalesDocumentProvider();
		        foreach ( var salesNFCe in SalesNFCeBO.GetInstance().GetAll( 4 ) )
		        {
			        var document = provider.Get<SalesDocument>( Guid.Parse( salesNFCe.DocumentGuid ) );
			        if ( document == null ) throw new Exception( salesNFCe.DocumentGuid + "não encontrado." );

			        var configFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, GlobalVars.GlobalNfceConfig);
			        var deliveryNFCe = configFactory.Create<TEnviNFe, NFCeDelivery4>();
			        deliveryNFCe.LotId = "1";
			        deliveryNFCe.Documents = NFCeDocument4.FromSalesDocuments<TEnviNFe>( Db.CurrentDatabase, document, deliveryNFCe, true );
			        deliveryNFCe.SyncInd = TEnviNFeIndSinc.Item1;
			        string locationDelivery = SalesNFCeBE.GetFileNameFrom( document, salesNFCe, "NFe.xml" );
			        deliveryNFCe.ToXML( locationDelivery );
		        }

		        return null;
	        }

	        /// <summary>
	        /// For records returned by GetAll(2), rebuilds the document and asks SEFAZ for the
	        /// status of the stored access key. When a protocol comes back, writes procNFe.xml
	        /// joining the rebuilt NFe with that protocol and backs it up under "Processadas".
	        /// Records without a protocol are passed over without notice.
	        /// </summary>
	        public static object ReGenerateSent()
	        {
		        if ( !IsActive )
		        {
			        return null;
		        }

		        var provider = new SalesDocumentProvider();
		        foreach ( var salesNFCe in SalesNFCeBO.GetInstance().GetAll( 2 ) )
		        {
			        var document = provider.Get<SalesDocument>( Guid.Parse( salesNFCe.DocumentGuid ) );
			        if ( document == null ) throw new Exception( salesNFCe.DocumentGuid + "não encontrado." );

			        var configFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, GlobalVars.GlobalNfceConfig);
			        var deliveryNFCe = configFactory.Create<TEnviNFe, NFCeDelivery4>();
			        deliveryNFCe.LotId = "1";
			        deliveryNFCe.Documents = NFCeDocument4.FromSalesDocuments<TEnviNFe>( Db.CurrentDatabase, document, deliveryNFCe, true );
			        deliveryNFCe.SyncInd = TEnviNFeIndSinc.Item1;
			        var retCon =  CheckDocumentStatus( GlobalVars.GlobalNfceConfig, salesNFCe.AccessKey );
					if (retCon != null && retCon.protNFe != null) {
						TNfeProc FacturaElectronica = new TNfeProc() {
									versao = "4.00",
									NFe = deliveryNFCe.Documents[0].ToBasic(),
									protNFe = retCon.protNFe
								};
							
							// Save to XML
						string location = SalesNFCeBE.GetFileNameFrom( document, salesNFCe, "procNFe.xml" );
						ToXML( FacturaElectronica, location );
						string backupLocation = Backup.GetFileNameFrom( document, salesNFCe, "Processadas", "procNFe.xml" );

						Backup.This( FacturaElectronica, location, backupLocation );
					}
				}

				return null;
			}

			/// <summary>
			/// Same steps as ReGenerateSent, applied to the records returned by GetAll(-1). Only
			/// documents that SEFAZ already holds a protocol for get a procNFe.xml.
			/// </summary>
			public static object GenerateNotSent()
			{
				if ( !IsActive )
				{
					return null;
				}

				var provider = new SalesDocumentProvider();
				foreach ( var salesNFCe in SalesNFCeBO.GetInstance().GetAll( -1 ) )
				{
					var document = provider.Get<SalesDocument>( Guid.Parse( salesNFCe.DocumentGuid ) );
					if ( document == null ) throw new Exception( salesNFCe.DocumentGuid + "não encontrado." );

					var configFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, GlobalVars.GlobalNfceConfig);
					var deliveryNFCe = configFactory.Create<TEnviNFe, NFCeDelivery4>();
					deliveryNFCe.LotId = "1";
					deliveryNFCe.Documents = NFCeDocument4.FromSalesDocuments<TEnviNFe>( Db.CurrentDatabase, document, deliveryNFCe, true );
					deliveryNFCe.SyncInd = TEnviNFeIndSinc.Item1;
					var retCon = CheckDocumentStatus( GlobalVars.GlobalNfceConfig, salesNFCe.AccessKey );
					if ( retCon != null && retCon.protNFe != null )
					{
						TNfeProc FacturaElectronica = new TNfeProc()
						{
							versao = "4.00",
							NFe = deliveryNFCe.Documents[ 0 ].ToBasic(),
							protNFe = retCon.protNFe
						};

						// Save to XML
						string location = SalesNFCeBE.GetFileNameFrom( document, salesNFCe, "procNFe.xml" );
						ToXML( FacturaElectronica, location );
						string backupLocation = Backup.GetFileNameFrom( document, salesNFCe, "Processadas", "procNFe.xml" );

						Backup.This( FacturaElectronica, location, backupLocation );
					}
				}

				return null;
			}

	        /// <summary>
	        /// Turns a parsed SEFAZ reply into record states and files. With a single document, the
	        /// batch status must be one of the two accepted codes, and the protocol decides whether
	        /// the document counts as authorized (100 or 150, or a 204 duplicate that a status
	        /// query confirms). With several documents, every record is marked Unknown under the
	        /// shared receipt. Every exception is logged and rethrown to Send.
	        /// </summary>
	        public static void SentNormal ( DbUniversal dbContext, NFCeDelivery4 envioNFCe, List<SalesNFCeBE> salesNFCeList, List<SalesDocument> documents, NFCeConfigBE NFCeConfig, object deliveryResponseObject, string fileName, bool triggeredByOffline )
	        {
	            try
	            {
	                string cStat;
	                string xMotivo;
	                // Reduces both reply types to a batch status and reason plus one protocol. A
	                // receipt-only reply yields a protocol whose nProt is the receipt number.
	                TProtNFe protNFe = MappingProtNfe( deliveryResponseObject, out cStat, out xMotivo );

		            var salesNFCeProvider = new SalesNFCeBO( dbContext );
	                if ( envioNFCe.Documents.Count == 1 )
	                {
	                    // Any batch status other than these two codes ends the single-document
	                    // path, with the document identifier and the SEFAZ reason in the message.
	                    if ( cStat != "104" && cStat != "103" )
	                    {
	                        throw new Exception( $"{documents[0].DocumentIdentifier}\n{xMotivo}" );
	                    }
	                    if ( protNFe == null || protNFe.infProt == null )
	                    {
	                        throw new Exception( $"{documents[0].DocumentIdentifier}\nNão foi atribuído um recibo a este documento, pela SEFAZ." );
	                    }

	                    bool wasAdded = protNFe.infProt.cStat == "100" || // Autorizado o uso da NF-e
	                                    protNFe.infProt.cStat == "150"; // Autorizado o uso da NF-e, autorização fora de prazo

	                    string extraMsg = "";
	                    // Set when the protocol reason mentions "nRec". In the duplicate branch
	                    // this lets the document count as authorized even when the returned key
	                    // differs from the one just built.
	                    bool isInutilizacao = protNFe.infProt.xMotivo != null && protNFe.infProt.xMotivo.Contains( "nRec" );

	                    //Só quando Autorizado o uso da NF-e
	                    if ( wasAdded )
	                    {
	                        var procNfe = new TNfeProc
	                        {
	                            versao = "4.00",
	                            NFe = envioNFCe.Documents[0].ToBasic(),
	                            protNFe = protNFe
	                        };

	                        // Save to XML
		                    string procNFeLocation = SalesNFCeBE.GetFileNameFrom(documents[0], salesNFCeList[0], "procNFe.xml");
		                    ToXML(procNfe, procNFeLocation);
	                        extraMsg = Backup.GetFileNameFrom(documents[0], salesNFCeList[0], "Processadas", "procNFe.xml");
	                        Backup.This(procNfe, procNFeLocation, extraMsg);
	                    }
	                    else if ( protNFe.infProt.cStat == "204" ) // Duplicidade
	                    {
	                        // Documento já foi autorizado
	                        if ( isInutilizacao || protNFe.infProt.chNFe == envioNFCe.Documents[ 0 ].Info.Id.Replace( "NFe", "" ) )
	                        {
	                            // Check this NFe
	                            TRetConsSitNFe status = CheckDocumentStatus( NFCeConfig, protNFe.infProt.chNFe );
	                            if ( status != null )
	                            {
	                                // Keeps the duplicate-rejection protocol when the status reply
	                                // carries none, so the processed file and receipt fields below
	                                // still have a protocol.
	                                protNFe = status.protNFe ?? protNFe;

	                                wasAdded = true;

	                                var procNfe = new TNfeProc
	                                {
	                                    versao = "4.00",
	                                    NFe = envioNFCe.Documents[ 0 ].ToBasic(),
	                                    protNFe = protNFe
	                                };

	                                // Save to XML
	                                string procNFeLocation = SalesNFCeBE.GetFileNameFrom( documents[ 0 ], salesNFCeList[ 0 ], "procNFe.xml" );
	                                ToXML( procNfe, procNFeLocation );

	                                extraMsg = Backup.GetFileNameFrom(documents[0], salesNFCeList[0], "Processadas", "procNFe.xml");
	                                Backup.This(procNfe, procNFeLocation, extraMsg);
	                            }
	                        }
	                    }

	                    // Not authorized: the sent XML is copied into "Erros". Only codes of 200
	                    // or above raise an error; a lower code falls through and the record is
	                    // saved as Unknown. A non-numeric code makes int.Parse throw, which the
	                    // outer catch logs and rethrows.
	                    if ( !wasAdded )
	                    {
	                        extraMsg = Backup.GetFileNameFrom( documents[ 0 ], salesNFCeList[ 0 ], "Erros", "NFe.xml" );
	                        Backup.This( envioNFCe, fileName, extraMsg );

	                        if (protNFe.infProt.cStat != null && int.Parse(protNFe.infProt.cStat) >= 200)
	                        {
	                            // When the rejected record is a contingency one, this reconciles
	                            // the earlier normal-issue record of the same document while it is
	                            // still Unknown. Code 217 or no protocol means the normal note
	                            // never took effect: it is marked None and its number is voided.
	                            // Otherwise the normal note was authorized: it is saved as Sent
	                            // with its procNFe, and then cancelled with a reference to the
	                            // contingency key.
	                            if ( salesNFCeList[ 0 ].IssueType.Equals( TNFeInfNFeIdeTpEmis.Item9 ) )
	                            {
	                                // Check past NFe
	                                var salesNfce = salesNFCeProvider.Get( Guid.Parse( salesNFCeList[ 0 ].DocumentGuid ), TNFeInfNFeIdeTpEmis.Item1 );

	                                if ( salesNfce != null && salesNfce.Status == BRFiscalDocumentStatus.Unknown )
	                                {
	                                    // Validation
	                                    TRetConsSitNFe status = CheckDocumentStatus( NFCeConfig, salesNfce.AccessKey );

	                                    if ( status.cStat.Equals( "217" ) || status.protNFe == null )
	                                    {
	                                        salesNfce.Status = BRFiscalDocumentStatus.None;
	                                        salesNFCeProvider.Save( salesNfce, false );
	                                        // WasOffline raised the number by one for contingency,
	                                        // so the normal note used Number - 1. For example,
	                                        // contingency number 42 voids the range 41 to 41 for
	                                        // that series and year.
	                                        IgnoreNumeration( NFCeConfig, documents[ 0 ].Number - 1, documents[ 0 ].Number - 1, documents[ 0 ].Series.ToString(), "Documento foi emitido em contingência", documents[ 0 ].CreateDate.Year );
	                                    }
	                                    else
	                                    {
	                                        // Save to DB
	                                        salesNfce.ReceiptNumber = status.protNFe.infProt.nProt;
	                                        salesNfce.Status = BRFiscalDocumentStatus.Sent;
	                                        salesNFCeProvider.Save( salesNfce, false );

	                                        // Save to XML
	                                        var procNfe = new TNfeProc
	                                        {
	                                            versao = "4.00",
	                                            NFe = envioNFCe.Documents[ 0 ].ToBasic(),
	                                            protNFe = status.protNFe
	                                        };
	                                        string procNFeLocation = SalesNFCeBE.GetFileNameFrom(documents[ 0 ], salesNfce, "procNFe.xml");
	                                        ToXML( procNfe, procNFeLocation );
	                                        extraMsg = Backup.GetFileNameFrom(documents[0], salesNfce, "Processadas", "procNFe.xml");
	                                        Backup.This( procNfe, procNFeLocation, extraMsg );

	                                        VoidDocument(dbContext, documents[0], NFCeConfig, salesNfce,
	                                            "Documento foi enviado de seguida, em contingência offline.", salesNFCeList[0].AccessKey);
	                                    }
	                                }
	                            }

	                            // Thrown for every code of 200 or above, after any reconciliation,
	                            // so the receipt and status assignments below are not reached for
	                            // rejections.
	                            throw new Exception( $"Código {protNFe.infProt.cStat} - {protNFe.infProt.xMotivo}" );
	                        }
	                    }

	                    // DateTime.Parse throws when dhRecbto is null or not a date, and the outer
	                    // catch logs and rethrows that.
	                    salesNFCeList[ 0 ].ReceiptNumber = protNFe.infProt.nProt;
	                    salesNFCeList[ 0 ].DeliveryDate = DateTime.Parse( protNFe.infProt.dhRecbto );
	                    if ( wasAdded )
	                    {
	                        salesNFCeList[ 0 ].Status = BRFiscalDocumentStatus.Sent;
	                    }
	                    else
	                    {
	                        salesNFCeList[ 0 ].Status = BRFiscalDocumentStatus.Unknown;
	                    }

	                    salesNFCeProvider.Save( salesNFCeList[ 0 ], false );

	                    // Runs the same reconciliation after an accepted contingency note. This
	                    // path also deletes the unused files of the normal note. A failed
	                    // cancellation is only logged, so it cannot undo the authorization just
	                    // saved.
	                    if ( salesNFCeList[ 0 ].IssueType.Equals( TNFeInfNFeIdeTpEmis.Item9 ) )
	                    {
	                        // Check past NFe
	                        var salesNfce = salesNFCeProvider.Get( Guid.Parse( salesNFCeList[ 0 ].DocumentGuid ), TNFeInfNFeIdeTpEmis.Item1 );

	                        if ( salesNfce != null && salesNfce.Status == BRFiscalDocumentStatus.Unknown )
	                        {
	                            // Validation
	                            TRetConsSitNFe status = CheckDocumentStatus( NFCeConfig, salesNfce.AccessKey );

	                            if ( status.cStat.Equals( "217" ) || status.protNFe == null )
	                            {
	                                salesNfce.Status = BRFiscalDocumentStatus.None;
	                                salesNFCeProvider.Save( salesNfce, false );
	                                IgnoreNumeration( NFCeConfig, documents[ 0 ].Number - 1, documents[ 0 ].Number - 1, documents[ 0 ].Series.ToString(), "Documento foi emitido em contingência", documents[ 0 ].CreateDate.Year );
	                                SalesNFCeBE.DeleteUnusedDoc( documents[ 0 ], salesNfce, "NFe" );
	                            }
	                            else
	                            {
	                                // Save to DB
	                                salesNfce.ReceiptNumber = status.protNFe.infProt.nProt;
	                                salesNfce.Status = BRFiscalDocumentStatus.Sent;
	                                salesNFCeProvider.Save( salesNfce, false );

	                                // Save to XML
	                                var procNfe = new TNfeProc
	                                {
	                                    versao = "4.00",
	                                    NFe = envioNFCe.Documents[ 0 ].ToBasic(),
	                                    protNFe = status.protNFe
	                                };
	                                string procNFeLocation = SalesNFCeBE.GetFileNameFrom(documents[ 0 ], salesNfce, "procNFe.xml");
	                                ToXML( procNfe, procNFeLocation );
	                                extraMsg = Backup.GetFileNameFrom(documents[0], salesNfce, "Processadas", "procNFe.xml");
	                                Backup.This( procNfe, procNFeLocation, extraMsg );

	                                try
	                                {
	                                    VoidDocument(dbContext, documents[0], NFCeConfig, salesNfce,
	                                        "Documento foi enviado de seguida, em contingência offline.", salesNFCeList[0].AccessKey);
	                                }
	                                catch ( Exception a )
	                                {
	                                    RalnoRa.Utils.Log.Write( $"{documents[0].DocumentIdentifier} - {a.Message}" );
	                                }
	                            }
	                        }
	                    }
	                }
	                else
	                {
	                    // Batch path: only code 103 is accepted. All records get the same receipt
	                    // number so CheckDeliveryStatus can later query the batch.
	                    if ( cStat != "103" )
	                    {
	                        throw new Exception( $"{fileName}\n{xMotivo}" );
	                    }
	                    foreach ( SalesNFCeBE nfce in salesNFCeList )
	                    {
	                        nfce.Status = BRFiscalDocumentStatus.Unknown;
	                        nfce.DeliveryDate = DateTime.Parse( protNFe.infProt.dhRecbto );
	                        nfce.ReceiptNumber = protNFe.infProt.nProt;
	                        salesNFCeProvider.Save( nfce, false );
	                    }
	                }

	                // After the current sale is handled, pending contingency notes are flushed,
	                // and their failures are only logged. The flag stops recursion, because
	                // TriggerOffline calls Send with triggeredByOffline true, which reaches
	                // SentNormal again.
	                if ( !triggeredByOffline )
	                {
	                    try
	                    {
	                        TriggerOffline( dbContext );
	                    }
	                    catch ( Exception a )
	                    {
	                        RalnoRa.Utils.Log.Write( a );
	                    }
	                }
	            }
	            catch ( Exception e )
	            {
	                RalnoRa.Utils.Log.Write( e );
	                throw;
	            }
	        }

	        /// <summary>
	        /// cStat and xMotivo default to "0". With an unknown reply type, or a receipt reply
	        /// without protocols, the method returns null with those defaults, and SentNormal then
	        /// throws because "0" is not an accepted batch code.
	        /// </summary>
	        public static TProtNFe MappingProtNfe( object deliveryResponseObject, out string cStat, out string xMotivo )
	        {
	            cStat = "0";
	            xMotivo = "0";
	            TProtNFe tProtNFe = null;
	            TRetEnviNFe enviNFe = deliveryResponseObject as TRetEnviNFe;
	            if (enviNFe != null)
	            {
	                cStat = enviNFe.cStat;
	                xMotivo = enviNFe.xMotivo;
	                // A synchronous answer carries the protocol itself. A receipt answer carries
	                // infRec, whose nRec is placed in nProt so the receipt ends up in
	                // ReceiptNumber for the later query.
	                if (enviNFe.Item is TProtNFe)
	                {
	                    tProtNFe = (TProtNFe)enviNFe.Item;
	                }
	                else
	                {
	                    var infRec = enviNFe.Item as TRetEnviNFeInfRec;
	                    if (infRec != null)
	                    {
	                        tProtNFe = new TProtNFe();
	                        tProtNFe.infProt = new TProtNFeInfProt();
	                        tProtNFe.infProt.nProt = infRec.nRec;
	                        tProtNFe.infProt.dhRecbto = enviNFe.dhRecbto;
	                    }
	                    else
	                    {
	                        tProtNFe = new TProtNFe();
	                        tProtNFe.infProt = new TProtNFeInfProt();
	                        tProtNFe.infProt.dhRecbto = enviNFe.dhRecbto;
	                    }
	                }
	            }
	            else
	            {
	                TRetConsReciNFe consReciNFe = deliveryResponseObject as TRetConsReciNFe;
	                if (consReciNFe == null)
	                {
	                    return tProtNFe;
	                }
	                cStat = consReciNFe.cStat;
	                xMotivo = consReciNFe.xMotivo;
	                if (consReciNFe.protNFe == null || consReciNFe.protNFe.Length == 0)
	                {
	                    return tProtNFe;
	                }
	                tProtNFe = consReciNFe.protNFe[0];
	            }
	            return tProtNFe;
	        }

			/// <summary>
			/// Reenvia o documento em contingencia
			/// </summary>
			/// <param name="dbContext"></param>
			/// <param name="envioNFCe"></param>
			/// <param name="salesNFCeList"></param>
			/// <param name="documents"></param>
			/// <param name="triggeredByOffline"></param>
			/// <param name="errorMessage"></param>
			/// <returns></returns>
			public static bool WasOffline(DbUniversal dbContext, NFCeDelivery4 envioNFCe, List<SalesNFCeBE> salesNFCeList, List<SalesDocument> documents, bool triggeredByOffline, string errorMessage )
	        {
	            if ( !triggeredByOffline )
	            {
	                // Choose different noDocumento to use as offline.
	                ++documents[ 0 ].Number;
	                // The raised number gives a new access key, so the contingency XML cannot
	                // clash with the normal one if that one reached SEFAZ after all.
	                envioNFCe.Documents = NFCeDocument4.FromSalesDocuments<TEnviNFe>( dbContext, documents, envioNFCe, true );

	                for (int i = 0; i < salesNFCeList.Count; i++)
	                {
	                    // Disable old activations
	                    salesNFCeList[i].Status = BRFiscalDocumentStatus.Unknown;
	                    // The record is saved twice. First with its normal-issue identity as
	                    // Unknown, then, after its key, QR code and issue type change to
	                    // contingency Item9, with flag true. The reconciliation in SentNormal and
	                    // ReGenerate later looks up the record saved first through its Item1 issue
	                    // type.
	                    SalesNFCeBO.GetInstance().Save(salesNFCeList[i], false);

	                    // Save new one as Contingency 9
	                    salesNFCeList[i].Status = BRFiscalDocumentStatus.Pending;
	                    salesNFCeList[i].AccessKey = envioNFCe.Documents[i].Info.Id.Replace( "NFe", "" );
	                    salesNFCeList[i].QRCode = envioNFCe.Documents[i].QrCode;
	                    salesNFCeList[i].IssueType = TNFeInfNFeIdeTpEmis.Item9;
	                    // The QR image is regenerated because the contingency key changes the QR
	                    // content; the file name stays the same and is overwritten.
	                    GenerateQRCodeImage( documents[i], salesNFCeList[i].QRCode );

	                    // Save to XML - Contingencia
	                    string locationNormal = SalesNFCeBE.GetFileNameFrom( documents[i], salesNFCeList[i], "NFe.xml" );
	                    envioNFCe.ToXML( locationNormal );
	                    string backupLocation = Backup.GetFileNameFrom( documents[i], salesNFCeList[i], string.Empty, "NFe.xml" );

	                    Backup.This( envioNFCe, locationNormal, backupLocation );

	                    SalesNFCeBO.GetInstance().Save( salesNFCeList[i], true );
	                }
	            }

	            if ( triggeredByOffline )
	            {
	                throw new Exception( $"{errorMessage}Erro de Comunicação. Verifique a sua ligação à Internet." );
	            }

	            return true;
	        }

	        /// <summary>
	        /// Rebuilds every record returned by GetAll(0) from the stored header and body tables
	        /// and re-sends it in offline mode. The header is read, used to load the bodies by ref,
	        /// and then read again for the final build.
	        /// </summary>
	        public static void TriggerOffline( DbUniversal dbContext )
	        {
		        var salesNFCeBo = new SalesNFCeBO( dbContext );
		        var offlines = salesNFCeBo.GetAll( 0 );
	            var documents = new List<SalesDocument>();
	            var salesDocumentProvider = new SalesDocumentProvider( dbContext );
	            var headerProvider = new DocumentHeaderProvider( dbContext );
	            var bodyBackOffice = new DocumentBodyBO( dbContext );

	            for ( int i = 0; i < offlines.Count; i++ )
	            {
	                var salesNFCe = offlines[i];
	                var header = headerProvider.Get(Guid.Parse(salesNFCe.DocumentGuid), "documentsheaders");

	                SalesDocument document = null;
	                if (header != null)
	                {
		                bodyBackOffice.GetHeaderAndBodysFromTable( header.SaleZoneAreaObjectId, header.DocumentTypeId,
			                header.SerieId, ref header, out var bodys, "documentsbodys", null, null );
		                header = headerProvider.Get(Guid.Parse(salesNFCe.DocumentGuid), "documentsheaders");
		                document = salesDocumentProvider.BuildFromOldEntities<SalesDocument>(header, bodys, true, false);
	                }

	                if ( document != null )
	                {
	                    documents.Add( document );
	                }
	                else
	                {
	                    // Records whose header is gone are dropped, and i is stepped back so
	                    // records and documents stay paired by index. For example, [A, B, C] with
	                    // B missing gives records [A, C] and documents [dA, dC].
	                    offlines.RemoveAt( i );
	                    i--;
	                }
	            }

		        // Send Documents
		        if ( documents.Count > 0 && offlines.Count == documents.Count )
		        {
			        for ( int i = 0; i < offlines.Count; i++ )
			        {
				        var salesNFCe = offlines[i];

				        // So tenta 5 vezes
				        if ( salesNFCe.TryCount < 5 )
				        {
					        Send( dbContext, documents[ i ], GlobalVars.GlobalNfceConfig, offlines[ i ], true );
				        }
				        else
				        {
					        salesNFCe.Status = BRFiscalDocumentStatus.ArchivedError;
					        salesNFCeBo.Save( salesNFCe, false );
						}
					}
		        }
	        }

	        /// <summary>
	        /// Uses the state code from the fiscal configuration. A null reply makes StringToClass
	        /// throw.
	        /// </summary>
	        public static TRetConsStatServ CheckServiceStatus(NFCeConfigBE NFCeConfig)
	        {
	            var configFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, NFCeConfig);
	            var statusService = configFactory.Create<TConsStatServ, NFCeServiceStatus4>();
	            statusService.UFCode = (TCodUfIBGE)GlobalVars.GlobalBrazilFiscalConfig.UFCode;
	            statusService.AmbientType = (TAmb)NFCeConfig.AmbientType;

	            return StringToClass<TRetConsStatServ>(statusService.Send());
	        }

	        /// <summary>
	        /// Checks the NFe delivery early times.
	        /// </summary>
	        public static TRetConsReciNFe CheckDeliveryStatus( SalesNFCeBE salesNFCe, NFCeConfigBE NFCeConfig )
	        {
	            var configFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, NFCeConfig);
	            var statusService = configFactory.Create<TConsReciNFe, NFCeDocumentVerification4>();

				statusService.AmbientType = (TAmb)NFCeConfig.AmbientType;
				statusService.UFCode = (TCodUfIBGE)int.Parse( salesNFCe.AccessKey.Substring( 0, 2 ) );
				statusService.ResponseKey = salesNFCe.ReceiptNumber;

				return StringToClass<TRetConsReciNFe>(statusService.Send());
	        }

	        /// <summary>
	        /// Asks SEFAZ about one access key. The reconciliation in SentNormal and ReGenerate
	        /// reads protNFe and procEventoNFe from the result to learn whether a note was
	        /// authorized or cancelled.
	        /// </summary>
	        public static TRetConsSitNFe CheckDocumentStatus(NFCeConfigBE NFCeConfig, string key)
	        {
	            var configFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, NFCeConfig);
	            var statusService = configFactory.Create<TConsSitNFe, NFCeDocumentStatus4>();
	            statusService.UFCode = (TCodUfIBGE)GlobalVars.GlobalBrazilFiscalConfig.UFCode;
	            statusService.AmbientType = (TAmb)NFCeConfig.AmbientType;
	            statusService.ServerVersion = 2;
	            statusService.NFCeKey = key;

	            return StringToClass<TRetConsSitNFe>(statusService.Send());
	        }

	        /// <summary>
	        /// Asks SEFAZ to void the numbers startNumber through endNumber, both included, of a
	        /// series and year; the reason text is cleaned by GetClearString first. Sign is called
	        /// before both Send and ToXMLString. A missing reply throws a communication error.
	        /// Codes of 200 or above throw, except 563, which the code notes as already voided.
	        /// </summary>
	        public static TRetInutNFe IgnoreNumeration(NFCeConfigBE NFCeConfig, int startNumber, int endNumber, string docSerie, string reason, int year)
	        {
	            var configFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, NFCeConfig);
	            NFCeIgnore4 inutService = configFactory.Create<TInutNFe, NFCeIgnore4>();

	            inutService.CNPJ = GlobalVars.GlobalBrazilFiscalConfig.CPFOrCNPJ;
	            inutService.Year = year.ToString();
	            inutService.NFNumberStart = startNumber.ToString();
	            inutService.NFNumberEnd = endNumber.ToString();
	            inutService.Serie = docSerie;
	            inutService.Reason = StringUtils.GetClearString( reason, true );

	            inutService.Sign();

	            string retorno = null;
	            string errorMessage = "";

	            try
	            {
	                retorno = inutService.Send();
	            }
	            catch ( Exception e )
	            {
	                errorMessage = e.Message + "\n\n";
	                RalnoRa.Utils.Log.Write( e );
	            }

	            if ( retorno == null )
	            {
	                throw new Exception( $"{errorMessage}Erro de Comunicação. Verifique a sua ligação à Internet." );
	            }

		        // The signed request is read back as a TInutNFe so it can be stored next to the
		        // reply in one procInutNfe document.
		        TInutNFe localInut = StringToClass<TInutNFe>(inutService.ToXMLString());
				var xmlRetorno = StringToClass<TRetInutNFe>( retorno );

	            var procInutilizacao = new TProcInutNFe
	            {
	                inutNFe = localInut,
	                retInutNFe = xmlRetorno
	            };

	            int ninut = int.Parse( xmlRetorno.infInut.cStat );

	            if ( ninut >= 200 && ninut != 563 /*já foi inutilizado*/)
	            {
	                throw new Exception( xmlRetorno.infInut.xMotivo );
	            }

		        // Voided numbers are filed under the current year and month and the request Id
		        // without its "ID" prefix. They are not filed by document date, and the backup
		        // copy goes to "Inutilizações".
		        string extraMsg = SalesNFCeBE.GetFileNameFrom(DateTime.Now.Year, DateTime.Now.Month, localInut.infInut.Id.Replace("ID", ""), "procInutNfe.xml");
		        ToXML(procInutilizacao, extraMsg);
		        string backupLocation = Backup.GetFileNameFrom(DateTime.Now.Year, DateTime.Now.Month, localInut.infInut.Id.Replace("ID", ""), "Inutilizações", "procInutNfe.xml");
		        Backup.This(procInutilizacao, extraMsg, backupLocation);

		        return xmlRetorno;
	        }

	        /// <summary>
	        /// Cancels an authorized note through a single event (sequence number 1, event time
	        /// now). Every failure throws, so true is returned only after SEFAZ accepted the
	        /// cancellation and the record was marked Canceled. replacingNFCe lets SentNormal link
	        /// the cancelled note to the contingency note that replaced it.
	        /// </summary>
	        public static bool VoidDocument(DbUniversal dbContext, SalesDocument document, NFCeConfigBE NFCeConfig,
				SalesNFCeBE salesNFCe, string justification, string replacingNFCe = null)
	        {
		        if (!IsActive)
		        {
			        return false;
		        }

		        if ( salesNFCe == null )
		        {
			        throw new ArgumentNullException( nameof( salesNFCe ), "Dados NFCE não podem ser nulos" );
		        }

				var configFactory = new NFeElementFactory( GlobalVars.GlobalBrazilFiscalConfig, NFCeConfig );
				var deliveryNFe = configFactory.Create<TEnvEvento, NFCeVoidDelivery4>();
				deliveryNFe.LotId = "1";
				deliveryNFe.UFCode = (TCodUfIBGE)GlobalVars.GlobalBrazilFiscalConfig.UFCode;
				deliveryNFe.Documents = new List<NFCeVoidDocument4>();

				var voidDocument = configFactory.Create<TEvento, NFCeVoidDocument4>();
				voidDocument.AccessKey = salesNFCe.AccessKey;
				voidDocument.CPFOrCNPJ = GlobalVars.GlobalBrazilFiscalConfig.CPFOrCNPJ;
				voidDocument.EventTime = DateTime.Now;
				voidDocument.OrganCode = (TCOrgaoIBGE) GlobalVars.GlobalBrazilFiscalConfig.UFCode;
				voidDocument.Justification = justification;
				voidDocument.SequentialNumber = 1;

				// Only for this organ code is the justification passed through GetClearString.
				if ( voidDocument.OrganCode.Equals( TCOrgaoIBGE.Item51 ) )
				{
					voidDocument.Justification = StringUtils.GetClearString( justification );
				}

				// The receipt number is attached only when the record has one.
				if ( !string.IsNullOrEmpty( salesNFCe.ReceiptNumber ) )
				{
					voidDocument.ReceiptNumber = salesNFCe.ReceiptNumber;
				}

		        voidDocument.ReplacingNFCe = replacingNFCe;

				deliveryNFe.Documents.Add(voidDocument);

		        // The request is written to ped-can.xml and schema-checked before sending. As in
		        // Send, a validator crash is only logged, while a reported schema error throws.
		        var fileName = SalesNFCeBE.GetFileNameFrom(document, salesNFCe, "ped-can.xml");
		        deliveryNFe.ToXML(fileName);

				// Check errors
				string schemaError = string.Empty;
				try
				{
					schemaError = deliveryNFe.CheckXMLIntegrity(Path.Combine(nfcePath, "Schemas"), fileName);
				}

				catch (Exception e)
				{
					Log.Write(e);
				}

				if (!string.IsNullOrEmpty(schemaError))
				{
					Log.Write(schemaError);
					throw new Exception("Foi detetado um erro de schema nesta nota:\n\n" + schemaError);
				}

				var deliveryResponse = deliveryNFe.Send();
				if ( deliveryResponse == null )
				{
					throw new Exception( "Erro de Comunicação. Verifique a sua ligação à Internet." );
				}

				// The reply is saved as can.xml before its status is checked, so rejected
				// cancellations also leave a file.
				TRetEnvEvento retorno = StringToClass<TRetEnvEvento>(deliveryResponse);
				fileName = SalesNFCeBE.GetFileNameFrom( document, salesNFCe, "can.xml" );
				ToXML( retorno, fileName );

				if ( retorno.cStat != "128" )
				{
					throw new Exception( $"{document.DocumentIdentifier}\n{retorno.xMotivo}" );
				}

				if ( retorno.retEvento == null || retorno.retEvento == null || retorno.retEvento.Length == 0 )
				{
					throw new Exception( "A Fazenda não enviou uma resposta válida ao pedido de anulação." );
				}

				// The event itself must come back with one of these three codes; any other code
				// throws with the event's reason.
				if ( retorno.retEvento[0].infEvento.cStat != "135" &&
				     retorno.retEvento[0].infEvento.cStat != "128" &&
				     retorno.retEvento[0].infEvento.cStat != "136" )
				{
					throw new Exception( retorno.retEvento[0].infEvento.xMotivo );
				}

				salesNFCe.Status = BRFiscalDocumentStatus.Canceled;
				salesNFCe.CancelationDate = DateTime.Now;
				// EventCount counts accepted cancellation events on the record.
				salesNFCe.EventCount++;

				new SalesNFCeBO( dbContext ).Save( salesNFCe, false );

				// The processed event pairs the first event sent with the first event reply, and
				// is saved as procEventoNFe.xml and backed up under "Processadas".
				var envEvento = new TProcEvento
				{
					evento = deliveryNFe.ToBasic().evento[0],
					retEvento = retorno.retEvento[0]
				};

				string location = SalesNFCeBE.GetFileNameFrom( document, salesNFCe, "procEventoNFe.xml" );
				ToXML( envEvento, location );
				string backupLocation = Backup.GetFileNameFrom( document, salesNFCe, "Processadas", "procEventoNFe.xml" );

				Backup.This( envEvento, location, backupLocation );

				return true;
	        }

	        [Obsolete("This method is deprecated, as of 08/2018. Ask Bruno why.")]
	        public static List<string> JoinDeliveryAndValidation(List<DocumentHeaderBE> list)
	        {
		        // For each header, reuses "<key>-NFe.xml" in the NFC-e year and month folder if it
		        // exists. Otherwise joins the NFe from "<identifier>-envio.xml" and the protocol
		        // from "-validação.xml" into one processed file. Headers missing either source
		        // file are skipped. Only the first record of each header is used.
		        List<string> fileList = new List<string>();
				foreach ( var header in list )
				{
					var salesNFCe = SalesNFCeBO.GetInstance().Get( header.Guid )[ 0 ];
					if ( salesNFCe == null )
					{
						continue;
					}

					string filePath = Path.Combine( SalesNFCeBE.NFCePath, header.OsDate.Year.ToString(), header.OsDate.Month.ToString(), salesNFCe.AccessKey + "-NFe.xml" );
					if (File.Exists(filePath))
					{
						fileList.Add(filePath);
						continue;
					}

					TNfeProc result = new TNfeProc();
					var barePath = Path.Combine(SalesNFCeBE.NFCePath, header.OsDate.Year.ToString(), header.OsDate.Month.ToString(), header.DocumentIdentifier.Replace("/", "-") + "-");

					TEnviNFe fromDelivery = FromXML<TEnviNFe>(barePath + "envio.xml");
					if (fromDelivery == null)
					{
						continue;
					}
					result.NFe = fromDelivery.NFe[0];

					TProtNFe fromValidation = FromXML<TProtNFe>(barePath + "validação.xml");
					if (fromValidation == null)
					{
						continue;
					}
					result.protNFe = fromValidation;
					result.versao = "4.00";

					// Save to file
					ToXML(result, filePath);

					fileList.Add(filePath);
				}

				return fileList;
	        }

	        /// <summary>
	        /// Rebuilds the processed files of one record from SEFAZ's current state. Only Sent,
	        /// Unknown, Canceled and Archived records are considered. With a protocol, writes
	        /// procNFe (and procEventoNFe when a cancellation exists) and updates the record.
	        /// Without one, None and Unknown records have their number voided. Returns true only
	        /// when one of these steps succeeded.
	        /// </summary>
	        public static bool ReGenerate(SalesNFCeBE sentSalesNFCe)
	        {
		        if (!IsActive)
		        {
			        return false;
		        }

		        var provider = new SalesDocumentProvider();

	            if ( sentSalesNFCe.Status != BRFiscalDocumentStatus.Sent && sentSalesNFCe.Status != BRFiscalDocumentStatus.Unknown &&
	                 sentSalesNFCe.Status != BRFiscalDocumentStatus.Canceled && sentSalesNFCe.Status != BRFiscalDocumentStatus.Archived ) return false;
	            var document = provider.Get<SalesDocument>( Guid.Parse( sentSalesNFCe.DocumentGuid ) );

	            // A normal-issue record with a contingency twin was built with the number before
	            // WasOffline raised it, so it is rebuilt with Number - 1. For example, with
	            // contingency 42 the normal note is rebuilt as 41.
	            if (sentSalesNFCe.IssueType.Equals(TNFeInfNFeIdeTpEmis.Item1) && SalesNFCeBO.GetInstance().Get(Guid.Parse(sentSalesNFCe.DocumentGuid), TNFeInfNFeIdeTpEmis.Item9) != null)
	            {
	                document.Number--;
	            }

	            if (document == null) throw new Exception(sentSalesNFCe.DocumentGuid + "não encontrado.");

	            var configFactory = new NFeElementFactory(GlobalVars.GlobalBrazilFiscalConfig, GlobalVars.GlobalNfceConfig);
	            bool isContingency = sentSalesNFCe.IssueType.Equals(TNFeInfNFeIdeTpEmis.Item9);
	            var deliveryNFe = configFactory.Create<TEnviNFe, NFCeDelivery4>();
	            deliveryNFe.LotId = "1";
	            deliveryNFe.Documents = NFCeDocument4.FromSalesDocuments<TEnviNFe>(Db.CurrentDatabase, document, deliveryNFe, isContingency);
	            deliveryNFe.SyncInd = TEnviNFeIndSinc.Item1;

	            var fileLocation = SalesNFCeBE.GetFileNameFrom(document, sentSalesNFCe, "NFe.xml");
	            string backupLocation = Backup.GetFileNameFrom(document, sentSalesNFCe, "", "NFe.xml");
	            // The key of the rebuilt XML is queried first. When the record is Sent, or that
	            // key already has a protocol, the record takes the rebuilt key and QR code.
	            // Otherwise the stored key is queried instead.
	            var retCon = CheckDocumentStatus(GlobalVars.GlobalNfceConfig, deliveryNFe.Documents[0].Info.Id.Replace("NFe", ""));

	            if (sentSalesNFCe.Status != BRFiscalDocumentStatus.Sent && (retCon == null || retCon.protNFe == null))
	            {
	                retCon = CheckDocumentStatus(GlobalVars.GlobalNfceConfig, sentSalesNFCe.AccessKey);
	            }
	            else
	            {
	                sentSalesNFCe.AccessKey = deliveryNFe.Documents[0].Info.Id.Replace("NFe", "");
	                sentSalesNFCe.QRCode = deliveryNFe.Documents[0].QrCode;
	            }

	            if ( retCon != null && retCon.protNFe != null )
	            {
	                TNfeProc FacturaElectronica = new TNfeProc()
	                {
	                    versao = "4.00",
	                    NFe = deliveryNFe.Documents[ 0 ].ToBasic(),
	                    protNFe = retCon.protNFe
	                };

	                // Save to XML
	                fileLocation = SalesNFCeBE.GetFileNameFrom(document, sentSalesNFCe, "procNFe.xml");
	                ToXML( FacturaElectronica, fileLocation );
	                backupLocation = Backup.GetFileNameFrom( document, sentSalesNFCe, "Processadas", "procNFe.xml" );

	                Backup.This( FacturaElectronica, fileLocation, backupLocation );

	                // The delivery date comes from the document creation date, not from the
	                // protocol.
	                sentSalesNFCe.DeliveryDate = document.CreateDate;

	                if ( sentSalesNFCe.Status == BRFiscalDocumentStatus.Unknown || sentSalesNFCe.Status == BRFiscalDocumentStatus.Archived )
	                    sentSalesNFCe.Status = BRFiscalDocumentStatus.Sent;

	                sentSalesNFCe.ReceiptNumber = retCon.protNFe.infProt.nProt;
	                SalesNFCeBO.GetInstance().Save( sentSalesNFCe, false );

	                // A cancellation event in the status reply means the note was cancelled at
	                // SEFAZ, so the event file is written and the record becomes Canceled.
	                if ( retCon.procEventoNFe != null )
	                {
						// Save to XML
		                fileLocation = SalesNFCeBE.GetFileNameFrom(document, sentSalesNFCe, "procEventoNFe.xml");
		                ToXML( retCon.procEventoNFe, fileLocation );
	                    backupLocation = Backup.GetFileNameFrom( document, sentSalesNFCe, "Processadas", "procEventoNFe.xml" );

	                    Backup.This( retCon.procEventoNFe, fileLocation, backupLocation );

	                    sentSalesNFCe.Status = BRFiscalDocumentStatus.Canceled;

	                    SalesNFCeBO.GetInstance().Save( sentSalesNFCe, false );
	                }

	                return true;
	            }
	            // No protocol under either key: for None or Unknown records, the rebuilt XML is
	            // saved and its number voided for the current year. Code below 200 or 563 sets the
	            // record to None and returns true. Exceptions are logged and end in false.
	            if (sentSalesNFCe.Status == BRFiscalDocumentStatus.None || sentSalesNFCe.Status == BRFiscalDocumentStatus.Unknown)
	            {
	                // Save to XML
	                deliveryNFe.ToXML(fileLocation);
	                Backup.This(deliveryNFe, fileLocation, backupLocation);

	                try
	                {
	                    bool result = false;
	                    var retIgnore = IgnoreNumeration(GlobalVars.GlobalNfceConfig, document.Number, document.Number, document.Series.ToString(), "Documento foi emitido em contingência", DateTime.Now.Year);

	                    if ( retIgnore != null && ( int.Parse( retIgnore.infInut.cStat ) < 200 || int.Parse( retIgnore.infInut.cStat ) == 563 ) )
	                    {
	                        sentSalesNFCe.Status = BRFiscalDocumentStatus.None;
	                        SalesNFCeBO.GetInstance().Save( sentSalesNFCe, false );
	                        result = true;
	                    }

	                    return result;
	                }
	                catch ( Exception a )
	                {
	                    RalnoRa.Utils.Log.Write( a );
	                }
	            }

		        return false;
	        }

	    }

	    /// <summary>
	    /// Copies fiscal files into the backup folder configured in the NFC-e settings, and bundles
	    /// monthly backup folders into a zip that is sent by email.
	    /// </summary>
	    public class Backup
	    {
	        /// <summary>
	        /// Does nothing unless a backup folder is configured and exists. The backup name's text
	        /// before its first "-" is normally the access key. Every "&lt;prefix&gt;*NFe.xml"
	        /// under the backup tree, outside the internal NFC-e folder, is deleted before copying.
	        /// For example, backing up "&lt;key&gt;-procNFe.xml" removes older
	        /// "&lt;key&gt;-NFe.xml" copies from the root and "Erros" folders. File.Copy does not
	        /// overwrite, and any exception is swallowed so backup problems never stop the fiscal
	        /// flow.
	        /// </summary>
	        public static void This(object obj, string xmlLocation, string backupLocation)
	        {
	            var internalXmlPath = SalesNFCeBE.NFCePath;
	            if ( GlobalVars.GlobalNfceConfig == null || string.IsNullOrEmpty( GlobalVars.GlobalNfceConfig.BackupLocation ) ||
	                 !Directory.Exists( GlobalVars.GlobalNfceConfig.BackupLocation ) )
	            {
	                return;
	            }

	            try
	            {
	                var documentIdentifier = Path.GetFileName( backupLocation ).Split( '-' )[0];
	                var toDeleteXmls =
	                    Directory.EnumerateFiles( GlobalVars.GlobalNfceConfig.BackupLocation, documentIdentifier + "*NFe.xml",
	                            SearchOption.AllDirectories ).Where( x => !x.StartsWith( internalXmlPath, StringComparison.InvariantCultureIgnoreCase ) );

	                foreach ( var xml in toDeleteXmls )
	                {
	                    File.Delete( xml );
	                }

	                Directory.GetParent( backupLocation ).Create();
	                if ( File.Exists( xmlLocation ) )
	                {
	                    File.Copy( xmlLocation, backupLocation );
	                }
	            }
	            catch ( Exception )
	            { }
	        }

		    public static string GetFileNameFrom( SalesDocument salesDocument, SalesNFCeBE salesNfce, string suffix, string fileName )
	        {
	            var storageLocation = GlobalVars.GlobalNfceConfig.BackupLocation;
	            if ( storageLocation == null ) return null;

	            // Documents dated before a fixed cutoff use the older layout. In it, procNFe.xml
	            // is also named NFe.xml, and records that are not NFC-e use " - " with spaces as
	            // the separator. For example, key K with suffix "Processadas" gives
	            // "K-procNFe.xml" for newer documents and "K-NFe.xml" for older ones.
	            if ( salesDocument.OsDate.Ticks < new DateTime( 2019, 03, 01 ).Ticks )
	            {
		            string fileNameWithCorrectExtension = fileName;

		            if ( fileName == "procNFe.xml" || fileName == "NFe.xml" )
		            {
			            // Override it just to get files deleted
			            fileNameWithCorrectExtension = "NFe.xml";
		            }

		            // Antigo
		            if ( salesNfce.DocumentType == BRDocumentType.NFCe )
			            return Path.Combine( storageLocation, salesDocument.OsDate.Year.ToString(),
				            salesDocument.OsDate.Month.ToString(), suffix,
				            salesNfce.AccessKey + ( fileName == "procEventoNFe.xml" ? "_110111_01" : "" ) + "-" +
				            fileNameWithCorrectExtension );

		            // TM
		            return Path.Combine( storageLocation, salesDocument.OsDate.Year.ToString(),
			            salesDocument.OsDate.Month.ToString(), suffix,
			            salesNfce.AccessKey + ( fileName == "procEventoNFe.xml" ? "_110111_01" : "" ) + " - " +
			            fileNameWithCorrectExtension );
	            } else
	            {
					// Novo
		            return Path.Combine( storageLocation, salesDocument.OsDate.Year.ToString(),
			            salesDocument.OsDate.Month.ToString(), suffix,
			            salesNfce.AccessKey + ( fileName == "procEventoNFe.xml" ? "_110111_01" : "" ) + "-" + fileName );
	            }
	        }

	        /// <summary>
	        /// Same folder layout from an explicit year, month and key; used for voided-number
	        /// files, which have no sales document.
	        /// </summary>
	        public static string GetFileNameFrom(int year, int month, string accesskey, string suffix, string fileName)
	        {
	            var storageLocation = GlobalVars.GlobalNfceConfig.BackupLocation;
	            if (storageLocation == null) return null;

	            return Path.Combine(storageLocation, year.ToString(), month.ToString(), suffix, accesskey + "-" + fileName);
	        }

	        /// <summary>
	        /// Zips the backup month folders of each selected kind (SAT, NFC-e, NFe, NFS-e) for the
	        /// date range and emails the zip. Returns the zip path. A selected kind without a
	        /// configured folder, or no folders at all, throws InvalidDataException. Other zip
	        /// errors are logged and replaced by a generic InvalidDataException.
	        /// </summary>
	        public static string SendEmail(bool zipSAT, bool zipNFCe, bool zipNFe, bool zipNFSe, DateTime initialDate,
		        DateTime finalDate)
	        {
		        string path = string.Empty;
				try
				{
					List<string> paths1 = new List<string>(),paths2 = new List<string>(), paths3 = new List<string>(), paths4 = new List<string>();
					string xmlPathSAT = null;
					string xmlPathNFe = null;
					string xmlPathNFCe = null;
					string xmlPathNFSe = null;
					// Steps whole months from the first day of initialDate's month, so every
					// month up to and including finalDate's is covered.
					DateTime firstMonth = new DateTime( initialDate.Year, initialDate.Month, 1 );

					if ( zipNFCe )
					{
						if ( GlobalVars.GlobalNfceConfig == null || string.IsNullOrEmpty( GlobalVars.GlobalNfceConfig.BackupLocation ) )
						{
							throw new InvalidDataException(
								"Esta funcionalidade utiliza o local de backup das NFCe's para reunir mais convenientemente as notas. Por favor configure-o e tente mais tarde." );
						}

						xmlPathNFCe = GlobalVars.GlobalNfceConfig.BackupLocation;
						// Only month folders that exist are collected. For example, from the 20th
						// of month 1 to the 5th of month 3 visits months 1, 2 and 3, because the
						// loop starts on day 1.
						for ( DateTime i = firstMonth; i <= finalDate; i = i.AddMonths( 1 ) )
						{
							string theMonthPath = xmlPathNFCe;
							theMonthPath += "\\" + i.Year;
							theMonthPath += "\\" + i.Month;
							if ( !Directory.Exists( theMonthPath ) )
							{
								continue;
							}

							paths3.Add( theMonthPath );
						}
					}

					if ( zipNFe )
					{
						if ( GlobalVars.GlobalNfeConfig == null || string.IsNullOrEmpty( GlobalVars.GlobalNfeConfig.BackupLocation ) )
						{
							throw new InvalidDataException(
								"Esta funcionalidade utiliza o local de backup das NFe's para reunir mais convenientemente as notas. Por favor configure-o e tente mais tarde." );
						}

						xmlPathNFe = GlobalVars.GlobalNfeConfig.BackupLocation;
						for ( DateTime i = firstMonth; i <= finalDate; i = i.AddMonths( 1 ) )
						{
							string theMonthPath = xmlPathNFe;
							theMonthPath += "\\" + i.Year;
							theMonthPath += "\\" + i.Month;
							if ( !Directory.Exists( theMonthPath ) )
							{
								continue;
							}

							paths2.Add( theMonthPath );
						}
					}

					if ( zipSAT )
					{
						var satConfig = new SatConfigBE();
						new ConfigProvider().Get( satConfig );
						if ( satConfig == null || string.IsNullOrEmpty( satConfig.XmlPath ) )
						{
							throw new InvalidDataException(
								"Esta funcionalidade utiliza o local de backup do SAT para reunir mais convenientemente os xmls. Por favor configure-o e tente mais tarde." );
						}

						xmlPathSAT = satConfig.XmlPath;
						// SAT XMLs sit in a "SAT_CONTADOR" folder under the configured path, so a
						// separator is added first when missing.
						if ( !xmlPathSAT.EndsWith( "\\" ) )
						{
							xmlPathSAT += "\\";
						}

						xmlPathSAT += "SAT_CONTADOR";

						for ( DateTime i = firstMonth; i <= finalDate; i = i.AddMonths( 1 ) )
						{
							string theMonthPath = xmlPathSAT + "\\" + i.Year + "\\" + i.Month;
							if ( !Directory.Exists( theMonthPath ) )
							{
								continue;
							}

							paths1.Add( theMonthPath );
						}
					}

			        if (zipNFSe)
			        {
				        if (GlobalVars.GlobalNfseConfig == null || string.IsNullOrEmpty(GlobalVars.GlobalNfseConfig.BackupLocation))
				        {
					        throw new InvalidDataException("Esta funcionalidade utiliza o local de backup das NFSe's para reunir mais convenientemente as notas. Por favor configure-o e tente mais tarde.");
				        }

				        xmlPathNFSe = GlobalVars.GlobalNfseConfig.BackupLocation;
				        for (DateTime i = firstMonth; i <= finalDate; i = i.AddMonths(1))
				        {
					        string theMonthPath = xmlPathNFSe;
					        theMonthPath += "\\" + i.Year;
					        theMonthPath += "\\" + i.Month;
					        if (!Directory.Exists(theMonthPath))
					        {
						        continue;
					        }

					        paths4.Add(theMonthPath);
				        }

			        }

			        if (!paths1.Any() && !paths2.Any() && !paths3.Any() && !paths4.Any() )
			        {
				        throw new InvalidDataException("Não foram encontradas notas para importar.");
			        }

			        // Save .zip file
			        string directory = Path.Combine(
						Directory.GetCurrentDirectory(),
						"Zips" );
					Directory.CreateDirectory( directory );
					// The zip is written to "Zips" in the working directory and named after the
					// start and end months. For example, month 3 of year Y1 to month 5 of year Y2
					// gives "3.Y1-5.Y2.zip".
					path = Path.Combine(directory,
						initialDate.Month + "." + initialDate.Year + "-" + finalDate.Month + "." + finalDate.Year + ".zip");
					using ( var zip = new Ionic.Zip.ZipFile() )
					{
						zip.AlternateEncoding = Encoding.UTF8;
						// Each folder keeps its year and month path under a top-level name for its
						// kind. For example, NFC-e backup root R with folder R\Y\5 becomes the
						// entry "NFCe\Y\5".
						paths1.ForEach( p => { zip.AddDirectory( p, "SAT" + p.Replace( xmlPathSAT, "" ) ); } );
						paths3.ForEach( p => { zip.AddDirectory( p, "NFCe" + p.Replace( xmlPathNFCe, "" ) ); } );
						paths2.ForEach( p => { zip.AddDirectory( p, "NFe" + p.Replace( xmlPathNFe, "" ) ); } );
				        paths4.ForEach(p => { zip.AddDirectory(p, "NFSe" + p.Replace(xmlPathNFSe, "")); });
				        zip.Comment = "Gerado em " +
						              DateTime.Now.ToString();
						if ( File.Exists( path ) )
						{
							File.Delete( path );
						}

						zip.Save( path );
					}
				}
				catch ( Exception e )
				{
					Log.Write(e);
					throw e is InvalidDataException ? e : new InvalidDataException( "Erro ao comprimir ficheiros." );
				}

				var htmlMailingEngine = new HtmlMailingEngine(FunctionsMailling.Saft, null);
				// The zip stays on disk in every case. A missing email configuration, or a send
				// failure, throws after it has been written.
				if ( htmlMailingEngine.IsEmailConfigured() )
				{
					if ( File.Exists( path ) )
					{
						var messageEntity = new MessageEntity( htmlMailingEngine.GetCurrentConfigUsage( null ), RecipientType.Recipients );
						messageEntity.AddFileAttachment( path );
						// Send email
						if ( !htmlMailingEngine.Send( messageEntity ) )
						{
							throw new Exception( "Erro no envio - Verifique se as configurações de email para a contabilidade estão configuradas correctamente." );
						}
					}
				}
				else
				{
					throw new Exception( "Erro no envio - Configuração de email não encontrada, verifique se as configurações de email para a contabilidade estão configuradas." );
				}

				return path;
	        }
	    }

		/// <summary>
		/// Loads the digital certificate used to sign and send the XML, from the current user's
		/// personal store or from a file.
		/// </summary>
		public static class Certificate
		{
			/// <summary>
			/// Shows the standard selection dialog with only the time-valid certificates of the
			/// current user's personal store. The first selected certificate is returned, and
			/// choosing none throws.
			/// </summary>
			public static X509Certificate2 GetFromStore()
			{
				var store = new X509Store( StoreName.My, StoreLocation.CurrentUser );
				store.Open( OpenFlags.MaxAllowed | OpenFlags.OpenExistingOnly );

				X509Certificate2Collection certificates =
					X509Certificate2UI.SelectFromCollection(
						store.Certificates.Find(
							X509FindType.FindByTimeValid,
							DateTime.Now,
							true ),
						"Certificados válidos:",
						"Selecione o certificado que deseja usar",
						X509SelectionFlag.SingleSelection );

				if ( certificates.Count == 0 ) throw new Exception( "Nenhum certificado foi selecionado!" );
		
				store.Close();

				return certificates[ 0 ];
			}

			/// <summary>
			/// Finds a certificate by serial number without regard to case; if several match, the
			/// last one wins. Without a password it is returned as stored. With a password and a
			/// CSP-based RSA key, the key is reopened in the same container with the password as
			/// key PIN. If reading the private key fails, the certificate is returned unchanged.
			/// </summary>
			public static X509Certificate2 GetFromStore( string numeroSerial, string senha = null )
			{
				if (string.IsNullOrEmpty(numeroSerial)) throw new Exception("O nº de série do certificado não foi informado para a função ObterDoRepositorio!");

				X509Certificate2 certificado = null;
				var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
				store.Open(OpenFlags.MaxAllowed);

				foreach (X509Certificate2 cert in store.Certificates)
				{
					if (cert.SerialNumber != null && cert.SerialNumber.ToUpper().Equals(numeroSerial.ToUpper(), StringComparison.InvariantCultureIgnoreCase))
						certificado = cert;
				}

				if (certificado == null) throw new Exception(string.Format("Certificado digital nº {0} não encontrado!", numeroSerial.ToUpper()));

				store.Close();

				if (string.IsNullOrEmpty(senha)) return certificado;

				// Certificado encontrado. Faz conversão dele.
				RSACryptoServiceProvider provider = null;

				try
				{
					provider = certificado.PrivateKey as RSACryptoServiceProvider;
				}
				catch (Exception ) { }

				if (provider == null) return certificado;

				var secureStr = new System.Security.SecureString();

				foreach (char c in senha.ToCharArray())
					secureStr.AppendChar(c);

				// The new provider points to the same provider type, name and key container as the
				// original. Only the password is added, so the certificate keeps its key.
				var newProvider = new RSACryptoServiceProvider(new CspParameters(provider.CspKeyContainerInfo.ProviderType,
					provider.CspKeyContainerInfo.ProviderName,
					provider.CspKeyContainerInfo.KeyContainerName, null, secureStr));

				certificado.PrivateKey = newProvider;

				return certificado;
			}

			/// <summary>
			/// Carrega o e-Certificado de arquivo e cria uma instancia da classe X509Certificate2.
			/// </summary>
			/// <param name="arquivo">Caminho completo do arquivo que contém o e-Certificado</param>
			/// <param name="senha">Senha que contém o e-Certificado</param>
			/// <returns>X509Certificate2 do e-Certificado</returns>
			public static X509Certificate2 GetFromFile(string arquivo, string senha)
			{
				if (!File.Exists(arquivo)) throw new Exception(string.Format("Certificado digital {0} não encontrado!", arquivo));

				return new X509Certificate2(arquivo, senha, X509KeyStorageFlags.MachineKeySet);
			}
		}
    }
}
