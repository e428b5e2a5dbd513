/*
 * Links a delivery order to the new invoice. It finds the board's delivery (returning success at
 * once if there is none), stores the invoice guid on it and saves one Delivery-type reference per
 * invoice line tagged with the delivery type. The VAT number is cleared when the delivery is not
 * marked as customer VAT. When a delivery fee is set and the client country code is not 55, a line
 * for reserved item "9019" priced at the fee is added, the header is recalculated and the fee is
 * added to PaidAmount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;


namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class FillAndUpdateNewDeliveryFields : IInvoiceStep
	{
		private BoardInvoiceDetails _invoiceDetails;
		private XRestInvoiceProperties _properties;
		public string Identifier => "FillAndUpdateNewDeliveryFields";

		public void Setup(IInvoicingEngine context)
		{
			_properties = context.GetProperties<XRestInvoiceProperties>();
			_invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
		}

		public FunctionResponse<InvoiceStepSummary> Execute()
		{
			FunctionResponse<InvoiceStepSummary> result = InvoicingEngineResponses.DefaultSuccess();

			DbUniversal db = _properties.DbContext;

			DeliveryProvider deliveryProvider = new DeliveryProvider( db );
			DeliveryStatusBE delivery = deliveryProvider.GetByBoardNumber( _properties.Board.Id );

			if ( delivery == null)
			{
				return result;
			}
			// The delivery is updated before anything else, so the link is kept even if fee
			// handling later throws.
			delivery.HeaderGuid = _invoiceDetails.InvoiceHeader.Guid;
			deliveryProvider.Update( delivery );
			DocumentReferenceProvider refProvider = new DocumentReferenceProvider( db );

			foreach( DocumentBodyBE body in _invoiceDetails.InvoiceDetails )
			{
				DocumentReferenceBE reference = new DocumentReferenceBE();

				// Only the destination side points at the invoice line; the origin guids stay
				// empty.
				reference.OriginDocumentGuid = Guid.Empty;
				reference.OriginBodyGuid = Guid.Empty;
				reference.RelationType = DocumentRelationType.Delivery;
				reference.Quantity = body.Quantity;
				reference.DestinationDocumentGuid = _invoiceDetails.InvoiceHeader.Guid;
				reference.DestinationBodyGuid = body.Guid;
				reference.Tag = delivery.Type;

				refProvider.Save( reference, true );
			}

			if( delivery.IsCustomerVat == 0 )
			{
				_invoiceDetails.InvoiceHeader.EntityVat = "";
			}

			// A zero fee adds no line at all.
			if ( SolroMex.ClientCountryCode != 55 && delivery.DeliveryTaxValue != decimal.Zero)
			{
				decimal tax = delivery.DeliveryTaxValue;

				ItemBE specialItem = null;

				if ( GlobalVars.GlobalDictionaryItems.ContainsKey( "9019" ) )
				{
					specialItem = GlobalVars.GlobalDictionaryItems["9019"];
				}

				// The reserved item "9019" is created on first use after the user picks a tax
				// rate; cancelling or an error in the dialog aborts the invoice with an exception.
				if ( specialItem == null )
				{
					List<XConfigTaxesBE> taxList = new TaxProvider(db).GetAll();

					var requestDict = new Dictionary<string, DataRequestItem>
					{
						{"Taxa", new RequestItemOptions<string>(Language.Translate(44504) + ": ", "", taxList.Select(x => x.Description).ToArray(), "", "") { CaptionPosition = LabelPosition.Left }}
					};

					var requestOptions = new[] { new RequestItemGroup( Language.Translate( 44506 ) ) { Orientation = ItemGroupOrientation.Horizontal, AllowGroupActivation = false, Content = new List<BaseRequestItem> { requestDict["Taxa"] } } };

					bool success;
					try
					{
						// An exception from the dialog is treated like a cancel and aborts the
						// invoice below.
						success = MessageDispatcher.RequestData( Language.Translate( 44511 ), requestOptions );
					}
					catch
					{
						success = false;
					}

					if ( success )
					{
						// The tax is matched by description, so the first tax with the chosen
						// description is used.
						specialItem = ItemProvider.CreateOrUpdateReservedItem( db, "9019", Language.Translate( 363 ) /*Transporte*/, decimal.Zero,
							taxList.Find( x => x.Description == requestDict["Taxa"].Value ) );
					}
					else
					{
						throw new Exception( Language.Translate( 44512 ) );
					}
				}

				// Also covers item creation returning null.
				if ( specialItem == null )
				{
					throw new Exception( Language.Translate( 44513 ) );
				}

				DocumentBodyBO bodyBO = new DocumentBodyBO( db );
				// A single unit priced at the fee, e.g. a fee of 2.50 gives one line of 2.50
				// before CalculateBody.
				DocumentBodyBE body = bodyBO.GetDocumentBody( _properties.Board.Id, specialItem, 1, tax, _properties.User.Id );
				body.DocumentGuid = _invoiceDetails.InvoiceHeader.Guid;

				// The line is added before CalculateBody and CalculateHeader so that the header
				// totals include the fee.
				_invoiceDetails.InvoiceDetails.Add( body );
				bodyBO.CalculateBody( body );

				DocumentControllerBO.GetInstance().AddDocumentBody( body, specialItem, null, bodyBO );

				ItemsSelectionWT.GetInstance().ENVIA( db, _properties.Board.Id, _properties.User.Id, false, false,
					IniFile.Terminal, null );

				DocumentHeaderBO headerBo = new DocumentHeaderBO( db );
				headerBo.CalculateHeader( _invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails );
				// PaidAmount grows by the delivery's fee value, not by the computed line total.
				_invoiceDetails.InvoiceHeader.PaidAmount += tax;

			}

			return result;
		}
	}
}
