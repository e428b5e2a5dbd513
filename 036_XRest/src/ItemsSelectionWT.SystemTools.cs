/*
 * Adds menu-driven system tools to the item selection screen, each public method running one
 * command. Most commands check a country code, product, license or login state and then open a
 * dialog against the shared mainWindow. The cash-machine commands chain a device transaction, a
 * cash-register ledger entry and a receipt print. Backup and restore use BackupUtil, and a restore
 * can wait on its completion event. TESTE_N generates random orders, sends and closes them, and
 * optionally closes the day, logging per-step timings to the console.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Gtk;

using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;
using RalnoRa.Business;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.ViewModel;
using RalnoRa.Data;
using RalnoRa.PosDevices;

using XRest.LR_Business;

namespace XRest
{
	public partial class ItemsSelectionWT : BinContainer
	{
		#region TESTE_N
		/// <summary>
		/// Tests the N.
		/// </summary>
		/// <param name="numDays">Number days.</param>
		public void TESTE_N(String numDays)
		{
			// One Random instance drives every choice below: tables, item ids, quantities,
			// discounts and whether to close or split a bill.
			Random rnd = new Random();
			List<DocumentBodyBE> documentBodyBEs = new List<DocumentBodyBE>();
			int attrib = 0;
			int employee;
            int d;
			try
			{
				// The loop picks random ids between the first and last entries, so at least one
				// item must exist; the outer catch shows this message to the user.
				if(GlobalVars.GlobalListItemBE.Count == 0){
					throw new Exception(Language.Translate(2046));//"The Items List is empty, run a Products and Menus synchronization first!"
				}
				// Ids are drawn from [firstItemId, lastItemId) and retried until one exists in the
				// list, so gaps in the id sequence only cost extra draws.
				int firstItemId = GlobalVars.GlobalListItemBE.First().Id;
				int lastItemId = GlobalVars.GlobalListItemBE.Last().Id;

				// An empty numDays skips all generation, but the exit question at the end is still
				// asked. A non-numeric value makes Convert.ToInt32 throw, and the outer catch
				// shows the message.
				if(!String.IsNullOrEmpty(numDays))
				{
					Boolean fdia = true;
					Boolean continuousTrain = false;
					int hours = 10;
					int days = Convert.ToInt32(numDays);

					// A negative value outside the enforced card system means one continuous run.
					// For example, "-25" gives hours = 25 and days = 1, so exactly 25 operations
					// run and no day close follows.
					if(days < 0){

						if(!GlobalVars.GlobalCardSystem || GlobalVars.GlobalCardSystemIgnore) {
							hours = Math.Abs(days);
							days = 1;
							continuousTrain = true;
							fdia = false;
						}
					}
					employee = 1;

					// Every generated operation runs as employee 1, and the global is set so the
					// called functions see the same employee.
					GlobalVars.GlobalEmployeeNumber = employee;

					// Card-system mode fills random tables and leaves them open, then optionally
					// closes some. The other branch runs complete open-send-close cycles per day.
					if (GlobalVars.GlobalCardSystem && !GlobalVars.GlobalCardSystemIgnore) {
						// The array is indexed 1..300 by table number; true marks a table that
						// already received items in this run.
						var randomTables = new bool[301];
						for (d = 0; d <= 300; d++) {
							randomTables [d] = false;
						}

						// maxTables is 1..299 and the do-while below only accepts unused tables
						// among 1..299, so each pass finds a free table and the loop ends.
						int maxTables = rnd.Next (1, 300);
						for (int mTs = 1; mTs <= maxTables; mTs++) {
							do {
								d = rnd.Next (1, 300);
							} while (randomTables [d]);
							GlobalVars.GlobalBoardNumber = d;

							randomTables [d] = true;

							// Each table gets 1 to days-1 items; with days = 1 this is exactly one
							// item, because Next(1, 1) returns 1.
							int maxOps = Convert.ToInt32 (rnd.Next (1, days));
							for (int o = 1; o <= maxOps; o++) {
								int itemId = rnd.Next (firstItemId, lastItemId);
								ItemBE itemsFound = GlobalVars.GlobalListItemBE.FirstOrDefault (o_ => o_.Id == itemId);
								String tmpPlu = String.Empty;

								// Unlike the other branch, this retry accepts any item type.
								while (itemsFound == null) {
									itemId = rnd.Next (firstItemId, lastItemId);
									itemsFound = GlobalVars.GlobalListItemBE.FirstOrDefault (o_ => o_.Id == itemId);
								}

								tmpPlu = itemsFound.KeyId;

								// A failing item is logged with its key and skipped, so one bad
								// item does not stop the run.
								try {
									int qte = Convert.ToInt32 (rnd.Next (1, 10));
									mainWindow.SetQuantity (qte);
									ITEM_N (d, employee, tmpPlu, (Gtk.Window)(mainWindow));
								} catch (Exception exp) {
									Log.Write ("TESTE - Error trying plu: " + tmpPlu);
								}
							}
						}

						// Closing happens only if the user confirms. Between 14 and 148 random
						// draws are made, and only tables still marked open are acted on.
						if (MessageDG.ShowQuestionYesNo (mainWindow, Constant.ApplicationName, Language.Translate (44539)) == MessageDG.MessageResponse.Yes) {
							int maxCloses = rnd.Next (15, 150);
							for (int mTs = 1; mTs < maxCloses; mTs++) {
								d = rnd.Next (1, 300);
								if (randomTables [d]) {
									try {
										// Next(1, 3) returns 1 or 2, so about half the open tables
										// are closed with FCONTA and half with SCONTA. Clearing
										// the flag prevents a table from being closed twice.
										if (rnd.Next (1, 3) == 1) {
											FCONTA (d, employee);
										} else {
											SCONTA (Db.CurrentDatabase, d, employee, false, IniFile.Terminal, null, false, null, null, false);
										}
										randomTables [d] = false;
									} catch (Exception exp) {
										Log.Write ("TESTE - Error trying fconta");
									}
								}
							}
						}
					} else {

						// Each iteration simulates one day of operations, optionally ending in a
						// day close.
						for (int i = 1; i <= Convert.ToInt32 (days); i++) {
							// In continuous mode ops equals hours exactly; otherwise it is 1 to
							// hours-1, which is 1..9 with the default of 10.
							int ops = continuousTrain ? hours : Convert.ToInt32 (rnd.Next (1, hours));

							Stopwatch final = new Stopwatch ();
							final.Start ();
							for (int o = 1; o <= ops; o++) {
								// Tables stay within this terminal's block of ten. For example,
								// terminal 3 gives tables 30..38, because the upper bound of Next
								// is exclusive.
								d = rnd.Next (10 * IniFile.Terminal, ((10 * IniFile.Terminal) + 9));
								GlobalVars.GlobalBoardNumber = d;
								Stopwatch sw = new Stopwatch ();
								sw.Start ();
								// Each operation orders 1..9 items, each with a quantity of 1..9.
								int maxItems = Convert.ToInt32 (rnd.Next (1, 10));
								for (int mTs = 1; mTs <= maxItems; mTs++) {

									int itemId = rnd.Next (firstItemId, lastItemId);

									ItemBE itemsFound = GlobalVars.GlobalListItemBE.FirstOrDefault (o_ => o_.Id == itemId);

									String tmpPlu = String.Empty;

									// Only normal-type items are accepted here, so the list must
									// contain at least one normal item with an id in the drawn
									// range, or this loop does not end.
									while (itemsFound == null || itemsFound.ItemType != (int)ItemType.Normal) {
										itemId = rnd.Next (firstItemId, lastItemId);
										itemsFound = GlobalVars.GlobalListItemBE.FirstOrDefault (o_ => o_.Id == itemId);
									}
									tmpPlu = itemsFound.KeyId;
									try {
										Stopwatch swi = new Stopwatch ();
										swi.Start ();
										int qte = Convert.ToInt32 (rnd.Next (1, 10));
										mainWindow.SetQuantity (qte);
										// For a zero retail price, a price is set globally before
										// ITEM_N so that the item can still be sold.
										if (itemsFound.RetailPrice1 == 0) {
											GlobalVars.SetGlobalPrice (qte);
										}
										ITEM_N (d, employee, tmpPlu, (Gtk.Window)(mainWindow));
										swi.Stop ();
										Console.WriteLine ("Item took: {0} ms", swi.ElapsedMilliseconds);
									} catch (Exception exp) {
										Log.Write ("TESTE - Error trying plu: " + tmpPlu);
									}
								}

								try {
									Stopwatch nfe = new Stopwatch ();
									nfe.Start ();
									// ENVIA gets a cloned database object. If it fails, continue
									// skips the discount and close for this table and moves to the
									// next operation.
									ENVIA (Db.CurrentDatabase.Clone (), d, employee, false, false, IniFile.Terminal, null);
									nfe.Stop ();
									Console.WriteLine ("Envia took: {0} ms", nfe.ElapsedMilliseconds);
								} catch (Exception exp) {
									Log.Write ("TESTE - Error trying envia: " + o.ToString () + " of " + ops.ToString () + " on table " + d.ToString () + " done");
									continue;
								}

								try {
									Stopwatch dg = new Stopwatch ();
									// Next(1, 5) == 1 holds for about one operation in four,
									// applying a whole-number discount of 1..99 before the bill is
									// closed.
									if (rnd.Next (1, 5) == 1) {

										DESCONTO (d, employee, Math.Round (Convert.ToDecimal (rnd.Next (1, 100)), 2, System.MidpointRounding.AwayFromZero));
									}
									Console.WriteLine ("Desconto took: {0} ms", dg.ElapsedMilliseconds);
									Stopwatch fee = new Stopwatch ();
									fee.Start ();
									FCONTA (d, employee);
									fee.Stop ();
									Console.WriteLine ("Fconta took: {0} ms", fee.ElapsedMilliseconds);
								} catch (Exception exp) {
									Log.Write ("TESTE - Error trying fconta: " + o.ToString () + " of " + ops.ToString () + " on table " + d.ToString () + " done");
									continue;
								}
								sw.Stop ();
								Console.WriteLine ("Operation took: {0} ms", sw.ElapsedMilliseconds);
							}
							// fdia is false only in continuous mode, so positive day counts end
							// each simulated day with a day-movement close.
							if (fdia) {
								try {
									Stopwatch fd = new Stopwatch ();
									fd.Start ();
									FDIA (Db.CurrentDatabase, TipoFecho.DayMovement, false, false);
									fd.Stop ();
									Console.WriteLine ("Fdia took: {0} ms", fd.ElapsedMilliseconds);
								} catch (Exception exp) {
									Log.Write ("TESTE - Error trying fdia: " + i.ToString () + " of " + days.ToString () + " done");
                                    continue;
								}
							}
							final.Stop ();
							Console.WriteLine ("Total day operations took: {0} ms", final.ElapsedMilliseconds);
							// attrib counts completed days and is reset to 0 once generation ends.
							attrib++;
						}
					}
					attrib = 0;
				}
			}
			catch(Exception ex)
			{
				// The error dialog and the log write are queued on the GTK main loop through
				// Application.Invoke.
				Application.Invoke(delegate {
					MessageDG.ShowExclamation(
						mainWindow,
						Constant.ApplicationName,
						ex.Message
					);
					Log.Write(ex.Message);
				});
			}
			// Whether generation succeeded, failed or was skipped, the user is offered to exit the
			// application through SAIR.
			if(MessageDG.ShowQuestionYesNo(mainWindow,Constant.ApplicationName, Language.Translate (5021)) == MessageDG.MessageResponse.Yes) {
				SAIR();
			}
		}
		#endregion

		#region GetSender
		/// <summary>
		/// Gets the button.
		/// </summary>
		/// <returns>The button.</returns>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Arguments.</param>
		public ButtonBE GetButton(object sender, EventArgs args)
		{
			// Returns an empty ButtonBE when the sender is neither a keyboard function nor a
			// matrix button, or when the matrix lookup finds nothing.
			var ret = new ButtonBE();

			// Keyboard function senders are checked first and contribute only their Function and
			// Parameter.
			KeyboardFunctionStruct auxButton = sender as KeyboardFunctionStruct;
			if (auxButton != null)
			{
				ret.Parameter = ((KeyboardFunctionStruct)auxButton).Parameter;
				ret.Function = ((KeyboardFunctionStruct)auxButton).Function;
			}
			else
			{
				var customButton = sender as CustomButtonCC;
				if (customButton != null)
				{
					CustomButtonCC auxButton_1 = (CustomButtonCC)sender;
					// A custom button is resolved by its Id against matrixButtons, and the stored
					// ButtonBE is returned whole.
					var matrixButtonItem = ButtonBO.GetInstance().FindById(matrixButtons, auxButton_1.Id);
					if (matrixButtonItem != null)
					{
						ret = matrixButtonItem;
					}
				}
			}
			return ret;
		}
		#endregion

		#region Plataformas

		/// <summary>
		/// Contaplus.
		/// </summary>
		public void CONTAPLUS()
		{
			// The export runs only for client country code 34; any other code shows the same
			// unavailable-feature message used by the other platform commands.
			if (SolroMex.ClientCountryCode != 34)
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14124));
				return;
			}

			new ContaPlusExportationUI(mainWindow);
		}

		/// <summary>
		/// Customs the extra fields.
		/// </summary>
		public void CUSTOMEREXTRAFIELDS(String tableName)
		{
			// Only the two listed products may open extra-field tables.
			if(SolroMex.XDProduct != XDProducts.RalnoRaRestaurant && SolroMex.XDProduct != XDProducts.xdSportPortal){
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14124));
				return;
			}

			#region Verify if the table exists
			//Let's verify if the table exists
			if(!GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(Entity).Name))
				return;

			// Extra tables are grouped by entity type name, and this command uses the Entity
			// group.
			var extraFieldsList = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(Entity).Name];

			//Verify if there is a extraFields table to the new name
			String key = String.Empty;
			// The comparison ignores case through ToUpper, so tableName must not be null while the
			// group has entries. The matched entry supplies the key spelling used for all later
			// lookups.
			foreach(var each in extraFieldsList)
			{
				if(each.Key.ToUpper() == tableName.ToUpper())
				{
					key = each.Key;
					break;
				}
			}

			// When no table matches, the user sees a message and nothing opens.
			if(!extraFieldsList.ContainsKey(key)){
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44541));
				return;
			}
			#endregion

			//There is a table, let's open the costume ui with that name
			if(extraFieldsList[key].AllowMultipleRegistries)
			{
				// Tables that allow several records per entity open the multi-record editor;
				// others open the single-record editor.
				var multipleExtraFields = new MultipleExtraFieldsUI(mainWindow);
				multipleExtraFields.ShowExtraFieldsFrom(key);
			}
			else
			{
				var extraFields = new ExtraFieldsUI(mainWindow);
				extraFields.ShowExtraFieldsFrom(key);
			}
		}

		/// <summary>
		/// Imps the fac.
		/// </summary>
		public void IMPFAC()
		{
			try{
				//Let's verify if the country is Spain.
				if(SolroMex.ClientCountryCode != 34){
					// Like CONTAPLUS, this import is limited to client country code 34; any
					// exception from building the dialog is logged, not shown.
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14124));
					return;
				}

				new EurFileImportUI(mainWindow);
			}
			catch(Exception exp)
			{
				Log.Write(exp);
			}
		}


		/// <summary>
		/// Delegates to CASHMACHINEPAYMENT, so both commands behave the same.
		/// </summary>
		public void CASHDROPAYMENT()
        {
			this.CASHMACHINEPAYMENT();
        }

		/// <summary>
		/// Cashmachinepayment.
		/// </summary>
		public void CASHMACHINEPAYMENT()
		{
			// Without a configured machine, a fixed "Cash Machine" label is prefixed to the
			// translated message.
			if (CashMachine.HasConfiguredMachine)
            {
				// Either the cash-out or the cash-management permission is enough to pay out.
				if (Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.CashOut) || Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.CashManagement))
				{
					var employeeKeyboardWT = new MacEmployeeKeyboardWT(mainWindow, Language.Translate(30836), 0);
					decimal opValue = default(decimal);
					// All work happens in the OK callback: the amount entered is converted to
					// decimal, and a zero amount does nothing.
					employeeKeyboardWT.OnOKClickedEvent += delegate (double value)
					{
						opValue = ((decimal)value);
						if (opValue != 0m)
						{
							// Both transaction managers share one cloned database object, so the
							// device payment and the ledger entry use the same connection state.
							DbUniversal src = Db.CurrentDatabase.Clone();
							CashMachineTransactionManager mtm = new CashMachineTransactionManager(src);
							mtm.Payment(opValue);
							// The ledger entry is written only after the machine reports
							// completion; otherwise the global cash-machine error text is shown
							// and nothing is recorded.
							if (!mtm.WaitForCompletion())
							{
								MessageDG.ShowExclamation(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, GlobalVars.GlobalCashMachineError);
							}
							else
							{
								// The cash register records a PAYMENT for the same amount, with a
								// fixed description.
								BusinessAccountFlowResponse operationResult = new CashRegisterTransactionManager(src).Transact(CashRegisterTransactionManager.CROperation.PAYMENT, opValue, "Cashlogy payment", null, null);
								if (operationResult != null && !operationResult.Success)
								{
									MessageDG.ShowExclamation(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, operationResult.GetErrorMessage());
								}
								else
								{
									// On success, the first ledger entry of the principal result
									// is printed; FirstOrDefault gives null for an empty result,
									// which the print method ignores.
									PrintCashRegisterOperationReciept(Enumerable.FirstOrDefault<BusinessAccountLedgerBE>(operationResult.PrincipalOperationResult));
								}
							}
						}
					};
				}
				else
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(57));
				}
			}
			else
			{
				string text = "Cash Machine";
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, text + " " + Language.Translate(44587));
			}
		}

		/// <summary>
		/// Takes a ledger entry, prints it as a cash-register receipt, then constructs a Drawer for
		/// the current employee.
		/// </summary>
		private void PrintCashRegisterOperationReciept(BusinessAccountLedgerBE movementOperationResult)
		{

			// A null entry is silently ignored, which covers empty operation results.
			if (null == movementOperationResult)
				return;

			try
			{
				
				// The session is looked up by the entry's account and creation date before
				// printing.
				var session = new CashierAccountSessionProvider().GetSessionByMovement(
					movementOperationResult.BusinessAccountId,
					movementOperationResult.CreationDate
					);
				
				XCPrintSystem.PrintFunctionCAIXA(movementOperationResult);
				
				new Drawer(GlobalVars.GlobalEmployeeNumber);
				
			}
			catch(Exception exp)
			{
				// Any failure in the lookup, printing or drawer step shows a generic print error
				// and logs the exception message.
				MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(2011));//"Could not print"
				Log.Write(Language.Translate(2011) + " (" + exp.Message + ")");//"Could not print"
			}
		}

		/// <summary>
		/// Cashmachinebo.
		/// </summary>
		public void CASHMACHINEBO()
		{
			//Verify by employee number - if it's working, there is an employee logged in
			if(GlobalVars.GlobalEmployeeNumber == 0){
				// Employee number 0 means no one is logged in, so back office is refused.
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(10170));
				return;
			}

//Creates a delegate to print the receipt
			EventHandler<CROperationArgs> onCashRegisterOperation = (_, e) => {
				// Operations without an entry are skipped; each reported operation is printed as a
				// cash-register receipt.
				if(e.Operation == null)
					return;

				XCPrintSystem.PrintFunctionCAIXA(e.Operation);
            };

            // One device type gets per-employee permissions; an employee without a configured
            // entry uses default permissions.
            if (CashMachine.Current is RalnoRa.PosDevices.Cashlogy cashlogy)
			{
				cashlogy.CashRegisterOperationReceived += onCashRegisterOperation;

				var permissions = new CashlogyPermissions();
				if(GlobalVars.GlobalCashlogyPermissionsConfig.UserPermissions.TryGetValue(GlobalVars.GlobalEmployeeNumber, out CashlogyPermissions value))
				{
					permissions = value;
				}

				// The receipt handler is attached only around the back-office call and detached
				// right after it, so it does not stay subscribed to the device.
				cashlogy.RequestBackOffice(permissions);
				cashlogy.CashRegisterOperationReceived -= onCashRegisterOperation;
			}
			else if (CashMachine.Current is ICashMachineBackOfficeOperation cmError)
			{
				// Other machines that implement the back-office interface run their command, with
				// the same attach-and-detach of the receipt handler.
				CashMachine.Current.CashRegisterOperationReceived += onCashRegisterOperation;

				cmError.ShowBackOfficeOperation.Execute(null);

				CashMachine.Current.CashRegisterOperationReceived -= onCashRegisterOperation;
			}
		}

		/// <summary>
		/// Installs from backup.
		/// </summary>
		public void INSTALL_FROM_BACKUP()
		{
			// Opens the dialog that restores from a remote backup.
			new DropboxRestoreUI(mainWindow);
		}

		/// <summary>
		/// Backup this instance.
		/// </summary>
		public void BACKUP()
		{
			// BackupUtil is disposed as soon as the backup call returns.
			using (var backup = new BackupUtil())
			{
				backup.Backup(mainWindow);
			}
		}

		/// <summary>
		/// Restores the database, optionally taking a fresh backup first and restoring only if that
		/// backup succeeds.
		/// </summary>
		public void RESTORE()
		{
			// For Portugal, the user must confirm by typing the current license VAT number; any
			// other response aborts the restore.
			if(SolroMex.ClientCountryCode == (int)CountryCode.Portugal)
			{
				if(MessageDG.ShowQuestionYesNoWithConfirmation(
					mainWindow,
					Constant.ApplicationName,
					"Prezado Utilizador,\nVerifique se está a utilizar a licença correta antes de efetuar o restauro da base de dados. No caso de a licença ser diferente poderá ficar impedido da realização de novos documentos.\n\nLicença atual: "
					+ SolroMex.ClientVat
					+ " - "
					+ SolroMex.ClientFiscalName
					+ "\n\nDigite : " + SolroMex.ClientVat + " para continuar."
					, SolroMex.ClientVat
					, false
				)
				!= MessageDG.MessageResponse.Yes)
					return;
			}

			MessageDG.MessageResponse response = MessageDG.MessageResponse.NoResponse;
			// The answer selects the path: Yes backs up first, No restores directly, and Cancel or
			// any other response does nothing.
			response = MessageDG.ShowQuestionYesNoCancel(
				mainWindow,
				Constant.ApplicationName,
				Language.Translate(20530)
				+ " <span weight=\"bold\" underline=\"single\">" + Language.Translate(20531) + "</span> " + Language.Translate(20532)
			);

			if(response == MessageDG.MessageResponse.Yes){
				// Backups go to a backups folder two levels above the current directory, created
				// on demand.
				String backupPath = System.IO.Path.GetFullPath(string.Format("..{0}..{0}backups", System.IO.Path.DirectorySeparatorChar));
				if(!Directory.Exists(backupPath))
				{
					Directory.CreateDirectory(backupPath);
				}
				// The completion handler is subscribed before the backup starts and removes itself
				// when the backup completes, so each Yes restores once.
				EventHandler<RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs> backupCompleted = null;
				backupCompleted = (sender, e) =>
				{
					BackupUtil.BackupCompleted -= backupCompleted;
					// The status codes are compared as ints; only SUCCESS leads to the restore
					// prompt.
					if((int)e.Code == (int)RalnoRa.Utils.BackupUtilCLR.BackupCompletedStatus.SUCCESS)
					{
						// The dialogs are queued on the GTK main loop, and restore starts only
						// after the user acknowledges the success message.
						Application.Invoke(delegate
						{
							if(MessageDG.ShowSuccess(mainWindow, Constant.ApplicationName, Language.Translate(10107)) == MessageDG.MessageResponse.Ok)
							{
								using (var backup = new BackupUtil())
								{
									backup.Restore(mainWindow);
								}
							}
						});
					}
					else
					{
						Application.Invoke(delegate
						{
							MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(10108));
						});
					}
				};
				BackupUtil.BackupCompleted += backupCompleted;
				BackupUtil.StartEventBackup(backupPath, mainWindow, true);
			}
			else if (response == MessageDG.MessageResponse.No)
			{
				// Choosing No skips the safety backup and restores straight away.
				using (var backup = new BackupUtil())
				{
					backup.Restore(mainWindow);
				}
			}
		}

		/// <summary>
		/// Rectifies the license.
		/// </summary>
		public void RECTIFY_LICENSE(){

			// Offline terminals only get an information message, because the counter fix dialog is
			// not opened.
			if(GlobalVars.IsOffline)
			{
				MessageDG.ShowInfo(
					mainWindow,
					Constant.ApplicationName,
					Language.Translate(38595)
				);
				return;
			}

			new FixCountersUI(mainWindow);
		}

		/// <summary>
		/// Sages the export.
		/// </summary>
		public void SAGEEXPORT(){
			// Construction errors of the export dialog are logged, not shown.
			try{
				new SageExporterUI(mainWindow);
			}
			catch(Exception exp)
			{
				Log.Write(exp);
			}
		}
		#endregion

		#region Windows Options
		/// <summary>
		/// Autopen this instance.
		/// </summary>
		public void AUTOPEN()
		{
			// An expired protection period blocks this dialog with the same restriction message
			// used by AUTOUPDATE.
			if(SolroMex.IsActiveProtectionExpired)
			{
				MessageDG.ShowError(mainWindow,Constant.ApplicationName,SolroMex.GetActiveProtectionRestrictionMessage("AUTOUPDATE"));
				return;
			}

			new AutoOpenDG("Update", mainWindow);
		}
		#endregion


		#region Database conversion
		/// <summary>
		/// Database Conversion.
		/// </summary>
		public void SQLITE2MYSQL()
		{
			new DbConverter(mainWindow);
		}
		#endregion

		#region Application Options
		/// <summary>
		/// Windows the min.
		/// </summary>
		public void WINDOWMIN()
		{
			// The family dialog is hidden along with the main window only while its page is
			// active, and it is shown again later under the same condition.
			if(famiXDG != null && pageNumber == (int)Pages.FamixChargePage)
			{
				famiXDG.HideAll();
			}
			mainWindow.Hide();

			// The tray icon is created once and reused on later minimizes; its icon depends on the
			// running program.
			if(trayIcon == null)
			{
				if (SolroMex.XDProgram == XDProg.XDRest)
				{
					trayIcon = new StatusIcon(ResourceManagerUtil.GetPixbuf("icon.xdrest.ico"));
				}

				if (SolroMex.XDProgram == XDProg.NordeMex)
				{
					trayIcon = new StatusIcon(ResourceManagerUtil.GetPixbuf("icon.nordemex.ico"));
				}

				if (SolroMex.XDProgram == XDProg.XDPosRest)
				{
					trayIcon = new StatusIcon(ResourceManagerUtil.GetPixbuf("icon.xdpos.ico"));
				}

				if (SolroMex.XDProgram == XDProg.XDSpa)
				{
					trayIcon = new StatusIcon(ResourceManagerUtil.GetPixbuf("icon.xdspa.ico"));
				}

				trayIcon.Visible = true;
				trayIcon.PopupMenu += OnTrayIconPopup;
				// Clicking the tray icon toggles the main window, and the family dialog on its
				// page, between shown and hidden.
				trayIcon.Activate += delegate
				{
					if(!mainWindow.Visible)
					{
						mainWindow.Show();
						if(famiXDG != null && pageNumber == (int)Pages.FamixChargePage){

							famiXDG.ShowAll();
						}
					}
					else
					{
						if(famiXDG != null && pageNumber == (int)Pages.FamixChargePage)
						{
							famiXDG.HideAll();
						}
						mainWindow.Hide();
					}
				};
				trayIcon.Tooltip = Constant.ApplicationName;
			}
		}

		/// <summary>
		/// Quit and halt terminal session.
		/// </summary>
		/// <param name="par">Parameter.</param>
		public void SAIR_SO(int par)
		{
			// Services, table locks for this terminal and the mobile orders server are released
			// before the machine shutdown is requested.
			DeliveryExtenderManager.StopService();
			//Release table locks
			XDOperations.ReleaseAllTableLocksForCurrentTerminal();
			//Release Mobile Orders Server
			MobileOrdersServer.Stop();
			Function.ShowActiveProtectionWarnings(mainWindow);

			var execDir = Directory.GetCurrentDirectory();
			var execPath = String.Format("{0}{1}shutdown.sh",execDir,System.IO.Path.DirectorySeparatorChar);
			try
			{
				// par == 2 passes 0 to DoExitWin and any other value passes 1. On non-Windows
				// systems both cases run the same shutdown.sh script in xterm.
				if (par == 2)
				{
					if(Platform.IsWindows)
						ShutdownUtil.DoExitWin(0); //Platform
					else
						Process.Start("xterm","\""+execPath+"\"");
				}
				else
				{
					if(Platform.IsWindows)
						ShutdownUtil.DoExitWin(1); //Platform
					else
						Process.Start("xterm","\""+execPath+"\"");
				}
			}
			catch(Exception e)
			{
				Log.Write(Language.Translate(5022));
			}
			finally
			{
				// SAIR runs whether or not the shutdown request could be started.
				SAIR();
			}
		}
		#endregion

		#region Test options
		/// <summary>
		/// Prints the test linux.
		/// </summary>
		public void PRINTTESTLINUX()
		{
			// The test script is looked up in the current working directory and opened in an xterm
			// window.
			var execDir = Directory.GetCurrentDirectory();
			var execPath = String.Format("{0}{1}linuxpt",execDir,System.IO.Path.DirectorySeparatorChar);

			try
			{
				Process.Start("xterm","\""+execPath+"\"");
			}
			catch(Exception e)
			{
				Log.Write("Print test failed");
			}
		}

		/// <summary>
		/// Create a liquidation warning WT
		/// </summary>
		public void LIQWARN()
		{
			// The dialog is created with false as its second argument and shown directly.
			LiquidationWarningDG liqWarn = new LiquidationWarningDG(mainWindow, false);
			liqWarn.ShowAll();
		}

		/// <summary>
		/// Prints the test windows.
		/// </summary>
		public void PRINTTESTGLOBAL()
		{
			try
			{
				// Each configured printer row produces one test file with its settings and a
				// sample text block.
				string query = "SELECT Id, Driver, Port, ReportConfiguration, Terminal FROM XConfigPrinters";
				
				DataTable dt = Db.CurrentDatabase.GetDataTable(query);

				int fileId = 0;
				
				foreach (DataRow row in dt.Rows)
				{
					// A non-numeric Id leaves fileId at 0, which becomes the file extension.
					int.TryParse(row[0].ToString(), out fileId);
					
					// Files are written to the server database path and named ticks.id, so each
					// run and each printer get a distinct name.
					System.IO.StreamWriter file = new System.IO.StreamWriter(Constant.PathServerDatabase + DateTime.Now.Ticks.ToString() + "." + fileId.ToString() );
					file.WriteLine("Driver: " + row[1].ToString());
					file.WriteLine("Porta: " + row[2].ToString());
					file.WriteLine("Doc: " + row[3].ToString());
					file.WriteLine("Terminal: " + row[4].ToString());

					file.Write("\n");
					file.Write("=============================\n" +
							   "Example Company  Lda.\n" +
							   "Adress: Rua Exemplo n. 100,\n" +
							   "1o Andar 0000-000 Cidade - Portugal\n" +
							   "Web: www.company.example\n" +
							   "E-mail: info@company.example\n" +
							   "\n" +
							   "CONTATOS\n" +
							   "\n" +
							   "Suporte Tecnico: Ana Costa\n" +
							   "E-mail: suporte@company.example\n" +
							   "Telefone: 200 000 001\n" +
							   "Encomendas: Pedro Santos\n" +
							   "E-mail: encomendas@company.example\n" +
							   "\n" +
							   "Telefone Geral: 200 000 002\n" +
							   "Fax Geral: 200 000 003\n" +
							   "Telemovel Geral: 900 000 004\n" +
							   "============================\n" +
							   "\n" +
							   "\n" +
							   "\n" +
							   "\n" +
							   "\n" +
							   "\n" +
							   "\n" +
							   "\n");

						 // Every driver except OSPRINTER gets a paper-cut marker at the end of the
						 // test file.
						 if (row[1].ToString() != "OSPRINTER")
						 {
							 file.Write(@"<<PAPERCUT>>");
						 }

					file.Close();
				}
			}
			catch(Exception e)
			{
				Log.Write("Print test failed");
			}
		}

		#endregion

		#region Support
		/// <summary>
		/// Aplication Support Update
		/// </summary>
		public void SUPORTE()
		{
			try
			{

				// The support update starts only after the user confirms; errors are logged with a
				// translated message.
				if (MessageDG.ShowQuestionYesNo(mainWindow,Constant.ApplicationName, Language.Translate(10602)) == MessageDG.MessageResponse.Yes)
									{
										new SupportUtil(mainWindow);
									}
			}
			catch (Exception e)
			{
				Log.Write(Language.Translate(5023));
			}
		}

		/// <summary>
		/// Starts the remote support application.
		/// </summary>
		public void SUPORTE_REM()
		{
			try
			{
				// The platform checks run in order Windows, Mac, X11; the matching helper is
				// started from a tools folder two levels above the current directory, and no match
				// starts nothing.
				if (Platform.IsWindows)
					Process.Start(System.IO.Path.GetFullPath("..//..//tools//suportexd_win.exe"));
				else if(Platform.IsMac)
					Process.Start(System.IO.Path.GetFullPath("..//..//tools//suportexd_mac.app//Contents//MacOS//TeamViewerQS"));
				else if(Platform.IsX11)
					Process.Start(System.IO.Path.GetFullPath("..//..//tools//suportexd_linux//teamviewer7//teamviewer"));
			}
			catch (Exception e)
			{
				Log.Write("Não foi possivel iniciar a aplicação de suporte");
			}
		}


		/// <summary>
		/// Auto update this instance.
		/// </summary>
		public void AUTOUPDATE()
		{
			// Like AUTOPEN, an expired protection period blocks the update.
			if(SolroMex.IsActiveProtectionExpired)
			{
				MessageDG.ShowError(mainWindow,Constant.ApplicationName,SolroMex.GetActiveProtectionRestrictionMessage("AUTOUPDATE"));
				return;
			}

			try
			{
				// Any error while opening the update dialog is logged, not shown.
				new AutoUpdateDG(mainWindow);
			}
			catch (Exception e)
			{
				Log.Write("Não foi possivel fazer update");
			}
		}
		#endregion
	}
}
