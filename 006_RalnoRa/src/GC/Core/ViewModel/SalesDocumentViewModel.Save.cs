/*
 * Saves a sales or purchase document from the editor. SaveDocument runs a long chain of checks and
 * prompts, then settles the payment type and payment details. It can also drive a TPA payment and
 * a cash machine before calling SalesManager.Save. Each failing step shows a message or asks the
 * user and returns early, so nothing is persisted unless every earlier step passes. State is
 * shared through the presenter's CurrentDocument, the _saved flag,
 * _paymentDetailsPresenter.PaymentDetail and the waiting dialog's token source; the code after the
 * try block reads them to offer reversing a TPA payment when no save happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Threading;
using MySqlConnector;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Interfaces;
using static RalnoRa.Utils.Collections;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Business;
using RalnoRa.Utils;
using static RalnoRa.Entities.Account;
using RalnoRa.PosDevices;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using RalnoRa.License;
using RalnoRa.GC.Core.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel :
        ViewModelBase<ItemTransactionDocument>,
        IDataErrorInfo,
        ISubscriber,
        ICachedViewModel
    {

        /// <summary>
        /// param.Action is compared against "save" and "savecredit"; other values skip those
        /// specific branches. The method returns nothing and reports every failure through
        /// MessageDispatcher, so callers see success only through _saved, the Saved property
        /// change, AfterSave and DocumentFinished.
        /// </summary>
        public void SaveDocument(CommandParameter param)
        {
			// TPAError becomes true when a referenced document carries a stored TPA payment.
			// CompletedWithSuccessTPA becomes true once a TPA payment is accepted in this call.
			// Both are read after the catch blocks to decide whether reversal is offered.
			bool TPAError = false, CompletedWithSuccessTPA = false;
			// Reset first so that an early return or a caught exception leaves _saved false, which
			// the code after the catch blocks depends on.
			_saved = false;
			// Declared outside the try so the cleanup after the catch blocks can still reach the
			// waiting dialog's source if it was opened.
			CancellationTokenSource waitingTokenSource = null;
            try
            {
                // The online shop check applies only to outgoing sales documents, and only when an
                // online shop is configured.
                if (OnlineShop.Current != null && _presenter.CurrentDocument.TypeEntity.DocumentType == (int)EDocumentType.Sales && _presenter.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.Out)
                {
                    // ConfigProvider.Get fills the settings object it receives, so this fresh
                    // instance holds the stored configuration after the next line.
                    OnlineShopIntegrationSettings onlineShopIntegrationSettings = new OnlineShopIntegrationSettings();
                    new ConfigProvider().Get(onlineShopIntegrationSettings);

                    // When the shop warehouse is not shared, a sale taken from the shop's default
                    // warehouse is refused before any other validation runs.
                    if (!onlineShopIntegrationSettings.SharedWarehouse && onlineShopIntegrationSettings.DefaultWarehouse == _presenter.CurrentDocument.OriginWarehouse.Id)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(42323), Language.Translate(42324));
                        return;
                    }
                }

                // Collects one "origin identifier - item key" entry for each pair where a detail's
                // tax point date is earlier than that of the origin document it references. The
                // set keeps one entry when several lines of the same item point at the same
                // origin.
                var referencesList = new System.Collections.Generic.HashSet<string>();
                if (_presenter.CurrentDocument.DocumentReferences != null && _presenter.CurrentDocument.DocumentReferences.Count > 0)
                {
                    // Only details that move stock are checked, and only against origin documents
                    // whose type also moves stock; NoMove and Internal origins are skipped.
                    foreach (var detail in _presenter.CurrentDocument.Details)
                    {
                        if (detail.StockFlow != Entities.StockFlow.NoMove && detail.DetailReferences != null && detail.DetailReferences.Count > 0)
                        {
                            foreach (var reference in detail.DetailReferences)
                            {
                                if (reference.OriginDocIdentifier is not null && reference.OriginDocIdentifier.TypeEntity is not null)
                                {
                                    if (reference.OriginDocIdentifier.TypeEntity.StockFlow != (int)StockFlow.NoMove &&
                                        reference.OriginDocIdentifier.TypeEntity.StockFlow != (int)StockFlow.Internal)
                                    {
                                        // For example, a detail dated one day before the origin
                                        // document it references adds an entry, while a detail
                                        // dated the same day or later adds none.
                                        if (detail.TaxPointDate < reference.OriginDocIdentifier.TaxPointDate)
                                        {
                                            if (!referencesList.Contains(reference.OriginDocIdentifier.StringIdentifier + " - " + detail.ItemKeyId))
                                            {
                                                referencesList.Add(reference.OriginDocIdentifier.StringIdentifier + " - " + detail.ItemKeyId);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Any such pair blocks the save, and all conflicts are shown together in one
                    // list rather than stopping at the first.
                    if (referencesList != null && referencesList.Count > 0)
                    {
                        MessageDispatcher.ShowMessageList(Language.Translate(42325), Language.Translate(32275),
                                                          referencesList.ToList(),
                                                          Framework.MessageButton.OK,
                                                          ViewMessageImage.Exclamation);
                        return;
                    }
                }

                // Attribute, batch and serial number validation run in this order, and a false
                // result from any of them ends the save with no message from this method.
                if (!_presenter.SalesManager.ValidateAttributes()) return;
                if (!_presenter.SalesManager.ValidateBatches()) return;
                if (!_presenter.SalesManager.ValidateSerialNumbers()) return;

                // Copying the event to a local before the null check means the invocation cannot
                // hit a null delegate if the last subscriber is removed in between. Subscribers
                // run before the remaining checks and can still change the document.
                EventHandler handler = BeforeSave;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }

                // A plain save is refused in POS mode for document types that post to the checking
                // account.
                if (param.Action == "save" && _POSModeActive && _presenter.CurrentDocument.TypeEntity.MoveSetting == (int)DocMoveSetting.CheckingAccount)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(32275), Language.Translate(39851));
                    return;
                }

                // A credit save is refused for cashier-movement types, whether or not POS mode is
                // active.
                if (param.Action == "savecredit" && _presenter.CurrentDocument.TypeEntity.MoveSetting == (int)DocMoveSetting.Cashier)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(32275), Language.Translate(34141));
                    return;
                }

                if (param.Action == "savecredit")
                {
                    // The candidates are payment types that go to the checking account without
                    // issuing a direct debit. With exactly one candidate it is applied silently.
                    // With several, Search.FindEntity chooses among them and a null result aborts
                    // the save. With none, the current payment type is kept.
                    var paymentWithoutDirectDebit = _presenter.SalesManager.PaymentTypeList.FindAll(x => x.SendToCheckingAccount && !x.IssueDirectDebit);

                    if (paymentWithoutDirectDebit != null && paymentWithoutDirectDebit.Count == 1)
                    {
                        _presenter.SalesManager.SetPaymentType(paymentWithoutDirectDebit[0]);
                    }
                    else if (paymentWithoutDirectDebit != null && paymentWithoutDirectDebit.Count > 1)
                    {
                        var payment = Utils.Search.FindEntity<PaymentTypeBE>(paymentWithoutDirectDebit, null, string.Empty);
                        if (payment != null)
                        {
                            _presenter.SalesManager.SetPaymentType(payment);
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                var documentGuid = _presenter.CurrentDocument.Guid; //GUID to be assigned, may differ now after updating source bindings

                // Handlers of UpdateSourceBindings run before any document validation, so the
                // checks below work on whatever those handlers leave in the document.
                UpdateSourceBindings?.Invoke(this, new EventArgs());

                // If the handlers replaced the document, its Guid no longer matches the one read
                // before, and the save is abandoned rather than saving a different document.
                if(documentGuid != _presenter.CurrentDocument.Guid)
                {
                    return;
                }

                // A document with no lines is rejected unless its InvoiceType is "NR". The
                // exception is caught below and shown as a validation message.
                if (_presenter.CurrentDocument.Details.Count == 0 && _presenter.CurrentDocument.InvoiceType != "NR")
                {
                    throw new DocumentValidationException(Language.Translate(33788));
                }

                // A last line with no ItemKeyId is dropped before saving. Only the final line is
                // examined, and the empty-document rule is checked again because the removal may
                // leave zero lines.
                if (_presenter.CurrentDocument.Details.Count > 0 && String.IsNullOrEmpty(_presenter.CurrentDocument.Details[_presenter.CurrentDocument.Details.Count - 1].ItemKeyId))
                {
                    _presenter.CurrentDocument.Details.RemoveAt(_presenter.CurrentDocument.Details.Count - 1);
                    if (_presenter.CurrentDocument.Details.Count == 0 && _presenter.CurrentDocument.InvoiceType != "NR")
                    {
                        throw new DocumentValidationException(Language.Translate(33788));
                    }
                }

                // A new entity record takes its name and address fields from the document's
                // account and address, so the stored entity matches the document header.
                if (_presenter.SalesManager.CurrentDocument.Entity != null && _presenter.SalesManager.CurrentDocument.Entity.IsNew)
                {
                    _presenter.SalesManager.CurrentDocument.Entity.Name = _presenter.SalesManager.CurrentDocument.Account.Name;
                    _presenter.SalesManager.CurrentDocument.Entity.Address = _presenter.SalesManager.CurrentDocument.Address.Line1;
                    _presenter.SalesManager.CurrentDocument.Entity.PostalCode = _presenter.SalesManager.CurrentDocument.Address.PostalCode;
                    _presenter.SalesManager.CurrentDocument.Entity.State = _presenter.SalesManager.CurrentDocument.Address.StateOrProvince;
                    _presenter.SalesManager.CurrentDocument.Entity.City = _presenter.SalesManager.CurrentDocument.Address.City;
                    _presenter.SalesManager.CurrentDocument.Entity.Country = _presenter.SalesManager.CurrentDocument.Address.Country;
                }

                // This response is later extended with Merge. Its Success gates the saving branch,
                // and its errors are listed at the end when it fails.
                var funcResponse = CanSaveDocument(param);

                // Recalculation runs only when the document may be saved and fiscal document
                // edition is enabled.
                if (funcResponse.Success && FiscalDocumentEditionEnabled)
                {
                    _presenter.SalesManager.Calculate();
                }

                // For new documents, a true result from ReplacementDocumentType ends this call
                // without saving.
                if (_presenter.CurrentDocument.IsNew)
                {
                    if (ReplacementDocumentType())
                    {
                        return;
                    }
                }
                // The tax point date check and payment amount set-up run even when CanSaveDocument
                // failed, before the combined validation below.
                _presenter.SalesManager.CheckTaxPointDate();
                SetUpPaymentAmountsForCashierDocumentSale();

                // Validate receives nine flags, and the document's IsNew value fills two of them.
                // Both this and CanSaveDocument must succeed to reach the saving path. When only
                // Validate fails, this method shows nothing and goes straight to the POS detail
                // selection at the end.
                if (funcResponse.Success && _presenter.SalesManager.Validate(false, _presenter.CurrentDocument.IsNew, true, true, false, false, false, _presenter.CurrentDocument.IsNew, true))
                {
                    SetNuPaymentForNegativeSaleWithCashierItem();
                    if (_presenter.CurrentDocument.TypeEntity.StockFlow != (int)StockFlow.NoMove)
                    {
                        // For stock-moving types, a default tax point date later than today asks
                        // for confirmation, and No cancels the save. Only the date parts are
                        // compared, so a later time on the current day does not prompt.
                        if (DateTime.Compare(_presenter.SalesManager.DefaultTaxPointDate.Date, DateTime.Now.Date) > 0)
                        {
                            if (MessageDispatcher.Show(Language.Translate(42326), Language.Translate(41905),
                                                       MessageButton.YesNo,
                                                       MessageImage.Question,
                                                       MessageResult.Yes) == MessageResult.No)
                            {
                                return;
                            }
                        }
                    }
                    // Loyalty points are processed only for tax-included prices. Their response is
                    // merged, so any errors are reported together with the extension validation
                    // below.
                    if (funcResponse.Success && HasTaxIncludedPrices)
                    {
                        funcResponse.Merge(_presenter.SalesManager.ProcessLoyaltyPoints());
                    }

                    VerifyAdvancementUsage();

                    // Payment handling depends on the cashier flow. Direct debits are handled for
                    // sales, immediate payments get a detail dialog, and deferred payment modes
                    // are switched to the first checking-account payment type.
                    if (_presenter.CurrentDocument.TypeEntity.CashierFlow != (int)CashierFlow.NoAction)
                    {
                        if (_presenter.CurrentDocument.PaymentType.IssueDirectDebit && _presenter.SalesManager.IsSale)
                        {
                            // The first payment detail's DirectDebitId is passed on when one
                            // exists, otherwise null. A failed response shows only its first
                            // error, if any, and stops the save.
                            string directDebitId = null;
                            if (_presenter.CurrentDocument.PaymentDetails != null && _presenter.CurrentDocument.PaymentDetails.Count > 0)
                            {
                                directDebitId = _presenter.CurrentDocument.PaymentDetails[0].DirectDebitId;
                            }
                            var directDebitResponse = _presenter.HandleCustomerDirectDebits(directDebitId);
                            if (!directDebitResponse.Success)
                            {
                                if (directDebitResponse.ErrorList.Count > 0)
                                {
                                    MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation,
                                                                  Language.Translate(38697),
                                                                  directDebitResponse.ErrorList[0]
                                                                 );
                                }
                                return;
                            }
                        }
                        else if (_presenter.CurrentDocument.PaymentMode.IncrementDays == 0 && !_presenter.CurrentDocument.PaymentType.SendToCheckingAccount)
                        {
                            // Reached for immediate payment (IncrementDays 0) that does not go to
                            // the checking account. The general payment details dialog opens when
                            // no payment type is set, when the type requires change, or in POS
                            // mode, but never for a negative sale with cashier items. Otherwise a
                            // mechanism-specific dialog is chosen below.
                            if ((!IsNegativeSaleWithAnyCashierItem()) && (_presenter.CurrentDocument.PaymentType.Id == 0 || _presenter.CurrentDocument.PaymentType.RequiresExchange || _POSModeActive))
                            {
                                if (!_presenter.ShowPaymentDetails())
                                {
                                    // If POC mode is active, retrieve back item lines for new selection if payment details are not selected
                                    if (_POSModeActive)
                                    {
                                        SelectNewDetail();
                                    }
                                    return;
                                }
                            }
                            else if (_presenter.CurrentDocument.PaymentType.PaymentMechanism.Equals("CH") || _presenter.CurrentDocument.PaymentType.PaymentMechanism.Equals("TB"))
                            {
                                // CH and TB share the bank detail dialog. With no payment detail
                                // yet, SetPaymentType is called again so one may exist. The first
                                // detail, if present, is the one the dialog edits.
                                if(_presenter.CurrentDocument.PaymentDetails.Count == 0)
                                {
                                    _presenter.SalesManager.SetPaymentType(_presenter.CurrentDocument.PaymentType);
                                }

                                if (_presenter.CurrentDocument.PaymentDetails.Count > 0)
                                {
                                    _paymentDetailsPresenter.PaymentDetail = _presenter.CurrentDocument.PaymentDetails[0];
                                }
                                // Cancelling the dialog stops the save; in POS mode a new detail
                                // line is selected first, as in each branch here.
                                if (!PaymentDetailsPresenter.ShowPaymentBankDetail(cupTransaction: true))
                                {
                                    // If POC mode is active, retrieve back item lines for new selection if payment details are not selected
                                    if (_POSModeActive)
                                    {
                                        SelectNewDetail();
                                    }
                                    return;
                                }
                                else
                                {
                                    // The business account of the chosen bank detail is copied
                                    // onto the payment detail itself.
                                    _paymentDetailsPresenter.PaymentDetail.BusinessAccountId = _paymentDetailsPresenter.PaymentDetail.PaymentBankDetail.BusinessAccountId;
                                }
                            }
                            else if (_presenter.CurrentDocument.PaymentType.PaymentMechanism.Equals("GA"))
                            {
                                // GA follows the same steps with its own dialog, but no business
                                // account is copied afterwards.
                                if (_presenter.CurrentDocument.PaymentDetails.Count == 0)
                                {
                                    _presenter.SalesManager.SetPaymentType(_presenter.CurrentDocument.PaymentType);
                                }
                                if (_presenter.CurrentDocument.PaymentDetails.Count > 0)
                                {
                                    _paymentDetailsPresenter.PaymentDetail = _presenter.CurrentDocument.PaymentDetails[0];
                                }
                                if (!PaymentDetailsPresenter.ShowPaymentGuitaDetail(cupTransaction: true))
                                {
                                    // If POC mode is active, retrieve back item lines for new selection if payment details are not selected
                                    if (_POSModeActive)
                                    {
                                        SelectNewDetail();
                                    }
                                    return;
                                }
                            }
                            else if (_presenter.CurrentDocument.PaymentType.PaymentMechanism.Equals("MW"))
                            {
                                // MW follows the same steps with its own dialog.
                                if (_presenter.CurrentDocument.PaymentDetails.Count == 0)
                                {
                                    _presenter.SalesManager.SetPaymentType(_presenter.CurrentDocument.PaymentType);
                                }
                                if (_presenter.CurrentDocument.PaymentDetails.Count > 0)
                                {
                                    _paymentDetailsPresenter.PaymentDetail = _presenter.CurrentDocument.PaymentDetails[0];
                                }
                                if (!PaymentDetailsPresenter.ShowPaymentMBWayDetail(cupTransaction: true))
                                {
                                    // If POC mode is active, retrieve back item lines for new selection if payment details are not selected
                                    if (_POSModeActive)
                                    {
                                        SelectNewDetail();
                                    }
                                    return;
                                }
                            }
                            else if (_presenter.CurrentDocument.PaymentType.PaymentMechanism.Equals(PaymentMechanism.Voucher.ToString()) && 
								_presenter.CurrentDocument.TypeEntity.CashierFlow == (int)CashierFlow.Credit)
                            {
                               
                               // Voucher payments are handled here only for the credit cashier
                               // flow. Unlike the branches above, SetPaymentType is not called
                               // first.
                               if (_presenter.CurrentDocument.PaymentDetails.Count > 0)
                                {
                                    _paymentDetailsPresenter.PaymentDetail = _presenter.CurrentDocument.PaymentDetails[0];
                                }
                                // The voucher dialog opens only when there is no detail or the
                                // first detail has no voucher data; existing voucher data is used
                                // without asking.
                                if ((_presenter.CurrentDocument.PaymentDetails.Count == 0 || _presenter.CurrentDocument.PaymentDetails[0].VoucherPaymentDetail == null) && !PaymentDetailsPresenter.ShowVoucherPayment(_presenter.CurrentDocument, _presenter.CurrentDocument.PaidAmount, true))
                                {
                                    if (_POSModeActive)
                                    {
                                        SelectNewDetail();
                                    }
                                    return;
                                }
                            }
                        }
                        else if (!_presenter.CurrentDocument.PaymentType.SendToCheckingAccount)
                        {
                            // Reached when the payment mode grants days but the payment type does
                            // not go to the checking account. The first payment type that does go
                            // there is applied instead, and without one the save stops with a
                            // message.
                            PaymentTypeBE payment = null;
                            PaymentTypeBE creditPayment = PaymentTypeList.FirstOrDefault(y => y.SendToCheckingAccount);
                            //check if no calculus is needed, payment type from creditPayment is used
                            if (creditPayment != null)
                            {
                                payment = PaymentTypeList.FirstOrDefault(x => x.Id == creditPayment.Id);
                            }
                            else
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(39590), Language.Translate(39591));
                                return;
                            }
                            if (payment != null)
                            {
                                _presenter.SalesManager.SetPaymentType(payment);
                            }
                        }
                    }
                    else if (_presenter.CurrentDocument.TypeEntity.CashierFlow == (int)CashierFlow.NoAction && _presenter.CurrentDocument.TypeEntity.CheckingAccountFlow != (int)CheckingAccountFlow.NoAction && !_presenter.CurrentDocument.PaymentType.SendToCheckingAccount)
                    {
                        // Types with no cashier movement but a checking-account movement likewise
                        // need a checking-account payment type, chosen the same way as above.
                        PaymentTypeBE creditPayment = PaymentTypeList.FirstOrDefault(y => y.SendToCheckingAccount);
                        if (creditPayment == null)
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(39590), Language.Translate(39591));
                            return;
                        }
                        var payment = PaymentTypeList.FirstOrDefault(x => x.Id == creditPayment.Id);

                        if (payment != null)
                        {
                            _presenter.SalesManager.SetPaymentType(payment);
                        }
                    }

                    // Runs after every payment branch, including those that opened no dialog.
                    SetDefaultAccountWhenPaymentDetailViewWasNotShown();

                    // Holds the identification of a TPA payment found on a referenced document,
                    // and stays empty when none is found. The check below covers immediate,
                    // non-checking-account sales of type "NC" with TPA configured and at least one
                    // payment detail.
                    string TPAIdentification = "";

                    //validate TPA
                    if (SolroMex.IsModuleActive(LicenseModules.TPA) && _presenter.SalesManager.IsSale && _presenter.CurrentDocument.TypeEntity.InvoiceType == "NC" && _presenter.CurrentDocument.PaymentMode.IncrementDays == 0 && !_presenter.CurrentDocument.PaymentType.SendToCheckingAccount && HaveTPAConfiguration && _presenter.CurrentDocument.PaymentDetails.Count > 0)
                    {
                        // Only documents with a payment detail of the TPA terminal's configured
                        // payment type are checked.
                        if (_presenter.CurrentDocument.PaymentDetails.FirstOrDefault(x => x.PaymentTypeId == IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.PaymentTypeId) != null)
                        {
                            if (_presenter.CurrentDocument.DocumentReferences != null && _presenter.CurrentDocument.DocumentReferences.Count > 0)
                            {
                                var TPADetailProvider = new TPAPaymentDetailProvider();
                                // References are grouped by origin type, series and number, so
                                // each origin document is looked up once even when several lines
                                // reference it.
                                var docGrouped = _presenter.CurrentDocument.DocumentReferences.GroupBy(x => Tuple.Create(x.OriginDocIdentifier.Type, x.OriginDocIdentifier.Series, x.OriginDocIdentifier.Number));
                                TPAPaymentDetail tpa = null;
                                foreach (var doc in docGrouped)
                                {
                                    // One match sets TPAError and keeps its identification. For
                                    // example, if two referenced documents each have a stored TPA
                                    // payment with an identification, the first fills
                                    // TPAIdentification and the second hits the else branch, which
                                    // clears it and stops the save.
                                    tpa = TPADetailProvider.Get(doc.Key.Item1, doc.Key.Item2, doc.Key.Item3);
                                    if (tpa != null)
                                    {
                                        if (string.IsNullOrEmpty(TPAIdentification))
                                        {
                                            TPAIdentification = tpa.PaymentIdentification;
                                            TPAError = true;
                                        }
                                        else
                                        {
                                            TPAIdentification = "";
                                            MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(41905), Language.Translate(42327)); //exists more than one TPA payment in the referenced documents
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // Cashier authorisation comes after all payment choices and before any
                    // document generation; false stops the save.
                    if (!AuthorizeAndInitiateCashierSession())
                    {
                        return;
                    }

                    // The single | evaluates both operands. GenerationItemReturnFunction always
                    // runs, and GenerationAdvancementFunction also runs whenever the
                    // GenerateAdvancements flag is set, even after the first returned Stop. Either
                    // Stop ends the save.
                    if (GenerationItemReturnFunction() == StopSaleGeneration.Stop | (FlagSettingsManager.HasFlag(AdvancedFlags.GenerateAdvancements) && GenerationAdvancementFunction() == StopSaleGeneration.Stop))
                    {
                        return;
                    }

                    // Extension validation is the last check, and its errors join those already
                    // merged. One error is shown as a single message, several as a list.
                    funcResponse.Merge(_extensionManager.OnValidating(_presenter.CurrentDocument, false));

                    if (!funcResponse.Success)
                    {
                        if (funcResponse.ErrorList.Count == 1)
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(33789), Language.Translate(33790) + funcResponse.GetErrorMessage());
                        }
                        else if (funcResponse.ErrorList.Count > 1)
                        {
                            MessageDispatcher.ShowMessageList(Language.Translate(33790), Language.Translate(33789), funcResponse.ErrorList);
                        }
                        return;
                    }


                    // With a cash machine configured, change lines are accepted only when at least
                    // one non-change payment line uses a payment type that requires change.
                    if (CashMachine.HasConfiguredMachine)
                    {
                        if (_presenter.CurrentDocument.PaymentDetails.Any(x => x.IsChange))
                        {
                            if (!_presenter.CurrentDocument.PaymentDetails.Where(x => !x.IsChange).Any(x => x.PaymentType().RequiresExchange))
                            {
                                MessageDispatcher.Show(Language.Translate(40094), Language.Translate(63), MessageButton.OK, MessageImage.Warning);
                                return;
                            }
                        }

                        // CashDroRequest subscribers fill cashMachineArgs. A pass through the
                        // machine that was not handled cancels the save, while a handled pass or
                        // no pass continues. Types with no cashier movement skip the machine.
                        if (CashDroRequest != null)
                        {
                            if (_presenter.CurrentDocument.TypeEntity.CashierFlow != (int)CashierFlow.NoAction)
                            {
                                CashMachineReturnArgs cashMachineArgs = new CashMachineReturnArgs();
                                CashDroRequest(this, cashMachineArgs);
                                if (cashMachineArgs.WentThroughCashMachine && !cashMachineArgs.Handled)
                                {
                                    return;
                                }

                                if (cashMachineArgs.WentThroughCashMachine)
                                {
                                    //Log the return of the cash machine for debug reasons.
                                    Console.WriteLine("Total Inserted: " + cashMachineArgs.TotalInserted);
                                    Console.WriteLine("Total Owed: " + cashMachineArgs.TotalOwed);
                                    Console.WriteLine("Total Change: " + cashMachineArgs.TotalChange);
                                    Console.WriteLine("Total Payed Out: " + cashMachineArgs.TotalPaidOut);
                                }
                            }
                        }
                    }

                    //aviso de ir à tpa antes de salvar doc
                    if (SolroMex.IsModuleActive(LicenseModules.TPA) && _presenter.SalesManager.IsSale && _presenter.CurrentDocument.TypeEntity.CashierFlow == (int)CashierFlow.Credit && _presenter.CurrentDocument.PaymentMode.IncrementDays == 0 && !_presenter.CurrentDocument.PaymentType.SendToCheckingAccount && HaveTPAConfiguration && _presenter.CurrentDocument.PaymentDetails.Count > 0 || (TPAError && HaveTPAConfiguration && _presenter.CurrentDocument.PaymentDetails.Count > 0))
                    {
                        // This block is entered either for an immediate credit cashier sale with
                        // TPA configured, or whenever a referenced document had a TPA payment. &&
                        // binds tighter than ||, so the two groups are alternatives. Nothing
                        // happens unless a payment detail uses the TPA payment type.
                        var details = _presenter.CurrentDocument.PaymentDetails.FirstOrDefault(x => x.PaymentTypeId == IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.PaymentTypeId);
                        if (details != null)
                        {
                            // TPAError with an empty identification means the referenced TPA
                            // record had no identification, and the user must confirm to go on
                            // without the terminal. Otherwise the terminal dialog opens with the
                            // referenced identification, or an empty one.
                            if (TPAError && string.IsNullOrEmpty(TPAIdentification))
                            {
                                if (MessageDispatcher.Show(Language.Translate(42328), Language.Translate(41905),
                                                      MessageButton.YesNo,
                                                      MessageImage.Question,
                                                      MessageResult.Yes) != MessageResult.Yes)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                _paymentDetailsPresenter.PaymentDetail = details;
                                // A confirmed terminal payment is stored before the document
                                // itself is saved. A storage failure is logged and the flow
                                // continues. CompletedWithSuccessTPA is set either way.
                                if (PaymentDetailsPresenter.ShowTPAPaymentDetail(TPAIdentification))
                                {
                                    try
                                    {   //save payment tpa
                                        new TPAPaymentDetailProvider().Save(_paymentDetailsPresenter.PaymentDetail.TPAPaymentDetail, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        //unknown error, log
                                        LogTPAOperation.Write(_paymentDetailsPresenter.PaymentDetail.TPAPaymentDetail, string.Empty);
                                        Log.Write(ex);
                                    }
                                    CompletedWithSuccessTPA = true;
                                }
                                else
                                {

                                    // A declined terminal payment clears the payment details when
                                    // no payment type is set or in POS mode, then stops the save.
                                    if (_presenter.CurrentDocument.PaymentType.Id == 0 || _POSModeActive)
                                    {
                                        //Cancel withdrawn payment.
                                        _presenter.CurrentDocument.PaymentDetails = new List<InvoicePaymentDetailsBE>();
                                    }

                                    MessageDispatcher.ShowWin8Style(Language.Translate(42295), Language.Translate(42294),
                                    MessageButton.OK,
                                    MessageImage.Warning,
                                    MessageResult.OK);
                                    return;
                                }
                            }
                        }
                    }

                    // Cashier documents are generated after the terminal step. Returning here,
                    // like any return inside the try, exits the method without reaching the
                    // reversal offer after the catch blocks.
                    if (GenerateCashierDocuments() == StopSaleGeneration.Stop)
                    {
                        return;
                    }

                    // Extra table values and the extra-field reference are written into the
                    // document before the waiting dialog opens and before saving.
                    UpdateExtraTablesValues();
                    SetDocumentExtraFieldReference();
                    // The token source is cancelled and disposed on each path out of the inner
                    // block. It is set to null where the code carries on normally.
                    waitingTokenSource = MessageDispatcher.ShowWaitingDialog(Language.Translate(39006), false);
                    try
                    {

                        if(_presenter.CurrentDocument.PaymentDetails != null)
                        {
                            // When exactly one non-change payment line exists, the document's
                            // payment type is replaced by that line's type. With several lines,
                            // the header type is kept.
                            if (_presenter.CurrentDocument.PaymentDetails.Count(x => !x.IsChange) == 1)
                            {
                                var Ptype = _presenter.CurrentDocument.PaymentDetails.FirstOrDefault(x => !x.IsChange).PaymentType();
                                if (Ptype != null)
                                {
                                    _presenter.CurrentDocument.PaymentType = Ptype;
                                }

                            }
                        }

						// A false result from Save becomes a DocumentValidationException carrying
						// the last logged error, so the user sees a storage failure as a
						// validation message.
						if (_presenter.SalesManager.Save())
						{
							// Set before the post-save hooks, so Saved is already true for
							// AfterSave and DocumentFinished listeners. The reversal offer is also
							// skipped even if a later hook throws.
							_saved = true;
							RaisePropertyChanged(nameof(Saved));
							_presenter.SalesManager.DisplayManager.ShowTotalAmountMessage(_presenter.CurrentDocument);

							CheckShipmentWebservice(_presenter.CurrentDocument);

							// saving extra fields for detail
							SaveDetailExtraFields();

							_extensionManager.OnSaved(_presenter.CurrentDocument, _presenter.CurrentDocument.IsNew);

							// With no manager present, nothing is sent.
							_zensaLiaManager?.SendDocument(_presenter.CurrentDocument, true);

							AfterSave?.Invoke(this, new EventArgs());
							IsNew = false;
							// Shipment costs are distributed only for purchase documents that have
							// shipment costs, at least one non-service line and a cashier
							// movement, and only while the module and flag are active.
							if (SolroMex.IsModuleActive(LicenseModules.PurchaseDelivery) && FlagSettingsManager.HasFlag(AdvancedFlags.DeliverySheetFinalNote))
							{
								if (_presenter.SalesManager.IsPurchase && _presenter.CurrentDocument.ShipmentCosts > 0)
								{
									if (_presenter.SalesManager.CurrentDocument.Details.Count(x => x.Item.ItemType != (int)ItemType.Service) > 0 && _presenter.SalesManager.CurrentDocument.CashierFlow != (int)CashierFlow.NoAction)
									{
										DistributeCosts(new CommandParameter("ShipmentCosts"));
									}
								}
							}

							RebuildTempTickets();

							if (GlobalVars.GlobalFTPRepositoryConfig.Active)
							{
								new FTPDocumentManager().UploadDocument(_presenter.CurrentDocument, new BunkerDocumentPrinter());
							}

							if (CanOpenDrawer())
							{
								OpenDrawer();
							}

							// In POS mode the saved document is kept as PreviousDocument before a
							// new document is initialised.
							if (_POSModeActive)
							{
								PreviousDocument = _presenter.CurrentDocument;
							}

							// The waiting dialog closes here, before printing options and the
							// prompts below are shown.
							if (waitingTokenSource != null)
							{
								waitingTokenSource.Cancel();
								waitingTokenSource.Dispose();
								waitingTokenSource = null;
							}

							// Printing works on a clone of the saved document rather than on the
							// live CurrentDocument.
							if (SolroMex.IsModuleActive(LicenseModules.AccessRights) && _presenter.SalesManager.AllowPrintDocument)
							{
								HandlePrintingOptions(_presenter.CurrentDocument.Clone(true, false, true), true);
							}

							DocumentFinished?.Invoke(this, new EventArgs());

							ShowItemCostChanges();

							// When ValidateLastOsDate fails, Yes starts a new document and No
							// closes the view. Otherwise a new document starts directly.
							if (SalesDocumentPresenter.ValidateLastOsDate() == false)
							{
								//message asking the user if intends to consider that the operational date was delayed in system
								if (MessageDispatcher.Show(Language.Translate(33787), "", RalnoRa.Framework.MessageButton.YesNo) == RalnoRa.Framework.MessageResult.Yes)
								{
									InitializeNewDocumentForExistingDocs(param, true, true);
								}
								else
								{
									RaiseViewClosureRequest(false);
								}
							}
							else
							{
								InitializeNewDocumentForExistingDocs(param, true, true);
							}

							// ShowChange is turned on only after a successful save.
							_presenter.SalesManager.ShowChange = true;
						}
						else
						{
							if (waitingTokenSource != null)
							{
								waitingTokenSource.Cancel();
								waitingTokenSource.Dispose();
								waitingTokenSource = null;
							}

							var errorMessage = Language.Translate(30392);
							// When Log.GetLastError returns an exception, its message is appended
							// on a new line.
							var lastException = Log.GetLastError();
							if (lastException != null)
							{
								errorMessage += "\n" + lastException.Message;
							}
							throw new DocumentValidationException(errorMessage);
						}
					}
					catch (Exception ex)
                    {
                        // Any failure in the save step closes the waiting dialog and rethrows. The
                        // outer catch blocks then pick the message by exception type.
                        if (waitingTokenSource != null)
                        {
                            waitingTokenSource.Cancel();
                            waitingTokenSource.Dispose();
                        }

                        throw ex;
                    }
                }
                else if (!funcResponse.Success)
                {
                    // Only CanSaveDocument's errors can be in the response here, since all later
                    // merges happen inside the branch above. An empty error list shows nothing.
                    if (funcResponse.ErrorList.Count == 1)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(33789), Language.Translate(33790) + funcResponse.GetErrorMessage());
                    }
                    else if (funcResponse.ErrorList.Count > 1)
                    {
                        MessageDispatcher.ShowMessageList(Language.Translate(33790), Language.Translate(33789), funcResponse.ErrorList);
                    }
                }

                // In POS mode a new detail line is selected after a save or a failed validation.
                // The catch blocks below do the same for their own cases.
                if (_POSModeActive)
                {
                    SelectNewDetail();
                }
            }
            catch (LicenseMismatchException)
            {
                // A license mismatch shows a warning and, unlike the other handled cases, selects
                // no new detail in POS mode.
                MessageDispatcher.ShowWin8Style(Language.Translate(33791), Language.Translate(33792), MessageButton.OK, MessageImage.Warning, MessageResult.OK);
            }
            catch (OverDueDocumentsException ex)
            {
                // The overdue documents carried by the exception are listed under its message.
                MessageDispatcher.ShowMessageList(ex.Message, Language.Translate(36743), ex.DueDocuments);
                if (_POSModeActive)
                {
                    SelectNewDetail();
                }
            }
            catch (SimplifiedInvoiceLimitExceededException ex)
            {
                // When _nature is null and the user agrees, the document switches to the first
                // sales type with InvoiceType "FT", reapplies that type's defaults and refreshes
                // the payment type and observations. If no such type exists, nothing changes. The
                // save is not retried here.
                if (_nature == null)
                {
                    if (MessageDispatcher.Show(ex.Message + Language.Translate(38700), Language.Translate(38701), MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
                    {
                        var xc = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.DocumentType == (int)EDocumentType.Sales && x.InvoiceType == "FT");
                        if (xc != null)
                        {
                            Type = xc.Id;
                            _presenter.SalesManager.SetDocDefaultToChangeAuto();
                            RaisePropertyChanged(nameof(PaymentTypeId));
                            RaisePropertyChanged(nameof(Observations));
                        }
                    }
                }
                else
                {
                    MessageDispatcher.Show(ex.Message);
                }

                if (_POSModeActive)
                {
                    SelectNewDetail();
                }
            }
            catch (DocumentValidationException ex)
            {
                // This catches both the explicit validation failures above and a false result from
                // SalesManager.Save.
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(42329), ex.Message);
                if (_POSModeActive)
                {
                    SelectNewDetail();
                }
            }
            catch (Exception ex)
            {
                // Any other exception is logged and its message shown, and no POS detail selection
                // follows.
                Log.Write(ex);
                MessageDispatcher.Show(ex.Message);
            }

            // A saved replacement document leaves replacement and covenant edition mode, refreshes
            // HeaderFieldsEnabled and skips the unsaved cleanup.
            if (_saved && _isReplacementDocument)
            {
                _forCovenantEdition = false;
                _isReplacementDocument = false;

                RaisePropertyChanged(nameof(HeaderFieldsEnabled));
                return;
            }

            // Reached without a save only when the try block ran to its end or an exception was
            // caught; returns inside the try never get here.
            if (!_saved)
            {
                if (waitingTokenSource != null)
                {
                    // The empty catch absorbs any exception from cancelling a source that the
                    // inner catch already disposed.
                    try
                    {
                        waitingTokenSource.Cancel();
                        waitingTokenSource.Dispose();
                        waitingTokenSource = null;
                    }
                    catch { }
                }

                // A TPA payment accepted in this call without a saved document may be reversed.
                // The offer is not made when TPAError shows a referenced TPA record.
                if (CompletedWithSuccessTPA && !TPAError)
                {
                    if (_paymentDetailsPresenter?.PaymentDetail?.TPAPaymentDetail != null)
                    {
                        if (!string.IsNullOrEmpty(_paymentDetailsPresenter.PaymentDetail.TPAPaymentDetail.PaymentIdentification))
                        {
                            if (MessageDispatcher.Show(Language.Translate(42297), Language.Translate(42296),
                                    MessageButton.YesNo,
                                    MessageImage.Question,
                                    MessageResult.Yes) == MessageResult.Yes)
                            {
                                // The stored record's Guid is taken before the loop, so the
                                // deletion targets the record saved earlier in this call.
                                var guid = _paymentDetailsPresenter.PaymentDetail.TPAPaymentDetail.Guid;
                                var somethingwentWrong = false;
                                // somethingwentWrong ends the loop once a reversal is confirmed or
                                // the user declines to retry. Each failed reversal asks again and
                                // reopens the terminal dialog on Yes.
                                while (!somethingwentWrong)
                                {
                                    if (PaymentDetailsPresenter.ShowTPAPaymentDetail(_paymentDetailsPresenter.PaymentDetail.TPAPaymentDetail.PaymentIdentification))
                                    {
                                        try
                                        {//delete payment tpa
                                            // A deletion failure is logged with the payment
                                            // detail, but the loop still ends as after a confirmed
                                            // reversal.
                                            new TPAPaymentDetailProvider().Delete(guid);
                                        }
                                        catch (Exception ex)
                                        {
                                            //unknown error, log
                                            LogTPAOperation.Write(_paymentDetailsPresenter.PaymentDetail.TPAPaymentDetail, string.Empty);
                                            Log.Write(ex);
                                        }
                                        somethingwentWrong = true;
                                    }
                                    else
                                    {
                                        if (MessageDispatcher.Show(Language.Translate(42300), Language.Translate(42299),
                                                             MessageButton.YesNo,
                                                             MessageImage.Question,
                                                             MessageResult.Yes) != MessageResult.Yes)
                                        {
                                            // Declining the retry logs the payment detail with a
                                            // translated note and leaves the stored record in
                                            // place.
                                            LogTPAOperation.Write(_paymentDetailsPresenter.PaymentDetail.TPAPaymentDetail, Language.Translate(42301));
                                            somethingwentWrong = true;
                                        }
                                    }
                                }
                                return;
                            }

                            // Declining the first reversal offer logs the payment detail with the
                            // same note, and both the terminal payment and its stored record are
                            // kept.
                            LogTPAOperation.Write(_paymentDetailsPresenter.PaymentDetail.TPAPaymentDetail, Language.Translate(42301));
                        }
                    }
                }
            }
        }
    }
}
