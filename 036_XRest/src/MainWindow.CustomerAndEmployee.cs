/*
 * Keeps the till's current customer, employee, page, quantity, price, board zones, payment types
 * and button images in shared GlobalVars state and pushes changes in that state out to labels, the
 * open table and the database. SetCustomer clones the chosen customer into the global state, may
 * reapply bar or customer discounts to the open board, and writes the customer onto that board.
 * SetEmployee may run password-change and login dialogs, then hands off to SetEmployeeNumber,
 * which can reset and reopen the board, and finally runs any pending redirect. The load methods
 * fill global lists and caches at startup, and LoadListBoardZone must run before LoadBoards needs
 * zones or the maximum board number.
 */
namespace XRest
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Web;
	using Gdk;
	using Gtk;
	using RalnoRa.Business;
	using RalnoRa.Data;
	using RalnoRa.Data.Providers;
	using RalnoRa.Entities;
	using RalnoRa.Framework;
	using RalnoRa.License;
	using RalnoRa.Utils;
	using static RalnoRa.Utils.Localization;
	using XRest.LR_Business.InvoiceGeneration;
	using RalnoRa.GC.Widgets;

	#region MainWindow CLASS...
	public partial class MainWindow : Gtk.Window
	{
		/// <summary>
		/// A null dbContext falls back to the current database. A null customer clears the global
		/// customer and its label, and the board's customer is reset to "0".
		/// </summary>
		public static void SetCustomer(Entity customer, DbUniversal dbContext)
		{
			if (dbContext == null)
			{
				dbContext = Db.CurrentDatabase;
			}

			Boolean usePriceTable = false;

			if (customer != null)
			{
				// Customer prices are reapplied when a real customer (KeyId other than "0") is
				// chosen and the terminal auto-recalculates documents, or whenever the customer
				// has a discount above zero.
				usePriceTable = (customer.KeyId != "0" && IniFile.TerminalConfiguration.AutoRecalculateDocument) || customer.Discount > 0;
				GlobalVars.GlobalQuantity = 1;
				GlobalVars.SetGlobalPrice(0);

				if (SolroMex.IsModuleActive(LicenseModules.AdvancedDiscounts) && InvoicingHelper.DiscountManager != null && InvoicingHelper.DiscountManager.HasDiscounts)
				{
					var discountTarget = new AdvancedDiscountTarget(customer);
					InvoicingHelper.DiscountManager.LoadDiscountsForTarget(discountTarget);
				}

				// A clone is stored, so later edits to the caller's entity do not change the
				// global customer.
				GlobalVars.GlobalCustomer = customer.Clone();
			}
			else
			{
				GlobalVars.GlobalCustomer = null;
			}

			// Despite its name, this ends up holding the customer's name, or the VAT number when
			// the name is empty, and is written to the board as display text.
			var customerKeyId = "";

			if (GlobalVars.GlobalCustomer != null)
			{
				Boolean pulaClienteConFinal = false;
				// With ClientCountryCode 351, a customer with the fixed VAT value is still shown
				// when its trimmed, upper-cased name differs from the fixed name compared here.
				if (SolroMex.ClientCountryCode == 351 && GlobalVars.GlobalCustomer.Vat == "999999990" && GlobalVars.GlobalCustomer.Name.ToUpper().Trim() != "CONSUMIDOR FINAL")
				{
					pulaClienteConFinal = true;
				}

				// The label and discounts are skipped only for a customer that has both the fixed
				// VAT value and KeyId "0", outside the case above; the label then keeps its
				// previous text.
				if (((GlobalVars.GlobalCustomer.Vat != "999999990") || (GlobalVars.GlobalCustomer.KeyId != "0")) || pulaClienteConFinal)
				{
					if (!string.IsNullOrEmpty(GlobalVars.GlobalCustomer.Name))
					{
						customerKeyId = GlobalVars.GlobalCustomer.Name;
					}
					else
					{
						customerKeyId = GlobalVars.GlobalCustomer.Vat;
					}

					SetCustomerLabel(GlobalVars.GlobalCustomer);

					// ENVIA is skipped under the AnyPos program, but UpdateDiscounts always runs
					// once the casino discount request succeeds.
					if (GlobalVars.GlobalUsingCustomerBarDiscount && ItemsSelectionWT.GetInstance().documentController.CasinoRequestDiscount(dbContext))
					{
						if (SolroMex.XDProgram != XDProg.AnyPos)
						{
							ItemsSelectionWT.GetInstance().ENVIA(dbContext, GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, true, false, IniFile.Terminal, null);
						}

						ItemsSelectionWT.GetInstance().UpdateDiscounts(GlobalVars.GlobalBoardNumber, dbContext);
					}

					Decimal discountPercentage;
					// A configured bar discount for this customer takes priority; otherwise the
					// customer's own discount is used, but only when the global discount is zero
					// or differs from it.
					if (GlobalVars.GlobalXConfigBE.OtherConfigurations.UsingCustomerBarDiscount && DocumentControllerBO.GetCustomerBarDiscount(dbContext, GlobalVars.GlobalCustomer.KeyId, IniFile.TerminalConfiguration.Bar, out discountPercentage))
					{
						GlobalVars.GlobalDiscountPercentage = discountPercentage;
						if (GlobalVars.GlobalBoardNumber > 0)
						{
							if (SolroMex.XDProgram != XDProg.AnyPos)
							{
								ItemsSelectionWT.GetInstance().ENVIA(dbContext, GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, true, false, IniFile.Terminal, null);
							}

							ItemsSelectionWT.GetInstance().UpdateDiscounts(GlobalVars.GlobalBoardNumber, dbContext);
						}
					}
					else if ((GlobalVars.GlobalDiscountPercentage.Equals(0)) || GlobalVars.GlobalDiscountPercentage != StringUtils.StringToDecimal(GlobalVars.GlobalCustomer.Discount.ToString()))
					{
						if (usePriceTable)
						{
							XConfigDocumentsTypesBE documentType = ItemsSelectionWT.GetInstance().documentController.GetDocumentTypeObjectToApply(GlobalVars.GlobalEmployeeNumber, GlobalVars.GlobalEmployeeNumber);
							// The customer discount is not applied to NC or ND document types, nor
							// when discounts are set per line.
							if (documentType != null && documentType.InvoiceType != "NC" && documentType.InvoiceType != "ND" && !GlobalVars.GlobalCustomerLineDiscount)
							{
								GlobalVars.GlobalDiscountPercentage = StringUtils.StringToDecimal(GlobalVars.GlobalCustomer.Discount.ToString());
								if (GlobalVars.GlobalBoardNumber > 0)
								{
									var seriesDiscount = new TableManager(dbContext).GetSeriesDiscountForTable(GlobalVars.GlobalBoardNumber);
									// Tables whose series discount is marked for prepaid cards
									// keep their lines unchanged; a table with no series discount
									// is updated.
									if (seriesDiscount == null || !seriesDiscount.PrepaidCards)
									{
										if (SolroMex.XDProgram != XDProg.AnyPos)
										{
											ItemsSelectionWT.GetInstance().ENVIA(dbContext, GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, true, false, IniFile.Terminal, null);
										}

										ItemsSelectionWT.GetInstance().UpdateDiscounts(GlobalVars.GlobalBoardNumber, dbContext);
									}
								}
							}
						}
					}
				}
			}
			else
			{
				labelCustomer.LabelProp = "";
			}

			if (FamixIsShowingWithPrices)
			{
				ItemsSelectionWT.GetInstance().FamixContent.RefreshPrices();
			}

			// Only a real board (number above zero) is updated, so a sale with no table leaves
			// nothing in the database.
			if (GlobalVars.GlobalBoardNumber > 0)
			{
				new SaleZoneAreaObjectBO(dbContext).UpdateTableCustomer(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalCustomer != null ? GlobalVars.GlobalCustomer.KeyId : "0", customerKeyId);
			}
		}

		/// <summary>
		/// True only on the FamixPlus page, with item buttons set to show prices or currency
		/// prices, and once FamixContent exists.
		/// </summary>
		private static bool FamixIsShowingWithPrices
		{
			get
			{
				if (GlobalVars.GlobalPageNumber == GlobalVars.FamixPlus_PageNumber)
				{
					if (IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons || IniFile.TerminalConfiguration.TerminalMisc.ShowCurrencyPriceInItemsButtons)
					{
						return (ItemsSelectionWT.GetInstance().FamixContent != null);
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Sets a bold plain label first, then tries to replace it with Pango markup; if building
		/// the markup throws, the plain "[KeyId] Name" text stays.
		/// </summary>
		public static void SetCustomerLabel(Entity customer)
		{
			labelCustomer.ModifyFont(Function.GetFont(12, true));
			labelCustomer.UseMarkup = true;
			labelCustomer.LabelProp = String.Format("[{0}] {1}", customer.KeyId, string.IsNullOrEmpty(customer.Name) ? customer.Vat : customer.Name);
			// GDK colours use 16 bits per channel, so shifting right by 8 keeps the high byte,
			// e.g. Red 0xFFFF becomes "FF". The background comes from the skin's button label font
			// colour and the foreground from the button image mouse-out background.
			String strChangeBackground = String.Format("#{0:X2}{1:X2}{2:X2}", (byte)(SkinBO.GetInstance().SkinBE.SkinButton.LabelFontColor.Red >> 8), (byte)(SkinBO.GetInstance().SkinBE.SkinButton.LabelFontColor.Green >> 8), (byte)(SkinBO.GetInstance().SkinBE.SkinButton.LabelFontColor.Blue >> 8));
			String strChangeForground = String.Format("#{0:X2}{1:X2}{2:X2}", (byte)(SkinBO.GetInstance().SkinBE.SkinButton.ImageBackgroundColorMouseOut.Red >> 8), (byte)(SkinBO.GetInstance().SkinBE.SkinButton.ImageBackgroundColorMouseOut.Green >> 8), (byte)(SkinBO.GetInstance().SkinBE.SkinButton.ImageBackgroundColorMouseOut.Blue >> 8));
			try
			{
				// The label text is HTML-encoded so characters such as & or < in a customer name
				// cannot break the markup.
				labelCustomer.LabelProp = String.Format("<span background=\"{0}\" foreground=\"{1}\"><b>" + HttpUtility.HtmlEncode(labelCustomer.LabelProp) + "</b></span>", strChangeBackground, strChangeForground);
			}
			catch
			{ }
			labelCustomer.Wrap = true;
			labelCustomer.LineWrap = true;
		}

		public static void SetCustomerLabel(String text)
		{
			labelCustomer.Text = text;
		}

		public Int32 GetCurrentEmployeeNumber()
		{
			return GlobalVars.GlobalEmployeeNumber;
		}

		/// <summary>
		/// Returns false when there is no employee or a required dialog is not accepted. Returns
		/// true otherwise, including when the login window is only shown and not waited for.
		/// </summary>
		public Boolean SetEmployee(UserBE employee, bool clearBoard, bool forceFixedUser, bool firsLogin, bool checkTmpDocumentsBodys, bool showPasswordWindow = true, Boolean inRunMode = false, DbUniversal dbContext = null)
		{
			if (dbContext == null)
			{
				dbContext = Db.CurrentDatabase;
			}

			if (employee == null)
			{
				SetEmployeeNumber(0, clearBoard, dbContext);
				return false;
			}
			else
			{
				Gtk.Window window = this;

				// The dialogs are parented to whichever board window is visible: the tables dialog
				// for "simple" boards, the front window for "image" boards, and this window
				// otherwise.
				if (IniFile.TerminalConfiguration.BoardType.Equals("simple"))
				{
					if (TablesDG.Instance != null && TablesDG.Instance.Dialog != null && TablesDG.Instance.Dialog.Visible)
					{
						window = TablesDG.Instance.Dialog;
					}
				}
				else if (IniFile.TerminalConfiguration.BoardType.Equals("image"))
				{
					if (RVCControllerBO.FrontWindowInstance != null && RVCControllerBO.FrontWindowInstance.Visible)
					{
						window = RVCControllerBO.FrontWindowInstance;
					}
				}

				// An employee flagged with ChangePassword 1 must complete the password change
				// before going on.
				if (employee.ChangePassword == 1)
				{
					var dialog = new ChangePasswordDG(employee, Language.Translate(5015), window, DialogFlags.DestroyWithParent);
					dialog.Modal = true;
					if (dialog.Run() != (int)ResponseType.Ok)
					{
						return false;
					}
				}

				// No login prompt is needed when the employee is set up to skip the startup
				// password or the caller suppresses the window.
				if (employee.StartupPasswordRequest || !showPasswordWindow)
				{
					SetEmployeeNumber(employee.Id, clearBoard, dbContext);
					SetFixedEmployee(forceFixedUser || employee.FixedUser);
				}
				else if (GlobalVars.GlobalEmployeeNumber != employee.Id)
				{
					var userLoginWindow = new UserLoginWT(this, window, employee.Id, forceFixedUser);
					userLoginWindow.Modal = true;
					userLoginWindow.FirsLogin = firsLogin;
					userLoginWindow.CheckTmpDocumentsBodys = checkTmpDocumentsBodys;
					userLoginWindow.ShowAll();
					// The login window is only waited on in run mode; otherwise this method goes
					// straight on to the redirect while the window stays open, without setting the
					// employee number itself.
					if (inRunMode && userLoginWindow.Run() != (Int32)ResponseType.Accept)
					{
						return false;
					}
				}
				else
				{
					SetEmployeeNumber(employee.Id, clearBoard, dbContext);
					SetFixedEmployee(forceFixedUser || employee.FixedUser);
				}

				RedirectToMethodAfterLogin();

				return true;
			}
		}

		/// <summary>
		/// Employee number 0 means no employee and leaves the label blank.
		/// </summary>
		public void SetEmployeeNumber(Int32 employeeNumber, bool clearBoard, DbUniversal dbContext = null)
		{
			if (dbContext == null)
			{
				dbContext = Db.CurrentDatabase;
			}

			if (employeeNumber != 0)
			{
				labelEmployeeNumber.LabelProp = employeeNumber.ToString();
			}
			else
			{
				labelEmployeeNumber.LabelProp = "";
			}

			// The comparison reads the old global value before it is overwritten, so any change of
			// employee, or having had none before, forces a board reset whatever the caller
			// passed.
			if (employeeNumber != GlobalVars.GlobalEmployeeNumber || GlobalVars.GlobalEmployeeNumber <= 0)
			{
				clearBoard = true;
			}
			GlobalVars.GlobalEmployeeNumber = employeeNumber;

			// User preferences are loaded once; if nothing is stored, defaults are used so they
			// are never left null.
			if (SystemSettings.CurrentUser.Preferences == null)
			{
				var preferences = ConfigHelper.Load<Preferences>(SecondaryIdMode.User);
				if (preferences == null)
				{
					preferences = new Preferences();
				}
				SystemSettings.CurrentUser.Preferences = preferences;
			}

			if (clearBoard)
			{
				ItemsSelectionWT.GetInstance().documentController.ClearGrandValues();
				// After the totals are cleared, the temporary board is reopened if there is one,
				// otherwise the terminal's fixed board.
				var boardNumber = GlobalVars.GlobalTemporaryBoardNumber;
				if (boardNumber > 0)
				{
					this.SetBoardNumber(boardNumber, false, true, dbContext);
				}
				else
				{
					this.SetBoardNumber(GlobalVars.GlobalFixedBoardNumber, false, true, dbContext);
				}
			}

			// A failure loading sensitive data is logged and does not stop the employee change.
			try
			{
				SensitiveDataManager.Load(true);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				if (Platform.IsX11)
				{
					Log.Write("Please upgrade your Mono version to v3 or higher to have access to all functionality");
				}
			}
		}

		/// <summary>
		/// Runs the action that was requested before the login. Unknown names do nothing. The
		/// redirect is cleared in every case, so it runs at most once.
		/// </summary>
		private void RedirectToMethodAfterLogin()
		{
			if (!String.IsNullOrEmpty(RedirectMethod))
			{
				switch (RedirectMethod)
				{
					case "OpenTables":
						this.itemsSelectionWT.OpenTables();
						break;

					case "ShowTransMesa":
						this.ShowTransMesa(0);
						break;

					case "ActionShowConfig":
						this.ActionShowConfig(null, null);
						break;

					case "MESA_PNL":
						// MESA_PNL expects its board argument in the first entry of
						// RedirectParameters.
						this.itemsSelectionWT.MESA_PNL(RedirectParameters[0].ToString());
						break;

					case "SEGVIA":
						this.itemsSelectionWT.SEGVIA();
						break;

					default:
						break;
				}
			}

			this.RedirectMethod = String.Empty;
			this.RedirectParameters = null;
		}

		/// <summary>
		/// Returns null when no employee has that Id, or when the lookup throws, for example
		/// because the employee list is null; the exception is logged.
		/// </summary>
		public static UserBE GetUserOnGlobalListEmployee(Int32 number)
		{
			UserBE employee;
			try
			{
				employee = GlobalVars.GlobalListEmployee.Find(e => e.Id == number);
			}
			catch (Exception ex)
			{
				employee = null;
				Log.Write(ex);
			}
			return employee;
		}

		/// <summary>
		/// Gets the zone by board number.
		/// </summary>
		/// <returns>The zone by board number.</returns>
		/// <param name="boardNumber">Board number.</param>
		public static BoardZoneBE GetZoneByBoardNumber(Int32 boardNumber)
		{
			BoardZoneBE boardZone;
			try
			{
				// Both ends of the range are inclusive, so for a zone 1–50, board 50 matches. If
				// ranges overlap, the first zone in list order wins.
				boardZone = GlobalVars.GlobalListBoardZone.Find(e => e.InitialValue <= boardNumber && e.FinalValue >= boardNumber);
			}
			catch (Exception ex)
			{
				boardZone = null;
				Log.Write(ex);
			}
			return boardZone;
		}

		public Int32 GetPageNumber()
		{
			return GlobalVars.GlobalPageNumber;
		}

		public void SetPageNumber(Int32 pageNumber)
		{
			GlobalVars.GlobalPageNumber = pageNumber;
		}

		public Int32 GetInitialPageNumber()
		{
			return GlobalVars.GlobalInitialPageNumber;
		}

		public Boolean GetFixedEmployee()
		{
			return GlobalVars.GlobalFixedEmployee;
		}

		public void SetFixedEmployee(Boolean flag)
		{
			GlobalVars.GlobalFixedEmployee = flag;
		}

		public Boolean GetStartRequest()
		{
			return GlobalVars.GlobalStartRequest;
		}

		public void SetStartRequest(Boolean flag)
		{
			GlobalVars.GlobalStartRequest = flag;
		}

		public Double GetQuantity()
		{
			return GlobalVars.GlobalQuantity;
		}

		public void SetQuantity(Double qtd)
		{
			GlobalVars.GlobalQuantity = qtd;
		}

		public Decimal GetPrice()
		{
			Boolean isRelation;
			return GlobalVars.GetGlobalPrice(out isRelation);
		}

		public void SetPrice(Decimal price)
		{
			GlobalVars.SetGlobalPrice(price);
		}

		public List<ItemBE> GetListItemBE()
		{
			return GlobalVars.GlobalListItemBE;
		}

		public void SetListItemBE(List<ItemBE> list)
		{
			GlobalVars.GlobalListItemBE = list;
		}

		public List<UserBE> GetListEmployee()
		{
			return GlobalVars.GlobalListEmployee;
		}

		public void SetListEmployee(List<UserBE> list)
		{
			GlobalVars.GlobalListEmployee = list;
		}

		public void SetBar(Int32 bar)
		{
			GlobalVars.GlobalBar = bar;
		}

		/// <summary>
		/// Values outside 1–999 are reported as 0, e.g. a stored 1000 or -1 returns 0.
		/// </summary>
		public Int32 GetBar()
		{
			if (GlobalVars.GlobalBar <= 0 || GlobalVars.GlobalBar >= 1000)
			{
				return 0;
			}
			else
			{
				return GlobalVars.GlobalBar;
			}
		}

		public Dictionary<int, Table> GetPages()
		{
			return MainWindow.GlobalPages;
		}

		public void SetPages(Dictionary<int, Table> dic)
		{
			MainWindow.GlobalPages = dic;
		}

		public Table GetPage(Int32 pageNumber)
		{
			// A page number that is not loaded throws KeyNotFoundException.
			return MainWindow.GlobalPages[pageNumber];
		}

		/// <summary>
		/// On any exception this returns false and the previous pages stay in place, because the
		/// assignment never happens. The loader may also update listMatrixBE through ref.
		/// </summary>
		public Boolean LoadPages()
		{
			try
			{
				MainWindow.GlobalPages = PageBO.GetInstance().LoadPages(ref listMatrixBE);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// With ClientCountryCode 351, shows one notice if any payment type has no payment
		/// mechanism, however many are missing.
		/// </summary>
		public static void LoadPaymentType()
		{
			if (SolroMex.ClientCountryCode == 351)
			{
			    Boolean exibe = false;
				foreach (PaymentTypeBE tipo in GlobalVars.GlobalListPaymentType)
				{
					if (String.IsNullOrEmpty(tipo.PaymentMechanism))
					{
					    exibe = true;
					}
				}

			    if (exibe == true)
			    {
				    MessageDG.ShowInfo(null, "Alterações Fiscais", "Confira por favor o código atribuído a cada Tipo de Pagamento.");
			    }
			}
		}

		/// <summary>
		/// The new instance is replaced by the lookup result, so the caller gets null when the Id
		/// is not found, the list is null, or the lookup fails.
		/// </summary>
		public static PaymentTypeBE GeneratePaymentTypeBE(Int32 id)
		{
			PaymentTypeBE payment = new PaymentTypeBE();

			try
			{
				if (GlobalVars.GlobalListPaymentType != null)
				{
					payment = GlobalVars.GlobalListPaymentType.Find(pay => pay.Id == id);
					return payment;
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return null;
			}
		}

		/// <summary>
		/// Wires every button on every loaded page to ButtonClicked by finding its matching matrix
		/// button by Id. Each call adds another handler, so calling it twice makes one click fire
		/// twice. Errors are logged and rethrown.
		/// </summary>
		public void LoadPagesEvents()
		{
			try
			{
				foreach (Int32 i in MainWindow.GlobalPages.Keys)
				{
					foreach (CustomButtonCC button in MainWindow.GlobalPages[i].AllChildren)
					{
						Console.WriteLine(button.Id);
						ButtonBE teste = new ButtonBE();
						ButtonBO.GetInstance().FindById(itemsSelectionWT.matrixButtons, button.Id).Button.Clicked += new EventHandler(this.itemsSelectionWT.ButtonClicked);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Deletes the QR code images.
		/// Esse método somente será chamado para os clientes que possuem SolroMex.ClientCountryCode == 55
		/// que é o caso de clientes no Brasil.
		/// </summary>
		private void DeleteQRCodeImages()
		{
			if (SolroMex.ClientCountryCode == 55)
			{
				// Only the top level of the image folder is searched, and the name check ignores
				// case, so any file ending in "QRCode.png" is removed.
				String[] files = Directory.GetFiles(Constant.PathImage);
				foreach (String file in files)
				{
					if (file.EndsWith("QRCode.png", StringComparison.InvariantCultureIgnoreCase))
					{
						File.Delete(file);
					}
				}
			}
		}

		/// <summary>
		/// Both combos start with a transparent "[ Select ]" item at index 0. Each file list is
		/// reversed here, and LoadComboInFragments walks it from the end, so items keep the order
		/// read from disk: [a,b,c] becomes [c,b,a], and adding from the end gives a, b, c. A
		/// failure is logged and can leave a combo partly filled.
		/// </summary>
		public static void LoadComboBox()
		{
			try
			{
				// inicializa el dictionario del image combobox
				Pixbuf pixTemp = Function.GetPixbufFromDictionary(Constant.PathStyleImageColor + "transparent.png", ViewUtils.scale(40), ViewUtils.scaleHeight(40));
				ComboButtonImage = new CustomComboBoxCC();
				ComboButtonImage.OnComboClickEvent += new CustomComboBoxCC.ComboClickEvent(OnComboChanged);
				List<String> lsListImageFile = Function.ReadImageFiles(UploadImage.Icon);
				lsListImageFile.Reverse();
				ComboButtonImage.AddItem(pixTemp, "[ Select ]", 0);
				Int32 cont = 1;
				LoadComboInFragments(lsListImageFile, cont, UploadImage.Icon);
				// inicializa el dictionario del background combobox
				ComboButtonBackground = new CustomComboBoxCC();
				ComboButtonBackground.OnComboClickEvent += new CustomComboBoxCC.ComboClickEvent(OnComboChanged);
				List<String> lsListBackFile = Function.ReadImageFiles(UploadImage.Color);
				lsListBackFile.Reverse();
				ComboButtonBackground.AddItem(pixTemp, "[ Select ]", 0);
				cont = 1;
				LoadComboInFragments(lsListBackFile, cont, UploadImage.Color);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}
		/// <summary>
		/// Removes each entry it handles from subList, so the caller's list is emptied. count is
		/// not changed here, and LoadComboBox passes 1, so the 50 check never ends the loop early.
		/// The whole list is consumed and the recursive call gets an empty list and returns.
		/// </summary>
		private static void LoadComboInFragments(List<String> subList, Int32 count, UploadImage typeToLoad)
		{
			Pixbuf pixTemp;
			String itemFile = "";
			if (subList.Count > 0)
			{
				for (Int32 i = subList.Count - 1; i >= 0; i--)
				{
					if (typeToLoad == UploadImage.Icon)
					{
						// User images take priority over style images. The full-size file is
						// checked for existence, but the thumbnail is loaded from the matching
						// thumbs folder. Names found in neither place are skipped.
						if (File.Exists(Constant.PathUserItems + subList[i] + ".png"))
						{
							itemFile = Constant.PathUserItemThumbs + subList[i] + ".png";
							pixTemp = Function.GetThumbForCombo(itemFile);
						}
						else if (File.Exists(Constant.PathStyleImageIcon + subList[i] + ".png"))
						{
							itemFile = Constant.PathStyleImageIconThumbs + subList[i] + ".png";
							pixTemp = Function.GetThumbForCombo(itemFile);
						}
						else
						{
							itemFile = "NULL";
							pixTemp = null;
						}

						try
						{
							if (pixTemp != null)
							{
								// New items are indexed by the current count, so they follow the
								// "[ Select ]" entry.
								ComboButtonImage.AddItem(pixTemp, subList[i], ComboButtonImage.Count());
							}
						}
						catch (Exception ex)
						{
							Log.Write("Image Error : " + itemFile);
							Log.Write(ex);
						}
					}
					else
					{
						if (File.Exists(Constant.PathUserButtons + subList[i] + ".png"))
						{
							itemFile = Constant.PathUserButtonThumbs + subList[i] + ".png";
							pixTemp = Function.GetThumbForCombo(itemFile);
						}
						else if (File.Exists(Constant.PathStyleImageColor + subList[i] + ".png"))
						{
							itemFile = Constant.PathStyleImageColorThumbs + subList[i] + ".png";
							pixTemp = Function.GetThumbForCombo(itemFile);
						}
						else
						{
							itemFile = "NULL";
							pixTemp = null;
						}

						try
						{
							if (pixTemp != null)
							{
								ComboButtonBackground.AddItem(pixTemp, subList[i], ComboButtonBackground.Count());
							}
						}
						catch (Exception ex)
						{
							Log.Write("Image Error: " + itemFile);
							Log.Write(ex);
						}
					}

					subList.RemoveAt(i);
					if (count == 50)
					{
						break;
					}
				}

				LoadComboInFragments(subList, count, typeToLoad);
			}
		}

		/// <summary>
		/// Only the thumbnail cache is cleared; both combos keep the items already added.
		/// </summary>
		public static void UnloadComboBox()
		{
			try
			{
				ThumbDictionary.Clear();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void LoadBoardsPixbufDictionary()
		{
			// Slots 0–5 are indexed by the BoardStatus value and slot 6 holds the clock icon. A
			// status whose image is missing leaves its slot null.
			MainWindow.GlobalBoardPixbufs = new Pixbuf[7];
			Pixbuf pix;
			Pixbuf pix2;

			foreach (BoardStatus type in Enum.GetValues(typeof(BoardStatus)))
			{
				if (File.Exists(Constant.PathImageTables + ButtonBoardWT.GetColorStatus((Int32)type) + ".png"))
				{
					pix = new Pixbuf(Constant.PathImageTables + ButtonBoardWT.GetColorStatus((Int32)type) + ".png");
					// The array gets a 90×110 scaled copy, while the dictionary keeps the unscaled
					// image.
					pix2 = pix.ScaleSimple(90, 110, InterpType.Bilinear);
					MainWindow.GlobalBoardPixbufs[(int)type] = (Pixbuf)pix2.Clone();
					PixbufBoardsDictionary.Add(type, pix);
				}
			}

			// A última posição do array será do ícone "horario".
			if (File.Exists(Constant.PathImageCommonControls + "opening-hours-time.png"))
			{
				GlobalBoardPixbufs[6] = new Pixbuf(Constant.PathImageCommonControls + "opening-hours-time.png", 16, 16);
			}
		}

		/// <summary>
		/// A missing or empty zone list is replaced by the default zones, which are saved. On any
		/// failure the zone list is set to null and an error is shown.
		/// </summary>
		public static void LoadListBoardZone()
		{
			try
			{
				var boardZoneProvider = new BoardZoneProvider();
				List<BoardZoneBE> boardZones = boardZoneProvider.GetAll();
                        
				if (boardZones == null)
				{
					boardZones = BoardZoneBO.GetInstance().CreateDefaultBoardZones();
					boardZoneProvider.SaveBoardsZones(boardZones);
				}
				else if(boardZones.Count == 0)
				{
					boardZones = BoardZoneBO.GetInstance().CreateDefaultBoardZones();
					boardZoneProvider.SaveBoardsZones(boardZones);
				}

				GlobalVars.GlobalListBoardZone = boardZones;

				// Sets the highest allowed board number: Int32.MaxValue for MiniPos, 200 for
				// MonoFunction, otherwise the largest zone end, capped by MaxTableNumber when that
				// is non-zero. For example, zones ending at 50 and 120 with a limit of 100 give
				// 100.
				if (boardZones != null)
				{
					if (SolroMex.XDProgram == XDProg.MiniPos)
					{
						GlobalVars.GlobalMaxBoardNumber = Int32.MaxValue;
					}
					else if (SolroMex.XDProgram == XDProg.MonoFunction)
					{
						GlobalVars.GlobalMaxBoardNumber = 200;
					}
					else if (SolroMex.MaxTableNumber == 0)
					{
						GlobalVars.GlobalMaxBoardNumber = boardZones.Select(n => n.FinalValue).Max();
					}
					else
					{
						GlobalVars.GlobalMaxBoardNumber = boardZones.Select(n => n.FinalValue).Max();
						GlobalVars.GlobalMaxBoardNumber = GlobalVars.GlobalMaxBoardNumber > SolroMex.MaxTableNumber ? SolroMex.MaxTableNumber : GlobalVars.GlobalMaxBoardNumber;
					}

					Console.WriteLine("MaxBoardNumber: " + GlobalVars.GlobalMaxBoardNumber);
				}
			}
			catch (Exception ex)
			{
				GlobalVars.GlobalListBoardZone = null;
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(8600));
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Zones are loaded only if not yet present. The board and configuration lists are loaded
		/// before the list of all boards and the board buttons are built. A failure creating the
		/// front-window controller, which is skipped under AnyPos, is logged and loading goes on.
		/// </summary>
		public void LoadBoards()
		{
			var sw = new Stopwatch();
			sw.Start();

			if (GlobalVars.GlobalListBoardZone == null)
			{
				Console.WriteLine(sw.Elapsed.Seconds + "." + sw.Elapsed.Milliseconds + " LoadBoards : BoardZone ....");
				MainWindow.LoadListBoardZone();
			}

			Console.WriteLine(sw.Elapsed.Seconds + "." + sw.Elapsed.Milliseconds + " LoadBoards : AllBoards ....");
			GlobalVars.GlobalListBoardsBD = SaleZoneAreaObjectBO.GetInstance().GetAllSaleZoneAreaObjectFaster();
			GlobalVars.GlobalListBoardsConfig = new SaleZoneAreaObjectConfigProvider().GetAll();

			if (SolroMex.XDProgram != XDProg.AnyPos)
			{
				try
				{
					fWController = new RVCControllerBO(this);
				}
				catch (Exception ex)
				{
					Log.Write(ex);
				}
			}

			Console.WriteLine(sw.Elapsed.Seconds + "." + sw.Elapsed.Milliseconds + " LoadBoards : ListAllBoards ....");
			GlobalVars.GlobalListAllBoards = TablesBO.GetInstance().CreateListAllBoards();

			Console.WriteLine(sw.Elapsed.Seconds + "." + sw.Elapsed.Milliseconds + " LoadBoards : ListAllBoards ....");
			TablesBO.GetInstance().InitializeAllButtons();

			Console.WriteLine(sw.Elapsed.Seconds + "." + sw.Elapsed.Milliseconds + " LoadBoards : done!");
			sw.Stop();
		}

		public static List<BoardZoneBE> GetListBoardZone()
		{
			return GlobalVars.GlobalListBoardZone;
		}

		/// <summary>
		/// Replaces the whole function-password dictionary rather than merging into it.
		/// </summary>
		public static void LoadXConfigFunctionPasswords()
		{
			GlobalVars.GlobalDicFunctionPasswords = new FunctionPasswordProvider().GetAllWithDictionary();
		}
	}
	#endregion
}
