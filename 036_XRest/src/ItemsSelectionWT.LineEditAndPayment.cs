/*
 * Edits the selected line of the current sales document, opens menu selection and report printing,
 * and closes a table's account under a consumption series. Price and quantity edits read the row
 * from dataGridListView. A price change goes through documentController and then refreshes the
 * totals and the board record. A quantity change goes through the APAGA and ADICIONA calls.
 * EDITA_LINHA gathers both values in one form and hands each changed value to those two methods.
 * PCONSUMO guards UI calls against reentry with MainWindow.PCONSUMO_FLAG. External calls skip that
 * guard, read the stored table documents instead of documentController, and get exceptions
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities = RalnoRa.Entities;
using Utils = RalnoRa.Utils;
using Data = RalnoRa.Data;
using Business = RalnoRa.Business;
using Framework = RalnoRa.Framework;
using NLog;
using Gtk;
using Gdk;
using Widgets = RalnoRa.GC.Widgets;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using XRest.LR_Business.InvoiceGeneration;
using XRest.Util.MobileOrders;

namespace XRest
{
	public partial class ItemsSelectionWT : BinContainer
	{
		/// <summary>
		/// Changes the retail price of the selected grid line to newRetailPrice, or to a keypad
		/// value when it is null. It then redraws the list, restores the selection, recomputes the
		/// service tax shown and updates the board record's status and total. Any failure,
		/// including a failed row lookup, ends in an info message and a log entry.
		/// </summary>
		public void TROCA_PRECO(Gtk.Window window, decimal? newRetailPrice)
		{
			try
			{
				DocumentBodyBE documentBody;

				int currentIndex = -1;
				try
				{
					// Kept so the selection can be restored after the list is rebuilt.
					currentIndex = dataGridListView.SelectedRow;
					documentBody = dataGridListView.GetSelectedDocument();
				}
				catch (Exception exp)
				{
					// Rethrown with a translated message, which the outer catch displays.
					throw new Exception(Language.Translate(2041));
				}
				if(documentBody != null)
				{
					// Lines of item type 22 need the ChangePrices permission for the current
					// employee.
					if(documentBody.ItemType == 22)
					{
						if(!UserActionManager.ValidatePermissionForDiscountProducts(mainWindow.GetCurrentEmployeeNumber(), PermissionDiscountProducts.ChangePrices))
						{
							MessageDG.ShowExclamation(this.mainWindow, Constant.ApplicationName, Language.Translate(46792));
							return;
						}
					}
					// Zero with two decimal places; it stays zero if the keypad is cancelled.
					decimal value = new decimal(0, 0, 0, false, 2);
					ResponseType resp = ResponseType.None;
					if (newRetailPrice == null)
					{
						KeyboardDG keyboard = new KeyboardDG(
							Language.Translate(71),
							"0",
							window,
							DialogFlags.DestroyWithParent
						);
						resp = (ResponseType) keyboard.Run();
						if (resp == ResponseType.Accept)
						{
							value = keyboard.Value;
						}
					}
					else
					{
						value = newRetailPrice.Value;
					}

					// A zero price is applied only when it was confirmed in the keypad or passed
					// in. A cancelled keypad leaves value at 0 with resp not Accept, so nothing
					// changes. A negative price passed in fails both tests and is ignored.
					if ((value >= 0 && (resp == ResponseType.Accept || newRetailPrice != null)) || value > 0)
					{
						documentController.ChangeBodyRetailPrice(documentBody, value);
						dataGridListView.ModifyList(documentController.GetList());
						documentController.RefreshEvents();
						// Clamps to the last row when the list has shrunk; for example, index 4
						// with 3 rows selects row 2.
						if (currentIndex > -1)
						{
							if (dataGridListView.RowsCount - 1 < currentIndex)
								dataGridListView.SelectedRow = (dataGridListView.RowsCount - 1);
							else
								dataGridListView.SelectedRow = currentIndex;
						}

						MoveTableHeaders();

						var szao = SaleZoneAreaObjectBO.GetInstance().DbSelect(documentBody.SaleZoneAreaObjectId);
						// Gives the rate shown. A forced fixed amount becomes a percent of the
						// subtotal (forced 5 on subtotal 50 gives 5*100/50 = 10), or 0 when the
						// subtotal is 0. Otherwise the forced or global rate is used when service
						// tax is calculated, else 0.
						decimal serviceTax = GlobalVars.ForcedServiceTaxValue != -1
							? GetInstance().documentController.VirtualSubTotal == 0
								? 0
								: GlobalVars.ForcedServiceTaxValue * 100 / GetInstance().documentController.VirtualSubTotal
							: GlobalVars.GlobalCalculateServiceTax
								? GlobalVars.ForcedServiceTax != -1
									? GlobalVars.ForcedServiceTax
									: GlobalVars.GlobalServiceTax
								: 0;
						decimal serviceTaxTotal = GetInstance().documentController.VirtualTotalServiceTax;
						// A board whose service tax is cancelled or suspended shows a 0 rate,
						// while serviceTaxTotal still comes from the controller.
						if (szao != null && (szao.ServiceTxCanceled || szao.ServiceTxSuspended))
						{
							serviceTax = 0m;
						}
						SetTotalValue(documentController.VirtualTotal);
						Function.SetInformation(documentController.VirtualSubTotal, 
							documentController.VirtualTotalTaxes, 
							documentController.HeaderDiscount, 
							GlobalVars.GlobalDiscountPercentage, 
							0, 0, serviceTax, 
							serviceTaxTotal, 
							documentController.ItemsCount);

						var newStatus = BoardStatus.Free;

						// With no stored board, a new record is built for the line's board id in
						// area 1, marked Free and holding the current total. Save is called with
						// true here and with false for the existing record below.
						if (szao == null)
						{
							szao = new SaleZoneAreaObjectBE();
							szao.Id = documentBody.SaleZoneAreaObjectId;
							szao.SaleZoneAreaId = 1;
							szao.Description = documentBody.SaleZoneAreaObjectId.ToString();
							szao.Status = Convert.ToInt32(BoardStatus.Free);
							szao.Total = documentController.VirtualTotal;

							Framework.DataOperationsManager.Save<SaleZoneAreaObjectBE, int>(_szaoProvider, szao, true);
						}
						else
						{
							// A positive total marks the board as having sales. Otherwise it
							// becomes Dirty with a zero total, and both SaleZoneAreaObjectId1 and
							// SaleZoneAreaObjectId2 are cleared.
							if (documentController.VirtualTotal > 0)
							{
								newStatus = BoardStatus.WithSales;
								szao.Status = Convert.ToInt32(newStatus);
								szao.Total = documentController.VirtualTotal;
							}
							else
							{
								newStatus = BoardStatus.Dirty;
								szao.Status = Convert.ToInt32(newStatus);
								szao.Total = new decimal(0, 0, 0, false, 2);

								szao.SaleZoneAreaObjectId1 = 0;
								szao.SaleZoneAreaObjectId2 = 0;
							}

							Framework.DataOperationsManager.Save<SaleZoneAreaObjectBE, int>(_szaoProvider, szao, false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageDG.ShowInfo(null, Constant.ApplicationName, ex.Message);
				Log.Write(ex.Message);
			}
		}

		/// <summary>
		/// Keypad variant, where the quantity is asked for in a dialog.
		/// </summary>
		public void TROCA_QNT(Gtk.Window window)
		{
			TROCA_QNT(window, null);
		}

		/// <summary>
		/// Sets the selected line's quantity to newQuantity, or to a keypad value when it is null.
		/// Only values above zero are used, and an unchanged quantity does nothing. A raise deletes
		/// the line and adds it back with the new quantity; a cut removes only the difference.
		/// </summary>
		public void TROCA_QNT(Gtk.Window window, decimal? newQuantity)
		{
			try
			{
				DocumentBodyBE documentBody;

				int index = -1;

				try
				{
					index = dataGridListView.SelectedRow;
					documentBody = dataGridListView.GetSelectedDocument();
				}
				catch (Exception exp)
				{
					throw new Exception(Language.Translate(2041));
				}

				// Menu lines are refused with a message when the terminal assigns items to menus.
				if (documentBody != null && documentBody.ItemType == (int)ItemType.Menu && IniFile.TerminalConfiguration.TerminalMisc.AssignToMenu)
				{
					var message = Language.Translate(45759, new string[] { Language.Translate(40309) });
					Framework.MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Exclamation, Language.Translate(32275), message);
					return;
				}

				if(documentBody != null)
				{
					// Item type 22 requires the ChangeQuantities permission.
					if (documentBody.ItemType == 22)
					{
						if (!UserActionManager.ValidatePermissionForDiscountProducts(mainWindow.GetCurrentEmployeeNumber(), PermissionDiscountProducts.ChangeQuantities))
						{
							MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(46790));
							return;
						}
					}

					decimal value = new decimal(0, 0, 0, false, 2);
					if (newQuantity == null)
					{
						KeyboardDG keyboard = new KeyboardDG(Language.Translate(10302), "0", window, DialogFlags.DestroyWithParent);
						// A cancelled dialog, or an entry of zero or less, leaves value at 0,
						// which the check below skips.
						if (keyboard.Run() == (int)ResponseType.Accept &&
							keyboard.Value > 0)
						{
							value = keyboard.Value;
						}
					}
					else
					{
						value = newQuantity.Value;
					}

					if (value > 0)
					{
						decimal diff = value - documentBody.Quantity;
						if (diff != 0)
						{
							// A cloned database object is handed to the menu lookup and the delete
							// calls.
							DbUniversal dbUniversal = RalnoRa.Data.Db.CurrentDatabase.Clone();

							// Example: going from 3 to 5 gives diff 2. The line is deleted at its
							// full quantity 3 and re-added with 5, carrying its menu options and
							// deleted items.
							if (diff > 0)
							{
								int boardNumber = mainWindow.GetCurrentBoardNumber();
								int employeeNumber = mainWindow.GetCurrentEmployeeNumber();

								// The main window's pending quantity is set to the whole current
								// quantity before APAGA is called with the line.
								mainWindow.SetQuantity((double)documentBody.Quantity);
								// The board's menu options are read before the delete so they can
								// be handed to ADICIONA.
								var menuOptions = new MenuAuxiliaryDataProvider(dbUniversal).GetAll(boardNumber);
								// Apagar o artigo anterior
								var deletedItems = APAGA(boardNumber, employeeNumber, documentBody, dbUniversal);
								// Adicionar o artigo novo
								mainWindow.SetQuantity((double)value);
								// The clone passed to ADICIONA carries quantity 0, while the main
								// window's pending quantity holds the new value.
								documentBody.Quantity = 0;
								// Options are grouped by Guid and the last of each is kept, so
								// duplicate Guids do not make ToDictionary throw.
								ADICIONA(boardNumber, employeeNumber, documentBody.Clone(true), deletedItems, menuOptions.GroupBy(o => o.Guid).ToDictionary(g => g.Key, g => g.Last()));
							}
							else
							{
								// Example: going from 5 to 2 gives diff -3. The pending quantity
								// is set to 3, and the APAGA overload without a line argument is
								// called.
								mainWindow.SetQuantity((double)Math.Abs(diff));
								APAGA(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), dbUniversal);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageDG.ShowInfo(null, Constant.ApplicationName, ex.Message);
				Log.Write(ex.Message);
			}
		}

		/// <summary>
		/// Opens a form with the selected line's quantity and price. On OK it closes the form and
		/// passes each changed value to TROCA_QNT and then to TROCA_PRECO. A failed row lookup is
		/// rethrown with a translated message and is not caught here.
		/// </summary>
		public void EDITA_LINHA(Gtk.Window window)
		{
			DocumentBodyBE documentBody;

			try
			{
				documentBody = dataGridListView.GetSelectedDocument();
			}
			catch (Exception exp)
			{
				throw new Exception(Language.Translate(2041));
			}

			if (documentBody == null)
				return;

			var advQuantity = documentBody.Quantity;
			var quantity = documentBody.Quantity;
			// Rounds the quantity through the quantity display mask so the field shows the
			// formatted value. If the formatted text does not parse back, the raw quantity is
			// kept.
			if (!decimal.TryParse(string.Format("{0:" + GlobalVars.QuantityMaskFormat + "}", quantity), out quantity))
			{
				quantity = advQuantity;
			}
			// Start values are taken after rounding, so on OK only an edit by the user counts as a
			// change, not the rounding itself.
			var startQuantity = quantity;
			var advPrice = documentBody.RetailPrice;
			var price = documentBody.RetailPrice;
			// Applies the same rounding to the price, using the current currency mask.
			if (!decimal.TryParse(string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", price), out price))
			{
				price = advPrice;
			}
			var startPrice = price;

			CommonFormUI edition = new CommonFormUI(mainWindow, ViewUtils.scale(450), ViewUtils.scaleHeight(250), "EDITA_LINHA", documentBody.ItemKeyId + " - " + documentBody.ItemDescription);
			edition.Initialize(CommonFormUI.FormType.OkCancelForm, true);

			var quantityHB = new HBox(false, 20);
			quantityHB.PackStart(new Dummie(), false, false, 0);
			quantityHB.PackStart(edition.GetNewLabel(Language.Translate(10302), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, true, 0);
			var quantityUi = edition.GetNewEntryDecimal(quantity, false, -1, true);
			// The handlers write into the captured locals that the OK handler compares.
			quantityUi.Changed += delegate
			{
				quantity = quantityUi.GetDecimal();
			};
			var priceHB = new HBox(false, 20);
			priceHB.PackStart(new Dummie(), false, false, 0);
			priceHB.PackStart(edition.GetNewLabel(Language.Translate(10303), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, true, 0);
			var priceUi = edition.GetNewEntryDecimal(price, false, -1, true);
			priceUi.Changed += delegate
			{
				price = priceUi.GetDecimal();
			};

			var leftSide = new HBox(true, 5);
			leftSide.PackStart(quantityHB, false, true, 0);
			leftSide.PackStart(quantityUi, false, true, 0);
			var rightSide = new HBox(true, 5);
			rightSide.PackStart(priceHB, false, true, 0);
			rightSide.PackStart(priceUi, false, true, 0);

			var editionVBOX = new VBox(true, 5);
			editionVBOX.PackStart(new Dummie(), false, false, 0);
			editionVBOX.PackStart(leftSide, false, true, 0);
			editionVBOX.PackStart(new Dummie(), false, false, 0);
			editionVBOX.PackStart(rightSide, false, true, 0);
			editionVBOX.PackStart(new Dummie(), false, false, 0);

			edition.Content.Add(editionVBOX);

			// Quantity is applied before price, and each call reads the grid's selected row when
			// it runs.
			edition.FormButtonOK.Clicked += delegate
			{
				edition.FormButtonExit_Clicked(null);
				if (startQuantity != quantity)
					TROCA_QNT(mainWindow, quantity);
				if (startPrice != price)
					TROCA_PRECO(mainWindow, price);
			};
			edition.ShowAll();
		}

		/// <summary>
		/// Opens the menu selection dialog for itemKeyId on the given board and employee. If
		/// validation fails, nothing happens; if the menu has campaigns and pending deletions, a
		/// message is shown instead.
		/// </summary>
		public void MENU(int boardNumber, int employeeNumber, string itemKeyId, RalnoRa.Data.DbUniversal dbContext = null)
		{
			if (!ValidateBoardEmployeeMessage(boardNumber, employeeNumber))
				return;
			
			// Falls back to the current database.
			if (dbContext == null)
				dbContext = RalnoRa.Data.Db.CurrentDatabase;

			if(new MenuManager(dbContext).CampaignsAndPendingDeletionsArePresentForMenu(itemKeyId))
			{
				Framework.MessageDispatcher.Show(Language.Translate(46120), Constant.ApplicationName, Framework.MessageButton.Ok, Framework.MessageImage.Exclamation);
				return;
			}

			// The dialog is created for its effects, and no reference to it is kept.
			new MenuSelectionDG(mainWindow, boardNumber, employeeNumber, itemKeyId, dbContext);
		}

		/// <summary>
		/// Prints a report by numeric id. When report does not parse as an integer, including the
		/// default empty string, the user picks one in a modal window first.
		/// </summary>
		public void REPORTS(string report = "")
		{

			int reportId = 0;
			ReportProvider repProvider = new ReportProvider();

			if (!int.TryParse(report, out reportId))
			{
				// Creates an undecorated modal host window for the report picker, centred and kept
				// above the main window.
				Gtk.Window win = new Gtk.Window("");
				win.WindowPosition = WindowPosition.CenterAlways;
				win.Decorated = false;
				win.Modal = true;
				win.TransientFor = mainWindow;
				win.TypeHint = WindowTypeHint.Dialog;
				win.ShowAll();

				Gtk.Widget box = new SelectSyvoVanUI(win);
				box.ShowAll();

				// Destroying the picker also destroys and disposes its host window.
				box.Destroyed += delegate
				{
					win.Destroy();
					win.Dispose();
				};

				((SelectSyvoVanUI)box).ReportSelected += delegate (string id)
				{
					// Ids that do not parse are ignored, and an unknown id shows an error instead
					// of printing.
					if (int.TryParse(id, out reportId))
					{
						ReportBE reportBE = repProvider.Get(reportId);
						if (reportBE == null)
						{
							MessageDG.ShowError(
								mainWindow,
								Constant.ApplicationName,
								Language.Translate(5035));
							return;
						}

						SyvoVansUtil.Print(reportBE, null, null, null, null, true, null, false, null, false, false);
					}
				};
			}
			else
			{
				ReportBE reportBE = repProvider.Get(reportId);
				if (reportBE == null)
				{
					MessageDG.ShowError(
						mainWindow,
						Constant.ApplicationName,
						Language.Translate(5035));
					return;
				}

				SyvoVansUtil.Print(reportBE, null, null, null, null, true, null, false, null, false, false);
			}

		}

		/// <param name="boardNumber">Board number.</param>
		/// <param name="employeeNumber">Employee number.</param>
		public bool PCONSUMO(DbUniversal dbContext, int boardNumber, int employeeNumber, int paymentType, bool closeAccount = true, PConsumoAmounts valuesData = default,
			PConsumoExtraParameters extraParameters = null)
		{
			// Closes a table's account under its consumption series. It settles the minimum
			// consumption and entry price lines, then opens payment or bills directly depending on
			// paymentType. It returns false when already running, when there is no series and
			// closeAccount is false, or after a handled error. Otherwise it returns true,
			// including when board or employee validation fails.
			if (extraParameters == null)
			{
				extraParameters = new PConsumoExtraParameters();
			}
			bool externalFunction = extraParameters.ExternalFunction;
			Entity customer = extraParameters.Customer;
			BusinessAccount cashierAccount = extraParameters.CashierAccount;
			var documentType = extraParameters.DocumentType;
			var documentSeries = extraParameters.DocumentSeries;

			// UI calls share MainWindow.PCONSUMO_FLAG as a reentry guard, and each return after it
			// is set clears it again. External calls skip the guard.
			if (!externalFunction)
			{
				if (MainWindow.PCONSUMO_FLAG)
					return false;
				MainWindow.PCONSUMO_FLAG = true;
			}
			Logger.Debug("{Method}: tableID:{tableID}.", "PCONSUMO", boardNumber);
			try
			{
				if (ValidateBoardEmployeeMessage(boardNumber, employeeNumber))
				{
					var docBOgen = new DocumentBodyBO(dbContext);
					var salesDocumentDG = new SalesDocumentProvider(dbContext);

					if (!externalFunction)
					{
						// Pending orders are sent first and the controller is reloaded with the
						// table's sent documents, so the totals below cover the whole table.
						this.ENVIA(dbContext, boardNumber, employeeNumber, true, false, IniFile.Terminal);
						this.documentController.LoadSentOrders(
								salesDocumentDG.GetAllTableDocuments("TmpDocumentsTables", boardNumber, false), dbContext);
					}

					var currentBoard = new SaleZoneAreaObjectBO(dbContext).DbSelect(boardNumber);

					var series = new SeriesDiscountProvider(dbContext);
					SeriesDiscountBE seriesDiscount;

					// A card series on the board wins; otherwise the table's series is looked up.
					// When several series share the matching id, the last one is taken.
					if (currentBoard.CardSerieId > 0)
					{
						seriesDiscount = series.GetAll().LastOrDefault(o => o.Id == currentBoard.CardSerieId);
					}
					else
					{
						seriesDiscount = new TableManager(dbContext).GetSeriesDiscountForTable(boardNumber);
					}

					if (seriesDiscount == null)
					{
						if (!closeAccount)
						{
							MainWindow.PCONSUMO_FLAG = false;
							return false;
						}
						else
						{
							// With no series, external calls bill straight away, using payment
							// details built from the table's lines with key 9017. UI calls fail
							// with a message shown as an error.
							if (externalFunction)
							{
								List<InvoicePaymentDetailsBE> ListInvoice = documentController.MountInvoicePaymentDetailsList(dbContext, salesDocumentDG.GetAllTableDocuments("tmpdocumentstables", boardNumber, false).Where(x => x.ItemKeyId == "9017").ToList());
								FECHA_CONTA_N(boardNumber, employeeNumber, MainWindow.GeneratePaymentTypeBE(paymentType), externalFunction, IniFile.Terminal, 1,
									ListInvoice, false, false, externalFunction, valuesData.ExchangeValue, valuesData.DeliveredValue, valuesData.TipValue,
									customer ?? GlobalVars.GlobalCustomer, cashier: cashierAccount);
								MainWindow.PCONSUMO_FLAG = false;
								return true;
							}
							else
								throw new ApplicationException(Language.Translate(12110));
						}
					}
					else
					{
						// Internal consumption hands over to CONSUMOINTERNO after releasing the
						// guard.
						if (seriesDiscount.InternalConsumption)
						{
							MainWindow.PCONSUMO_FLAG = false;
							CONSUMOINTERNO(boardNumber, employeeNumber, externalFunction);
							return true;
						}
						else if (seriesDiscount.PrepaidCards && seriesDiscount.SerieType != SeriesDiscountType.Discount)
						{
							// Prepaid card series other than the discount type cannot be closed
							// here; the exception is shown as an exclamation.
							throw new Exception(Language.Translate(14139));
						}
						else
						{
							ApplyAdvancedDiscounts(docBOgen, boardNumber, customer, extraParameters);
							if (!externalFunction)
							{
								// When the entry price counts as consumption, the subtotal
								// includes entrance lines; otherwise they are left out.
								if (seriesDiscount.EntryPriceAsConsumption)
								{
									totalPriceValue = documentController.SubTotal;
								}
								else
								{
									totalPriceValue = documentController.SubTotalWithoutEntrance;
								}
							}
							else
							{
								if (seriesDiscount.EntryPriceAsConsumption)
									totalPriceValue = salesDocumentDG.GetTableTotalWithoutDiscounts(boardNumber);
								else
									totalPriceValue = salesDocumentDG.GetTableTotalWithoutDiscountsAndEntryPrice(boardNumber);
							}
							// totalConsPrice starts from the field set above and grows by the
							// minimum-consumption amount below.
							decimal totalConsPrice = totalPriceValue;
							List<DocumentBodyBE> documentBodyBEList;
							if (!externalFunction)
								documentBodyBEList = documentController.GetList();
							else
								documentBodyBEList = salesDocumentDG.GetAllDocumentBody("TmpDocumentsTables", boardNumber, null);
							decimal totalNotMinimum = Function.GetTotalNotMinimum(documentBodyBEList);
							decimal minPrice;
							// A minimum-consumption amount supplied by the caller takes precedence
							// over the computed one.
							if (valuesData.TotalMinPrice != 0)
							{
								minPrice = valuesData.TotalMinPrice;
							}
							else
							{
								// Computes the shortfall against the series minimum, ignoring
								// lines excluded from the minimum. Example: with a minimum of 50
								// and a total of 30 of which 5 is excluded, 25 counts, so 25 is
								// missing; a service tax of 2 then leaves 23. A result of zero or
								// less adds no line.
								minPrice = ((seriesDiscount.MinConsumption) - (totalConsPrice - totalNotMinimum)) > 0 ? (seriesDiscount.MinConsumption - (totalConsPrice - totalNotMinimum)) : 0;
								if (!externalFunction)
									minPrice -= documentController.TotalServiceTax;
								else
									minPrice -= MobileEntitiesProvider.GetServiceTax(documentBodyBEList);
							}

							if (minPrice > 0)
							{
								Function.InsertMinimumConsumptionPrice(boardNumber, employeeNumber, minPrice, externalFunction, dbContext);
								if (seriesDiscount.EntryPriceAsConsumption)
									totalConsPrice += minPrice;
							}

							// When the entry price counts as consumption, existing entrance lines
							// are removed, through a mobile void order for key 9016 lines when
							// external. A paid entrance is then credited back before the remaining
							// entry price is charged.
							if (seriesDiscount.EntryPriceAsConsumption)
							{
								if (!externalFunction)
								{
									RemoveEntryPriceItems(docBOgen, boardNumber, employeeNumber);
								}
								else
								{
									MobileAction maVoidOrders = new MobileAction()
									{
										Action = MobileAction.ActionType.VoidOrder,
										Id = 1,
										Table = boardNumber,
										Guid = Guid.NewGuid().ToString(),
										EmployeeId = employeeNumber,
										ProtocolVersion = 2,
										Orders = new List<MobileOrder>()
									};

									foreach (var item in documentBodyBEList.Where(x => x.ItemKeyId == "9016"))
									{
										maVoidOrders.Orders.Add(new MobileOrder
										{
											ItemId = "9016",
											ItemType = item.ItemType,
											Quantity = item.Quantity,
											Price = item.RetailPrice,
											Guid = item.Guid.ToString(),
											ParentGuid = item.ParentGuid.ToString(),
											Employee = item.CreationUserId,
											Total = item.Total,
											ServiceTaxValue = item.ServiceTaxValue
										});
									}
									// The error text from VoidOrder is not checked afterwards.
									string error = string.Empty;
									MobileOperationsCommon.VoidOrder(maVoidOrders, ref error);
								}

								decimal total = 0;
								var entrancePaid = docBOgen.GetPaidEntranceHeader(boardNumber);
								DocumentBodyBE entrancePaidBody = null;
								if (entrancePaid != null)
								{
									entrancePaidBody = docBOgen.GetPaidEntranceBody(entrancePaid);
									// SingleOrDefault throws if the id appears more than once in
									// the type list. Type data is copied onto the paid entrance
									// header, which becomes the only entry in the global document
									// relations list.
									var auxType = Utils.GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(o => o.Id == entrancePaid.DocumentTypeId);
									if (auxType != null)
									{
										entrancePaid.DocumentKeyId = auxType.KeyId;
										entrancePaid.DocumentTypeDescriptionHolder = auxType.Description;
										entrancePaid.InvoiceType = auxType.InvoiceType;
										entrancePaid.CashierFlow = auxType.CashierFlow;
										entrancePaid.CheckingAccountFlow = auxType.CheckingAccountFlow;
										GlobalVars.GlobalListDocRelations = new List<DocumentHeaderBE>();
										GlobalVars.GlobalListDocRelations.Add(entrancePaid);
									}
								}
								if (entrancePaidBody != null)
								{
									if (!externalFunction)
									{
										// Setting Id to 0 and negating the amounts adds the paid
										// entrance again as a new credit line, so total starts at
										// minus the paid amount.
										entrancePaidBody.Id = 0;
										// Transformar +++++++ em -----
										entrancePaidBody.RetailPrice *= -1;
										entrancePaidBody.TotalIncome *= -1;
										entrancePaidBody.TotalTaxes *= -1;
										entrancePaidBody.TotalDiscounts *= -1;
										entrancePaidBody.Total *= -1;
										documentController.AddDocumentBody(entrancePaidBody);
										total += entrancePaidBody.Total;
									}
									else
									{
										// On the external path, a new line of the same item with
										// quantity 1 and price minus the paid total is calculated,
										// inserted in this terminal's body table and sent.
										DocumentBodyBE itemBE = XRest.LR_Business.XDOperations.ITEM_EXTERNAL(dbContext, boardNumber, employeeNumber, entrancePaidBody.ItemKeyId, false, 0, false);
										itemBE.Quantity = 1;
										itemBE.RetailPrice = -1 * entrancePaidBody.Total;
										docBOgen.CalculateBody(itemBE, true);
										salesDocumentDG.DocumentBodyInsert(itemBE, "TmpDocumentsBodys" + IniFile.Terminal);
										ENVIA(dbContext, boardNumber, employeeNumber, false, true, IniFile.Terminal);
									}
								}
								// Only the part of the entry price not yet covered is charged. UI
								// example: with no paid entrance, an entry price of 20 and a
								// virtual total of 15 give 5. External calls overwrite total with
								// the entry price minus the consumption total.
								if (!externalFunction)
									total += seriesDiscount.EntryPrice - documentController.VirtualTotal;
								else
									total = seriesDiscount.EntryPrice - totalConsPrice;

								if (total > 0)
								{
									Function.InsertEntryPriceForConsumption(boardNumber, employeeNumber, total, externalFunction, dbContext);
								}
							}
							else
							{
								// Otherwise the series itself is passed in to insert the entry
								// price line.
								Function.InsertEntryPriceForConsumption(boardNumber, employeeNumber, seriesDiscount, externalFunction, dbContext);
							}

							if (closeAccount)
							{
								// Unknown payment types fall back to 0, which opens the payment
								// dialog.
								if (GlobalVars.GlobalListPaymentType.SingleOrDefault(a => a.Id == paymentType) == null)
								{
									paymentType = 0;
								}
								switch (paymentType)
								{
									case 0:
									case -1:
										// Billing uses the first payment detail's type and the
										// cashier chosen in the dialog; a cancelled dialog bills
										// nothing.
										PaymentWT Payment = new PaymentWT(mainWindow, boardNumber, documentController.VirtualTotal, false, documentController.InvoicePaymentDetailsList);
										if (Payment.Run() == (int)ResponseType.Accept)
										{
											var billingProperties = InvoicingHelper.GenerateBillingProperties(boardNumber, employeeNumber, MainWindow.GeneratePaymentTypeBE(Payment.ListInvoiceDetails[0].PaymentTypeId), false, IniFile.Terminal, 1,
												Payment.ListInvoiceDetails, false, false, externalFunction, valuesData.ExchangeValue, valuesData.DeliveredValue, valuesData.TipValue,
												customer ?? GlobalVars.GlobalCustomer, GetTotalValue(), cashier: Payment.CashierAccount,
												documentType: documentType, documentSerie: documentSeries);
											billingProperties.ResetAllFlagsSetup.Copy(extraParameters.ResetAllFlagsSetup);
											FECHA_CONTA_N(
												billingProperties);
										}
										break;
									default:
									{
										// Bills directly with the given payment type and details
										// built from key 9017 lines; no cashier account is passed.
										List<InvoicePaymentDetailsBE> ListInvoice = documentController.MountInvoicePaymentDetailsList(dbContext, salesDocumentDG.GetAllTableDocuments("tmpdocumentstables", boardNumber, false).Where(x => x.ItemKeyId == "9017").ToList());
										var billingProperties = InvoicingHelper.GenerateBillingProperties(boardNumber, employeeNumber, MainWindow.GeneratePaymentTypeBE(paymentType), externalFunction, IniFile.Terminal, 1,
											ListInvoice, false, false, externalFunction, valuesData.ExchangeValue, valuesData.DeliveredValue, valuesData.TipValue,
											customer ?? GlobalVars.GlobalCustomer, GetTotalValue(), documentType: documentType, documentSerie: documentSeries);
										billingProperties.ResetAllFlagsSetup.Copy(extraParameters.ResetAllFlagsSetup);
										FECHA_CONTA_N(billingProperties);
										break;
									}
								}
							}
						}
					}
				}
				// Also reached when board or employee validation failed, which still returns true.
				if (!externalFunction)
					MainWindow.PCONSUMO_FLAG = false;
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				Logger.Error(ex, "{Method}: tableID:{tableID}.", "PCONSUMO", boardNumber);
				// External callers get the exception back. UI calls release the guard and show the
				// message, as an error for ApplicationException and as an exclamation otherwise.
				if (externalFunction)
					throw;
				MainWindow.PCONSUMO_FLAG = false;
				if (ex is ApplicationException)
					MessageDG.ShowError(mainWindow, Constant.ApplicationName, ex.Message);
				else
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, ex.Message);
				return false;
			}
			finally
			{
				Logger.Debug("{Method}: tableID:{tableID}. Completed", "PCONSUMO", boardNumber);
			}
		}
	}
}
