/*
 * Holds the NFC-e (model 65) messages for version 4 of the layout: lot delivery, receipt query,
 * status and protocol queries, number-range voiding and document building. Each message class
 * inherits the generation context and picks its endpoint from the service, AmbientType and UFCode.
 * ToBasic turns it into the schema object that is sent. NFCeDocument4 is filled from a
 * SalesDocument through NFCeProvider4 in a fixed order, then signed. After signing, the QR code
 * and query URL are added. FromBasic methods go the other way, rebuilding the wrapper objects from
 * received schema objects.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Business.Brazil.NFCe;
using RalnoRa.Data;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Entities.Brazil.NFe;
using RalnoRa.Entities.Brazil.NFe.Messages.v4.Base;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.NFCe.Messages
{
	/// <summary>
	/// Batch sent to the authorization service; wraps one or more signed NFC-e documents under a
	/// single lot id.
	/// </summary>
	public class NFCeDelivery4 : NFeElementContext<TEnviNFe>
	{
		public string LotId;
		public TEnviNFeIndSinc SyncInd;
		public List<NFCeDocument4> Documents;

		public NFCeDelivery4()
		{
			Documents = new List<NFCeDocument4>();
		}

		public override string DestinationAddress
		{
			get { return NfceServicesUrl.GetServiceUrl(NfceService.Autorizacao, AmbientType, UFCode); }
		}

		public override NfeService? ServiceType
		{
			get { return NfeService.Autorizacao; }
		}

		/// <summary>
		/// Copies version, lot id and sync indicator, then converts each TNFe in order. A null NFe
		/// array makes the loop throw.
		/// </summary>
		public static NFCeDelivery4 FromBasic(TEnviNFe delivery)
		{
			var r = new NFCeDelivery4();
			r.Version = NFCeElement<TEnviNFe>.GetVersionEnum(delivery.versao);
			r.LotId = delivery.idLote;
			r.SyncInd = delivery.indSinc;

			// Replaces the list made by the constructor, so Documents is always a fresh list
			// holding only the converted items.
			r.Documents = new List<NFCeDocument4>();

			for (var i = 0; i < delivery.NFe.Length; i++)
			{
				r.Documents.Add(NFCeDocument4.FromBasic(delivery.NFe[i]));
			}

			return r;
		}

		/// <summary>
		/// Array size equals Documents.Count, so an empty list yields an empty NFe array rather
		/// than null.
		/// </summary>
		public override TEnviNFe ToBasic()
		{
			var delivery = new TEnviNFe();
			delivery.versao = NFCeElement<TEnviNFe>.GetVersionName(Version);
			delivery.idLote = LotId;
			delivery.indSinc = SyncInd;
			delivery.NFe = new TNFe[Documents.Count];

			for (var i = 0; i < Documents.Count; i++)
			{
				delivery.NFe[i] = Documents[i].ToBasic();
			}

			return delivery;
		}
	}

	public class NFCeDocument4 : NFeDocument4Base
	{
		public string QrCode;
		public string KeyURL;

		/// <summary>
		/// Preenche um objeto NfceDocument4 a partir dos dados de um objeto SalesDocument.
		/// </summary>
		/// <param name="salesDoc">O documento fiscal dos quais os dados serão utilizados.</param>
		/// <param name="context">Uma referência do contexto de geração.</param>
		/// <returns>Instância do documento NFC-e que foi preenchido com dados plausíveis.</returns>
		public static NFCeDocument4 FromSalesDocument<T>(DbUniversal dbContext, SalesDocument salesDoc, NFeElementContext<T> context, bool triggeredByOffline = false)
		{
			// The factory reuses the caller's certificate, environment, state, version and
			// timeout, so the new document is signed with the context's certificate.
			var factory = new NFeElementFactory(context.Certificate, context.AmbientType, context.UFCode, context.Version, context.Timeout);
			var document = factory.Create<TNFe, NFCeDocument4>();

			// The provider reads the sales document and the database; each Get call below supplies
			// one section of Info.
			var provider = new NFCeProvider4(dbContext, document, salesDoc, triggeredByOffline);

			document.Info.IncludeTechResp = GlobalVars.GlobalNfceConfig.TechRespEnabled;
			document.Info.Version = NFCeElement<T>.GetVersionName(context.Version);
			document.Info.Description = provider.GetDescription();
			document.Info.Issuer = provider.GetIssuer();
			document.Info.Receiver = provider.GetReceiver();
			document.Info.Details = provider.GetDetails();
			document.Info.Transportation = provider.GetTransportation();

			// Transportation must be filled before this check. For any freight mode other than
			// Item9, the presence indicator set just above through Description is overwritten and
			// the intermediary indicator is cleared.
			if (document.Info.Transportation.modFrete != TNFeInfNFeTranspModFrete.Item9)
			{
				document.Info.Description.PresenceIndicator = TNFeInfNFeIdeIndPres.Item4; // NFCe entregas
				document.Info.Description.IntermedIndicator = 0;
			}

			document.Info.Total = provider.GetTotal();
			document.Info.Payments = provider.GetPayments();
			// Id comes from the provider after total and payments are set; the verification code
			// below depends on it.
			document.Info.Id = provider.GetAccessKey();
			document.Info.ChangeValue = provider.GetChangeValue();
			// Takes the last character of the access key as the check digit. An empty Id makes
			// Substring throw.
			document.Info.Description.VerificationCode = document.Info.Id.Substring(document.Info.Id.Length - 1, 1);

			// Signing runs only after every Info section is assigned; changing Info afterwards
			// would leave the signature stale.
			document.Sign();

			// QR code and portal URL are set after signing; ToBasic places them in infNFeSupl,
			// outside infNFe.
			document.QrCode = provider.GetQRCodeURL();
			document.KeyURL = provider.GetSearchPortalURL();

			return document;
		}

		/// <summary>
		/// Cria uma lista de documentos NFC-e a partir de um objeto SalesDocument.
		/// </summary>
		/// <param name="l">Documento fiscal.</param>
		/// <param name="context">Referência ao contexto de geração</param>
		public static List<NFCeDocument4> FromSalesDocuments<T>(DbUniversal dbContext, SalesDocument l, NFeElementContext<T> context, bool triggeredByOffline)
		{
			// Single-document overload that returns a one-element list, so callers can treat one
			// or many sales documents alike.
			return new List<NFCeDocument4>() { FromSalesDocument(dbContext, l, context, triggeredByOffline) };
		}
		/// <summary>
		/// Builds one signed document per sales document, in list order, all with the same context
		/// and offline flag.
		/// </summary>
		public static List<NFCeDocument4> FromSalesDocuments<T>(DbUniversal dbContext, List<SalesDocument> l, NFeElementContext<T> context, bool triggeredByOffline)
		{
			var list = new List<NFCeDocument4>();

			foreach (var salesDoc in l)
			{
				list.Add(FromSalesDocument(dbContext, salesDoc, context, triggeredByOffline));
			}

			return list;
		}

		public override TNFe ToBasic()
		{
			var item = new TNFe();
			item.infNFe = Info.ToBasic();
			item.infNFeSupl = new TNFeInfNFeSupl
			{
				qrCode = QrCode,
				urlChave = KeyURL
			};
			item.Signature = Signature;

			return item;
		}

		/// <summary>
		/// infNFeSupl is optional in received documents; when it is absent, QrCode and KeyURL stay
		/// null.
		/// </summary>
		public static NFCeDocument4 FromBasic(TNFe document)
		{
			var r = new NFCeDocument4();
			r.Info = Elements.v4.Info.FromBasic(document.infNFe);
			if (document.infNFeSupl != null)
			{
				r.QrCode = document.infNFeSupl.qrCode;
				r.KeyURL = document.infNFeSupl.urlChave;
			}
			r.Signature = document.Signature;

			return r;
		}
	}

	/// <summary>
	/// Protocol query for one access key; NFCeKey must be set before ToBasic.
	/// </summary>
	public class NFCeDocumentStatus4 : NFeElementContext<TConsSitNFe>
	{
		/// <summary>
		/// Get NFCe associated Document Key.
		/// </summary>
		public string NFCeKey;
		public int ServerVersion;

		public override string DestinationAddress
		{
			get { return NfceServicesUrl.GetServiceUrl(NfceService.ConsultaProtocolo, AmbientType, UFCode); }
		}

		public override NfeService? ServiceType
		{
			get { return NfeService.ConsultaProtocolo; }
		}

		public override TConsSitNFe ToBasic()
		{
			var item = new TConsSitNFe();

			item.tpAmb = AmbientType;
			item.xServ = TConsSitNFeXServ.CONSULTAR;
			item.chNFe = NFCeKey;
			// The version is fixed to Item400 here instead of being derived from Version like the
			// other messages.
			item.versao = TVerConsSitNFe.Item400;

			return item;
		}
	}

	/// <summary>
	/// Asks for the processing result of a lot using the receipt number returned by the
	/// authorization service.
	/// </summary>
	public class NFCeDocumentVerification4 : NFeElementContext<TConsReciNFe>
	{
		/// <summary>
		/// Get NFCe Return Key.
		/// </summary>
		public string ResponseKey;

		public override string DestinationAddress
		{
			get { return NfceServicesUrl.GetServiceUrl(NfceService.RetAutorizacao, AmbientType, UFCode); }
		}

		public override NfeService? ServiceType
		{
			get { return NfeService.RetAutorizacao; }
		}

		public override TConsReciNFe ToBasic()
		{
			var item = new TConsReciNFe();

			item.tpAmb = AmbientType;
			item.versao = NFCeElement<TConsReciNFe>.GetVersionName(Version);
			item.nRec = ResponseKey;

			return item;
		}
	}

	/// <summary>
	/// Request to void a range of NFC-e numbers; Sign must run after the fields are set, since
	/// ToBasic attaches the stored Signature.
	/// </summary>
	public class NFCeIgnore4 : NFeElementContext<TInutNFe>
	{
		public static string VERSION = "4.00";

		public TInutNFeInfInutXServ xServField;

		/// <summary>
		/// Ano da Chave de Acesso do objeto.
		/// </summary>
		public string Year;

		/// <summary>
		/// Obtém ou define o CNPJ do emitente.
		/// </summary>
		public string CNPJ;

		/// <summary>
		/// Obtém ou define a série do objeto.
		/// </summary>
		public string Serie;

		/// <summary>
		/// Obtém ou define o número inicial do objeto.
		/// </summary>
		public string NFNumberStart;

		/// <summary>
		/// Obtém ou define o número final do objeto.
		/// </summary>
		public string NFNumberEnd;

		/// <summary>
		/// Obtém ou define a Razão da Inutilização do Objeto.
		/// </summary>
		public string Reason;

		public int ServerVersion;

		public SignatureType Signature;

		public override string DestinationAddress
		{
			get { return NfceServicesUrl.GetServiceUrl(NfceService.Inutilizacao, AmbientType, UFCode); }
		}

		public override NfeService? ServiceType
		{
			get { return NfeService.Inutilizacao; }
		}

		public override TInutNFe ToBasic()
		{
			var item = new TInutNFe();
			item.versao = VERSION;

			item.infInut = new TInutNFeInfInut();
			item.infInut.xServ = TInutNFeInfInutXServ.INUTILIZAR;
			item.infInut.mod = TMod.Item65; //  NFCe
			item.infInut.xJust = this.Reason;
			item.infInut.nNFIni = NFNumberStart;
			item.infInut.nNFFin = NFNumberEnd;
			// Keeps characters 2 and 3 of Year, so a four-digit year becomes its last two digits;
			// a Year shorter than four characters throws.
			item.infInut.ano = this.Year.Substring(2, 2);
			item.infInut.CNPJ = this.CNPJ;
			item.infInut.cUF = this.UFCode;
			item.infInut.serie = this.Serie;
			item.infInut.tpAmb = AmbientType;
			// Id is "ID", then the state code and model with the enum prefix "Item" removed, year,
			// CNPJ, then series padded to 3 and start and end numbers padded to 9. For example,
			// series "1" becomes "001" and start "42" becomes "000000042".
			item.infInut.Id = "ID" +
							  item.infInut.cUF.ToString().Replace("Item", "") +
							  item.infInut.ano +
							  item.infInut.CNPJ +
							  item.infInut.mod.ToString().Replace("Item", "") +
							  item.infInut.serie.PadLeft(3, '0') +
							  item.infInut.nNFIni.PadLeft(9, '0') +
							  item.infInut.nNFFin.PadLeft(9, '0');

			item.Signature = this.Signature;

			return item;
		}

		public void Sign()
		{
			// Builds the whole message only to compute the Id, which is the text passed to the
			// base Sign; a null Year or Serie throws inside ToBasic.
			string sdata = this.ToBasic()?.infInut?.Id;
			Signature = Sign(sdata);
		}
	}

	public class NFCeServiceStatus4 : NFeElementContext<TConsStatServ>
	{
		public override string DestinationAddress
		{
			get { return NfceServicesUrl.GetServiceUrl(NfceService.StatusServico, AmbientType, UFCode); }
		}

		public override NfeService? ServiceType
		{
			get { return NfeService.StatusServico; }
		}

		public override TConsStatServ ToBasic()
		{
			var item = new TConsStatServ();

			item.tpAmb = AmbientType;
			item.cUF = UFCode;
			item.xServ = TConsStatServXServ.STATUS;
			item.versao = NFCeElement<TConsStatServ>.GetVersionName(Version);

			return item;
		}
	}
}
