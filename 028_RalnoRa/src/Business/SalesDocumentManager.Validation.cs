/*
 * Validates the current sales document before it is finalized or suspended. The checks run in one
 * fixed sequence: user permission, batches and serial numbers, payment type, line totals and
 * stock, series and document-type settings, Portuguese or Spanish fiscal rules, the customer
 * entity and its credit, and online/offline series matching. Most failures throw an Exception with
 * a translated message. A few confirmation prompts make the method return false instead, and true
 * means the document may go on. Along the way the document is also changed: a blank trailing line
 * is dropped, a default entity, VAT number and emission reason may be filled in, and automatic
 * promotions can add free-quantity lines before totals are recalculated.
 */
namespace RalnoRa.Business
{
    using AccountingSoftware;
    using static RalnoRa.Entities.CommonStructures;
    using Data;
    using Entities;
    using Framework;
    using License;
    using Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using static RalnoRa.Utils.Localization;
    using System.Windows.Forms;
    using CoreServices.XDMessages;
    using Data.Providers;

    public partial class SalesDocumentManager : DocumentManager, IDisposable
    {
        /// <summary>
        /// Runs every check and returns false only when the user declines a prompt or a
        /// credit/overdue handler refuses. When suspending is true, the per-line stock check, the
        /// startup-sales prompt and both credit blocks are skipped. When validateProgram is false,
        /// the free-version and certification-number checks are skipped. checkNullPrice controls
        /// the zero-price handling. canNotify is passed to the credit handlers. conversion forces
        /// batch and serial-number handling whatever the type's request setting.
        /// </summary>
        public bool Validate(bool suspending, bool validateProgram, bool checkNullPrice = true, bool canNotify = true, bool conversion = false, bool onlyEmptyBatchesHandle = false, bool onlyEmptySerialNumbersHandle = false)
        {
            // The permission is checked against New or Edit, chosen by whether the document has
            // been saved before, so the same type can allow creating but not editing.
            var action = _document.IsNew ? DocAction.New : DocAction.Edit;
            if (!SystemSettings.CurrentUser.CheckActionPermission(_document.TypeEntity, action))
            {
                throw new Exception(Language.Translate(39165));
            }

            if (SolroMex.IsModuleActive(LicenseModules.Batches))
            {
                // Batches are handled only for types that request them normally, or always during
                // a conversion. The handler gets a fresh list that holds the same detail objects.
                if (CurrentDocument.TypeEntity.BatchesRequest == EBatchRequestType.Normal || conversion)
                {
                    var response = HandleBatch(new List<DocumentDetail>(CurrentDocument.Details), false, onlyEmptyBatchesHandle);
                    if (!response.Success)
                    {
                        // The handler's errors are shown only when it listed some, but the
                        // exception is thrown either way, so a failed response always stops
                        // validation.
                        if (response.ErrorList.Count > 0)
                            response.ShowErrorMessage();
                        throw new Exception("Necessário preencher as informações do/s Lote/s");
                    }
                }
            }

            if (SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.SerialNumber))
            {
                // Serial numbers follow the same rule as batches: a Normal request type or a
                // conversion. The only difference is the extra false argument passed to the
                // handler.
                if (CurrentDocument.TypeEntity.SerialNumbersRequest == EBatchRequestType.Normal || conversion)
                {
                    var response = HandleSerialNumber(new List<DocumentDetail>(CurrentDocument.Details), false, false, onlyEmptySerialNumbersHandle);
                    if (!response.Success)
                    {
                        if (response.ErrorList.Count > 0)
                            response.ShowErrorMessage();
                        throw new Exception("Necessário preencher as informações dos número/s de série");
                    }
                }
            }

            // Series with this billing source are refused outright, before any other series or
            // type check below.
            if (_document.SeriesEntity.SourceBilling == 4)
                throw new Exception(Language.Translate(38870));

            if (DocType == EDocumentType.Sales && (int)SolroMex.XDProgramLine == 999999999 && SolroMex.XDActualProgramLine == XDProgLine.FreeVersion && validateProgram)
                throw new Exception(Language.Translate(34140));

