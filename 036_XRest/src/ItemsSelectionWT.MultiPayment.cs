using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Widgets;
using RalnoRa.License;
using RalnoRa.Loyalty_Processor;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Extensions;
using static RalnoRa.Utils.Localization;
using XRest.LR_Business.InvoiceGeneration;
using Action = System.Action;
using DataRow = System.Data.DataRow;
using Table = Gtk.Table;
using TreeViewColumnSizing = Gtk.TreeViewColumnSizing;

namespace XRest
{
	public partial class ItemsSelectionWT : BinContainer
	{
		public void MULTIPAYMENT()
		{
			if (GlobalVars.ConsultationMode)
			{
				MessageDG.ShowError(mainWindow, Constant.ApplicationName, SolroMex.GetConsultationModeMessage());
				return;
			}

			var localServiceTax = GlobalVars.GlobalServiceTax;

			if (Function.ValidatePermission(GlobalVars.GlobalEmployeeNumber, Permission.PrintReceipt) == false)
			{
				MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, Language.Translate(57) /* Nao pode imprimir recibos */);
				return;
			}

				if (IniFile.TerminalConfiguration.ShowCustomerBoard == true && GlobalVars.GlobalCustomer.KeyId == "0")
			{
				CustomerChooserUI dlg = new CustomerChooserUI("Teste", mainWindow, true, global::Gtk.DialogFlags.DestroyWithParent)
				{
					Modal = true
				};
				dlg.Show();
				int result = dlg.Run();

				if (result != (int)Gtk.ResponseType.Accept)
					return;
			}

			//Since we are working with pay unit, we always need to clone the database connection. Closing this connection along the way would throw exceptions afterwards if we connect from the latter as is.
			DbUniversal dbContext = Db.CurrentDatabase.Clone();

