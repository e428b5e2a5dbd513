/*
 * Runs point-of-sale commands from the item-selection widget: each public method handles one
 * action, reads and writes shared state in GlobalVars, opens a GTK dialog or window, and reports
 * back through SetTotalValue or MessageDG. The generic-item command builds and saves a one-off
 * item, orders it through ITEM_N, then saves it again as discontinued. Other commands set the
 * document-reference, card-sum and price-range globals, cancel the last document, change service
 * tax, or create, copy and import button pages. Most handlers wrap their work in a catch that logs
 * the exception.
 */
using MessagingToolkit.QRCode.Codec;
using System;
using System.Linq;
using Gtk;
using System.Collections.Generic;
using Gdk;
using System.ComponentModel;
using System.Threading;

using Ionic.Zip;
using Newtonsoft.Json;
using Ionic.Zlib;

using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using XRest;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Widgets;
using RalnoRa.Business;
using RalnoRa.Framework;
using MySqlConnector;
using System.Data;
namespace XRest
{
	public partial class ItemsSelectionWT : BinContainer
	{

		/// <summary>
		/// Creates an ad-hoc item from the GenericItemUI dialog and orders it on the given board.
		/// Only an accepted dialog on a validated board saves anything, and any failure is only
		/// logged with no message to the user.
		/// </summary>
		public void ITEMGENERICO(int boardNumber, int employeeNumber)

		{
			// Offline terminals get an info message and nothing else happens, so no item is
			// created.
			if (GlobalVars.IsOffline)
			{
				MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(38595));
				return;
			}

