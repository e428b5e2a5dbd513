/*
 * Handles sales-screen buttons. These clock employees in and out, open the customer, receipt,
 * kitchen-message, pizza, table-name, attribute-search and card dialogs, and show one bar's daily
 * total. They also print a licence certificate image, start tax-free billing, and print order and
 * bill tickets. Most handlers first check the global board and employee numbers, through the
 * ValidateBoardEmployee helpers or by direct comparison. They then build a dialog, and nothing
 * more is called on it here. State comes from GlobalVars, IniFile and mainWindow. ENVIA_PRINT and
 * FCONTA_PRINT print on a BackgroundWorker, with ShowPrintWorkerError reporting anything DoWork
 * lets escape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

using Gtk;

using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Repository;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using static XRest.SkinUtilsUI.Background;
using static XRest.SkinUtilsUI.Font;
using System.Drawing;
using System.Drawing.Printing;

using Entity = RalnoRa.Entities.Entity;
using XRest.DFeIssueHub;

namespace XRest
{
	public partial class ItemsSelectionWT : BinContainer
	{
		#region FUNCTIONS

		#region PONTOENTRADA
		/// <summary>
		/// Records a clock movement for one employee, reached by one of three paths. With
		/// indicateUser false, the logged-in GlobalEmployeeNumber is used. With indicateUser and
		/// simpleMode, an id is typed on the numeric keyboard and checked by password. With
		/// indicateUser and no simpleMode, UserLoginWT takes over. A record is written only when
		/// the final id is positive and the repository accepts the movement.
		/// </summary>
		public void PONTO(EmployeMovementType movement, bool indicateUser = false, bool simpleMode = true)
		{
			int selectedEmployeeId = GlobalVars.GlobalEmployeeNumber;

			if (indicateUser && simpleMode)
			{
				XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(mainWindow, Language.Translate(10325));
				// The keyboard result is cast to int and used directly as the employee id.
				selectedEmployeeId = (int)numericKeyboard.Run();

				// SingleOrDefault throws when two users share the id; that exception is not caught
				// in this method.
				UserBE employee = GlobalVars.GlobalListEmployee.SingleOrDefault(u => u.Id == selectedEmployeeId);
				if (employee == null)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2056));
					return;
				}

				// An employee with a null or empty password skips the prompt, so the typed id is
				// kept as is.
				if (!String.IsNullOrEmpty(employee.Password))
				{
					PasswordUI tmpPasswordUi = null;
					// Each rejected or cancelled attempt sets the id to -1, and an accepted one
					// restores the employee id and leaves the loop. After three failures the id
					// stays -1, so the positive-id check below falls to its final warning branch.
					for (int i = 0; i < 3; i++)
					{
						tmpPasswordUi = new PasswordUI(mainWindow, employee.Password);
						tmpPasswordUi.ShowAll();

						int resp = tmpPasswordUi.Run();
						if (resp != (int)ResponseType.Accept)
						{
							selectedEmployeeId = -1;
						}
						else
						{
							selectedEmployeeId = employee.Id;
							break;
						}
					}

					tmpPasswordUi.Destroy();
					tmpPasswordUi.Dispose();
				}
			}

			if (indicateUser && !simpleMode)
			{
				// UserLoginWT receives the movement and takes over; this method returns without
				// writing any record itself.
				UserLoginWT loginUser = new UserLoginWT(mainWindow, mainWindow, GlobalVars.GlobalEmployeeNumber, false, movement);
				loginUser.ShowAll();
				return;
			}


			// Zero or negative means no usable employee: none logged in, or all password attempts
			// failed.
			if (selectedEmployeeId > 0)
			{
				try
				{
					EmployeeCheckingRepository employeeCheckRepository = new EmployeeCheckingRepository();
					EmployeeCheckingBE employeeCheck = new EmployeeCheckingBE();
					// One timestamp feeds both the stored record and the printed ticket, so they
					// show the same time.
					DateTime currentDateTime = DateTime.Now;
					employeeCheck.Date = currentDateTime;
					employeeCheck.EmployeeId = selectedEmployeeId;
					employeeCheck.MovementType = movement;

					// When the movement is rejected, the warning depends on direction: Enter shows
					// message 349 and any other movement shows 350.
					if (employeeCheckRepository.ValidateEmployeeMovement(selectedEmployeeId, movement))
					{
						// Wait blocks the UI thread until the insert ends. A failed insert
						// surfaces as an exception in the catch below, before any ticket or
						// success message.
						employeeCheckRepository.CreateAsync(employeeCheck).Wait();

						// The ini value is compared case-sensitively, so only the exact text
						// "TRUE" turns the ticket on.
						if (IniFile.EmployeeCheckPrint == "TRUE")
						{
							XCPrintSystem.PrintFunctionUSERCHECK(IniFile.Terminal, selectedEmployeeId, currentDateTime, movement);
						}

						MessageDG.ShowSuccess(mainWindow, Constant.ApplicationName,
							Language.Translate(14390));
					}
					else
					if (movement == EmployeMovementType.Enter)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName,
							Language.Translate(349));
					}
					else
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName,
							Language.Translate(350));
					}
				}
				catch (Exception ex)
				{
					MessageDG.ShowError(mainWindow, Constant.ApplicationName,
						Language.Translate(351));
					Log.Write(ex);
				}
			}
			else
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName,
						Language.Translate(2004));
			}
		}
		#endregion

		/// <summary>
		/// Opens the customer data UI only when the current board and employee pass
		/// ValidateBoardEmployeeRedirect.
		/// </summary>
		public void CUSTOMERDATA()
		{
			if (ValidateBoardEmployeeRedirect(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber))
			{
				CustomerDataUIResolver.Create(mainWindow);
			}
		}

		#region INVOICECUSTOMERCTRLTMP
		public void INVOICECUSTOMERTMP()
		{
			if (ValidateBoardEmployeeRedirect(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber))
			{
				// The dialog is only constructed; the reference is dropped and nothing else is
				// called on it.
				CustomerTempUI tmpCustomerDataDG = new CustomerTempUI(mainWindow, true);
			}
		}
		#endregion

		#region INVOICECUSTOMERCLONETMP
		public void INVOICECUSTOMERCLONETMP()
		{
			if (ValidateBoardEmployeeRedirect(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber))
			{
				CustomerTempCloneUI tmpCustomerDataDG = new CustomerTempCloneUI(mainWindow);
			}
		}
		#endregion

		#region RECEIPT
		/// <summary>
		/// The active-protection check runs first and ends the method with its restriction message.
		/// Only after it passes is the document type looked up.
		/// </summary>
		private void RECEIPTS()
		{
			if (!FunctionValidation.ValidateFunctionActiveProtection())
			{
				MessageDG.ShowExclamation(mainWindow, Language.Translate(4078), SolroMex.GetActiveProtectionRestrictionMessage());
				return;
			}

			// Takes the first configured document type whose InvoiceType is exactly "RE"; when
			// there is none, a warning is shown instead.
			XConfigDocumentsTypesBE documentTypeReceipt = GlobalVars.
															GlobalListXConfigDocumentsTypes.
															Where(o => o.InvoiceType == "RE").
															FirstOrDefault();

			if (documentTypeReceipt != null)
			{
				DocumentUI documents = new DocumentUI(mainWindow, documentTypeReceipt);
				// Both flags are set after construction, on the instance the constructor built.
				documents.ShowCustomerBalance = true;
				documents.ShowObservation = true;
			}
			else
			{
				MessageDG.ShowExclamation(mainWindow, Language.Translate(14338), Language.Translate(14339));
			}
		}
		#endregion

		#region KITCHENMESSAGE
		/// <summary>
		/// buttonParameter is a comma-separated list of positions from 1 to 20, and each valid
		/// entry sets the matching slot of a 20-flag array. For example, "3,x,25,1" sets slots 2
		/// and 0 and ignores "x" and 25. An empty parameter leaves the array null.
		/// </summary>
		private void KITCHENMESSAGE(string buttonParameter)
		{
			bool[] arrayColorMessage = null;

			if (!String.IsNullOrEmpty(buttonParameter))
			{
				arrayColorMessage = new bool[20];
				string[] arrayButtonParam = buttonParameter.Split(',');
				if (arrayButtonParam != null && arrayButtonParam.Length > 0)
				{
					int intParam = 0;
					for (int iPos = 0; iPos < arrayButtonParam.Length; iPos++)
					{
						if (int.TryParse(arrayButtonParam[iPos], out intParam) && intParam >= 1 && intParam <= 20)
						{
							arrayColorMessage[intParam - 1] = true;
						}
					}
				}
			}

			// The employee check comes before the board check, so with neither set only the
			// employee warning appears.
			if (GlobalVars.GlobalEmployeeNumber <= 0)
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
				return;
			}

			if (GlobalVars.GlobalBoardNumber <= 0)
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2003));
				return;
			}

			ItemBE itemBE = null;
			DocumentBodyBE tempBody = null;
			// Any failure while reading the selected grid row, including duplicate item keys in
			// SingleOrDefault, leaves itemBE null. The dialog then opens without an item.
			try
			{
				tempBody = this.dataGridListView.GetSelectedDocument();
				if (tempBody != null)
				{
					itemBE = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == tempBody.ItemKeyId);
				}
			}
			catch (Exception)
			{
				itemBE = null;
			}

			KitchenMessageUI kitchenMessage = new KitchenMessageUI(mainWindow, itemBE, arrayColorMessage);
		}
		#endregion

		#region PIZZA
		/// <summary>
		/// Uses the current database when no data context is passed.
		/// </summary>
		public void PIZZA(int boardNumber, int employeeNumber, ItemBE item, DbUniversal dataContext = null)
		{

			if (ValidateBoardEmployeeMessage(boardNumber, employeeNumber))
			{
				PizzaSelectionUI pizza = new PizzaSelectionUI(mainWindow, item, false, null, boardNumber, dataContext ?? RalnoRa.Data.Db.CurrentDatabase);
			}
		}
		#endregion

		#region CONSBAR

		public void CONSBAR(int barId, DateTime consultingDate)
		{
			// The window is created before the try so that the catch can destroy it.
			Window consBarWin = new Window(WindowType.Toplevel);

			try
			{
				int windowWidth = ViewUtils.scale(400);
				int windowHeight = ViewUtils.scaleHeight(200);
				decimal totalAmount = 0;

				// Sums one bar's lines for one calendar day from DocumentsBodys and
				// DocBodysManual, each line net of its percentage discount. A line counts plus
				// when its type's CashierFlow is 1 and minus when it is 2; other flows and
				// unmatched types count as zero. For example, Total 50 with DiscountValue 10 gives
				// 50 - 50 * 0.10 = 45, and under flow 2 it adds -45.
				string sqlStatement =
				@"SELECT IFNULL(SUM(CASE
									WHEN Doctype.CashierFlow = 1 THEN( View1.Total ) 
									WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( View1.Total ) )
									ELSE 0.00
									END),0) AS Total
								FROM (
									SELECT ( ( Total + 0.000000 ) - ( ( Total + 0.000000 ) * ( ROUND( DiscountValue, 3 ) / 100.00 ) ) ) AS Total, 
										DocumentTypeId
									FROM DocumentsBodys AS DB
									WHERE Bar = " + barId + " AND date( CreationDate ) = date( '" + consultingDate.ToString("yyyy-MM-dd") + @"' )
									UNION ALL
									SELECT ( ( Total + 0.000000 ) - ( ( Total + 0.000000 ) * ( ROUND( DiscountValue, 3 ) / 100.00 ) ) ) AS Total, 
										DocumentTypeId
									FROM DocBodysManual AS DB 
									WHERE Bar = " + barId + " AND date( CreationDate ) = date( '" + consultingDate.ToString("yyyy-MM-dd") + @"' ) 
								) AS View1
								LEFT JOIN XConfigDocumentsTypes AS DocType ON DocType.Id = View1.DocumentTypeId; ";

				// IFNULL turns a day with no lines into 0, so a returned row shows 0.00 rather
				// than the warning.
				DataRow dataRow = Db.CurrentDatabase.GetDataRow(sqlStatement);
				if (dataRow != null && dataRow["Total"] != DBNull.Value)
				{
					totalAmount = StringUtils.StringToDecimal(dataRow["Total"]);
				}
				else
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44665));
					return;
				}

				// An undecorated, modal utility window centred on mainWindow; the exit button
				// below is its only close control.
				consBarWin.Decorated = false;
				consBarWin.WidthRequest = windowWidth;
				consBarWin.HeightRequest = windowHeight;
				consBarWin.WindowPosition = WindowPosition.CenterOnParent;
				consBarWin.TypeHint = Gdk.WindowTypeHint.Utility;
				consBarWin.TransientFor = mainWindow;
				consBarWin.Modal = true;



				// A Fixed container painted to the window size holds one VBox, which stacks the
				// bar id row, the total row and the exit button.
				Fixed fixedContainer = new Fixed();
				SetFixedBackgroundColor(fixedContainer, windowWidth, windowHeight);
				consBarWin.Add(fixedContainer);

				VBox consulting = new VBox();
				consulting.WidthRequest = windowWidth;
				consulting.HeightRequest = windowHeight;
				consulting.BorderWidth = (uint)ViewUtils.scaleHeight(15);
				fixedContainer.Put(consulting, 0, 0);

				HBox hboxIdTable = new HBox(false, 6);
				consulting.PackStart(hboxIdTable, true, true, 0);

				Label labelTable = new Label();
				SetLabelFont(labelTable);
				labelTable.Xalign = 0;
				labelTable.UseMarkup = true;
				labelTable.LabelProp = ("<span size='25000'>" + Language.Translate(44666) + ": </span>");
				hboxIdTable.PackStart(labelTable, false, false, 0);

				Label labelTableId = new Label();
				SetLabelFont(labelTableId);
				labelTableId.Xalign = 1;
				labelTableId.UseMarkup = true;
				labelTableId.LabelProp = ("<span size='25000'>" + barId.ToString() + "</span>");
				hboxIdTable.PackStart(labelTableId, true, true, 0);

				HBox hboxValueBar = new HBox(false, 6);
				consulting.PackStart(hboxValueBar, true, true, 0);

				Label labelTotalBar = new Label();
				SetLabelFont(labelTotalBar);
				labelTotalBar.Xalign = 0;
				labelTotalBar.UseMarkup = true;
				labelTotalBar.LabelProp = ("<span size='25000'>" + Language.Translate(30798) + ":</span>");
				hboxValueBar.PackStart(labelTotalBar, false, false, 0);

				Label labelTotalBarVal = new Label();
				SetLabelFont(labelTotalBarVal);
				labelTotalBarVal.Xalign = 1;
				labelTotalBarVal.UseMarkup = true;
				// N2 formats with two decimals and the current culture's separators.
				labelTotalBarVal.LabelProp = ("<span size='25000'>" + totalAmount.ToString("N2") + "</span>");
				hboxValueBar.PackStart(labelTotalBarVal, true, true, 0);

				XDctrButtonWT btnExit = new XDctrButtonWT(ButtonType.BtnExit);
				btnExit.HeightRequest = ViewUtils.scale(35);
				// The exit handler destroys and disposes the window it closes over.
				btnExit.Clicked += (sender) =>
				{
					consBarWin.Destroy();
					consBarWin.Dispose();
				};
				consulting.PackStart(btnExit);

				consBarWin.ShowAll();

			}
			catch (Exception ex)
			{
				Log.Write(ex);
				if (consBarWin != null)
				{
					consBarWin.Destroy();
					consBarWin.Dispose();
				}
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44672));
			}
		}

		#endregion

		#region TABLENAME
		/// <summary>
		/// The dialog gets the main window, its FWController and the current global board number.
		/// </summary>
		public void TABLENAME()
		{
			ChangeTableNameUI changeTableName = new ChangeTableNameUI(mainWindow, mainWindow.FWController, GlobalVars.GlobalBoardNumber);
			changeTableName.ShowAll();
		}
		#endregion

		#region PRINT_CERTIFICATE
		/// <summary>
		/// Draws client and licence details onto the embedded certificate image at fixed pixel
		/// positions. It saves the result as final_certificate.png in the working directory, then
		/// prints that file stretched to the full page bounds.
		/// </summary>
		public void PRINT_CERTIFICATE()
		{
			Bitmap bmp = new Bitmap(System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("XRest.Resources.Images.certificate.png"));
			string outputFile = "final_certificate.png";

			string clientComercialName = SolroMex.ClientComercialName;
			string clientFiscalName = SolroMex.ClientFiscalName;
			string softLicenceType = SolroMex.XDProgram + " " + SolroMex.XDProgramLine;
			string softCertificateNumber = "nº " + Constant.SoftwareCertificateNumber;

			string softLicenceNumber = "Licença Nº " + SolroMex.Number;
			string softValidOwner = String.IsNullOrEmpty(SolroMex.SubPartnerName) ? SolroMex.PartnerName : SolroMex.SubPartnerName;

			System.Globalization.CultureInfo FormatCulture = System.Globalization.CultureInfo.CreateSpecificCulture("pt-PT");
			// The date is the two-digit day, then " de ", then the month name and year formatted
			// with pt-PT.
			string validUntil = SolroMex.XDActiveProtectionDate.ToString("dd") + " de " + SolroMex.XDActiveProtectionDate.ToString("MMMM yyyy", FormatCulture);

			// Each size is tripled when Platform.IsX11 is true; for example, 24 becomes 72 for the
			// commercial name.
			int iFontSize = 24 * (Platform.IsX11 ? 3 : 1);
			int iFontSubSize = 14 * (Platform.IsX11 ? 3 : 1);
			int iFontSub2Size = 12 * (Platform.IsX11 ? 3 : 1);
			int iFontSub3Size = 9 * (Platform.IsX11 ? 3 : 1);

			// Ificações fixas para o texto a ser inserido - em função do ficheiro disponibilizado no projeto
			int iRectangleHeight = 120;
			int iFirstPos = 1680;
			// Each box spans the full image width and is 120 pixels tall, placed at an offset from
			// 1680. The sixth box, for example, starts at 1680 + 1088 = 2768, and text is centred
			// both ways inside it.
			Rectangle rectFirstText = new Rectangle(0, iFirstPos, bmp.Width, iRectangleHeight);
			Rectangle rectSecondText = new Rectangle(0, iFirstPos + 91, bmp.Width, iRectangleHeight);
			Rectangle rectThirdText = new Rectangle(0, iFirstPos + 686, bmp.Width, iRectangleHeight);
			Rectangle rectFourthText = new Rectangle(0, iFirstPos + 802, bmp.Width, iRectangleHeight);
			Rectangle rectFifthText = new Rectangle(0, iFirstPos + 946, bmp.Width, iRectangleHeight);
			Rectangle rectSixthText = new Rectangle(0, iFirstPos + 1088, bmp.Width, iRectangleHeight);

			using (var graphics = System.Drawing.Graphics.FromImage(bmp))
			{
				var font = new System.Drawing.Font("Verdana Bold", iFontSize);
				var font2 = new System.Drawing.Font("Verdana", iFontSubSize);
				var fontBold = new System.Drawing.Font("Arial", iFontSub2Size, System.Drawing.FontStyle.Bold);
				var fontDate = new System.Drawing.Font("Arial", iFontSub3Size, System.Drawing.FontStyle.Regular);
				var stringFormat = new StringFormat();
				stringFormat.Alignment = StringAlignment.Center;
				stringFormat.LineAlignment = StringAlignment.Center;
				graphics.DrawString(clientComercialName, font, System.Drawing.Brushes.Black, rectFirstText, stringFormat);
				graphics.DrawString(clientFiscalName, font2, System.Drawing.Brushes.Gray, rectSecondText, stringFormat);
				graphics.DrawString(softLicenceType, fontBold, System.Drawing.Brushes.Black, rectThirdText, stringFormat);
				graphics.DrawString(softLicenceNumber, fontBold, System.Drawing.Brushes.Black, rectFourthText, stringFormat);
				graphics.DrawString(softValidOwner, fontBold, System.Drawing.Brushes.Black, rectFifthText, stringFormat);
				graphics.DrawString(validUntil, fontBold, System.Drawing.Brushes.Black, rectSixthText, stringFormat);
				// The certificate number is drawn from a fixed point rather than centred in a box.
				graphics.DrawString(softCertificateNumber, fontDate, System.Drawing.Brushes.Gray, 1301, 2460);
			}

			// printer certificate
			if (System.IO.File.Exists(outputFile))
			{
				System.IO.File.Delete(outputFile);
			}

			bmp.Save(outputFile);
			PrintDocument printCertificate = new PrintDocument();
			printCertificate.PrintPage += delegate (object sender, PrintPageEventArgs args)
			{
				// The page handler reloads the saved file instead of drawing bmp, and disposes the
				// loaded image after drawing.
				using (System.Drawing.Image bmp2 = System.Drawing.Image.FromFile(outputFile))
				{
					args.Graphics.DrawImage(bmp2, args.PageBounds);
				}
			};

			// With default printer settings, PrintDocument sends the page to the system default
			// printer.
			printCertificate.Print();
		}
		#endregion

		#region FindByAttributes
		/// <summary>
		/// Opens the attribute search only when the ItemAttribute licence module is active;
		/// otherwise a warning is shown.
		/// </summary>
		public void FINDBYATTRIBUTE()
		{
			if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ItemAttribute))
			{
				ItemAttributeSearchUI win = new ItemAttributeSearchUI(mainWindow);
				win.ShowAll();
			}
			else
			{
				MessageDG.ShowExclamation(mainWindow, Language.Translate(35926), Language.Translate(44680));
			}
		}
		#endregion

		#region Faturação tax free
		/// <summary>
		/// Gates run in order: the licence module, the SalesGoodsOutflowDocument permission, then a
		/// nonzero board and employee that also pass ValidateBoardEmployeeException. Lines from the
		/// terminal's temporary body table and from TmpDocumentsTables are gathered and passed to
		/// ValidateTaxFree. When the user confirms in TaxFreeGenerateUI, the sale continues in
		/// MULTIPAYMENT.
		/// </summary>
		private void TAXFREE()
		{
			if (!SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.TaxFreeConnection))
			{
				MessageDG.ShowInfo(mainWindow,
					Language.Translate(62),
					Language.Translate(14124));
				return;
			}

			if (!Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.SalesGoodsOutflowDocument))
			{
				MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
				return;
			}

			if (mainWindow.GetCurrentBoardNumber() != 0 && mainWindow.GetCurrentEmployeeNumber() != 0
				&& ValidateBoardEmployeeException(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber()))
			{
				// A customer chooser opens only when the global customer's Vat equals this fixed
				// value. Its result is not read; the steps below use GlobalVars.GlobalCustomer.
				if (GlobalVars.GlobalCustomer.Vat == "999999990")
				{
					CustomerChooserUI chooseCustomer = new CustomerChooserUI(string.Empty, mainWindow, true, DialogFlags.Modal);
					chooseCustomer.Run();
				}

				TaxFreeManager tfManager = new TaxFreeManager();
				bool validTaxFree = false;
				List<Tuple<string, DocumentBodyBE>> allDocBodys = new List<Tuple<string, DocumentBodyBE>>();
				List<Tuple<string, DocumentBodyBE>> allTaxFreeDocBodys = new List<Tuple<string, DocumentBodyBE>>();
				TaxFreeSettings tfSettings = new TaxFreeSettings();
				// Exceptions are logged and their message is shown. validTaxFree then stays false,
				// so no tax-free dialog follows.
				try
				{
					string bodyTableName = "TmpDocumentsBodys" + IniFile.Terminal;
					new ConfigProvider().Get(tfSettings);

					SalesDocumentProvider saleDocProvider = new SalesDocumentProvider();
					XConfigDocumentsTypesBE documentType = documentController
															.GetDocumentTypeObjectToApply(mainWindow.GetCurrentBoardNumber(),
																						  mainWindow.GetCurrentEmployeeNumber());
					// Both queries are filtered by the current board, and each line is paired with
					// a table name in the tuple.
					List<DocumentBodyBE> bodys = saleDocProvider.GetAllTableDocuments(bodyTableName,
																					  mainWindow.GetCurrentBoardNumber());
					foreach (DocumentBodyBE item in bodys)
					{
						allDocBodys.Add(new Tuple<string, DocumentBodyBE>(bodyTableName, item));
					}

					List<DocumentBodyBE> tableBodys = saleDocProvider.GetAllTableDocuments("TmpDocumentsTables",
																						   mainWindow.GetCurrentBoardNumber());
					foreach (DocumentBodyBE item in tableBodys)
					{
						allDocBodys.Add(new Tuple<string, DocumentBodyBE>(bodyTableName, item));
					}

					// ValidateTaxFree returns, through the out list, the subset of lines it treats
					// as tax free.
					validTaxFree = tfManager.ValidateTaxFree(documentType, tfSettings, allDocBodys, out allTaxFreeDocBodys);
				}
				catch (Exception ex)
				{
					Log.Write(ex);
					MessageDG.ShowError(mainWindow, String.Empty, ex.Message);
				}
				if (validTaxFree)
				{
					TaxFreeGenerateUI taxFreeGen = new TaxFreeGenerateUI(mainWindow, GlobalVars.GlobalCustomer, allTaxFreeDocBodys);
					taxFreeGen.Run();
					if (taxFreeGen.Response == MessageDG.MessageResponse.Ok)
					{
						MainWindow.GlobalDocumentExtraInfo = taxFreeGen.ExtraInfo;
						// ExtraInfo is assigned first, so OriginalTaxes is set on the object just
						// taken from the dialog.
						MainWindow.GlobalDocumentExtraInfo.OriginalTaxes = tfManager.CalculateNewTaxes(allTaxFreeDocBodys, allDocBodys, tfSettings);
						if (MainWindow.GlobalDocumentExtraInfo.InvoiceEntity != null)
						{
							// An invoice entity chosen in the dialog replaces the current customer
							// before payment starts.
							MainWindow.SetCustomer(MainWindow.GlobalDocumentExtraInfo.InvoiceEntity);
						}
						MULTIPAYMENT();
					}
				}
			}
			else
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2003));
			}
		}

		#endregion

		#region Gerar NFE e DANFE

		/// <summary>
		/// Only constructs the hub window in ContractNFe mode.
		/// </summary>
		public void NfeIssueContract()
		{
			DFeIssueHubUI window = new DFeIssueHubUI(mainWindow, DFeIssueHubUIMode.ContractNFe);
		}

		/// <summary>
		/// Only constructs the hub window in GoodsReturn mode.
		/// </summary>
		public void NfceReturn()
		{
			DFeIssueHubUI window = new DFeIssueHubUI(mainWindow, DFeIssueHubUIMode.GoodsReturn);
		}
		#endregion

		#region Credit Cards
		/// <summary>
		/// buttonParameter is either one number or two numbers separated by ";". The first is the
		/// initial payment and the second is the card value. For example, "10;5" gives 10 and 5,
		/// and "10" gives 10 and 0.
		/// </summary>
		public void CARDCRED(string buttonParameter)
		{
			if (!ValidateBoardEmployeeMessage(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber))
			{
				return;
			}
			decimal initValuePayment = 0;
			decimal valuePaymentCC = 0;

			if (!string.IsNullOrEmpty(buttonParameter))
			{
				if (buttonParameter.Contains(";"))
				{
					string[] paramList = buttonParameter.Split(';');

					if (paramList != null && paramList.Length >= 1)
					{
						// StringToDecimalIgnoreErrors is used so that malformed text does not stop
						// the dialog from opening.
						initValuePayment = StringUtils.StringToDecimalIgnoreErrors(paramList[0]);
					}
					if (paramList != null && paramList.Length >= 2)
					{
						valuePaymentCC = StringUtils.StringToDecimalIgnoreErrors(paramList[1]);
					}
				}
				else
				{
					initValuePayment = StringUtils.StringToDecimalIgnoreErrors(buttonParameter);
				}
			}

			CheckingAccountCardsUI cardUI = new CheckingAccountCardsUI(mainWindow,
																	   GlobalVars.GlobalBoardNumber,
																	   initValuePayment,
																	   valuePaymentCC);
		}
		#endregion

		#region ENVIA_PRINT
		public void ENVIA_PRINT()
		{
			try
			{
				// Prints the order ticket from the terminal's temporary body lines, sorted by
				// description and carrying each line's Deleted flag, with the current employee.
				var t = new BackgroundWorker();
				t.DoWork += delegate
				{
					var dataTable = new DataTable();
					// The query runs on the BackgroundWorker thread, and the per-terminal table
					// name follows the same pattern as in TAXFREE. An exception thrown inside
					// DoWork is logged and shown by RunWorkerCompleted; the surrounding catch
					// only covers creating and starting the worker.
					dataTable = Db.CurrentDatabase.GetDataTable($@"SELECT ItemKeyId, ItemDescription, Quantity, OrderNumber, CreationUserId, SaleZoneAreaObjectId, Deleted
																	FROM TmpDocumentsBodys{IniFile.Terminal.ToString()}
																	ORDER BY ItemDescription;");

					XCPrintSystem.PrintFunctionENVIA(IniFile.Terminal, dataTable, null, GlobalVars.GlobalEmployeeNumber, null);
				};
				t.RunWorkerCompleted += ShowPrintWorkerError;
				t.RunWorkerAsync();
			}
			catch (Exception ex)
			{
				// Invoke moves the error dialog onto the GTK main loop.
				Gtk.Application.Invoke(delegate
				{
					MessageDG.ShowError(mainWindow,
						Constant.ApplicationName,
						Language.Translate(2011) + ex.Message.ToString());
				});
			}
		}

		#endregion

		#region FCONTA_PRINT
		/// <summary>
		/// Prints a closed bill on a worker thread. The document is printed first, then the passed
		/// voucher if any, then each payment voucher with value left, and finally the coupon offer
		/// when the global flag is set.
		/// </summary>
		public void FCONTA_PRINT(DocumentHeaderBE document,
						   List<DocumentBodyBE> bodys,
						   decimal delivered, decimal exchange,
						   string dataTable, string obs, string headersTable,
						   XConfigDocumentsSeriesBE xconfigDocumentSerie, 
						   XConfigDocumentsTypesBE xconfigDocumentType,
						   SaleZoneAreaObjectBE szao, UserBE user, Entity entity,
						   DeliveryPrintBE deliveryPrinter = null, Voucher voucher = null,
						   List<BusinessAccountLedgerBE> directCashierProducts = null)
		{
			try
			{
				var t = new BackgroundWorker();
				t.DoWork += delegate
				{
					try
					{
						// user is passed in two argument positions, with fixed false values for
						// the other flags.
						XCPrintSystem.PrintFunctionFCONTA(IniFile.Terminal,
																document,
																bodys,
																delivered,
																exchange,
																dataTable,
																obs,
																false,
																headersTable,
																xconfigDocumentSerie,
																xconfigDocumentType,
																szao,
																user,
																entity,
																user,
																deliveryPrinter,
																false,
																directCashierProducts
																);

						// The voucher passed in is printed with the same sale zone object and user
						// as the bill.
						if (voucher != null)
						{
							XCPrintSystem.PrintVoucher(voucher, szao, user);
						}
						foreach (InvoicePaymentDetailsBE invoicePayment in document.InvoicePaymentDetailsList)
						{
							// A voucher used in payment is printed again only when RemainingValue
							// exceeds TotalToSpend. For example, 30 remaining and 20 spent leaves
							// 10 and prints, while 20 and 20 leaves 0 and is skipped.
							if (invoicePayment.VoucherPaymentDetail != null
								&& invoicePayment.VoucherPaymentDetail.Guid != Guid.Empty
								&& invoicePayment.VoucherPaymentDetail.Voucher != null
								&& (invoicePayment.VoucherPaymentDetail.Voucher.RemainingValue -
									invoicePayment.VoucherPaymentDetail.Voucher.TotalToSpend) > 0
								)
							{
								XCPrintSystem.PrintVoucher(invoicePayment.VoucherPaymentDetail.Voucher, szao, user);
							}
						}
                    }
					catch (Exception ex)
					{
						// Errors inside this block are shown on the GTK main loop under title 65,
						// and the worker then goes on to the coupon step.
						Gtk.Application.Invoke(delegate
						{
							MessageDG.ShowError(mainWindow,
											Language.Translate(65),
											Language.Translate(2011) + " " + ex.Message);
						});
					}

                    // This block sits outside the inner try. The flag is cleared only after
                    // PrintCouponOffer returns, so if the offer print throws, the flag stays set
                    // for the next bill, and RunWorkerCompleted logs and shows the error.
                    if (GlobalVars.GlobalCouponOffer)
                    {
                        // The closing user is looked up by CloseUserId; FirstOrDefault passes null
                        // when no employee matches.
                        SecondInvoicePrintDG.PrintCouponOffer(document, GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == document.CloseUserId));
                        GlobalVars.GlobalCouponOffer = false;
                    }
                };
				t.RunWorkerCompleted += ShowPrintWorkerError;
				t.RunWorkerAsync();
			}
			catch (Exception ex)
			{
				Gtk.Application.Invoke(delegate
				{
					MessageDG.ShowError(mainWindow,
										Constant.ApplicationName,
										Language.Translate(2011) + ex.Message.ToString());
				});
			}
		}

		/// <summary>
		/// Logs and shows an exception thrown in a print worker's DoWork.
		/// </summary>
		private void ShowPrintWorkerError(object sender, RunWorkerCompletedEventArgs e)
		{
			// e.Error is set only when DoWork threw. Invoke shows the dialog on the GTK main loop,
			// whichever thread raised the event.
			if (e.Error != null)
			{
				Log.Write(e.Error);
				Gtk.Application.Invoke(delegate
				{
					MessageDG.ShowError(mainWindow,
						Constant.ApplicationName,
						Language.Translate(2011) + e.Error.Message);
				});
			}
		}
		#endregion

		#endregion
	}
}
