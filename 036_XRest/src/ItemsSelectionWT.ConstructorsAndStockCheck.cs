/*
 * Builds the touch item-selection screen and holds the stock, table and card operations it runs.
 * The constructor creates the background container and records itself as the shared instance
 * before loading page controls, so GetInstance returns this object from then on. It then loads the
 * page layout, hooks key presses and registers the invoicing containers. VerifyStock checks an
 * item against the terminal's default warehouse and then calls itself for each stock-controlled
 * composition or component, passing one database context down. Most helpers read shared state from
 * GlobalVars and IniFile.TerminalConfiguration and report problems through MessageDG dialogs
 * rather than exceptions.
 */
using System;
using Autofac;
using System.Collections.Generic;
using System.ComponentModel;
using Gtk;
using NLog;
using System.Linq;
using System.Data;
using RalnoRa.Framework;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Exceptions;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.License;
using RalnoRa.GC.Reports;
using XRest.UI_Forms;
using XRest.LR_Business;
using XRest.LR_Business.InvoiceGeneration;

namespace XRest
{
	public partial class ItemsSelectionWT : BinContainer
	{
		public OptionButtonUI dialogOptionButton = new OptionButtonUI();

		public Label labelTotalPrice = new Label();

		private Label lblProduct = new Label();
		private Label lblQuantity = new Label();
		private Label lblPrice = new Label();
		private Label lblDiscount = new Label();

		public string KeyboardCommand = "";

		public Label labelPageNumber = new Label();
		public Label labelTotalValue = new Label();
		public Label labelSeries = new Label();
		public Label labelWorkingDate = new Label();

		public Fixed fixedTableConfigLines = new Fixed();
		public Fixed fixedInformation = new Fixed();

		/// <summary>
		/// Shared controller from DocumentControllerBO.GetInstance; the constructor clears its
		/// totals and UpdateDiscounts reads subtotal, taxes and totals from it after recalculating.
		/// </summary>
		public DocumentControllerBO documentController = DocumentControllerBO.GetInstance();

		public ScriptHost sh = new ScriptHost ();

		public FamixContent FamixContent
		{
			get
			{
				return _famixContent;
			}
		}

		/// <summary>
		/// Does no setup: no background, page, events or registrations; GetInstance falls back to
		/// it only when no instance has been recorded yet.
		/// </summary>
		public ItemsSelectionWT()
		{
		}

        public ItemsSelectionWT(MainWindow _mainWindow, int _numRows, int _numColumns, int _pageNumber)
		{
			this.Name = "XRest.ItemsSelectionWT";
			// Set to the four-character string "null", not a null reference.
			this.LastPLUButtonClicked = "null";
			mainWindow = _mainWindow;
			pageNumber = _pageNumber;
            fixedBackground = new Fixed();
            fixedBackground.Name = "fixedBackground";
            fixedBackground.HasWindow = false;
            this.Add(fixedBackground);

			// Recorded before Load and Inicialize run, so anything that calls GetInstance during
			// or after construction gets this object instead of creating an empty one.
			_instance = this;
            Load();
            Inicialize(_numRows, _numColumns, _pageNumber);
            // The charge page has no layout of its own and loads the ItemSelectionWT layout
            // instead; a failed load only shows an error and construction goes on.
            if (_pageNumber == (int)Pages.FamixChargePage) {
                if (!LoadPage((int)Pages.ItemSelectionWT, "")) {
					MessageDG.ShowError(Constant.ApplicationName, Language.Translate(2059));
                }
            } else if (!LoadPage(_pageNumber, "")) {
                MessageDG.ShowError(Constant.ApplicationName, Language.Translate(2059));
            }
            // Runs only after the page controls exist, and clears the controller's totals before
            // events are re-bound.
            ReloadRequest();
            documentController.ClearGrandValues();
            documentController.RefreshEvents();
            AddAllEventsTable();
			base.KeyPressEvent += new KeyPressEventHandler(onKeyPressEvent);

			AddPage1003();

            AddPage1008();

            Function.SetInformation("");

            // Discount and points managers and the invoicing step, transition, view and TEF
            // registrations are set up once, at the end of construction.
            InvoicingHelper.SetupDiscountManager();
            InvoicingHelper.SetupPointsManager();
			InvoicingSteps.Register ();
			InvoicingTransitions.Register ();
			ViewViewModelContainer.Register ();
			XRest.LR_Business.Tef.TefContainer.Register ();
		}

