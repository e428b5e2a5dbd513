/*
 * Saves and voids sales documents for SalesDocumentManager, working on the shared _document under
 * the shared _context. SaveNewDocument reserves a document counter (a locked real one or an
 * unlocked fake one), checks the series' ATCUD communication state, then signs the document with a
 * hash chained from the counter's previous hash. After filling points and load or unload
 * addresses, it saves through SalesDocumentProvider. On success the signature data goes back to
 * the counter and the follow-up steps run: startup limit, tax free, contract consumption, list
 * refreshes and loyalty points. On failure the reserved counter is released. Separate public
 * methods save or delete suspended documents, validate deletion, void a document with a loyalty
 * refund, and undo a void.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Threading.Tasks;
using RalnoRa.Loyalty_Processor;

namespace  RalnoRa.Business
{
    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        /// <summary>
        /// The order of steps matters: the counter must be set up before signing, because
        /// SignCertifiedDocument takes the document number and the previous signature hash from it.
        /// Points and addresses are filled before the save so they are persisted with the document.
        /// Returns the provider's save result, and the session date update runs whether the save
        /// succeeded or not.
        /// </summary>
        private bool SaveNewDocument(bool updateSessionDate, DocumentCounterProvider counterProvider)
        {
            SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider(_context);
            XConfigDocumentsTypesBE typeEntity = _document.TypeEntity;
            // Either a fake counter taken without any lock, or a locked and verified reservation;
            // a failed verification throws here, before anything is signed.
            XConfigDocumentsCountersBE counter = SetUpDocumentCounter(counterProvider);
            // Throws before signing when the series is not communicated as active, which leaves
            // the document unnumbered.
            CheckAtcudSeriesCommunication(counter, counterProvider);
            // Assigns the series id, number, checksum, dates and signature from the reserved
            // counter.
            SignCertifiedDocument(counter, typeEntity);
            FillDocumentsPoints();
            FillLoadUnloadAddress();

            // The provider's Save must leave the context's transaction count as it found it. If
            // the count differs, a transaction was left open or closed, so everything is rolled
            // back and the save is reported as a validation error instead of continuing with
            // follow-up work.
            var initialTran = _context.TransactionCount;
            var response = salesDocumentProvider.Save(_document, true);

            if(initialTran != _context.TransactionCount)
            {
                _context.RollbackTransaction();
                Log.Write("#########################");
                Log.Write("Invalid transaction count");
                Log.Write("#########################");
                throw new DocumentValidationException(Language.Translate(40961));
            }

            if (response == true)
            {
                // Keeps a clone of the saved state as the new baseline for later comparisons.
                _originalDocument = _document.Clone(true, false, true);

                // Storing the new hash on the counter is what chains signatures: the next
                // SignCertifiedDocument call passes counter.SignatureHashPT as the previous hash.
                counter.SignatureHashPT = _document.SignatureHashPT;
                counter.SignatureVersionPT = _document.SignatureVersionPT;
                counter.HasTaxIncludedPrices = _document.HasTaxIncludedPrices;

                // LastIncrementDate only moves forward. For example, a counter at day 10 stays at
                // day 10 when a day-8 document is saved, and moves to day 12 for a day-12
                // document.
                if (_document.CreateDate > counter.LastIncrementDate)
                    counter.LastIncrementDate = _document.CreateDate;

                // The counter is persisted only after the document itself saved successfully.
                counterProvider.Save(counter, false);

                CheckStartupLimit();

                if (_taxFreeActive)
                    GenerateTaxFree();

                IssueContractConsumptionDocument();

                // Item lists are refreshed only for stock-moving types (ingoing, outgoing,
                // inventory), and entity lists only when the type moves the checking account.
                if (_document.TypeEntity.StockFlow == (int)StockFlow.ingoing || _document.TypeEntity.StockFlow == (int)StockFlow.outgoing || _document.TypeEntity.StockFlow == (int)StockFlow.inventory)
                    DataOperationsManager.OnRefreshEntityList(typeof(ItemBE));

                if (_document.TypeEntity.CheckingAccountFlow != 0)
                    DataOperationsManager.OnRefreshEntityList(typeof(Entity));

                ProcessLoyaltyLocalPoints();
            }
            else
            {
                // A counter at number 1 with no series id is treated as one created just for this
                // reservation, so it is deleted rather than left behind. Every failure path then
                // unlocks the type and series.
                if (counter.Counter == 1 && string.IsNullOrEmpty(counter.DocumentSeriesId))
                {
                    counterProvider.Delete(counter);
                }
                counterProvider.UnlockCounter(_document.Type, _document.Series);
            }

            // Runs after both branches, so a failed save can still advance the session date.
            UpdateSessionDateIfNeeded(updateSessionDate);

            return response;
        }

        /// <summary>
        /// Details that are all cashier items on a non-"CAS" invoice type take the fake, unlocked
        /// counter. A document with no details always goes through the locking path. Otherwise the
        /// counter is locked in the database, reserved and verified. A failed verification deletes
        /// a first-number counter that has no series id, then throws LicenseMismatchException; the
        /// lock is not released in this method.
        /// </summary>
        private XConfigDocumentsCountersBE SetUpDocumentCounter(DocumentCounterProvider counterProvider)
        {

            if (_document.Details.Count > 0)
            {
                // Verificar se os itens são todos do tipo CashierItem e o tipo de fatura não é ‘CAS’
                if (_document.Details.All(d => d.Item.ItemType.IsCashierItem()) && _document.InvoiceType != "CAS")
                {
                    // No database lock is taken on this path.
                    return SetUpFakeDocumentCounter(counterProvider);
                }
            }

            //Verifica se o documento é válido, e faz lock do contador em base de dados
            counterProvider.VerifyAndLockCounter(_document.Type, _document.Series);
            // The reservation depends on whether prices include tax.
            var counterReservation = counterProvider.GetDocumentCounter(_document, _document.HasTaxIncludedPrices);

            if (!counterProvider.VerifyLockedIncrementedCounter(counterReservation))
            {
                if (counterReservation.Counter == 1 && string.IsNullOrEmpty(counterReservation.DocumentSeriesId))
                {
                    counterProvider.Delete(counterReservation);
                }
                throw new LicenseMismatchException("CheckSum failed.");
            }

            return counterReservation;
        }

        /// <summary>
        /// Reads the stored counter for the type and series, or starts a new instance when none
        /// exists, and initialises it with the document's type, series and creation date. No lock
        /// is taken, yet SaveNewDocument later saves or unlocks it the same way as a real
        /// reservation.
        /// </summary>
        private XConfigDocumentsCountersBE SetUpFakeDocumentCounter(DocumentCounterProvider counterProvider)
        {
            XConfigDocumentsCountersBE documentCounter = counterProvider.Get(_document.Type, _document.Series) ?? new XConfigDocumentsCountersBE();
            documentCounter.SetUpDocumentCounter(_document.Type, _document.Series, _document.CreateDate);
            return documentCounter;
        }

        /// <summary>
        /// Only runs when a contract manager is attached. For credit notes ("NC") it also
        /// inactivates the contract record of each origin document. Only the first reference of
        /// each contract detail is used. A null reference list makes the comparison null, so that
        /// detail is skipped, and references with an empty origin guid are ignored.
        /// </summary>
        private void IssueContractConsumptionDocument()
        {
            if (_itemContractManager != null)
            {
                _itemContractManager.IssueConsumptionDocument();

                if (_document.TypeEntity.InvoiceType == "NC")
                {
                    SalesDocumentProvider provider = new SalesDocumentProvider(_context);
                    IEnumerable<DocumentReferenceBE> enumerable = from x in CurrentDocument.Details
                                                                  where x.Item.ItemType == (int)ItemType.Contract && x.DetailReferences?.Count >= 1 && x.DetailReferences[0].OriginDocumentGuid != Guid.Empty
                                                                  select x.DetailReferences[0];
                    foreach (DocumentReferenceBE current in enumerable)
                    {
                        // Each origin document is loaded separately, once per matching detail.
                        var originDocument = provider.Get<SalesDocument>(current.OriginDocumentGuid);
                        _itemContractManager.InactiveItemContractRecord(originDocument);
                    }
                }
            }
        }

        /// <summary>
        /// Switches to consultation mode on the StartShop program line when a fiscal sale pushes
        /// net sales over the startup limit. It runs after the save, so the document that crosses
        /// the limit is still stored.
        /// </summary>
        private void CheckStartupLimit()
        {
            if (SolroMex.XDProgramLine == RalnoRa.License.XDProgLine.StartShop &&
                _document.TypeEntity.IsFiscalSaleDocument(false) &&
                SolroMex.IsStartupSalesAboveLimit(_document.TotalNetAmount))
                GlobalVars.ActivateConsultationMode(false);
        }

        /// <summary>
        /// Skipped unless the loyalty system is active and the entity validates as a subscriber.
        /// Invoices insert a loyalty movement within _context; credit notes with references send
        /// refunds; other types do nothing.
        /// </summary>
        private void ProcessLoyaltyLocalPoints()
        {
            if (!GlobalVars.IsLoyaltySystemActive || !LoyaltyProcessor.Current.ValidateSubscriber(CurrentDocument.Entity))
                return;

            if (_document.TypeEntity.IsInvoice())
            {
                DocumentHeaderBE documentHeader = new DocumentHeaderBE();
                List<DocumentBodyBE> details = new List<DocumentBodyBE>();
                PrepareLoyaltyMovement(documentHeader, details);
                LoyaltyProcessor.Current.InsertMovement(_context, _document.Entity, documentHeader, details);

                // Positive points are posted as a manual campaign add in a background task that
                // nobody awaits. SaveNewDocument returns before it finishes, and its exceptions
                // are only logged.
                if (_document.Points > 0 && LoyaltyProcessor.Current.IntegrateLocalPoints)
                {
                    var task = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // Fractions are dropped, not rounded: 12.9 points posts 12.
                            var value = Convert.ToInt32(Math.Truncate(_document.Points));
                            LoyaltyProcessor.Current.SetPointsManually(_document.Entity, value, LoyaltyPointMovementType.Add, LoyaltyManualPointMovementReason.Campaign, _document.DocumentIdentifier);
                        }
                        catch (Exception e)
                        {
                            Log.Write(e);
                        }
                    });
                }
            }
            else if (_document.InvoiceType.Equals("NC"))
            {
                // References are grouped by origin document. Each origin found gets its details
                // replaced by only the referenced lines, with the quantity set to the refunded
                // quantity. Origin lines that are not referenced, or not found, are dropped.
                if (_document.DocumentReferences?.Count > 0)
                {
                    #region Refund services
                    SalesDocumentProvider documentProvider = new SalesDocumentProvider(_context);
                    var salesReferencesGrouped = _document.DocumentReferences.GroupBy(x => x.OriginDocumentGuid).ToList();
                    List<LoyaltyProcessorReturnObject> refundDocuments = new List<LoyaltyProcessorReturnObject>();
                    // The counter is incremented before use, so suffixes start at 2. For document
                    // X referencing origins A and B, the refund ids are "X_2" and "X_3". An origin
                    // that is not found does not advance the counter.
                    int counter = 1;

                    foreach (var references in salesReferencesGrouped)
                    {
                        var originDocument = documentProvider.Get<SalesDocument>(references.Key);

                        if (originDocument != null)
                        {
                            ObservableCollection<SalesDocumentDetail> newDetails = new ObservableCollection<SalesDocumentDetail>();

                            foreach (var dr in references)
                            {
                                SalesDocumentDetail foundDetail = originDocument.Details.FirstOrDefault(x => x.Guid == dr.OriginBodyGuid);
                                if (foundDetail != null)
                                {
                                    foundDetail.Quantity = dr.Quantity;
                                    newDetails.Add(foundDetail);
                                }
                            }

                            originDocument.Details.Clear();
                            originDocument.Details = newDetails;

                            counter++;
                            refundDocuments.Add(new LoyaltyProcessorReturnObject(originDocument, null, false, _document.DocumentIdentifier + "_" + counter.ToString()));
                        }
                    }

                    if (refundDocuments.Count > 0)
                    {
                        LoyaltyProcessor.Current.RefundDocument(refundDocuments);
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Sets the series id and number from the counter, plus an SHA1 checksum over type, number,
        /// series and ClientVat. CreateDate keeps its day but takes the current time of day: a date
        /// at midnight saved at 14:32:07 becomes that day at 14:32:07. OsDate is now, truncated to
        /// the second. The amount passed to the signature is converted to base currency, and the
        /// counter's stored hash chains it to the previous document.
        /// </summary>
        private void SignCertifiedDocument(XConfigDocumentsCountersBE counter, XConfigDocumentsTypesBE doctype)
        {
            _document.DocumentSeriesId = counter.DocumentSeriesId;
            _document.Number = counter.Counter;
            string docString = _document.Type.ToString() + _document.Number.ToString() + _document.Series.ToString() + SolroMex.ClientVat;
            _document.CheckSum = Hash.GetHash(docString, Hash.HashType.SHA1, System.Text.Encoding.UTF8);
            _document.ClientVat = SolroMex.ClientVat;
            _document.CreateDate = new DateTime(_document.CreateDate.Year, _document.CreateDate.Month, _document.CreateDate.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            _document.OsDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            string invoiceType = doctype.KeyId;
            string series = _document.Series.ToString();

            // When ClientCountryCode is 244, the signature uses the type's InvoiceType and
            // prefixes the series with the type's KeyId. Otherwise it uses KeyId and the bare
            // series.
            if (SolroMex.ClientCountryCode == 244)
            {
                invoiceType = doctype.InvoiceType;
                series = doctype.KeyId + _document.Series.ToString();
            }

            _document.SignatureHashPT = XDCrypt.GetInstance().GetSignatureHash(_document.CreateDate, _document.OsDate, _document.Number, _document.Currency.FromTargetToBaseCurrency(_document.TotalAmount), counter.SignatureHashPT, invoiceType, series, 0.52931m);
            // Version and stamp are derived only after the hash exists, so these two lines must
            // stay after it.
            _document.SignatureVersionPT = XDCrypt.GetInstance().GetKeyVersion();
            _document.SignatureStampPT = XDCrypt.GetInstance().GetSignatureStamp(_document.SignatureHashPT);
        }

        /// <summary>
        /// Verifica se a série está comunicada à aT e se está 'Ativa'.
        /// </summary>
        private void CheckAtcudSeriesCommunication(XConfigDocumentsCountersBE counter, DocumentCounterProvider counterProvider)
        {
            // Applies only when ATCUD validation is needed, the type is an ATCUD document and the
            // series' SourceBilling is not Z.
            if (Utils.Utils.NeedATCUDValidation() &&
                _document.TypeEntity.IsATCUDDocument() && _document.SeriesEntity.SourceBilling != (int)SourceBilling.Z)
            {
                if (counter.ATSeriesState != SeriesCommunicationState.Active || string.IsNullOrEmpty(counter.DocumentSeriesId))
                {
                    // Documents dated before Constant.ATCUD_DATE pass even with an inactive or
                    // uncoded series.
                    if (_document.CreateDate >= Constant.ATCUD_DATE)
                    {
                        // The same cleanup as a failed save: a first-number counter with no series
                        // id is deleted before throwing.
                        if (counter.Counter == 1 && string.IsNullOrEmpty(counter.DocumentSeriesId))
                        {
                            counterProvider.Delete(counter);
                        }
                        throw new DocumentValidationException("Para criar documentos, a série que está a usar tem de estar comunicada à AT, como ativa e código de validação atribuido.");
                    }
                }
            }
        }

        private void FillDocumentsPoints()
        {
            // Points are computed only for fiscal sales that move the cashier and belong to a real
            // entity, meaning an EntityId that is not blank and not "0". Otherwise Points is left
            // as it was.
            if (_document.TypeEntity.IsFiscalSaleDocument(true) &&
                _document.TypeEntity.CashierFlow != 0 &&
                !String.IsNullOrWhiteSpace(_document.EntityId) &&
                _document.EntityId != "0")
            {
                int flow = 1;

                // A CashierFlow of 2 reverses the sign, so 40 points becomes -40; any other
                // non-zero flow keeps the sign.
                if (_document.TypeEntity.CashierFlow == 2)
                    flow = -1;

                _document.Points = _pointsManager.GetPoints(_document) * flow;
            }
        }

        private void FillLoadUnloadAddress()
        {
            // Apenas devemos mapear o endereço caso seja um documento novo, uma vez que documentos já existentes devem
            // sempre visionar os endereços alocados dos mesmos 
            if (_document.IsNew)
            {
                // Se o documento usar endereço de descarga, então devemos preencher o mesmo caso as partes a preencher estejam vazias
                // ou caso não tenha sido ainda colocado um endereço alocado ao mesmo.
                if (_document.TypeEntity.HasUnloadPlace())
                {
                    FillUnloadPlaceAddres();

                    // The load place is filled only when SwapLoadAndUnloadAddress is set, and
                    // always after the unload place.
                    if (SwapLoadAndUnloadAddress)
                    {
                        FillLoadPlaceAddress();
                    }
                }
            }
        }

        /// <summary>
        /// Starts from a clone of the document address and overrides each field that LoadPlace
        /// fills in. A null LoadPlace copies the document address whole.
        /// </summary>
        private void FillLoadPlaceAddress()
        {
            bool allValuesEmpty = false;
            Address loadingAddress = _document.Address.Clone();

            if (_document.LoadPlace == null)
            {
                allValuesEmpty = true;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(_document.LoadPlace.Line1))
                {
                    allValuesEmpty = true;
                }
                else if (string.IsNullOrEmpty(_document.LoadPlace.StateOrProvince))
                {
                    allValuesEmpty = true;
                }
                else if (!string.IsNullOrEmpty(_document.LoadPlace.PostalCode))
                {
                    allValuesEmpty = true;
                }

                #region Fill values

                // Cada variável é entidade separadamente no documento, uma vez que pode acontecer do utilizador ter sido 
                // apenas preenchido o campo "Linha 1", o que terá origem que o goose assuma este caso como se todos os campos
                // estivessem vazios, o que irá fazer com que sejam sobrepostos os dados. Em baixo está previnido
                // que este erro não volte a acontecer.
                if (!string.IsNullOrWhiteSpace(_document.LoadPlace.Line1))
                {
                    allValuesEmpty = true;
                    loadingAddress.Line1 = _document.LoadPlace.Line1;
                }

                if (!string.IsNullOrEmpty(_document.LoadPlace.StateOrProvince))
                {
                    allValuesEmpty = true;
                    loadingAddress.StateOrProvince = _document.LoadPlace.StateOrProvince;
                }

                if (!string.IsNullOrEmpty(_document.LoadPlace.PostalCode))
                {
                    allValuesEmpty = true;
                    loadingAddress.PostalCode = _document.LoadPlace.PostalCode;
                }

                if (!string.IsNullOrEmpty(_document.LoadPlace.Country))
                {
                    allValuesEmpty = true;
                    loadingAddress.Country = _document.LoadPlace.Country;
                }

                if (!string.IsNullOrEmpty(_document.LoadPlace.City))
                {
                    allValuesEmpty = true;
                    loadingAddress.City = _document.LoadPlace.City;
                }

                #endregion

            }

            // Every path above sets this flag: a null LoadPlace, a blank Line1 in the first chain,
            // or a non-blank Line1 in the fill block. SetLoadPlace is therefore reached on each
            // call.
            if (allValuesEmpty)
            {
                SetLoadPlace(loadingAddress);
            }
        }

        /// <summary>
        /// Merges UnloadPlace over a clone of the document address, field by field, using
        /// null-conditional access, so a null UnloadPlace yields the document address. Line1
        /// ignores whitespace-only text, while the other fields are checked only for empty, so a
        /// state of spaces still overrides. SetUnloadPlace is called every time.
        /// </summary>
        private void FillUnloadPlaceAddres()
        {
            Address unloadingAddress = _document.Address.Clone();

            if (!string.IsNullOrWhiteSpace(_document.UnloadPlace?.Line1))
            {
                unloadingAddress.Line1 = _document.UnloadPlace.Line1;
            }

            if (!string.IsNullOrEmpty(_document.UnloadPlace?.StateOrProvince))
            {
                unloadingAddress.StateOrProvince = _document.UnloadPlace.StateOrProvince;
            }

            if (!string.IsNullOrEmpty(_document.UnloadPlace?.PostalCode))
            {
                unloadingAddress.PostalCode = _document.UnloadPlace.PostalCode;
            }

            if (!string.IsNullOrEmpty(_document.UnloadPlace?.Country))
            {
                unloadingAddress.Country = _document.UnloadPlace.Country;
            }
            if (!string.IsNullOrEmpty(_document.UnloadPlace?.City))
            {
                unloadingAddress.City = _document.UnloadPlace?.City;
            }

            SetUnloadPlace(unloadingAddress);
        }

        private void UpdateSessionDateIfNeeded(bool updateSessionDate)
        {
            // Writes only when asked, for fiscal sales, and when the stored session day is before
            // today. A second save on the same day causes no config write.
            if (updateSessionDate && _document.TypeEntity.IsFiscalSaleDocument(true) &&
                GlobalVars.GlobalXConfigBE.SessionDate.Date < DateTime.Now.Date)
            {
                GlobalVars.GlobalXConfigBE.SessionDate = DateTime.Now;
                GlobalVars.GlobalXConfigBE.OsDate = DateTime.Now;
                DataOperationsManager.Save(new XConfigProvider(_context), GlobalVars.GlobalXConfigBE, false);
            }
        }

        /// <summary> Faz todas as verificações de data de criação, caso o documento a guardar seja uma fatura em série </summary>
        /// <param name="counter"> Contador do documento. Se a verificação for válida, o contador passa a ser incrementado com a data do documento.</param>
        /// <param name="counterProvider"> Provider de Contadores de documento. </param>
        /// <param name="documentProvider"> Provider de Documentos de Venda.</param>
        /// <param name="counterIsLocked"> Verificação se o contador está já lockado e à espera que a transação se termine.</param>
        private bool CheckSequencialCreationDates(ref XConfigDocumentsCountersBE counter, DocumentCounterProvider counterProvider,
            SalesDocumentProvider documentProvider, out bool counterIsLocked)
        {
            // Applies only to unsigned sales documents. The counter is locked before the
            // neighbouring dates are read, so concurrent saves cannot change them mid-check. With
            // the flag unset, a creation day outside the last and next existing dates throws. The
            // counter is then reloaded through ref. When the document holds the counter's current
            // number, its last increment date is set to the document date and the method returns
            // true; otherwise, including for a missing counter, it returns false.
            counterIsLocked = false;

            // Averiguar se o documento é do tipo externo e interno
            if (!_document.TypeEntity.IsSignedDocument() && _document.TypeEntity.DocumentType == (int)EDocumentType.Sales)
            {
                bool verifyConditional = !FlagSettingsManager.HasFlag(AdvancedFlags.AllowNonSequenceDatesInInternalSaleDocuments);

                // Fechar contador para ter valores corretos e não ocorrer sobreposições
                counterProvider.VerifyAndLockCounter(_document.Type, _document.Series);
                counterIsLocked = true;

                // Se flag não estiver ativa, procurar as datas do novo documento
                if (verifyConditional)
                {
                    documentProvider.GetLastAndNextCreateDates(_document, out DateTime lastDateTime, out DateTime nextDateTime);

                    if (_document.CreateDate.Date < lastDateTime || _document.CreateDate.Date > nextDateTime)
                    {
                        throw new DocumentValidationException(Language.Translate(4119) + "\n" + Language.Translate(4120));
                    }
                }

                counter = counterProvider.Get(_document.Type, _document.Series);

                // Incrementar a última data do contador caso o número com que se irá guardar o documento seja o mesmo que o contador.
                // Pessoa pode não querer terminar a edição do mesmo para não haver modificação na numeração...
                if (counter != null && counter.Counter == _document.Number)
                {
                    counter.LastIncrementDate = _document.CreateDate;
                    return true;
                }
            }

            return false;
        }

        private void ProcessAssociatedVoucher()
        {
            // For "VCH" documents the voucher value is the document total. For credit notes it is
            // the Total of the first payment line with mechanism CO, and a credit note without one
            // issues nothing. New documents, or those with no issued voucher yet, get a fresh
            // voucher using the type's deductible-after and expiration days. Others reload the
            // existing voucher by document guid.
            var provider = new VoucherProvider(_context);
            if (_document.InvoiceType.Equals("VCH"))
            {
                if (_document.IsNew || !_document.HasIssuedVoucher)
                {
                    InitVoucher(_document.TotalAmount,
                                _document.TypeEntity.VoucherDeductibleAfter,
                                _document.TypeEntity.VoucherExpirationDays);
                }
                else
                {
                    _document.IssuedVoucher = provider.GetForDocument(_document.Guid);
                }
            }
            else if (_document.InvoiceType.Equals("NC"))
            {
                var paymentDetails = _document.PaymentDetails.FirstOrDefault(x =>
                    x.PaymentMechanism.Equals(PaymentMechanism.CO.ToString()));

                if (paymentDetails != null)
                {
                    if (_document.IsNew || !_document.HasIssuedVoucher)
                    {
                        InitVoucher(paymentDetails.Total,
                            _document.TypeEntity.VoucherDeductibleAfter,
                            _document.TypeEntity.VoucherExpirationDays);
                    }
                    else
                    {
                        _document.IssuedVoucher = provider.GetForDocument(_document.Guid);
                    }
                }
            }
        }

        /// <summary>
        /// Verify that a Contract Consumption was issued for all item contract records used on the document.
        /// </summary>
        /// <param name="result">Operation result</param>
        /// <returns>True if contract records operation was successful, false otherwise.</returns>
        private bool ContractConsumptionWasIssuedForAllDetails(out bool result)
        {
            // Two outcomes: the return value says whether the contract branch ran, and result says
            // whether it succeeded. When the branch is not taken, the method returns false and
            // result stays true.
            result = true;

            // If SaveOriginDocument is false it means contract consumption documents were issued for all item contract records.
            if (_itemContractManager != null && !_itemContractManager.SaveOriginDocument && 
                _document.TypeEntity.KeyId != GlobalVars.GlobalXConfigBE.OtherConfigurations.ItemContractDocumentType)
            {
                var contractRecordDocumentResult = _itemContractManager.IssueConsumptionDocument();

                // On success, printing is disabled, references are cleared and the user is told
                // which consumption document was issued. On failure, the contract changes are
                // undone and result becomes false.
                if (contractRecordDocumentResult.Success)
                {
                    _allowPrintDocument = false;

                    _document.DocumentReferences?.Clear();

                    var message = Language.Translate(40958);
                    // Se por algum motivo a ResponseData estiver nula (bug por exemplo), a mensagem não deverá mostrar o valor da resposta
                    // para não crashar
                    if (contractRecordDocumentResult.ResponseData != null)
                    {
                        message += Language.Translate(45765, contractRecordDocumentResult.ResponseData.TypeEntity.Description, contractRecordDocumentResult.ResponseData.ToString());
                    }

                    MessageDispatcher.Show(
                        message,
                        Language.Translate(40028),
                        MessageButton.OK, MessageImage.Information, MessageResult.OK);
                }
                else
                {
                    MessageDispatcher.Show(Language.Translate(40959), Language.Translate(40028), MessageButton.OK, MessageImage.Information, MessageResult.OK);

                    _itemContractManager.UndoItemContractChanges(this);

                    result = false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Eliminação de documentos suspensos
        /// </summary>
        /// <returns></returns>
        public bool DeleteSuspended()
        {
            // Only new, suspended documents are deleted, inside their own transaction. On error it
            // rolls back, logs and rethrows; otherwise it returns false without touching anything.
            if (_document.IsNew && _document.IsSuspended)
            {
                var documentProvider = new SalesDocumentProvider(_context);
                try
                {
                    _context.StartTransaction();
                    documentProvider.DeleteSuspendedTransaction(_document.Guid);
                    _context.CommitTransaction();
                    return true;
                }
                catch (Exception e)
                {
                    _context.RollbackTransaction();
                    Log.Write(e);
                    throw e;
                }

            }
            return false;
        }

        /// <summary>
        /// Gravação de documentos suspensos
        /// </summary>
        /// <returns></returns>
        public bool SaveSuspended()
        {
            try
            {
                var counter = new XConfigDocumentsCountersBE();
                var counterProvider = new DocumentCounterProvider(_context);

                // DueValue takes PaidAmount only when the document is new or has no receipts, its
                // payment mode adds days or its payment type sends to the checking account, and
                // the entity key is not "0".
                if (_document.IsNew || !_document.HasReceipts)
                {
                    if (_document.PaymentMode.IncrementDays > 0 || _document.PaymentType.SendToCheckingAccount)
                        if (!_document.Entity.KeyId.Equals("0"))
                            _document.DueValue = _document.PaidAmount;
                }

                if (!_document.IsSuspended)
                {
                    /* Se o documento não for suspenso, o SaveSuspended é chamado a seguir ao save da invoice
                       Daí o counter já estar incrementado, e dar erro no cálculo da assinatura */
                    var provider = new SalesDocumentProvider(_context);
                    var typeEntity = _document.TypeEntity;

                    _document.CreateDate = new DateTime(_document.CreateDate.Year, _document.CreateDate.Month, _document.CreateDate.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    _document.OsDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    // The signature is chained from a newly constructed counter, not the stored
                    // one, and uses KeyId and the bare series whatever the country code. The
                    // result is saved as a new suspended record.
                    _document.SignatureHashPT = XDCrypt.GetInstance()
                                .GetSignatureHash(
                                        _document.CreateDate,
                                        _document.OsDate,
                                        _document.Number,
                                         _document.Currency.FromTargetToBaseCurrency(_document.TotalAmount),
                                        counter.SignatureHashPT,
                                        typeEntity.KeyId, _document.Series.ToString(),
                                        0.52931m);

                    _document.SignatureVersionPT = XDCrypt.GetInstance().GetKeyVersion();
                    _document.SignatureStampPT = XDCrypt.GetInstance().GetSignatureStamp(_document.SignatureHashPT);
                    return provider.SaveSuspended(_document, true);
                }
                else
                {
                    var provider = new SalesDocumentProvider(_context);
                    // A suspended document that already exists as a real transaction is refused.
                    // Otherwise the record is inserted or updated depending on whether a suspended
                    // copy exists.
                    if (provider.TransactionExists(_document.Guid))
                        throw new DocumentValidationException(Language.Translate(46686));
                    bool isNew = !provider.SuspendedTransactionExists(_document.Guid);
                    return provider.SaveSuspended(_document, isNew);
                }

            }
            catch (Exception e)
            {
                Log.Write(e);
                // Rethrows with the original stack after logging.
                throw;
            }
        }

        /// <summary>
        /// Validação da eliminação de Documentos de Venda
        /// </summary>
        public FunctionResponse ValidateDeletion(bool finalCheck)
        {
            // The result starts as success. The else-if chain appends at most one error: the first
            // blocking reason in order. finalCheck also enables the receipt check and the check
            // for new documents without suspension, temp tickets or mobile item references.
            FunctionResponse result = new FunctionResponse(true);

            //checks especificos para cada tipo de documento
            if (_docHasDistributeCosts)
            {
                result.AppendError("Este documento foi objecto de distribuição de custos");
            }
            else if (CurrentDocument.SeriesEntity == null)
            {
                result.AppendError(Language.Translate(44948));
            }
            else if (CurrentDocument.SeriesEntity?.SourceBilling == (int)SourceBilling.I)
            {
                result.AppendError(Language.Translate(45733));
            }
            else if (finalCheck && new ReceiptDocumentProvider(_context).ReceiptContainsDocument(CurrentDocument.Type, CurrentDocument.Series, CurrentDocument.Number))
            {
                result.AppendError(Language.Translate(33874));
            }
            else if (CurrentDocument.Deleted)
            {
                result.AppendError(Language.Translate(33875));
            }
            else if (finalCheck && CurrentDocument.IsNew && !CurrentDocument.IsSuspended && !CurrentDocument.HasTempTickets() && !CurrentDocument.HasReferenceType(DocumentRelationType.MobileItemReference))
            {
                result.AppendError(Language.Translate(33876));
            }
            else if (_docHasDestinations)
            {
                result.AppendError(Language.Translate(33877));
            }
            else if (SolroMex.ClientCountryCode == 351 && _document.TypeEntity.IsShipmentDocument() && _document.LoadPlaceDate <= DateTime.Now && !string.IsNullOrEmpty(_document.ATDocCodeId))
            {
                result.AppendError(Language.Translate(33878));
            }
            else if (_document.SeriesEntity?.SourceBilling == 5 && !_document.IsSuspended && !SystemSettings.CurrentUser.IsAdmin)
            {
                result.AppendError(Language.Translate(41679));
            }
            else if (_document.TypeEntity.IsSignedDocument() &&
                FlagSettingsManager.HasFlag(AdvancedFlags.BlockSalesAfterSaftSubmission) &&
                _document.TypeEntity.DocumentType == (int)EDocumentType.Sales)
            {
                // Block document voiding if flag is activated and document type is signed internal sale document.
                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.LastSaftSubmissionDate.Date >= CurrentDocument.CreateDate.Date)
                {
                    result.AppendError("Está tentar anular um documento cuja data de emissão é inferior à data de submissão do último SAFT. Não é permitido anular este documento.");
                }
            }

            return result;
        }

        /// <summary>
        /// Eliminação lógica de documentos de venda
        /// </summary>
        public bool Void()
        {
            try
            {
                // Contract records are deleted first; when that fails, nothing is voided.
                if (!DeleteItemContractRecord())
                    return false;

                if (CurrentDocument != null && !_document.IsNew)
                {
                    SalesDocumentProvider provider = new SalesDocumentProvider(_context);
                    DocumentReferenceProvider docRefProvider = new DocumentReferenceProvider(_context);

                    // For an anonymous entity (key empty or "0") that holds a loyalty identifier
                    // in ExtraInfo, the entity is marked as a subscriber with that identifier as
                    // its phone. This must happen before the eligibility check below so
                    // ValidateSubscriber can accept it.
                    if (string.IsNullOrEmpty(_document?.Entity.KeyId) || _document?.Entity.KeyId == "0")
                    {
                        if (!string.IsNullOrEmpty(_document?.ExtraInfo.LoyaltyCustomerIdentifier))
                        {
                            _document.Entity.QeroSubscriber = true;
                            _document.Entity.QeroSubscriptionDate = DateTime.MinValue;
                            _document.Entity.MobilePhone1 = _document.ExtraInfo.LoyaltyCustomerIdentifier;
                        }
                    }

                    // Eligibility and the points origin references are both read before
                    // provider.Void runs.
                    bool validateLoyaltyRefund = GlobalVars.IsLoyaltySystemActive && LoyaltyProcessor.Current.ValidateSubscriber(_document.Entity) && _document.TypeEntity.IsInvoice();
                    List<DocumentReferenceBE> refundPoints = docRefProvider.GetAllForDocument(CurrentDocument.Guid, DocumentRelationType.LoyaltyPointsOrigin);

                    //Assinatura é processada no DocumentVoid//
                    bool response = provider.Void(_document);

                    if (response)
                    {
                        if (validateLoyaltyRefund)
                        {
                            //Refund service
                            LoyaltyProcessor.Current.RefundDocument(new List<LoyaltyProcessorReturnObject>() { new LoyaltyProcessorReturnObject(_document, refundPoints, true, "") });
                        }

                        // Deleted is set in memory only after the provider reports success.
                        _document.Deleted = true;

                        return true;
                    }

                    return false;
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                // Every exception is logged and turned into false, so callers see a failure the
                // same way as a refused void.
                Log.Write(e);
                return false;
            }
        }

        /// <summary> Método que desfaz a anulação de um documento. Para ser usado apenas em documentos de tipo interno não assinado. </summary>
        /// <returns>Resposta com sucesso caso tenha sido desfeito, ou com o erro caso contrário</returns>
        public FunctionResponse UndoVoid()
        {
            // The document must already be marked deleted, otherwise an error is returned.
            // Otherwise the flag is cleared and stock is updated through
            // UpdateDetailsStock(false). No document type is checked here, so the restriction in
            // the summary rests on callers.
            var response = new FunctionResponse(true);

            if (!CurrentDocument.Deleted)
            {
                response.AppendError("O documento não está anulado.");
                return response;
            }

            CurrentDocument.Deleted = false;

            UpdateDetailsStock(false);

            return response;
        }
    }
}
