using System;
using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFe.Messages
{
	/// <summary>
	/// One fiscal event (evento) on an issued document. Events are sent inside an event delivery,
	/// and each one is signed with the context certificate whenever it is built.
	/// </summary>
	public abstract class NFeEventDocument : NFeElementContext<TEvento>
	{
		private static string VERSION = "1.00";
		public string AccessKey;
		public DateTime EventTime;
		public TCOrgaoIBGE OrganCode;
		public string CPFOrCNPJ;
		public string Justification;
		public string ReceiptNumber;
		public FiscalEventType EventType;
		public int SequentialNumber = 1;

		private bool _signing;

		/// <summary>
		/// The descEvento text of the event.
		/// </summary>
		protected abstract string EventDescription { get; }

		/// <summary>
		/// Fills the event-specific fields of detEvento.
		/// </summary>
		protected abstract void FillDetail(TEventoInfEventoDetEvento detail);

		public override TEvento ToBasic()
		{
			var rep = new TEvento();
			rep.versao = VERSION;

			rep.infEvento = new TEventoInfEvento();
			rep.infEvento.chNFe = AccessKey;
			rep.infEvento.cOrgao = OrganCode;

			rep.infEvento.detEvento = new TEventoInfEventoDetEvento();
			rep.infEvento.detEvento.descEvento = EventDescription;
			rep.infEvento.detEvento.versao = rep.versao;
			FillDetail(rep.infEvento.detEvento);
			// zzz writes the offset as "-03:00", with a colon, as the ISO-style timestamp needs.
			rep.infEvento.dhEvento = EventTime.ToString("yyyy-MM-ddTHH:mm:sszzz");
			// An 11-digit value is treated as a CPF; any other length is sent as a CNPJ, with no
			// further checks.
			if (CPFOrCNPJ.Length == 11)
				rep.infEvento.ItemElementName = ItemChoiceType4.CPF;
			else
				rep.infEvento.ItemElementName = ItemChoiceType4.CNPJ;
			rep.infEvento.Item = CPFOrCNPJ;
			rep.infEvento.nSeqEvento = SequentialNumber.ToString();
			rep.infEvento.tpAmb = AmbientType;
			rep.infEvento.tpEvento = ((int)EventType).ToString();
			rep.infEvento.verEvento = VERSION;
			// Example Id: "ID" + "110111" + the 44-character access key + "01".
			rep.infEvento.Id = "ID" + rep.infEvento.tpEvento + rep.infEvento.chNFe + rep.infEvento.nSeqEvento.PadLeft(2, '0');

			// The signature is computed over the message just built, so it always matches the
			// fields as they are now. While signing, the message is built once more unsigned.
			if (!_signing && Certificate != null)
			{
				_signing = true;
				try
				{
					rep.Signature = Sign(rep.infEvento.Id);
				}
				finally
				{
					_signing = false;
				}
			}

			return rep;
		}

		/// <summary>
		/// Events are sent by their delivery, which holds the address.
		/// </summary>
		public override string DestinationAddress
		{
			get { throw new NotSupportedException("O evento é enviado pelo seu lote (envEvento)."); }
		}
	}
}