		/// <summary>
		/// Recomputes line discounts in the database, reloads the grid from the controller, then
		/// pushes subtotal, taxes and service tax to the information panel and the total label.
		/// </summary>
		private void UpdateDiscounts(int tableNumber, decimal paymentDivisionDiscount, DbUniversal dbContext) {
			new DocumentBodyBO (dbContext).UpdateDiscounts (tableNumber, paymentDivisionDiscount);
			documentController.UpdateDiscounts (dbContext, GlobalVars.GlobalDiscountPercentage);
			dataGridListView.ModifyList (documentController.GetList ());
			SetSubTotalAndServices (documentController.SubTotal, true, dbContext);
			// A forced service value becomes a percentage of the virtual subtotal: value 5 on
			// subtotal 50 gives 5 * 100 / 50 = 10; a zero subtotal gives 0. With no forced value
			// (-1) the rate is ForcedServiceTax unless it is -1, then GlobalServiceTax, and 0 when
			// service tax calculation is off.
			decimal serviceTax = (GlobalVars.ForcedServiceTaxValue != -1m) ? ((documentController.VirtualSubTotal != 0) ? GlobalVars.ForcedServiceTaxValue * 100m / documentController.VirtualSubTotal : 0m) : (GlobalVars.GlobalCalculateServiceTax ? ((GlobalVars.ForcedServiceTax != -1m) ? GlobalVars.ForcedServiceTax : GlobalVars.GlobalServiceTax) : 0m);
			decimal totalServiceTax = documentController.VirtualTotalServiceTax;
			SaleZoneAreaObjectBE desk = GlobalVars.GlobalListBoardsBD.Find ((SaleZoneAreaObjectBE o) => o.Id == tableNumber);
			// A table with service tax cancelled or suspended shows zero for both the rate and the
			// amount.
			if (desk != null && (desk.ServiceTxCanceled || desk.ServiceTxSuspended)) {
				totalServiceTax = 0m;
				serviceTax = 0m;
			}
			Function.SetInformation (documentController.SubTotal, documentController.TotalTaxes, documentController.HeaderDiscount, GlobalVars.GlobalDiscountPercentage, 0m, 0m, serviceTax, totalServiceTax, documentController.ItemsCount);
			SetTotalValue (documentController.Total);
			// Stores the subtotal, not the total passed to SetTotalValue.
			totalPriceValue = documentController.SubTotal;
		}

		/// <summary>
		/// Overload that uses mainWindow as the parent for any dialog.
		/// </summary>
		public bool VerifyStock(ItemBE item, DocumentBodyBE body, decimal outQuantity, bool externalFunction = false, DbUniversal dbContext = null) {
			return VerifyStock(mainWindow, item, body, outQuantity, externalFunction, dbContext);
		}

