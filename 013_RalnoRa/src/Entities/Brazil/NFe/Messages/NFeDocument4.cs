using System.Collections.Generic;
using RalnoRa.Business.Brazil.NFCe;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Entities.Brazil.NFe.Messages.v4.Base;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.NFe.Messages
{
	/// <summary>
	/// NF-e (model 55) document built from a sales document.
	/// </summary>
	public class NFeDocument4 : NFeDocument4Base
	{
		public string QrCode;
		public SalesNFCeBE SalesNFCe;

		/// <summary>
		/// Fills an NF-e from the sales document and signs it. forcedCFOP, when not 0, replaces the
		/// CFOP of the items.
		/// </summary>
		public static NFeDocument4 FromSalesDocument<T>(SalesDocument salesDoc, NFeElementContext<T> context, int forcedCFOP)
		{
			var factory = new NFeElementFactory(context.Certificate, context.AmbientType, context.UFCode, context.Version, context.Timeout);
			var document = factory.Create<TNFe, NFeDocument4>();

			var provider = new NFeProvider4(document, salesDoc);

			document.Info.IncludeTechResp = GlobalVars.GlobalNfeConfig.TechRespEnabled;
			document.Info.Version = NFCeElement<T>.GetVersionName(context.Version);
			// The description and issuer come first: the access key and the issuer address read
			// them. The totals are summed while the details are built.
			document.Info.Description = provider.GetDescription(forcedCFOP);
			document.Info.Issuer = provider.GetIssuer();
			document.Info.Receiver = provider.GetReceiver();
			document.Info.Details = provider.GetDetails(forcedCFOP);
			document.Info.Total = provider.GetTotal();
			document.Info.Transportation = provider.GetTransportation();
			document.Info.Payments = provider.GetPayments();
			document.Info.AdditionalInfo = provider.GetAdditionalInfo();
			document.Info.Responsible = GlobalVars.GlobalNfeConfig.Responsible;
			document.Info.Id = provider.GetAccessKey();

			document.Sign();

			return document;
		}

		public static List<NFeDocument4> FromSalesDocuments<T>(SalesDocument salesDoc, NFeElementContext<T> context, int forcedCFOP)
		{
			return new List<NFeDocument4>() { FromSalesDocument(salesDoc, context, forcedCFOP) };
		}

		public static List<NFeDocument4> FromSalesDocuments<T>(List<SalesDocument> salesDocs, NFeElementContext<T> context, int forcedCFOP)
		{
			var list = new List<NFeDocument4>();
			foreach (var salesDoc in salesDocs)
			{
				list.Add(FromSalesDocument(salesDoc, context, forcedCFOP));
			}
			return list;
		}

		public override TNFe ToBasic()
		{
			return new TNFe
			{
				infNFe = Info.ToBasic(),
				Signature = Signature
			};
		}
	}
}
