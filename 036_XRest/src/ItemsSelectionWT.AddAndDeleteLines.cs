/*
 * Adds and removes order lines on a board for the item selection screen, and cancels a whole
 * board. ADICIONA checks the board, the employee, card locks, free tables, permissions, 100
 * discounts, kiosk card-series limits and online stock. It then adds the line or menu copies to
 * documentController, applies campaigns and refreshes the grid, the customer display, the video
 * overlay and the totals. The one-board APAGA overload resolves the selected grid row and passes
 * it to the main overload, which checks the request, clamps the quantity, removes through
 * documentController and refreshes the same outputs. APAGA_MESA cancels every order on the current
 * global board. All of them share documentController, dataGridListView,
 * totalPriceValue/totalTaxesValue and GlobalVars.GlobalQuantity, and each catches its own
 * exceptions and shows their text as a message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business.InvoiceGeneration;
using PosDevices = RalnoRa.PosDevices;
using RalnoRa.Data;

namespace XRest
{
	public partial class ItemsSelectionWT : BinContainer
	{
		/// <summary>
		/// When documentBody is null, a clone of the selected grid row is added. The stored
		/// quantity comes from GlobalVars.GlobalQuantity, while the card, stock, campaign and
		/// display steps read mainWindow.GetQuantity().
		/// </summary>
		private void ADICIONA(int boardNumber, int employeeNumber, DocumentBodyBE documentBody, List<DocumentBodyBE> listTempSortLevel, Dictionary<Guid, MenuAuxiliaryData> menuAuxiliaryData)
		{
			try
			{
				// Any exception raised from here on reaches the final catch, which shows its
				// message with no parent window and logs it.
				ValidateBoardEmployeeException(boardNumber, employeeNumber);

				if (GlobalVars.GlobalCardSystem && !GlobalVars.GlobalCardSystemIgnore)
				{
					// A locked card stops the add and shows the lock description; no database
					// context is passed here, unlike in APAGA.
					LockedCardsBE lockedCards = Function.VerifyCardIsLocked(boardNumber.ToString(), null);
					if (lockedCards != null)
					{
						MessageDG.ShowInfo(GetInstance().mainWindow, "", Language.Translate(12258) + " " + boardNumber.ToString() + ") " + "\nObs: " + lockedCards.Description);
						return;
					}
				}

				SaleZoneAreaObjectBE currentTable = SaleZoneAreaObjectBO.GetInstance().DbSelect(boardNumber);
				if (currentTable != null && currentTable.FreeTable)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14072));
					return;
				}

				// With an empty controller and no explicit line there is no row to copy. The error
				// text depends on whether the program is XDRest/XDQuiosque or another one.
				if (documentController.Count == 0 && documentBody == null)
				{
					if (SolroMex.XDProgram == XDProg.XDRest || SolroMex.XDProgram == XDProg.XDQuiosque)
						throw new Exception(Language.Translate(2012));
					throw new Exception(Language.Translate(11000));
				}
				if (documentBody == null)
				{
					try {
						// A failure to read the selected row is turned into a translated message
						// exception, so the user sees text instead of a raw error.
						documentBody = dataGridListView.GetSelectedDocument().Clone(true);
					}
					catch (Exception)
					{
						throw new Exception(Language.Translate(2041));
					}
				}
				if (documentBody == null)
					return;
				else if (!documentBody.CanChange())
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(20355));
					return;
				}
				else if (documentBody.ItemType == 22 && !UserActionManager.ValidatePermissionForDiscountProducts(employeeNumber, PermissionDiscountProducts.Select))
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(46790));
					return;
				}
				else if (documentBody.DiscountValue == 100 || (documentBody.Discount == "100" && documentBody.ItemType != 22))
				{
					UserBE user = GlobalVars.GlobalListEmployee.SingleOrDefault(o => o.Id == employeeNumber);
					if (user != null && user.Supervisor)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(15020));
					}
					else
					{
						MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(15020));
						return;
					}
				}

				// Kiosk only: the card series comes from the table's CardSerieId when it is above
				// zero, otherwise from any series whose StartSerie..EndSerie range holds the board
				// number; LastOrDefault takes the last match.
				if (SolroMex.XDProgram == XDProg.XDQuiosque)
				{
					var seriesDiscountProvider = new SeriesDiscountProvider();
					SeriesDiscountBE discountSeries = currentTable != null && currentTable.CardSerieId > 0
						? seriesDiscountProvider.GetAll().LastOrDefault(o => o.Id == currentTable.CardSerieId)
						: seriesDiscountProvider.GetAll().LastOrDefault(o => boardNumber >= o.StartSerie && boardNumber <= o.EndSerie);

					if (discountSeries != null)
					{
						// Sums the new lines plus their menu children, leaving out item 9017,
						// items absent from the item dictionary, and informative or undeductible
						// eco-tax items.
						decimal totalRemove = documentController.NewList.Where(
							o => o.ItemKeyId != "9017"
								&& GlobalVars.GlobalDictionaryItems.ContainsKey(o.ItemKeyId)
								&& !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsInformativeEcoTax()
								&& !GlobalVars.GlobalDictionaryItems[o.ItemKeyId].IsUndeductableEcoTax()
						).Sum(o => o.Total + o.ChildrenMenu.Sum(m => m.Total));

						// CardTypeManagement series measure only that filtered sum; other series
						// types measure the controller's VirtualTotal.
						decimal totalValue = discountSeries.SerieType == SeriesDiscountType.CardTypeManagement ? totalRemove : documentController.VirtualTotal;

						// Projected cost of the line being added, less the customer discount;
						// price 2.50, quantity 2, discount 10 gives 5.00 - 0.50 = 4.50.
						decimal pse = (documentBody.RetailPrice * StringUtils.StringToDecimal(mainWindow.GetQuantity()));
						pse -= (documentBody.RetailPrice * StringUtils.StringToDecimal(mainWindow.GetQuantity()) * (GlobalVars.GlobalCustomer.Discount / 100));

						totalValue += pse;

						// Service tax on the projected cost uses ForcedServiceTax unless it is -1;
						// with 10 and 4.50 this adds 0.45.
						if (GlobalVars.GlobalCalculateServiceTax && pse != 0)
							totalValue += (GlobalVars.ForcedServiceTax != -1 ? GlobalVars.ForcedServiceTax / 100 : GlobalVars.GlobalServiceTax / 100) * pse;

						// Prepaid series need a balance at least equal to the projected total. The
						// error opens over famiXDG when that charge page is the start page or is
						// visible.
						if (discountSeries.PrepaidCards && CheckingAccountCardsBO.GetInstance().GetBalance(boardNumber) < totalValue)
						{
							if (GlobalVars.GlobalInitialPageNumber == (int)Pages.FamixChargePage || (famiXDG != null && famiXDG.Visible))
								MessageDG.ShowError(famiXDG, Constant.ApplicationName, Language.Translate(14140));
							else MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(14140));
							return;
						}
						// DisableCardSeriesLimit skips the consumption check. It is cleared after
						// the series checks pass, so a set flag covers only this one add.
						if (discountSeries.MaxConsumption < totalValue && !DisableCardSeriesLimit)
						{
							if (GlobalVars.GlobalInitialPageNumber == (int)Pages.FamixChargePage || (famiXDG != null && famiXDG.Visible))
								MessageDG.ShowError(famiXDG, Constant.ApplicationName, Language.Translate(12281));
							else MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(12281));
							return;
						}
						DisableCardSeriesLimit = false;
					}
				}

				if (GlobalVars.GlobalXConfigBE.OnlineStock)
				{
					var itemToAdd = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == documentBody.ItemKeyId);
					// Stock is checked against what the board already holds of this item with the
					// same attributes, plus the requested quantity.
					if (!VerifyStock(mainWindow, itemToAdd, documentBody, (documentController.GetBoardQuantityOfItemByKeyId(boardNumber, itemToAdd, documentBody.AttributesInfo) + (decimal)mainWindow.GetQuantity())))
						return;
				}

				documentController.CurrentUserId = employeeNumber;

				// Menus and pizzas are added as the copies that GetMenuCopy builds for the line's
				// SortLevel. Those copies use the global board, employee and quantity, not the
				// parameters.
				if (documentBody.ItemType == (int)ItemType.Menu || documentBody.ItemType == (int)ItemType.Pizza)
				{
					var cloneDocuments = DocumentBodyBO.GetInstance().GetMenuCopy(documentBody.SortLevel, GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, (decimal)GlobalVars.GlobalQuantity, listTempSortLevel, menuAuxiliaryData);
					foreach (var cloneDoc in cloneDocuments)
					{
						documentController.AddDocumentBody(cloneDoc);
					}
				}
				else
				{
					documentBody.CreationDate = DateTime.MinValue;
					documentBody.Quantity = (decimal)GlobalVars.GlobalQuantity;
					documentController.AddDocumentBody(documentBody);
				}

				//SET THE CAMPAIGNS
				if (documentBody.SortLevel == 1)
				{
					var campaignManager = new CampaignManager(DocumentControllerBO.GetInstance());
					PromoItemBE activeCampaign = campaignManager.GetActiveCampaignForItem(documentBody.ItemKeyId);
					if (activeCampaign != null)
					{
						var quantity = StringUtils.StringToDecimal(mainWindow.GetQuantity());
						campaignManager.ApplyCampaign(activeCampaign, documentBody.ItemKeyId, quantity, GlobalVars.GlobalBoardNumber, null);
					}
					campaignManager.ApplyAdvancedLineDiscounts(InvoicingHelper.DiscountManager, documentBody, GlobalVars.GlobalBoardNumber);
				}

				// After the rebuild, selection goes to the line the controller last grouped into
				// if it is in the grid, else to the last row.
				dataGridListView.ModifyList(documentController.GetList());

				if (documentController.LastGroupedBody != null && dataGridListView.DocumentList.IndexOf(documentController.LastGroupedBody) >= 0)
				{
					dataGridListView.SelectedRow = dataGridListView.DocumentList.IndexOf(documentController.LastGroupedBody);
				}
				else if (dataGridListView.RowsCount > 0)
				{
					dataGridListView.SelectedRow = dataGridListView.RowsCount - 1;
				}

				dataGridListView.TreeView.Vadjustment.ChangeValue();
				// Scrolls to the bottom only when the selected row is the last one.
				if (dataGridListView.SelectedRow > -1 && (dataGridListView.SelectedRow == dataGridListView.RowsCount - 1))
					dataGridListView.TreeView.Vadjustment.Value = dataGridListView.TreeView.Vadjustment.Upper;
				MoveTableHeaders();
				var total = documentController.Total;
				// Board total less the global discount percentage; a total of 20 with 5 gives 19.
				// SetExtraInformation then receives it by reference and may change it.
				totalPriceValue = (total - (total * (GlobalVars.GlobalDiscountPercentage / 100)));
				// The customer display shows item, quantity, unit price and the virtual total
				// followed by the currency key, all formatted with the currency mask.
				PosDevices.Display.SetMessage(documentBody.ItemDescription, mainWindow.GetQuantity().ToString(), string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", documentBody.RetailPrice), string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", documentController.VirtualTotal) + GlobalVars.GlobalActualCurrency.KeyId);

				if (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.VideoPort))
				{
					VideoOverlayBO videoOverlayBO = new VideoOverlayBO();
					videoOverlayBO.ConfigurePort(IniFile.TerminalConfiguration.VideoPort);
					videoOverlayBO.EmulateDisplay(documentBody.ItemDescription, mainWindow.GetQuantity().ToString(), string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", documentBody.RetailPrice), string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", documentController.VirtualTotal));
				}
				SetTotalValue(documentController.VirtualTotal);
				Function.SetExtraInformation(documentController.GetList(), boardNumber, ref totalPriceValue, ref totalTaxesValue);

				// With a customer card and bar discounts enabled, discounts are refreshed only
				// when CasinoRequestDiscount returns true.
				if (GlobalVars.GlobalUsingCustomerBarDiscount && GlobalVars.GlobalCustomer != null && !string.IsNullOrEmpty(GlobalVars.GlobalCustomer.CustomerCard))
				{
					if(documentController.CasinoRequestDiscount(Db.CurrentDatabase))
					{
						UpdateDiscounts(boardNumber, Db.CurrentDatabase);
						Console.WriteLine("CasinoAPI: Discount Applyed");
					}
				}

				SetSubTotalAndServices(totalPriceValue, true, Db.CurrentDatabase);
				// The quantity goes back to 1 only after a successful add, so a failed add keeps
				// the typed quantity.
				mainWindow.SetQuantity(1);
				mainWindow.SetStartRequest(true);
			}
			catch (Exception ex)
			{
				MessageDG.ShowInfo(null, Constant.ApplicationName, ex.Message);
				Log.Write(ex.Message);
			}
		}

		/// <summary>
		/// Resolves the selected grid row itself (not a clone) and passes it to the main overload.
		/// When no context is given, a clone of the current database is made so that the card check
		/// and the removal share one context.
		/// </summary>
		public void APAGA(int boardNumber, int employeeNumber, DbUniversal dbContext = null)
		{
			try
			{
				if (dbContext == null)
				{
					dbContext = Db.CurrentDatabase.Clone();
				}

				if (GlobalVars.GlobalCardSystem && !GlobalVars.GlobalCardSystemIgnore)
				{
					LockedCardsBE lockedCards = Function.VerifyCardIsLocked(boardNumber.ToString(), dbContext);
					if (lockedCards != null)
					{
						MessageDG.ShowInfo(GetInstance().mainWindow, "", Language.Translate(12258) + " " + boardNumber.ToString() + ") " + "\nObs: " + lockedCards.Description);
						return;
					}
				}
				DocumentBodyBE documentBody = null;
				try
				{
					documentBody = dataGridListView.GetSelectedDocument();
				}
				catch (Exception)
				{
					throw new Exception(Language.Translate(2041));
				}
				// A null selection is treated like a failed read, so both cases show the same
				// message.
				if (documentBody == null)
					throw new Exception(Language.Translate(2041));
				APAGA(boardNumber, employeeNumber, documentBody, dbContext);
			}
			catch (Exception ex)
			{
				MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, ex.Message);
				Log.Write(ex.Message);
			}
		}

		/// <summary>
		/// Returns the menu items of the line's sort level for menus and pizzas, read before
		/// removal. It returns null for other items, when a check stops the removal, and on any
		/// error.
		/// </summary>
		public List<DocumentBodyBE> APAGA(int boardNumber, int employeeNumber, DocumentBodyBE documentBody, DbUniversal dbContext = null)
		{
			try
			{
				if (dbContext == null)
				{
					dbContext = Db.CurrentDatabase.Clone();
				}

				ValidateBoardEmployeeException(boardNumber, employeeNumber);
				SaleZoneAreaObjectBE currentTable = new SaleZoneAreaObjectBO(dbContext).DbSelect(boardNumber);
				if (currentTable != null && currentTable.FreeTable)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14072));
					return null;
				}
				UserBE user = null;
				// An employee not in the list becomes an empty UserBE, which counts as neither
				// supervisor nor manager below.
				if (GlobalVars.GlobalListEmployee != null)
					user = GlobalVars.GlobalListEmployee.Where(o => o.Id == employeeNumber).SingleOrDefault();
				if (user == null)
					user = new UserBE();
				// In kiosk mode with CancelRequestByBar, ordinary staff may remove only what this
				// terminal's bar requested. That is the sum of child quantities with a matching
				// Bar over lines with the same item key; with 2 requested here, removing 3 is
				// refused.
				if (SolroMex.XDProgram == XDProg.XDQuiosque && GlobalVars.GlobalXConfigBE.CancelRequestByBar && !user.Supervisor && !user.Manager)
				{
					var quantity = 0m;
					foreach (var body in documentController.GetList())
					{
						if (body.ItemKeyId == documentBody.ItemKeyId)
						{
							foreach (var child in body.ChildList)
							{
								if (child.Bar == IniFile.TerminalConfiguration.Bar)
									quantity += child.Quantity;
							}
						}
					}
					if (quantity == 0 || quantity < (decimal)GlobalVars.GlobalQuantity)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14170) + " " + documentBody.Bar.ToString() + ".");
						return null;
					}
				}


				if (documentController.Count == 0)
				{
					// The error text depends on whether the application name contains the brand
					// prefix plus "Rest", or "XDRest" when no brand is set.
					if (Constant.ApplicationName.Contains((Branding.CurrentBrand == null ? "XDRest" : Branding.CurrentBrand.ProductPrefix + "Rest")))
						throw new Exception(Language.Translate(2012));
					throw new Exception(Language.Translate(11000));
				}

				if (documentBody == null)
					return null;

				if (SolroMex.XDProgram == XDProg.XDQuiosque)
				{
					// Item 9017 cannot be removed from a board whose series is of type
					// CardTypeManagement.
					if (documentBody.ItemKeyId == "9017")
					{
						TableManager tableManager = new TableManager(dbContext);
						SeriesDiscountBE discountTable = tableManager.GetSeriesDiscountForTable(boardNumber);
						if (discountTable != null && discountTable.SerieType == SeriesDiscountType.CardTypeManagement)
						{
							MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44529));
							return null;
						}
					}
				}

				decimal quantityToRemove = 0;
				quantityToRemove = documentBody.Quantity;

				// A cancellation reason is asked only for lines already saved (Id not 0) that are
				// not new in the controller, and only when reasons are configured. Closing the
				// dialog without accepting stops the removal.
				if (IniFile.TerminalConfiguration.ReasonsCancellation && documentBody.Id != 0 && GlobalVars.GlobalListReasonsCancellation != null && GlobalVars.GlobalListReasonsCancellation.Count > 0 && !documentController.HasNew(documentBody))
				{
					var reasonsCancellationUI = new ReasonsCancellationUI(false, Language.Translate(12286), mainWindow, DialogFlags.DestroyWithParent);
					if (reasonsCancellationUI.Run() == (int)ResponseType.Accept)
						documentBody.ReasonsCancellation = reasonsCancellationUI.ReasonBE.Id;
					else
					{
						reasonsCancellationUI.Destroy();
						return null;
					}
				}

				// A zero quantity counts as 1, and the removal is capped at the line's quantity. A
				// line of 2 asked for 5 removes 2; a line of 5 asked for 3 removes 3.
				// GlobalQuantity ends up holding the clamped value.
				if (GlobalVars.GlobalQuantity == 0)
					GlobalVars.GlobalQuantity = 1;
				
				if (quantityToRemove < (decimal)GlobalVars.GlobalQuantity)
					GlobalVars.GlobalQuantity = (double)quantityToRemove;
				else
					quantityToRemove = (decimal)GlobalVars.GlobalQuantity;

				GlobalVars.GlobalQuantity = (double)quantityToRemove;

				DocumentBodyBO documentBodyBO = new DocumentBodyBO(dbContext);

				// An active global discount percentage is written onto the line and the line is
				// recalculated before it is removed.
				if(GlobalVars.GlobalDiscountPercentage > 0)
				{
					documentBody.DiscountValue = GlobalVars.GlobalDiscountPercentage;
					documentBodyBO.CalculateBody(documentBody, true);
				}

				List<DocumentBodyBE> menuFromSortLevel = null;
				if (documentBody.ItemType == (int)ItemType.Menu || documentBody.ItemType == (int)ItemType.Pizza)
					menuFromSortLevel = documentBodyBO.GetMenuItemsForSortLevel(documentBody.SortLevel, GlobalVars.GlobalBoardNumber, true);

				documentController.RemoveFromDocumentBody(user, documentBody, (decimal)GlobalVars.GlobalQuantity, documentBodyBO);

				// Unlike ADICIONA, campaign checks run on every removal, whatever the sort level.
				var campaignManager = new CampaignManager(dbContext, DocumentControllerBO.GetInstance());
				PromoItemBE activeCampaign = campaignManager.GetActiveCampaignForItem(documentBody.ItemKeyId);
				if (activeCampaign != null)
				{
					campaignManager.ValidateAppliedCampaignOnBodyRemoval(activeCampaign, documentBody, GlobalVars.GlobalBoardNumber);
				}
				campaignManager.ApplyAdvancedLineDiscounts(InvoicingHelper.DiscountManager, documentBody, GlobalVars.GlobalBoardNumber);

				dataGridListView.ModifyList(documentController.GetList());
				dataGridListView.TreeView.Vadjustment.ChangeValue();
				if (dataGridListView.SelectedRow > -1 && (dataGridListView.SelectedRow == dataGridListView.RowsCount - 1))
					dataGridListView.TreeView.Vadjustment.Value = dataGridListView.TreeView.Vadjustment.Upper;

				// Works on the grid's DocumentList, which was just rebuilt from the controller
				// list.
				Function.SetExtraInformation(dataGridListView.DocumentList, boardNumber, ref totalPriceValue, ref totalTaxesValue);

				// TouchBar turns the start-request state off once no new lines remain; other
				// programs always turn it on.
				if (SolroMex.XDProgram == XDProg.XDTouchBar)
				{
					if (documentController.CountNew <= 0)
						mainWindow.SetStartRequest(false);
				}
				else
				{
					mainWindow.SetStartRequest(true);
				}

				MoveTableHeaders();
				// The display shows the removed quantity as negative, with trailing zeros dropped
				// by the format, so 1.5 shows as "-1.5".
				PosDevices.Display.SetMessage(documentBody.ItemDescription, String.Format("{0:0.########}", -quantityToRemove), string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", documentBody.RetailPrice), string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", documentController.VirtualTotal) + GlobalVars.GlobalActualCurrency.KeyId);
				if (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.VideoPort))
				{
					VideoOverlayBO videoOverlayBO = new VideoOverlayBO();
					videoOverlayBO.ConfigurePort(IniFile.TerminalConfiguration.VideoPort);
					videoOverlayBO.EmulateDisplay(documentBody.ItemDescription, (-quantityToRemove).ToString(), string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", documentBody.RetailPrice), string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", documentController.VirtualTotal));
				}

				if (GlobalVars.GlobalUsingCustomerBarDiscount && GlobalVars.GlobalCustomer != null && !string.IsNullOrEmpty(GlobalVars.GlobalCustomer.CustomerCard))
				{
					if (documentController.CasinoRequestDiscount(dbContext))
					{
						UpdateDiscounts(boardNumber, dbContext);
						Console.WriteLine("CasinoAPI: Discount Applyed");
					}
				}

				SetTotalValue(documentController.VirtualTotal);
				SetSubTotalAndServices(totalPriceValue, true, dbContext);

				// In card-system mode, the method waits CardSystemDelay seconds on the calling
				// thread behind a waiting dialog when a delay is set. It then sends the board with
				// ENVIA and resets the board number to 0.
				if (GlobalVars.GlobalCardSystem && !GlobalVars.GlobalCardSystemIgnore)
				{
					if (IniFile.TerminalConfiguration.TerminalMisc.CardSystemDelay > 0)
					{
						var cancellationTokenSource = MessageDispatcher.ShowWaitingDialog(Language.Translate(45699), true);
						Thread.Sleep(IniFile.TerminalConfiguration.TerminalMisc.CardSystemDelay * 1000);
						cancellationTokenSource.Cancel();
					}
					ENVIA(dbContext, boardNumber, employeeNumber, false, false, IniFile.Terminal, null);
					mainWindow.SetBoardNumber(0, false, true, dbContext);
				}
				// Resets the global price, the quantity and the bar shown, ready for the next
				// line.
				GlobalVars.SetGlobalPrice(0.0M, false);
				mainWindow.SetQuantity(1);
				mainWindow.SetBar(GlobalVars.GlobalBar);

				return menuFromSortLevel;
			}
			catch (Exception ex)
			{
				MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, ex.Message);
				Log.Write(ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Cancels every order on the global board. A board not found shows message 2012 and stops.
		/// ReasonCancellation stays 0 when reasons are disabled.
		/// </summary>
		public void APAGA_MESA()
		{
			var ReasonCancellation = 0;
			try
			{
				ValidateBoardEmployeeException(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber);

				SaleZoneAreaObjectBE currentTable = SaleZoneAreaObjectBO.GetInstance().DbSelect(GlobalVars.GlobalBoardNumber);
				if (currentTable != null)
				{
					if (currentTable.FreeTable)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14072));
						return;
					}
				}
				else
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2012));
					return;
				}

				// Pergunta do motivo do Cancelamento
				if (IniFile.TerminalConfiguration.ReasonsCancellation)
				{
					ReasonsCancellationUI reasonsCancellationUI = new ReasonsCancellationUI(false, Language.Translate(12286), mainWindow, DialogFlags.DestroyWithParent);
					if (reasonsCancellationUI.Run() == (int)ResponseType.Accept)
						ReasonCancellation = reasonsCancellationUI.ReasonBE.Id;
					else
					{
						reasonsCancellationUI.Destroy();
						return;
					}
				}

				// Mensagem para que o empregado confirme se o que está em baixo é tudo para cancelar
				if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(38404)) == MessageDG.MessageResponse.No)
					return;

				// Order: cancel the orders in the database, clear the controller, send the now
				// empty board through ENVIA with a fresh database clone, then reset the board
				// status if the advanced flag is set. Errors here are shown but not logged.
				SaleZoneAreaObjectBO.GetInstance().CancelCurrentBoardOrders(currentTable.Id, ReasonCancellation, GlobalVars.GlobalEmployeeNumber);
				documentController.ClearListsAndVars();
				ENVIA(Db.CurrentDatabase.Clone(), currentTable.Id, GlobalVars.GlobalEmployeeNumber, false, false, IniFile.Terminal, null);
				if (FlagSettingsManager.HasFlag(AdvancedFlags.ResetBoardStatusOnFullTableCancel))
				{
					ResetBoardStatus(Db.CurrentDatabase, currentTable, null);
				}
			}
			catch (Exception ex)
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, ex.Message);
			}
		}
	}
}