        /// <summary>
        /// Returns false when the sale must be blocked and true otherwise; with externalFunction
        /// set, problems are thrown as exceptions instead of shown. A low-stock warning alone never
        /// returns false.
        /// </summary>
        public bool VerifyStock(Gtk.Window parentWindow, ItemBE item, DocumentBodyBE body, decimal outQuantity, bool externalFunction=false, DbUniversal dbContext=null) {
             // A cloned context is created only once at the top; recursive calls receive it, so
             // all lookups for one line share it.
             if (dbContext == null) {
				dbContext = Db.CurrentDatabase.Clone ();
			}

            // Items without stock control, or any item while offline, skip the warehouse check but
            // still have their compositions and components checked below.
            if (item != null && item.StockControl && !GlobalVars.IsOffline) {
                XConfigDocumentsTypesBE currentDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(o => o.Id == GlobalVars.GlobalSelectedDocumentTypeId);

                // A document type that does not move stock out returns true at once, which also
                // skips the composition and component checks; an unknown type falls through to the
                // check.
                if (currentDocType != null)
                    if (currentDocType.StockFlow != (int)StockFlow.outgoing)
                        return true;

                // For both item settings, 2 turns the check off and 0 defers to the warehouse
                // setting below; any other value leaves it on.
                bool allowedMinStock = item.MinimumStockWarning != 2;
                bool allowedNegStock = item.NegativeStockPermission != 2;
                bool showNegativeStockWarning = false;

                if (item.MinimumStockWarning == 0 || item.NegativeStockPermission == 0) {
                    WarehouseBE terminalWarehouse = GlobalVars.GlobalListWarehouses.Find(o => o.Id == IniFile.TerminalConfiguration.DefaultWarehouseId);

					//Se nao tiver o armazem dentro do terminal, pega o armazem do e adiciona dentro do terminal
					if(terminalWarehouse == null && IniFile.TerminalConfiguration.DefaultWarehouseId <=0) {
						IniFile.TerminalConfiguration.DefaultWarehouseId = GlobalVars.GlobalListWarehouses[0].Id;
						TerminalProvider terminalProvider = new TerminalProvider (dbContext);
						terminalProvider.Save (IniFile.TerminalConfiguration, false);
						terminalWarehouse = GlobalVars.GlobalListWarehouses[0];
					}

                    if (terminalWarehouse != null) {
                        if (item.MinimumStockWarning == 0) {
                            allowedMinStock = terminalWarehouse.AllowWarningMinStock;
                        }

                        if (item.NegativeStockPermission == 0) {
                            allowedNegStock = terminalWarehouse.AllowNegativeStock;
                        }

                        showNegativeStockWarning = terminalWarehouse.ShowNegativeStockWarning;
                    } else {
                        // Without a warehouse the stock cannot be judged, so the line is refused.
                        if (externalFunction)
							throw new Exception(Language.Translate(44707));

						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44707));
                        return false;
                    }
                } else if (item.MinimumStockWarning == 2) {
                    allowedMinStock = false;
                }

                // Stock is read when the minimum warning is active or negative stock is forbidden;
                // otherwise only the warehouse's negative-stock warning can still trigger a
                // lookup.
                if (allowedMinStock || !allowedNegStock) {
                    decimal currentStockMinusQty = 0;
					// Passing the line's attributes makes the lookup return the stock of that
					// attribute variant rather than the item as a whole.
					List<ItemAttributeElement> attributes = body.AttributesInfo != null ? body.AttributesInfo.Attributes : null;
					var dt = new ItemStockProvider(dbContext).Get(item.KeyId, IniFile.TerminalConfiguration.DefaultWarehouseId, attributes);

                    // Example: 10 in stock and 12 going out gives -2; with negative stock
                    // forbidden the line is refused.
                    currentStockMinusQty = dt.WarehouseExistentQuantity - outQuantity;

                    if (currentStockMinusQty < 0 && !allowedNegStock) {
                        if (externalFunction)
                            throw new NoStockException(item.KeyId + " - " + item.Description + "\n" + Language.Translate(40405));

						MessageDG.ShowError(parentWindow, Constant.ApplicationName, item.KeyId + " - " + item.Description + "\n" + Language.Translate(40405));
                        return false;
                    }

                    // Example: 10 in stock, 7 going out, minimum 3 gives 3, which is <= 3 and
                    // warns; the message shows the minimum and the stock before this sale, 3 + 7 =
                    // 10. Processing continues after the dialog.
                    if (currentStockMinusQty <= dt.MinimumQuantity) {
                        if (externalFunction)
                            throw new LowStockException(Language.Translate(14206) + "\n" + item.KeyId + " - " + item.Description + "\n" + Language.Translate(4180) + " " + dt.MinimumQuantity.ToString("N3") + "\n" + Language.Translate(4179) + " " + (currentStockMinusQty + outQuantity).ToString("N3"));

                        MessageDG.ShowExclamation(parentWindow, Constant.ApplicationName, Language.Translate(14206) + "\n" + item.KeyId + " - " + item.Description + "\n" + Language.Translate(4180) + " " + dt.MinimumQuantity.ToString("N3") + "\n" + Language.Translate(4179) + " " + (currentStockMinusQty + outQuantity).ToString("N3"));
                    }
                } else if (showNegativeStockWarning) {
                    decimal currentStockMinusQty = 0;

                    var dt = new ItemStockProvider(dbContext).Get(item.KeyId, IniFile.TerminalConfiguration.DefaultWarehouseId);
                    currentStockMinusQty = dt.WarehouseExistentQuantity - outQuantity;

                    if (currentStockMinusQty <= dt.MinimumQuantity) {
                        if (externalFunction)
                            throw new LowStockException(Language.Translate(14206) + "\n" + item.KeyId + " - " + item.Description + "\n" + Language.Translate(4180) + " " + dt.MinimumQuantity.ToString("N3") + "\n" + Language.Translate(4179) + " " + (currentStockMinusQty + outQuantity).ToString("N3"));
                        MessageDG.ShowExclamation(parentWindow, Constant.ApplicationName, Language.Translate(14206) + "\n" + item.KeyId + " - " + item.Description + "\n" + Language.Translate(4180) + " " + dt.MinimumQuantity.ToString("N3") + "\n" + Language.Translate(4179) + " " + (currentStockMinusQty + outQuantity).ToString("N3"));
                    }
                }
            }

