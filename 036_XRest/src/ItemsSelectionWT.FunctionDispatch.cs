/*
 * Handles every click on a configurable function button, or a keyboard function routed here, by
 * passing the button's function name through Localization.PTFunction and running the branch whose
 * fixed name matches the result. Most branches also use the button's Parameter text. Before any
 * branch runs, the click resets the auto-send timer, must pass the button or function password,
 * and is written to the video overlay and the GDPR function log. Branches share process-wide state
 * in GlobalVars (typed digits, current board, employee, customer) and the worker-thread field t,
 * which the background branches check so that only one such job runs at a time. Names that match
 * no branch fall through to functions injected into the main window. After a branch finishes
 * without returning early, the button's target page is loaded if it is a known page, and focus
 * goes back to the item grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Drawing;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.Business.SAFT;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using XRest.InjectedFunctions;
using XRest.UI_Forms;
using XRest.UI_Forms.Invoicing;
using XRest.UI_Forms.UpdateWizards;
using RalnoRa.GC.Reports;
using Color = Gdk.Color;
using Menu = Gtk.Menu;
using Toolbar = Gtk.Toolbar;
using Path = System.IO.Path;
using static RalnoRa.Utils.Localization;
using System.IO;
using MessagingToolkit.QRCode.Codec;
using RalnoRa.PosDevices;

namespace XRest
{
	public partial class ItemsSelectionWT : BinContainer
	{
		/// <summary>
		/// One handler for all function buttons, so its fixed order matters. Timer reset, password
		/// check and logging come first. Then a single if/else chain picks one branch by the
		/// translated function name. Last come the page jump and the grid focus. Any `return`
		/// inside a branch skips both the page jump and the refocus, so a refused action leaves the
		/// current page in place.
		/// </summary>
		public void ButtonClicked(object sender, System.EventArgs args)
		{
			// Stays true for every named branch, even when that branch only shows a message. Only
			// the fallback for unknown names sets it to false, and sets it back to true once an
			// injected function really runs. It decides whether the button's ParameterPage is
			// loaded at the end.
			bool execute = true;
			// The timer is reset before the password check, so even a click that is then refused
			// restarts the auto-send countdown.
			MainWindow.ResetAutoSendTimer();
			// Many branches below call GetButton again with the same sender and args instead of
			// reusing this value. Branches that read buttonBE directly and those that read the
			// second result get the same inputs.
			ButtonBE buttonBE = GetButton(sender, args);
			// If the password check fails, the click ends here. Nothing is logged or dispatched,
			// the page stays the same and the grid does not get focus back.
			if(!this.CheckButtonOrFunctionPassword(buttonBE))
			     return;
			// These writes happen before dispatch. Every click that passes the password is
			// recorded, even if its branch later refuses because of permissions, protection or
			// missing parameters.
			WriteVideoOverlay(buttonBE);
			WriteGdprFunctionLog(buttonBE);

			// Only read at the end, when ParameterPage is parsed into it to pick the page to load.
			int numpage;

			// Item entry by code. The code comes from one of three sources, in order of
			// precedence: a keyboard when there is no parameter and no typed digits, the button
			// parameter, then the digits already typed into GlobalVars.GlobalDigit.
			if(Localization.PTFunction(buttonBE.Function).Equals("ITEM_N"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				// While flagEnvia is set, this branch and the ENVIA, FCONTA, FCONTA_N and SCONTA
				// branches do nothing. The click still counts as executed, so the page jump at the
				// end still happens.
				if (!flagEnvia)
				{
					// The keyboard is opened only when both the parameter and the typed digits are
					// empty. If either holds text, the code is taken from it without asking.
					if (string.IsNullOrEmpty(buttonBE_New.Parameter) && GlobalVars.GlobalDigit == "")
					{
						// With this flag a plain keyboard collects the code, without it the
						// numeric keypad does; the item goes on for the employee at the till.
						if(FlagSettingsManager.HasFlag(AdvancedFlags.USERNAME_AS_BARCODE))
                        {
							// The keyboard only collects text. ITEM_N runs from the Enter handler,
							// so nothing is added until the user confirms. A null ModifyEntry
							// gives an empty code rather than an exception.
							KeyboardWT keyboard = new KeyboardWT (mainWindow, true, false,"ITEM");
                            keyboard.OnEnterKeyPress += delegate
                            {
                                ITEM_N(mainWindow.GetCurrentBoardNumber(),
                                       mainWindow.GetCurrentEmployeeNumber(),
                                       keyboard.ModifyEntry?.Text ?? string.Empty,
                                       mainWindow);
                            };
                        }
                        else
                        {
                            EmployeeKeyboardWT keyboard2 = new EmployeeKeyboardWT ("ITEM", mainWindow);
                            var result = 0;
                            // The keypad gives the code typed (DisplayValue keeps a barcode's
                            // leading zeros); the employee is the one at the till.
                            keyboard2.OnOKClickedEvent += delegate (double value)
                            {
                                // When DisplayValue is empty, the numeric value is cast to long,
                                // which drops any fraction. For example, 5.9 becomes "5" and 123.0
                                // becomes "123".
                                string codeBar = string.IsNullOrEmpty(keyboard2.DisplayValue) ? ((long)value).ToString() : keyboard2.DisplayValue;
                                ITEM_N(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), codeBar, mainWindow);
                            };
                        }
						
					}
					else
					{
                        // A non-empty parameter wins over typed digits. In that case
                        // GlobalVars.GlobalDigit is not cleared here and stays for the next
                        // function.
                        if (!string.IsNullOrEmpty(buttonBE_New.Parameter))
                        {
                            // Codes in ItemBE.Reserved.ReservedItems cannot be sold from a button
                            // parameter. The message replaces each "|BR|" in the translated text
                            // with a line break, and the early return also skips the page jump.
                            if (ItemBE.Reserved.ReservedItems.Contains(buttonBE_New.Parameter))
                            {
                                MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14214).Replace("|BR|", "\n"));
                                return;
                            }
                            ITEM_N(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), buttonBE_New.Parameter, mainWindow);
                        }
						else
						{
							// The typed digits are copied and cleared before ITEM_N runs, so a
							// later function does not use them again as a quantity or discount.
							string saveCode = GlobalVars.GlobalDigit;
							GlobalVars.GlobalDigit = string.Empty;
							ITEM_N(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), saveCode, mainWindow);
						}
					}
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ENVIA"))
			{
				if (!flagEnvia)
				{
					// The total label shows a translated status at size 25 and the subtotal is
					// reset to zero before sending. The send itself gets a clone of the current
					// database and the terminal from IniFile.
					this.SetTotalValue(Language.Translate(4292), 25);
					SetSubTotalAndServices(0, false, Db.CurrentDatabase);
					ENVIA(Db.CurrentDatabase.Clone(), mainWindow.GetCurrentBoardNumber(),
					      mainWindow.GetCurrentEmployeeNumber(), false, false, IniFile.Terminal);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("EMPR"))
			{
				// EMPR takes no input here. The _N, F and _I forms below pass the button's
				// parameter.
				EMPR();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("EMPR_N"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				// ValidadeFunctionParameter, called with (true, false), decides whether the
				// parameter is acceptable. When it fails, only translated message 2066 is shown
				// and EMPR_N never runs.
				if(!Function.ValidadeFunctionParameter(buttonBE_New.Parameter, true, false))
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				}
				else
					EMPR_N(buttonBE_New.Parameter, true);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("EMPRF"))
			{
				EMPRF();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("EMPRF_N"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				if(!Function.ValidadeFunctionParameter(buttonBE_New.Parameter, true, false))
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				}
				else
					EMPRF_N(buttonBE_New.Parameter, true);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("EMPR_I"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				// Unlike EMPRF_I just below, EMPR_I gets the parameter without calling
				// ValidadeFunctionParameter first.
				EMPR_I(buttonBE_New.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("EMPRF_I"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				if(!Function.ValidadeFunctionParameter(buttonBE_New.Parameter, true, false))
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				}
				else
					EMPRF_I(buttonBE_New.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("QNT"))
			{
				QNT();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("QNT_N"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				if(!Function.ValidadeFunctionParameter(buttonBE_New.Parameter, true, false))
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				}
				else
				{
					// Typed digits override the button's fixed quantity. Digits that do not parse
					// give 0. For example, GlobalDigit "3" gives QNT_N("3") whatever the parameter
					// says. The digits are not cleared here.
					if(GlobalVars.GlobalDigit.Trim() != "")
					{
						decimal quant;
						if(!StringUtils.TryGetDecimal(GlobalVars.GlobalDigit, out quant))
							quant = 0;
						// The parsed decimal is turned back into text with ToString, so QNT_N
						// receives the normalised number rather than the raw typed digits.
						QNT_N(quant.ToString());
					}
					else
						QNT_N(buttonBE_New.Parameter);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("FCONTA"))
			{
				if (!flagEnvia)
				{
					// Closing the bill needs the FECHAR_CONTA permission. Without it only
					// translated message 57 is shown.
					if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.FECHAR_CONTA))
					{
						// Payment type 1 sets the fast path. If it is missing, the
						// null-conditional gives null here instead of throwing, and the comparison
						// below sends the click to MULTIPAYMENT.
						PaymentTypeBE paymentType = MainWindow.GeneratePaymentTypeBE(1);
						var currencyResultPaymentType = paymentType?.CurrencyId;
						var currencyResultSelectedInMainWindow = GlobalVars.GlobalActualCurrency.Id;

						// A single-step close needs both a matching currency and a free invoicing
						// engine. Either failing opens MULTIPAYMENT instead of refusing. By
						// contrast, FCONTA_N returns when the engine is busy.
						if (currencyResultPaymentType == currencyResultSelectedInMainWindow 
						    && WaitForExternalDevices.IsInvoicingEngineFree())
							FCONTA(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber());
						else
							MULTIPAYMENT();
					}
					else
						MessageDG.ShowInfo(mainWindow,Constant.ApplicationName,Language.Translate(57));	
				}	
			}
			else if (Localization.PTFunction(buttonBE.Function).Equals("FCONTA_N"))
			{
				if (!flagEnvia)
				{
					ButtonBE buttonBE_New = GetButton(sender, args);
					// Starts at 1 but is only used after the parameter passes validation. An
					// invalid parameter falls through to MULTIPAYMENT without using it.
					int pageNum = 1;

					// A busy invoicing engine ends the click silently, before any dialog or
					// permission check.
					if (!WaitForExternalDevices.IsInvoicingEngineFree())
						return;

					if (Function.ValidadeFunctionParameter(buttonBE_New.Parameter, true, false))
					{
						// The numeric parameter selects the payment type passed to
						// GeneratePaymentTypeBE. A missing type, or one in another currency than
						// the selected one, falls through to MULTIPAYMENT.
						pageNum = Convert.ToInt32(buttonBE_New.Parameter);
						var paymentTypeBE = MainWindow.GeneratePaymentTypeBE(Convert.ToInt32(pageNum));
						if (paymentTypeBE != null && paymentTypeBE.CurrencyId == GlobalVars.GlobalActualCurrency.Id)
						{
							// An inactive payment type can still be used, but only after a Yes/No
							// confirmation. No aborts the close.
							if (paymentTypeBE.Inactive
							    && MessageDG.ShowQuestionYesNo(mainWindow, 
							                                   Constant.ApplicationName,
							                                   Language.Translate(39227))
							    == MessageDG.MessageResponse.No)
								return;

							// The permission is checked only after the inactive-type prompt, so a
							// user without FECHAR_CONTA may see that prompt before being refused.
							if (Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.FECHAR_CONTA))
							{
								var saZone = new SaleZoneAreaObjectBE();
								// The document type is chosen for the current employee with a new,
								// empty sale-zone object. It may come back null, and the branches
								// below treat that case apart.
								var _docType = DocumentTypeSelector.SelectEntity( MainWindow.GetUserOnGlobalListEmployee(mainWindow.GetCurrentEmployeeNumber()),saZone);
								// This selects between two paths. A type that is not sent to a
								// checking account, on a terminal that does not show the customer
								// board, is paid directly. Everything else goes to the
								// checking-account path further down, including direct types when
								// the customer board is shown.
								if (!paymentTypeBE.SendToCheckingAccount && !IniFile.TerminalConfiguration.ShowCustomerBoard)
								{
									// Payments cannot be mixed on one document. If any line
									// already entered is for a checking-account holder, the direct
									// close is refused. The other path refuses the opposite mix.
									if (documentController.InvoicePaymentDetailsList.Any(x => x.SendToCheckingAccountHolder))
									{
										MessageDG.ShowExclamation(mainWindow, Language.Translate(63), Language.Translate(47488));
										return;
									}
									
									// When the configured card terminal uses this payment type,
									// the existing payment lines are ignored. The close is made
									// with one new line for the whole VirtualTotal in this type's
									// currency and rate.
									if (TpaMachine.HasConfiguredMachine && TpaMachine.Current.CurrentConfig != null && paymentTypeBE.Id == TpaMachine.Current.CurrentConfig.PaymentTypeId)
									{
										InvoicePaymentDetailsBE paymentDetailsBE = new InvoicePaymentDetailsBE(0, 0, 0, paymentTypeBE.CurrencyId, paymentTypeBE.Currency().EuroConvertionRate, paymentTypeBE.Id, documentController.VirtualTotal,  paymentTypeBE.PaymentMechanism, false, paymentTypeBE.SendToCheckingAccount);
										List<InvoicePaymentDetailsBE> listDetails = new List<InvoicePaymentDetailsBE>();
										listDetails.Add(paymentDetailsBE);
										FECHA_CONTA_N(mainWindow.GetCurrentBoardNumber(),
											mainWindow.GetCurrentEmployeeNumber(), 
											paymentTypeBE, false, 
											IniFile.Terminal, 1, 
											listDetails, 
											GlobalVars.GlobalCustomer,
											GlobalVars.NextInvoiceDestinationCashier);
									}
									else 
									{
										// The voucher flow is only offered for a known document
										// type other than "NC". A null type or "NC" closes with
										// the payment lines already entered.
										if (_docType != null 
										    && !_docType.InvoiceType.Equals("NC"))
										{
											// A voucher payment needs a positive total. Other
											// mechanisms, or a zero total, close with the existing
											// payment lines instead.
											if (paymentTypeBE.PaymentMechanism.Equals(PaymentMechanism.Voucher.ToString()) && documentController.VirtualTotal > 0)
											{
												var gui = new VoucherUI(mainWindow, GlobalVars.GlobalCustomer, documentController.VirtualTotal);
												if (gui.Run() == (int) ResponseType.Accept)
												{
													// The chosen voucher is cloned before use. Its
													// TotalToSpend becomes the payment amount, and the
													// voucher payment is linked to the voucher both by
													// Guid and by reference.
													var voucher = gui.Voucher.Clone();
													var voucherPayment = new VoucherPaymentDetail();
													voucherPayment.Amount = voucher.TotalToSpend;
													voucherPayment.Guid = Guid.NewGuid();
													voucherPayment.VoucherGuid = voucher.Guid;
													voucherPayment.Voucher = voucher;
													var invoicePayment = new InvoicePaymentDetailsBE(0, 0, 0, paymentTypeBE.CurrencyId, paymentTypeBE.Currency().EuroConvertionRate, paymentTypeBE.Id, voucherPayment.Amount, paymentTypeBE.PaymentMechanism, false, paymentTypeBE.SendToCheckingAccount, 0);
													invoicePayment.VoucherPaymentDetail = voucherPayment;
													// ChildGuid points the invoice payment line at the
													// new voucher payment's Guid, tying the two records
													// together.
													invoicePayment.ChildGuid = invoicePayment.VoucherPaymentDetail.Guid;

													var Details = new List<InvoicePaymentDetailsBE>();
													Details.Add(invoicePayment);
													// If the voucher covers more than the total, a
													// second line in the same payment type holds the
													// negative excess. For example, a total of 20 and a
													// voucher of 25 give lines of 25 and -5, which net
													// to 20.
													if (voucherPayment.Amount > documentController.VirtualTotal)
													{
														Details.Add(new InvoicePaymentDetailsBE(0, 0, 0, paymentTypeBE.CurrencyId, paymentTypeBE.Currency().EuroConvertionRate, paymentTypeBE.Id, -1 * (voucherPayment.Amount - documentController.VirtualTotal), paymentTypeBE.PaymentMechanism, true, paymentTypeBE.SendToCheckingAccount, 0));
													}

													// If the voucher covers less than the total, the
													// payment dialog opens with the full total and the
													// voucher line already in it, so the rest can be
													// paid. For example, total 30 and voucher 20 leave
													// 10. The close uses the dialog's list only on
													// Accept.
													if (voucherPayment.Amount < documentController.VirtualTotal)
													{
														PaymentWT paymentUi = new PaymentWT(mainWindow, mainWindow.GetCurrentBoardNumber(), documentController.VirtualTotal, false, Details);
														if (paymentUi.Run() == (int) ResponseType.Accept)
														{
															FECHA_CONTA_N(mainWindow.GetCurrentBoardNumber(),
																mainWindow.GetCurrentEmployeeNumber(), 
																paymentTypeBE, false,
																IniFile.Terminal, 1,
																paymentUi.ListInvoiceDetails, 
																GlobalVars.GlobalCustomer,
																GlobalVars.NextInvoiceDestinationCashier);
														}
													}
													else
													{
														// Reached when the voucher equals or exceeds the
														// total. Details then holds either the voucher line
														// alone or the voucher line plus its negative excess
														// line.
														FECHA_CONTA_N(mainWindow.GetCurrentBoardNumber(),
															mainWindow.GetCurrentEmployeeNumber(), 
															paymentTypeBE, false,
															IniFile.Terminal, 1,
															Details, 
															GlobalVars.GlobalCustomer,
															GlobalVars.NextInvoiceDestinationCashier);
													}
												}
											}
											else
											{
												// Non-voucher mechanisms, or a zero total, close
												// with the payment lines the document controller
												// already holds.
												FECHA_CONTA_N(mainWindow.GetCurrentBoardNumber(),
													mainWindow.GetCurrentEmployeeNumber(), 
													paymentTypeBE, false,
													IniFile.Terminal, 1,
													documentController.InvoicePaymentDetailsList, 
													GlobalVars.GlobalCustomer,
													GlobalVars.NextInvoiceDestinationCashier);
											}
										}
										else
										{
											// Used when there is no document type or the type is
											// "NC": the close proceeds with the existing payment
											// lines and no voucher handling.
											FECHA_CONTA_N(mainWindow.GetCurrentBoardNumber(),
												mainWindow.GetCurrentEmployeeNumber(), 
												paymentTypeBE, false,
												IniFile.Terminal, 1,
												documentController.InvoicePaymentDetailsList, 
												GlobalVars.GlobalCustomer,
												GlobalVars.NextInvoiceDestinationCashier);
										}
									}
								}
								else
								{
									// Checking-account path. It is refused if any line already
									// entered is not for a checking-account holder, the reverse of
									// the rule on the direct path.
									if(documentController.InvoicePaymentDetailsList.Any(x => !x.SendToCheckingAccountHolder))
									{
										MessageDG.ShowExclamation(mainWindow, Language.Translate(63), Language.Translate(47488));
										return;
									}
									
									if (_docType != null)
									{
										// For client country codes 351 and 244 only, a
										// checking-account payment type cannot close an "FR"
										// document. The message includes the document type's
										// description, and the close aborts.
										if ((SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 244))
										{
											if (paymentTypeBE.SendToCheckingAccount && _docType.InvoiceType.Equals("FR"))
											{
												MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(38490, _docType.Description));
												return;
											}
										}	
									}
									// A checking-account close needs a customer. A KeyId of "0"
									// means none is set, so a modal chooser opens, and anything
									// but Accept aborts the close.
									if (GlobalVars.GlobalCustomer.KeyId == "0")
									{
										var customerChooser = new CustomerChooserUI("Teste", mainWindow, true, DialogFlags.DestroyWithParent)
										{
											Modal = true
										};
										customerChooser.Show();
										if (customerChooser.Run() != (int) ResponseType.Accept)
											return;
									}
                                    // Checking-account types also ask for a payment mode, and its
                                    // id replaces the fixed 1. Cancelling the mode dialog aborts.
                                    if (paymentTypeBE.SendToCheckingAccount)
                                    {
										PaymentModeDG paymentMode = new PaymentModeDG(mainWindow);
										if (paymentMode.Run() != (int)ResponseType.Accept) return;
                                        
                                        FECHA_CONTA_N(mainWindow.GetCurrentBoardNumber(), 
													mainWindow.GetCurrentEmployeeNumber(), 
													paymentTypeBE, 
													false, 
													IniFile.Terminal, paymentMode.PaymentModeId,
													documentController.InvoicePaymentDetailsList, 
													GlobalVars.GlobalCustomer,
													GlobalVars.NextInvoiceDestinationCashier);	
                                    }
                                    else
                                    {
                                        // Reached on the checking-account path by a direct type
                                        // when the customer board is shown. It closes with payment
                                        // mode 1.
                                        FECHA_CONTA_N(mainWindow.GetCurrentBoardNumber(), 
                                                      mainWindow.GetCurrentEmployeeNumber(), 
                                                      paymentTypeBE, 
                                                      false, 
                                                      IniFile.Terminal, 1,
                                                      documentController.InvoicePaymentDetailsList, 
                                                      GlobalVars.GlobalCustomer,
                                                      GlobalVars.NextInvoiceDestinationCashier);
                                    }
								}
							}
							else
								MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
						}
						else
							MULTIPAYMENT();
					}
					else
						MULTIPAYMENT();
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("SCONTA"))
			{
				if (!flagEnvia)
				{
					// Unlike ENVIA above, this call gets Db.CurrentDatabase itself rather than a
					// clone.
					SCONTA(Db.CurrentDatabase, mainWindow.GetCurrentBoardNumber(),
						mainWindow.GetCurrentEmployeeNumber(), false,
						IniFile.Terminal);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("APAGAT"))
			{
				// The parameter selects APAGAT's two flags: "0" gives (false, false), "2" gives
				// (false, true), "3" gives (true, true), and any other text, such as "1", gives
				// (true, false).
				if(buttonBE.Parameter.ToString() == "0")
					APAGAT(false, false);
				else if(buttonBE.Parameter.ToString() == "2")
					APAGAT(false, true);
				else if(buttonBE.Parameter.ToString() == "3")
					APAGAT(true, true);
				else
					APAGAT(true, false);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("TRANMESA"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				int tableNumber;

				// A numeric parameter names the destination table. Anything else opens the
				// transfer with 0.
				if(int.TryParse(buttonBE_New.Parameter, out tableNumber))
				{
					var sDAux = (TableManager.GetInstance()).GetSeriesDiscountForTable(tableNumber);
					// Tables whose series discount is set for prepaid cards cannot be the
					// destination of a transfer. The message is shown and the click ends.
					if (sDAux != null && sDAux.PrepaidCards)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(39327));
						return;
					}
					
					mainWindow.ShowTransMesa(tableNumber);
				}
				else
					mainWindow.ShowTransMesa(0);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PUNIT"))
			{
					// Any one of ALTERAR_PRECO, INTERNO or ADMINISTRADOR is enough. The same
					// three-way check guards ALTERPRECO, PRECO, PRECO_FIXO, FPRECO, TROCA_PRECO,
					// TROCA_QNT and EDITA_LINHA.
					if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO) ||
					      Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.INTERNO)||
					      Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ADMINISTRADOR))
						PUNIT(mainWindow);
					else
						MessageDG.ShowInfo(mainWindow, Constant.ApplicationName,Language.Translate(57));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ADICIONA"))
			{
				ADICIONA(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber());
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PAG"))
			{
				PAG();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("SAIR"))
			{
				SAIR();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("LIMPA_BASE"))
			{
				LIMPA_BASE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("FDIA"))
			{
				// The daily close is refused while the program is offline. Nothing else is checked
				// first.
				if (GlobalVars.IsOffline)
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(38595));
					return;
				}
				
				var xconfig = (new XConfigProvider()).Get(IniFile.ConfigID);
				// With AutoCloseSession on, only the blind-cashier check runs before CDIA with
				// TipoFecho.PEndingDays. This call is synchronous on the UI thread and skips every
				// prompt and check below.
				if(xconfig.AutoCloseSession)
				{
					if (!ValidateBlindCashiers()) {
						return;
					}
					CDIA (Db.CurrentDatabase.Clone (), TipoFecho.PEndingDays, 0);
					return;
				}
               
                try
                {
                    // Prepaid cards that still need closing are listed first. If any exist, the
                    // user confirms with their count, and each card is closed one by one behind
                    // the spinner.
                    var prepaidCards = new CheckingAccountCardsBO(Db.CurrentDatabase.Clone());
                    var listOrphanCards = prepaidCards.GetPrepaidCardsToCloseList();
                    if (listOrphanCards.Count > 0)
                    {
                        // Answering No here aborts the whole daily close, not just the card step.
                        if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName,
                            string.Format (Language.Translate (40747), listOrphanCards.Count))
                            == MessageDG.MessageResponse.No)
                            return;
                        ShowSpin();
                        for (int i = 0; i < listOrphanCards.Count; ++i)
                            prepaidCards.ClosePrepaidCard(listOrphanCards[i]);
                        DialogDestroy();
                    }
                }
                catch (Exception ex)
                {
                    // A failure while closing cards is logged and the spinner removed. The user
                    // can then carry on with the daily close or stop it.
                    Log.Write(ex);
                    DialogDestroy();
                    MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(44745));
                    if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(44749))
                        == MessageDG.MessageResponse.No)
                        return;
                }

			
                try
                {
                    var serie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x=> x.IsCurrentDocumentSerie).Id;
                    if (IniFile.TerminalConfiguration.DefaultSerieId > 0)
                        serie = IniFile.TerminalConfiguration.DefaultSerieId;

                    var userBe = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
                    if (userBe != null && userBe.DefaultSerieId > 0)
                        serie = userBe.DefaultSerieId;

                    // Each listed prepaid card is charged the shortfall up to its minimum
                    // consumption. For example, a minimum of 50 with 30 already consumed applies
                    // 20.
                    var prepaidCards = new CheckingAccountCardsBO(Db.CurrentDatabase.Clone());
                    var listPrepaidApplyMinimumConsumption = prepaidCards.GetPrepaidToApplyMinimumConsumption();
                    if (listPrepaidApplyMinimumConsumption != null && listPrepaidApplyMinimumConsumption.Count > 0)
                    {
                        ShowSpin();
                        try
                        {
                            for (int i = 0; i < listPrepaidApplyMinimumConsumption.Count; ++i)
                            {
                                prepaidCards.ApplyMinimumConsumptionOnPrepaid(
                                    listPrepaidApplyMinimumConsumption[i].Number,
                                    listPrepaidApplyMinimumConsumption[i].SerieType,
                                    listPrepaidApplyMinimumConsumption[i].MinimumConsumption -
                                        listPrepaidApplyMinimumConsumption[i].CurrentConsumption);
                            }
                        }
                        catch (Exception ex2)
                        {
                            // The inner catch logs and rethrows, so the outer catch below shows
                            // the error. The finally block removes the spinner either way.
                            Log.Write(ex2);
                            throw ex2;
                        }
                        finally
                        {
                            DialogDestroy();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This failure is not logged again here, because the inner catch already
                    // logged it. The user can still continue with the close.
                    MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(44752));
                    if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(44749))
                        == MessageDG.MessageResponse.No)
                        return;
                }

				// Both cashier checks run after the prepaid steps. Failing either one ends the
				// click with the prepaid changes already applied.
				if (!ValidateBlindCashiers()) {
					return;
				}

				if (!ValidateDailySessionCashiers()) {
					return;
				}

				// One hour after the last close. If the button is pressed before then, an extra
				// confirmation follows. For example, a close at 23:00 and a click at 23:30 give a
				// closeDate of 00:00, later than now, so the user is asked again.
				var closeDate = xconfig.LastSessionClose.AddHours(1);
				// Computed before any prompt and used further down to warn when the session has no
				// documents.
				var hasDocuments = FDiaBO.GetInstance().HasDocumentsInSession(xconfig.SessionDate);

				// ANTES de avis de orders por enviar..
				// remover artigos que estavam marcados para remover porventura não removidos da ultima vez

				DataRow row1 = Db.CurrentDatabase.GetDataRow(
					"select " +
					"	sum(Cont1) as Cont1, " +
					"	sum(Cont2) as Cont2 " +
					"from ( " +
					" select " +
					"		count(*) as Cont1, " +
					"		0 as Cont2 " +
					"		from TmpDocumentsTables " +
					"	union all " +
					"	select " +
					"		0 as Cont1, " +
					"		count(*) as Cont2 " +
					"		from TmpDocumentsTables " +
					"		where " +
					"			ItemType = 3 " +
					")tabx; ");
				// The query returns the total number of temporary rows and how many have ItemType
				// 3. The rows are deleted only when all of them are ItemType 3 and there is at
				// least one. For example, 4 of 4 are deleted, while 4 of 5 are kept.
				if (row1 != null)
				{
					int tmpDocs = Convert.ToInt32(row1["Cont1"].ToString());
					int remove  = Convert.ToInt32(row1["Cont2"].ToString());
					if (tmpDocs == remove && remove > 0)
					{
						Db.CurrentDatabase.ExecuteCommand("delete from tmpDocumentsTables where ItemType = 3");
					}
				}

				// Invalid delivery status records are cleared first, so they do not affect the
				// count that follows.
				new RalnoRa.DeliveryProvider().ClearInvalidDeliveryStatusRecords();

				// Counts the temporary document rows still open. The left join means a row with no
				// delivery status counts, as does an unscheduled one. A scheduled row counts only
				// if its order date is on or before the session date, so orders scheduled for
				// later days do not block the close.
				int deliveryStatusNow = Convert.ToInt32(Db.CurrentDatabase.GetDataRow(
															"SELECT count(*) FROM tmpdocumentstables tb left join deliveryStatus d on tb.salezoneareaobjectid = d.BoardNumber WHERE IFNULL(d.IsSChedule, 0) = 0 OR (IFNULL(d.IsSChedule, 0) = 1 AND date(d.OrderDate) <= date((SELECT SessionDate FROM xconfig)));")[0].ToString());

				// Main confirmation, showing the session date as dd/MM/yyyy. Answering No ends the
				// click with nothing changed by this step.
				if (MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName,
													 Language.Translate(3004) + "\n" + Language.Translate(3003) + " " +
													 xconfig.SessionDate.ToString("dd/MM/yyyy")) == MessageDG.MessageResponse.Yes)
				{
					// Test if temporary orders still exist
					if (File.Exists(Constant.PathXml + "TemporaryOrders.xml")
						&& MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName,
															Language.Translate(14058)) == MessageDG.MessageResponse.No)
					{
						return;
					}

					// Test if tomorrow is the real tomorrow;
					if (closeDate > DateTime.Now
						&& MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName,
															Language.Translate(3002) + "\n" + Language.Translate(3003) + " " +
															xconfig.SessionDate.ToString("dd/MM/yyyy")) == MessageDG.MessageResponse.No)
					{
						return;
					}

					// A session with no documents can still be closed, but only after a further
					// Yes.
					if (!hasDocuments
						&& MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName,
															Language.Translate(3005) + "\n" + Language.Translate(3003) + " " +
															xconfig.SessionDate.ToString("dd/MM/yyyy")) == MessageDG.MessageResponse.No)
					{
						return;
					}

					// If open records remain, the close is refused unless the terminal has
					// UnlimitedNumberTables and the program is STE2. Only then can open records be
					// carried over.
					if (deliveryStatusNow > 0)
					{
						if (!IniFile.TerminalConfiguration.UnlimitedNumberTables ||
							SolroMex.XDProgram != XDProg.STE2)
						{
							MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2042));
							return;
						}

						// The confirmation text includes the open count. The expected answer is
						// the current brand's default password, or a fixed fallback when no brand
						// is set, with the count appended. For example, a count of 3 ends the
						// answer with "3".
						if (MessageDG.ShowQuestionYesNoWithConfirmation(mainWindow, Constant.ApplicationName,
														  string.Format(Language.Translate(5055), deliveryStatusNow)
														  + string.Format(Language.Translate(14250), deliveryStatusNow),
														  (Branding.CurrentBrand == null? "xd": Branding.CurrentBrand.DefaultPassword) + deliveryStatusNow,
														  true) == MessageDG.MessageResponse.No)
						{
							return;
						}

						LockedCardsProvider lockedCardsProvider = new LockedCardsProvider();
						
						// The two lock flags are read from MessageDG after the confirmation dialog
						// has closed. Each lock runs only when its flag is set.
						if (MessageDG.LockOpenCards)
							lockedCardsProvider.LockOpenCards();
						if (MessageDG.LockOpenCardsCustomers)
							lockedCardsProvider.LockOpenCardsCustomers(Language.Translate(6019));

						DocumentBodyProvider documentBodyProvider = new DocumentBodyProvider();
						// Open document bodies are moved to the open-documents store, so they
						// survive the close being carried over.
						documentBodyProvider.MoveToDocumentsBodysOpen();
					}

					// The close time is saved before the worker starts and before the busy check
					// below. If that check returns, LastSessionClose has already moved forward.
					xconfig.LastSessionClose = DateTime.Now;
					new XConfigProvider().Save(xconfig);
					// Another background job is still running, so this close does not start and no
					// spinner is shown.
					if (t != null && t.IsAlive)
						return;
					ShowSpin();
					// The daily close runs off the UI thread. The follow-up file task is started
					// first and awaited last, so both run at the same time. If the close throws,
					// the error is logged, the spinner is removed and the error is shown.
					t = new Thread(new ParameterizedThreadStart(data => {
                        // The follow-up task and FDIA each get their own database clone, so the
                        // two connections are not shared across threads.
                        var taskVerifyFollowUpFFile = FollowUpFileFunctions.VerifyAndCreateFollowUpErp(Db.CurrentDatabase.Clone());
                        try
                        {
                            FDIA(Db.CurrentDatabase.Clone(), TipoFecho.DayMovement, true, true);
                        }
                        catch(Exception ex)
                        {
                            Log.Write(ex);
                            DialogDestroy();
                            // The error dialog is posted to the GTK main loop with
                            // Application.Invoke rather than built on the worker thread.
                            Gtk.Application.Invoke(delegate {
                                MessageDG.ShowError(mainWindow, Constant.ApplicationName, ex.Message);
                            });
                        }

                        taskVerifyFollowUpFFile.Wait();
					 }));
					t.Start();
				}
            }
			else if(Localization.PTFunction(buttonBE.Function).Equals("CDIA"))
			{
				// The monthly close needs the blind-cashier check to pass. It then starts only
				// when no background job is alive. A click while a job is running is ignored
				// without a message.
				if (!ValidateBlindCashiers()) {
					return;
				}

				if (t == null)
				{
					ShowSpin();
                    t = new Thread(new ParameterizedThreadStart(
                        data => {
                            var taskVerifyFollowUpFFile = FollowUpFileFunctions.VerifyAndCreateFollowUpErp(Db.CurrentDatabase.Clone());
                            // Same pattern as the daily close: the follow-up file task starts
                            // first, CDIA runs with TipoFecho.Mensal and filter 0, and the task is
                            // awaited at the end.
                            CDIA(Db.CurrentDatabase.Clone(), TipoFecho.Mensal, 0);
                            taskVerifyFollowUpFFile.Wait();
                        }
                    ));

					t.Start();
				}
				else if (!t.IsAlive)
				{
					ShowSpin();
                    t = new Thread(new ParameterizedThreadStart(
                        data => {
                            var taskVerifyFollowUpFFile = FollowUpFileFunctions.VerifyAndCreateFollowUpErp(Db.CurrentDatabase.Clone());
                            CDIA(Db.CurrentDatabase.Clone(), TipoFecho.Mensal, 0);
                            taskVerifyFollowUpFFile.Wait();
                        }
                    ));
					t.Start();
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("TESTE_N"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				if(!Function.ValidadeFunctionParameter(buttonBE_New.Parameter, true, false))
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				}
				else if(MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(5007)) == MessageDG.MessageResponse.Yes)
				{
					// After the parameter passes and the user confirms, page 1 is loaded before
					// TESTE_N runs.
					LoadPage(1, "");
					TESTE_N(buttonBE_New.Parameter);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("EXTERNO"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				if(string.IsNullOrEmpty(buttonBE_New.Parameter))
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				else
				{
					try
					{
						// The parameter goes straight to Process.Start as the file or command to
						// open. Any exception only shows message 10700 and is not logged.
						System.Diagnostics.Process.Start(buttonBE_New.Parameter);
					}
					catch (Exception ex)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(10700));
					}
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("SCRIPT"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				if(string.IsNullOrEmpty(buttonBE_New.Parameter))
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				else
				{
					try
					{
						// The parameter is handed to sh.Start. Exceptions go to the console and
						// message 10700 is shown.
						sh.Start(buttonBE_New.Parameter);
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex);
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(10700));
					}
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("TOTDIA"))
			{
				TOTDIA();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("OPENCARDS"))
			{
				// The dialog is shown without being run, so the click returns at once and the page
				// jump may happen while it is open.
				OpenTablesDG openTablesDg = new OpenTablesDG(mainWindow);
				openTablesDg.ShowAll();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("TOTDIAT"))
			{
				TOTDIAT();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("MOVDIA"))
			{
				MOVDIA();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("MOVDIAT"))
			{
				MOVDIAT();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("MOVDIAAB"))
			{
				MOVDIAAB();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("MOVMABERTAS"))
			{
				MOVMABERTAS();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CASHDROPAYMENT"))
			{
				CASHDROPAYMENT();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CASHMACHINEPAYMENT"))
			{
				CASHMACHINEPAYMENT();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CASHMACHINEBO"))
			{
				CASHMACHINEBO();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("BACKUP"))
			{
				BACKUP();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DELIVERY_MANAGER"))
			{
				DELIVERY_MANAGER();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("INSTALL_FROM_BACKUP"))
			{
				INSTALL_FROM_BACKUP();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("RECTIFY_LICENSE"))
			{
				RECTIFY_LICENSE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CONTAPLUS"))
			{
				CONTAPLUS();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("SAGEEXPORT"))
			{
				SAGEEXPORT();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("WELCOME"))
			{
				WELCOME();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("EXTENDLIC"))
			{
				EXTENDLIC();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("LIQWARN"))
			{
				LIQWARN();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("RESTORE"))
			{
				RESTORE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("AUTOPEN"))
			{
				AUTOPEN();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("SQLITE2MYSQL"))
			{
				SQLITE2MYSQL();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("WINDOWMIN"))
			{
				WINDOWMIN();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CUSTOMEREXTRAFIELDS"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				// Needs some parameter text, but unlike the numeric functions it is not passed
				// through ValidadeFunctionParameter.
				if (string.IsNullOrEmpty(buttonBE_New.Parameter))
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				else
					CUSTOMEREXTRAFIELDS(buttonBE_New.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("SAIR_SO"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				// An empty parameter means 1. Otherwise the text is converted with int.Parse.
				if (string.IsNullOrEmpty(buttonBE_New.Parameter))
					SAIR_SO(1);
				else
					SAIR_SO(int.Parse(buttonBE_New.Parameter));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PRINTTESTLINUX"))
			{
				PRINTTESTLINUX();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PRINTTESTGLOBAL"))
			{
				PRINTTESTGLOBAL();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("SUPORTE"))
			{
				SUPORTE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("SUPORTE_REM"))
			{
				SUPORTE_REM();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("AUTOUPDATE"))
			{
				AUTOUPDATE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ACTIVEPROTECTION"))
			{
				// ACTIVEPROTECTION runs the same AUTOUPDATE call as the AUTOUPDATE button.
				AUTOUPDATE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DESCONTO"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				// Validated with (false, false). An empty parameter becomes decimal.MinValue and
				// is passed to DESCONTO in place of a number.
				if(!Function.ValidadeFunctionParameter(buttonBE_New.Parameter, false, false))
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				}
				else
				{
					decimal discount = string.IsNullOrEmpty(buttonBE_New.Parameter) ? decimal.MinValue : StringUtils.StringToDecimal(buttonBE_New.Parameter);
					// Percentages above 100 are refused. For example, 150 is rejected while 100 is
					// passed on.
					if(discount > 100)
					{
						MessageDG.ShowExclamation(mainWindow, "", Language.Translate(5002));
						return;
					}
					DESCONTO(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), discount);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DESCONTO_P"))
			{
				// Both an employee and a board must be set. Each missing one shows message 2004
				// and stops.
				if(GlobalVars.GlobalEmployeeNumber <= 0)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
					return;
				}
				if(GlobalVars.GlobalBoardNumber <= 0)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
					return;
				}
				ButtonBE btnBE = GetButton(sender, args);
				decimal discount;
				// A zero or unparsable parameter falls back to the typed digits, which are not
				// cleared. If both are empty, 0 is passed on.
				StringUtils.TryGetDecimal(btnBE.Parameter, out discount);
				if(discount == 0)
					StringUtils.TryGetDecimal(GlobalVars.GlobalDigit, out discount);
				DESCONTOVP(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, discount);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DESCONTO_V"))
			{
				if(GlobalVars.GlobalEmployeeNumber <= 0)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
					return;
				}
				if(GlobalVars.GlobalBoardNumber <= 0)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
					return;
				}
				// The total is rounded to 2 decimals away from zero. If it rounds to 0 the click
				// ends silently, which also avoids dividing by zero below.
				decimal currentTotal = DocumentBodyBO.GetInstance().GetCurrentTotal(GlobalVars.GlobalBoardNumber);
				if(Math.Round(currentTotal, 2, MidpointRounding.AwayFromZero) == 0)
				{
					return;
				}
				ButtonBE btnBE = GetButton(sender, args);
				decimal discount;
				// As in DESCONTO_P, the value comes from the parameter and falls back to the typed
				// digits when it is zero.
				StringUtils.TryGetDecimal(btnBE.Parameter, out discount);
				if(discount == 0)
					StringUtils.TryGetDecimal(GlobalVars.GlobalDigit, out discount);
				decimal percent = 0;
				// The value discount becomes a percentage of the current total, rounded to 2
				// decimals. For example, 10 off 40 gives 25, and 10 off 30 gives 33.33. A discount
				// above the total is capped at 100, so 50 off 40 gives 100.
				if(Math.Round(discount, 2, MidpointRounding.AwayFromZero) > currentTotal)
					percent = 100;
				else
				{
					percent = (discount*100)/currentTotal;
					percent = Math.Round(percent, 2, MidpointRounding.AwayFromZero);
				}
				DESCONTOVP(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, percent);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("AUTOPLU"))
			{
				// The options dialog must be accepted and the Yes/No confirmation answered Yes.
				// The generator then runs on the worker thread, but only when no other background
				// job is alive. The spinner is shown after the thread starts.
				PageGeneratorOptionsWT dialog = new PageGeneratorOptionsWT(mainWindow, PageGeneratorOptions.GeneratorType.AUTOPLU);
				var ret = dialog.Run();
				if (ret != (int)ResponseType.Accept) return;
					if(MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(2047)) == MessageDG.MessageResponse.Yes)
					{
						if(t == null)
						{
							t = new Thread(new ParameterizedThreadStart(data => { AUTOPLU(); }));
							t.Start();
							ShowSpin();
						}
						else if(!t.IsAlive)
						{
							t = new Thread(new ParameterizedThreadStart(data => { AUTOPLU(); }));
							t.Start();
							ShowSpin();
						}
					}
			}			
			else if(Localization.PTFunction(buttonBE.Function).Equals("FAMI_N"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				// Needs a parameter that passes ValidadeFunctionParameter with (true, false).
				// Otherwise message 2066.
				if(!Function.ValidadeFunctionParameter(buttonBE_New.Parameter, true, false))
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				}
				else
					FAMI_N(buttonBE_New.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("BALANCA"))
			{
				// Available only while active protection has not expired. It starts with weight
				// 0.0 and 0.
				if (!SolroMex.IsActiveProtectionExpired)
					BALANCA(0.0m, 0);
				else
					MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(14101));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DELIVERY"))
			{
				// Only programs after STE1 and up to STE2 may open this module. Every other
				// program gets message 14101.
				if(SolroMex.XDProgram > XDProg.STE1 && SolroMex.XDProgram <= XDProg.STE2)
				{
					// The module is refused while a start request is pending or no employee is
					// set.
					if(mainWindow.GetStartRequest())
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(10011));
					}
					else if(mainWindow.GetCurrentEmployeeNumber() == 0)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
					}
					else
					{
						try
						{
							ButtonBE buttonBE_New = GetButton(sender, args);
							DeliveryModuleDG deliveryModuleDg = new DeliveryModuleDG(mainWindow, buttonBE_New.Parameter);
							// The new dialog is kept in the DeliveryModuleDG property. If the
							// constructor throws, the property is reset to null and the error is
							// shown without a parent window.
							this.DeliveryModuleDG = deliveryModuleDg;
						}
						catch(Exception ex)
						{
							DeliveryModuleDG = null;
							MessageDG.ShowError("",Language.Translate(44755) + ": " +ex.Message);
						}
					}
				}
				else
					MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(14101));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DELIVERY_NOVO"))
			{
				// Needs an employee on the main window. The parameter is passed on unchecked.
				if(mainWindow.GetCurrentEmployeeNumber() == 0)
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2004));
				}
				else
					DELIVERY_NOVO(buttonBE.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DELIVERY_UPGRADE_DB"))
			{
				DELIVERY_UPGRADE_DB();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("AUTOFAMI"))
			{
				PageGeneratorOptionsWT dialog = new PageGeneratorOptionsWT(mainWindow, PageGeneratorOptions.GeneratorType.AUTOFAMI);
				var ret = dialog.Run();
				if (ret != (int)ResponseType.Accept) return;
					if(MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(2047)) == MessageDG.MessageResponse.Yes)
					{
						if(t == null)
						{
							t = new Thread(new ParameterizedThreadStart(data => { AUTOFAMI(); }));
							t.Start();
							ShowSpin();
						}
						else if(!t.IsAlive)
						{
							t = new Thread(new ParameterizedThreadStart(data => { AUTOFAMI(); }));
							t.Start();
							ShowSpin();
						}
					}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("AUTOFAMIXPLUS"))
			{
				PageGeneratorOptionsWT dialog = new PageGeneratorOptionsWT(mainWindow, PageGeneratorOptions.GeneratorType.AUTOFAMIXPLUS);
				var ret = dialog.Run();
				if (ret != (int)ResponseType.Accept) return;
					if(MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(2047)) == MessageDG.MessageResponse.Yes)
					{
						if(t == null)
						{
							t = new Thread(new ParameterizedThreadStart(data => { AUTOFAMIXPLUS(); }));
							t.Start();
							ShowSpin();
						}
						else if(!t.IsAlive)
						{
							t = new Thread(new ParameterizedThreadStart(data => { AUTOFAMIXPLUS(); }));
							t.Start();
							ShowSpin();
						}
					}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CODBAR"))
			{
				CODBAR(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber());
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("MABERTAS"))
			{
				// MainWindow.MABERTAS_FLAG blocks a second MABERTAS while the flag is set.
				if(!MainWindow.MABERTAS_FLAG)
					MABERTAS();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DIVCONTA"))
			{
				// For client country code 55 the function is blocked with a fixed, untranslated
				// message before the permission check.
				if(SolroMex.ClientCountryCode == 55)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, "Esta funcionalidade não está disponível no seu país.");
					return;
				}
				if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.FECHAR_CONTA))
					DIVCONTA(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber());
				else
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DIVCONTA_N"))
			{
				if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.FECHAR_CONTA))
				{
					ButtonBE buttonBE_New = GetButton(sender, args);
					DIVCONTA_N(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), buttonBE_New.Parameter);
				}
				else
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("BR_DIVCONTA"))
			{
				if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.FECHAR_CONTA))
				{
					// A blank parameter means a split into "2". Unlike DIVCONTA, this branch has
					// no country check.
					string numDivConta = GetButton(sender, args).Parameter;
					if(string.IsNullOrWhiteSpace(numDivConta))
						numDivConta = "2";
					DIVCONTA_N(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), numDivConta);
				}
				else
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("BR_EXTRATO_SAT"))
			{
				// The BR_* extract and export functions work only for client country code 55. The
				// extract and export branches below open the same BRExtractUI with -1.
				if(SolroMex.ClientCountryCode != 55)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44756));
					return;
				}
				else
					EXTRATO_SAT();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("BR_EXTRATO"))
			{
				if(SolroMex.ClientCountryCode != 55)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44756));
					return;
				}
				else
				{
					BRExtractUI brExtractDg = new BRExtractUI(mainWindow, -1);
					brExtractDg.ShowAll();
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("NOTAS_FISCAIS_EXPORTAR"))
			{
				if(SolroMex.ClientCountryCode != 55)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44756));
					return;
				}
				else
				{
					BRExtractUI brExtractDg = new BRExtractUI(mainWindow, -1);
					brExtractDg.ShowAll();
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("BR_CONSULTA_TAXASERVICO"))
			{
				if(SolroMex.ClientCountryCode != 55)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44756));
					return;
				}
				// The board number comes from the parameter. Text that does not parse leaves it at
				// 0.
				int boardNumber = 0;
				int.TryParse(buttonBE.Parameter, out boardNumber);
				CONSULTA_TAXASERVICO(boardNumber);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CLIE"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				CLIE(buttonBE_New.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("MOVANUL"))
			{
				MOVANUL();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("MOVANULT"))
			{
				MOVANULT();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("RESERVAS"))
			{
				TableReservationDG reservationStatus = new TableReservationDG(mainWindow);
				reservationStatus.ShowAll();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("SEGVIA"))
			{
				SEGVIA();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("FAMI_X"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				// FAMI_X loads the fixed family charge page. FAMI_XPLUS loads the page number held
				// in GlobalVars.FamixPlus_PageNumber, and both pass the parameter through.
				LoadPage((int)Pages.FamixChargePage, buttonBE_New.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("FAMI_XPLUS"))
			{
				ButtonBE buttonBE_New = GetButton(sender, args);
				LoadPage(GlobalVars.FamixPlus_PageNumber, buttonBE_New.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("GAVETA"))
			{
				if(mainWindow.GetCurrentEmployeeNumber() == 0)
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2004));
				}
				else
				{
					DrawerControlProvider drawerControlProvider = new DrawerControlProvider();
					// The drawer opening is recorded for the terminal,
					// GlobalVars.GlobalEmployeeNumber and the session time. The Drawer object is
					// then built for the main window's current employee.
					drawerControlProvider.PerformDrawerOpen(IniFile.Terminal, GlobalVars.GlobalEmployeeNumber, Function.GetSessionDateTime());
					Drawer drawer = new Drawer(mainWindow.GetCurrentEmployeeNumber());
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("RFDIA"))
			{
				if(mainWindow.GetCurrentEmployeeNumber() == 0)
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2004));
				}
				else
					RFDIA();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("RFULTIMODIA"))
			{
				if(mainWindow.GetCurrentEmployeeNumber() == 0)
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2004));
				}
				else
					RFULTIMODIA();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ALTERIVA_ARTIGOS"))
			{
				// Blocked unless the active-protection check passes, with the restriction text
				// from SolroMex shown instead.
				if (!FunctionValidation.ValidateFunctionActiveProtection()) {
					MessageDG.ShowInfo (mainWindow, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage());
					return;
				}
    			ItemVatChangeUI itemVatChangeUi = new ItemVatChangeUI(mainWindow);
				itemVatChangeUi.ShowAll();
	       	}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PAPEL"))
			{
				PAPEL();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("LER_CARTAOCIDADAO"))
			{
				if(mainWindow.GetCurrentEmployeeNumber() == 0)
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2004));
					return;
				}
				FunctionResponse functionResponse = new FunctionResponse();
				try
				{
					// Only a card that returns a VAT number is used. A missing card or an empty
					// VAT shows message 44757, and so does any exception, which is also logged.
					CitizenCardInfo cc = CCReader.ReadCard(out functionResponse);
					if(cc != null && !string.IsNullOrEmpty(cc.Vat))
					{

						// An existing entity is found by matching its TaxAccount to the card's
						// VAT. If there is none, a new one is built from the card with KeyId "0"
						// and country "PT" and added to the in-memory GlobalListEntity.
						Entity entity = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.TaxAccount == cc.Vat);
						if(entity == null)
						{
							entity = new Entity();
							entity.KeyId = "0";
							entity.Vat = cc.Vat;
							entity.Name = cc.Name;
							entity.Address = cc.Address;
							entity.City = cc.City;
							entity.PostalCode = cc.PostalCode;
							entity.State = cc.State;
							entity.Country = "PT";

							GlobalVars.GlobalListEntity.Add(entity);
						}

						// The found or new entity becomes the current customer in both cases.
						MainWindow.SetCustomer(entity);
					}
					else
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44757));
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					MessageDG.ShowError(mainWindow, Constant.ApplicationName, Language.Translate(44757));
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("REIMPRIMIR_ENVIA"))
			{
				if(mainWindow.GetCurrentEmployeeNumber() == 0)
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2004));
				}
				else
				{
					KitchenOrdersPrintUI kitchenOrdersPrintUi = new KitchenOrdersPrintUI(mainWindow);
					kitchenOrdersPrintUi.ShowAll();
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("MAXIMA_ENVIAR_CONFIG"))
			{
				// MAXIMA_ENVIAR_CONFIG and MAXIMA_RESET only show a translated message and return,
				// which also skips the page jump.
				MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(45738));
				return;
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("MAXIMA_RESET"))
			{
				MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(45739));
				return;
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ARTIGOS"))
			{
				// Receives the Gtk button itself rather than its parameter.
				ARTIGOS(buttonBE.Button);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ANIVERSARIOS"))
			{
				// If GetButton returns null, -1 is passed on. Otherwise any value outside 1 to
				// 365, including text that does not parse and so leaves 0, becomes 7. For example,
				// "30" stays 30 while "0" and "abc" give 7.
				int days = -1;
				ButtonBE btn = GetButton(sender, args);
				if(btn != null)
				{
					Int32.TryParse(btn.Parameter, out days);
					if(days < 1 || days > 365)
						days = 7;
				}
				ANIVERSARIOS(days);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("HISTORICO_CLIENTE"))
			{
				// A customer must be chosen. A null customer and one with KeyId "0" are both
				// refused.
				if(GlobalVars.GlobalCustomer == null || GlobalVars.GlobalCustomer.KeyId == "0")
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14143));
					return;
				}
				HISTORICO_CLIENTE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ENVIA_CONFERE"))
			{
				// Needs active protection. The board and employee check may redirect the user
				// instead of running ENVIA_CONFERE.
				if (SolroMex.IsActiveProtectionExpired) {
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage());
					return;
				}
				if (ValidateBoardEmployeeRedirect(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber)){
					ENVIA_CONFERE();
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("INVENTARIO_CONFERIR")){
				if (SolroMex.IsActiveProtectionExpired) {
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage());
					return;
				}
                // The inventory functions need exactly one warehouse and a default warehouse set
                // on the terminal. More than one warehouse, a missing terminal configuration, or a
                // default warehouse id of 0 or less is refused.
                if (GlobalVars.GlobalListWarehouses.Count > 1)
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName,
                        Language.Translate(20356));
                    return;
                }
                if (IniFile.TerminalConfiguration == null || IniFile.TerminalConfiguration.DefaultWarehouseId <= 0)
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName,
                        Language.Translate(20357));
                    return;
                }
                ItemInventoryExportUI itemInventoryExportUi = new ItemInventoryExportUI(mainWindow);
				itemInventoryExportUi.ShowAll();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("INVENTARIO_ACERTAR")){
				if (SolroMex.IsActiveProtectionExpired) {
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage());
					return;
				}
                if (GlobalVars.GlobalListWarehouses.Count > 1)
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName,
                        Language.Translate(20356));
                    return;
                }
                if (IniFile.TerminalConfiguration == null || IniFile.TerminalConfiguration.DefaultWarehouseId <= 0)
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName,
                        Language.Translate(20357));
                    return;
                }
                ItemInventoryUI itemInventoryUi = new ItemInventoryUI(mainWindow);
				itemInventoryUi.ShowAll();
			}
            else if (Localization.PTFunction(buttonBE.Function).Equals("INVENTARIO_RECALCULAR"))
            {
                if (SolroMex.IsActiveProtectionExpired)
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName,
                                              SolroMex.GetActiveProtectionRestrictionMessage());
                    return;
                }
                if (GlobalVars.GlobalListWarehouses.Count > 1)
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName,
                                              Language.Translate(20356));
                    return;
                }
                if (IniFile.TerminalConfiguration == null || IniFile.TerminalConfiguration.DefaultWarehouseId <= 0)
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName,
                                              Language.Translate(20357));
                    return;
                }

                // Only modality 1 or 2 is kept. Anything else, or a null button, passes -1 to the
                // recalculation dialog.
                int modality = -1;
                ButtonBE btn = GetButton(sender, args);
                if (btn != null)
                {
                    int.TryParse(btn.Parameter, out modality);
                    if (modality < 1 || modality > 2)
                        modality = -1;
                }

                ItemInventoryRecalculateUI itemInventoryRecalculateUi =
                    new ItemInventoryRecalculateUI(mainWindow, modality);
                itemInventoryRecalculateUi.ShowAll();
            }
            else if(Localization.PTFunction(buttonBE.Function).Equals("AGENDA"))
			{
				AGENDA();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("XLS2XD"))
			{
				// Any exception is logged and its message shown, so a failed import does not leave
				// the handler.
				try
				{
					XLS2XD();
				}
				catch(Exception ex)
				{
					Log.Write(ex);
					MessageDG.ShowError(mainWindow, Constant.ApplicationName, ex.Message);
				}				
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ADIANTAMENTO"))
			{
				decimal amount = 0;
				int paymentTypeId = -1;
				ButtonBE btn = GetButton(sender, args);
				if(btn != null && !string.IsNullOrEmpty(btn.Parameter))
				{
					// The parameter has the form "amount;paymentTypeId". For example, "50;2" gives
					// amount 50 and type 2. A single value such as "50" does not have two parts
					// and keeps the defaults.
					string[] parameters = btn.Parameter.Split(new char[]{';'});
					if(parameters != null && parameters.Length == 2)
					{
						if(!StringUtils.TryGetDecimal(parameters[0], out amount))
							amount = 0;
						if(!int.TryParse(parameters[1], out paymentTypeId))
							paymentTypeId = -1;
					}
					// A non-positive amount or a negative type resets both values to their
					// defaults (0 and -1), so "0;2" is treated like an empty parameter.
					if(amount <= 0 || paymentTypeId < 0)
					{
						amount = 0;
						paymentTypeId = -1;
					}
				}
				ADIANTAMENTO(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, amount, paymentTypeId);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("OBSCLIENTE"))
			{
				ButtonBE btn = GetButton(sender, args);
				// With parameter text the observation is passed directly. Otherwise the overload
				// without arguments is called.
				if(btn != null && !string.IsNullOrEmpty(btn.Parameter))
					OBSCLIENTE(btn.Parameter);
				else
					OBSCLIENTE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("EXPORTA_FILIZOLA"))
			{
				// Default export file name, replaced by the parameter when one is set.
				string fileName = "CADTXT.TXT";
				ButtonBE btn = GetButton(sender, args);
				if(btn != null && !string.IsNullOrEmpty(btn.Parameter))
				{
					fileName = btn.Parameter;
				}
				try
				{
					// The total label shows one status before the export and another after it. A
					// failure only shows a third status, and the exception is not logged.
					this.SetTotalValue(Language.Translate(14546), 12);
					new WeighingScaleManager().ExportFilizola(fileName);
					this.SetTotalValue(Language.Translate(14547), 25);
				}
				catch (System.Exception ex)
				{
					this.SetTotalValue(Language.Translate(8653), 25);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ENTRADA"))
			{
				ENTRADA();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("TARA"))
			{
				// Ignored silently when no employee is set.
				if(GlobalVars.GlobalEmployeeNumber <= 0)
					return;
					
				ButtonBE btn = GetButton(sender, args);
				double tare = 0;
				int intTare;
				// The tare comes from the parameter, or else from the typed digits, or else is 0.
				if(btn.Parameter.Trim() != "")
				{
					StringUtils.TryGetDouble(btn.Parameter, out tare);
				}
				else if(GlobalVars.GlobalDigit != "")
				{
					StringUtils.TryGetDouble(GlobalVars.GlobalDigit, out tare);
				}
				else
					tare = 0;

				// With no parameter and a zero tare, a numeric keyboard asks for the value.
				if(btn.Parameter.Trim() == "" && tare == 0)
				{
					XDctrNumericKeyboardWT dctrNumeric = new XDctrNumericKeyboardWT(mainWindow, Language.Translate(14197), false, "");
					tare = dctrNumeric.Run();
				}
				// The tare is stored as a whole number of grams through its string form. Text that
				// does not parse as an int stores 0. For example, 250 is stored and the label
				// shows "T = 250g".
				if(int.TryParse(tare.ToString(), out intTare))
					MainWindow.GlobalScaleTareWeight = intTare;
				else
					MainWindow.GlobalScaleTareWeight = 0;

				this.labelTotalValue.LabelProp = "T = " + intTare.ToString() + "g";
            }
            else if(Localization.PTFunction(buttonBE.Function).Equals("FREETABLE"))
            {
				ButtonBE freeTableNum = GetButton(sender, args);
				FREETABLE(freeTableNum.Parameter);
            }
            else if (Localization.PTFunction(buttonBE.Function).Equals("PEOPLE"))
            {
                PEOPLE();
            }
			else if(Localization.PTFunction(buttonBE.Function).Equals("SERIE_N"))
			{
				// The series change gets the raw parameter with no board or employee check.
				// DOCTYPE and SERIE below do that check first.
				MUDA_SERIE_N(buttonBE.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DOCTYPE"))
			{
				if (ValidateBoardEmployeeRedirect(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber)){
					DOCTYPE(buttonBE.Parameter);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("SERIE"))
			{
				if (ValidateBoardEmployeeRedirect(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber)){
					SERIE(buttonBE.Parameter);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("OFERTA"))
			{
				OFERTA();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("TRAN"))
			{
				ButtonBE btn = GetButton(sender, args);
				TRAN(btn.Parameter);
            }
			else if(Localization.PTFunction(buttonBE.Function).Equals("MOVMESA"))
			{
				MOVMESA();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PCONSUMO_N"))
			{
                ButtonBE btn = GetButton(sender, args);
                if (!Function.ValidadeFunctionParameter(btn.Parameter, true, false))
                {
                    MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
                }
                else
                {
                    // A bar set in the terminal configuration overrides GlobalVars.GlobalBar
                    // before the consumption is applied.
                    if (IniFile.TerminalConfiguration.Bar > 0)
                        GlobalVars.GlobalBar = IniFile.TerminalConfiguration.Bar;
					PCONSUMO_N(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(),
                        Convert.ToInt32(btn.Parameter));
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("BAR"))
			{
				BAR(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber());
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CONSUMOINTERNO"))
			{
				if(GlobalVars.GlobalEmployeeNumber <= 0)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
					return;
				}
				CONSUMOINTERNO(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CONSUMOINTERNO_N"))
			{
				if(GlobalVars.GlobalEmployeeNumber <= 0)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
					return;
				}
				ButtonBE btn = GetButton(sender, args);
				int employeeNum = 0;
				// The employee may be given by the parameter. If it is missing or not a positive
				// number, a list of employees marked for internal consumption is offered instead.
				Int32.TryParse(btn.Parameter, out employeeNum);
				if(employeeNum <= 0)
				{
					List<UserBE> listEmployee = new List<UserBE>();
					foreach(UserBE employeeBE in GlobalVars.GlobalListEmployee)
					{
						if(employeeBE.InternalConsumption)
							listEmployee.Add(employeeBE);
					}
					// If no employee is marked for internal consumption, the click ends with
					// message 44765.
					if(listEmployee.Count == 0)
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44765));
						return;
					}
					QuickListSearchUI<UserBE> dialog = new QuickListSearchUI<UserBE>(mainWindow, listEmployee, QuickSearchTypes.Users, 800, 600);
					UserBE selectedEmployee = dialog.GetSelectedItem();
					if(selectedEmployee != null)
					{
						employeeNum = selectedEmployee.Id;
					}
				}
				// Closing the picker without a choice leaves employeeNum at 0, so nothing is
				// charged.
				if(employeeNum > 0)
					CONSUMOINTERNO(GlobalVars.GlobalBoardNumber, employeeNum);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("BAR_N"))
			{
				ButtonBE btn = GetButton(sender, args);
				if(!Function.ValidadeFunctionParameter(btn.Parameter, true, false))
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				}
				else
					BAR_N(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), Convert.ToInt32(btn.Parameter));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("MAUTO"))
			{
				MAUTO();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ASSINAR"))
			{
				ASSINAR(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber());
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CONTABILIDADE"))
			{
				CONTABILIDADE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("KEYBPRODUCT"))
			{
				KeyboardProductDG dotmat = new KeyboardProductDG(mainWindow);

				// Any non-empty parameter, whatever its value, limits the product keyboard to one
				// item.
				if (!string.IsNullOrEmpty (buttonBE.Parameter))
					dotmat.OnlyOneItem = true;
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CXCLOSELOG"))
			{
				CXLogReportDG cxlog = new CXLogReportDG(mainWindow);
				cxlog.ShowAll();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PROFIT"))
			{
				// The profit report's date range starts one month before now and ends now.
				DateRequestUI dateRequestUi = new DateRequestUI(mainWindow, ReportType.ProfitReport, DateTime.Now.AddMonths(-1), DateTime.Now, false);
				dateRequestUi.ShowAll();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("GRAVATMP"))
			{
				ButtonBE btn = GetButton(sender, args);
				GRAVATMP(btn.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("REPOEMTMP"))
			{
				ButtonBE btn = GetButton(sender, args);
				REPOEMTMP(btn.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DOCOBS"))
			{
				if (MessageDG.ShowQuestionYesNo (mainWindow, Constant.ApplicationName, Language.Translate (5008)) == MessageDG.MessageResponse.Yes) {
					// After a Yes, the dialog is built with null for both of its extra arguments.
					new CollectedExternalDocumentUI (mainWindow, null, null);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("FTURNO"))
			{
				// Shift close on the worker thread with TURNO(false). A click while a job is alive
				// is ignored.
				if(t == null)
				{
					ShowSpin();
					t = new Thread(new ParameterizedThreadStart(data => { TURNO(false); }));
					t.Start();
				}
				else if(!t.IsAlive)
				{
					ShowSpin();
					t = new Thread(new ParameterizedThreadStart(data => { TURNO(false); }));
					t.Start();
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ALTERPRECO"))
			{
				if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO) ||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.INTERNO)||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ADMINISTRADOR))
					ALTERPRECO(buttonBE.Parameter);
				else
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
			}
            else if (Localization.PTFunction(buttonBE.Function).Equals("ANULADOC"))
            {
                // Deleting a document accepts ALTERAR_PRECO, INTERNO or the named
                // "xdpos_operations_deletedocument" permission, but not ADMINISTRADOR. ANPAGAR
                // uses the same check.
                if (Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO) ||
                    Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.INTERNO) ||
                    Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, "xdpos_operations_deletedocument")
                   )
                    ANULADOC(DocumentEdit.Delete, null, null);
                else
                    MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
            }
			else if(Localization.PTFunction(buttonBE.Function).Equals("ALTERDOC"))
			{
				// Document editing is blocked for client country codes 351 and 244, and otherwise
				// needs ALTERAR_PRECO or INTERNO.
				if (SolroMex.ClientCountryCode == 351 ||
					SolroMex.ClientCountryCode == 244) {
					MessageDG.ShowExclamation (mainWindow, Constant.ApplicationName, Language.Translate (44756));
					return;
				}
				if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO) ||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.INTERNO))
					ANULADOC(DocumentEdit.EditInvoice, null, null);
				else
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ALTERPAG"))
			{
				// ALTERPAG needs the same two permissions as ALTERDOC and opens payment editing,
				// with no country block.
				if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO) ||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.INTERNO))
					ANULADOC(DocumentEdit.EditPayments, null, null);
				else
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DOCDATE"))
			{
				DocDate docDate = new DocDate("", mainWindow, DialogFlags.DestroyWithParent);
				// On Accept the chosen date becomes the date for the next documents, and the
				// display of type and series is refreshed for the current board and employee.
				if(docDate.Run() == (int) ResponseType.Accept)
				{
					GlobalVars.GlobalCurrentDocumentDate = docDate.Value;
					SetDisplayTypeSerie(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CTURNO"))
			{
				int filterParameter = 0;
				// The filter comes from the parameter, 0 when it does not parse, and is captured
				// by the worker lambda.
				int.TryParse(buttonBE.Parameter, out filterParameter);
				if(t == null)
				{
					ShowSpin();
					t = new Thread(new ParameterizedThreadStart(data => { CTURNO_CARTAO(filterParameter); }));
					t.Start();
				}
				else if(!t.IsAlive)
				{
					ShowSpin();
					t = new Thread(new ParameterizedThreadStart(data => { CTURNO_CARTAO(filterParameter); }));
					t.Start();
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DELTMP"))
			{
				DELTMP();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ITEMGENERICO"))
			{
				ITEMGENERICO(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber());
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("SOMA"))
			{
				SOMA();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CARDCRED"))
			{
				CARDCRED(buttonBE.Parameter);
			}
            else if (Localization.PTFunction(buttonBE.Function).Equals("CARDNOTACREDITO"))
            {
            	// Checks board and employee with ValidateBoardEmployeeMessage, where DOCTYPE and
            	// SERIE use the Redirect form.
            	if (ValidateBoardEmployeeMessage(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber)) {
              	    CARDNOTACREDITO (mainWindow, GlobalVars.GlobalBoardNumber);
				}
            }
            else if(Localization.PTFunction(buttonBE.Function).Equals("CARDEXTRATO"))
			{
				// Card statements are only available on STE2.
				if(SolroMex.XDProgram != XDProg.STE2)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14124));
					return;
				}
				// The statement depends on the series of the current board. VIP cards get their
				// own statement. Prepaid and checking-account cards share CARDEXTRACTPREPAID, and
				// any other series or none shows message 20407.
				var serie = TableManager.GetInstance().GetSeriesDiscountForTable(GlobalVars.GlobalBoardNumber);
				if (serie != null && serie.SerieType == SeriesDiscountType.VIPCards)
				{
					CARDEXTRACTVIP();
				}
				else if (serie != null && serie.SerieType == SeriesDiscountType.PrepaidCards)
				{
					CARDEXTRACTPREPAID();
				}
				else if (serie != null && serie.SerieType == SeriesDiscountType.CheckingAccountCards)
				{
					CARDEXTRACTPREPAID();
				}
				else
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(20407));
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CARDCREDTRANSFERE"))
			{
                if(SolroMex.XDProgram != XDProg.STE2)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14124));
					return;
				}
				if(GlobalVars.GlobalEmployeeNumber <= 0)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
					return;
				}
				if(GlobalVars.GlobalBoardNumber <= 0)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14313));
					return;
				}
				// The board must exist as a sale zone object. The transfer dialog is shown first
				// and then given that zone to start its procedure.
				var saZone = SaleZoneAreaObjectBO.GetInstance().DbSelect(GlobalVars.GlobalBoardNumber);
                if(saZone == null)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14313));
					return;
				}
				CardBalanceTransferUI dg = new CardBalanceTransferUI(mainWindow);
				dg.ShowAll();
				dg.InitializeProcedure(saZone);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("VOLTAR"))
			{
				VOLTAR();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PRECO"))
			{
				ButtonBE btn = GetButton(sender, args);
				if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO) ||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.INTERNO)||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ADMINISTRADOR))
				{
					// The parameter is validated with (false, false). An empty one passes
					// Int32.MinValue in place of a price level. Levels 1 to 5 are accepted and
					// anything else shows message 12313. For example, "3" gives PRECO(3) and "6"
					// is refused.
					if(!Function.ValidadeFunctionParameter(btn.Parameter, false, false))
					{
						MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
					}
					else if(string.IsNullOrEmpty(btn.Parameter))
						PRECO(Int32.MinValue);
					else if(Convert.ToInt32(btn.Parameter) < 1 || Convert.ToInt32(btn.Parameter) > 5)
						MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(12313));
					else
						PRECO(Convert.ToInt32(btn.Parameter));
				}
				else
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PRECO_FIXO"))
			{
				ButtonBE btn = GetButton(sender, args);
				if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO) ||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.INTERNO)||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ADMINISTRADOR))
				{
					// Same rules as PRECO: an empty parameter passes Int32.MinValue, only levels 1
					// to 5 pass, and a failed validation shows 2066.
					if(!Function.ValidadeFunctionParameter(btn.Parameter, false, false))
					{
						MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
					}
					else if(string.IsNullOrEmpty(btn.Parameter))
						PRECO_FIXO(Int32.MinValue);
					else if(Convert.ToInt32(btn.Parameter) < 1 || Convert.ToInt32(btn.Parameter) > 5)
						MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(12313));
					else
						PRECO_FIXO(Convert.ToInt32(btn.Parameter));
				}
				else
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("FPRECO"))
			{
				if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO) ||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.INTERNO)||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ADMINISTRADOR))
					FPRECO();
				else
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("KEYBOARDONLY"))
			{
				KEYBOARDONLY();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("X64SHOW"))
			{
				X64SHOW();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("BR_TAXASERVICO"))
			{
				// Silently does nothing unless GlobalVars.GlobalIsBrazil is set.
				if(GlobalVars.GlobalIsBrazil)
					BR_TAXASERVICO(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber());
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("BR_MESASERVICO"))
			{
				if(!GlobalVars.GlobalIsBrazil)
					return;
				if(GlobalVars.GlobalEmployeeNumber <= 0)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2004));
					return;
				}
				if(GlobalVars.GlobalBoardNumber <= 0)
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(14313));
					return;
				}
				// The series id defaults to -1 and stays -1 when the parameter does not convert,
				// because StringToIntIgnoreErrors is given -1 as its fallback.
				int idSeries = -1;
				if(!string.IsNullOrEmpty(buttonBE.Parameter))
				{
					idSeries = StringUtils.StringToIntIgnoreErrors(buttonBE.Parameter, -1);
				}
				BR_MESASERVICO(GlobalVars.GlobalBoardNumber, idSeries);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("AUTOPAGE"))
			{
				AUTOPAGE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("EXPPAGE"))
			{
				EXPPAGE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("IMPPAGE"))
			{
				IMPPAGE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CC_MANUAL"))
			{
				CC_Manual();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("TROCA_PRECO"))
			{
				if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO) ||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.INTERNO)||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ADMINISTRADOR))
					TROCA_PRECO(mainWindow);
				else
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("TROCA_QNT"))
			{
				if(Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO) ||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.INTERNO)||
				   Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ADMINISTRADOR))
					TROCA_QNT(mainWindow);
				else
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("REPORTS"))
			{
				ButtonBE btn = GetButton(sender, args);
				REPORTS(btn.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("TROCA_EMP_MESAS"))
			{
				ButtonBE btn = GetButton(sender, args);
				// Only a parameter of exactly "1" turns on the option dialog.
				bool showOptionDialog = false;
				if(btn != null && !string.IsNullOrEmpty(btn.Parameter) && btn.Parameter == "1")
				{
					showOptionDialog = true;
				}
				SaleZoneAreaObjectInitialUserChangeUI saleZoneAreaObjectInitialUserChange = new SaleZoneAreaObjectInitialUserChangeUI(mainWindow, showOptionDialog);
                saleZoneAreaObjectInitialUserChange.ShowAll();
            }
            else if (Localization.PTFunction(buttonBE.Function).Equals("MENU") || Localization.PTFunction(buttonBE.Function).Equals("MENU_COMBO"))
            {
                ButtonBE btn = GetButton(sender, args);
                // MENU and MENU_COMBO share this path. After the board and employee check, the
                // menu is opened with the parameter.
                if (ValidateBoardEmployeeRedirect(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber))
                {
					MENU(mainWindow.GetCurrentBoardNumber(),
						mainWindow.GetCurrentEmployeeNumber(), btn.Parameter);
                }
            }
			else if(Localization.PTFunction(buttonBE.Function).Equals("PCONSUMO"))
			{
				ButtonBE btn = GetButton(sender, args);
				if(!Function.ValidadeFunctionParameter(btn.Parameter, false, false))
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				}
				else
				{
					// An empty parameter means series discount -1. Otherwise the validated
					// parameter is converted to an int.
					int seriesDiscountId = string.IsNullOrEmpty(btn.Parameter) ? -1 : Convert.ToInt32(btn.Parameter);
					PCONSUMO(Db.CurrentDatabase.Clone(), mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), seriesDiscountId);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("XD_AVANCED_SUPPORT"))
			{
				XD_AVANCED_SUPPORT();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CANCEL_SERVICE_TAX") || Localization.PTFunction(buttonBE.Function).Equals("BR_CONTROLA_TAXASERVICO"))
			{
				CANCEL_SERVICE_TAX();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("INVOICEOBS"))
			{
				ButtonBE btn = GetButton(sender, args);
				INVOICEOBS(btn.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DIGIT"))
			{
				ButtonBE btn = GetButton(sender, args);
				// DIGIT is the only branch here that validates with (true, true).
				if(!Function.ValidadeFunctionParameter(btn.Parameter, true, true))
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				}
				else
					DIGIT(btn.Parameter);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("BLOCO"))
			{
				BLOCO();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DBLOCO"))
			{
				DBLOCO();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("LINE_DISCOUNT"))
			{
				LINE_DISCOUNT(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber());
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("APAGA_LINHA"))
			{
				APAGA_LINHA();
			}
            else if (Localization.PTFunction(buttonBE.Function).Equals("PAYMENT_METHOD"))
            {
                // Building these dialogs is the whole action. Nothing is read back from them here.
                new PaymentModeDG(mainWindow);
            }
			else if(Localization.PTFunction(buttonBE.Function).Equals("LOAD_UNLOAD_PLACE"))
			{
				new LoadUnloadPlaceChangeUI(mainWindow);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("TRANS_HIST"))
			{
				TRANS_HIST();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("MINIMO"))
			{
				MINIMO();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ANPAGAR"))
			{
                if (Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO) ||
                    Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.INTERNO)||
                    Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, "xdpos_operations_deletedocument"))
					ANPAGAR();
				else
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ULTRA"))
			{
				// Switches the DisableCardSeriesLimit field, which stays set across clicks, and
				// shows the new state as ON or OFF in the total label.
				if(DisableCardSeriesLimit)
				{
					DisableCardSeriesLimit = false;
					this.SetTotalValue(Language.Translate(20428) +": OFF", 25);
				}
				else
				{
					DisableCardSeriesLimit = true;
					this.SetTotalValue(Language.Translate(20428) + ": ON", 25);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("LINEOBS"))
			{

				ButtonBE btn = GetButton(sender, args);
				LINEOBS(btn.Parameter);
			}
		    else if (Localization.PTFunction(buttonBE.Function).Equals("MULTIPAYMENT"))
		    {
                // When the invoicing engine is busy, the click does nothing and gives no message.
                if(WaitForExternalDevices.IsInvoicingEngineFree())
		            MULTIPAYMENT();
		    }
			else if(Localization.PTFunction(buttonBE.Function).Equals("PRINTDOK"))
			{
				ButtonBE btn = GetButton(sender, args);
				if(btn.Parameter.Trim() == "")
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
				else if(!File.Exists(Constant.PathDocLayout + btn.Parameter.ToString()))
				{
					MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(39338));
				}
				else
					XCPrintSystem.PrintFunctionPRINTDOK(IniFile.Terminal, btn.Parameter.ToString(), null, null, null);
			}
			else if (Localization.PTFunction (buttonBE.Function).Equals ("CONTRIBUINTE")) {
				CONTRIBUINTE ();
			} else if (Localization.PTFunction (buttonBE.Function).Equals ("COPYDOC")) {
				COPYDOC ();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PRICETOTAL"))
			{
				PRICETOTAL();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DBOPTIMIZE"))
			{
				DBOPTIMIZE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("FISCALVERIFY"))
			{
				FISCALVERIFY();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CUSTOMERSALES"))
			{
				CUSTOMERSALES();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("FIXACCOUNT"))
			{
				FIXACCOUNT();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PONTO_ON"))
			{
				// The parameter is compared in upper case. "BOX" gives (true, true) and "BOX_N"
				// gives (true, false). Any other text clocks in with (false, false), while
				// clocking out uses (false, true).
				if(!string.IsNullOrEmpty(buttonBE.Parameter) && buttonBE.Parameter.ToUpper().Equals("BOX"))
					PONTO(EmployeMovementType.Apontar, true, true);
				else if(!string.IsNullOrEmpty(buttonBE.Parameter) && buttonBE.Parameter.ToUpper().Equals("BOX_N"))
					PONTO(EmployeMovementType.Apontar, true, false);
				else
					PONTO(EmployeMovementType.Apontar, false, false);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PONTO_OFF"))
			{
				if(!string.IsNullOrEmpty(buttonBE.Parameter) && buttonBE.Parameter.ToUpper().Equals("BOX"))
					PONTO(EmployeMovementType.DesApontar, true, true);
				else if(!string.IsNullOrEmpty(buttonBE.Parameter) && buttonBE.Parameter.ToUpper().Equals("BOX_N"))
					PONTO(EmployeMovementType.DesApontar, true, false);
				else
					PONTO(EmployeMovementType.DesApontar, false, true);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CUSTOMERDATA"))
			{
				CUSTOMERDATA();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("KITCHENMESSAGE"))
			{
				ButtonBE btn = GetButton(sender, args);
				// A null button sends an empty message rather than skipping the call.
				if(btn != null)
				{
					KITCHENMESSAGE(btn.Parameter);
				}
				else
				{
					KITCHENMESSAGE(string.Empty);
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("RECEIPTS"))
			{
				// Receipts are refused while offline with message 38595.
				if (!GlobalVars.IsOffline)
					RECEIPTS();
				else
				MessageDG.ShowInfo(mainWindow,"", Language.Translate(38595));
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("BENGALEIRO"))
			{
				if(GlobalVars.GlobalEmployeeNumber == 0)
				{
					MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(2004));
					return;
				}

				// The cloak room dialog is modal and opened for the current board.
				CloakRoomUI cloakRoomUi = new CloakRoomUI(mainWindow, GlobalVars.GlobalBoardNumber)
				{
					Modal = true
				};
				cloakRoomUi.ShowAll();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CONSBAR"))
			{
				// A bar must be set on the main window. Its consumption is shown for the session
				// time.
				if(mainWindow.GetBar() <= 0)
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(44768));
					return;
				}
				CONSBAR(mainWindow.GetBar(), Function.GetSessionDateTime());	
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("RECALCDOC"))
			{
				if(MessageDG.ShowQuestionYesNo(mainWindow, Constant.ApplicationName, Language.Translate(14299)) == MessageDG.MessageResponse.Yes)
				{
					// After confirmation, pending lines are sent first on every program except
					// STE1. Then the document is reloaded, recalculated and the grid list
					// replaced. A failure is logged and shown, and the grid information is
					// refreshed either way.
					if (SolroMex.XDProgram != XDProg.STE1) {
						ENVIA(Db.CurrentDatabase.Clone(), GlobalVars.GlobalBoardNumber,
						  GlobalVars.GlobalEmployeeNumber, true, false, IniFile.Terminal);
					}
					try
					{
						documentController.ReloadAndRecalculateAll();
						dataGridListView.ModifyList(documentController.GetList());
					}
					catch(Exception ex)
					{
						Log.Write(ex);
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44783));
					}
					UpdateGridInformation(true);

				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CONSVEND"))
			{
				// Needs an employee. The summary covers that employee for the session time.
				if(mainWindow.GetCurrentEmployeeNumber() <= 0)
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(44784));
					return;
				}

				SalesmanResumaUI salesmanResumaUi = new SalesmanResumaUI(mainWindow, 
					mainWindow.GetCurrentEmployeeNumber(), Function.GetSessionDateTime());
				salesmanResumaUi.ShowAll();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("COZINHAPESO"))
			{
				if(GlobalVars.GlobalEmployeeNumber == 0)
				{
					MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(2004));
					return;
				}

				KitchenWeightUI2 kitchenWeightUi2 = new KitchenWeightUI2(mainWindow, buttonBE.Parameter);
				kitchenWeightUi2.ShowAll();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("LAYOUTUPDATE"))
			{
				 ReportUpdateUI updateUI = new ReportUpdateUI(mainWindow);
				updateUI.ShowAll();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("TALAO_OFERTA"))
			{
				COUPONOFFER();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("FIXSAFT"))
			{
				// The per-document check only runs if the integrity check passes. A null result
				// shows a failure, an empty list shows a no-errors message, and any errors open
				// the report window. All three texts are fixed and untranslated.
				if (SaftBO.IntegrityCheck())
				{
					List<string> result = SaftBO.CheckAllDataBaseDocumentErrors();
					if (result != null)
					{
						if(result.Count > 0)
						{
							new ErrorReportWindowUI(mainWindow, result, true);
						}
						else
						{
							MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, "Nao foram detectadas inconsistências.");
						}
					}
					else
					{
						MessageDG.ShowError (mainWindow, "Error", "Falhou verificaçao da base de dados.");
					}

				}
				else
					MessageDG.ShowError (mainWindow, Constant.ApplicationName, "Falha de validaçao de integridade");
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CHANGECARDSERIE"))
			{
				new ChangeCardSerieUI(mainWindow);
			}
            else if(Localization.PTFunction(buttonBE.Function).Equals("MSG") || Localization.PTFunction(buttonBE.Function).Equals("MSG_MOBILE"))
            {
                // Messages need an employee and the inbox switched on in the global inbox
                // settings. MSG_MOBILE opens the mobile inbox and MSG the desktop one, and both
                // get the parameter.
                if (GlobalVars.GlobalEmployeeNumber == 0 )
                {
                    MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(2004));
                    return;
                }

                if (!GlobalVars.GlobalInboxConfigBE.ActivateInbox)
                {
                    MessageDG.ShowExclamation(null, Constant.ApplicationName, "Não tem o sistema de mensagens ativo. Por favor aceda às configurações gerais para o fazer.");
                    return;
                }

                if (Localization.PTFunction(buttonBE.Function).Equals("MSG_MOBILE"))
                {
                    new InboxMobileUI(mainWindow, buttonBE.Parameter);
                }
                else
                {
                    new InboxUI(mainWindow, buttonBE.Parameter);
                }
            }
            else if(Localization.PTFunction(buttonBE.Function).Equals("MAILING"))
            {
                // Mailing needs an employee with ALTERAR_PRECO. Both failures show the same
                // message 2004.
                if (GlobalVars.GlobalEmployeeNumber == 0 || !Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO))
                {
                    MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(2004));
                    return;
                }

                new CustomerBalanceMailingUI(mainWindow);
            }
            else if(Localization.PTFunction(buttonBE.Function).Equals("CHANGEPASSWORD"))
            {
                // The password dialog opens only for a current employee found in the list with a
                // positive id.
                var user = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
                if (user !=null && user.Id > 0)
                    new ChangePasswordDG(user, "", mainWindow, DialogFlags.Modal);
            }
            else if(Localization.PTFunction(buttonBE.Function).Equals("MESA_NOME"))
            {
                TABLENAME();
            }
            else if (Localization.PTFunction(buttonBE.Function).Equals("IMPFAC"))
            {
            	IMPFAC();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ASSOCIARP"))
			{
				if (ValidateBoardEmployeeMessage(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber))
				{
					// Only active employees are offered. Closing the picker without a choice shows
					// message 14241, and an empty list shows 44785.
					List<UserBE> lst = GlobalVars.GlobalListEmployee.Where(x => !x.Inactive).ToList();
					if(lst != null && lst.Count > 0)
					{
						QuickListSearchUI<UserBE> searchUI = new QuickListSearchUI<UserBE>(mainWindow, lst, QuickSearchTypes.Users, 800, 600);
						UserBE be = searchUI.GetSelectedItem();
						if(be != null)
						{
							PublicRelationsAssociation(be.Id, GlobalVars.GlobalBoardNumber);
						}
						else
						{
							MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate (14241));
						}
					}
					else
					{
						MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44785));
					}
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ASSOCIARP_N"))
			{
				if (ValidateBoardEmployeeMessage(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber))
				{
					ButtonBE btn = GetButton(sender, args);
					int idRP = 0;
					if(string.IsNullOrEmpty(btn.Parameter))
					{
						MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(2066));
					}
					else
					{
						// When the parameter is not a number, TryParse leaves the id at 0, and
						// that 0 is passed on.
						Int32.TryParse(btn.Parameter, out idRP);
						PublicRelationsAssociation(idRP, GlobalVars.GlobalBoardNumber);
					}
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("MOSTRARP"))
			{
				// Only for the PEOPLE product. The result is shown in the persons label rather
				// than a dialog: one message when no id is set, the name when found, and another
				// message when the id matches no employee.
				if(SolroMex.XDProduct != XDProducts.PEOPLE)
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(14124));
					return;
				}
				if (ValidateBoardEmployeeMessage(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber))
				{
					SaleZoneAreaObjectBE saleZone = SaleZoneAreaObjectBO.GetInstance().DbSelect(GlobalVars.GlobalBoardNumber);
					if(saleZone == null || saleZone.PublicRelationsId <= 0)
					{
						MainWindow.SetNumberPersonsLabel(Language.Translate(44786));
					}
					else
					{
						UserBE be = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == saleZone.PublicRelationsId);
						if(be != null)
						{
							MainWindow.SetNumberPersonsLabel(Language.Translate(43145) + ":" + be.Name);
						}
						else
						{
							MainWindow.SetNumberPersonsLabel(Language.Translate(44787));
						}
					}
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("DESCONTO_PONTOS"))
			{
				// Needs the POINTS licence module.
				if(!SolroMex.IsModuleActive(LicenseModules.POINTS))
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(14124));
					return;
				}
				new PointsDiscountUI(mainWindow);
			}
            else if (Localization.PTFunction(buttonBE.Function).Equals("AUDITORIA_AT"))
            {
                // Blocked unless the active-protection check passes.
                if (!FunctionValidation.ValidateFunctionActiveProtection()) {
					MessageDG.ShowInfo (mainWindow, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage ());
					return;
				}
                new FiscalPrintUI(mainWindow);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("PRINT_CERTIFICATE"))
			{
				PRINT_CERTIFICATE();
			}
            else if(Localization.PTFunction(buttonBE.Function).Equals("CLIENTE_PASSANTE"))
            {
                ButtonBE btn = GetButton(sender, args);
                // Only the exact parameter "CASINO" selects the clone variant. Anything else, or a
                // null button, uses the standard one.
                if (btn != null && btn.Parameter == "CASINO")
                {
                    INVOICECUSTOMERCLONETMP();
                }
                else
                {
                    INVOICECUSTOMERTMP();
                }
            }
            else if(Localization.PTFunction(buttonBE.Function).Equals("CDIABAR") || Localization.PTFunction(buttonBE.Function).Equals("CDIABAR_N"))
			{
                int filterParameter = 0;
                int.TryParse(buttonBE.Parameter, out filterParameter);
                // One check covers both a missing and a finished thread. The card close uses
                // TipoFecho.Cartao with the parsed filter, 0 when the parameter does not parse.
                if (t == null || !t.IsAlive)
                {
                    ShowSpin();
                    t = new Thread(
                        data =>
                        {
                            var taskVerifyFollowUpFFile = FollowUpFileFunctions.VerifyAndCreateFollowUpErp(Db.CurrentDatabase.Clone());
                            CDIA(Db.CurrentDatabase.Clone(), TipoFecho.Cartao, filterParameter);
						    taskVerifyFollowUpFFile.Wait();
                        }
                    );

                    t.Start();
                }
            }
			else if(
                Localization.PTFunction(buttonBE.Function).Equals("CDIAEMPR") ||
                Localization.PTFunction(buttonBE.Function).Equals("CDIAEMPR_N")
            )
			{
                int filterParameter = 0;
                int.TryParse(buttonBE.Parameter, out filterParameter);
                // Same worker pattern, with TipoFecho.Turno. A click while a job is alive is
                // ignored.
                if (t == null || !t.IsAlive)
                {
                    ShowSpin();
                    t = new Thread(
                        data =>
                        {
                            var taskVerifyFollowUpFFile = FollowUpFileFunctions.VerifyAndCreateFollowUpErp(Db.CurrentDatabase.Clone());
                            CDIA(Db.CurrentDatabase.Clone(), TipoFecho.Turno, filterParameter);
						    taskVerifyFollowUpFFile.Wait();
                        }
                    );
                    t.Start();
                }

            }
			else if(
                Localization.PTFunction(buttonBE.Function).Equals("CDIATERMINAL") || 
                Localization.PTFunction(buttonBE.Function).Equals("CDIATERMINAL_N")
            )
			{
                int filterParameter = 0;
                int.TryParse(buttonBE.Parameter, out filterParameter);
                // Same worker pattern, with TipoFecho.Terminal.
                if (t == null || !t.IsAlive)
                {
                    ShowSpin();
                    t = new Thread(
                        data => {
                            var taskVerifyFollowUpFFile = FollowUpFileFunctions.VerifyAndCreateFollowUpErp(Db.CurrentDatabase.Clone());
                            CDIA(Db.CurrentDatabase.Clone(), TipoFecho.Terminal, filterParameter);
							taskVerifyFollowUpFFile.Wait();
                        }
                    );
                    t.Start();
                }
            }
            else if (
                Localization.PTFunction(buttonBE.Function).Equals("POWERON"))
            {
                // Offline sync options exist only on a MySQL database. Any other database type
                // shows message 38596.
                if(IniFile.DbType == DbTypes.MYSQL)
                {
                    new OfflineSyncOptionsUI(mainWindow);
                }
                else
                {
                    MessageDG.ShowInfo(mainWindow,"", Language.Translate(38596));
                }
            }
			else if(Localization.PTFunction(buttonBE.Function).Equals("NOTAS_FISCAIS_NFCE"))
			{
				// Each fiscal-note branch passes its own fixed number to BRExtractUI, where the
				// extract branches above pass -1. None of them checks the country code.
				BRExtractUI brExtractDgNFCE = new BRExtractUI(mainWindow, 65);
				brExtractDgNFCE.ShowAll();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("NOTAS_FISCAIS_NFE"))
			{
				BRExtractUI brExtractDgNFE = new BRExtractUI(mainWindow, 55);
				brExtractDgNFE.ShowAll();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("NOTAS_FISCAIS_NFSE"))
			{
				BRExtractUI brExtractDgNFSE = new BRExtractUI(mainWindow, 10);
				brExtractDgNFSE.ShowAll();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("AIRMENU_SYNC"))
			{
				int syncAll = 0;
				// syncAll comes from the parameter, 0 when it does not parse. The sync needs the
				// global AirMenu configuration with an EnterpriseId.
				Int32.TryParse(buttonBE.Parameter, out syncAll);
				if(GlobalVars.GlobalAirMenuConfig == null || string.IsNullOrEmpty(GlobalVars.GlobalAirMenuConfig.EnterpriseId))
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44789));
					return;
				}
				new AirMenuSyncUI(mainWindow, null, GlobalVars.GlobalAirMenuConfig, syncAll);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("VOUCHER_PRINT"))
			{
				// All vouchers are offered in a search list. Only a chosen voucher is printed, and
				// a null list does nothing.
				var vlist = (new VoucherProvider()).GetAll();
				if(vlist != null)
				{
					QuickListSearchUI<Voucher> searchUI = new QuickListSearchUI<Voucher>(mainWindow, vlist, QuickSearchTypes.Voucher, 800, 600);
					Voucher voucher = searchUI.GetSelectedItem();
					if(voucher != null)
					{
						XCPrintSystem.PrintVoucher(voucher);
					}
				}
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("FIND_BY_ATTRIBUTE"))
			{
				FINDBYATTRIBUTE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("ORDERS_RESTART"))
			{
				MobileOrdersServer.Restart(true);
			}
            else if (Localization.PTFunction(buttonBE.Function).Equals("ON_OFF_NFCE"))
            {
                MessageDG.ShowInfo(mainWindow, "NFCe", "Esta função foi desabilitada. Por favor dirija-se às Configurações Gerais -> Configuração NFCe para fazer modificações a este serviço.");
            }
            else if (Localization.PTFunction(buttonBE.Function).Equals("FORCE_SYNC_XD_ORDERS"))
            {
                // The sync version number is raised and the terminal configuration saved through a
                // cloned connection. No dialog follows.
                IniFile.TerminalConfiguration.TerminalMisc.XDOrdersSyncVersion++;
                var toolsProvider = new TerminalProvider(Db.CurrentDatabase.Clone());
                toolsProvider.Save(IniFile.TerminalConfiguration);
            }
			else if(Localization.PTFunction(buttonBE.Function).Equals("LOG_FUNCTION"))
			{
				new FunctionLogReportUI(mainWindow);
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("TAXFREE"))
			{
				TAXFREE();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("NFE_ISSUE_CONTRACT"))
			{
				NfeIssueContract();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("NFCE_RETURN"))
			{
				NfceReturn();
			}
			else if(Localization.PTFunction(buttonBE.Function).Equals("CONSARTIGO"))
			{
				ShowSelectedGridItem();
			}
            else if(Localization.PTFunction(buttonBE.Function).Equals("AO_MIGRACAO_IVA"))
            {
                // Runs only for client country code 244. The wizard opens directly when migration
                // is needed. Otherwise it opens only after the user confirms that they want to
                // continue despite an existing configuration.
                if(SolroMex.ClientCountryCode == 244)
                {
                    if(new UpdateAODataProvider().MigrationNeeded())
                    {
                        new UpdateSaftAOWizardUI(mainWindow);
                    }
                    else if(MessageDG.ShowQuestionYesNo(mainWindow, "", "Verificamos que já existe configuração para regime de IVA. Pretende prosseguir?")
                        == MessageDG.MessageResponse.Yes)
                    {
                        new UpdateSaftAOWizardUI(mainWindow);
                    }
                }
            }
			else if(Localization.PTFunction(buttonBE.Function).Equals("DRALANO_ORDER_STATUS"))
			{
				// The status view needs the AirMenu configuration, its login username and a board.
				// With no board, message 2003 is shown. With a board but incomplete configuration,
				// nothing happens.
				if (GlobalVars.GlobalAirMenuConfig != null
					&& !string.IsNullOrEmpty(GlobalVars.GlobalAirMenuConfig.EnterpriseId)
					&& !string.IsNullOrEmpty(GlobalVars.GlobalAirMenuConfig.LoginData.username)
				    && GlobalVars.GlobalBoardNumber > 0)
				{
					new AirMenuStatusUI(mainWindow, GlobalVars.GlobalBoardNumber);
				}
                else if(GlobalVars.GlobalBoardNumber <= 0)
                {
                    MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2003));
                }
			}
            else if(Localization.PTFunction(buttonBE.Function).Equals("NOTIFICATIONS"))
            {
                mainWindow.OpenNotificationView();
            }
            else if (Localization.PTFunction(buttonBE.Function).Equals("EDITA_LINHA"))
            {
                if (Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ALTERAR_PRECO) ||
                    Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.INTERNO) ||
                    Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.ADMINISTRADOR))
                    EDITA_LINHA(mainWindow);
                else
                    MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57));
            }
			else
			{
				// Fallback for names with no branch above. The click counts as executed only if an
				// injected function actually runs.
				execute = false;
				if (sender.GetType() != typeof(KeyboardFunctionStruct)) // if comes from a keyboard, omit behavior:
				    GetActiveButton(sender, args);

                // Every injected function whose name matches is tried, not only the first. Each
                // one that can execute runs with the parameter, and each one that cannot shows its
                // own message.
                if (mainWindow.InjectedFunctions != null)
                    foreach (
                        XDFunction f in
                            mainWindow.InjectedFunctions.Select(x => x.Value)
                                .Where(x => x.GetFunctionName() == buttonBE.Function))
                    {
                        if (f.GetFunctionProperties().CanExecute())
                        {
                            f.ExecuteFunction(this, buttonBE.Parameter);
                            execute = true;
                        }
                        else
							MessageDispatcher.ViewMessage(ViewMessageImage.InvalidInformation, Constant.ApplicationName, f.GetFunctionProperties().UnableToExecuteMessage);
                    }

				

				// Injected API commands are matched by FunctionId and checked with CanExecute
				// before they run. Each call sits in its own try, so an exception is logged and
				// the remaining commands still run.
				if (mainWindow.InjectedAPIFunctions != null) {

					var list = mainWindow.InjectedAPIFunctions
						.Select (x => x.Value).Where (x => x.FunctionId == buttonBE.Function);
					
					foreach (var item in list) {

						try {
							if (item.ExecuteCommand.CanExecute (new CommandParameter (buttonBE.Parameter))) {

                                item.ExecuteCommand.Execute(new CommandParameter(buttonBE.Parameter));

								execute = true;
							} else {

								MessageDispatcher.ViewMessage(ViewMessageImage.InvalidInformation,
								                              Constant.ApplicationName,
								                              Language.Translate(44790));
							}
						} catch (Exception exp) {
							
							Log.Write ("Error clicking on a common function");
							Log.Write (exp);
						}


					}

				}

			}

			// After a branch that ran, the button's ParameterPage is loaded only if it parses as
			// an int found in ListOfPages. For example, "3" loads page 3 only when page 3 exists.
			if(execute)
			{
				if(int.TryParse(buttonBE.ParameterPage, out numpage) && ListOfPages.Contains(numpage))
				{
					LoadPage(numpage, "");
				}
			}
			// Reached only when no branch returned early. Focus goes back to the item grid, so the
			// next scan or key goes there.
			dataGridListView.GrabFocus();
		}
	}
}
