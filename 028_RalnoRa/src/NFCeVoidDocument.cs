using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Serialization;
using RalnoRa.Business;
using RalnoRa.Entities.NFCe;
using RalnoRa.Entities.NFCe.Messages;
using RalnoRa.Entities.NFCe.SchemaClasses;
using RalnoRa.Entities.NFCe.Services;

namespace RalnoRa
{
	public class NFCeVoidDocument : NFCeElementContext<TEvento>
	{
		private static string VERSION = "1.00";
		public string AccessKey;
		public DateTime EventTime;
		public TCOrgaoIBGE OrganCode;
		public string CPFOrCNPJ;
		public SignatureType Signature;
		public string Justification;
		public string ReceiptNumber;

		public override TEvento ToBasic()
		{
			var rep = new TEvento();
			rep.versao = VERSION;

			rep.infEvento = new TEventoInfEvento();
			rep.infEvento.chNFe = AccessKey;
			rep.infEvento.cOrgao = OrganCode;

			rep.infEvento.detEvento = new TEventoInfEventoDetEvento();
			rep.infEvento.detEvento.descEvento = "Cancelamento";
			rep.infEvento.detEvento.versao = rep.versao;
			// The length is checked while the message is built, so Sign also throws on an invalid
			// justification. A null Justification throws NullReferenceException.
			if (Justification.Length < 15 || Justification.Length > 255)
			{
				throw new System.Exception("A justificação tem de ter mais de 15 e menos de 255 caracteres.");
			}
			rep.infEvento.detEvento.xJust = Justification;
			rep.infEvento.detEvento.nProt = ReceiptNumber;
			// zzz writes the offset as "-03:00", with a colon, as the ISO-style timestamp needs.
			rep.infEvento.dhEvento = EventTime.ToString("yyyy-MM-ddTHH:mm:sszzz");
			// An 11-digit value is treated as a CPF; any other length is sent as a CNPJ, with no
			// further checks.
			if (CPFOrCNPJ.Length == 11)
				rep.infEvento.ItemElementName = ItemChoiceType.CPF;
			else
				rep.infEvento.ItemElementName = ItemChoiceType.CNPJ;
			rep.infEvento.Item = CPFOrCNPJ;
			// Sequence 1 means the first event of this type for the invoice; the Id pads it to two
			// digits, "01".
			rep.infEvento.nSeqEvento = "1";
			rep.infEvento.tpAmb = AmbientType;
			rep.infEvento.tpEvento = "110111";
			rep.infEvento.verEvento = VERSION;
			// Example Id: "ID" + "110111" + the 44-character access key + "01".
			rep.infEvento.Id = "ID" + rep.infEvento.tpEvento + rep.infEvento.chNFe + rep.infEvento.nSeqEvento.PadLeft(2, '0');

			rep.Signature = Signature;
			return rep;
		}

		public void Sign()
		{
			// Create Xml and fill content
			string xmlString = ToXMLString ();
			var doc = new XmlDocument(); 
			doc.PreserveWhitespace = true;
			doc.LoadXml(xmlString);

			// create a new instance of SignedXml, pass it the xml doc to sign
			SignedXml signedXml = new SignedXml(doc);

			// Set signing key
			signedXml.SigningKey = Certificate.PrivateKey;

			// create a reference to the event element identified by its id
			Reference reference = new Reference(); 
			// ToBasic is called again just to get the Id; it must give the same Id as the
			// serialized XML, so fields must not change between the two.
			reference.Uri = "#" + ToBasic().infEvento.Id; 
			XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
			reference.AddTransform(env);
			XmlDsigC14NTransform c = new XmlDsigC14NTransform();
			reference.AddTransform(c);
			signedXml.AddReference(reference); // add the reference you created above

			KeyInfo keyInfo = new KeyInfo();
			keyInfo.AddClause(new KeyInfoX509Data(Certificate));
			signedXml.KeyInfo = keyInfo;

			// Compute data
			signedXml.ComputeSignature();

			// now we have computed the signed xml document, we can read it following way:
			var xmlDigitalSignature = signedXml.GetXml();
			// The signature is kept as an object and goes into the message on the next ToBasic
			// call, so the message must be built again after signing.
			var signature = NFCeBO.StringToClass<SignatureType>(xmlDigitalSignature.OuterXml);
			this.Signature = signature;
		}

		public override INFCeService GetService()
		{
			throw new NotImplementedException();
		}

		public override string DestinationAddress
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}
	}
}
