/*
 * Builds the NFC-e specific parts of a model-65 document on top of the shared NFe builder. These
 * are the identification header, the receiver's IE indicator, the change value and the consumer QR
 * code URL. The NFC-e configuration is read from the global at construction. The QR code methods
 * read the document's Info and Signature, so they must run after the description, totals and
 * signature have been filled in. Offline emission changes the issue type in the header and, from
 * there, the contents of the QR code payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using RalnoRa.Business.Brazil.NFe.Base.Builders;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFCe;
using RalnoRa.Entities.Brazil.NFCe.Messages;
using RalnoRa.Entities.Brazil.NFCe.Elements.v4;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.NFCe;

public class NFCeDocument4Builder : NFeDocument4BaseBuilder
{
	private readonly NFCeConfigBE _nfceConfig;
	private readonly bool _triggeredByOffline;

	public NFCeDocument4Builder(DbUniversal dbcontext, NFCeDocument4 document, SalesDocument salesDocument, bool triggeredByOffline) : base(dbcontext, document, salesDocument)
	{
		_nfceConfig = GlobalVars.GlobalNfceConfig;
		_triggeredByOffline = triggeredByOffline;
	}

	public Description GetDescription()
	{
		Description description = new Description();
		if (SalesDoc.Series >= 1000 && SalesDoc.Series < 1)
		{
			throw new FormatException();
		}
		description.UFCode = BrazilFiscalConfig.UFCode.FromXmlValue<TCodUfIBGE>();
		// The code is Type, Series and Number concatenated, padded on the right with '0' and cut
		// to eight characters. For example, "1123" becomes "11230000", and a longer concatenation
		// keeps only its first eight characters.
		description.NFCode = (SalesDoc.Type.ToString() + SalesDoc.Series.ToString() + SalesDoc.Number.ToString()).PadRight(8, '0').Substring(0, 8);
		description.OperationNature = "venda";
		description.NFePurpose = TFinNFe.Item1;
		description.DocumentModel = TMod.Item65;
		description.Serie = SalesDoc.Series.ToString();
		description.NFNumber = SalesDoc.Number.ToString();
		description.EmissionDate = SalesDoc.OsDate;
		description.NFType = TNFeInfNFeIdeTpNF.Item1;
		description.DestId = TNFeInfNFeIdeIdDest.Item1;
		description.MunicipalCode = BrazilFiscalConfig.MunicipalCode.ToString();
		description.PrintingType = TNFeInfNFeIdeTpImp.Item4;
		description.AmbientType = _nfceConfig.AmbientType.FromXmlValue<TAmb>();
		description.SoftwareVersion = Constant.ApplicationVersion;
		description.PresenceIndicator = TNFeInfNFeIdeIndPres.Item1;
		// For offline emission the issue type becomes Item9, with a contingency justification and
		// a contingency date equal to the sale date. Both QR code builders later branch on Item9.
		if (_triggeredByOffline)
		{
			description.IssueType = TNFeInfNFeIdeTpEmis.Item9;
			description.ContJust = "Emitente ficou offline.";
			description.ContDate = SalesDoc.OsDate;
		}
		else
		{
			description.IssueType = TNFeInfNFeIdeTpEmis.Item1;
		}
		return description;
	}

	public override Receiver GetReceiver()
	{
		Receiver receiver = base.GetReceiver();
		if (receiver != null)
		{
			// The base receiver is kept, and only the IE indicator is forced to Item9 for NFC-e.
			receiver.indIEDest = TNFeInfNFeDestIndIEDest.Item9;
		}
		return receiver;
	}

	/// <summary>
	/// Change comes from the first payment flagged IsChange, using the absolute value of its Total.
	/// A tip comes from the first payment with a positive TipValue. With neither, change is the sum
	/// of payment totals minus PaidAmount. For example, totals 50.00 and 20.00 with 65.00 paid give
	/// 5.00. A tip with no change yields "0.00".
	/// </summary>
	public string GetChangeValue()
	{
		List<InvoicePaymentDetailsBE> paymentDetails = SalesDoc.PaymentDetails;
		InvoicePaymentDetailsBE invoicePaymentDetailsBE = paymentDetails.FirstOrDefault((InvoicePaymentDetailsBE p) => p.IsChange);
		InvoicePaymentDetailsBE invoicePaymentDetailsBE2 = paymentDetails.FirstOrDefault((InvoicePaymentDetailsBE p) => p.TipValue > 0m);
		decimal num = Math.Abs(invoicePaymentDetailsBE?.Total ?? 0.00m);
		decimal num2 = invoicePaymentDetailsBE2?.TipValue ?? 0.00m;
		bool flag = num > 0m;
		bool flag2 = num2 > 0m;
		string text;
		if (flag && flag2)
		{
			text = CalculateChangeWithTip(num, num2, paymentDetails);
		}
		else if (flag)
		{
			text = FiscalFormatHelper.ToXmlDecimal(Math.Round(num, 2, MidpointRounding.AwayFromZero));
		}
		else if (flag2)
		{
			text = "0.00";
		}
		else
		{
			text = FiscalFormatHelper.ToXmlDecimal(Math.Round(paymentDetails.Sum((InvoicePaymentDetailsBE p) => p.Total) - SalesDoc.PaidAmount, 2, MidpointRounding.AwayFromZero));
		}
		return text;
	}

	/// <summary>
	/// The change is kept as is when every non-change payment has a mechanism other than "NU".
	/// Otherwise the tip is subtracted. For example, change 10 and tip 3 with an "NU" payment give
	/// 7.00.
	/// </summary>
	private string CalculateChangeWithTip(decimal changeValue, decimal tipValue, List<InvoicePaymentDetailsBE> paymentDetails)
	{
		return FiscalFormatHelper.ToXmlDecimal(Math.Round(paymentDetails.Where((InvoicePaymentDetailsBE p) => !p.IsChange).All((InvoicePaymentDetailsBE p) => p.PaymentMechanism != "NU") ? changeValue : (changeValue - tipValue), 2, MidpointRounding.AwayFromZero));
	}

	public string GetSearchPortalURL()
	{
		TAmb ambientType = Document.Info.Description.AmbientType;
		TCodUfIBGE uFCode = Document.Info.Description.UFCode;
		// Throws instead of returning null when no portal URL is configured for this environment
		// and state.
		return NfceServicesUrl.GetServiceUrl(NfceService.PortalConsulta, ambientType, uFCode) ?? throw new ArgumentException("Não foi possivel recuperar a url do portal de consulta NFC-e");
	}

	public string GetQRCodeURL()
	{
		if (_nfceConfig.QRCodeVersion != NFCeQRCodeVersion.Version3_00)
		{
			return GetQRCodeURLVersion2();
		}
		return GetQRCodeURLVersion3();
	}

	/// <summary>
	/// Online payload: the key without its "NFe" prefix, then "2", the environment as an int and
	/// the token with leading zeros stripped ("000123" becomes "123"). Offline payload: the
	/// emission day as two digits, the total with a dot decimal separator and the hex digest are
	/// inserted before the token. The URL ends with "|" and the uppercase hex SHA-1 of the payload
	/// immediately followed by the CSC.
	/// </summary>
	public string GetQRCodeURLVersion2()
	{
		int xmlValueAs = Document.Info.Description.AmbientType.GetXmlValueAs<int>();
		string id = Document.Info.Id.Replace("NFe", "");
		string text = Document.Info.Description.EmissionDate.Day.ToString().PadLeft(2, '0');
		string vNF = Document.Info.Total.ICMSTot.vNF;
		vNF = vNF.Replace(',', '.');
		string stringHex = GetStringHex(Document.Signature.SignedInfo.Reference.DigestValue);
		string text2 = ((Document.Info.Description.IssueType != TNFeInfNFeIdeTpEmis.Item9) ? $"{id}|2|{xmlValueAs}|{_nfceConfig.CIdToken.TrimStart('0')}" : $"{id}|2|{xmlValueAs}|{text}|{vNF}|{stringHex}|{_nfceConfig.CIdToken.TrimStart('0')}");
		return GetQRCodeBaseURL() + "?p=" + text2 + "|" + GetHexSha1FromString(text2 + _nfceConfig.CSC).ToUpper();
	}

	private string GetQRCodeBaseURL()
	{
		TAmb ambientType = Document.Info.Description.AmbientType;
		TCodUfIBGE uFCode = Document.Info.Description.UFCode;
		return NfceServicesUrl.GetServiceUrl(NfceService.QrCode, ambientType, uFCode) ?? throw new ArgumentException("Não foi possivel recuperar a url base do QRCode");
	}

	/// <summary>
	/// Version 3 takes the environment from the enum name with "Item" removed. Online, the payload
	/// is only key|3|environment and has no hash. Offline, it adds the day, total, destination type
	/// and cleaned VAT, and appends an RSA signature of the payload.
	/// </summary>
	private string GetQRCodeURLVersion3()
	{
		// Dots, slashes and dashes are removed, so "12.345/6-7" becomes "1234567".
		string text = SalesDoc.Entity.Vat.Trim().Replace(".", "").Replace("/", "").Replace("-", "");
		string text2 = Document.Info.Description.AmbientType.ToString().Replace("Item", "");
		string id = Document.Info.Id.Replace("NFe", "");
		string text3 = Document.Info.Description.EmissionDate.Day.ToString().PadLeft(2, '0');
		string vNF = Document.Info.Total.ICMSTot.vNF;
		vNF = vNF.Replace(',', '.');
		string destinationType = GetDestinationType();
		// The VAT goes into the payload only when it validated as CNPJ or CPF. Otherwise that
		// field is left empty.
		string text4 = ((!string.IsNullOrEmpty(destinationType)) ? text : string.Empty);
		string text5 = ((Document.Info.Description.IssueType != TNFeInfNFeIdeTpEmis.Item9) ? (id + "|3|" + text2) : (id + "|3|" + text2 + "|" + text3 + "|" + vNF + "|" + destinationType + "|" + text4));
		if (Document.Info.Description.IssueType == TNFeInfNFeIdeTpEmis.Item9)
		{
			return GetQRCodeBaseURL() + "?p=" + text5 + "|" + GetSignRSAHash(text5);
		}
		return GetQRCodeBaseURL() + "?p=" + text5;
	}

	/// <summary>
	/// The UTF-8 payload is hashed with SHA-1, the hash is signed with the certificate's RSA
	/// private key using PKCS#1 padding, and the signature is returned as Base64. The certificate
	/// therefore has to carry an RSA private key.
	/// </summary>
	private string GetSignRSAHash(string s)
	{
		X509Certificate2 certificate = _nfceConfig.Certificate;
		byte[] bytes = Encoding.UTF8.GetBytes(s);
		byte[] rgbHash;
		using (SHA1 sHA = SHA1.Create())
		{
			rgbHash = sHA.ComputeHash(bytes);
		}
		using RSA rSA = certificate.GetRSAPrivateKey();
		return Convert.ToBase64String(rSA.SignHash(rgbHash, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
	}

	/// <summary>
	/// CNPJ is checked before CPF. The result is "1" for CNPJ, "2" for CPF, or empty when the VAT
	/// is neither.
	/// </summary>
	private string GetDestinationType()
	{
		string vat = SalesDoc.Entity.Vat;
		if (FunctionValidation.ValidateCNPJ(vat))
		{
			return "1";
		}
		if (FunctionValidation.ValidateCPF(vat))
		{
			return "2";
		}
		return string.Empty;
	}

	/// <summary>
	/// Each character code is written as lowercase hex, at least two digits wide, so 'A' gives
	/// "41". Characters above 0xFF give more than two digits.
	/// </summary>
	private string GetStringHex(string s)
	{
		string text = "";
		foreach (char value in s)
		{
			text += $"{Convert.ToUInt32(((int)value).ToString()):x2}";
		}
		return text;
	}

	/// <summary>
	/// The bytes are Base64-encoded first, so the result is the hex of the Base64 text, not of the
	/// raw bytes.
	/// </summary>
	private string GetStringHex(byte[] base64Binary)
	{
		string s = Convert.ToBase64String(base64Binary);
		return GetStringHex(s);
	}

	private string GetHexSha1FromString(string s)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(s);
		byte[] bytes2;
		using (SHA1 sHA = SHA1.Create())
		{
			bytes2 = sHA.ComputeHash(bytes);
		}
		return GetByteArrayHex(bytes2);
	}

	/// <summary>
	/// Produces two lowercase hex digits per byte. The version-2 QR code caller uppercases the
	/// result.
	/// </summary>
	private string GetByteArrayHex(byte[] bytes)
	{
		StringBuilder stringBuilder = new StringBuilder();
		byte[] array = bytes;
		foreach (byte b in array)
		{
			string value = b.ToString("x2");
			stringBuilder.Append(value);
		}
		return stringBuilder.ToString();
	}
}
