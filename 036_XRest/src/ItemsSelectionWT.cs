/*
 * Operator functions for the item-selection widget of the sales screen. They read shared state
 * from `mainWindow`, `GlobalVars` and `IniFile.TerminalConfiguration`, and report problems through
 * `MessageDG` dialogs. `BALANCA` turns a scale reading into the pending quantity. `TRAN` checks
 * the current board, employee and permissions, then passes a target table to `SENDALLTOTABLE`.
 * That method moves every temporary document line to the target, updates both boards' status,
 * totals and customer, and resets the screen to the default board. The remaining functions open
 * dialogs, and the `ITEM_N` overloads fill in defaults and pass the call on to wider overloads.
 */
using System;
using System.Linq;
using System.Threading;
using Gdk;
using Gtk;
using GtkSharp;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Widgets;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business;
using Window = Gtk.Window;

namespace XRest
{
	[System.ComponentModel.ToolboxItem(true)]
	public partial class ItemsSelectionWT : BinContainer
	{
		private Gtk.Fixed fixedBackground;
		public Gtk.Label labelTime;
		public Gtk.Label labelMessage;
		public Gtk.Table tableMessage;
		public Gtk.Label labelA1;
		public Gtk.Label labelA2;
		public Gtk.Label labelA3;
		public Gtk.Label labelA4;
		public Gtk.Label labelA5;
		public Gtk.Label labelA6;
		public Gtk.Label labelA7;
		public Gtk.Label labelA8;
		public Gtk.Label labelA9;
		public Gtk.Label labelA10;
		public Gtk.Label labelA11;
		public MainWindow mainWindow;
		public Gtk.Table tableButtons;
		public ButtonMatrixBE matrixButtons;
		public ButtonBE buttonActivo;
		public ButtonBE buttonStyle;
		public ButtonBE buttonCopy;
		public decimal totalTaxesValue;
		public int pageNumberEmployee;
		public bool flagConfiguration;
		public bool flagEnvia;
		public bool FlagEditPage;
		public int PageRemoved;
		public Gtk.Fixed fixedControllerButtonConfig;
		public Gtk.Fixed fixedControllerButtonMovement;
		public bool DisableCardSeriesLimit;
		public DataGridList<DocumentBodyBE> dataGridListView;

		public Dialog dialog;
		public Dialog dgMessage;

		/// <summary>
		/// Kept between calls so that `FAMI_X` can show the same dialog again when the terminal's
		/// initial page is the Famix charge page.
		/// </summary>
		public FamiXDG famiXDG;
		public int priceNumberToChange;
		public Thread t;
		public StatusIcon trayIcon;
		public DeliveryModuleDG DeliveryModuleDG;
		private FamixContent _famixContent;
		private bool reloadTmpRequest;
		private decimal minConsumptionValue;
		private bool OrigilalDirectBarcode;
		private string LastPLUButtonClicked;


		private static ItemsSelectionWT _instance;

		private RalnoRa.Entities.ItemBE inLoop;

		public RalnoRa.Entities.ItemBE InLoop
		{
			get
			{
				return inLoop;
			}
			set
			{
				this.inLoop = value;
			}
		}


