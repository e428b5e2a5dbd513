using System;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFCe.Elements.v4;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFe.Messages.v4.Base
{
	/// <summary>
	/// Invoice document (NFe element) shared by the NF-e (model 55) and NFC-e (model 65): the
	/// invoice information block and its signature.
	/// </summary>
	public abstract class NFeDocument4Base : NFeElementContext<TNFe>
	{
		public Info Info;
		public SignatureType Signature;

		protected NFeDocument4Base()
		{
			Info = new Info();
		}

		/// <summary>
		/// Documents are sent inside their delivery batch, which holds the address.
		/// </summary>
		public override string DestinationAddress
		{
			get { throw new NotSupportedException("O documento é enviado pelo seu lote (enviNFe)."); }
		}

		public void Sign()
		{
			if (Info.Id == null)
			{
				throw new Exception("Não é possível assinar um objeto evento sem sua respectiva Id!");
			}

			// The verification code is always the last character of the Id, so Id must be
			// non-empty; an empty Id throws here rather than at signing.
			Info.Description.VerificationCode = Info.Id.Substring(Info.Id.Length - 1, 1);

			// Signing covers the Id, so any change to Info after this call is not reflected in the
			// signature.
			Signature = Sign(Info.Id);
		}
	}
}
