/*
 * Handles the numbered keypad and button commands for choosing boards, employees, quantity, unit
 * price and pages, and for shutting down and clearing the database. Most commands read
 * GlobalVars.GlobalDigit, the digits typed before the key, and otherwise open a keyboard window
 * whose OK handler finishes the work later. They then call ClearBufferDigit so old digits don't
 * reach the next command. Board and employee commands first check mainWindow.GetStartRequest() and
 * refuse with a message while it is set. The chosen board or employee is passed to mainWindow, and
 * GetBoardRequests loads that board's requests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Gtk;
using Microsoft.Win32;
using MonoReports;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Interfaces;
using RalnoRa.License;
using RalnoRa.PosDevices;
using RalnoRa.Service.TorleDor;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business;

namespace XRest
{
	public partial class ItemsSelectionWT : BinContainer
	{
		/// <summary>
		/// Sets the starting employee and board from the terminal configuration. On logoff the
		/// employee becomes 0. With a fixed employee the current one is kept. When DefaultUserId is
		/// set, that user is looked up; SingleOrDefault throws if two employees share the Id.
		/// </summary>
		void InitializeDefaultEmployeeAndBoard(bool logoffUser, MainWindow mainWindow, DbUniversal dbContext)
		{
			if (logoffUser)
			{
				mainWindow.SetEmployeeNumber(0, true, dbContext);
			}
			else if (!GlobalVars.GlobalFixedEmployee)
			{
				if (IniFile.TerminalConfiguration.DefaultUserId == 0)
				{
					mainWindow.SetEmployeeNumber(0, false, dbContext);
				}
				else
				{
					var defaultUser = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultUserId);
					mainWindow.SetEmployee(defaultUser, true, false, false, false, true, false, dbContext);
				}
			}

			// A configured default object takes priority over StartWithTables. Its requests are
			// loaded before the board number is set; the other two paths set board 0.
			if (IniFile.TerminalConfiguration.DefaultObjectId != 0)
			{
				GetBoardRequests(IniFile.TerminalConfiguration.DefaultObjectId, false, dbContext);
				mainWindow.SetBoardNumber(IniFile.TerminalConfiguration.DefaultObjectId, false, true, dbContext);
			}
			else if (IniFile.TerminalConfiguration.StartWithTables)
			{
				mainWindow.SetBoardNumber(0, false, true, dbContext);
				OpenTables();
			}
			else
			{
				mainWindow.SetBoardNumber(0, false, true, dbContext);
			}
		}

		/// <summary>
		/// Removes the board's rows from the terminal-specific body table (the name ends in
		/// IniFile.Terminal) and from the shared tables table. It then zeroes both totals,
		/// refreshes the total display and clears the start-request flag. Any failure is logged and
		/// shown, and the remaining steps are skipped.
		/// </summary>
		public void DELMESA(int boardNumber)
		{
			try
			{
				DocumentBodyBO.GetInstance().DeleteAllTableDocuments("TmpDocumentsBodys" + IniFile.Terminal, boardNumber);
				DocumentBodyBO.GetInstance().DeleteAllTableDocuments("TmpDocumentsTables", boardNumber);
				ClearTableArrow();
				totalPriceValue = 0.00m;
				totalTaxesValue = 0.00m;
				SetTotalValue(totalPriceValue);
				mainWindow.SetStartRequest(false);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, ex.Message);
			}
		}

		/// <summary>
		/// Selects a board from typed digits when there are any, otherwise from a keyboard window.
		/// Digits that fail to parse do nothing beyond clearing the buffer.
		/// </summary>
		public void MESA()
		{
			if (mainWindow.GetStartRequest())
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2007));
			}
			else if (!string.IsNullOrEmpty(GlobalVars.GlobalDigit))
			{
				int result = 0;
				if (Int32.TryParse(GlobalVars.GlobalDigit, out result))
				{
					// Example: with GlobalMaxBoardNumber 40, typing 55 shows the limit message,
					// clears the buffer and returns before any board change.
					if (result > GlobalVars.GlobalMaxBoardNumber)
					{
						MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, string.Format(Language.Translate(12113), GlobalVars.GlobalMaxBoardNumber));
						ClearBufferDigit();
						return;
					}

					mainWindow.SetBoardNumber(result, false, true);
					GetBoardRequests(result, false, Db.CurrentDatabase);
				}
			}
			else
			{
				int result = 0;
				// The handler runs when the keyboard reports OK. A value that can't be converted
				// becomes 0 and is ignored. Requests are loaded only when SetBoardNumber returns
				// true.
				new EmployeeKeyboardWT(GlobalVars.GlobalTranslateConfigLangBE.Translate(), mainWindow) {Modal = true}.OnOKClickedEvent += delegate(double Value)
				{
					try
					{
						result = Convert.ToInt32(Value);
					}
					catch (Exception)
					{
						result = 0;
					}

					if (result != 0)
					{
						if (result > GlobalVars.GlobalMaxBoardNumber)
						{
							MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, string.Format(Language.Translate(12113), GlobalVars.GlobalMaxBoardNumber));
						}
						else
						{
							if (mainWindow.SetBoardNumber(Convert.ToInt32(result), false, true))
							{
								GetBoardRequests(Convert.ToInt32(result), false, Db.CurrentDatabase);
							}
						}
					}
				};
			}

			// This runs right after the keyboard window is created, not after its OK handler.
			ClearBufferDigit();
		}

        /// <summary>
        /// Selects the board given by a button parameter. Convert.ToInt32 throws on a non-numeric
        /// parameter.
        /// </summary>
        public void MESA_N(string parameter)
        {
            // In TMSV5 mode a locked card is reported and its info dialog is shown instead of
            // opening the board. A record with only the Id is built when the database has none.
            if (SolroMex.XDProgram == XDProg.TMSV5)
            {

                var lockedCard = Function.VerifyCardIsLocked(parameter);
                if (lockedCard != null)
                {

                    MessageDG.ShowError(mainWindow, Language.Translate(6019), Language.Translate(6020) + "\n" + lockedCard.Description);
                    var szc = SaleZoneAreaObjectBO.GetInstance().DbSelect(Convert.ToInt32(parameter));
                    if (szc == null)
                    {
                        szc = new SaleZoneAreaObjectBE();
                        szc.Id = Convert.ToInt32(parameter);
                    }
                    new ShowPaidCardInfoDG(mainWindow, szc, true);
                    return;
                }
            }

            if (mainWindow.GetStartRequest())
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2007));
			}
			else
			{
				// Resets series, document type, quantity (to 1) and price before a new board is
				// opened, so values from the previous board are not carried over.
				GlobalVars.GlobalSelectedSerieId = 0;
				GlobalVars.GlobalSelectedDocumentTypeId = 0;

				GlobalVars.GlobalQuantity = 1;
				GlobalVars.SetGlobalPrice(0.00m, false);

				labelSeries.Text = "";
				
				int numberOfBoard = Convert.ToInt32(parameter);
				// The 1..GlobalMaxBoardNumber range check is skipped in TMSV5 mode and for
				// DeliveryBoardNumber. Example: with max 40, "0" or "41" shows the limit message,
				// but "41" is accepted under TMSV5.
				if ((numberOfBoard <= GlobalVars.GlobalMaxBoardNumber && numberOfBoard > 0) || SolroMex.XDProgram == XDProg.TMSV5 || numberOfBoard == DeliveryBoardNumber)
				{
					var boardNumber = numberOfBoard;
					// With GlobalSerieCardsOnly in TMSV5 mode, a board with no series discount is
					// refused before anything changes.
					if (SolroMex.XDProgram == XDProg.TMSV5 && GlobalVars.GlobalSerieCardsOnly && TableManager.GetInstance().GetSeriesDiscountForTable(boardNumber) == null)
					{
						 MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(44521));
						 return;
					}

					if (mainWindow.SetBoardNumber(Convert.ToInt32(parameter), false, true))
					{
						GetBoardRequests(Convert.ToInt32(parameter), false, Db.CurrentDatabase);
						// Display series uses the globals that SetBoardNumber has just updated, so
						// it must follow that call.
						SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, Db.CurrentDatabase);
					}
				}
				else
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, string.Format(Language.Translate(12113), GlobalVars.GlobalMaxBoardNumber));
				}
			}
		}

		/// <summary>
		/// Opens the board selection panel for the parameter. When no employee is set, it loads the
		/// employee page and records MESA_PNL with its parameter in mainWindow's redirect fields
		/// instead.
		/// </summary>
		public void MESA_PNL(string parameter)
		{
			if (mainWindow.GetStartRequest())
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2007));
			}
			else
			{
				if (GlobalVars.GlobalEmployeeNumber == 0)
				{
					LoadPage(int.Parse(GlobalVars.GlobalEmployeePageNumber));
					mainWindow.RedirectMethod = "MESA_PNL";
					mainWindow.RedirectParameters = new object[] {parameter};
				}
				else
				{
					GlobalVars.GlobalSelectedSerieId = 0;
					GlobalVars.GlobalSelectedDocumentTypeId = 0;

					GlobalVars.GlobalQuantity = 1;
					GlobalVars.SetGlobalPrice(0.00m, false);

					labelSeries.Text = "";

					mainWindow.ShowBoardSelectionWT(parameter);
				}
			}
		}

		/// <summary>
		/// Passes the optional parameter, possibly null, straight to mainWindow.ShowRVC.
		/// </summary>
		public void MESA_IMG(string parameter = null)
		{
			mainWindow.ShowRVC(parameter);
		}

		/// <summary>
		/// Selects an employee by Id from one of three sources: typed digits, a RequestWindowDG
		/// when KeyboardOnly is set, or the numeric keyboard. Not found, and inactive, each get
		/// their own message.
		/// </summary>
		public void EMPR()
		{
			if (mainWindow.GetStartRequest())
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2008));
			}
			else
			{
				int employeeId = 0;
				UserBE tmpUser = null;

				if (!string.IsNullOrEmpty(GlobalVars.GlobalDigit) && Int32.TryParse(GlobalVars.GlobalDigit, out employeeId))
				{
					tmpUser = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == employeeId);
				}
				else if (IniFile.TerminalConfiguration.KeyboardOnly)
				{
					var keyBoard = new RequestWindowDG(mainWindow, RequestWindowDG.WindowMode.Dialog, RequestWindowDG.TextEntryFormar.NumbersOnly, Language.Translate(10325));

					// The handler writes into the captured employeeId and tmpUser, which are read
					// after Run returns.
					keyBoard.OnEnterPressEvent += delegate(string Value)
					{
						if (Int32.TryParse(Value, out employeeId))
						{
							tmpUser = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == employeeId);
						}
					};

					keyBoard.Run();
				}
				else
				{
					XDctrNumericKeyboardWT keyboard = new XDctrNumericKeyboardWT(mainWindow, Language.Translate(10325), false, "");
					employeeId = Convert.ToInt32(keyboard.Run());

					// An Id of 0 or below skips the lookup, so tmpUser stays null and the
					// not-found message appears.
					if (employeeId > 0)
					{
						tmpUser = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == employeeId);
					}
				}

				if (tmpUser != null)
				{
					if (tmpUser.Inactive)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(40472));
					}
					else
					{
						mainWindow.SetEmployee(tmpUser, true, false, false, false, true, false);
					}
				}
				else
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2056));
				}
			}

			ClearBufferDigit();
		}

		/// <summary>
		/// Selects the employee whose Id is the parameter. Series and document type are reset
		/// first. An empty parameter does nothing more.
		/// </summary>
		public void EMPR_N(string parameter, bool _showPasswordWindow = true)
		{
			if (mainWindow.GetStartRequest())
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2008));
			}
			else
			{
				GlobalVars.GlobalSelectedSerieId = 0;
				GlobalVars.GlobalSelectedDocumentTypeId = 0;

				labelSeries.Text = "";

				if (!string.IsNullOrEmpty(parameter))
				{
					int employeeId = 0;
					UserBE tmpUser = null;

					if (Int32.TryParse(parameter, out employeeId))
					{
						tmpUser = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == employeeId);
					}

					if (tmpUser == null)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2056));
					}
					else
					{
						if (tmpUser.Inactive)
						{
							MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(40472));
						}
						else
						{
							mainWindow.SetEmployee(tmpUser, true, false, false, false, _showPasswordWindow, false);
						}
					}
				}
			}
		}
        
		/// <summary>
		/// With no parameter, opens the login window as a modal first login that checks temporary
		/// document bodies. With an Id, sets that employee and, if SetEmployee returns true, loads
		/// pageNumberEmployee, or GlobalInitialPageNumber when that is 0 or less.
		/// </summary>
		public void EMPR_I(string parameter)
		{
			if (mainWindow.GetStartRequest())
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2008));
			}
			else
			{
				if (string.IsNullOrEmpty(parameter))
				{
					var f = new UserLoginWT(mainWindow, mainWindow, IniFile.TerminalConfiguration.DefaultUserId, false, EmployeMovementType.Login) { Modal = true };
					f.FirsLogin = true;
					f.CheckTmpDocumentsBodys = true;
					f.ShowAll();
					f.Run();
				}
				else
				{
					int employeeId = 0;
					UserBE tmpUser = null;

					if (Int32.TryParse(parameter, out employeeId))
					{
						tmpUser = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == employeeId);
					}

					if (tmpUser == null)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2056));
					}
					else
					{
						
						if (tmpUser.Inactive)
						{
							MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(40472));
						}
						else
						{
							
							if (mainWindow.SetEmployee(tmpUser, true, false, false, false, true, true))
							{
								if (pageNumberEmployee > 0)
									LoadPage(pageNumberEmployee);
								else
									LoadPage(GlobalVars.GlobalInitialPageNumber);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Like the Id path of EMPR_I but with the third SetEmployee flag set. It loads
		/// pageNumberEmployee with no fallback page.
		/// </summary>
		public void EMPRF_I(string parameter)
		{
			if (mainWindow.GetStartRequest())
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2008));
			}
			else
			{
				if (!string.IsNullOrEmpty(parameter))
				{
					int employeeId = 0;
					UserBE tmpUser = null;

					if (Int32.TryParse(parameter, out employeeId))
					{
						tmpUser = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == employeeId);
					}

					if (tmpUser == null)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2056));
					}
					else
					{
						if (tmpUser.Inactive)
						{
							MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(40472));
						}
						else
						{
							if (mainWindow.SetEmployee(tmpUser, true, true, false, false, true, true))
							{
								LoadPage(pageNumberEmployee);
							}
						}
					}
				}
			}
		}

		public void EMPR_PNL()
		{
		}

		/// <summary>
		/// Keyboard variant of EMPRF_I. Convert.ToInt32 on a double rounds halves to even, so 2.5
		/// becomes 2, and 0 is ignored.
		/// </summary>
		public void EMPRF()
		{
			if (mainWindow.GetStartRequest())
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2008));
			}
			else
			{
				new EmployeeKeyboardWT(Language.Translate(10325), mainWindow) {Modal = true}.OnOKClickedEvent += delegate(double Value)
				{
					var employeeId = Convert.ToInt32(Value);

					if (employeeId != 0)
					{
						UserBE tmpUser = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == employeeId);

						if (tmpUser == null)
						{
							MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2056));
						}
						else
						{
							if (tmpUser.Inactive)
							{
								MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(40472));
							}
							else
							{
								mainWindow.SetEmployee(tmpUser, true, true, false, false, true, false);
							}
						}
					}
				};
			}
		}

		/// <summary>
		/// Same checks as EMPR_N, but the caller's flag goes in SetEmployee's fifth argument
		/// instead of the sixth, which is fixed at true.
		/// </summary>
		public void EMPRF_N(string parameter, bool _showPasswordWindow)
		{
			if (mainWindow.GetStartRequest())
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2008));
			}
			else
			{
				if (!string.IsNullOrEmpty(parameter))
				{
					int employeeId = 0;
					UserBE tmpUser = null;

					if (Int32.TryParse(parameter, out employeeId))
					{
						tmpUser = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == employeeId);
					}

					if (tmpUser == null)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2056));
					}
					else
					{
						if (tmpUser.Inactive)
						{
							MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(40472));
						}
						else
						{
							mainWindow.SetEmployee(tmpUser, true, true, false, _showPasswordWindow, true, false);
						}
					}
				}
			}
		}

		public void EMPRF_PNL()
		{
		}

		/// <summary>
		/// Sets the quantity from typed digits, or from a keyboard when none are typed. The
		/// keyboard is owned by famiXDG when that exists, so it opens over that window, otherwise
		/// over mainWindow. A returned 0 leaves the quantity unchanged.
		/// </summary>
		public void QNT()
		{
			if (!string.IsNullOrEmpty(GlobalVars.GlobalDigit))
			{
				double result = 0;

				if (StringUtils.TryGetDouble(GlobalVars.GlobalDigit, out result))
				{
					mainWindow.SetQuantity(result);
				}
			}
			else
			{
				double result = 100000000;
				if (famiXDG != null)
				{
					MacEmployeeKeyboardWT keyboard = new MacEmployeeKeyboardWT(famiXDG, Language.Translate(10302), 0.00m);
					keyboard.OnOKClickedEvent += delegate(double Value)
					{
						result = Value;

						if (result != 0)
						{
							mainWindow.SetQuantity(result);
						}
					};
				}
				else
				{
					MacEmployeeKeyboardWT keyboard = new MacEmployeeKeyboardWT(mainWindow, Language.Translate(10302), 0.00m);
					keyboard.OnOKClickedEvent += delegate(double Value)
					{
						result = Value;

						if (result != 0)
						{
							mainWindow.SetQuantity(result);
						}
					};
				}
			}
			ClearBufferDigit();
		}

		/// <summary>
		/// A null parameter changes nothing, an empty one sets quantity 1, and any other text is
		/// converted by StringUtils.StringToDouble. The buffer is cleared in all three cases.
		/// </summary>
		public void QNT_N(string parameter)
		{
			if (parameter != null)
			{
				if (string.IsNullOrEmpty(parameter))
				{
					mainWindow.SetQuantity(1);
				}
				else
				{
					mainWindow.SetQuantity(StringUtils.StringToDouble(parameter));
				}
			}
			ClearBufferDigit();
		}

		/// <summary>
		/// Sets the global unit price from typed digits or from a KeyboardDG on the given window.
		/// Any exception is shown in a parentless dialog and its message is logged.
		/// </summary>
		public void PUNIT(Gtk.Window window)
		{
			try
			{
				if (!string.IsNullOrEmpty(GlobalVars.GlobalDigit))
				{
					decimal result;

					if (StringUtils.TryGetDecimal(GlobalVars.GlobalDigit, out result))
					{
						GlobalVars.SetGlobalPrice(result, true);
					}
				}
				else
				{
					KeyboardDG dg = new KeyboardDG(Language.Translate(71), "0", window, Gtk.DialogFlags.DestroyWithParent);

					if (dg.Run() == (int)Gtk.ResponseType.Accept)
					{
						decimal n = dg.Value;
						// Reads the decimal's scale, its number of fractional digits, from bits 16
						// to 22 of the flags word. Example: 1.235 has scale 3. With
						// DecimalItemPlaces 2, it rounds away from zero to 1.24 and tells the
						// user.
						int scalePrice = (decimal.GetBits(dg.Value)[3] >> 16) & 0x7F;
						if (scalePrice > GlobalVars.GlobalActualCurrency.DecimalItemPlaces)
						{
							
							n = System.Math.Round(n, GlobalVars.GlobalActualCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
							MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(45513, new string[] {GlobalVars.GlobalActualCurrency.DecimalItemPlaces.ToString(), n.ToString(GlobalVars.GlobalActualCurrency.MaskCurrency(true, true))}));
						}
						GlobalVars.SetGlobalPrice(n, true);
					}
				}
				ClearBufferDigit();
			}
			catch (Exception ex)
			{
				MessageDG.ShowInfo(null, Constant.ApplicationName, ex.Message);
				Log.Write(ex.Message);
			}
		}

		/// <summary>
		/// Delegates to ChangePage.
		/// </summary>
		public void PAG()
		{
			ChangePage();
		}

		/// <summary>
		/// Shuts the application down. It releases this terminal's table locks, removes the
		/// temporary tables rows of a re-edited board, shows protection warnings and stops services
		/// before the final Shutdown.Now. Serial port and display teardown is skipped on Mac. If
		/// any step throws, the error is logged and Gtk quit is queued on the main loop through
		/// Application.Invoke.
		/// </summary>
		public void SAIR()
		{
			try
			{
				// When a second-screen video process exists, Shutdown.Now is called first if
				// SyncType is 0 or the mobile orders server is alive.
				if (SecondScreenUI.VideoProcess != null) {
					if (GlobalVars.GlobalXConfigBE.OtherConfigurations.SyncType == 0 || MobileOrdersServer.IsAlive)
						Shutdown.Now();
				}

				LR_Business.XDOperations.ReleaseAllTableLocksForCurrentTerminal();

				if (MainWindow.GlobalReEditSaleZoneAreaObjectId > 0)
				{
					DocumentBodyBO.GetInstance().DeleteAllTableDocuments("TmpDocumentsTables", MainWindow.GlobalReEditSaleZoneAreaObjectId);
				}

				Function.ShowActiveProtectionWarnings(mainWindow);
				MobileOrdersServer.Stop();
				ShutdownX64();

				if (!Platform.IsMac)
				{
					SerialPortMapper.Destroy();
					RalnoRa.PosDevices.Display.Stop();
				}
				
				DeliveryExtenderManager.StopService();
				Function.XDSpaScheduler(mainWindow, "XDCLOSE", null);
				DisposeOfTorleDorService();

				Shutdown.Now();
			}
			catch (Exception ex)
			{
				Log.Write(ex.ToString());
				Application.Invoke((a, b) => Application.Quit());
			}
		}
		
		/// <summary>
		/// Only on Windows platform IDs, and only when RioCom.dll is in either system folder and
		/// the terminal has an X64 device, it calls Module1.radio_close. Errors are swallowed so
		/// shutdown continues.
		/// </summary>
		private static void ShutdownX64() {
			if (Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.OSVersion.Platform == PlatformID.Win32S ||
			    Environment.OSVersion.Platform == PlatformID.Win32Windows || Environment.OSVersion.Platform == PlatformID.WinCE) {
				if (File.Exists("C://Windows//System//RioCom.dll") || File.Exists("C://Windows//System32//RioCom.dll")) {
					if (IniFile.TerminalConfiguration.HasX64Device) {
						try {
							Module1.radio_close();
						} catch (Exception) { }
					}
				}
			}
		}

		/// <summary>
		/// Stops the service and then disposes it, only when it is active on this terminal. The
		/// null-conditional calls skip a missing instance, and exceptions are ignored.
		/// </summary>
		private static void DisposeOfTorleDorService() {
			try {
				if (GlobalVars.IsTorleDorActiveOnThisTerminal) {
					TorleDorService.Instance?.Stop();
					TorleDorService.Instance?.Dispose();
				}
			} catch (Exception) { }
		}

		/// <summary>
		/// Loads the page given by the parameter. When the current page is FamixChargePage, famiXDG
		/// is hidden first so it doesn't stay over the new page. An empty parameter does nothing.
		/// </summary>
		public void PAG_N(string parameter)
		{
			if (!string.IsNullOrEmpty(parameter))
			{
				int configuredPageNumber = Convert.ToInt32(parameter);

				if (pageNumber == (int)Pages.FamixChargePage && famiXDG != null)
				{
					famiXDG.HideAll();
				}

				LoadPage(configuredPageNumber);
			}
		}

		/// <summary>
		/// Loads a page typed on the keyboard. 0 is ignored, and a number not in ListOfPages gives
		/// an error message.
		/// </summary>
		public void PAG_T()
		{
			int result = 100000000;
			new EmployeeKeyboardWT(Language.Translate(2037), mainWindow) { Modal = true }.OnOKClickedEvent +=
				delegate(double Value)
				{
					result = Convert.ToInt32(Value);

					if (result != 0) {
						if (ListOfPages.Contains(result)) {
							LoadPage(result);
						}
						else
						{
							MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(2401));
						}
					}
				};
		}

		/// <summary>
		/// Clears the database after a confirmation that needs the brand's default password, or a
		/// fixed fallback when no brand is set. Extra checks depend on SolroMex.ClientCountryCode.
		/// </summary>
		public void LIMPA_BASE() {
			if (MessageDG.ShowQuestionYesNoWithConfirmation(mainWindow, Constant.ApplicationName, 
				    Language.Translate(2009), Branding.CurrentBrand == null ? "xd" : Branding.CurrentBrand.DefaultPassword, false) == MessageDG.MessageResponse.Yes) {

				bool keepCounters = false;
				bool keepAtSeries = false;

				// Code 55 asks a second password-confirmed question on whether to keep document
				// counters.
				if (SolroMex.ClientCountryCode == 55) {
					var s = "Pretende manter os numeradores dos documentos emitidos?\n\n";
					s = s + "Nos casos de utilização de equipamentos fiscais que guardam a numeração dos documentos, esta opção poderá ser necessária.\n";
					s = s + "Se não tem a certeza, responda 'NÃO'.\n";
					s = s + "Digite '" + (Branding.CurrentBrand == null? "xd" : Branding.CurrentBrand.DefaultPassword) + "' se for necessário manter os contadores.";

					if (MessageDG.ShowQuestionYesNoWithConfirmation(mainWindow, "ATENÇÃO!", s, Branding.CurrentBrand == null ? "xd" : Branding.CurrentBrand.DefaultPassword, false) == MessageDG.MessageResponse.Yes) {
						keepCounters = true;
					}
				} else if (SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244) {
					try {
						if (GlobalVars.IsElectronicInvoiceAOConfigured) {
							AgtTransactionHistoryProvider agtTransactionHistoryProvider = new AgtTransactionHistoryProvider();
							if (agtTransactionHistoryProvider.HasAgtTransactionHistory()) {
								MessageDG.ShowExclamation(mainWindow, Language.Translate(63), Language.Translate(47474));
								return;
							}
						}

						SaftExportationProvider saftExportationProvider = new SaftExportationProvider();
						if (saftExportationProvider.AlreadyExported()) {
							string msg = "Uma vez que já exportou o ficheiro SAFT não é possivel fazer \"RESET\" á base de dados.\n";
							msg = msg + "Se pretender ajuda adicional contacte o seu distribuidor.";
							MessageDG.ShowExclamation(mainWindow, Language.Translate(63), msg);
							return;
						}
					} catch (Exception ex) {
						Log.Write(ex);
						MessageDG.ShowError(mainWindow, Language.Translate(63), Language.Translate(38350) + "\n" + ex.Message);
						return;
					}
				}

				// For code 351 with communicated series, answering Yes keeps both the counters and
				// those series.
				if (SolroMex.ClientCountryCode == 351) {
					// validar no caso do cliente ser de PT se existem tabelas de series comunicadas, caso haja apresentar uma mensagem a confirmar se quer fazer reset sem comunicar a AT
					if (new DocumentCounterProvider().GetAllSerieCommunicated()?.Count > 0) {
						if (MessageDG.ShowQuestionYesNo(mainWindow, "ATENÇÃO!",
							    "Nesta base de dados existem series comunicadas à Autoridade Tributária. Pretende manter esta informação?") ==
						    MessageDG.MessageResponse.Yes) {
							keepCounters = true;
							keepAtSeries = true;
						}
					}
				}

				// The clearing runs on a BackgroundWorker while a spinner is shown. For codes 351
				// and 244, data is cleared only if moving it to the history table returns true.
				// Afterwards the board list is emptied, the buttons are rebuilt and board statuses
				// are reset so nothing stale remains in memory.
				ShowSpin();
				BackgroundWorker bw = new BackgroundWorker();
				bw.DoWork += (sender, e) => 
				{
					bool validateHistoryTable = true;
					if (SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244)
						validateHistoryTable = new ClearAllDataHistoryProvider().MoveToHistoryTable();
					if (validateHistoryTable) {
						Db.CurrentDatabase.ClearAllData(keepCounters, keepAtSeries);
						//Vai garantir que a lista de mesas é limpa e que as mesas sao recarregadas para a memoria do servidor
						GlobalVars.GlobalListBoardsBD = new List<SaleZoneAreaObjectBE>();
						TablesBO.GetInstance().InitializeAllButtons();
						if (mainWindow.FWController != null)
							mainWindow.FWController.ResetAllBoardStatus();
					}
				};
				// The spinner is removed first. Any worker error is then shown on the Gtk main
				// loop through Application.Invoke.
				bw.RunWorkerCompleted += (o, args) => {
					DialogDestroy();
					if (args.Error != null && !string.IsNullOrEmpty(args.Error.Message)) {
						Application.Invoke((a, _) => MessageDG.ShowError(mainWindow, Language.Translate(63),
							Language.Translate(38350) +  "\n" + args.Error.Message));
					}
				};
				bw.RunWorkerAsync();
			}
		}
	}
}