            // An inactive payment type is allowed only after the user confirms. Answering No
            // returns false without an exception, so the caller sees a plain refusal.
            if (_document.PaymentType.Inactive)
            {
                if (MessageDispatcher.Show(Language.Translate(39227), Language.Translate(32275), MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                    return false;
            }

            // Sending the payment to the checking account is refused for FR types and for types
            // with MoveSetting 2. Both cases raise the same message.
            if (_document.PaymentType.SendToCheckingAccount && _document.TypeEntity.InvoiceType.Equals("FR"))
                throw new Exception(Language.Translate(34141));

            if (_document.PaymentType.SendToCheckingAccount && _document.TypeEntity.MoveSetting == 2)
                throw new Exception(Language.Translate(34141));

            //Não pode passar nenhum documento de venda na caixa sem forma de pagamento definida
            if (_document.TypeEntity.CashierFlow != 0 && _document.TypeEntity.MoveSetting == 1)
                if (_document.PaymentType.Id == 0 || !_document.PaymentType.SendToCheckingAccount)
                    throw new Exception(Language.Translate(39851));

            // A negative net total is rejected before the lines are examined.
            if (_document.TotalNetAmount < 0)
                throw new Exception(Language.Translate(37876));

            // Only the last line is checked and removed once. For keys "A", "", "", the result is
            // "A", "", and the remaining blank line then passes the item-key check in the loop,
            // which skips blank keys.
            if (_document.Details.Count > 0)
                if (string.IsNullOrEmpty(_document.Details[(int)_document.Details.Count - 1].ItemKeyId))
                    _document.Details.RemoveAt(_document.Details.Count - 1);

            // NR documents are the only invoice type allowed to end with no lines at this point.
            if (_document.Details.Count == 0 && _document.InvoiceType != "NR")
                throw new Exception(Language.Translate(33788));

            // Accumulators for recomputing the header totals from the lines, and a count of lines
            // that are neither samples nor series items.
            int LinesCount = 0;
            var NetAmount = 0M;
            var TaxAmount = 0M;
            var Amount = 0M;
            // Collects every line that fails the stock check, so all failing lines are reported in
            // one exception after the loop instead of stopping at the first.
            var entityNotSubscribedItems = new List<string>();

            if (_document.TypeEntity.MandatoryExtraReference && string.IsNullOrWhiteSpace(_document.ExtraDocReference))
                throw new Exception(Language.Translate(39420));

            // Sales documents need both a salesman object and a non-zero salesman id.
            if (DocType == EDocumentType.Sales)
                if (_document.SalesMan == null || _document.SalesManId == 0)
                    throw new Exception("Não pode terminar a venda sem indicar o vendedor");

            for (int i = 0; i < _document.Details.Count; i++)
            {
                var detail = _document.Details[i];

                // Types with StockFlow 5 refuse any negative quantity. The check stops at the
                // first such line.
                if (_document.TypeEntity.StockFlow == 5 && detail.Quantity < 0)
                {
                    throw new Exception(Language.Translate(39421));
                }

                if (!string.IsNullOrWhiteSpace(detail.ItemKeyId) && detail.ItemKeyId != "=" && !GlobalVars.GlobalDictionaryItems.ContainsKey(detail.ItemKeyId))
                {
                    throw new Exception(string.Format(Language.Translate(38842), detail.ItemKeyId, (i + 1)));
                }

                // Stock is checked only for types that move stock, for lines not already marked as
                // validated, and only when not suspending. A failure is recorded here and thrown
                // later, not thrown now.
                if (_document.TypeEntity.StockFlow != 0 && !detail.StockWasValidated && !suspending && !_detailManager.ValidateDetailStock(detail, false, true))
                {
                    entityNotSubscribedItems.Add(Language.Translate(39173, (i + 1).ToString(), _document.Details[i].ItemKeyId.ToUpper()));
                }

                // Series lines add nothing to the totals. For tax-over-profit items that have
                // child lines, the children's totals are summed instead of the parent's, so the
                // parent's own amounts are not counted twice.
                if (detail.Item.ItemType != (int)ItemTypes.Series)
                {
                    if (detail.Item.TaxOverProfit && detail.ChildDetails.Count > 0)
                    {
                        foreach (var child in detail.ChildDetails)
                        {
                            NetAmount += child.TotalNetAmount;
                            TaxAmount += child.TotalTaxAmount;
                            Amount += child.TotalAmount;
                        }
                    }
                    else
                    {
                        NetAmount += detail.TotalNetAmount;
                        TaxAmount += detail.TotalTaxAmount;
                        Amount += detail.TotalAmount;
                    }
                }

                // Sample and series lines are not counted. The count is used below to reject
                // documents made up only of such lines.
                if (detail.Item.ItemType != (int)ItemTypes.Sample && detail.Item.ItemType != (int)ItemTypes.Series)
                    LinesCount++;
            }

            // A single failure is thrown with its own message. Two or more are joined with
            // newlines after a translated header.
            if (entityNotSubscribedItems.Count == 1)
                throw new Exception(entityNotSubscribedItems[0]);

            if (entityNotSubscribedItems.Count > 1)
            {
                var str = string.Join("\n", entityNotSubscribedItems);
                throw new Exception(Language.Translate(39422) + str);
            }

            //Valida se existe uma conta bancária definida do tipo remessa para finalizar a fatura com o meio de pagamento 'RB: Débito Direto'
            if (_document.PaymentType.PaymentMechanism.Equals(PaymentMechanism.RB.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                // Direct-debit payment needs at least one account on the entity marked as a
                // remittance account. Any such account satisfies the check.
                var item = _document.Entity.AccountList.FirstOrDefault(x => x.RemittanceAccount);
                if (item == null)
                    throw new Exception(Language.Translate(34142));
            }

            // A single tax line with a negative amount rejects the whole document.
            foreach (var t in _document.Taxes)
            {
                if (t.TaxAmount < 0)
                    throw new Exception(Language.Translate(37877));
            }

            // DI and NR types are exempt. Every other type needs lines, and at least one of them
            // must not be a sample or series line.
            if (_document.TypeEntity.InvoiceType != "DI" && _document.TypeEntity.InvoiceType != "NR")
            {
                if (_document.Details.Count == 0)
                    throw new Exception(Language.Translate(34143));

                if (LinesCount == 0)
                    throw new Exception(Language.Translate(34144));
            }

            // The recomputed sums must match the header exactly, with decimal equality and no
            // tolerance. For example, lines totalling 15.00 net against a header of 15.01 are
            // rejected.
            if (NetAmount != _document.TotalNetAmount || TaxAmount != _document.TotalTaxAmount || Amount != _document.TotalAmount)
                throw new Exception(Language.Translate(34145));

            if (_document.SeriesEntity == null)
                throw new Exception(Language.Translate(34146));

            if (_document.TypeEntity == null)
                throw new Exception(Language.Translate(34147));

            if (_document.SeriesEntity.Inactive)
                throw new Exception(Language.Translate(34148));

            // Together with the next check, this makes the P billing source and the
            // external-integration flag match exactly: P series only with the flag set, and every
            // other series only without it.
            if (_document.SeriesEntity.SourceBilling == (int)SourceBilling.P && !_forExternalDocsIntegration)
                throw new Exception(Language.Translate(34149));

            if (_document.SeriesEntity.SourceBilling != (int)SourceBilling.P && _forExternalDocsIntegration)
                throw new Exception(Language.Translate(38076));

            if (_document.SeriesEntity.SourceBilling == (int)SourceBilling.SOPIntegration)
            {
                if (!_document.ExternalDocumentPrimaryKey.IsValid)
                    throw new Exception(Language.Translate(34150));
            }

            if (_document.SeriesEntity.SourceBilling == (int)SourceBilling.I)
            {
                if (!_document.ExternalDocumentPrimaryKey.IsValid)
                    throw new Exception(Language.Translate(34151));
            }

            // For these two sources, a valid external key already used by another document is
            // rejected. The existing document's number, returned through the out parameter, is
            // appended to the message.
            if (_document.SeriesEntity.SourceBilling == (int)SourceBilling.I || _document.SeriesEntity.SourceBilling == (int)SourceBilling.SOPIntegration)
            {
                if (_document.ExternalDocumentPrimaryKey.IsValid)
                {
                    var externalNumber = string.Empty;
                    if (HasExternalDocumentPrimaryKey(CurrentDocument.ExternalDocumentPrimaryKey, out externalNumber))
                        throw new Exception(Language.Translate(34152) + externalNumber);
                }
            }

            // A series in cash-VAT regime is refused when the company configuration does not use
            // that regime. RE types are the exception.
            if (!GlobalVars.GlobalXConfigBE.CashVatRegime && _document.SeriesEntity.CashRegime == (int)SeriesCashRegime.Yes && !_document.TypeEntity.InvoiceType.Equals("RE"))
            {
                throw new Exception(Language.Translate(34156));
            }

            // Applies only to new, non-suspended fiscal sales on the BasicSolution line. This
            // period's running total plus this document's net amount is compared with the limit;
            // for example, 900 already sold plus 150 gives 1050 against StartupLimit. Going over
            // asks the user, and No returns false.
            if (_document.IsNew && SolroMex.XDProgramLine == XDProgLine.BasicSolution && !suspending && DocType == EDocumentType.Sales)
            {
                if (_document.TypeEntity.IsFiscalSaleDocument(false))
                {
                    var provider = new SalesDocumentProvider();
                    var currentValue = provider.GetCurrentStartupSales(DateTime.Now);
                    if (currentValue + _document.TotalNetAmount > SalesDocumentProvider.StartupLimit)
                    {
                        if (MessageDispatcher.Show(Language.Translate(37925), Language.Translate(37299), MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                            return false;
                    }
                }
            }

            ValidateInsuranceDeductibleData();

            // Portuguese fiscal rules. Everything down to the matching else applies only when the
            // client country is Portugal.
            if (SolroMex.ClientCountryCode == (int)CountryCode.Portugal)
            {
                // Guarantees a non-null entity, because the VAT and NIF checks later in this block
                // read its properties.
                if (_document.Entity == null)
                    _document.Entity = new Entity();

                // The series' certification number must equal the software's certificate constant.
                // A mismatch is tolerated when validateProgram is false.
                if (_document.SeriesEntity.CertificationNumber != Convert.ToInt32(Constant.SoftwareCertificateNumber))
                {
                    if (validateProgram)
                        throw new Exception(Language.Translate(34157) + " (" + _document.SeriesEntity.CertificationNumber + ").");
                }

                // In Portugal these three invoice types cannot be issued through this path at all.
                if (_document.TypeEntity.InvoiceType == "SUB" || _document.TypeEntity.InvoiceType == "RE" || _document.TypeEntity.InvoiceType == "DC")
                {
                    throw new Exception(Language.Translate(34158));
                }

                if (_document.TypeEntity.InvoiceType == "NC" || _document.TypeEntity.InvoiceType == "ND")
                {
                    // Credit and debit notes must point to a source: either a document reference
                    // or a non-zero external number.
                    if (_document.DocumentReferences.Count == 0 && _document.ExternalDocumentPrimaryKey.Number == 0)
                    {
                        throw new Exception(Language.Translate(34159));
                    }
                }

                if (_document.TypeEntity.InvoiceType == "NC" || _document.TypeEntity.InvoiceType == "ND")
                {
                    // In POS mode, if a handler is attached, the user is asked for the emission
                    // reason, pre-filled with the current one. Only a non-cancelled, non-blank
                    // answer replaces it. The empty check below then applies whatever the outcome.
                    if (_usePosMode && ShowTextInfoInputRequest != null)
                    {
                        var mainArgs = new TextInfoRequestEventArgs("Motivo de emissão", "Indique qual o motivo para a emissão deste documento", 50);
                        mainArgs.Data = _document.EmissionReason;
                        ShowTextInfoInputRequest(this, mainArgs);
                        if (!mainArgs.Cancel && !string.IsNullOrWhiteSpace(mainArgs.Data))
                            _document.EmissionReason = mainArgs.Data;
                    }

                    if (string.IsNullOrEmpty(_document.EmissionReason))
                    {
                        throw new Exception(Language.Translate(34160));
                    }
                }

                //Validações específicas para guias
                if (_document.TypeEntity.InvoiceType == "GR" || _document.TypeEntity.InvoiceType == "GT" || _document.TypeEntity.InvoiceType == "GA" || _document.TypeEntity.InvoiceType == "GD" || _document.TypeEntity.InvoiceType == "GC")
                {
                    // Transport guides (GR, GT, GA, GD, GC) need a loading place with its first
                    // line filled in.
                    if (SolroMex.ClientCountryCode == (int)CountryCode.Portugal)
                    {
                        if (string.IsNullOrEmpty(_document.LoadPlace.Line1) || string.IsNullOrEmpty(_document.LoadPlace.Line1))
                        {
                            throw new Exception(Language.Translate(34161));
                        }
                    }
                }

                //Para faturas à vista não é permitido o utilizador colocar o preço a 0 por razões fiscais pois existe obrigatoriedade de passar fatura.
                if (DocType == EDocumentType.Sales && _document.IsFiscalSaleDocument(true) && _document.TypeEntity.IsValued)
                {
                    // Stops at the first non-sample line priced at zero. Sample lines never
                    // trigger the zero-price handling.
                    bool anyProductWithNullPrice = false;
                    foreach (var line in _document.Details)
                    {
                        if (line.UnitPrice == 0M && line.Item.ItemType != (int)ItemTypes.Sample)
                        {
                            anyProductWithNullPrice = true;
                            break;
                        }
                    }

                    if (anyProductWithNullPrice)
                    {
                        // When zero-price checking is on, a total of zero or less is rejected only
                        // if every line, samples included, has a zero price. A positive total
                        // instead asks for confirmation: lines priced 0 and 5 with a total of 5
                        // lead to the prompt, and No returns false.
                        if (checkNullPrice)
                        {
                            if (_document.TotalAmount <= 0M)
                            {
                                var detailWithPriceChange = _document.Details.Any(x => x.UnitPrice != 0M);
                                if (!detailWithPriceChange)
                                    throw new Exception(Language.Translate(34153));
                            }
                            else
                            {
                                if (MessageDispatcher.Show(Language.Translate(38442), Language.Translate(38443), RalnoRa.Framework.MessageButton.YesNo, RalnoRa.Framework.MessageImage.Question) == RalnoRa.Framework.MessageResult.No)
                                    return false;
                            }
                        }
                    }
                }

                // Series with CashRegime 1 refuse FR and every guide type.
                if (_document.SeriesEntity.CashRegime == 1)
                {
                    if (_document.TypeEntity.InvoiceType.Equals("FR") || _document.TypeEntity.InvoiceType.Equals("GT") || _document.TypeEntity.InvoiceType.Equals("GR") || _document.TypeEntity.InvoiceType.Equals("GA") || _document.TypeEntity.InvoiceType.Equals("GC") || _document.TypeEntity.InvoiceType.Equals("GD"))
                    {
                        throw new Exception(Language.Translate(34155));
                    }
                }

                //Se o valor da venda ultrapassa o valor limite definido na gestão de vendas em que é permitido emitir fatura-recibo, é lançada uma mensagem a informar da situação e é emitida a fatura normal.
                //Limite multiplicado pela taxa de conversão do euro, para funcionar sempre com o limite da gestão em euros.
                if (IsSale && Math.Round(_document.TypeEntity.LimitValue * GlobalVars.GlobalActualCurrency.EuroConvertionRate, 2) <= _document.TotalNetAmount)
                {
                    // The limit is converted and rounded to cents. Because the comparison uses <=,
                    // reaching it exactly also counts: LimitValue 1000 at rate 1 triggers at a net
                    // total of 1000.00. FS documents get a distinct exception type that callers
                    // can tell apart from the generic Exception.
                    if (_document.TypeEntity.InvoiceType == "FS")
                    {
                        throw new SimplifiedInvoiceLimitExceededException(Language.Translate(34162));
                    }

                    throw new Exception(Language.Translate(34163));
                }

                //Faturas RS e FR podem e devem ser emitidas com a informação completa ou com o NIF do cliente
                if (IsSale)
                {
                    // The full-information limit takes precedence and both comparisons are strict.
                    // For example, with FullInfoLimit 1000 and NifLimit 100, a net total of 500
                    // needs only a VAT number, while 1500 needs complete customer data.
                    if (Math.Round(_document.TypeEntity.FullInfoLimit, 2) < _document.TotalNetAmount)
                    {
                        if (!FunctionValidation.ValidateFTCustomer(_document.Entity, _document.Address))
                            throw new Exception(Language.Translate(34165));
                    }
                    else if (Math.Round(_document.TypeEntity.NifLimit, 2) < _document.TotalNetAmount)
                    {
                        // The generic VAT number counts the same as a missing one, so an anonymous
                        // customer cannot pass the VAT-limit check.
                        if (_document.Entity.Vat == "999999990" || string.IsNullOrEmpty(_document.Entity.Vat))
                        {
                            throw new Exception(Language.Translate(34166));
                        }
                    }
                }

                //Quando no documento está o cliente '0' e em baixo forem digitados apenas os dados de um cliente, esses dados passam para para a linha do documento.
                //Quando orçamento/encomenda/fatura/guias não tiverem cliente, deve colocar-se o NIF 999999990 e o nome 'Consumidor final'
                if (string.IsNullOrWhiteSpace(_document.Entity.Vat))
                {
                    // Purchases get the generic supplier name only when the account name is blank,
                    // but the generic VAT is set regardless. Sales and other types get the
                    // consumer defaults, except global shipment documents, which keep an empty
                    // VAT.
                    if (DocType == EDocumentType.Purchase)
                    {
                        if (string.IsNullOrWhiteSpace(_document.Account.Name))
                        {
                            _document.Entity.Name = "Fornecedor Indiferenciado";
                            _document.Account.Name = "Fornecedor Indiferenciado";
                        }
                        _document.Entity.Vat = "999999990";
                    }
                    else if (!(_document.TypeEntity.GlobalDocument && _document.TypeEntity.IsShipmentDocument()))
                    {
                        if (string.IsNullOrWhiteSpace(_document.Account.Name))
                        {
                            _document.Entity.Name = "Consumidor final";
                            _document.Account.Name = "Consumidor final";
                        }
                        _document.Entity.Vat = "999999990";
                    }
                }

                // Não deve validar nos documentos de transporte com conta global #184324
                if (!(_document.TypeEntity.GlobalDocument && _document.TypeEntity.IsShipmentDocument()) || !string.IsNullOrEmpty(_document.Entity.Vat))
                {
                    // The NIF checksum is validated only for non-stock documents whose entity has
                    // a key and whose country is PT. Global shipment documents left with an empty
                    // VAT skip it through the condition above.
                    if (!IsStock && !string.IsNullOrEmpty(_document.Entity.Country) && !string.IsNullOrEmpty(_document.Entity.KeyId) &&
                        _document.Entity.Country.Equals("PT") && !FunctionValidation.ValidateNIF(_document.Entity.Vat))
                    {
                        throw new Exception(Language.Translate(34167));
                    }
                }
            }
            else
            {
                // Outside Portugal, the only customer rule is that documents above the
                // full-information limit need an account key other than blank or "0".
                if (IsSale && Math.Round(_document.TypeEntity.FullInfoLimit, 2) < _document.TotalNetAmount)
                {
                    if (string.IsNullOrWhiteSpace(_document.Account.KeyId) || _document.Account.KeyId == "0")
                    {
                        throw new Exception("A configuração deste documento obriga a indicação de um cliente.");
                    }
                }
            }

            if (SolroMex.ClientCountryCode == (int)CountryCode.Espanha)
            {
                // In Spain, FRT documents need a source reference or external number and an
                // emission reason, using the same messages as Portuguese credit notes.
                if (_document.InvoiceType == "FRT" && _document.DocumentReferences.Count == 0)
                {
                    if (_document.ExternalDocumentPrimaryKey.Number == 0)
                    {
                        throw new Exception(Language.Translate(34159));
                    }
                }

                if (_document.InvoiceType == "FRT" && string.IsNullOrEmpty(_document.EmissionReason))
                {
                    throw new Exception(Language.Translate(34160));
                }
            }

            // A missing entity becomes the anonymous entity with key "0". Sales give it type 0 and
            // purchases or stock give it type 1, so the entity-type checks below pass. Any other
            // document type gets an empty type set.
            if (_document.Entity == null)
            {
                _document.Entity = new Entity();
                _document.Entity.KeyId = "0";
                _document.Entity.Types = new Dictionary<int, EntityTypes>();

                if (DocType == EDocumentType.Sales)
                    _document.Entity.Types.Add(0, new EntityTypes { Id = 0, Description = Language.Translate(4235) });
                else if (DocType == EDocumentType.Purchase || DocType == EDocumentType.Stock)
                    _document.Entity.Types.Add(1, new EntityTypes { Id = 1, Description = Language.Translate(14366) });
            }
            else if (string.IsNullOrWhiteSpace(_document.Entity.KeyId))
            {
                _document.Entity.KeyId = "0";
                _document.Account.KeyId = "0";
                _document.Entity.Types = new Dictionary<int, EntityTypes>();

                if (DocType == EDocumentType.Sales)
                    _document.Entity.Types.Add(0, new EntityTypes { Id = 0, Description = Language.Translate(4235) });
                else if (DocType == EDocumentType.Purchase || DocType == EDocumentType.Stock)
                    _document.Entity.Types.Add(1, new EntityTypes { Id = 1, Description = Language.Translate(14366) });
            }

            if (DocType != EDocumentType.Stock)
            {
                // Deferred payment (IncrementDays above zero) or posting to the checking account
                // needs a real customer. The anonymous key "0" is refused, except on stock
                // documents.
                if (_document.PaymentMode.IncrementDays > 0 || _document.PaymentType.SendToCheckingAccount)
                {
                    if (_document.Entity.KeyId.Equals("0"))
                        throw new Exception(Language.Translate(34164));
                }
            }

            if (_document.Entity.KeyId != "0")
            {
                // Existence is checked first in the cached entity list and then in the database
                // only when the cache misses, so a newly created entity not yet cached still
                // passes.
                var entityListCache = GlobalVars.GlobalListEntity;
                var entityExists = entityListCache.Exists(x => x.KeyId == _document.Entity.KeyId);
                // se não existe em cache, consulta-se a base de dados
                if (!entityExists)
                    entityExists = new EntityProvider(_context).CheckIfExists(_document.Entity.KeyId);

                if (!entityExists)
                    throw new Exception(Language.Translate(39864));
            }

            // validações ao tipo de entidade do documento(se é cliente, não deve ser fornecedor)
            if (DocType == EDocumentType.Sales && _document.TypeEntity.InvoiceType.Equals("DI") && _document.Entity.Types.ContainsKey(_document.TypeEntity.DefaultEntityType) == false)
            {
                // DI sales need the entity to carry the type's default entity type. Other sales
                // need type 0, and purchases need type 1 unless the entity is the anonymous "0".
                throw new Exception(Language.Translate(36863));
            }
            else if (DocType == EDocumentType.Sales && _document.Entity.Types.ContainsKey(0) == false && !_document.TypeEntity.InvoiceType.Equals("DI"))
            {
                throw new Exception(Language.Translate(34169));
            }
            else if (DocType == EDocumentType.Purchase && _document.Entity.Types.ContainsKey(1) == false && _document.Entity.KeyId != "0")
            {
                throw new Exception(Language.Translate(34170));
            }

            // Any document flagged as having destinations is rejected at this point, whatever else
            // it contains.
            if (_docHasDestinations)
            {
                throw new Exception(Language.Translate(34171));
            }

            if (_document.TypeEntity.StockFlow != 0 && _document.TypeEntity.StockBehaviour == (int)StockBehaviour.Available)
            {
                // The tax point date is checked only for types that move stock with the Available
                // behaviour.
                if (!ValidateTaxPointDate())
                {
                    throw new Exception(Language.Translate(34172));
                }
            }

            if (_document.Entity.ForbiddenDocuments && IsSale)
            {
                throw new Exception(Language.Translate(14019));
            }

            // Credit checks apply to new, non-suspended sales that debit the checking account, and
            // only when payment is deferred or posted to the account. Exposure is -Balance +
            // TotalAmount. For example, a Balance of -300 and a document of 250 give 550, which
            // exceeds a LimitCredit of 500.
            if (_document.Entity != null && !suspending && DocType == EDocumentType.Sales && _document.IsNew && _document.TypeEntity.CheckingAccountFlow == (int)ECheckingAccountEntryType.Debit)
            {
                if ((_document.PaymentType.SendToCheckingAccount || _document.PaymentMode.IncrementDays > 0) && _document.Entity.LimitCreditType != CreditLimitTypes.none)
                {
                    if (_document.Entity.LimitCreditType == CreditLimitTypes.Amount && ((-_document.Entity.Balance + _document.TotalAmount) > _document.Entity.LimitCredit))
                    {
                        // For amount-only limits, the handler decides whether the sale may
                        // continue. False ends validation without an exception.
                        if (!OnCreditLimitPassed(canNotify))
                            return false;
                    }
                    else if (_document.Entity.LimitCreditType == CreditLimitTypes.DueDays)
                    {
                        // For due-days limits, sales overdue beyond LimitDays are fetched. Any
                        // result is passed to the overdue handler, which may stop the sale.
                        var provider = new CheckingAccountCustomerProvider(_context);
                        var dueDocuments = provider.GetEntityOverdueSales(_document.Entity.KeyId, _document.Entity.LimitDays);
                        if (dueDocuments.Count > 0)
                        {
                            if (!OnOverDueDocuments(dueDocuments, canNotify))
                                return false;
                        }
                    }
                    else
                    {
                        // The overdue query runs before the type is examined. Amount-and-days
                        // limits refuse an amount excess outright, then consult the handler for
                        // overdue documents. Any remaining limit type consults the handler only
                        // when there are overdue documents and the amount is exceeded together.
                        var provider = new CheckingAccountCustomerProvider(_context);
                        var dueDocuments = provider.GetEntityOverdueSales(_document.Entity.KeyId, _document.Entity.LimitDays);
                        if (_document.Entity.LimitCreditType == CreditLimitTypes.AmountAndDueDays)
                        {
                            if ((-_document.Entity.Balance + _document.TotalAmount) > _document.Entity.LimitCredit)
                                throw new Exception(Language.Translate(36474));
                            if (dueDocuments.Count > 0)
                            {
                                if (!OnOverDueDocuments(dueDocuments, canNotify))
                                    return false;
                            }
                        }
                        else
                        {
                            if (dueDocuments.Count > 0 && (-_document.Entity.Balance + _document.TotalAmount) > _document.Entity.LimitCredit)
                            {
                                if (!OnOverDueDocuments(dueDocuments, canNotify))
                                    return false;
                            }
                        }
                    }
                }
            }

            if (_document.Entity != null && !suspending && DocType == EDocumentType.Sales && _document.IsNew && _document.TypeEntity.CheckingAccountFlow == (int)ECheckingAccountEntryType.Debit)
            {
                // A separate alert threshold uses the same exposure formula. It only shows an
                // information message and never stops validation.
                if ((_document.PaymentType.SendToCheckingAccount || _document.PaymentMode.IncrementDays > 0) && _document.Entity.AlertCredit > 0 && ((-_document.Entity.Balance + _document.TotalAmount) > _document.Entity.AlertCredit))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(31290), Language.Translate(36691));
                }
            }

            // The offline state of the application and of the series must match. Offline mode
            // needs an offline series, and online mode refuses one.
            if (GlobalVars.IsOffline && !_document.SeriesEntity.Offline)
            {
                throw new Exception(Language.Translate(38527));
            }

            if (!GlobalVars.IsOffline && _document.SeriesEntity.Offline)
            {
                throw new Exception(Language.Translate(38528));
            }

            // Automatic promotions run only for sales types finalized at the cashier, excluding
            // VCH documents, when the module is licensed and a discounts manager is set.
            if (SolroMex.IsModuleActive(LicenseModules.AdvPromotion) && DiscountsManager != null && CurrentDocument.TypeEntity.DocumentType == EDocumentTypes.Sales && CurrentDocument.TypeEntity.CashierFlow == (int)EDocumentTypeFlows.InFinalize && CurrentDocument.InvoiceType != "VCH")
            {
                var result = new List<AdvancedDiscountSettings>();
                var headerDocument = new DocumentHeaderBE();
                headerDocument.FromItemTransaction(_document);
                DocumentBodyBE detailBody = null;
                var bodyDocs = new List<DocumentBodyBE>();
                // Lines already evaluated and lines generated as automatic offers are left out, so
                // running validation again does not apply a quantity offer twice.
                foreach (var detail in _document.Details)
                {
                    if (!detail.DiscountWasEvaluated && detail.IsOffer != OfferMethod.Automatic)
                    {
                        detailBody = new DocumentBodyBE();
                        detailBody.FillFromSalesDocumentDetail(detail, _document);
                        bodyDocs.Add(detailBody);
                    }
                }
                // Every returned setting is saved through the provider before it is applied to the
                // document.
                result = DiscountsManager.ApplyDocumentDiscounts(headerDocument, bodyDocs);
                if (result != null && result.Count > 0)
                {
                    var provider = new AdvancedDiscountSettingsProvider();
                    provider.SaveAllNew(result);
                    foreach (var item in result)
                    {
                        var setting = item;
                        switch (setting.AffectedObjectType)
                        {
                            case AdvancedDiscountSettings.AffectedType.Line:
                                switch (setting.Changes)
                                {
                                    // Line-level percentage discounts need no action here.
                                    case AdvancedDiscountSettings.ChangeType.DiscountPercentage:
                                        {
                                            break;
                                        }
                                    case AdvancedDiscountSettings.ChangeType.QuantityOffer:
                                        {
                                            // The offered quantity moves from the matched line to
                                            // a new free line. For example, quantity 6 with an
                                            // offer of 1 leaves 5 on the original and creates a
                                            // line of 1 at 100% discount. The first reference is
                                            // reduced by the same amount so the original and its
                                            // source stay matched.
                                            var actualDetail = CurrentDocument.Details.FirstOrDefault(x => x.Guid == setting.AffectedObjectId);
                                            actualDetail.Quantity -= setting.Amount;
                                            actualDetail.DiscountWasEvaluated = true;
                                            var docRef = actualDetail.DetailReferences.FirstOrDefault(x => true);
                                            if (docRef != null)
                                            {
                                                docRef.Quantity -= setting.Amount;
                                            }
                                            // The clone starts without batches, references or
                                            // serial numbers and is marked as an automatic offer,
                                            // so the exclusion above skips it on later runs.
                                            var newDetail = actualDetail.Clone(true);
                                            newDetail.Batches = new List<ItemBatch>();
                                            newDetail.DetailReferences = new List<DocumentReferenceBE>();
                                            newDetail.ListItemSerialNumber = new List<ItemSerialNumber>();
                                            newDetail.IsOffer = OfferMethod.Automatic;
                                            if (docRef != null)
                                            {
                                                // A copy of the original reference is attached to
                                                // the free line with the offered quantity, on both
                                                // the line and the document, so the source quantity
                                                // is still fully covered.
                                                var reference = docRef.Clone();
                                                reference.DestinationBodyGuid = newDetail.Guid;
                                                reference.Quantity = setting.Amount;
                                                newDetail.DetailReferences.Add(reference);
                                                CurrentDocument.DocumentReferences.Add(reference);
                                            }
                                            // Init comes before the calls that set the discount
                                            // and commit, since they take no line argument.
                                            DetailManager.Init(newDetail);
                                            newDetail.State = DetailStateType.New;
                                            newDetail.Quantity = setting.Amount;
                                            DetailManager.SetDiscountPercentage1(100M);
                                            DetailManager.Commit(false, true);
                                            break;
                                        }
                                }
                                break;
                            // Document-level settings change the header discount or create a
                            // voucher.
                            case AdvancedDiscountSettings.AffectedType.Document:
                                switch (setting.Changes)
                                {
                                    case AdvancedDiscountSettings.ChangeType.DiscountAmount:
                                        SetHeaderDiscountAmount(setting.Amount);
                                        break;
                                    case AdvancedDiscountSettings.ChangeType.DiscountPercentage:
                                        SetHeaderDiscountPercentage1(setting.Amount);
                                        break;
                                    case AdvancedDiscountSettings.ChangeType.VoucherAmount:
                                        InitVoucher(setting.Amount, setting.VoucherData.ActiveAfterNumberOfDays, setting.VoucherData.ExpiresAfterNumberOfDays);
                                        break;
                                    case AdvancedDiscountSettings.ChangeType.VoucherPercentage:
                                        // The percentage voucher is worked out from the total as
                                        // it stands when this setting is reached. For example, 5
                                        // percent of 80 gives a voucher of 4.
                                        var calculatedVoucherAmount = CurrentDocument.TotalAmount * setting.Amount / 100;
                                        InitVoucher(calculatedVoucherAmount, setting.VoucherData.ActiveAfterNumberOfDays, setting.VoucherData.ExpiresAfterNumberOfDays);
                                        break;
                                }
                                break;
                        }
                    }
                    // Totals are recalculated and the lines refreshed once, after every setting
                    // has been applied, and only when promotions returned something.
                    Calculate();
                    OnRefreshDetails();
                }
            }
            // Reached only when every check passed and no prompt or handler stopped the document.
            return true;
        }
    }  
}
