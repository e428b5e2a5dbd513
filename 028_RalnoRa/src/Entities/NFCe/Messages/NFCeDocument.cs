using System;
using System.Xml;
using System.Xml.Serialization;
using RalnoRa.Entities.NFCe.Services;
using RalnoRa.Business;
using System.Collections.Generic;
using RalnoRa.Entities.NFCe.SchemaClasses;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace RalnoRa.Entities.NFCe.Messages 
{
	public class NFCeDocument : NFCeElementContext<TNFe>
	{
		public Info Info;
		public SignatureType Signature;
		public string QrCode;

		public NFCeDocument()
		{
			Info = new Info ();
		}

		/// <summary>
		/// The document must carry its Id first, because the signature reference points at the
		/// element with that Id.
		/// </summary>
		public void Sign() 
		{
			if (Info.Id == null)
				throw new Exception ("Não é possível assinar um objeto evento sem sua respectiva Id!");

			// The verification code is set again here so that a caller who skips FromSalesDocument
			// still signs a document holding it; it must be set before serializing, or it would
			// not be covered by the signature.
			Info.Description.VerificationCode = Info.Id.Substring (Info.Id.Length - 1, 1);

			string xmlString = ToXMLString ();
			var doc = new XmlDocument(); 
			// Whitespace is kept so that the signed bytes match what is serialized and sent;
			// reformatting would break the digest.
			doc.PreserveWhitespace = true;
			doc.LoadXml(xmlString);

			// create a new instance of SignedXml, pass it the xml doc to sign
			SignedXml signedXml = new SignedXml(doc);
			// create a reference to the element identified by the document id
			Reference reference = new Reference(); 
			reference.Uri = "#" + this.Info.Id; 
			// The enveloped transform leaves the Signature element out of the digest, so the
			// signature can later be placed inside the signed document.
			reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
			reference.AddTransform(new XmlDsigC14NTransform());  
			// The certificate must hold a private key; a certificate without one cannot sign.
			signedXml.SigningKey = Certificate.PrivateKey;
			signedXml.AddReference(reference); // add the reference you created above
			KeyInfo keyInfo = new KeyInfo();
			// The public certificate is embedded so the receiver can verify the signature without
			// a separate key lookup.
			keyInfo.AddClause(new KeyInfoX509Data(Certificate));
			signedXml.KeyInfo = keyInfo;
			signedXml.ComputeSignature();

			// now we have computed the signed xml document, we can read it following way:
			Signature = NFCeBO.StringToClass<SignatureType>(signedXml.GetXml().OuterXml);
		}

		/// <summary>
		/// Steps run in order: every field is filled, then the access key is computed, then the
		/// document is signed, then the QR code is built from the signed content.
		/// </summary>
		public static NFCeDocument FromSalesDocument<T>(SalesDocument salesDoc, NFCeElementContext<T> context, bool triggeredByOffline) 
		{
			var nfe = new NFCeElementFactory(context.Certificate, context.AmbientType, context.UFCode, context.Version).Create<TNFe, NFCeDocument>();
			var provider = new NFCeProvider(nfe, salesDoc, triggeredByOffline);

			// Set document version
			nfe.Info.Version = context.Version;
			// Create and fill description node
			nfe.Info.Description = provider.GetDescription();
			// Create and fill issuer data
			nfe.Info.Issuer = provider.GetIssuer ();
			// Create and fill receiver data
			nfe.Info.Receiver = provider.GetReceiver ();
			// Create and fill total data 
			nfe.Info.Total = provider.GetTotal();
			// Create and fill details
			nfe.Info.Details = provider.GetDetails();
			// Create and fill transportation
			nfe.Info.Transportation = provider.GetTransportation ();
			// Create and fill payment data
			nfe.Info.Payments = provider.GetPayments ();
			// Compute document id
			nfe.Info.Id = provider.GetAccessKey();
			// Get verification code 
			nfe.Info.Description.VerificationCode = nfe.Info.Id.Substring(nfe.Info.Id.Length - 1, 1);
			// Sign document
			nfe.Sign();
			// Create and fill QR code URL (keep this order: the document must be signed before the qr code is created)
			nfe.QrCode = provider.GetURL();
			return nfe;
		}

		public static List<NFCeDocument> FromSalesDocuments<T>(List<SalesDocument> l, NFCeElementContext<T> context, bool triggeredByOffline)
		{
			var list = new List<NFCeDocument> ();
			// Each sale is converted and signed one at a time; an exception on any sale stops the
			// loop, and none of the list is returned.
			foreach (var doc in l)
			{
				list.Add (FromSalesDocument (doc, context, triggeredByOffline));
			}
			return list;
		}

		public override TNFe ToBasic ()
		{
			var nfe = new TNFe ();
			// Append Info classes values
			nfe.infNFe = Info.ToBasic();
			// Append QR Code
			nfe.infNFeSupl = new TNFeInfNFeSupl ();
			// The QR code sits in infNFeSupl, outside infNFe, so it is not covered by the
			// signature made over infNFe.
			nfe.infNFeSupl.QrCodeField = QrCode;
			// Append Signature node
			nfe.Signature = Signature;
			// Return Object as NFe Class
			return nfe;
		}

		public override INFCeService GetService ()
		{
			throw new NotImplementedException ();
		}

		public override string DestinationAddress 
		{
			get { throw new NotImplementedException (); }
			set { throw new NotImplementedException (); }
		}
	}
}
