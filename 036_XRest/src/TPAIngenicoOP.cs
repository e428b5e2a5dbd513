/*
 * Charges and refunds card payments on an Ingenico payment terminal (TPA) for invoices, receipts
 * and payment lists, and keeps the calling UI waiting until the terminal reports a result.
 * Purchase and Refund each pick the payment line whose PaymentTypeId equals the configured TPA
 * payment type. Each runs the terminal call on a BackgroundWorker and pumps the Gtk event loop
 * until a final-communication event or a worker error sets a completion flag that both sides
 * share. After a purchase, the payment line is linked through ChildGuid to a TPAPaymentDetail that
 * holds the terminal's payment identification. Refund loads that detail back through
 * TPAPaymentDetailProvider and passes the identification to the terminal, and RefundError reverses
 * a payment when saving the document failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using XRest.LR_Business.InvoiceGeneration;
using System.ComponentModel;
using Gtk;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using XRest.UI_Dialog;
using RalnoRa.Data;
using LogTPAOperation = RalnoRa.Business.LogTPAOperation;

namespace XRest
{
	/// <summary>
	/// Every member is static, and per-call state lives in locals that the worker and the event
	/// closures capture.
	/// </summary>
	public class TPAIngenicoOP
	{
		#region Methods

		#region Public

		/// <summary>
		/// Returns true when the caller may go on, either because no terminal payment applies or
		/// because it succeeded; returns false only when the terminal payment failed.
		/// </summary>
		public static bool Purchase(bool zeroIncrementDays, bool sendToCheckingAccount, object paymentInfo, bool fromExternalDevice, bool saveTPADetail = false, DbUniversal dbContext = null)
		{
			// The terminal is used only for payments with zero increment days that are not sent to
			// the checking account; in every other case it is skipped and the method reports
			// success.
			if (!SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.TPAIngenico) || !zeroIncrementDays || sendToCheckingAccount)
				return true;
			if (IniFile.TerminalConfiguration == null || IniFile.TerminalConfiguration.TerminalMisc == null ||
				IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig == null ||
				!IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.UseTPAConfiguration)
				return true;
			// This check runs only after the module and configuration checks pass, so an external
			// device throws only when the terminal would really be used.
			if (fromExternalDevice)
				throw new Exception("TPA Ingenico - Não compatível com dispositivos móveis.");

			if (dbContext == null)
				dbContext = Db.CurrentDatabase;

			TPAPaymentDetail tpaPaymentDetail = null;
			ITPAPayment tpaPayment = null;

			// An invoice is handled through its payment list, and any other type leaves the detail
			// null, so the method returns true.
			switch (paymentInfo)
			{
				case List<InvoicePaymentDetailsBE> paymentList:
					tpaPaymentDetail = GetTPAPaymentDetail(paymentList, out tpaPayment);
					break;
				case DocumentHeaderBE invoice:
					tpaPaymentDetail = GetTPAPaymentDetail(invoice.InvoicePaymentDetailsList, out tpaPayment);
					break;
				case ReceiptHeaderBE receipt:
					tpaPaymentDetail = GetTPAPaymentDetail(receipt, out tpaPayment);
					break;
				default:
					tpaPaymentDetail = null;
					break;
			}

			// With no line of the configured payment type there is nothing to charge.
			if (tpaPayment == null || tpaPaymentDetail == null)
				return true;

			var waitingNotifier = FeedbackDialogHandler.Show("Aguarde... A efetuar pagamento pelo TPA...");

			// The event handlers write these and the wait loop below reads them;
			// operationCompleted is the loop's only exit, and successfullyOperation decides the
			// outcome.
			Boolean operationCompleted = false;
			Boolean successfullyOperation = false;
			String finalMessage = "";

			BackgroundWorker purchaseThread = new BackgroundWorker();
			purchaseThread.DoWork += delegate
			{
				TPAIngenico tpaIngenico = new TPAIngenico();
				tpaIngenico.RequestIntermediateCommunication += delegate (object _, TpaMachineIntermediateCommunicationEventArgs e)
				{
					waitingNotifier.ChangeWaitingMessage(e.Message);
				};
				// Receipts are kept on the detail as they arrive, so PrintMerchantReceipt can
				// print the merchant copy when the final event comes; a merchant receipt that
				// arrives later is not printed.
				tpaIngenico.RequestReceiptCommunication += delegate (object _, TpaMachineReceiptCommunicationEventArgs e)
				{
					if (e == null)
						return;

					if (e.Type == TPAReceiptType.Merchant)
					{
						tpaPaymentDetail.MerchantReceipt = e.Receipt;
					}
					else if (e.Type == TPAReceiptType.Customer)
					{
						tpaPaymentDetail.CustomerReceipt = e.Receipt;
					}
				};
				tpaIngenico.RequestFinalCommunication += delegate (object _, TpaMachineFinalCommunicationEventArgs e)
				{
					if (e == null)
						return;

					// Both successful branches print the merchant receipt, keep the terminal's
					// message as PaymentIdentification (Refund later passes it back to the
					// terminal) and end the wait. This branch also closes the waiting dialog and
					// shows the terminal's static message.
					if (e.Successfully && e.ShowStaticMessage)
					{
						PrintMerchantReceipt(e, tpaPaymentDetail);
						tpaPaymentDetail.PaymentIdentification = e.Message;
						successfullyOperation = true;
						operationCompleted = true;
						waitingNotifier.EndWaiting();
						MessageDispatcher.Show(e.StaticMessage, "Pagamento por TPA", MessageButton.OK, MessageImage.Info);
					}
					else if (e.Successfully)
					{
						PrintMerchantReceipt(e, tpaPaymentDetail);
						tpaPaymentDetail.PaymentIdentification = e.Message;
						successfullyOperation = true;
						operationCompleted = true;
					}
					else if (!e.Successfully && e.AskVerifyOperation)
					{
						if (MessageDispatcher.Show("O processo de recuperação falhou:\n" + e.Message + "\n\nDeseja voltar a realiza-lo?",
											  "Pagamento Falhou", MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
						{
							tpaIngenico.VerifyLastTransaction();
						}
						else
						{
							finalMessage = e.Message;
							operationCompleted = true;
						}
					}
					else
					{
						finalMessage = e.Message;
						operationCompleted = true;
					}
				};
				// The amount comes from GetTPAPaymentDetail; for an invoice line with Total 20 and
				// TipValue 2.5 the terminal is asked for 22.5.
				tpaIngenico.Purchase(tpaPaymentDetail.Amount);
			};
			// A terminal call that throws ends the wait below as a failure with its message.
			purchaseThread.RunWorkerCompleted += delegate (object _, RunWorkerCompletedEventArgs e)
			{
				if (e.Error != null && !operationCompleted)
				{
					finalMessage = e.Error.Message;
					operationCompleted = true;
				}
			};
			purchaseThread.RunWorkerAsync();

			// Pumping pending Gtk events keeps the waiting dialog and any prompts responsive while
			// the worker talks to the terminal.
			while (!operationCompleted)
				while (Application.EventsPending())
					Application.RunIteration();
			if (successfullyOperation)

			{
				// ChildGuid links the payment line to the detail so Refund can load it back. Total
				// is replaced by the amount charged, so in the example above a line with Total 20
				// and tip 2.5 ends with Total 22.5.
				tpaPayment.ChildGuid = tpaPaymentDetail.Guid;
				tpaPayment.Total = tpaPaymentDetail.Amount;
				tpaPayment.TPAPaymentDetail = tpaPaymentDetail;

				// A save failure is logged together with the detail and is not rethrown, so the
				// payment is still reported as successful and true is returned.
				if (saveTPADetail)
				{
					try
					{
						TPAPaymentDetailProvider tpaPaymentDetailProvider = new TPAPaymentDetailProvider(dbContext);
						tpaPaymentDetailProvider.Save(tpaPaymentDetail, true);
					}
					catch (Exception ex)
					{
						LogTPAOperation.Write(tpaPaymentDetail,"");
						Log.Write(ex);
					}

				}

				waitingNotifier.EndWaiting();
				MessageDispatcher.Show("Pagamento efetuado com sucesso.", "TPA Ingenico", MessageButton.OK, MessageImage.Info);
			}
			else
			{
				waitingNotifier.EndWaiting();
				MessageDispatcher.Show("Pagamento Falhou: \n" + finalMessage, "TPA Ingenico", MessageButton.OK, MessageImage.Error);
				return false;
			}
			return true;
		}

		/// <summary>
		/// PrintMode DontPrintReceipt stops printing even when the terminal marks the merchant
		/// receipt as mandatory. Otherwise a mandatory receipt prints without asking, and an
		/// optional one is skipped for DontPrint, asked about for Ask and printed for any other
		/// option. An empty MerchantReceipt is never printed.
		/// </summary>
		private static void PrintMerchantReceipt(TpaMachineFinalCommunicationEventArgs e, TPAPaymentDetail tpaPaymentDetail)
		{
			if (
				(IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.PrintMode == TPAPrintOption.DontPrintReceipt) || // Não imprime
				(!e.MandatoryPrintMerchantReceipt &&
				(IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.PrintMerchantReceiptOption == TPAPrintMerchantReceiptOption.DontPrint)) // Não imprimir também de acordo com a selecção na configuração
				) 
				return;

			MessageResult type = MessageResult.Yes;
			if (!e.MandatoryPrintMerchantReceipt &&
				(IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.PrintMerchantReceiptOption == TPAPrintMerchantReceiptOption.Ask)) // Perguntar
			{
				type = MessageDispatcher.Show("Deseja imprimir o talão de comerciante?", "Imprimir talão", MessageButton.YesNo, MessageImage.Question);
			}

			if (type == MessageResult.Yes && //Imprime
				!String.IsNullOrEmpty(tpaPaymentDetail.MerchantReceipt))
			{
				TpaMachinePrinter.PrintCuppon(IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.DokPrinterId, 
															tpaPaymentDetail.MerchantReceipt, tpaPaymentDetail.DocumentTypeId);
			}
		}

		/// <summary>
		/// Takes the first line of the configured payment type. tpaPayment is null whenever null is
		/// returned. The amount includes the tip, and document identifiers come from the line
		/// itself.
		/// </summary>
		private static TPAPaymentDetail GetTPAPaymentDetail(List<InvoicePaymentDetailsBE> paymentList, out ITPAPayment tpaPayment)
		{
			tpaPayment = null;
			if (paymentList != null && paymentList.Count > 0)
			{
				InvoicePaymentDetailsBE payment = paymentList.FirstOrDefault(x => x.PaymentTypeId == IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.PaymentTypeId);

				if (payment != null)
				{
					tpaPayment = payment;
					return new TPAPaymentDetail
					{
						Guid = Guid.NewGuid(),
						DocumentTypeId = payment.DocumentTypeId,
						DocumentSerieId = payment.SerieId,
						DocumentNumber = payment.InvoiceNumber,
						PaymentTypeId = payment.PaymentTypeId,
						Amount = payment.Total + payment.TipValue,
						DeferredDate = System.DateTime.Now
					};
				}
			}

			return null;
		}
		/// <summary>
		/// Unlike the list overload, the document identifiers come from the receipt header, and the
		/// amount is the line's NetAmount with no tip added.
		/// </summary>
		private static TPAPaymentDetail GetTPAPaymentDetail(ReceiptHeaderBE currentDocument, out ITPAPayment tpaPayment)
		{
			tpaPayment = null;
			if (currentDocument != null && currentDocument != null && currentDocument.ReceiptPaymentDetailList != null
				&& currentDocument.ReceiptPaymentDetailList.Count > 0)
			{
				ReceiptPaymentDetailBE payment = currentDocument.ReceiptPaymentDetailList.FirstOrDefault(x => x.PaymentTypeId == IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.PaymentTypeId);

				if (payment != null)
				{
					tpaPayment = payment;
					return new TPAPaymentDetail
					{
						Guid = Guid.NewGuid(),
						DocumentTypeId = currentDocument.DocumentTypeId,
						DocumentSerieId = currentDocument.SerieId,
						DocumentNumber = currentDocument.Number,
						PaymentTypeId = payment.PaymentTypeId,
						Amount = payment.NetAmount,
						DeferredDate = System.DateTime.Now
					};
				}
			}

			return null;
		}

		/// <summary>
		/// Refunds a payment made through the terminal, using the detail stored at purchase.
		/// Nothing is returned, and the outcome is shown only to the user.
		/// </summary>
		public static void Refund(object paymentInfo, bool documentError = false, DbUniversal dbContext = null)
		{
			if (!SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.TPAIngenico) || IniFile.TerminalConfiguration == null ||
				IniFile.TerminalConfiguration.TerminalMisc == null || IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig == null ||
				!IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.UseTPAConfiguration || paymentInfo == null)
				return;

			if (dbContext == null)
				dbContext = Db.CurrentDatabase;

			TPAPaymentDetail tpaPaymentDetail = null;

			// Each branch loads the stored detail; when no line or stored detail is found, the
			// method ends without any prompt.
			if (paymentInfo is ReceiptHeaderBE receiptDocument)
			{
				ITPAPayment tpaPayment = GetChildGuidFrom(dbContext, receiptDocument);
				if (tpaPayment != null)
					tpaPaymentDetail = tpaPayment.TPAPaymentDetail;
			}
			else if (paymentInfo is DocumentHeaderBE doc)
			{
				ITPAPayment tpaPayment = GetChildGuidFrom(dbContext, doc);
				if (tpaPayment != null)
					tpaPaymentDetail = tpaPayment.TPAPaymentDetail;
			}
			else if (paymentInfo is List<InvoicePaymentDetailsBE> payments)
			{
				ITPAPayment tpaPayment = GetChildGuidFrom(dbContext, payments);
				if (tpaPayment != null)
					tpaPaymentDetail = tpaPayment.TPAPaymentDetail;
			}

			if (tpaPaymentDetail != null)
			{
				MessageResult dialogResult = MessageResult.None;
				// After a document error the prompt offers only OK, so the refund goes ahead;
				// otherwise the user may answer No and nothing is refunded.
				if (documentError)
				{
					dialogResult = MessageDispatcher.Show("Ocorreu um erro na gravação do documento, irá ser feita a devolução.", 
															"Devolução TPA",
															MessageButton.OK, 
															MessageImage.Warning);
				}
				else
				{ 
					dialogResult = MessageDispatcher.Show("Este documento foi pago com recurso ao TPA.\n" +
															"Deseja fazer a devolução a partir do TPA?", 
															"Devolução TPA",
															MessageButton.YesNo, 
															MessageImage.Question);
				}

				if (dialogResult == MessageResult.Yes || dialogResult == MessageResult.OK)
				{
					// The terminal needs the purchase's identification. Without it the user is
					// told, unless this follows a document error, in which case the method ends
					// without a message.
					if (String.IsNullOrEmpty(tpaPaymentDetail.PaymentIdentification))
					{
						if (!documentError)
						{
							MessageDG.ShowInfo(WidgetUtil.GetActiveWindow(), "Atenção", "Não foi possível fazer a devolução a partir" +
															" do TPA, pois a identificação do pagamento não existe.");
							return;
						}
					}
					else
					{

						var waitingNotifier = FeedbackDialogHandler.Show("Aguarde... A efetuar devolução pelo TPA...");

						Boolean operationCompleted = false;
						Boolean successfullyOperation = false;
						String finalMessage = "";

						BackgroundWorker refundThread = new BackgroundWorker();
						refundThread.DoWork += delegate
						{
							TPAIngenico tpaIngenico = new TPAIngenico();
							// The deferred date is reset to the time of the refund, and this is
							// the value saved below.
							tpaPaymentDetail.DeferredDate = System.DateTime.Now;

							tpaIngenico.RequestIntermediateCommunication += delegate (object s, TpaMachineIntermediateCommunicationEventArgs e)
							{
								waitingNotifier.ChangeWaitingMessage(e.Message);
							};
							tpaIngenico.RequestReceiptCommunication += delegate (object s, TpaMachineReceiptCommunicationEventArgs e)
							{
								if (e != null)
									{
									if (e.Type == TPAReceiptType.Merchant)
									{
										tpaPaymentDetail.MerchantReceipt = e.Receipt;
									}
									else if (e.Type == TPAReceiptType.Customer)
									{
										tpaPaymentDetail.CustomerReceipt = e.Receipt;
									}
								}
							};
							// Unlike Purchase there is no verify-and-retry branch, so any
							// unsuccessful final event ends the wait as a failure.
							tpaIngenico.RequestFinalCommunication += delegate (object s, TpaMachineFinalCommunicationEventArgs e)
							{
								if (e != null)
								{
									if (e.Successfully && e.ShowStaticMessage)
									{
										PrintMerchantReceipt(e, tpaPaymentDetail);
										tpaPaymentDetail.PaymentIdentification = e.Message;
										successfullyOperation = true;
										operationCompleted = true;
										waitingNotifier.ChangeWaitingMessage("Operação efectuada");
										MessageDG.ShowInfo(WidgetUtil.GetActiveWindow(), "Pagamento por TPA", e.StaticMessage);
									}
									else if (e.Successfully)
									{
										PrintMerchantReceipt(e, tpaPaymentDetail);
										// The refund's identification replaces the purchase's on
										// the detail, and that is what gets saved.
										tpaPaymentDetail.PaymentIdentification = e.Message;
										successfullyOperation = true;
										operationCompleted = true;
									}
									else
									{
										finalMessage = e.Message;
										operationCompleted = true;
									}
								}
							};
							// The purchase identification is read here, before a successful final
							// event overwrites it.
							tpaIngenico.Refund(tpaPaymentDetail.Amount, tpaPaymentDetail.PaymentIdentification);
						};
						refundThread.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs e)
						{
							if (e.Error != null && !operationCompleted)
							{
								finalMessage = e.Error.Message;
								operationCompleted = true;
							}
						};
						refundThread.RunWorkerAsync();

						while (!operationCompleted)
							while (Application.EventsPending())
								Application.RunIteration();
						if (successfullyOperation)

						{
							try
							{
								TPAPaymentDetailProvider tpaPaymentDetailProvider = new TPAPaymentDetailProvider(dbContext);
								// Saves with an empty Guid and false; a failure is logged with the
								// detail and not rethrown, so success is still shown.
								tpaPaymentDetailProvider.SaveReceipt(tpaPaymentDetail, Guid.Empty, false);
							}
							catch (Exception ex)
							{
								LogTPAOperation.Write(tpaPaymentDetail, "");
								Log.Write(ex);
							}

							waitingNotifier.EndWaiting();
							MessageDG.ShowInfo(WidgetUtil.GetActiveWindow(), "TPA Ingenico", "Devolução efetuada com sucesso.");
						}
						else
						{
							waitingNotifier.EndWaiting();
							MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "TPA Ingenico", "Devolução Falhou: \n" + finalMessage);
							return;
						}
						return;
					}
				}
			}
		}

		/// <summary>
		/// Finds the receipt's line of the configured payment type and, only when no detail is
		/// attached yet, loads it by the line's ChildGuid. Returns null for a receipt with no
		/// payment lines or no matching line.
		/// </summary>
		private static ITPAPayment GetChildGuidFrom(DbUniversal dbContext, ReceiptHeaderBE currentDocument)
		{
			List<ReceiptPaymentDetailBE> currentPayments = currentDocument.ReceiptPaymentDetailList;

			if (currentPayments != null && currentPayments.Count > 0)
			{
				ReceiptPaymentDetailBE payment = currentDocument.ReceiptPaymentDetailList.Find(x => x.PaymentTypeId == IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.PaymentTypeId);

				if (payment != null && payment.TPAPaymentDetail == null)
				{
					TPAPaymentDetailProvider tpaPaymentDetailProvider = new TPAPaymentDetailProvider(dbContext);
					payment.TPAPaymentDetail = tpaPaymentDetailProvider.Get(payment.ChildGuid);
				}

				return payment;
			}

			return null;
		}

		/// <summary>
		/// Accepts a document or a payment list; any other type, or a document without a payment
		/// list, leads to a null result.
		/// </summary>
		private static ITPAPayment GetChildGuidFrom(DbUniversal dbContext, object paymentInfo)
		{
			List<InvoicePaymentDetailsBE> currentPayments = new List<InvoicePaymentDetailsBE>();

			if (paymentInfo is DocumentHeaderBE doc)
			{
				currentPayments = doc.InvoicePaymentDetailsList;
			}
			else if (paymentInfo is List<InvoicePaymentDetailsBE> payments)
			{
				currentPayments = payments;
			}

			return SetTPAPaymentDetail(dbContext, currentPayments);
		}


		/// <summary>
		/// Same rule for invoice lines: the first match gets its detail loaded once by ChildGuid,
		/// and an empty or null list gives null.
		/// </summary>
		private static InvoicePaymentDetailsBE SetTPAPaymentDetail(DbUniversal dbContext, List<InvoicePaymentDetailsBE> currentPayments)
		{
			if (currentPayments != null && currentPayments.Count > 0)
			{
				InvoicePaymentDetailsBE payment = currentPayments.Find(x => x.PaymentTypeId == IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.PaymentTypeId);

				if (payment != null && payment.TPAPaymentDetail == null)
				{
					TPAPaymentDetailProvider tpaPaymentDetailProvider = new TPAPaymentDetailProvider(dbContext);
					payment.TPAPaymentDetail = tpaPaymentDetailProvider.Get(payment.ChildGuid);
				}

				return payment;
			}

			return null;
		}

		/// <summary>
		/// Runs a refund after a document fails to save, using the engine's loaded payment list and
		/// database context. Passing documentError as true means only an OK notice is shown, and a
		/// payment without an identification is skipped without a message.
		/// </summary>
		public static void RefundError(IInvoicingEngine context)
		{
			if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.TPAIngenico) && context.ArePropertiesLoaded<XRestInvoiceProperties>())
			{
				XRestInvoiceProperties properties = context.GetProperties<XRestInvoiceProperties>();
				if (properties.InvoicePaymentDetailsList != null)
				{
					TPAIngenicoOP.Refund(properties.InvoicePaymentDetailsList, true, properties.DbContext);
				}
			}
		}

		#endregion Public

		#endregion Methods
	}
}