			// Each stock-controlled composition item is checked recursively with its quantity
			// scaled: 2 going out of a parent whose composition uses 0.5 checks 1 unit. The first
			// refusal returns false.
			if (GlobalVars.GlobalDictionaryItemCompositions.ContainsKey (body.ItemKeyId) && GlobalVars.GlobalDictionaryItemCompositions[body.ItemKeyId].Count > 0) {
				foreach(ItemCompositionBE itemComp in GlobalVars.GlobalDictionaryItemCompositions[body.ItemKeyId]) {
					if (GlobalVars.GlobalDictionaryItems.ContainsKey (itemComp.CompositionKeyId) && GlobalVars.GlobalDictionaryItems [itemComp.CompositionKeyId].StockControl) {
						DocumentBodyBE bodyClone = body.Clone ();

						// The clone's components are cleared so the recursive call does not
						// re-check the parent's components under the sub-item.
						bodyClone.Components = new List<SalesDocumentDetailComponent>();
						bodyClone.ItemKeyId = itemComp.CompositionKeyId;
						bodyClone.ItemDescription = itemComp.Description;
						bodyClone.Quantity = body.Quantity * itemComp.Quantity;
						decimal subQty = outQuantity * itemComp.Quantity;

						if (!VerifyStock (parentWindow, GlobalVars.GlobalDictionaryItems [itemComp.CompositionKeyId], bodyClone, subQty, externalFunction, dbContext)) {
							return false;
						}
					}
				}
			}

			// Only components that are themselves plain items (CompositeType.None) with stock
			// control are checked, scaled the same way as compositions.
			if (body.Components != null && body.Components.Count > 0) {
				foreach(SalesDocumentDetailComponent comp in body.Components) {
					if (GlobalVars.GlobalDictionaryItems.ContainsKey (comp.ItemKeyId) && GlobalVars.GlobalDictionaryItems [comp.ItemKeyId].CompositeType == CompositeType.None && GlobalVars.GlobalDictionaryItems [comp.ItemKeyId].StockControl) {
						DocumentBodyBE bodyClone = body.Clone ();
                        bodyClone.Components = new List<SalesDocumentDetailComponent>();
						bodyClone.ItemKeyId = comp.ItemKeyId;
						bodyClone.ItemDescription = comp.Description;
						bodyClone.Quantity = body.Quantity * comp.Quantity;
						decimal subQty = outQuantity * comp.Quantity;

						if (!VerifyStock (parentWindow, GlobalVars.GlobalDictionaryItems [comp.ItemKeyId], bodyClone, subQty, externalFunction, dbContext))
							return false;
					}
				}
			}