			var itemProvider = new ItemProvider(Db.CurrentDatabase.Clone());
			try
			{
				if (ValidateBoardEmployeeMessage(boardNumber, employeeNumber))
				{


					GenericItemUI genericItemUI = new GenericItemUI("", mainWindow, DialogFlags.DestroyWithParent);
					genericItemUI.Modal = true;

					if (genericItemUI.Run() == (int)ResponseType.Accept)
					{
						//cria o tax code caso seja necessario
						TaxCodeProvider taxCodeProvider = new TaxCodeProvider(Db.CurrentDatabase.Clone());



						// The dialog price is in the currently selected currency. It is converted
						// to the base currency so that all five retail prices hold base-currency
						// values.
						var valueBaseCurrency = GlobalVars.GlobalActualCurrency.FromTargetToBaseCurrency(genericItemUI.Price);

						//cria o itemBE
						string simpleId = itemProvider.GetNewSugestedKeyIdGenericItem();
						// When the provider suggests no key, the item falls back to the key
						// "9050". A second item created this way reuses that key and overwrites
						// the dictionary entry below.
						if (String.IsNullOrEmpty(simpleId))
						{
							simpleId = "9050";
						}
						ItemBE newItemBE = null;
						// An existing item with key "9050" serves as a template. Cloning it
						// carries over its other fields, and the lines below then overwrite the
						// key, group, description, prices and tax.
						var itemExist = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == "9050");
						if (itemExist!=null)
						 {
							newItemBE = itemExist.Clone();
						 }
						 else
						 {
							newItemBE = new ItemBE();
						}
						newItemBE.KeyId = simpleId;
						newItemBE.GroupId = genericItemUI.GroupId;
						newItemBE.Description = genericItemUI.Description;
						newItemBE.ShortName1 = newItemBE.Description;
						newItemBE.UnitOfSale = 1;
						newItemBE.ReplacementItem = "1";
						newItemBE.RetailPrice1 = valueBaseCurrency;
						newItemBE.RetailPrice2 = valueBaseCurrency;
						newItemBE.RetailPrice3 = valueBaseCurrency;
						newItemBE.RetailPrice4 = valueBaseCurrency;
						newItemBE.RetailPrice5 = valueBaseCurrency;
						// The dialog's tax value is turned into a tax-code id through
						// TaxCodeProvider.
						newItemBE.Tax1 = taxCodeProvider.GetTaxCodeId(genericItemUI.Tax);
						newItemBE.GroupOnOrders = true;
						newItemBE.GroupOnAccount = true;
						newItemBE.Discontinued = false;
						// The item is saved and registered before ITEM_N runs. It is added to
						// GlobalListItemBE and GlobalDictionaryItems so that ITEM_N can look it up
						// by simpleId.
						itemProvider.Save(newItemBE, true);
						DataOperationsManager.OnCreate(newItemBE);

						GlobalVars.GlobalListItemBE.Add(newItemBE);
						if (GlobalVars.GlobalDictionaryItems.ContainsKey(simpleId))
						{
							GlobalVars.GlobalDictionaryItems[simpleId] = newItemBE;
						}
						else
						{
							GlobalVars.GlobalDictionaryItems.Add(simpleId, newItemBE);
						}
						//chama o item
						ITEM_N(boardNumber, employeeNumber, simpleId.ToString(), mainWindow);

						// After ordering, the item is saved again as discontinued. Listings that
						// filter on !Discontinued, such as the family pages built by AUTOPAGE,
						// then leave it out, while the order line already placed keeps it.
						newItemBE.Discontinued = true;
						itemProvider.Save(newItemBE, false);
					}
				}
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Opens an undecorated modal window that asks for a series, a reference and a date. When
		/// all three are filled in, OK stores them in GlobalVars.GlobalDocRef. The window lays out
		/// its widgets at fixed pixel positions inside a 320×330 area.
		/// </summary>
		public void DOCOBS()
		{
			try
			{
				Gtk.Window winDocObs = new Gtk.Window(Gtk.WindowType.Toplevel);
				winDocObs.Decorated = false;
				winDocObs.WindowPosition = WindowPosition.CenterAlways;
				winDocObs.SetSizeRequest(320, 330);
				winDocObs.AllowGrow = false;
				winDocObs.Modal = true;
				winDocObs.Parent = mainWindow;
				winDocObs.TransientFor = mainWindow;
				winDocObs.TypeHint = Gdk.WindowTypeHint.Dialog;

				Fixed fixedInfo = new Fixed();
				fixedInfo.BorderWidth = 15;
				SkinUtilsUI.Background.SetFixedBackgroundColor(fixedInfo, 320, 330);

				Pango.FontDescription fontDescription = Pango.FontDescription.FromString("Sans " + 14);

				//Label
				Label labelDescription = new Label(Language.Translate(5025));
				labelDescription.SetSizeRequest(296, 25);
				labelDescription.Xalign = 0;
				SkinUtilsUI.Font.SetLabelFont(labelDescription, false, SkinUtilsUI.Font.FontSize.H2);

				Label labelCarregueSerieCancelarGuia = new Label(Language.Translate(5026));
				labelCarregueSerieCancelarGuia.SetSizeRequest(296, 25);
				labelCarregueSerieCancelarGuia.Xalign = 0;
				SkinUtilsUI.Font.SetLabelFont(labelCarregueSerieCancelarGuia, false, SkinUtilsUI.Font.FontSize.H2);

				Label labelDataGuia = new Label(Language.Translate(5027));
				labelDataGuia.SetSizeRequest(296, 25);
				labelDataGuia.Xalign = 0;
				SkinUtilsUI.Font.SetLabelFont(labelDataGuia, false, SkinUtilsUI.Font.FontSize.H2);

				//Entry
				var entrySerie = new Entry();
				entrySerie.SetSizeRequest(150, 45);
				entrySerie.ModifyFont(fontDescription);
				entrySerie.Xalign = 1;
				// The calendar starts on today's date, so the date part of the reference is never
				// left blank.
				XDctrDateCalendarWT calendar = new XDctrDateCalendarWT();
				calendar.Value = DateTime.Now.Date;
				calendar.SetSizeRequest(180, 45);

				var entryDocRef = new Entry();
				entryDocRef.SetSizeRequest(150, 45);
				entryDocRef.ModifyFont(fontDescription);
				entryDocRef.Xalign = 1;
				//esc
				XDctrButtonWT buttonEscDocObs = new XDctrButtonWT(ButtonType.Cancel);
				buttonEscDocObs.HeightRequest = 45; buttonEscDocObs.BorderWidth = 5;
				// Cancel clears GlobalDocRef and blanks the status text, so any reference from
				// earlier is dropped.
				buttonEscDocObs.Clicked += delegate
				{
					GlobalVars.GlobalDocRef = string.Empty;
					SetTotalValue("", 25);

					winDocObs.Destroy();
				};

				//ok
				XDctrButtonWT buttonOkDocObs = new XDctrButtonWT(ButtonType.OK);
				buttonOkDocObs.HeightRequest = 45; buttonOkDocObs.BorderWidth = 10;

				fixedInfo.Put(labelCarregueSerieCancelarGuia, 0, 10);
				fixedInfo.Put(entrySerie, 10, 45);
				fixedInfo.Put(labelDescription, 0, 95);
				fixedInfo.Put(entryDocRef, 10, 125);
				fixedInfo.Put(labelDataGuia, 0, 175);
				fixedInfo.Put(calendar, 50, 202);

				HButtonBox hButtonBox = new HButtonBox();
				hButtonBox.Layout = ButtonBoxStyle.Spread;
				hButtonBox.Add(buttonEscDocObs);
				hButtonBox.Add(buttonOkDocObs);
				hButtonBox.SetSizeRequest(300, 50);

				fixedInfo.Put(hButtonBox, 0, 248);

				//KEYBOARD
				XDctrButtonWT buttonMoreInfoKeyboard = new XDctrButtonWT();
				buttonMoreInfoKeyboard.Image = new Pixbuf(Constant.PathImageControls + "keyboard.png", 35, 35, true); buttonMoreInfoKeyboard.Text = ""; buttonMoreInfoKeyboard.SetSizeRequest(45, 45);
				buttonMoreInfoKeyboard.Clicked += delegate
				{

					// Opens the on-screen keyboard bound by reference to the series entry, so that
					// typed text goes straight into entrySerie.
					KeyboardWT keyboardDG = new KeyboardWT(winDocObs, ref entrySerie, false, true);
					keyboardDG.Modal = true;
				};
				//KEYBOARD PLUS
				XDctrButtonWT buttonKeyboardInsertReference = new XDctrButtonWT();
				buttonKeyboardInsertReference.Image = new Pixbuf(Constant.PathImageControls + "keyboard.png", 35, 35, true); buttonKeyboardInsertReference.Text = ""; buttonKeyboardInsertReference.SetSizeRequest(45, 45);
				buttonKeyboardInsertReference.Clicked += delegate
				{
					// Opens a numeric keypad for the reference. Its OK writes the number into
					// entryDocRef only when it is not zero, so a zero leaves the entry unchanged.
					EmployeeKeyboardWT employeeKeyboardDG = new EmployeeKeyboardWT("Serie", winDocObs);
					employeeKeyboardDG.Modal = true;

					int Value = 10000000;
					employeeKeyboardDG.OnOKClickedEvent += x =>
					{
						Value = Convert.ToInt32(x);
						if (x != 0)
						{
							entryDocRef.Text = Value.ToString();
						}
					};
				};
				fixedInfo.Put(buttonMoreInfoKeyboard, 180, 45);
				fixedInfo.Put(buttonKeyboardInsertReference, 180, 122);

				winDocObs.Add(fixedInfo);
				winDocObs.ShowAll();

				// OK is wired after ShowAll. It builds the value "series;reference;date;". For
				// example, series "A" and reference "15" give "A;15;" followed by the calendar
				// date in yyyy-MM-dd and a final ";".
				buttonOkDocObs.Clicked += delegate
				{
					try
					{
						if (!string.IsNullOrEmpty(entrySerie.Text))
						{
							GlobalVars.GlobalDocRef = entrySerie.Text + ";";
						}
						else
						{
							// An empty series throws with a translated message. The catch below
							// shows it in this window and keeps the window open so the user can
							// correct the input.
							throw new System.Exception(Language.Translate(5028));
						}

						if (!string.IsNullOrEmpty(entryDocRef.Text))
						{
							GlobalVars.GlobalDocRef = GlobalVars.GlobalDocRef + entryDocRef.Text + ";";
						}
						else
						{
							throw new System.Exception(Language.Translate(5029));
						}

						if (!String.IsNullOrEmpty(calendar.Value.ToString("yyyy-MM-dd")))
						{
							GlobalVars.GlobalDocRef = GlobalVars.GlobalDocRef + calendar.Value.ToString("yyyy-MM-dd") + ";";
						}
						else
						{
							throw new System.Exception(Language.Translate(5030));
						}

						// Only a complete reference reaches this point. The status label shows "FT
						// Manual" and the window closes.
						SetTotalValue("FT Manual", 25);
						winDocObs.Destroy();
					}
					catch (System.Exception ex)
					{
						MessageDG.ShowInfo(winDocObs, Constant.ApplicationName, ex.Message);
					}
				};
			}
			catch (System.Exception ex)
			{
				MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, ex.Message);
				Log.Write(ex);
			}
		}

