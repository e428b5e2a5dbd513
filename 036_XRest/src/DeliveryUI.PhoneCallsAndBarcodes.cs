/*
 * Handles several jobs for the delivery dialog: copying kitchen-printer routing between an item
 * and the KitchenPrinter array, finding the catalog item behind a delivery line, building payment
 * rows and posting finished sales to a cashier account, and decoding price- or weight-bearing
 * barcodes. It also reacts to IcBox phone events, always moving widget work onto the GTK main loop
 * through Application.Invoke. The call banner (uscIncomingCall) holds the pending call between the
 * identified, answered and closed events. ActivateKeyboard records the last focused text widget,
 * and OpenKeyboard later reads it to choose an on-screen keyboard.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Gdk;
using Gtk;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.CashierSession;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Operator;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Service;
using RalnoRa.Utils;
using Function = XRest.Function;
using DocumentType = RalnoRa.Entities.DocumentType;
using Label = Gtk.Label;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public partial class DeliveryUI : Dialog, IIcBoxListener
	{
		/// <summary>
		/// Copies the item's twenty printer flags into KitchenPrinter slots 1 to 20; slot 0 is
		/// neither read nor written, so the array needs at least 21 elements.
		/// </summary>
		private void GetKPrinterFrom(ItemBE item)
		{
			KitchenPrinter[1] = item.Printer1;
			KitchenPrinter[2] = item.Printer2;
			KitchenPrinter[3] = item.Printer3;
			KitchenPrinter[4] = item.Printer4;
			KitchenPrinter[5] = item.Printer5;
			KitchenPrinter[6] = item.Printer6;
			KitchenPrinter[7] = item.Printer7;
			KitchenPrinter[8] = item.Printer8;
			KitchenPrinter[9] = item.Printer9;
			KitchenPrinter[10] = item.Printer10;
			KitchenPrinter[11] = item.Printer11;
			KitchenPrinter[12] = item.Printer12;
			KitchenPrinter[13] = item.Printer13;
			KitchenPrinter[14] = item.Printer14;
			KitchenPrinter[15] = item.Printer15;
			KitchenPrinter[16] = item.Printer16;
			KitchenPrinter[17] = item.Printer17;
			KitchenPrinter[18] = item.Printer18;
			KitchenPrinter[19] = item.Printer19;
			KitchenPrinter[20] = item.Printer20;
		}

		/// <summary>
		/// Mirror of GetKPrinterFrom: writes slots 1 to 20 back onto the item's
		/// Printer1..Printer20, so a Get followed by a Set leaves the item's routing unchanged.
		/// </summary>
		private void SetKPrinterFrom(ref ItemBE item)
		{
			item.Printer1 = KitchenPrinter[1];
			item.Printer2 = KitchenPrinter[2];
			item.Printer3 = KitchenPrinter[3];
			item.Printer4 = KitchenPrinter[4];
			item.Printer5 = KitchenPrinter[5];
			item.Printer6 = KitchenPrinter[6];
			item.Printer7 = KitchenPrinter[7];
			item.Printer8 = KitchenPrinter[8];
			item.Printer9 = KitchenPrinter[9];
			item.Printer10 = KitchenPrinter[10];
			item.Printer11 = KitchenPrinter[11];
			item.Printer12 = KitchenPrinter[12];
			item.Printer13 = KitchenPrinter[13];
			item.Printer14 = KitchenPrinter[14];
			item.Printer15 = KitchenPrinter[15];
			item.Printer16 = KitchenPrinter[16];
			item.Printer17 = KitchenPrinter[17];
			item.Printer18 = KitchenPrinter[18];
			item.Printer19 = KitchenPrinter[19];
			item.Printer20 = KitchenPrinter[20];
		}

		/// <summary>
		/// Resolves the catalog item for a delivery line by its Type tag, taking the first match in
		/// listT2Products order. If no branch finds a reference line, it logs and returns an empty
		/// ItemBE rather than null. If a reference line is found but its key is missing from
		/// GlobalListItemBE, List.Find returns null, so callers can still receive null.
		/// </summary>
		private ItemBE GetParentItem(DeliveryItemBE itemDelivery)
		{
			if (itemDelivery.ItemKeyId == "9018")
			{
				// Lines keyed "9018" take the first [F] or [P] line of the same group with any
				// OrderNumber, skipping other "9018" lines.
				var itemReference = listT2Products.FirstOrDefault(l => l.GroupNumber == itemDelivery.GroupNumber &&
																				(l.Type == "[F]" || l.Type == "[P]") &&
																				l.ItemKeyId != "9018");
				if (itemReference != null) return GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemReference.ItemKeyId);
			}
			else if (itemDelivery.Type == "[F]")
			{
				return GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemDelivery.ItemKeyId);
			}
			else if (itemDelivery.Type == "[C]" || itemDelivery.Type == "[O]" || itemDelivery.Type == "[PC]")
			{
				// Only lines ordered before this one count. For example, with [F] at order 1, [P]
				// at order 3 and this [C] at order 4, the result is whichever of the two comes
				// first in the list, not necessarily the nearest.
				var itemReference = listT2Products.FirstOrDefault(l => l.GroupNumber == itemDelivery.GroupNumber &&
																				(l.Type == "[F]" || l.Type == "[P]") &&
																				l.OrderNumber < itemDelivery.OrderNumber &&
																				l.ItemKeyId != "9018");
				if (itemReference != null) return GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemReference.ItemKeyId);
			}
			else if (itemDelivery.Type == "[P]" || itemDelivery.Type == "[PZ]" || itemDelivery.Type == "[PP]" || itemDelivery.Type == "[MP]")
			{
				return GlobalVars.GlobalListItemBE.Find(l => l.KeyId == itemDelivery.ItemKeyId);
			}
			// Reached when no reference line exists or the Type matches none of the tags above.
			Log.Write("DeliveryUI - GetParentItem(*) couldn't find the parent of \"" + itemDelivery.ItemKeyId + "\". Could lead to printing problems.");
			return new ItemBE();
		}

		/// <summary>
		/// Builds one payment row per payment with Price &gt; 0, each stamped with the document's
		/// number, serie and type. Exchange and tip text that cannot be parsed counts as 0.
		/// </summary>
		private List<InvoicePaymentDetailsBE> GetUpdatedInvoicePaymentDetailsAfterFinishOrder(DocumentHeaderBE currentDocumentHeader)
		{
			var invoices = new List<InvoicePaymentDetailsBE>();
			var exchange = StringUtils.StringToDecimalIgnoreErrors(this.entryT5Exchange.Text, 0);
			var tips = StringUtils.StringToDecimalIgnoreErrors(this.labelT5Repique.Text, 0);

			foreach (var deliveryPaymentType in this.listT5Payment.FindAll(l => l.Price > 0))
			{
				// The amount is passed as text formatted with "0.00" in the current culture.
				var invoice = this.CreateInvoice(deliveryPaymentType.Id.ToString(), deliveryPaymentType.Price.ToString("0.00"));
				invoice.InvoiceNumber = currentDocumentHeader.Number;
				invoice.SerieId = currentDocumentHeader.SerieId;
				invoice.DocumentTypeId = currentDocumentHeader.DocumentTypeId;

				// The whole tip goes on the first card row ("CC" or "CD"). Later card rows
				// carry no tip.
				if ((invoice.PaymentMechanism == "CC" || invoice.PaymentMechanism == "CD" ) && tips > 0)
				{
					invoice.TipValue = tips;
					tips = 0;
				}

				invoices.Add(invoice);
				
				// For a cash "NU" row with change due, a negative change row follows it. For
				// example, exchange 5 adds a row of "-5.00" marked IsChange. The exchange value is
				// not reset here, so every "NU" row gets such a row.
				if (invoice.PaymentMechanism == "NU" && exchange > 0)
				{
					var exchangeNegative = exchange * -1;
					var exchangeStr = exchangeNegative.ToString("0.00");
					var invoiceExchange = this.CreateInvoice(deliveryPaymentType.Id.ToString(), exchangeStr);
					invoiceExchange.InvoiceNumber = currentDocumentHeader.Number;
					invoiceExchange.SerieId = currentDocumentHeader.SerieId;
					invoiceExchange.DocumentTypeId = currentDocumentHeader.DocumentTypeId;
					invoiceExchange.IsChange = true;
					invoices.Add(invoiceExchange);
				}
			}

			return invoices;
		}

		/// <summary>
		/// Wraps one sales document and its payment rows into a cashier operation, using session
		/// date and shift from the configuration and the terminal named in IniFile. It saves the
		/// operation through the operator and returns the operator's response unchanged.
		/// </summary>
		private FunctionResponse ReceiveSalesInCashier(
			DocumentHeaderBE documentHeader,
			List<InvoicePaymentDetailsBE> invoicePaymentDetails,
			IBusinessAccountPasswordRequester passwordRequester,
			BusinessAccount selectedCashierAccount)
		{
			var documentType = new DocumentTypeProvider(this._currentDb).Get(documentHeader.DocumentTypeId);
			var xConfig = new XConfigMemoryHelper(this._currentDb).Get(IniFile.ConfigID);
			var paymentTypeProvider = new PaymentTypeProvider(this._currentDb);

			CashierSalesDocumentOperation documentOperation = new CashierSalesDocumentOperation()
			{
				BusinessAccount = selectedCashierAccount,
				User = this.currentUser,
				Terminal = this._terminalProvider.Get(IniFile.Terminal),
				DocumentType = documentType,
				DocumentGuid = documentHeader.Guid,
				DocumentNumber = documentHeader.Number,
				DocumentSerieId = documentHeader.SerieId,
				SaleObservation = documentHeader.Obs,
				ApplicationSessionDate = xConfig.SessionDate,
				Shift = xConfig.Shift,
				EntityKeyId = documentHeader.EntityKeyId,
			};

			// Must run after the initializer because the mapping receives the filled operation.
			documentOperation.SaleDetails = SaleOperationMapping.ToCashierSaleDetails(invoicePaymentDetails, documentOperation);

			var documentOperator = new CashierSalesDocumentOperator(new CashierOpeningRequester(), this._currentDb);
			documentOperator.BusinessAccountPasswordRequester = passwordRequester;
			FunctionResponse response = documentOperator.SaveBusinessAccountFlowOperation(documentOperation);

			return response;
		}

		/// <summary>
		/// Posts each listed sale to the cashier account unless ledgers already exist for its
		/// document. It throws InvalidOperationException up front if any status is neither Finished
		/// nor Canceled, so nothing is posted for a mixed list.
		/// </summary>
		private FunctionResponse ReceivePaidSalesInCashier(List<DeliveryStatusBE> paidDeliveryStatusList, BusinessAccount selectedCashierAccount)
		{
			if (paidDeliveryStatusList.Any(d => d.DeliveryStatus != (int)DeliveryOrderStatus.Finished && d.DeliveryStatus != (int)DeliveryOrderStatus.Canceled))
			{
				throw new InvalidOperationException(string.Format("You can't pass sales with status {0} or {1} here!", DeliveryOrderStatus.Finished, DeliveryOrderStatus.Canceled));
			}

			// The first entry uses the interactive password requester. From index 1 on, the dummy
			// requester replaces it for the rest of the loop, so at most one prompt comes from
			// this method.
			IBusinessAccountPasswordRequester passwordRequest = new BusinessAccountPasswordUIRequester();

			for (int i = 0; i < paidDeliveryStatusList.Count; i++)
			{
				var deliveryHeaderId = paidDeliveryStatusList[i].HeaderGuid;
				var documentHeader = this._documentHeaderProvider.Get(deliveryHeaderId, "DocumentsHeaders");
				// A missing header stops the loop with failure. Entries already handed to the
				// operator are not undone here.
				if (documentHeader == null) return new FunctionResponse(false);

				var ledgers = new BusinessAccountLedgerProvider(this._currentDb).GetAllByDocumentGuid(documentHeader.Guid);

				// Existing ledgers mean the sale was already posted, so it is skipped; calling
				// again with the same list does not post it twice.
				if (ledgers == null || !ledgers.Any())
				{
					var invoicePaymentDetails = new DocumentHeaderBO(this._currentDb)
						.SelectInvoicePaymentDetailsHeaderList(
								documentHeader.Number,
								documentHeader.SerieId,
								documentHeader.DocumentTypeId
						);

					if (i == 1)
						passwordRequest = new DummyBusinessAccountPasswordRequester();

					var response = this.ReceiveSalesInCashier(
							documentHeader,
							invoicePaymentDetails,
							passwordRequest,
							selectedCashierAccount);

					// A null response is treated as success and the loop continues.
					if (response != null && !response.Success)
						return response;
				}
			}

			return new FunctionResponse(true);
		}

		/// <summary>
		/// Exact string comparison against three phone fields, returning the first matching entity
		/// or null. Numbers written with spaces or other formatting will not match.
		/// </summary>
		private Entity FindCustomerByPhoneNumber(string number)
		{
			return GlobalVars.GlobalListEntity.Find(l =>
					l.Phone1 == number ||
					l.MobilePhone1 == number ||
					l.ContactPhone == number
			);
		}

		/// <summary>
		/// Reloads the whole blacklist on every call and silently drops blocked numbers. A call
		/// with no number gets a generic message. Otherwise the message uses the customer name, or
		/// an unknown-caller text, plus the number. The event is kept on the banner so the answer
		/// and close handlers can compare against it.
		/// </summary>
		public void OnIdentifiedCall(IcBoxEvent icBoxEvent)
		{
			Application.Invoke(delegate
			{
				var block = new DeliveryBlacklistProvider(this._currentDb).GetAll()
					.Any(x => x.Phone == icBoxEvent.Number);

				if (block)
					return;

				string message = Language.Translate(45744) + " " + Language.Translate(42591);

				if (!String.IsNullOrEmpty(icBoxEvent.Number))
				{
					Entity entity = FindCustomerByPhoneNumber(icBoxEvent.Number);

					message = (entity != null ? entity.Name : Language.Translate(42589)) + " (" + icBoxEvent.Number + "). " + Language.Translate(42591);
				}

				this.uscIncomingCall.Visible = true;
				this.uscIncomingCall.MessageLabel.Text = message;
				this.uscIncomingCall.IcBoxEvent = icBoxEvent;
			});
		}

		/// <summary>
		/// Starts a new order automatically only when all of these hold: tab 1 is showing, the
		/// config enables OnAnswerStartNewOrder, a call is pending on the banner, and its number
		/// equals the answered number.
		/// </summary>
		public void OnAnsweredCall(IcBoxEvent icBoxEvent)
		{
			Application.Invoke(delegate
			{
				if (this.tabMain.CurrentTab == 1)
					if (IcBoxManager.Config != null && IcBoxManager.Config.OnAnswerStartNewOrder)
						if (this.uscIncomingCall.IcBoxEvent != null)
							if (this.uscIncomingCall.IcBoxEvent.Number == icBoxEvent.Number)
								this.AnswerCallButtonClicked(icBoxEvent);
			});
		}

		/// <summary>
		/// Clears the banner for any disconnect, without checking which number hung up.
		/// </summary>
		public void OnClosedCall(IcBoxEvent icBoxEvent)
		{
			Application.Invoke(delegate
			{
				this.uscIncomingCall.Visible = false;
				this.uscIncomingCall.MessageLabel.Text = "";
				this.uscIncomingCall.IcBoxEvent = null;
			});

		}

		public void OnDialBufferCall(IcBoxEvent icBoxEvent)
		{
		}

		/// <summary>
		/// The flag is set before NewOrder so it is already in effect while NewOrder runs. The
		/// phone entry is filled before FindUsersByFone because the lookup reads the entry's text,
		/// and validation runs after the lookup has filled the client tab.
		/// </summary>
		public void AnswerCallButtonClicked(IcBoxEvent icBoxEvent)
		{
			dontShowQuestionNewOrder = true;

			NewOrder();
			this.uscClient.entryT1Phone.Text = icBoxEvent.Number;
			this.uscIncomingCall.MessageLabel.Text = "";
			this.uscIncomingCall.IcBoxEvent = null;
			this.uscIncomingCall.Visible = false;

			DeliveryTabClientHelper.Get()
				.FindUsersByFone(this.uscClient.entryT1Phone.Text, uscClient, true);
			DeliveryTabClientHelper.Get().ValidateTabClient(this.uscClient);
		}

		/// <summary>
		/// Subscribes this listener to incoming, answered and disconnected events only.
		/// </summary>
		IcBoxConnectionInfo IIcBoxListener.Flags
		{
			get { return IcBoxConnectionInfo.Incoming | IcBoxConnectionInfo.Answered | IcBoxConnectionInfo.Disconnected; }
		}

		/// <summary>
		/// Hides the banner, then registers with IcBoxManager only if IcBox is active and
		/// reachable; otherwise it shows a warning. A call identified before registration is
		/// replayed once, and the stored event is then cleared so a later init does not show it
		/// again.
		/// </summary>
		private void InitIcBoxManager()
		{
			if (this.uscIncomingCall != null)
			{
				uscIncomingCall.Visible = false;
			}

			if (IcBoxManager.Config != null && IcBoxManager.Config.Active)
			{
				if (!IcBoxManager.CheckConnection())
				{
					MessageDG.ShowExclamation(this, "IcBox" + Language.Translate(42592),
						Language.Translate(42596, "IcBox"));
				}
				else
				{
					IcBoxManager.RegisterListener(this, typeof(DeliveryUI));
					if (IcBoxManager.HasIdentifiedCall && IcBoxManager.LastEvent != null)
					{
						OnIdentifiedCall(IcBoxManager.LastEvent);
						IcBoxManager.LastEvent = null;
						IcBoxManager.HasIdentifiedCall = false;
					}
				}
			}
		}

		/// <summary>
		/// Tries three configured layouts in a fixed order: type 1 (price in code), type 2 (weight
		/// in code) and type 3 (total in code). The first barcode record whose prefix matches wins.
		/// Codes shorter than 12 characters, empty codes and unmatched codes return null with the
		/// out values left at unitary/0/0.
		/// </summary>
		public ItemBE GetItemFromValuedBarcodeType(string barcode, out BarcodeTypeEnum barcodeType, out decimal barcodeValue, out decimal barcodeQuantity)
		{
			barcodeType = BarcodeTypeEnum.BarcodeTypeUnitary;
			barcodeValue = 0;
			barcodeQuantity = 0;

			if (String.IsNullOrEmpty(barcode))
				return null;

			string tmp = barcode;
			string valueStr = String.Empty;

			decimal value = 0;

			ItemBarcodeBE tempBarcode = null;

			if (tmp.Length >= 12)
			{
				// Stored codes are uppercased and padded with seven spaces before cutting the
				// prefix, so a stored code up to seven characters shorter than VBarcodeChars can
				// still match. The scanned code is not uppercased.
				tempBarcode = GlobalVars.GlobalListItemBarcodeBE.FirstOrDefault(o => (((o.Barcode.ToUpper() + "       ").Substring(0, IniFile.VBarcodeChars)) == tmp.Substring(0, IniFile.VBarcodeChars)) && o.BarcodeType == 1);

				if (tempBarcode != null)
				{
					// The scanned code must be at least VBarcodeChars + ValueChars long, or
					// Substring throws ArgumentOutOfRangeException.
					valueStr = tmp.Substring(IniFile.VBarcodeChars, IniFile.ValueChars);

					// The loop runs while the length is at most ValueChars, so it appends exactly
					// one "0". For example, "00150" becomes "001500"; with VDecimalPosition 3 the
					// next step gives "001.500", which is 1.5.
					for (; valueStr.Length - IniFile.ValueChars <= 0; valueStr += "0") ;

					valueStr = valueStr.Substring(0, IniFile.VDecimalPosition) + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator +
										 valueStr.Substring(IniFile.VDecimalPosition);

					// A non-zero happy-hour price replaces the decoded price. If parsing fails,
					// the type stays unitary and the value stays 0, but the item is still
					// returned.
					if (StringUtils.TryGetDecimal(valueStr, out value))
					{
						barcodeValue = value;

						decimal barcodeHappyValue = Function.VerifyPriceHappyHour(tempBarcode.ItemKeyId, this._currentDb);

						if (barcodeHappyValue != 0.00M)
						{
							barcodeValue = barcodeHappyValue;
						}

						barcodeType = BarcodeTypeEnum.BarcodeTypeUnitaryValued;
					}

					barcodeQuantity = tempBarcode.Quantity;
					return GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == tempBarcode.ItemKeyId);
				}

				tempBarcode = GlobalVars.GlobalListItemBarcodeBE.FirstOrDefault(o => (((o.Barcode.ToUpper() + "       ").Substring(0, IniFile.WBarcodeChars)) == tmp.Substring(0, IniFile.WBarcodeChars)) && o.BarcodeType == 2);

				// Weight layout: the decoded number becomes the quantity and the price comes from
				// the barcode record. The type is set to weight even when parsing fails, leaving
				// the quantity at 0.
				if (tempBarcode != null)
				{
					valueStr = tmp.Substring(IniFile.WBarcodeChars, IniFile.WeightChars);

					for (; valueStr.Length - IniFile.WeightChars <= 0; valueStr += "0") ;

					valueStr = valueStr.Substring(0, IniFile.WDecimalPosition) + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator +
										 valueStr.Substring(IniFile.WDecimalPosition);

					if (StringUtils.TryGetDecimal(valueStr, out value))
					{
						barcodeQuantity = value;
					}

					barcodeValue = tempBarcode.RetailPrice;


					decimal barcodeHappyValue = Function.VerifyPriceHappyHour(tempBarcode.ItemKeyId, this._currentDb);

					if (barcodeHappyValue != 0.00M)
					{
						barcodeValue = barcodeHappyValue;
					}

					barcodeType = BarcodeTypeEnum.BarcodeTypeWeight;
					return GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == tempBarcode.ItemKeyId);
				}

				tempBarcode = GlobalVars.GlobalListItemBarcodeBE.FirstOrDefault(o => (((o.Barcode.ToUpper() + "       ").Substring(0, IniFile.TVBarcodeChars)) == tmp.Substring(0, IniFile.TVBarcodeChars)) && o.BarcodeType == 3);

				// Total-value layout: the decoded number is the line total. Unlike the other two
				// layouts, a parse failure here falls through to return null.
				if (tempBarcode != null)
				{
					valueStr = tmp.Substring(IniFile.TVBarcodeChars, IniFile.TValueChars);

					for (; valueStr.Length - IniFile.TValueChars <= 0; valueStr += "0") ;

					valueStr = valueStr.Substring(0, IniFile.TVDecimalPosition) + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator +
										 valueStr.Substring(IniFile.TVDecimalPosition);


					if (StringUtils.TryGetDecimal(valueStr, out value))
					{
						barcodeValue = tempBarcode.RetailPrice;


						decimal barcodeHappyValue = Function.VerifyPriceHappyHour(tempBarcode.ItemKeyId, this._currentDb);

						if (barcodeHappyValue != 0.00M)
						{
							barcodeValue = barcodeHappyValue;
						}

						// With no record or happy-hour price, the item's price for
						// GlobalPriceRange (2 to 5) is used; any other range uses RetailPrice1.
						if (barcodeValue == 0)
						{
							ItemBE item = null;

							if (GlobalVars.GlobalDictionaryItems.ContainsKey(tempBarcode.ItemKeyId.ToUpper()))
							{
								item = GlobalVars.GlobalDictionaryItems[tempBarcode.ItemKeyId.ToUpper()];
							}

							if (item != null)
							{
								switch (GlobalVars.GlobalPriceRange)
								{
									case 2:
										barcodeValue = item.RetailPrice2;
										break;
									case 3:
										barcodeValue = item.RetailPrice3;
										break;
									case 4:
										barcodeValue = item.RetailPrice4;
										break;
									case 5:
										barcodeValue = item.RetailPrice5;
										break;
									default:
										barcodeValue = item.RetailPrice1;
										break;
								}
							}
						}

						if (barcodeValue > 0)
						{
							// Quantity is the total divided by the unit price, rounded to 3
							// places. For example, 4.50 / 3.00 gives 1.500. A unit price of 0
							// leaves the quantity at 0.
							barcodeQuantity = Math.Round(value / barcodeValue, 3);
						}

						barcodeType = BarcodeTypeEnum.BarcodeTypeWeightValued;
						return GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == tempBarcode.ItemKeyId);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Picks the price by the current customer's PriceLine; values outside 2 to 5 fall back to
		/// RetailPrice1. The barcode path above uses GlobalPriceRange instead.
		/// </summary>
		private decimal GetRetailPrice(ItemBE item)
		{
			decimal Price;
			switch (DeliveryHelper.Get().CurrentCustomer.PriceLine)
			{
				case 2:
					Price = item.RetailPrice2;
					break;
				case 3:
					Price = item.RetailPrice3;
					break;
				case 4:
					Price = item.RetailPrice4;
					break;
				case 5:
					Price = item.RetailPrice5;
					break;
				default:
					Price = item.RetailPrice1;
					break;
			}
			return Price;
		}

		/// <summary>
		/// Focus-in handler that records the focused widget for OpenKeyboard. Types are compared
		/// exactly, so subclasses other than those listed are not recorded.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			if (sender.GetType() == typeof(Entry) || sender.GetType() == typeof(EntryXD))
			{
				if ((sender as Entry).IsFocus)
				{
					this.currentFocusedObject = sender;
				}
			}
			if (sender.GetType() == typeof(TextView))
			{
				if ((sender as TextView).IsFocus)
				{
					this.currentFocusedObject = sender;
				}
			}
			if (sender.GetType() == typeof(FormatedEntryWT))
			{
				if ((sender as FormatedEntryWT).IsFocus)
				{
					this.currentFocusedObject = sender;
				}
			}
		}

		/// <summary>
		/// Does nothing if no widget has been focused yet. An entry named "XDctrNumbersEntry" gets
		/// the numeric pad and its result converted with Convert.ToInt32; other entries get the
		/// full keyboard bound by ref, and a TextView gets a modal one.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (this.currentFocusedObject != null)
			{
				if (this.currentFocusedObject.GetType() == typeof(Entry) || this.currentFocusedObject.GetType() == typeof(EntryXD))
				{
					Entry entryFocused = (this.currentFocusedObject as Entry);

					if (entryFocused.Name.ToString().Equals("XDctrNumbersEntry"))
					{
						XDctrNumericKeyboardWT keyboardNumeric = new XDctrNumericKeyboardWT(this, "", false, "");
						Int32 returnApple = Convert.ToInt32(keyboardNumeric.Run());
						entryFocused.Text = returnApple.ToString();
					}
					else
					{
						Entry tmpTextView = (this.currentFocusedObject as Entry);
						new KeyboardWT(this, ref tmpTextView, false, true);
						this.ShowAll();
					}
				}
				else if (this.currentFocusedObject.GetType() == typeof(TextView))
				{
					TextView tmpTextView = (this.currentFocusedObject as TextView);
					KeyboardWT keyWT = new KeyboardWT(this, ref tmpTextView, false, true);
					keyWT.Modal = true;
				}
			}
		}

		public static int buttonWidth = 160;

		private sealed partial class DeliveryOrdersGridSettings : IConfig
		{
			/// <summary>
			/// The readonly fields are fixed once assigned, while the two column lists below can be
			/// replaced as a whole.
			/// </summary>
			private readonly XDctrGridView.settings _gridSettings;
			private readonly List<XDctrGridViewColumn.Settings> _gridDefaultViewColumns;
			private readonly ConfigProvider _configProvider;

			private List<XDctrGridViewColumn.Settings> _gridViewColumns;
			private List<XDctrGridViewColumn.Settings> _gridPrintColumns;
		}
	}
}
