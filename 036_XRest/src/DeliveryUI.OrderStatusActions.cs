/*
 * Runs the order-status actions of the delivery dialog: cancelling, marking ready or delivered,
 * finishing one or all orders, printing subtotals, enabling buttons per status, applying an order
 * discount to its table lines, and building the finalization tab. Button handlers act on every
 * selected order when multi-selection is on, or on the single selected order otherwise, and then
 * reload the status grid. Each action first checks the order's stored DeliveryStatus, then asks
 * DeliveryExtenderManager to update the external platform for orders that have external ids, and
 * only then writes the new status through a delivery provider.
 */
using Gdk;
using Gtk;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business;
using Widget = Gtk.Widget;

namespace XRest
{
	public partial class DeliveryUI : Dialog, IIcBoxListener, IDisposable
	{


















		/// <summary>
		/// Returns true only when every remaining order was cancelled; a false return can still
		/// leave earlier orders in the loop already cancelled and saved. The caller's list is
		/// changed in place.
		/// </summary>
		private bool CancelOrders(List<DeliveryStatusBE> orders)
		{
			if (orders == null || orders.Count == 0)
			{
				return false;
			}
			// Walks backwards so RemoveAt does not shift the indexes still to be checked; orders
			// that are already cancelled, fully delivered or finished are dropped.
			for (int num = orders.Count - 1; num >= 0; num--)
			{
				if (orders[num].DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.Canceled) || orders[num].DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.FullDelivered) || orders[num].DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.Finished))
				{
					orders.RemoveAt(num);
				}
			}
			if (orders.Count == 0)
			{
				MessageDG.ShowExclamation(this, Language.Translate(13515), Language.Translate(40783));
				return false;
			}
			// One order gives a message naming its id; several give one message with the ids
			// joined by commas, e.g. "101,102".
			string text = ((orders.Count != 1) ? Language.Translate(40681, new string[1] { string.Join(",", Enumerable.Select(orders, (DeliveryStatusBE x) => x.OrderId)) }) : Language.Translate(20295, new string[1] { orders[0].OrderId }));
			// Appends the extra warning at most once, as soon as any order in transit or fully
			// delivered is found.
			for (int num2 = orders.Count - 1; num2 >= 0; num2--)
			{
				if (orders[num2].DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.OnTransit) || orders[num2].DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.FullDelivered))
				{
					string text2 = text;
					text = text2 + "\n\n" + Language.Translate(47202);
					break;
				}
			}
			if (MessageDG.ShowQuestionYesNo(this, Language.Translate(13515), text) == MessageDG.MessageResponse.Yes)
			{
				CancellationTokenSource cancellationTokenSource = MessageDispatcher.ShowWaitingDialog(Language.Translate(47203), true);
				FunctionResponse functionResponse = null;
				try
				{
					// A cloned database is shared by every provider below, so all cancellation
					// writes for this batch go through the same connection object.
					DbUniversal dbUniversal = Db.CurrentDatabase.Clone();
					DeliveryItemProvider deliveryItemProvider = new DeliveryItemProvider(dbUniversal);
					DocumentBodyBO documentBodyBO = new DocumentBodyBO(dbUniversal);
					DocumentHeaderProvider documentHeaderProvider = new DocumentHeaderProvider(dbUniversal);
					SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(dbUniversal);
					DeliveryProvider deliveryProvider = new DeliveryProvider(dbUniversal);
					foreach (DeliveryStatusBE order in orders)
					{
						// Orders with both external ids must be cancelled on the external platform
						// first; a missing reason or a refused request stops the whole loop with
						// false.
						if (!string.IsNullOrEmpty(order.ExternalOrderDisplayId) && !string.IsNullOrEmpty(order.ExternalOrderCorrelationId))
						{
							Reason reasonCancellation = DeliveryExtenderManager.GetReasonCancellation(order.ExtenderType, order);
							if (reasonCancellation == null)
							{
								return false;
							}
							if (!DeliveryExtenderManager.RequestCancellation(order.ExtenderType, order.ExternalOrderCorrelationId, reasonCancellation))
							{
								MessageDG.ShowError(this, order.Type, Language.Translate(42580) + " \"" + order.ExternalOrderDisplayId + "\".");
								return false;
							}
						}
						// Orders still being prepared get their items flagged for cancellation,
						// and SendOrderToCancel then writes the reversal lines.
						if (order.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.Received) || order.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.Change))
						{
							// The extra Status condition keeps items that are already cancelled
							// from being flagged again.
							deliveryItemProvider.UpdateStatus("P_CANCELAR", "WHERE DeliveryStatusId = " + order.Id + " AND Status <> 'P_CANCELADO'");
							List<DeliveryItemBE> all = deliveryItemProvider.GetAll("", "WHERE DeliveryStatusId = " + order.Id);
							SendOrderToCancel(documentBodyBO, all, order);
						}
						else if (order.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.OnTransit) || order.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.FullDelivered))
						{
							// Orders already sent out get a kitchen print and have their sales
							// document voided; if the void fails, the grid is reloaded and the
							// loop stops.
							XCPrintSystem.PrintKitchenOrder(salesDocumentProvider.GetAllDocumentBodyOf(order.DocType, order.DocSerie, order.DocNumber, "DocumentsBodys"), true, dbUniversal);
							DocumentHeaderBE documentHeaderBE = documentHeaderProvider.Get(order.HeaderGuid, "documentsheaders");
							// functionResponse keeps only the latest void result, which the
							// finally block reads for the success message.
							functionResponse = new SalesDocumentVoider(_currentDb).VoidDeliveryDocument(documentHeaderBE);
							if (!functionResponse.Success)
							{
								MessageDispatcher.Show(functionResponse.GetErrorMessage(), Language.Translate(2083), MessageButton.OK, MessageImage.Warning);
								LoadDeliveryStatusGrid();
								return false;
							}
							deliveryItemProvider.UpdateStatus("P_CANCELADO", "WHERE DeliveryStatusId = " + order.Id);
						}
						else
						{
							deliveryItemProvider.UpdateStatus("P_CANCELADO", "WHERE DeliveryStatusId = " + order.Id);
						}
						// The order is removed from the in-memory list and added back after its
						// status changes.
						listDeliveryStatusMM.Remove(order);
						order.DeliveryStatus = Convert.ToInt32(DeliveryOrderStatus.Canceled);
						order.IsSelectedDH = false;
						deliveryProvider.Update(order);
						// Clears the temporary table rows of the order's board so the board no
						// longer holds open lines.
						dbUniversal.ExecuteCommand("DELETE FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = " + order.BoardNumber + ";");
						listDeliveryStatusMM.Add(order);
					}
					return true;
				}
				catch (Exception ex)
				{
					MessageDG.ShowError(this, "", ex.Message);
					Log.Write(ex);
					LoadDeliveryStatusGrid();
					return false;
				}
				finally
				{
					// The finally block also runs after early returns inside the try, so the
					// waiting dialog is always closed once it has been opened.
					if (functionResponse != null && functionResponse.Success && GlobalVars.GlobalIsBrazil)
					{
						MessageDG.ShowInfo(this, "Cancelamento", "Nota(s) cancelada(s) com sucesso!");
					}
					cancellationTokenSource?.Cancel();
				}
			}
			return false;
		}

		/// <summary>
		/// Reloads the grid only if at least one order was actually marked ready.
		/// </summary>
		private void OnButtonT4MarkAsReadyClicked(XDctrButtonWT button)
		{
			bool flag = false;
			if (uscOrdersMultiSelection)
			{
				foreach (DeliveryStatusBE selectedItem in uscOrders.SelectedItems)
				{
					if (MarkAsReadyOrder(selectedItem))
					{
						flag = true;
					}
				}
			}
			else if (MarkAsReadyOrder(uscOrders.SelectedItem))
			{
				flag = true;
			}
			if (flag)
			{
				uscOrders.MultiSelectionSelectAllItems(all: false);
				LoadDeliveryStatusGrid();
			}
		}

		/// <summary>
		/// Only received or changed orders can become KitchenChecked; any other status returns
		/// false and saves nothing.
		/// </summary>
		private bool MarkAsReadyOrder(DeliveryStatusBE item)
		{
			if (item.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.Received) || item.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.Change))
			{
				// For an external order a failed ready notification is logged and shown, and the
				// local status is left unchanged.
				if (!string.IsNullOrEmpty(item.ExternalOrderDisplayId) && !string.IsNullOrEmpty(item.ExternalOrderCorrelationId) && !DeliveryExtenderManager.ReadyToDeliver(item.ExtenderType, item.ExternalOrderCorrelationId))
				{
					Log.Write(item.Type + ": Fail to update order status to READYTODELIVER fail - ExternalOrderId \"" + item.ExternalOrderDisplayId + "\"");
					MessageDG.ShowError(this, item.Type, Language.Translate(42581, new string[1] { item.ExternalOrderDisplayId }));
					return false;
				}
				item.DeliveryStatus = Convert.ToInt32(DeliveryOrderStatus.KitchenChecked);
				item.IsSelectedDH = false;
				_deliveryProvider.Update(item);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unlike the ready action, the single-selection path assigns the result directly.
		/// </summary>
		private void OnButtonT4MarkAsDeliveredClicked(XDctrButtonWT button)
		{
			bool flag = false;
			if (uscOrdersMultiSelection)
			{
				foreach (DeliveryStatusBE selectedItem in uscOrders.SelectedItems)
				{
					if (MarkAsDeliveredOrder(selectedItem))
					{
						flag = true;
					}
				}
			}
			else
			{
				flag = MarkAsDeliveredOrder(uscOrders.SelectedItem);
			}
			if (flag)
			{
				// Delivery-man-only users get a grid filtered to themselves, and their selection
				// is not cleared.
				if (currentUser.IsDeliveryManOnly())
				{
					LoadDeliveryStatusGrid(currentUser);
				}
				else
				{
					uscOrders.MultiSelectionSelectAllItems(all: false);
					LoadDeliveryStatusGrid();
				}
			}
		}

		/// <summary>
		/// Only orders in transit can be marked fully delivered; a refused external confirmation
		/// leaves the order unchanged.
		/// </summary>
		private bool MarkAsDeliveredOrder(DeliveryStatusBE item)
		{
			if (item.DeliveryStatus == Convert.ToInt32(DeliveryOrderStatus.OnTransit))
			{
				if (CanExternalOrderBeFinalized(item) && !DeliveryExtenderManager.DeliveryConfirmed(item.ExtenderType, item.ExternalOrderCorrelationId))
				{
					return false;
				}
				item.DeliveryStatus = Convert.ToInt32(DeliveryOrderStatus.FullDelivered);
				item.CloseDate = DateTimeDelivery;
				// DeliveryTime is the elapsed minutes from DeliveryDate to CloseDate, rounded half
				// to even: 12.5 minutes gives 12 and 13.5 gives 14.
				item.DeliveryTime = Convert.ToInt32(Math.Round(item.CloseDate.Subtract(item.DeliveryDate).TotalMinutes, MidpointRounding.ToEven));
				item.IsSelectedDH = false;
				_deliveryProvider.Update(item);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Needs both the finalize action permission and the employee permission; offline use also
		/// needs a default offline account.
		/// </summary>
		private void OnButton4FinishClicked(XDctrButtonWT button)
		{
			if (!currentUser.CheckActionPermission("xdpos_operations_delivery_finalize") || !Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.OneTimeDiscount))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(57));
			}
			else if (GlobalVars.IsOffline && _offlineDefaultAccount == null)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(63), Language.Translate(46293) + ".");
			}
			else if (uscOrdersMultiSelection)
			{
				// In multi-selection the loop stops at the first order that FinishOrder accepts,
				// so at most one order is finished or opened per click.
				foreach (DeliveryStatusBE selectedItem in uscOrders.SelectedItems)
				{
					if (FinishOrder(selectedItem))
					{
						break;
					}
				}
			}
			else
			{
				FinishOrder(uscOrders.SelectedItem);
			}
		}

		/// <summary>
		/// Orders that already have a document number are finished directly; the others open the
		/// finalization tab with their data loaded.
		/// </summary>
		private bool FinishOrder(DeliveryStatusBE statusBE)
		{
			if (CanFinishOrder(statusBE))
			{
				if (statusBE.DocNumber > 0)
				{
					return FinishOrderForPrepaidBillingTransaction(statusBE);
				}
				ChangeTab(4);
				LoadDataT5(statusBE);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Compares the raw stored status number against a fixed set of accepted values.
		/// </summary>
		private bool CanFinishOrder(DeliveryStatusBE statusBE)
		{
			return statusBE.DeliveryStatus switch
			{
				4 => true, 
				3 => true, 
				7 => true, 
				2 => true, 
				1 => true, 
				_ => false, 
			};
		}

		/// <summary>
		/// When IsDelivery is not 1, the board's temporary lines are deleted and the board is
		/// closed before anything else happens.
		/// </summary>
		private bool FinishOrderForPrepaidBillingTransaction(DeliveryStatusBE statusBE)
		{
			if (statusBE.IsDelivery != 1)
			{
				DocumentBodyBO documentBodyBO = new DocumentBodyBO(_currentDb);
				documentBodyBO.DeleteAllTableDocuments("TmpDocumentsBodys" + IniFile.Terminal, statusBE.BoardNumber);
				documentBodyBO.DeleteAllTableDocuments("TmpDocumentsTables", statusBE.BoardNumber);
				new TableManager(_currentDb).CloseBoard(statusBE.BoardNumber);
			}
			if (!currentUser.CheckActionPermission("xdpos_operations_delivery_finalize"))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(57));
				return false;
			}
			// The result of the external confirmation is not checked here, so the order is
			// finished locally either way.
			if (CanExternalOrderBeFinalized(statusBE))
			{
				DeliveryExtenderManager.DeliveryConfirmed(statusBE.ExtenderType, statusBE.ExternalOrderCorrelationId);
			}
			statusBE.DeliveryStatus = Convert.ToInt32(DeliveryOrderStatus.Finished);
			statusBE.CloseDate = DateTimeDelivery;
			_deliveryProvider.Update(statusBE);
			LoadDeliveryStatusGrid();
			MessageDG.ShowSuccess(this, Language.Translate(67), Language.Translate(20300));
			return true;
		}

		/// <summary>
		/// Settles every order in transit or fully delivered into the chosen cashier account in one
		/// pass.
		/// </summary>
		private void OnButton4FinishAllClicked(XDctrButtonWT button)
		{
			if (!currentUser.CheckActionPermission("xdpos_operations_delivery_finalizeall") || !Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.OneTimeDiscount))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(57));
				return;
			}
			if (_offlineDefaultAccount == null && GlobalVars.IsOffline)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(63), Language.Translate(46293) + ".");
				return;
			}
			// Offline the only choice is the default offline account; online it is the list of
			// online cashier accounts, and the first one is preselected.
			List<BusinessAccount> source = (GlobalVars.IsOffline ? new List<BusinessAccount> { _offlineDefaultAccount } : _onlineCashierAccounts);
			BusinessAccount businessAccount = source.FirstOrDefault();
			RequestItemOptions cashierSelection = new RequestItemOptions(Language.Translate(46204) + ":", businessAccount?.Id, source, "Name", "Id")
			{
				CaptionPosition = LabelPosition.Left
			};
			ManageCashierRequestOption(cashierSelection);
			if (MessageDG.ShowQuestionYesNo(this, Language.Translate(20457), Language.Translate(20458)) != MessageDG.MessageResponse.Yes || !MessageDispatcher.RequestData(Language.Translate(46205), ViewUtils.scale(400), 0, cashierSelection))
			{
				return;
			}
			// A missing cashier or an id below 1 stops the action before anything is written.
			if (cashierSelection.Value == null || (int)(cashierSelection.Value) < 1)
			{
				MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46330));
				return;
			}
			List<DeliveryStatusBE> all = _deliveryProvider.GetAll(DeliveryOrderStatus.OnTransit);
			List<DeliveryStatusBE> all2 = _deliveryProvider.GetAll(DeliveryOrderStatus.FullDelivered);
			List<DeliveryStatusBE> list2 = new List<DeliveryStatusBE>(all.Count + all2.Count);
			list2.AddRange(all);
			list2.AddRange(all2);
			List<DeliveryStatusBE> deliveryStatuses = list2;
			// Orders are received in the cashier before their table lines are reversed; a failed
			// response stops the action with its error message or a generic text.
			FunctionResponse functionResponse = ReceivePaidSalesInCashier(deliveryStatuses, GetCashierAccountById((int)(cashierSelection.Value)));
			if (functionResponse != null && !functionResponse.Success)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, functionResponse.GetErrorMessage() ?? Language.Translate(10161));
				return;
			}
			SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(_currentDb);
			// Only orders with a board number above zero have temporary table lines to reverse.
			foreach (int item in from p in deliveryStatuses
				where p.BoardNumber > 0
				select p.BoardNumber)
			{
				List<DocumentBodyBE> allTableDocuments = salesDocumentProvider.GetAllTableDocuments("tmpdocumentstables", item);
				if (allTableDocuments == null)
				{
					continue;
				}
				foreach (DocumentBodyBE item2 in allTableDocuments)
				{
					// Each line is negated, e.g. quantity 2 becomes -2, recalculated, removed from
					// the temporary table and stored in the deleted-bodies table.
					item2.Quantity *= -1m;
					item2.Deleted = true;
					item2.ReasonsCancellation = 0;
					item2.Observation = "Cancelado Delivery";
					item2.Terminal = IniFile.Terminal;
					item2.DeletedDate = DateTime.Now;
					item2.CloseUserId = GlobalVars.GlobalEmployeeNumber;
					item2.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
					DocumentBodyBO.GetInstance().CalculateBody(item2, bOverride: true);
					salesDocumentProvider.DocumentBodyDelete(item2, "tmpdocumentstables");
					salesDocumentProvider.DocumentBodyInsert(item2, "documentsbodysdeleted");
				}
			}
			deliveryStatuses.Where(CanExternalOrderBeFinalized).ToList().ForEach(delegate(DeliveryStatusBE deliveryStatus)
			{
				DeliveryExtenderManager.DeliveryConfirmed(deliveryStatus.ExtenderType, deliveryStatus.ExternalOrderCorrelationId);
			});
			// Updates all matching rows in the table by raw status numbers, not just the orders
			// loaded above.
			_currentDb.ExecuteCommand("UPDATE deliverystatus SET DeliveryStatus = " + 5 + " WHERE DeliveryStatus = " + 3 + " OR DeliveryStatus = " + 4 + ";");
			uscOrders.MultiSelectionSelectAllItems(all: false);
			LoadDeliveryStatusGrid();
		}

		/// <summary>
		/// An external order qualifies only if it has a display id and its raw status is not 4.
		/// </summary>
		private bool CanExternalOrderBeFinalized(DeliveryStatusBE deliveryStatus)
		{
			return !string.IsNullOrEmpty(deliveryStatus.ExternalOrderDisplayId) && deliveryStatus?.DeliveryStatus != 4;
		}

		/// <summary>
		/// When a default cashier account exists, the choice is locked; offline accounts are locked
		/// without changing the preselected value.
		/// </summary>
		private void ManageCashierRequestOption(RequestItemOptions cashierSelection)
		{
			DefaultBusinessAccountConfig settingsConfig = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
			{
				User = currentUser,
				Terminal = _terminalProvider.Get(IniFile.Terminal)
			};
			BusinessAccount defaultCashierAccount = new DefaultBusinessAccountGetter(new BusinessAccountProvider(_currentDb)).GetDefaultBusinessAccount(settingsConfig);
			if (defaultCashierAccount != null && defaultCashierAccount.Offline)
			{
				cashierSelection.AllowEdit = false;
			}
			else if (defaultCashierAccount != null)
			{
				// First throws InvalidOperationException if the default account is not in the
				// online cashier list.
				cashierSelection.Value = _onlineCashierAccounts.First((BusinessAccount x) => x.Id == defaultCashierAccount.Id).Id;
				cashierSelection.AllowEdit = false;
			}
		}

		private void OnButtonT4SubtotalClicked(XDctrButtonWT button)
		{
			if (uscOrdersMultiSelection)
			{
				foreach (DeliveryStatusBE selectedItem in uscOrders.SelectedItems)
				{
					PrintScontaOrder(selectedItem, null, verify: false);
				}
			}
			else
			{
				PrintScontaOrder(uscOrders.SelectedItem, null, verify: false);
			}
		}

		/// <summary>
		/// Only sets Sensitive to true and never clears it; KitchenChecked enables Send only when
		/// isDelivery is 1.
		/// </summary>
		private void EnableActionButtons(DeliveryOrderStatus enumStatus, int isDelivery)
		{
			switch (enumStatus)
			{
			case DeliveryOrderStatus.New:
				((Widget)btnT4Cancel).Sensitive = true;
				((Widget)btnT4Print).Sensitive = true;
				break;
			case DeliveryOrderStatus.Received:
				((Widget)btnT4MarkAsReady).Sensitive = true;
				((Widget)btnT4Send).Sensitive = true;
				((Widget)btnT4Edit).Sensitive = true;
				((Widget)btnT4Cancel).Sensitive = true;
				((Widget)btnT4Print).Sensitive = true;
				((Widget)btnT4Finish).Sensitive = true;
				break;
			case DeliveryOrderStatus.KitchenChecked:
				((Widget)btnT4Edit).Sensitive = true;
				((Widget)btnT4Cancel).Sensitive = true;
				((Widget)btnT4Print).Sensitive = true;
				((Widget)btnT4Send).Sensitive = isDelivery == 1;
				((Widget)btnT4Finish).Sensitive = true;
				break;
			case DeliveryOrderStatus.OnTransit:
				((Widget)btnT4Send).Sensitive = true;
				((Widget)btnT4MarkAsDelivered).Sensitive = true;
				((Widget)btnT4Cancel).Sensitive = true;
				((Widget)btnT4Finish).Sensitive = true;
				break;
			case DeliveryOrderStatus.FullDelivered:
				((Widget)btnT4Finish).Sensitive = true;
				break;
			case DeliveryOrderStatus.Change:
				((Widget)btnT4Edit).Sensitive = true;
				((Widget)btnT4Cancel).Sensitive = true;
				((Widget)btnT4Finish).Sensitive = true;
				((Widget)btnT4Print).Sensitive = true;
				((Widget)btnT4MarkAsReady).Sensitive = true;
				break;
			}
		}

		/// <summary>
		/// Writes the delivery employee onto the board and spreads the order discount over its
		/// temporary table lines; errors are only logged.
		/// </summary>
		private void UpdateDataBase(DeliveryStatusBE deliveryEntity)
		{
			try
			{
				SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(_currentDb);
				DocumentBodyBO documentBodyBO = new DocumentBodyBO(_currentDb);
				documentBodyBO.UpdateTableDeliveryEmployee(deliveryEntity.DeliveryEmployeeId, deliveryEntity.BoardNumber);
				decimal num = default(decimal);
				if (deliveryEntity.DiscountValue > 0m)
				{
					// The discount becomes a percentage of the subtotal rounded to 6 decimals,
					// e.g. 5 off a 40 subtotal gives 12.5. A zero subtotal with a positive
					// discount throws and ends in the catch.
					num = Math.Round(deliveryEntity.DiscountValue * 100m / deliveryEntity.SubtotalValue, 6, MidpointRounding.AwayFromZero);
				}
				if (num > 0m)
				{
					// Each line gets the same percentage and is recalculated before being saved
					// back.
					List<DocumentBodyBE> allTableDocuments = salesDocumentProvider.GetAllTableDocuments("tmpdocumentstables", deliveryEntity.BoardNumber);
					for (int i = 0; i < allTableDocuments.Count; i++)
					{
						allTableDocuments[i].DiscountValue = num;
						documentBodyBO.CalculateBody(allTableDocuments[i], bOverride: true);
						salesDocumentProvider.DocumentBodyUpdate(allTableDocuments[i], "tmpdocumentstables");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex.Message);
			}
		}

		/// <summary>
		/// Marks flagged items as cancelled and writes a negated copy of each matching table line
		/// into the terminal's temporary bodies table.
		/// </summary>
		private void SendOrderToCancel(DocumentBodyBO documentBodyBO, List<DeliveryItemBE> listItemsBE, DeliveryStatusBE statusBE)
		{
			SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(documentBodyBO.CurrentDb);
			DeliveryItemProvider deliveryItemProvider = new DeliveryItemProvider(documentBodyBO.CurrentDb);
			DeliveryPrintBE deliveryPrint = DeliveryPrintBE.FromDeliveryStatus(statusBE);
			List<DeliveryItemBE> list = listItemsBE.FindAll((DeliveryItemBE l) => l.Status == "P_CANCELAR");
			List<DocumentBodyBE> allTableDocuments = salesDocumentProvider.GetAllTableDocuments("TmpDocumentsTables", statusBE.BoardNumber);
			foreach (DeliveryItemBE item in list)
			{
				item.Status = "P_CANCELADO";
				deliveryItemProvider.Update(item);
				// Items without an item key are marked cancelled but get no reversal line.
				if (string.IsNullOrEmpty(item.ItemKeyId))
				{
					continue;
				}
				// Items are matched to table lines by DetailGuid; a missing match is reported and
				// skipped.
				DocumentBodyBE documentBodyBE = allTableDocuments.Find((DocumentBodyBE l) => l.Guid == item.DetailGuid);
				if (documentBodyBE == null)
				{
					MessageDG.ShowError(this, Language.Translate(65), Language.Translate(20296) + " " + item.Description + " " + Language.Translate(20297) + " " + statusBE.BoardNumber);
					continue;
				}
				// A quantity of 3 is written as -3 so the inserted line reverses the original.
				documentBodyBE.Quantity = item.QuantityDecimal * -1m;
				documentBodyBE.Deleted = true;
				documentBodyBE.ReasonsCancellation = 0;
				documentBodyBE.Terminal = IniFile.Terminal;
				documentBodyBE.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
				documentBodyBO.CalculateBody(documentBodyBE, bOverride: true);
				salesDocumentProvider.DocumentBodyInsert(documentBodyBE, "TmpDocumentsBodys" + IniFile.Terminal);
			}
			// ENVIA runs once for the whole batch and only if at least one item was flagged; the
			// controller's lists are then cleared.
			if (list.Count > 0)
			{
				ItemsSelectionWT.GetInstance().ENVIA(documentBodyBO.CurrentDb, statusBE.BoardNumber, DeliveryHelper.Get().NumberEmployeeUser, false, true, IniFile.Terminal, deliveryPrint);
				ItemsSelectionWT.GetInstance().documentController.ClearListsAndVars();
			}
		}

		/// <summary>
		/// The interface is always built, but the tab is added only for users who are not
		/// delivery-man-only.
		/// </summary>
		private void TabFinalization()
		{
			VBox control = new VBox(homogeneous: false, 5)
			{
				BorderWidth = 5u
			};
			CreateInterface(control);
			if (!currentUser.IsDeliveryManOnly())
			{
				tabMain.AddNewTab(Language.Translate(20227), null, control);
			}
		}
	}
}