		public void SOMA()
		{
			try
			{
				// Run blocks until the card-sum dialog closes.
				SumCardsUI dlg = new SumCardsUI(mainWindow, Language.Translate(10750));
				dlg.Modal = true;
				dlg.Run();
				// The card sum is reset after the dialog closes, whatever it returned, and the
				// label shows zero with the symbol on the side the currency uses (1: after the number).
				GlobalVars.GlobalSumCards = 0.00m;
				if (GlobalVars.GlobalCurrency.SymbolPosition == 1)
				{
					SetTotalValue(Language.Translate(10753) + "=0.00" + GlobalVars.GlobalActualCurrency.Symbol, 20);
				}
				else
				{
					SetTotalValue(Language.Translate(10753) + "=" + GlobalVars.GlobalActualCurrency.Symbol + "0.00", 20);
				}


			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Sets the active price range. N equal to int.MinValue means "ask the user" through
		/// PriceRangeUI; any other N is applied directly. For example, PRECO(2) sets
		/// GlobalPriceRange to 2 and shows "&lt;label&gt; = 2".
		/// </summary>
		public void PRECO(int N)
		{
			try
			{
				if (N == int.MinValue)
				{
					PriceRangeUI priceRange = new PriceRangeUI(mainWindow);
					priceRange.Modal = true;

					if (priceRange.Run() == (int)ResponseType.Accept)
					{
						GlobalVars.GlobalPriceRange = priceRange.Value;

						SetTotalValue(Language.Translate(10762) + " = " + priceRange.Value);
					}



				}
				else
				{
					GlobalVars.GlobalPriceRange = N;
					SetTotalValue(Language.Translate(10762) + " = " + N);
				}

				// Price labels on the Famix page are refreshed whenever the page is showing and
				// price display is enabled. This runs even when the dialog was cancelled.
				if (GlobalVars.GlobalPageNumber == GlobalVars.FamixPlus_PageNumber)
				{

					if (IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons || IniFile.TerminalConfiguration.TerminalMisc.ShowCurrencyPriceInItemsButtons)
					{
						if (_famixContent != null)
						{
							_famixContent.RefreshPrices();
						}
					}

				}
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Works like PRECO but also sets GlobalPriceRangeFixed. Cancelling the dialog leaves the
		/// flag as it was, and an exception resets it to false.
		/// </summary>
		public void PRECO_FIXO(int N)
		{
			try
			{
				if (N == int.MinValue)
				{
					PriceRangeUI priceRange = new PriceRangeUI(mainWindow);
					priceRange.Modal = true;

					if (priceRange.Run() == (int)ResponseType.Accept)
					{
						GlobalVars.GlobalPriceRange = priceRange.Value;
						GlobalVars.GlobalPriceRangeFixed = true;
						SetTotalValue(Language.Translate(10762) + " = " + priceRange.Value);
					}


				}
				else
				{
					GlobalVars.GlobalPriceRange = N;
					GlobalVars.GlobalPriceRangeFixed = true;
					SetTotalValue(Language.Translate(10762) + " = " + N);
				}
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
				GlobalVars.GlobalPriceRangeFixed = false;
			}
		}


		public void FPRECO()
		{
			try
			{
				// The dialog is only shown, not run, so this method returns at once. Any result is
				// handled by PriceRangeFixedUI itself.
				PriceRangeFixedUI dlg = new PriceRangeFixedUI(Language.Translate(10761), mainWindow, DialogFlags.DestroyWithParent);
				dlg.ShowAll();

			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void KEYBOARDONLY()
		{
			KeyboardMapper.ToggleKeyboardOnly();
		}

		public void X64SHOW()
		{
			try
			{
				// Constructing X64ShowDG is the whole action. Failures log only the exception
				// message.
				X64ShowDG x64 = new X64ShowDG(mainWindow);

			}
			catch (System.Exception ex)
			{
				Log.Write(ex.Message);
			}
		}

		public void BR_CANCELAR_ULTIMO()
		{


			// Finds the id of the last document header, loads that header from the
			// "documentsheaders" table, and passes it to ANULADOC with the two other arguments
			// null.
			var lastDhId = DocumentHeaderBO.GetInstance().GetLastDocumentHeaderId();

			var documentHeaderPrv = new DocumentHeaderProvider();
			DocumentHeaderBE documentHeaderBe = documentHeaderPrv.Get(lastDhId, "documentsheaders");

			ANULADOC(documentHeaderBe, null, null);
		}

		/// <summary>
		/// Opens BRChangeTaxesUI so the service tax of the current order can be edited. The board
		/// lock is checked first, then the board's service-tax flags, then the global switch.
		/// </summary>
		public void BR_TAXASERVICO(int boardNumber, int employeeNumber)
		{
			// valida se a mesa esta trancada
			if (!ValidateBoardEmployeeMessage(boardNumber, employeeNumber)) { return; }

			// Verifica se a mesa pode alterar o servico(autoTax -> onlyIfExists == true)
			var szaObe = GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == GlobalVars.GlobalBoardNumber);
			// The board is looked up by GlobalVars.GlobalBoardNumber, not by the boardNumber
			// parameter. When the board is not in GlobalListBoardsBD, the flag check is skipped.
			if (szaObe != null)
			{
				if (szaObe.ServiceTxCanceled || szaObe.ServiceTxSuspended)
				{
					MessageDG.ShowInfo(mainWindow, "Taxa de serviço", "Esta mesa/cartão não permite taxa de serviço!");
					return;
				}
			}

			if (!GlobalVars.GlobalCalculateServiceTax)
			{
				MessageDG.ShowInfo(mainWindow, "Taxa de serviço", "A taxa de serviço não está habilitada!");
				return;
			}
			decimal percent = GlobalVars.GlobalServiceTax;
			decimal subTotal = documentController.SubTotal;
			// A zero service-tax percent means a forced fixed amount is in use, so
			// ForcedServiceTaxValue is shown instead of the computed tax. The total always adds
			// the computed VirtualTotalServiceTax to the subtotal.
			decimal taxChargeServiceSum = (percent == 0) ? GlobalVars.ForcedServiceTaxValue : GetInstance().documentController.VirtualTotalServiceTax;
			decimal totalTaxChargeServiceSum = subTotal + GetInstance().documentController.VirtualTotalServiceTax;

			// Abre dialog para que parametros de desconto sejam informados
			BRChangeTaxesUI changeTaxDlg = new BRChangeTaxesUI(mainWindow,
			taxChargeServiceSum, percent, subTotal, totalTaxChargeServiceSum);
			changeTaxDlg.Modal = true;
			// Show does not block, so the dialog applies its own result after this method returns.
			changeTaxDlg.Show();
		}

		/// <summary>
		/// Sets or toggles suspension of service tax for a board, then recalculates the tax and
		/// reloads the order display. A board that is not in the database is first created with
		/// TouchTable and then read again.
		/// </summary>
		public void BR_MESASERVICO(int boardNumber, int param)
		{
			if (boardNumber <= 0) { return; }
			var szaObe = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(boardNumber);
			if (szaObe == null)
			{
				RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().TouchTable(boardNumber);
				szaObe = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(boardNumber);
			}
			if (szaObe == null)
			{
				MessageDG.ShowError(mainWindow, Constant.ApplicationName, "Não foi possível aplicar as configurações");
				return;
			}
			if (!GlobalVars.GlobalCalculateServiceTax)
			{
				MessageDG.ShowInfo(mainWindow, "Taxa de serviço", "A taxa de serviço não está habilitada!");
				return;
			}
			if (szaObe.ServiceTxCanceled)
			{
				MessageDG.ShowInfo(mainWindow, "Taxa de serviço", "Esta mesa/cartão não permite taxa de serviço!");
				return;
			}

			// A param of 0 clears the suspension and 1 sets it. Any other value flips the current
			// state; for example, param 5 on a board that is not suspended makes it suspended.
			if (param < 0 || param > 1) { szaObe.ServiceTxSuspended = !szaObe.ServiceTxSuspended; }
			else { szaObe.ServiceTxSuspended = (param == 0) ? false : true; }
			DataOperationsManager.Save(_szaoProvider, szaObe);

			// Objeto que contem as informacoes do pedido
			var documentProv = new SalesDocumentProvider();
			var documentBodyBEs = documentProv.GetAllDocumentBody(
			"TmpDocumentsTables", boardNumber);
			// Service tax is recalculated for the board's rows in TmpDocumentsTables before the
			// display is reloaded, so the totals reflect the new flag.
			DocumentBodyBO.GetInstance().CalculateServiceTax(documentBodyBEs, true);

			// Atualiza as informacoes do pedido
			if (GlobalVars.GlobalStartRequest)
			{
				// During a request, the current order is reloaded from this terminal's
				// TmpDocumentsBodys table. Otherwise the sent orders are reloaded from
				// TmpDocumentsTables.
				documentController.LoadCurrentOrder(documentProv.GetAllTableDocuments(
				"TmpDocumentsBodys" + IniFile.Terminal, boardNumber, false), Db.CurrentDatabase, true);
			}
			else
			{
				documentController.LoadSentOrders(documentProv.GetAllTableDocuments(
				"TmpDocumentsTables", boardNumber, false), Db.CurrentDatabase);
			}

			// Atualizacoes caso seja uma solicitacao
			UpdateGridInformation(false);
			SetTotalValue(documentController.TotalWithoutAdvance);

		}

		/// <summary>
		/// Generates a button page from a list of items and asks whether to keep it. Answering no
		/// removes the page and returns to the initial page.
		/// </summary>
		public void AUTOPAGE()
		{
			try
			{
				AutoPageUI autoPageDG = new AutoPageUI("AUTOPAGE", mainWindow, DialogFlags.DestroyWithParent);

				if (autoPageDG.Run() == (int)ResponseType.Accept)
				{
					List<ItemBE> listItemBE = null;
					if (PageGeneratorOptions.Options.OrderById)
					{
						// A FamilyId of int.MaxValue selects favourite items. Favourites are not
						// filtered on Discontinued or item type.
						if (autoPageDG.FamilyId == int.MaxValue)
						{
							listItemBE = GlobalVars.GlobalListItemBE.Where(x => x.IsFavorite == true)
																.OrderBy(y => y.Id)
																.ToList();
						}
						else
						{
							// Family pages leave out discontinued and ingredient items. With
							// OrderById they are sorted by Id; otherwise they are sorted by
							// description, while favourites keep the list order.
							listItemBE = GlobalVars.GlobalListItemBE.Where(i => i.GroupId == autoPageDG.FamilyId
																			 && !i.Discontinued
																			 && i.ItemType != (int)ItemType.IngredientType)
																	.OrderBy(i => i.Id)
																	.ToList();
						}
					}
					else
					{
						if (autoPageDG.FamilyId == int.MaxValue)
						{
							listItemBE = GlobalVars.GlobalListItemBE.Where(x => x.IsFavorite == true).ToList();
						}
						else
						{
							listItemBE = GlobalVars.GlobalListItemBE.Where(i => i.GroupId == autoPageDG.FamilyId
																			 && !i.Discontinued
																			 && i.ItemType != (int)ItemType.IngredientType)
																	.OrderBy(i => i.Description)
																	.ToList();
						}
					}

					if (listItemBE != null)
					{
						if (listItemBE.Count > 0)
						{
							PageGeneratorBO.GetInstance().CreateItemPages(listItemBE, autoPageDG.PageNumber, autoPageDG.FamilyId);
							MessageDG.ShowSuccess(mainWindow, "AUTOPAGE", Language.Translate(5031));
							// Waits a fixed pause after creating the pages before loading the new
							// page.
							System.Threading.Thread.Sleep(Constant.SleepTimePage);
							LoadPage(autoPageDG.PageNumber, "");

							if (MessageDG.ShowQuestionYesNo(mainWindow, Language.Translate(2200),
								Language.Translate(2116)) == MessageDG.MessageResponse.Yes)
							{
								SavePageDirectly(autoPageDG.PageNumber);
							}
							else
							{
								RemovePage(autoPageDG.PageNumber);
								LoadPage(GlobalVars.GlobalInitialPageNumber, "");
								CloseButtonConfig();
							}
						}
						else
						{
							MessageDG.ShowInfo(mainWindow, "AUTOPAGE", Language.Translate(5032));
						}
					}
					else
					{
						MessageDG.ShowInfo(mainWindow, "AUTOPAGE", Language.Translate(5032));
					}
				}


			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
		/// <summary>
		/// Copies the current button matrix to a page number the user enters. Page 9999 serves as a
		/// scratch page that is created, saved from and then removed, after which the initial page
		/// is loaded again.
		/// </summary>
		public void EXPPAGE()
		{
			try
			{
				var pageNumber = 100000000;

				EmployeeKeyboardWT employeeKeyboardDG = new EmployeeKeyboardWT(Language.Translate(5033), mainWindow);
				employeeKeyboardDG.Modal = true;

				employeeKeyboardDG.OnOKClickedEvent += x =>
				{
					pageNumber = Convert.ToInt32(x);
					// A zero from the keypad cancels the copy.
					if (pageNumber != 0)
					{
						LoadPage(pageNumber, "");
						PageBO.GetInstance().DuplicatePage(9999, matrixButtons);
						var savePage = PageBO.GetInstance().SavePage(MainWindow.listMatrixBE, 9999, pageNumber);
						RemovePage(9999);
						LoadPage(GlobalVars.GlobalInitialPageNumber, "");
						if (savePage)
						{
							SetTotalValue(Language.Translate(8652));
						}
						else
						{
							SetTotalValue(Language.Translate(8653));
						}
					}
				};
			}
			catch (System.Exception ex)
			{
				// A failure while building the keypad shows the same failure text as an
				// unsuccessful save.
				SetTotalValue(Language.Translate(8653));
				Log.Write(ex);
			}
		}
		/// <summary> Importa uma pagina principal (matrix).</summary>
		public void IMPPAGE()
		{
			try
			{
				// An undecorated modal window, transient for the main window and centred, is
				// created to serve as the parent of ImportPageUI.
				Gtk.Window window = new Gtk.Window("");
				window.TransientFor = mainWindow;
				window.Modal = true;
				window.Decorated = false;
				window.WindowPosition = WindowPosition.CenterAlways;

				ImportPageUI importDlg = new ImportPageUI("IMPPAGE", window, DialogFlags.DestroyWithParent);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Convenience overload that calls the two-argument TROCA_PRECO with null as the second
		/// argument.
		/// </summary>
		public void TROCA_PRECO(Gtk.Window window)
		{
			TROCA_PRECO(window, null);
		}

	}

}