			if (mainWindow.GetCurrentBoardNumber() != 0 && mainWindow.GetCurrentEmployeeNumber() != 0
			    && ValidateBoardEmployeeException(mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber()))
			{
				if (DocumentBodyBO.GetInstance().CountTableDocuments("TmpDocumentsBodys" + IniFile.Terminal, mainWindow.GetCurrentBoardNumber()) != 0)
				{
					Entity previousCustomer = GlobalVars.GlobalCustomer;
					ENVIA(dbContext, mainWindow.GetCurrentBoardNumber(), mainWindow.GetCurrentEmployeeNumber(), true, false, IniFile.Terminal);

					if (previousCustomer != null && (previousCustomer.Vat == null
					    || !previousCustomer.Vat.Contains("999999990") && !previousCustomer.Vat.Contains(GlobalVars.GlobalCustomer.Vat)))
					{
						MainWindow.SetCustomer(previousCustomer);
					}
				}
			}
			else
			{
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2003));
				return;
			}

			ItemContractManager itemContractManager = null;
			SalesDocumentManager salesDocumentManager = null;
			Entity customerEntity = documentController.CurrentCustomer;
			XConfigDocumentsTypesBE currentDocumentTypeObject = null;
			XConfigDocumentsSeriesBE currentDocumentSerieObject = null;
			int boardNumber = mainWindow.GetCurrentBoardNumber();
			int employeeNumber = mainWindow.GetCurrentEmployeeNumber();
			UserBE activeUserEntity = GlobalVars.GlobalListEmployee.Single(l => l.Id == employeeNumber);
			DocumentHeaderBE documentHeader = null;
			List<DocumentBodyBE> listDocumentTable = null;
			List<DocumentBodyBE> listCashMovements = null;
			
			SaleZoneAreaObjectBE saleZone = SaleZoneAreaObjectBO.GetInstance().DbSelect(boardNumber);
			if (saleZone == null)
				saleZone = new SaleZoneAreaObjectBE();

			if (MainWindow.GlobalReEditDocumentNumber > 0)
			{
				documentController.GetDocumentTypeAndSerieObjectsById(MainWindow.GlobalReEditDocumentTypeId, out currentDocumentTypeObject,
					MainWindow.GlobalReEditDocumentSerieId, out currentDocumentSerieObject);
			}
			else
			{
				documentController.GetDocumentTypeAndSerieObjectsToApply(saleZone, activeUserEntity, out currentDocumentTypeObject, out currentDocumentSerieObject);
			}

			if (SolroMex.IsModuleActive(LicenseModules.ItemContracts))
			{
				try
				{
					if (customerEntity.KeyId != null && !string.IsNullOrEmpty(customerEntity.KeyId) && customerEntity.KeyId != "0")
					{
						itemContractManager = new ItemContractManager(dbContext);
						itemContractManager.SetItemContracts(customerEntity.KeyId);
						if (itemContractManager.EntityContracts.Count > 0)
						{
							var documentType = GlobalVars.GlobalListDocumentTypes2.FirstOrDefault(x => (int)x.Id == currentDocumentTypeObject.DocumentType);
							var documentNature = documentType.DocumentNatures.FirstOrDefault(x => x.KeyId == currentDocumentTypeObject.InvoiceType);
							listCashMovements = new List<DocumentBodyBE>();
							documentHeader = new DocumentHeaderBE();
							DocumentBodyBO documentBodyBo = new DocumentBodyBO(dbContext);							
							documentBodyBo.GetHeaderAndBodysFromTable(boardNumber, currentDocumentTypeObject.Id,
								currentDocumentSerieObject.Id, ref documentHeader, out listDocumentTable, listCashMovements);

							if (string.IsNullOrEmpty(documentHeader.EntityKeyId))
							{
								documentHeader.EntityKeyId = customerEntity.KeyId;
								documentHeader.DocumentTypeId = currentDocumentTypeObject.Id;
							}

							SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(dbContext);
							SalesDocument salesDocument = salesDocumentProvider.BuildFromOldEntities<SalesDocument>(documentHeader, listDocumentTable);
							salesDocumentManager = new SalesDocumentManager(dbContext, documentType.Id, documentNature);
							salesDocumentManager.Init(salesDocument);
							itemContractManager.StoreOriginDetails(salesDocumentManager);

							List<ItemContractSalesDocumentDetailHolder> itemContractSalesDocumentDetailHolders;
							if (itemContractManager.ValidateItemContracts(salesDocument, out itemContractSalesDocumentDetailHolders, false)
								&& itemContractSalesDocumentDetailHolders != null)
							{
								ItemContractSelectionDetailsUI dlgConsumptionSelection = new ItemContractSelectionDetailsUI(mainWindow, Gtk.DialogFlags.Modal, itemContractSalesDocumentDetailHolders);
								Gtk.ResponseType resp = (Gtk.ResponseType) dlgConsumptionSelection.Run();
								if (resp == ResponseType.Cancel || resp == ResponseType.None)
									return;

								if (resp == ResponseType.Accept)
								{
									string message = string.Empty;
									itemContractManager.SetItemContractsDetailsFromSelection(itemContractSalesDocumentDetailHolders);
									itemContractManager.PrepareItemContractDetails(salesDocumentManager, out message, true);

									foreach (var item in listDocumentTable)
									{
										SalesDocumentDetail itemOnSalesDocument = salesDocumentManager.CurrentDocument.Details.FirstOrDefault(d => d.ItemKeyId == item.ItemKeyId);
										if (itemOnSalesDocument != null)
										{
											if (itemOnSalesDocument != null && (itemOnSalesDocument.Quantity != item.Quantity))
											{
												item.Quantity = itemOnSalesDocument.Quantity;
												documentBodyBo.CalculateBody(item);
												salesDocumentProvider.DocumentBodyUpdate(item, "TmpDocumentsTables");
											}
										}
										else
										{
											salesDocumentProvider.DocumentBodyDelete(item, "TmpDocumentsTables");
										}
									}

									documentBodyBo.GetHeaderAndBodysFromTable(boardNumber, currentDocumentTypeObject.Id,
										currentDocumentSerieObject.Id, ref documentHeader, out listDocumentTable, listCashMovements);
									
									documentHeader.CurrencyId = GlobalVars.GlobalActualCurrency.Id;
									documentHeader.CurrencyRate = GlobalVars.GlobalActualCurrency.EuroConvertionRate;

									dataGridListView.ModifyList(documentController.GetList());

									if (!itemContractManager.SaveOriginDocument)
									{
										FunctionResponse resultStatus = itemContractManager.IssueConsumptionDocument();
										if (!resultStatus.Success)
										{
											MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44470) /* ERROR: O documento original com consumo não foi registado. */);
											ItemContractRollBack(mainWindow.GetCurrentBoardNumber(), ref itemContractManager,
												ref salesDocumentManager, null);
											return;
										}
										MessageDG.ShowInfo(mainWindow, Language.Translate(37515) /* Informaçao */,
											Language.Translate(40958) /* O registo em stock foi efetuado. */);
									}
									
									documentController.ReloadAndRecalculateAll(false, false, dbContext);

									if (listDocumentTable.Count == 0)
									{
										APAGAT(false, false, dbContext);
										ENVIA(dbContext, boardNumber, employeeNumber, true, false, IniFile.Terminal);
										LoadPage(GlobalVars.GlobalInitialPageNumber, "");
										return;
									}
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					MessageDG.ShowInfo(mainWindow, Constant.ApplicationName, e.Message);
					return;
				}
			}

			//LOYALTY SECTION
			bool requestLoyaltySubscriberData = true;
			bool requestLoyaltyDiscount = true;

			ProcessLoyaltyOperations(dbContext, ref customerEntity, currentDocumentTypeObject, currentDocumentSerieObject,
				boardNumber, ref documentHeader, ref listDocumentTable, ref listCashMovements, ref requestLoyaltySubscriberData,
				ref requestLoyaltyDiscount);

			GlobalVars.GlobalServiceTax = localServiceTax;
			
			List<DocumentBodyBE> listAllBody = null;
			DocumentHeaderBE documentHeaderOfAll = new DocumentHeaderBE();
			List<AdvancedDiscountSettings> documentAdvancedSettings = null;
			List<DocumentBodyBE> listAllDocumentCashMovements = new List<DocumentBodyBE>();

			if (SolroMex.IsModuleActive(LicenseModules.AdvancedDiscounts) && InvoicingHelper.DiscountManager != null &&
			    currentDocumentTypeObject.DocumentType == (int)EDocumentType.Sales
			    && currentDocumentTypeObject.CashierFlow == 1 && currentDocumentTypeObject.InvoiceType != "VCH")
			{
				DocumentBodyBO.GetInstance().GetHeaderAndBodysFromTable(mainWindow.GetCurrentBoardNumber(),
					0, 0,
					ref documentHeaderOfAll, out listAllBody, listAllDocumentCashMovements, new List<DocumentBodyBE>());

				documentAdvancedSettings = new List<AdvancedDiscountSettings>();

				documentAdvancedSettings.AddRange(InvoicingHelper.DiscountManager.ApplyLineDiscounts(
					documentHeaderOfAll, listAllBody.Where(x => !InvoicingHelper.BodiesWithDiscountsApplied.ContainsKey(x.Guid))
					.ToList()));
				documentAdvancedSettings.AddRange(InvoicingHelper.DiscountManager.ApplyDocumentDiscounts(documentHeaderOfAll,
					listAllBody.Where(x => !InvoicingHelper.BodiesWithDiscountsApplied.ContainsKey(x.Guid)).ToList()));
			}

			//Applying discounts from the loyalty tier system.
			if (LoyaltyProcessor.Current != null && LoyaltyProcessor.Current.ValidateSubscriber(customerEntity) &&
			    LoyaltyProcessor.Current.HasDiscounts() && documentHeader != null)
			{
				if (documentAdvancedSettings == null)
				{
					DocumentBodyBO.GetInstance().GetHeaderAndBodysFromTable(mainWindow.GetCurrentBoardNumber(),
						0, 0,
						ref documentHeaderOfAll, out listAllBody, listAllDocumentCashMovements, new List<DocumentBodyBE>());

					documentAdvancedSettings = new List<AdvancedDiscountSettings>();
				}

				LoyaltyProcessor.Current.SetDiscountsToAdvancedDiscountSettings(documentAdvancedSettings, documentHeader, listDocumentTable);
			}

			if (documentAdvancedSettings != null && documentAdvancedSettings.Count > 0)
			{
				ApplyAdvancedDiscountSettings(listAllBody, documentHeaderOfAll, documentAdvancedSettings);
			}

			
			List<DocumentBodyBE> documentsBodyList = new SalesDocumentProvider().GetAllTableDocuments("TmpDocumentsTables", mainWindow.GetCurrentBoardNumber(), false);
			documentsBodyList = DocumentBodyBO.GetInstance().GetDocumentsBodyMountList(documentsBodyList);
			documentController.LoadSentOrders(documentsBodyList, Db.CurrentDatabase);
			dataGridListView.ModifyList(documentController.GetList());

			if (IniFile.TerminalConfiguration.RequestVatOnAccount && SolroMex.ClientCountryCode != (int)ClientLicenesCountry.Brazil)
			{
				if (customerEntity.Vat == "999999990" || string.IsNullOrWhiteSpace(customerEntity.Vat))
				{
					string tmpStr;
					XDctrNumericKeyboardWT keyboard = new XDctrNumericKeyboardWT(mainWindow, Language.Translate(4262), true)
					{
						DialogValidation = EntityValidator.ValidateCustomerFromVat
					};

					tmpStr = keyboard.RunString();
					if (keyboard.DialogResult == MessageResult.Cancel)
						return;

					if (!string.IsNullOrWhiteSpace(tmpStr) && Function.UseCustomerFromVat(tmpStr))
					{
						customerEntity = GlobalVars.GlobalCustomer;
					}
				}
			}

			decimal virtualTotalToPay = documentController.VirtualTotal - documentController.TotalHoldingTaxes;

			//Discounts are recalculated. In this case we need to display the prper value, so we recalculate.
			if (documentAdvancedSettings != null && documentAdvancedSettings.Count > 0)
			{
				decimal serviceTax = 0;
				if (GlobalVars.GlobalCalculateServiceTax && GlobalVars.GlobalIsBrazil)
				{
					//The service tax must be included in the calculation.
					serviceTax = DocumentBodyBO.GetInstance().CalculateServiceTax(listAllBody);
				}

				virtualTotalToPay = documentHeaderOfAll.Total 
				                    + serviceTax
				                    + listAllDocumentCashMovements.Sum(c => c.TotalAmount);
			}

			if (virtualTotalToPay == 0 && documentController.Count == 0)
			{
				if (Constant.ApplicationName.Contains((Branding.CurrentBrand == null) ? "XDRest" : Branding.CurrentBrand.ProductPrefix + "Rest"))
				{
					MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(2012));
					return;
				}
				MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(11000));
				return;
			}

			if (virtualTotalToPay < 0)
			{
				XRestInvoiceProperties tmpProps = InvoicingHelper.GenerateBillingProperties(mainWindow.GetCurrentBoardNumber(),
					mainWindow.GetCurrentEmployeeNumber(), GlobalVars.GlobalListPaymentType.Find(pay => pay.PaymentMechanism == "NU"),
					false, IniFile.Terminal, 1, null, false, false, false, 0, 0, 0, GlobalVars.GlobalCustomer, GetTotalValue(),
					null, null, null, null, null, true, true);

				InvoicingHelper.FillLoyaltyRelatedData(tmpProps, documentHeader, requestLoyaltySubscriberData, requestLoyaltyDiscount);

				FECHA_CONTA_N(tmpProps);
			}
			else
			{
				bool throwError = false;
				PaymentWT.OnMultiPaymentListChanged(listAllBody, virtualTotalToPay);
				PaymentWT tmpPay = new PaymentWT(mainWindow, mainWindow.GetCurrentBoardNumber(), virtualTotalToPay, false, documentController.InvoicePaymentDetailsList);
				if (tmpPay.Run() == (int)Gtk.ResponseType.Accept)
				{
					XRestInvoiceProperties tmpProps = InvoicingHelper.GenerateBillingProperties(mainWindow.GetCurrentBoardNumber(),
						mainWindow.GetCurrentEmployeeNumber(), MainWindow.GeneratePaymentTypeBE(tmpPay.ListInvoiceDetails[0].PaymentTypeId),
						false, IniFile.Terminal, tmpPay.PaymentModeId, tmpPay.ListInvoiceDetails, false, false, false,
						tmpPay.Exchange, tmpPay.Delivered, 0, GlobalVars.GlobalCustomer,
						GetTotalValue(), tmpPay.CashierAccount, null, tmpPay, null, null, false, false);

					InvoicingHelper.FillLoyaltyRelatedData(tmpProps, documentHeader, requestLoyaltySubscriberData, requestLoyaltyDiscount);
					bool resultOK = FECHA_CONTA_N(tmpProps);

					if (SolroMex.IsModuleActive(LicenseModules.ItemContracts) && itemContractManager != null && salesDocumentManager != null
					    && itemContractManager.EntityContracts.Count > 0)
					{
						if (resultOK)
						{
							FunctionResponse resultStatus = itemContractManager.IssueConsumptionDocument();
							if (!resultStatus.Success)
							{
								MessageDG.ShowExclamation(mainWindow, Constant.ApplicationName, Language.Translate(44470) /* ERROR: O documento original com consumo não foi registado. */);
								ItemContractRollBack(mainWindow.GetCurrentBoardNumber(), ref itemContractManager,
									ref salesDocumentManager, null);
								throwError = true;
							}
						}
						else
						{
							throwError = true;
						}
					}
					if (tmpPay.Exchange > 0 && tmpPay.ListInvoiceDetails != null)
					{
						bool hasCompanions = documentsBodyList.Exists(b => b.ItemType == (int)ItemType.Companion);
						InvoicePaymentDetailsBE invoicePaymentDetailExchange = tmpPay.ListInvoiceDetails.Find(x => x.IsChange);
						if (IniFile.TerminalConfiguration.DisplayDriver != (int)DisplayDrivers.None && invoicePaymentDetailExchange != null)
						{
							RalnoRa.PosDevices.Display.SetMessage(Language.Translate(14238), "", $"{string.Format("{0:" + invoicePaymentDetailExchange.OriginalCurrency.MaskCurrency() + "}", Math.Abs(hasCompanions ? tmpPay.Exchange : invoicePaymentDetailExchange.Total))}{invoicePaymentDetailExchange.OriginalCurrencyKeyId}",
								$"{string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", virtualTotalToPay)}{GlobalVars.GlobalActualCurrency.KeyId}");
						}
						if (invoicePaymentDetailExchange != null)
						{
							Function.SetInformation(Language.Translate(4253), string.Format("{0:" + invoicePaymentDetailExchange.OriginalCurrency.MaskCurrency() + "}", Math.Abs(hasCompanions ? tmpPay.Exchange : invoicePaymentDetailExchange.Total)));
						}
					}
					else
					{
						Function.SetInformation("");
					}
				}
				else
				{
					throwError = true;
					if (GlobalVars.IsLoyaltySystemActive)
					{
						LoyaltyProcessor.Current.CancelHoldMovement();
					}

					//Controlling the hold of tmp lines
					if (SolroMex.XDProgram == XDProg.XDRest)
					{
						if (throwError)
							ItemContractRollBack(mainWindow.GetCurrentBoardNumber(), ref itemContractManager, ref salesDocumentManager,
								null);

						new DocumentBodyProvider().MoveFromTablesToTmp(IniFile.Terminal);
						ReloadAirMenuRequest(IniFile.Terminal);
						return;
					}

					mainWindow.SetStartRequest(false);
					mainWindow.SetBoardNumber(mainWindow.GetCurrentBoardNumber(), false, true, null);
				}

				if (throwError)
					ItemContractRollBack(mainWindow.GetCurrentBoardNumber(), ref itemContractManager, ref salesDocumentManager,
						null);
			}
		}

		private void ProcessLoyaltyOperations(DbUniversal dbContext,  ref Entity customer, XConfigDocumentsTypesBE currentDocumentTypeObject,
			XConfigDocumentsSeriesBE currentDocumentSerieObject, int boardNumber, ref DocumentHeaderBE documentHeader, ref List<DocumentBodyBE> listDocumentTable,
			ref List<DocumentBodyBE> listCashMovements, ref bool requestLoyaltySubscriberData, ref bool requestLoyaltyDiscount)
		{
			if (GlobalVars.IsLoyaltySystemActive && currentDocumentTypeObject.IsFiscalSaleDocument(true))
			{
				if (documentHeader == null)
				{
					listCashMovements = new List<DocumentBodyBE>();
					documentHeader = new DocumentHeaderBE();
					new DocumentBodyBO(dbContext).GetHeaderAndBodysFromTable(boardNumber, currentDocumentTypeObject.Id,
						currentDocumentSerieObject.Id, ref documentHeader, out listDocumentTable, listCashMovements);

					if (string.IsNullOrEmpty(documentHeader.EntityKeyId))
					{
						documentHeader.EntityKeyId = customer?.KeyId;
						documentHeader.DocumentTypeId = currentDocumentTypeObject.Id;
					}
				}
				new DocumentHeaderBO(dbContext).CalculateHeader(documentHeader, listDocumentTable, false);

				//Check if customer is subscriber
				if (!LoyaltyProcessor.Current.IsSubscriber(customer))
				{
					//Ask if we want to create a new subscriber or assign an existing subscriber
					List<MessageOption> messageOptions = new List<MessageOption>(2)
					{
						new MessageOption(string.Empty, Language.Translate(40944, LoyaltyProcessor.Current.Name) /* Adicionar {0} existente */,
							Language.Translate(40945, LoyaltyProcessor.Current.Name) /* Prentende adicionar um cartão de {0} existente nesta fatura? */),
						new MessageOption(string.Empty, Language.Translate(40946, LoyaltyProcessor.Current.Name) /* Adicionar {0} a um cliente */,
							Language.Translate(40947, LoyaltyProcessor.Current.Name) /* Prentende adicionar {0} a um cliente? */),
					};

					MessageOption assignSubscriber = MessageDispatcher.ShowOptionsMessage(true, Language.Translate(40948) /* Detalhes de {0} */, string.Empty,
						Language.Translate(40949, LoyaltyProcessor.Current.Name), messageOptions);

					if (assignSubscriber != null)
					{
						//We need to store the loyalty customer identifier before the processing of the loyalty subscriber (it may change in the process)
						string loyaltyCustomerIdentifier = documentHeader.LoyaltyCustomerIdentifier;

						LoyaltyProcessor.Current.CustomerSetter = MainWindow.SetCustomer;

						if (assignSubscriber.Option == Language.Translate(40944, LoyaltyProcessor.Current.Name) /* Adicionar {0} existente */)
						{
							LoyaltyProcessor.Current.GetCustomerIdentifier(dbContext, ref customer, ref loyaltyCustomerIdentifier);
						}
						else if (assignSubscriber.Option == Language.Translate(40946, LoyaltyProcessor.Current.Name) /* Adicionar {0} a um cliente */)
						{
							LoyaltyProcessor.Current.CreateSubscriptionCustomer(dbContext, ref customer, ref loyaltyCustomerIdentifier, null, true);
						}

						documentHeader.LoyaltyCustomerIdentifier = loyaltyCustomerIdentifier;
					}

					//We don't need to ask in ProcessLoyaltySubscriber since we have just asked it.
					requestLoyaltySubscriberData = false;
				}

				LoyaltyProcessor.Current.IsHoldSuccessful = false;
				if (LoyaltyProcessor.Current.ValidateSubscriber(customer))
				{
					LoyaltyProcessor.Current.HoldMovement(customer, documentHeader, listDocumentTable);
					LoyaltyProcessor.Current.GetSubscriberBalance(customer);

					LoyaltyProcessor.ProcessLoyaltyPoints(currentDocumentTypeObject, customer, documentHeader, boardNumber);

					if (documentHeader.LoyaltyDiscountAmount > 0)
					{
						UpdateDiscounts(boardNumber, dbContext);
					}					

					requestLoyaltyDiscount = false;
				}
				else
				{
					LoyaltyProcessor.Current.ResetBalanceAndCampaigns();
				}
			}
		}
	}
}
