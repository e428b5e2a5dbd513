/*
 * Applies whole-bill percentage discounts, opens daily invoice and movement report dialogs, lists
 * open tables, and starts bill splits for the item selection window. The discount methods set the
 * global discount percentage, clear the global discount value, call UpdateDiscounts, and then save
 * a board record with a recomputed total. MABERTAS shows a date dialog; its OK handler groups
 * document lines by board and then by creating user into a DataTable, and offers to print it.
 * While that handler runs, MainWindow.MABERTAS_FLAG is true. DIVCONTA and DIVCONTA_N call ENVIA
 * when the terminal's temporary body table has lines for the board, check the documentController
 * totals, ask for a number of divisions and construct DivAccountUI.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;

using System.Media;

using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


using Gtk;

using Stream = System.IO.Stream;
using System.Security.Permissions;
using System.Net.NetworkInformation;
using NLog;
using XRest.DivAccount;
namespace XRest
{
	public partial class ItemsSelectionWT
	{
#region DISCOUNTS

		#region DESCONTO

		/// <summary>
		/// The percentage comes from the first available of these sources: the typed digit buffer,
		/// then discountPercentage, then, when that is -1, a DiscountDG dialog. Wine and beverage
		/// lines are excluded from the discounted base. For example, docTotal 100, wineTotal 20 and
		/// 10% give 100 - 80 × 0.10 = 92. ClearBufferDigit runs at the end on every path, including
		/// failed validation or permission checks.
		/// </summary>
		public void DESCONTO(int boardNumber, int employeeNumber, decimal discountPercentage)
		{
			// When this validation fails, nothing else happens except clearing the digit buffer.
			if (ValidateBoardEmployeeMessage(boardNumber, employeeNumber)) 
			{
				if (!Function.ValidatePermission(employeeNumber, Permission.Discounts)) 
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(57));
				}
				else
				{
				// Cash-type items are left out of docTotal, and wine plus beverage lines form the
				// part that is not discounted.
				decimal docTotal = DocumentBodyBO.GetInstance().GetCurrentTotalWithoutItemTypeCash(boardNumber);
				decimal wineTotal = DocumentBodyProvider.GetTotalForProductTypes(Db.CurrentDatabase, boardNumber, new[] { ItemType.Wine, ItemType.Beverage });

                // A non-empty digit buffer takes precedence over the discountPercentage argument.
                if (!string.IsNullOrEmpty(GlobalVars.GlobalDigit))
                {
                    if (docTotal != 0)
                    {
                        decimal percentage = 0;

                        // A buffer that does not parse as a decimal applies no discount and shows
                        // no message.
                        if (StringUtils.TryGetDecimal(GlobalVars.GlobalDigit, out percentage))
                        {
                            decimal maxDiscount = Function.GetMaxDiscount(employeeNumber);

                            // A maximum of 0 means no cap. Otherwise, an entry of 20 with a
                            // maximum of 15 becomes 15.
                            if (maxDiscount != 0 && percentage >= maxDiscount)
                                percentage = maxDiscount;

                            // The percentage and the fixed discount value are set as alternatives,
                            // and both are assigned before UpdateDiscounts runs.
                            GlobalVars.GlobalDiscountPercentage = percentage;
                            GlobalVars.GlobalDiscountValue = 0;

                            UpdateDiscounts(boardNumber, Db.CurrentDatabase);

                            // Only Id, Status and Total are assigned to this new object before it
                            // is saved, with the board marked Available.
                            SaleZoneAreaObjectBE szao = new SaleZoneAreaObjectBE();
                            szao.Id = boardNumber;
                            szao.Status = Convert.ToInt32(BoardStatus.Available);
                            // The result is rounded to the current currency's decimal places, with
                            // midpoints rounded away from zero.
                            szao.Total = Math.Round((docTotal - ((docTotal - wineTotal) * (percentage / 100))), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

                            DataOperationsManager.Save(_szaoProvider, szao);
                            docTotal = szao.Total;
                        }
                    }
                    else
                    {
                        MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2012));
                    }
                }
                else if (docTotal != 0)
                {
                    // -1 is the marker for "no percentage given", which opens the discount dialog
                    // instead.
                    if (discountPercentage != -1)
                    {
                        decimal maxDiscount = Function.GetMaxDiscount(employeeNumber);

                        if (maxDiscount != 0 && discountPercentage >= maxDiscount)
                            discountPercentage = maxDiscount;

                        GlobalVars.GlobalDiscountPercentage = discountPercentage;
                        GlobalVars.GlobalDiscountValue = 0;

                        UpdateDiscounts(boardNumber, Db.CurrentDatabase);

                        SaleZoneAreaObjectBE szao = new SaleZoneAreaObjectBE();
                        szao.Id = boardNumber;
                        szao.Status = Convert.ToInt32(BoardStatus.Available);
                        szao.Total = Math.Round((docTotal - ((docTotal - wineTotal) * (discountPercentage / 100))), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

                        DataOperationsManager.Save(_szaoProvider, szao);
                        docTotal = szao.Total;
                    }
                    else
                    {
                        // The dialog receives the total rounded to 2 places, the non-discountable
                        // wine total, and the controller's tax and service-tax totals.
                        var dscForm = new DiscountDG(Language.Translate(4287), boardNumber, employeeNumber, Math.Round(docTotal, 2, MidpointRounding.AwayFromZero), documentController.VirtualTotalTaxes, mainWindow, DiscountType.Total, wineTotal, documentController.TotalServiceTax);
                        dscForm.ShowAll();
                    }

                }
                else if (SolroMex.XDProgram == XDProg.XDRest)
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2040));
                }
                else
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2012));
                }
				}
            }

			ClearBufferDigit();
		}




		/// <summary>
		/// Unlike DESCONTO, this method does no board, employee or permission check and does not
		/// clear the digit buffer. Shipping replaces wine as the excluded part of the base. For
		/// example, docTotal 50, shipping 5 and 10% give 50 - 45 × 0.10 = 45.5.
		/// </summary>
		public void DESCONTOVP(int boardNumber, int employeeNumber, decimal discount)
		{
			decimal docTotal = DocumentBodyBO.GetInstance().GetCurrentTotal(boardNumber);
			decimal docShippingTotal = DocumentBodyBO.GetInstance().GetShippingTotal(boardNumber);

			decimal maxDiscount = Function.GetMaxDiscount(employeeNumber);

			if (maxDiscount != 0 && discount >= maxDiscount)
				discount = maxDiscount;

			// The 100 clamp is applied after the employee cap, so a percentage above 100 is still
			// bounded when no cap is set.
			if (discount > 100)
				discount = 100;

			GlobalVars.GlobalDiscountPercentage = discount;
			GlobalVars.GlobalDiscountValue = 0;

			UpdateDiscounts(boardNumber, Db.CurrentDatabase);

			// The stored table is updated, so its zone and printers are kept with the new total.
			var szao = _szaoProvider.Get(boardNumber) ?? new SaleZoneAreaObjectBE();
			szao.Id = boardNumber;
			szao.Status = Convert.ToInt32(BoardStatus.Available);
			szao.Total = Math.Round((docTotal - ((docTotal - docShippingTotal) * (discount / 100))), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

			DataOperationsManager.Save(_szaoProvider, szao);
			var tmpdocTotal = szao.Total;
		}



		#endregion DESCONTO


		#endregion DISCOUNTS

		#region TOTDIA

		/// <summary>
		/// Opens the invoice totals dialog with the session date as both the start and the end of
		/// the range.
		/// </summary>
		public void TOTDIA()
		{
			TotalInvoicesDG TotalInvoicesDG = new TotalInvoicesDG(mainWindow, GlobalVars.GlobalXConfigBE.SessionDate, GlobalVars.GlobalXConfigBE.SessionDate);
			TotalInvoicesDG.ShowAll();
		}

		/// <summary>
		/// The range runs from the first day of the current calendar month to now, based on the
		/// system clock rather than the session date.
		/// </summary>
		public void TOTDIAT()
		{
			DateTime date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
			DateRequestUI TotalInvoices = new DateRequestUI(mainWindow, ReportType.TotalInvoices, date, DateTime.Now, false);
			TotalInvoices.ShowAll();
		}

		#endregion TOTDIA

		#region TOTDIAP

		/// <summary>
		/// Shows movement totals of the Online type; MOVDIAAB below shows the Open type.
		/// </summary>
		public void MOVDIA()
		{
			TotalMovementsDG TotalMovementsDG = new TotalMovementsDG(mainWindow, TotalMovementType.Online);
			TotalMovementsDG.ShowAll();
		}

		/// <summary>
		/// As in TOTDIAT, the default range starts on the first day of the current month.
		/// </summary>
		public void MOVDIAT()
		{
			DateTime date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
			DateRequestUI TotalMovementsUI = new DateRequestUI(mainWindow, ReportType.TotalMovements, date, DateTime.Now, false);
			TotalMovementsUI.ShowAll();
		}

		public void MOVDIAAB()
		{
			TotalMovementsDG TotalMovementsDG = new TotalMovementsDG(mainWindow, TotalMovementType.Open);
			TotalMovementsDG.ShowAll();
		}
		/// <summary>
		/// Opens the table movements dialog with -1 as its argument.
		/// </summary>
		public void MOVMABERTAS()
		{
			TabelMovementsDG tabelMovementsDG = new TabelMovementsDG(mainWindow, -1);
			tabelMovementsDG.ShowAll();
		}



        #endregion TOTDIAP

        /// <summary>
        /// ShowAll does not block, so this method returns at once and all the work happens in the
        /// button handlers. The calendar defaults to the configured session date. The text header
        /// uses that session date even when another day is picked.
        /// </summary>
        public void MABERTAS()
		{
            XConfigMemoryHelper xconfigHelper = new XConfigMemoryHelper();
            RalnoRa.Entities.XConfigBE xconf = xconfigHelper.Get(RalnoRa.Utils.IniFile.ConfigID);

            // Builds a modal, undecorated dialog kept centred over the main window, with its size
            // scaled for the screen.
            Gtk.Dialog dateRequest = new Gtk.Dialog();
			dateRequest.Modal = true;			
			dateRequest.TransientFor = mainWindow;
			dateRequest.Decorated = false;
			dateRequest.TypeHint = Gdk.WindowTypeHint.Dialog;
            dateRequest.WindowPosition = WindowPosition.CenterAlways;
            
            dateRequest.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(180));

            Fixed fDateRequest = new Fixed();
		    SkinUtilsUI.Background.SetFixedBackgroundColor(fDateRequest, ViewUtils.scale(300), ViewUtils.scaleHeight(180));

            VBox vbxList = new VBox(false, 6);
			vbxList.BorderWidth = (uint)ViewUtils.scaleHeight(15);
			vbxList.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(180));

			XDctrDateCalendarWT _calendar = new XDctrDateCalendarWT();
			_calendar.Value = xconf.SessionDate;
			_calendar.HeightRequest = ViewUtils.scaleHeight(40);

			XDctrButtonWT OkBtn = new XDctrButtonWT(ButtonType.Ok);
			OkBtn.HeightRequest = ViewUtils.scaleHeight(45);
			XDctrButtonWT cancelBtn = new XDctrButtonWT(ButtonType.Cancel);
			cancelBtn.HeightRequest = ViewUtils.scaleHeight(45);

            HBox hbox = new HBox();

            Gtk.Label lblTit = new Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(lblTit, false, SkinUtilsUI.Font.FontSize.H1);

            // OK is packed at the end and Cancel at the start, so the two buttons sit on opposite
            // sides of the row.
            hbox.PackEnd(OkBtn, false, false, 6);
			hbox.PackStart(cancelBtn, false, false, 6);		

			vbxList.PackStart(lblTit, false, false, 6);
			vbxList.PackStart(_calendar, false, false, 6);
			vbxList.PackStart(hbox, false, false, 6);

			fDateRequest.Put(vbxList, 0, 0);
			dateRequest.VBox.Add(fDateRequest);

			dateRequest.ShowAll();

			// Cancel destroys and disposes the dialog; the OK handler below does not close it.
			cancelBtn.Clicked += (acbButton) =>
			{
				dateRequest.Destroy();
				dateRequest.Dispose();
			};

			OkBtn.Clicked += (arg) =>
			{
				try
				{
					// The flag is reset to false in the try block, in the catch block and in the
					// finally block, so it cannot stay set after an exception.
					MainWindow.MABERTAS_FLAG = true;

					StringBuilder tmpTxt = new StringBuilder();
					tmpTxt.Append("          MESAS ABERTAS       \n");
					tmpTxt.Append("       " + string.Format("{0:yyyy-MM-dd HH:mm}", xconf.SessionDate) + "      \n");

					DataTable dtMABELTAS = new DataTable();
					dtMABELTAS.Columns.Add("MESA", typeof(string));
					dtMABELTAS.Columns.Add("EMPREGADO", typeof(string));
					dtMABELTAS.Columns.Add("ITEM", typeof(string));
					dtMABELTAS.Columns.Add("QNT", typeof(decimal));
					dtMABELTAS.Columns.Add("PRECO", typeof(string));
					dtMABELTAS.Columns.Add("TOTAL", typeof(string));

					decimal total = 0;
					SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();
					List<DocumentBodyBE> bodyofDocs;

					// A day before the session date is read from stored invoice lines filtered by
					// that session date. The session date itself or a later day reads the current
					// temporary tables.
					if (_calendar.Value < xconf.SessionDate)
						bodyofDocs = salesDocumentProvider.GetAllDayDocumentBody("DocumentsBodysOpen", new DocumentSelectionCriteria{ DocumentType = EDocumentType.Invoice, InitialDate = _calendar.Value, FinalDate = _calendar.Value, DateFilterCriteria = DateFilterCriteria.documentSessionDate }); // Aqui só poderá ser a fatura (tipo 0)
					else
						bodyofDocs = salesDocumentProvider.GetAllDocumentBody("TmpDocumentsTables");
					
					// One group is formed per board. Each group adds a header row, then employee
					// and item rows, then a table total row.
					foreach (var tableGroup in (from m in bodyofDocs
						group m by m.SaleZoneAreaObjectId into Sales
						select new { SaleZoneAreaId = Sales.Key, Document = Sales, Total = Sales.Sum(x => x.Total) }))
					{
						tmpTxt.AppendLine("Mesa " + tableGroup.SaleZoneAreaId + "\n");
						dtMABELTAS.Rows.Add(new object[] { ("Mesa " + tableGroup.SaleZoneAreaId), "", "", null, "", "" });
						// When Single throws because there is no match or more than one, the
						// exception is logged and employee keeps its previous value within this
						// board, which is empty for the first user.
						string employee = "";
						foreach (var user in (from userdoc in tableGroup.Document
							group userdoc by userdoc.CreationUserId into UsersDocuments
							select new { UserId = UsersDocuments.Key, Documents = UsersDocuments, Total = UsersDocuments.Sum(z => z.Total) }))
						{
							// With an empty employee list the lookup is skipped and the name stays
							// as it was.
							if (GlobalVars.GlobalListEmployee.Count != 0)
							{
								try
								{
									employee = GlobalVars.GlobalListEmployee.Single(r => r.Id == user.UserId).Name;
								}
								catch (Exception e)
								{
									Log.Write(e);
								}
							}
							dtMABELTAS.Rows.Add(new object[] { "", ("Empr. " + employee), "", null, "", "" });
							tmpTxt.AppendLine("Empregado: " + employee + "\n");
							tmpTxt.AppendLine("Art.                     Preco" + "\n");
							foreach (var document in user.Documents)
							{
								// Descriptions longer than 12 characters are cut to their first 12
								// characters in both the text and the table rows.
								if (document.ItemDescription.Length > 12)
								{
									tmpTxt.AppendLine(document.ItemDescription.Substring(0, 12) + "      " + string.Format("{0:0.00}", document.Total) + "€" + "\n");
									dtMABELTAS.Rows.Add(new object[] { "", "", document.ItemDescription.Substring(0, 12), document.Quantity, string.Format("{0:0.00}", document.RetailPrice), string.Format("{0:0.00}", document.Total) });
								}
								else
								{
									tmpTxt.AppendLine(document.ItemDescription + "      " + string.Format("{0:0.00}", document.Total) + "€" + "\n");
									dtMABELTAS.Rows.Add(new object[] { "", "", document.ItemDescription, document.Quantity, string.Format("{0:0.00}", document.RetailPrice), string.Format("{0:0.00}", document.Total) });
								}
							}
							tmpTxt.AppendLine("Total                     " + string.Format("{0:0.00}", user.Total) + "€" + "\n");
						}
						// The table total row is not rounded, but the grand total adds each board
						// total rounded to 2 places; for example, 12.345 adds 12.35.
						dtMABELTAS.Rows.Add(new object[] { "", "", "", null, "", ("TOTAL " + string.Format("{0:0.00}", tableGroup.Total)) });
						total += Math.Round(tableGroup.Total, 2, MidpointRounding.AwayFromZero);
					}

					// With unlimited tables, boards from the configuration table are also listed
					// as header rows. In the SQL, AND binds tighter than OR, so the condition
					// matches status 4, or status 1 with a zero total.
					if (IniFile.TerminalConfiguration.UnlimitedNumberTables)
					{
						DataTable dtOpenTables = Db.CurrentDatabase.GetDataTable(@"SELECT Id AS MESA,
	                                                                       ' ' AS EMPREGADO,
	                                                                       ' ' AS ITEM,
	                                                                       '0' AS QNT,
	                                                                       '0' AS PRECO,
	                                                                       '0' AS TOTAL
	                                                                  FROM XConfigSaleZonesAreaObjects
	                                                                 WHERE Status = '4' or Status = '1' and Total = 0;
	                                                                ");
						if (dtOpenTables != null && dtOpenTables.Rows.Count != 0)
						{
							for (int i = 0; i < dtOpenTables.Rows.Count; i++)
							{
								// Rows with a null board id are skipped.
								if (!dtOpenTables.Rows[i].IsNull("MESA"))
								{
									dtMABELTAS.Rows.Add(new object[] { "Mesa " + dtOpenTables.Rows[i]["MESA"].ToString(), "", "", null, "", "" });
								}
							}
						}
					}

					// SymbolPosition 1 puts the currency symbol after the unformatted total; any
					// other value puts it before. Printing happens only on Yes.
					if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, "Total: " + ((GlobalVars.GlobalActualCurrency.SymbolPosition == 1) ? (total.ToString() + GlobalVars.GlobalActualCurrency.Symbol) : GlobalVars.GlobalActualCurrency.Symbol + total.ToString()) + "\n" + Language.Translate(4345)) == MessageDG.MessageResponse.Yes)
					{
						MABERTAS_PRINT(dtMABELTAS, total);
					}
					MainWindow.MABERTAS_FLAG = false;
				}
				catch (Exception ex)
				{
					MainWindow.MABERTAS_FLAG = false;
					Log.Write(ex);
				}
				finally
				{
					MainWindow.MABERTAS_FLAG = false;
				}
			};
		}

		#region DIVCONTA

		/// <summary>
		/// Blocked entirely in Brazil. After that, it reloads the sent orders into
		/// documentController, refuses boards with closing items, asks for a division count and
		/// opens an equal split. Every exception, including those thrown on purpose in the else
		/// branch, is logged and shown to the user as a message.
		/// </summary>
		public void DIVCONTA(int boardNumber, int employeeNumber)
		{
            if (GlobalVars.GlobalIsBrazil)
            {
                // Em venda Brasil permitido apenas uma divisão.
                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, "Esta funcionalidade não está disponível no seu país.");
                return;
            }

            Logger.Debug("{Method}: tableID:{tableID}.", nameof(DIVCONTA), boardNumber);
			try
			{
				// If validation returns false, the ENVIA step is skipped, but the reload and the
				// checks below still run.
				if (ValidateBoardEmployeeException(boardNumber, employeeNumber))
				{
					//check if the temporary table is not empty
					if (DocumentBodyBO.GetInstance().CountTableDocuments("TmpDocumentsBodys" + IniFile.Terminal, boardNumber) != 0)
					{
						ENVIA(Db.CurrentDatabase.Clone(), boardNumber, employeeNumber, true, false, IniFile.Terminal);
						mainWindow.SetBoardNumber(boardNumber, false);
					}
				}

				var SalesDocumentProvider = new SalesDocumentProvider();
				// The sent orders are read from the tables source, mounted, and loaded into
				// documentController, and every later check uses that controller.
				var orders = SalesDocumentProvider.GetAllTableDocuments("TmpDocumentsTables", boardNumber, false);
				orders = DocumentBodyBO.GetInstance().GetDocumentsBodyMountList(orders);
				documentController.LoadSentOrders(orders, Db.CurrentDatabase);

				// Manual or product closing lines stop the split before any prompt appears.
				if (documentController.GetList().Any(body => (body.ItemType == (int)ItemType.closemanual || body.ItemType == (int)ItemType.closeProduct)))
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(47051));
					return;
				}


				// The non-fiscal advance must leave a positive remainder. For example, a
				// VirtualTotal of 30 with an advance of 30 gives 0, which falls into the else
				// branch.
				if (documentController.VirtualTotal > 0 &&
					(documentController.VirtualTotal - documentController.TotalNonFiscalAdvance) > 0)
				{
					var keyboard = new XDctrNumericKeyboardWT(mainWindow, Language.Translate(4300) + " " + Language.Translate(100), false, "");
					// The keypad result is converted with Convert.ToInt32. A value above 50 is
					// rejected. As in DIVCONTA_N, 0 ends the command without a split.
					var numberOfDivisions = Convert.ToInt32(keyboard.Run());

					if (numberOfDivisions > 50)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(5063));
						return;
					}
					else if (numberOfDivisions == 0)
					{
						return;
					}
					// The advance check comes after the keypad, so the user has already entered
					// the number before being refused.
					if (documentController.GetList().Any(body => body.ItemType == (int)ItemType.Advance))
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44623));
						return;
					}
					
					// Only the Equal option is used here, and the non-fiscal advance list is
					// passed on to the split.
					new DivAccountUI(mainWindow, boardNumber, employeeNumber, documentController.GetTotalByTaxWithTax(), numberOfDivisions, DivAccountOption.Equal, documentController.NonFiscalAdvanceList);

				}
				else
				{
					// A negative remainder gets its own message. Otherwise, the message depends on
					// whether the application name contains "XDRest" or the brand prefix followed
					// by "Rest".
					if ((documentController.VirtualTotal - documentController.TotalNonFiscalAdvance) < 0)
					{
						throw new Exception(Language.Translate(20139));
					}

					if (Constant.ApplicationName.Contains(Branding.CurrentBrand == null ? "XDRest" : Branding.CurrentBrand.ProductPrefix + "Rest"))
					{
						throw new Exception(Language.Translate(2012));
					}
					else
						throw new Exception(Language.Translate(11000));
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
				Logger.Error(e, "{Method}: tableID:{tableID}.", nameof(DIVCONTA), boardNumber);				
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, e.Message);
			}
			finally
			{
				Logger.Debug("{Method}: tableID:{tableID}. Completed", nameof(DIVCONTA), boardNumber);
			}
		}



		/// <summary>
		/// The parameter can name a DivAccountOption; when it does not, a selection dialog supplies
		/// the option. Unlike DIVCONTA, this method does not reload sent orders. It checks Total
		/// and TotalWithoutAdvance, blocks an Equal split when the board has shipping, and passes
		/// no non-fiscal advance list.
		/// </summary>
		public void DIVCONTA_N(int boardNumber, int employeeNumber, string parameter)
		{
			int i;
			// In Brazil a parameter that parses as the integer 1 is refused before anything else
			// runs. Other values reach the Equal check further down.
			if (GlobalVars.GlobalIsBrazil && int.TryParse(parameter, out i))
			{
				if (i == 1)
				{
					// Em venda Brasil permitido apenas uma divisão.
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, "Esta funcionalidade não está disponível no seu país.");
					return;
				}                
			}
			
			Logger.Debug("{Method}: tableID:{tableID}.", nameof(DIVCONTA_N), boardNumber);

			try
			{
				if (ValidateBoardEmployeeException(boardNumber, employeeNumber))
				{
					//check if the temporary table is not empty
					if (DocumentBodyBO.GetInstance().CountTableDocuments("TmpDocumentsBodys" + IniFile.Terminal, boardNumber) != 0)
					{
						ENVIA(Db.CurrentDatabase.Clone(), boardNumber, employeeNumber, true, false, IniFile.Terminal);
						mainWindow.SetBoardNumber(boardNumber, false);
					}
				}
				if (documentController.GetList().Any(body => (body.ItemType == (int)ItemType.closemanual || body.ItemType == (int)ItemType.closeProduct)))
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(47050));
					return;
				}

				// Both the total and the total net of advances must be positive to continue.
				if (documentController.Total > 0 && documentController.TotalWithoutAdvance > 0)
				{
					DivAccountOption divAccount;
					// Enum.TryParse accepts an option name or a numeric string; anything else
					// opens the options dialog.
					if (!Enum.TryParse(parameter, out divAccount))
					{
						DivAccountOptionsUI divAccountOptionsUi = new DivAccountOptionsUI(this.mainWindow);
						divAccount = divAccountOptionsUi.SelectedOption;
					}

					if (GlobalVars.GlobalIsBrazil && divAccount == DivAccountOption.Equal)
					{
						// Em venda Brasil permitido apenas uma divisão.
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, "Esta funcionalidade não está disponível no seu país.");
						return;
					}

					// An equal split is refused whenever the board has a shipping total above
					// zero.
					if (divAccount == DivAccountOption.Equal && DocumentBodyBO.GetInstance().GetShippingTotal(boardNumber) > 0)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(45561));
						return;
					}

					// The keypad works as in DIVCONTA: above 50 is rejected and 0 ends the
					// command.
					var keyboard = new XDctrNumericKeyboardWT(mainWindow, Language.Translate(4300) + " " + Language.Translate(100), false, "");
					var numberOfDivisions = Convert.ToInt32(keyboard.Run());

					if (numberOfDivisions > 50)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(5063));
						return;
					}
					else if (numberOfDivisions == 0)
					{
						return;
					}
					if (documentController.GetList().Any(body => body.ItemType == (int)ItemType.Advance))
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44623));
						return;
					}

					new DivAccountUI(mainWindow, boardNumber, employeeNumber, documentController.GetTotalByTaxWithTax(), numberOfDivisions, divAccount);
				}
				else
				{
					// A negative total net of advances has its own message; otherwise the
					// application name decides between the two remaining messages.
					if (documentController.TotalWithoutAdvance < 0)
						throw new Exception(Language.Translate(20139));

					if (Constant.ApplicationName.Contains(Branding.CurrentBrand == null ? "XDRest" : Branding.CurrentBrand.ProductPrefix + "Rest"))
						throw new Exception(Language.Translate(2012));
					else
						throw new Exception(Language.Translate(11000));
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
				Logger.Error(e, "{Method}: tableID:{tableID}.", nameof(DIVCONTA_N), boardNumber);
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, e.Message);
			}
			finally
			{
				Logger.Debug("{Method}: tableID:{tableID}. Completed", nameof(DIVCONTA_N), boardNumber);
			}
		}

		#endregion DIVCONTA
	}
}