			return true;
		}

		private readonly SaleZoneAreaObjectProvider _szaoProvider = new SaleZoneAreaObjectProvider();
		/// <summary>
		/// Assigns a public-relations employee to a table and saves it; only allowed in the XRest
		/// program and only for an employee flagged as public relations.
		/// </summary>
		public void PublicRelationsAssociation(int rpId, int szaoId) {
			if (SolroMex.XDProgram != XDProg.XRest) {
				MessageDG.ShowInfo(this.mainWindow, Constant.ApplicationName, Language.Translate(14124));
				return;
			}
			SaleZoneAreaObjectBE szaoe = SaleZoneAreaObjectBO.GetInstance().DbSelect(szaoId);
			UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == rpId);
			if (user == null || !user.IsPublicRelations) {
				MessageDG.ShowExclamation(this.mainWindow, Constant.ApplicationName, Language.Translate(44710));
				return;
			}
			if (szaoe == null) {
				MessageDG.ShowExclamation(this.mainWindow, Constant.ApplicationName, Language.Translate(12282));
				return;
			}
			// Replacing an existing assignment needs a supervisor, manager or administrator and a
			// yes to the confirmation.
			if (szaoe.PublicRelationsId > 0) {
				UserBE currentUser = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
				if (currentUser == null || !(currentUser.Supervisor || currentUser.Manager || currentUser.IsAdmin)) {
					MessageDG.ShowExclamation(this.mainWindow, Constant.ApplicationName, Language.Translate(44715));
					return;
				}
				MessageDG.MessageResponse response = MessageDG.ShowQuestionYesNo(this.mainWindow, Constant.ApplicationName, Language.Translate(44720));
				if (response == MessageDG.MessageResponse.No)
					return;
			}
			szaoe.PublicRelationsId = user.Id;
			_szaoProvider.Save(szaoe, false);
			// With the card system on and neither flag set, the table is sent through ENVIA and
			// the controller totals are cleared.
			if (GlobalVars.GlobalCardSystem && !MainWindow.PCONSUMO_FLAG && !MainWindow.FCONTA_FLAG) {
				ENVIA(Db.CurrentDatabase.Clone(), szaoe.Id, GlobalVars.GlobalEmployeeNumber, false, false, IniFile.Terminal, (DeliveryPrintBE)null);
				this.documentController.ClearGrandValues();
			}
			MainWindow.SetNumberPersonsLabel(Language.Translate(43145) + ": " + user.Name);
		}

		private readonly CashierAccountSessionProvider _cashierAccountSessionProvider = new CashierAccountSessionProvider ();
		/// <summary>
		/// For a prepaid card series, creates a credit note for the due value of each available
		/// prepaid document and resets that due value, then offers to print the notes.
		/// </summary>
		public void CARDNOTACREDITO(Gtk.Window pWindow, int cardNumber) {
			SeriesDiscountBE seriesDiscountBE = TableManager.GetInstance().GetSeriesDiscountForTable(cardNumber);
			if (seriesDiscountBE == null || seriesDiscountBE.SerieType != SeriesDiscountType.Prepaid) {
				MessageDG.ShowExclamation(pWindow, Constant.ApplicationName, Language.Translate(41971));
				return;
			}
			if (MessageDG.ShowQuestionYesNo(pWindow, Constant.ApplicationName, Language.Translate(41970)) == MessageDG.MessageResponse.No) {
				return;
			}
			List<DocumentHeaderBE> listDocument = null;
			List<DocumentHeaderBE> toPrintList = new List<DocumentHeaderBE>();
			// An exception stops the loop after an error dialog; notes created before the failure
			// stay in toPrintList and can still be printed.
			try {
				listDocument = CheckingAccountCardsBO.GetInstance().GetAvailablePrepaidFCR(cardNumber);
				for (int num = 0; num < listDocument.Count; num++) {
					toPrintList.Add(CheckingAccountCardsBO.GetInstance().GenerateNCCForDocumentClosure(listDocument[num], listDocument[num].DueValue));
					CheckingAccountCardsBO.GetInstance().ResetDocumentDueValue(listDocument[num], listDocument[num].DueValue);
				}
			} catch (Exception) {
				MessageDG.ShowError(pWindow, Constant.ApplicationName, Language.Translate(32551));
			}
			// Nothing created means no print prompt.
			if (toPrintList.Count <= 0) {
				return;
			}
			if (MessageDG.ShowQuestionYesNo(pWindow, Constant.ApplicationName, Language.Translate(10416)) == MessageDG.MessageResponse.No) {
				return;
			}
			XConfigDocumentsSeriesBE xConfigDocumentsSeriesBE = null;
			XConfigDocumentsTypesBE xConfigDocumentsTypesBE = null;
			SaleZoneAreaObjectBE saleZoneAreaObjectBE = null;
			UserBE userBE = GlobalVars.GlobalListEmployee.FirstOrDefault((UserBE o) => o.Id == GlobalVars.GlobalEmployeeNumber);
			Entity entity = null;
			for (int i = 0; i < toPrintList.Count; i++) {
				xConfigDocumentsSeriesBE = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault((XConfigDocumentsSeriesBE o) => o.Id == toPrintList[i].SerieId);
				xConfigDocumentsTypesBE = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault((XConfigDocumentsTypesBE o) => o.Id == toPrintList[i].DocumentTypeId);
				saleZoneAreaObjectBE = GlobalVars.GlobalListBoardsBD.FirstOrDefault((SaleZoneAreaObjectBE o) => o.Id == toPrintList[i].SaleZoneAreaObjectId);
				// Entity keys are matched trimmed and case-insensitively.
				entity = GlobalVars.GlobalListEntity.FirstOrDefault((Entity o) => o.KeyId.Trim().ToUpper() == toPrintList[i].EntityKeyId.Trim().ToUpper());
				// Only documents whose type is unknown or has PrintSystemType 0 are printed here;
				// other types are skipped.
				if (xConfigDocumentsTypesBE == null || xConfigDocumentsTypesBE.PrintSystemType == 0) {
					XCPrintSystem.PrintFunctionFCONTA(IniFile.Terminal, toPrintList[i], null, toPrintList[i].Total, 0m, "DocumentsBodys", "", false, "DocumentsHeaders", xConfigDocumentsSeriesBE, xConfigDocumentsTypesBE, saleZoneAreaObjectBE, userBE, entity, null, null, false, null);
				}
			}
		}

		/// <summary>
		/// Removes from the board's temporary lines every complement whose ParentGuid matches the
		/// given parent.
		/// </summary>
		private void DeleteComplementItems(SalesDocumentProvider salesDocumentProvider, int boardNumber, Guid parentGuid) {
			salesDocumentProvider.GetAllDocumentBody("TmpDocumentsTables", boardNumber, null).Where((DocumentBodyBE b) => b.ItemType == (int)ItemType.Complement && b.ParentGuid == parentGuid).ToList()
				.ForEach(delegate(DocumentBodyBE b)
				{
					salesDocumentProvider.DocumentBodyDelete(b, "TmpDocumentsTables");
				});
		}

		/// <summary>
		/// True only when the line has a sort level other than 1; a null line or a missing level
		/// gives false.
		/// </summary>
		private bool CanItemBeSent(DocumentBodyBE documentBody) {
			int? sortLevel = documentBody?.SortLevel;
			if (sortLevel.HasValue && (sortLevel.Value > 1 || sortLevel.Value < 1)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds a complement straight to the current board through ITEM_N, scaling the quantity by
		/// the configured complement quantity.
		/// </summary>
		private void AddComplementToTableWithoutUI(ItemComplementProvider itemComplementProvider, ItemBE item, DocumentBodyBE documentBody) {
			ItemComplementBE complementBe = itemComplementProvider.Get(documentBody.ItemKeyId, item.KeyId);
			double quantity = (double)documentBody.Quantity;
			try {
				// Example: parent quantity 2 and complement quantity 3 set GlobalQuantity to 6;
				// without a positive configured quantity the current global quantity is used.
				if (complementBe != null && complementBe.Quantity > 0m && quantity > 0.0) {
					GlobalVars.GlobalQuantity = quantity * (double)complementBe.Quantity;
				}
				mainWindow.SetStartRequest(true);
				ITEM_N(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, item.KeyId, mainWindow);
			} catch (Exception ex) {
				Log.Write(ex);
				MessageDG.ShowError(mainWindow, Constant.ApplicationName, ex.Message);
			} finally {
				// Reset in finally so later item additions start from 1 even after an error, which
				// is logged and shown rather than rethrown.
				GlobalVars.GlobalQuantity = 1.0;
			}
		}

		/// <summary>
		/// A single associated product is added without a dialog; several are merged into the
		/// normal complements, and the family dialog opens whenever that list is not empty.
		/// </summary>
		private void HandleFamilyItemSelectionOrDirectAdd(ItemComplementProvider itemComplementProvider, DocumentBodyBE documentBody, List<ItemBE> normalComplements, List<ItemBE> associatedProducts, Gtk.Window window) {
			if (associatedProducts.Count == 1) {
				AddComplementToTableWithoutUI(itemComplementProvider, associatedProducts[0], documentBody);
			} else {
				normalComplements.AddRange(associatedProducts);
			}
			if (normalComplements.Count > 0) {
				new FamilyItemUI(this, normalComplements, window, mainWindow, 0, true, false, false, documentBody.ItemKeyId, (double)documentBody.Quantity, documentBody);
			}
		}

		/// <summary>
		/// Refuses an inactive target table, then one that blocks transfers; a table the lookup
		/// cannot find is allowed.
		/// </summary>
		private bool CanTransferToTable(int tableId) {
			SaleZoneAreaObjectBO saleZoneAreaObjectBO = SaleZoneAreaObjectBO.GetInstance();
			if (saleZoneAreaObjectBO.IsBoardInactive(tableId)) {
				MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(15034));
				return false;
			}
			if (saleZoneAreaObjectBO.DbSelect(tableId)?.BlockTransferTo == true) {
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(20341));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true (abort) when blind close is on and the current employee is not a
		/// supervisor, including when the employee is not found. Invoice and invoice-receipt closes
		/// show a success message; other close types show a warning.
		/// </summary>
		private bool ShouldAbortForBlindClose(TipoFecho tipoDeFecho) {
			if (!IniFile.TerminalConfiguration.BlindClose) {
				return false;
			}
			UserBE userBE = GlobalVars.GlobalListEmployee.FirstOrDefault((UserBE o) => o.Id == GlobalVars.GlobalEmployeeNumber);
			if (userBE != null && userBE.Supervisor) {
				return false;
			}
			if (tipoDeFecho != TipoFecho.Invoice && tipoDeFecho != TipoFecho.InvoiceReceipt) {
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(32374));
			} else {
				MessageDG.ShowSuccess(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, Language.Translate(14390));
			}
			return true;
		}

		/// <summary>
		/// Loads the controller panels in a fixed order before Inicialize builds the grid.
		/// </summary>
		public void Load() {
			LoadController();
			LoadControllerPageNumber();
			LoadControllerUser();
			LoadControllerTotal();
			LoadControllerInformation();
			LoadArrowChangePage();
		}

		public static ItemsSelectionWT GetInstance()
		{
			// Lazily creates an instance with the empty constructor only when none has been
			// recorded.
			return _instance ?? (_instance = new ItemsSelectionWT());
		}
    }
}