		/// <summary>
		/// Returns false when the reading is not numeric or an exception occurs. A non-positive
		/// weight after tare is handed to `ItemRequiresQuantity`; otherwise the net weight minus
		/// `kerbWeight` becomes the main window's quantity.
		/// </summary>
		public bool BALANCA(decimal kerbWeight, decimal itemPrice = decimal.Zero)
		{
			double weight;
			var reading = new ScaleWeightReading { itemPrice = itemPrice };
			string weightStr = ReadScaleWeight(ref reading);
			// The flag is cleared before each new read, so the loop ends unless `ReadScaleWeight`
			// sets it again through the `ref` argument.
			while (reading.shouldReadWeightAgain)
			{
				reading.shouldReadWeightAgain = false;
				weightStr = ReadScaleWeight(ref reading);
			}

			if (!StringUtils.TryGetDouble(weightStr, out weight))
			{
				return false;
			}

			try
			{
				// The global tare is divided by 1000 before it is subtracted. For example, a
				// reading of "1.5" with a tare of 250 gives 1.25, and a `kerbWeight` of 0.1 then
				// sets a quantity of 1.15.
				weight = weight - ((double)MainWindow.GlobalScaleTareWeight / 1000);

				if (weight <= 0)
				{
					return ItemRequiresQuantity(kerbWeight);
				}

				mainWindow.SetQuantity(weight - (double)kerbWeight);
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		public void WELCOME()
		{
		}

		public void EXTENDLIC()
		{
			new LicenseExtensionUI(mainWindow);
		}

		/// <summary>
		/// Guards run in this order: a pending start request, no current board, no current
		/// employee, no Launch permission, a board that is missing, in preferences or free, and a
		/// board blocked for transfer-from unless the employee is a supervisor or manager.
		/// </summary>
		public void TRAN(string param)
		{
			int tableId;
			// The board record is read once, before the guards, and the later checks reuse it.
			var boardZoneBE = SaleZoneAreaObjectBO.GetInstance().DbSelect(mainWindow.GetCurrentBoardNumber());

			if (mainWindow.GetStartRequest())
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(10011));
				return;
			}
			if (mainWindow.GetCurrentBoardNumber() == 0)
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2003));
				return;
			}
			if (mainWindow.GetCurrentEmployeeNumber() == 0)
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
				return;
			}
			if (!Function.ValidatePermission(mainWindow.GetCurrentEmployeeNumber(), Permission.Launch))
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(57));
				return;
			}
			if (boardZoneBE == null ||
				boardZoneBE.Status == (int)BoardStatus.InPreferences ||
				boardZoneBE.Status == (int)BoardStatus.Free)
			{
				if (mainWindow.GetCurrentBoardNumber() != 0)
				{
					MessageDG.ShowInfo(null, Constant.ApplicationName, Language.Translate(10007));
					return;
				}
			}

			if (boardZoneBE.BlockTransferFrom)
			{
				if (GlobalVars.GlobalCurrentEmployee == null || !(GlobalVars.GlobalCurrentEmployee.Supervisor || GlobalVars.GlobalCurrentEmployee.Manager))
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(20339) + " " + GlobalVars.GlobalCurrentEmployee.Id.ToString());
					return;
				}
			}

			// Only a positive integer parameter names the target directly. For example, "12" gives
			// table 12, while "", "abc" or "-3" give 0 and fall through to interactive selection.
			tableId = 0;
			int foo;
			int.TryParse(param, out foo);
			if (foo >= 1)
			{
				tableId = int.Parse(param);
			}
			else
			{
				tableId = 0;
			}

			if (tableId == 0)
			{
				// With graphic table selection on, the operator picks the table on screen, and
				// choosing none (0) ends the transfer with a message.
				if (IniFile.TerminalConfiguration.TerminalMisc != null && IniFile.TerminalConfiguration.TerminalMisc.GraficTableSelection)
				{
					tableId = mainWindow.GetTableNumber();
					if (tableId == 0)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2003));
						return;
					}
					SENDALLTOTABLE(tableId);
				}
				else
				{
					// Without graphic selection, a numeric keypad asks for the table. The transfer
					// then runs inside the OK callback, after `CanTransferToTable` accepts it, so
					// `TRAN` itself returns before anything moves.
					var keyboard = new EmployeeKeyboardWT(Language.Translate(12364) + " " + GlobalVars.GlobalTranslateConfigLangBE.Translate(), mainWindow) { Modal = true };
					keyboard.OnOKClickedEvent += delegate (double Value)
					{
						tableId = Convert.ToInt32(Value);

						if (!CanTransferToTable(tableId))
							return;

						SENDALLTOTABLE(tableId);
					};
				}
			}
			else
			{
				SENDALLTOTABLE(tableId);
			}
		}

		/// <summary>
		/// Opens the observations dialog for the current board and passes `param` through
		/// unchanged.
		/// </summary>
		public void INVOICEOBS(string param)
		{
			if (GlobalVars.GlobalBoardNumber != 0)
			{
				var ui = new DocumentsHeadersObsDG(mainWindow, mainWindow.GetCurrentBoardNumber(), param);
				ui.ShowAll();
			}
			else
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2003));
			}
		}

		private void SENDALLTOTABLE(int tableId)
		{
			// Under the XDeliveryPRO program without unlimited tables, a target that belongs to no
			// zone is treated like an out-of-range table.
			var wrongLicence = (SolroMex.XDProgram == RalnoRa.License.XDProg.XDeliveryPRO) && !IniFile.TerminalConfiguration.UnlimitedNumberTables && MainWindow.GetZoneByBoardNumber(tableId) == null;

			// Valid targets run from 1 to `GlobalMaxBoardNumber` inclusive, and moving a board
			// onto itself is refused just below.
			if ((tableId <= 0 || tableId > GlobalVars.GlobalMaxBoardNumber) || wrongLicence)
			{
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(5009));
				return;
			}

			if (tableId == mainWindow.GetCurrentBoardNumber())
			{
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(5010));
				return;
			}
			var dp = new SalesDocumentProvider();
			// All temporary lines of the source board are loaded first. Each one is then deleted
			// while it still carries the source board id, and reinserted after its board id
			// becomes `tableId`.
			var global_list = dp.GetAllTableDocuments("TmpDocumentsTables", mainWindow.GetCurrentBoardNumber(), false);
			var ppm = new PriceTableManager();
			foreach (var item in global_list)
			{
				dp.DocumentBodyDelete(item, "TmpDocumentsTables");

				//transaction history
				if (GlobalVars.GlobalTransactionHistory)
				{
					// A history row records the source and target table, employee, item, quantity
					// and value, and is written only when the two tables differ.
					var bol_transactionHistory = new TransactionHistoryBE();
					if (GlobalVars.GlobalCustomer != null)
					{
						bol_transactionHistory.EntityKeyId = GlobalVars.GlobalCustomer.KeyId;
						bol_transactionHistory.EntityDescription = GlobalVars.GlobalCustomer.Name;
					}
					bol_transactionHistory.InitialTable = item.SaleZoneAreaObjectId;
					bol_transactionHistory.FinalTable = tableId;
					bol_transactionHistory.Employee = GlobalVars.GlobalEmployeeNumber;
					bol_transactionHistory.ItemKeyId = item.ItemKeyId;
					bol_transactionHistory.Quantity = item.Quantity;
					bol_transactionHistory.TransactionValue = item.Total;
					bol_transactionHistory.Date = DateTime.Now;
					bol_transactionHistory.Function = "TRAN";
					if (bol_transactionHistory.InitialTable != bol_transactionHistory.FinalTable)
					{
						new TransactionHistoryProvider().Insert(bol_transactionHistory);
					}
				}

				// Repricing happens only when the target board has a price table (greater than 0)
				// that differs from the source's. Otherwise lines move with their current prices.
				if (IniFile.TerminalConfiguration.RecalculateOnTransfer)
				{
					//Recalcular o preço
					var initial_board_price_table = BoardZoneBO.GetBoardItemPrice(item.SaleZoneAreaObjectId);
					var final_board_price_table = BoardZoneBO.GetBoardItemPrice(tableId);

					//Se não houver price table na mesa final, não faz load nem calcula o preço
					if (final_board_price_table > 0)
					{
						if (final_board_price_table != initial_board_price_table)
						{
							decimal item_price;
							item_price = default(decimal);
							// `SingleOrDefault` throws if two items share the same `KeyId`, and a
							// missing item leaves the line unpriced.
							var itemBE = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == item.ItemKeyId);

							if (itemBE != null)
							{
								var choosenPrice = ppm.GetPriceAndDiscounts(final_board_price_table, itemBE.KeyId);

								item_price = choosenPrice.Prices.TaxIncludedPrice;
								// A zero price is applied only to items that do not ask for a
								// price. When it is applied, the discount value is reset and a
								// percentage discount is kept if it is already positive. An empty
								// or unparsable discount counts as zero and is replaced with the
								// table's total percentage, with commas turned into dots; for
								// example, a culture that prints 5,5 gives "5.5".
								if (item_price != 0 || !itemBE.AskingPrice)
								{
									item.DiscountValue = 0;
									if (StringUtils.StringToDecimalIgnoreErrors(item.Discount, decimal.Zero) <= decimal.Zero)
									{
										item.Discount = choosenPrice.Discounts.TotalPercentage.ToString().Replace(",", ".");
									}
									item.RetailPrice = item_price;

									DocumentBodyBO.GetInstance().CalculateBody(item, true);
								}

							}
						}
					}
				}

				item.SaleZoneAreaObjectId = tableId;
				dp.DocumentBodyInsert(item, "TmpDocumentsTables");
			}

			// Board records change only when at least one line moved, but the screen reset at the
			// end always runs.
			if (global_list.Count > 0)
			{

				var initialTable = SaleZoneAreaObjectBO.GetInstance().DbSelect(mainWindow.GetCurrentBoardNumber());
				var finalTable = SaleZoneAreaObjectBO.GetInstance().DbSelect(tableId);
				var keepFinalCustomer = false;

				//BEGIN VALIDATE AND CONFIRM WITH THE CUSTOMER
				if (initialTable != null && finalTable != null
					&& !string.IsNullOrEmpty(finalTable.CustomerKeyId)
					&& !string.IsNullOrEmpty(initialTable.CustomerKeyId)
					&& finalTable.CustomerKeyId != "0"
					&& initialTable.CustomerKeyId != "0")
				{
					// Both tables already have a real customer (not empty and not "0"), so the
					// operator must confirm before the source customer overwrites the destination
					// one. Answering No completes the transfer but keeps the destination customer.
					if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(44443)) == MessageDG.MessageResponse.No)
					{
						keepFinalCustomer = true;
					}
				}
				//END VALIDATE AND CONFIRM WITH THE CUSTOMER

				//LIMPAR MESA INICIAL
				initialTable.Status = Convert.ToInt32(BoardStatus.Free);
				// The source board is emptied, but its subtotal reference, customer, description
				// and login date are captured first so they can be carried to the target.
				initialTable.SaleZoneAreaObjectId1 = 0;
				initialTable.SaleZoneAreaObjectId2 = 0;
				initialTable.Total = 0;
				var subtotalRef = initialTable.SubTotalReference;
				initialTable.SubTotalReference = string.Empty;
				var customerKeyId = initialTable.CustomerKeyId;
				var description = initialTable.Description;
				var loginDate = initialTable.LoginDate;
				mainWindow.UpdateBoards(mainWindow.GetCurrentBoardNumber(), 0.00m, BoardStatus.Free);
				DataOperationsManager.Save(_szaoProvider, initialTable);

				// The target is read again, separately from `finalTable`, and a null result means
				// the board has no record yet.
				var finalTableBE = SaleZoneAreaObjectBO.GetInstance().DbSelect(tableId);

				if (finalTableBE == null)
				{
					// A new target record takes zone area 1, the sum of the moved line totals, the
					// source customer and login date, and the table number as its description.
					finalTableBE = new SaleZoneAreaObjectBE();
					finalTableBE.Id = tableId;

					finalTableBE.Status = string.IsNullOrEmpty(finalTableBE.SubTotalReference) ? Convert.ToInt32(BoardStatus.WithConsumption) : Convert.ToInt32(BoardStatus.Partial);
					finalTableBE.SaleZoneAreaId = 1;
					finalTableBE.Total = global_list.Sum(o => o.Total);
					finalTableBE.CustomerKeyId = customerKeyId;
					finalTableBE.LoginDate = loginDate;
					finalTableBE.Description = tableId.ToString();
					finalTableBE.SubTotalReference = subtotalRef;
					mainWindow.UpdateBoards(tableId, finalTableBE.Total, BoardStatus.WithConsumption);
					DataOperationsManager.Save(_szaoProvider, finalTableBE, true);

					// When tables are named after customers, the customer name moves to the target
					// and the source's customer is blanked.
					if (IniFile.TerminalConfiguration.TerminalMisc.NameTableWithCustomer)
					{
						SaleZoneAreaObjectBO.GetInstance().UpdateTableCustomer(tableId, initialTable.CustomerKeyId, initialTable.Description);
						SaleZoneAreaObjectBO.GetInstance().UpdateTableCustomer(initialTable.Id, "", "");
					}
				}
				else
				{
					//The destination board is not free.
					finalTableBE.Status = Convert.ToInt32(BoardStatus.WithConsumption);
					// An occupied target adds the moved totals to its own, so 20.00 plus lines of
					// 5.50 and 4.50 gives 30.00.
					finalTableBE.Total = finalTableBE.Total + global_list.Sum(o => o.Total);

					if (!string.IsNullOrEmpty(subtotalRef))
					{
						// Each `;`-separated source subtotal reference not already in the target
						// is appended with a trailing `;`. For example, source "A;B;" and target
						// "B;" become "B;A;", and the board is then marked Partial.
						var subArray = subtotalRef.Split(';');
						if (subArray != null)
						{
							for (int i = 0; i < subArray.Length; i++)
							{
								if (!string.IsNullOrEmpty(subArray[i]) && !finalTableBE.SubTotalReference.Contains(subArray[i]))
								{
									finalTableBE.SubTotalReference = finalTableBE.SubTotalReference + subArray[i] + ";";
								}
							}
							finalTableBE.Status = Convert.ToInt32(BoardStatus.Partial);
						}
					}

					// Unless the operator chose to keep the destination customer, a real source
					// customer (not empty and not "0") replaces it. With name-by-customer on, the
					// description also moves and the source is blanked; otherwise only the
					// customer key is copied.
					if (IniFile.TerminalConfiguration.TerminalMisc.NameTableWithCustomer && !string.IsNullOrEmpty(initialTable.CustomerKeyId) && initialTable.CustomerKeyId != "0" && !keepFinalCustomer)
					{
						finalTableBE.CustomerKeyId = customerKeyId;
						finalTableBE.Description = description;
						SaleZoneAreaObjectBO.GetInstance().UpdateTableCustomer(tableId, initialTable.CustomerKeyId, initialTable.Description);
						SaleZoneAreaObjectBO.GetInstance().UpdateTableCustomer(initialTable.Id, "", "");
					}
					else if (!keepFinalCustomer && !string.IsNullOrEmpty(customerKeyId) && customerKeyId != "0")
					{
						finalTableBE.CustomerKeyId = customerKeyId;
					}
					if (keepFinalCustomer && IniFile.TerminalConfiguration.TerminalMisc.NameTableWithCustomer)
						SaleZoneAreaObjectBO.GetInstance().UpdateTableCustomer(initialTable.Id, "", "");

					finalTableBE.LoginDate = loginDate;
					mainWindow.UpdateBoards(tableId, finalTableBE.Total, BoardStatus.WithConsumption);
					DataOperationsManager.Save(_szaoProvider, finalTableBE);
				}

				// The kitchen display receives the moved lines as a table, together with the
				// source board number.
				KitchenDisplay.SendOrdersToTransfer(Collections.ToDataTable(global_list), mainWindow.GetCurrentBoardNumber(), null);

				if (IniFile.TerminalConfiguration.TerminalMisc.TransferGuideMustBePrinted)
				{
					XCPrintSystem.PrintTransferCoupon(global_list, initialTable.Id);
				}
			}

			// The screen is reset through `Gtk.Application.Invoke`, so the widget updates run on
			// the GTK main loop. It returns to the default board, to the default employee unless
			// the employee is fixed, and to the initial page.
			totalPriceValue = 0.00m;
			ClearTableArrow();
			Gtk.Application.Invoke(delegate
			{
				SetTotalValue(totalPriceValue);
				mainWindow.SetBoardNumber(IniFile.TerminalConfiguration.DefaultObjectId, false, true);
				if (!GlobalVars.GlobalFixedEmployee)
				{
					var defaultUser = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultUserId);
					mainWindow.SetEmployee(defaultUser, true, false, false, false, true, true);
				}
				LoadPage(GlobalVars.GlobalInitialPageNumber);
			});
		}

		/// <summary>
		/// Each failure is raised as an exception carrying a translated message, which is then
		/// shown, logged and turned into a false result. A null item list and an empty one give the
		/// same message.
		/// </summary>
		public bool FAMI_X(string parameter)
		{
			try
			{
				if (GlobalVars.GlobalEmployeeNumber == 0)
				{
					throw new Exception(Language.Translate(2004));
				}
				if (GlobalVars.GlobalListItemBE != null)
				{
					if (GlobalVars.GlobalListItemBE.Count > 0)
					{
						if (IniFile.TerminalConfiguration.InitialPage == (int)Pages.FamixChargePage && famiXDG != null)
						{
							famiXDG.ShowAll();
						}
						else
						{
							famiXDG = new FamiXDG(mainWindow, parameter);
							famiXDG.ShowAll();
						}
						return true;
					}
					throw new Exception(Language.Translate(2046));
				}
				throw new Exception(Language.Translate(2046));
			}
			catch (Exception ex)
			{
				MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, ex.Message);
				RalnoRa.Utils.Log.Write(ex.Message);
				return false;
			}
		}

		public void CONTRIBUINTE()
		{
			FiscalNumberRequestUI frm = new FiscalNumberRequestUI(mainWindow);
			frm.ShowAll();
		}

		/// <summary>
		/// External calls go straight to `XDOperations.ITEM_EXTERNAL` with the given database
		/// context. Internal calls use `mainWindow` as owner and fill the remaining options with
		/// their defaults.
		/// </summary>
		public void ITEM_N(int boardNumber, int employeeNumber, string plu, bool externalFunction, DbUniversal dbContext)
		{
			if (externalFunction)
			{
				XDOperations.ITEM_EXTERNAL(dbContext, boardNumber, employeeNumber, plu, true, 0, false);
			}
			else
			{
				ITEM_N(boardNumber, employeeNumber, plu, mainWindow, null, null, false, true, null, dbContext);
			}
		}

		/// <summary>
		/// Chains to wider overloads, which fill the description, menu composition and attribute
		/// key with null and the flags with false.
		/// </summary>
		public void ITEM_N(int boardNumber, int employeeNumber, string plu, Window window)
		{
			ITEM_N(boardNumber, employeeNumber, plu, window, null, null);
		}


		public void ITEM_N(int boardNumber, int employeeNumber, string plu, Window window, string itemDescription, MenuCompositionBE itemMenuBE = null)
		{
			ITEM_N(boardNumber, employeeNumber, plu, window, itemDescription, itemMenuBE, false, null);
		}

		public void ITEM_N(int boardNumber, int employeeNumber, string plu, Window window, string itemDescription, MenuCompositionBE itemMenuBE, bool ignoreRequiresQuantity, string attributeKey = null)
		{
			ITEM_N(boardNumber, employeeNumber, plu, window, itemDescription, itemMenuBE, ignoreRequiresQuantity, false, attributeKey, null);
		}

		private Gtk.Entry barcodeBox;
	}
}
