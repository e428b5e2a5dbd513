/*
 * Applies a list of advanced discount rules to an open document. Each rule either changes stock
 * document lines or acts on the sales document as a whole. Line rules split off free quantities,
 * add offered items or set line discounts. Document rules set a global discount percentage or
 * build a voucher. A caller fills the state through the Set methods, calls Apply, then reads the
 * results back through the Get methods. Changed lines are recalculated by DocumentBodyBO and
 * written to the "tmpdocumentstables" table through SalesDocumentProvider. Each touched line is
 * recorded in the shared line-to-rule dictionary, and voucher rules either replace the held
 * voucher or merge into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.GC.Widgets;

namespace XRest
{
    public class AdvancedDiscountSettingsChanges
    {
        /// <summary>
        /// The business object and provider are built once on the given context and reused for
        /// every line that Apply writes. The context is also kept for the price lookup and line
        /// creation in CreateTempBody.
        /// </summary>
        public AdvancedDiscountSettingsChanges(DbUniversal dbContext)
        {
            this.dbContext = dbContext;
            _documentBodyBO = new DocumentBodyBO(dbContext);
            _salesDocumentProvider = new SalesDocumentProvider(dbContext);
        }

        /// <summary>
        /// The board number is only passed to the discount updater callback when a sales document
        /// discount rule runs.
        /// </summary>
        public void SetBoardNumber(int boardNumber)
        {
            _boardNumber = boardNumber;
        }

        public void SetDiscountSettings(List<AdvancedDiscountSettings> settings)
        {
            _settings = settings;
        }
        public void SetDocument(DocumentHeaderBE document)
        {
            _document = document;
        }
        public void SetDocumentLines(List<DocumentBodyBE> documentLines)
        {
            _documentLines = documentLines;
        }
        public void SetDocumentType(XConfigDocumentsTypesBE documentType)
        {
            _documentType = documentType;
        }
        public void SetVoucher(Voucher voucher)
        {
            _voucher = voucher;
        }        
        /// <summary>
        /// Only the reference is stored, so the caller's dictionary sees every line-to-rule entry
        /// that Apply adds. It must be set before Apply whenever stock line rules can run.
        /// </summary>
        public void SetAlreadyApplied(Dictionary<Guid, Guid> alreadyApplied)
        {
            _alreadyApplied = alreadyApplied;
        }
        /// <summary>
        /// The callback runs with the board number right after the global discount percentage
        /// changes. It must therefore be set before Apply when a sales document discount rule is in
        /// the list.
        /// </summary>
        public void SetDiscountUpdaterCallback(Action<int> discountUpdaterCallback)
        {
            _discountUpdaterCallback = discountUpdaterCallback;
        }

        /// <summary>
        /// Aplicar descontos
        /// </summary>
        public void Apply()
        {
            // Rules run in list order against the same lines, so a later rule sees the quantities
            // and discounts left by an earlier one.
            foreach (AdvancedDiscountSettings setting in _settings)
            {
                AdvancedDiscountSettings.AffectedType affectedType = setting.AffectedObjectType;
                switch (affectedType)
                {
                    //- AFETA DOCUMENTO STOCK -
                    case AdvancedDiscountSettings.AffectedType.StockDocumentLine:
                        #region STOCK DOCUMENT

                        switch (setting.Changes)
                        {
                            //Documentos
                            //Oferta total da Linha
                            case AdvancedDiscountSettings.ChangeType.OfferTotalLine:
                                #region Oferta total da Linha

                                // The affected line is found by Guid. A line whose ItemType is 23
                                // ends the rule here without any change, and a missing line also
                                // leaves the document as it is.
                                DocumentBodyBE docBody = _documentLines.Find(x => x.Guid.Equals(setting.AffectedObjectId));
                                if (docBody != null && docBody.ItemType == 23) break;

                                //Se definiu qual o artigo que irá ter oferta
                                if (!string.IsNullOrWhiteSpace(setting.OfferedItemKeyId))
                                {
                                    if (docBody != null)
                                    {
                                        // A quantity up to the offered amount makes the whole line
                                        // free; otherwise the line is split. For example, a line
                                        // of 5 with an amount of 2 keeps 3 at its normal price and
                                        // gains a new line of 2 at a 100% discount. A line of 2
                                        // with an amount of 2 becomes free as a whole.
                                        if (docBody.Quantity <= setting.Amount)
                                        {
                                            //Aplicar 100% de desconto na Linha, retira desconto de condição e de outras regras
                                            docBody.Discount = "100";                                            
                                            docBody.IsOffer = OfferMethod.Manual;

                                            CalculateAndUpdateDocumentBody(docBody, "tmpdocumentstables", true);
                                            UpdateAlreadyApplied(docBody.Guid, setting.Id);
                                        }
                                        else
                                        {
                                            //Mantem o registo atual mas retira a quantidade de oferta
                                            docBody.Quantity = (docBody.Quantity - setting.Amount);
                                            // The reduced original line is recalculated and
                                            // updated before the free copy is built. The copy is
                                            // then inserted rather than updated, because it
                                            // carries a new Guid.
                                            CalculateAndUpdateDocumentBody(docBody, "tmpdocumentstables", true);
                                            UpdateAlreadyApplied(docBody.Guid, setting.Id);

                                            //Cria linha a 100% de desconto para fazer a oferta
                                            DocumentBodyBE offeredDocBody = CreateTempBody(docBody, setting);
                                            CalculateAndUpdateDocumentBody(offeredDocBody, "tmpdocumentstables", false);
                                            UpdateAlreadyApplied(offeredDocBody.Guid, setting.Id);
                                        }
                                    }
                                }
                                else if (docBody != null)
                                {
                                    //Mantem o registo atual mas retira a quantidade de oferta
                                    if (docBody.Quantity - setting.Amount > 0)
                                    {
                                        //Mantem o registo atual mas retira a quantidade de oferta
                                        docBody.Quantity = (docBody.Quantity - setting.Amount);
                                        // Without an offered item key the boundary is the same as
                                        // above: a strictly positive remainder splits the line,
                                        // and an equal or smaller quantity makes the whole line
                                        // free.
                                        CalculateAndUpdateDocumentBody(docBody, "tmpdocumentstables", true);
                                        UpdateAlreadyApplied(docBody.Guid, setting.Id);

                                        //Cria linha a 100% de desconto para fazer a oferta
                                        DocumentBodyBE offeredDocBody = CreateTempBody(docBody, setting);
                                        
                                        CalculateAndUpdateDocumentBody(offeredDocBody, "tmpdocumentstables", false);
                                        UpdateAlreadyApplied(offeredDocBody.Guid, setting.Id);

                                    }
                                    else
                                    {
                                        //Aplicar 100% de desconto na Linha, retira desconto de condição e de outras regras
                                        docBody.Discount = "100";                                        
                                        docBody.IsOffer = OfferMethod.Manual;

                                        // This whole-line case is recalculated and updated but
                                        // adds no entry to the already applied dictionary.
                                        CalculateAndUpdateDocumentBody(docBody, "tmpdocumentstables", true);                                        
                                    }
                                }

                                #endregion
                            break;

                            //Oferta percentagem da Linha
                            case AdvancedDiscountSettings.ChangeType.OfferPercentageLine:
                                #region Oferta percentagem da Linha
                                {
                                    // A line that already holds the offered item, compared without
                                    // regard to case, is preferred as the source for the offered
                                    // line. Only if none exists is the rule's affected line used.
                                    DocumentBodyBE docBodyD = _documentLines.Find(x => x.ItemKeyId.Equals(setting.OfferedItemKeyId, StringComparison.InvariantCultureIgnoreCase));

                                    if (docBodyD == null)
                                        docBodyD = _documentLines.Find(x => x.Guid.Equals(setting.AffectedObjectId));

                                    // Inside this block, break leaves the switch on the change
                                    // type, so a line whose ItemType is 23 gets no offered line.
                                    if (docBodyD != null && docBodyD.ItemType == 23) break;

                                    //Verificar se o artigo existe na seugnda criação
                                    if (docBodyD != null && GlobalVars.GlobalDictionaryItems.ContainsKey(setting.OfferedItemKeyId))
                                    {
                                        // The offered line is only built when the offered item key
                                        // is in the global item dictionary, which CreateTempBody
                                        // also reads for the target item. It is inserted as a new
                                        // line carrying the rule's amount at a 100% discount.
                                        DocumentBodyBE offeredDocBody = CreateTempBody(docBodyD, setting);
                                        CalculateAndUpdateDocumentBody(offeredDocBody, "tmpdocumentstables", false);
                                        // Writing through the indexer has the same add-or-replace
                                        // effect as UpdateAlreadyApplied.
                                        _alreadyApplied[offeredDocBody.Guid] = setting.Id;
                                    }
                                }
                                #endregion
                                break;

                            //Oferta de Voucher com um limiar inferior
                            case AdvancedDiscountSettings.ChangeType.OfferVoucherWithLowerThreshold:
                            case AdvancedDiscountSettings.ChangeType.OfferVoucherWithHigherThreshold:
                                #region Oferta de Voucher com um limiar inferior
                                {
                                    // Both threshold cases add the rule's amount into the voucher
                                    // held by this instance, creating it if none exists. The
                                    // affected line, when found, is only recorded as applied and
                                    // is not changed.
                                    DocumentBodyBE docBody1 = _documentLines.Find(x => x.Guid.Equals(setting.AffectedObjectId));

                                    MergeVoucherAdvancedDiscount(setting);
                                    if (docBody1 != null)
                                        UpdateAlreadyApplied(docBody1.Guid, setting.Id);
                                }
                                #endregion
                                break;

                            //Desconto Percetagem e Desconto Valor
                            case AdvancedDiscountSettings.ChangeType.DiscountPercentage:
                            case AdvancedDiscountSettings.ChangeType.DiscountAmount:
                                #region Desconto Percetagem e Desconto Valor
                                {
                                    // DetailDiscountAmountAdvancedDiscount sets the line discount
                                    // in place. When it returns false, the discount is left as it
                                    // was, and the line is still recalculated and saved.
                                    DocumentBodyBE docBody1 = _documentLines.Find(x => x.Guid.Equals(setting.AffectedObjectId));
                                    if (docBody1 != null && docBody1.ItemType == 23) break;

                                    DetailDiscountAmountAdvancedDiscount(_document, docBody1, setting);
                                    CalculateAndUpdateDocumentBody(docBody1, "tmpdocumentstables", true);
                                    UpdateAlreadyApplied(docBody1.Guid, setting.Id);

                                }
                                #endregion
                                break;

                            default:
                                //No default
                                break;
                        }
                        #endregion
                        break;

                    //- AFETA DOCUMENTO VENDA -
                    case AdvancedDiscountSettings.AffectedType.SalesDocument:
                        #region SALES DOCUMENT
                        {
                            switch (setting.Changes)
                            {
                                //Documentos de Venda
                                //Desconto valor convertido em percentagem do total da venda
                                case AdvancedDiscountSettings.ChangeType.DiscountAmount:
                                    #region Desconto valor na venda
                                    // A fixed amount becomes a percentage of the document total,
                                    // rounded to 2 places. For example, 5 off a total of 40 gives
                                    // 12.5. A total of zero skips the rule.
                                    if (_document.Total == 0) break;
                                    GlobalVars.GlobalDiscountPercentage = Math.Round((setting.Amount * 100) / _document.Total, 2, MidpointRounding.AwayFromZero);
                                    // Both sales discount cases set the shared global percentage
                                    // first and then call the callback with the board number given
                                    // to SetBoardNumber.
                                    _discountUpdaterCallback(_boardNumber);
                                    #endregion
                                break;

                                //Desconto percentagem na Venda
                                case AdvancedDiscountSettings.ChangeType.DiscountPercentage:
                                    #region Desconto percentagem na Venda
                                    // The rule's amount is taken as the percentage directly, with
                                    // no rounding.
                                    GlobalVars.GlobalDiscountPercentage = setting.Amount;
                                    _discountUpdaterCallback(_boardNumber);
                                    #endregion
                                    break;

                                //Ofereta de Voucher Valor fixo
                                case AdvancedDiscountSettings.ChangeType.OfferVoucherFixedAmount:
                                    // Sales document voucher rules replace any voucher already
                                    // held, rather than merging as the threshold rules do. The
                                    // value is the rule's amount rounded to the document's
                                    // original currency decimals with Math.Round's default
                                    // rounding of midpoints to even.
                                    _voucher = new Voucher
                                    {
                                        Guid = Guid.NewGuid(),
                                        DocSerieId = _document.SerieId,
                                        DocNumber = _document.Number,
                                        CreationDate = _document.CreationDate,
                                        CurrencyId = _document.CurrencyId,
                                        CurrencyRate = _document.CurrencyRate,
                                        DocGuid = _document.Guid,
                                        TotalValue = Math.Round(setting.Amount, _document.OriginalCurrency.DecimalPlaces),
                                        TypeEntity = _documentType,
                                        DocTypeId = _document.DocumentTypeId,
                                        Deleted = _document.Deleted,
                                        UsageDate = GlobalVars.SessionDate.Date.AddDays(setting.VoucherData.ActiveAfterNumberOfDays).Date,
                                        IsNew = true,
                                    };
                                    // The expiry counts from the usage date, not the session date.
                                    // With an activation delay of 2 days and an expiry of 30 days,
                                    // a voucher made on session date D can be used from D+2 and
                                    // expires on D+32.
                                    _voucher.ExpirationDate = _voucher.UsageDate.AddDays(setting.VoucherData.ExpiresAfterNumberOfDays).Date;
                                    break;

                                //Ofereta de Voucher Valor percentual
                                case AdvancedDiscountSettings.ChangeType.OfferVoucherPercentualPrice:
                                    // The voucher value is a percentage of the document total,
                                    // rounded away from zero to the current currency's decimals.
                                    // For example, a total of 80 with an amount of 5 gives 4.00.
                                    decimal price = Math.Round((_document.Total * setting.Amount) / 100, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                                    _voucher = new Voucher
                                    {
                                        Guid = Guid.NewGuid(),
                                        DocSerieId = _document.SerieId,
                                        DocNumber = _document.Number,
                                        CreationDate = _document.CreationDate,
                                        CurrencyId = _document.CurrencyId,
                                        CurrencyRate = _document.CurrencyRate,
                                        DocGuid = _document.Guid,
                                        TotalValue = price,
                                        TypeEntity = _documentType,
                                        DocTypeId = _document.DocumentTypeId,
                                        Deleted = _document.Deleted,
                                        UsageDate = GlobalVars.SessionDate.Date.AddDays(setting.VoucherData.ActiveAfterNumberOfDays).Date,
                                        IsNew = true,
                                    };
                                    _voucher.ExpirationDate = _voucher.UsageDate.AddDays(setting.VoucherData.ExpiresAfterNumberOfDays).Date;
                                    break;

                                default:
                                    //No default
                                    break;
                            }
                        }
                        #endregion
                        break;

                    default:
                        //No default
                    break;
                }
            }            
        }

        /// <summary>
        /// Método auxiliar que faz as alterações ao body
        /// 
        /// Faz a alteração ao documento de body - header
        /// Atualiza na db
        /// </summary>
        /// <param name="documentBody">Linha do Documento</param>
        /// <param name="tableName">Tabela que vai ser atualizada</param>
        /// <param name="isUpdate">Se está a fazer update ou não (caso não seja faz insert)</param>
        private void CalculateAndUpdateDocumentBody(DocumentBodyBE documentBody, string tableName, bool isUpdate)
        {			
			// The line is recalculated before saving so that its stored totals reflect the
			// quantity and discount just set. isUpdate chooses between updating the existing row
			// in the given table and inserting a new one, which is what the new offered lines
			// need.
			_documentBodyBO.CalculateBody(documentBody, true);
			if (isUpdate)
            {
                _salesDocumentProvider.DocumentBodyUpdate(documentBody, tableName);
            }
            else
            {
                _salesDocumentProvider.DocumentBodyInsert(documentBody, tableName);
            }
        }

        /// <summary>
        /// Método que coloca as regras já aplicadas no respetivo dicionário.
        /// Caso as regras já exista, altera as mesmas com uma nova regra 
        /// </summary>
        /// <param name="documentBodyGuid">Guid de docbody</param>
        /// <param name="settingId">ID da respetiva de desconto</param>
        private void UpdateAlreadyApplied(Guid documentBodyGuid,  Guid settingId)
        {
            // Each line keeps one rule id, so when several rules touch the same line, the last
            // rule applied replaces the earlier entry.
            if(!_alreadyApplied.ContainsKey(documentBodyGuid))
		       _alreadyApplied.Add(documentBodyGuid, settingId);
            else
                _alreadyApplied[documentBodyGuid] = settingId;
        }

        /// <summary>
        /// Método auxiliar para criar um docBody temporário
        /// </summary>
        /// <param name="documentBody">Linha do Documento</param>
        /// <param name="setting">Setting com informações de Quantidade e com quem a linha original vai ficar</param>
        /// <returns>Linha de documento temporária</returns>
        private DocumentBodyBE CreateTempBody(DocumentBodyBE documentBody, AdvancedDiscountSettings setting)
        {
            DocumentBodyBE temporaryBody;

            // A different item is built only for percentage offer rules whose offered item exists
            // in the global item dictionary and differs, ignoring case, from the line's item. All
            // other cases clone the source line.
            if (setting.Changes == AdvancedDiscountSettings.ChangeType.OfferPercentageLine
                && GlobalVars.GlobalDictionaryItems.TryGetValue(setting.OfferedItemKeyId, out var targetItem)
                && !string.Equals(documentBody.ItemKeyId, targetItem.KeyId, StringComparison.InvariantCultureIgnoreCase))
            {
                // The new item's price is selected from the line's entity and from the board zone
                // whose InitialValue to FinalValue range contains the line's SaleZoneAreaObjectId.
                // Indexing the entity dictionary throws KeyNotFoundException if the key is
                // missing.
                Entity entity = GlobalVars.GlobalDictionaryEntities[documentBody.EntityKeyId];
                BoardZoneBE zone = GlobalVars.GlobalListBoardZone.Find(l => documentBody.SaleZoneAreaObjectId >=l.InitialValue && 
                                                                            documentBody.SaleZoneAreaObjectId <=l.FinalValue);

                var price = ItemPriceSelector.Select(targetItem, entity, zone, dbContext);

                temporaryBody = new DocumentBodyBO(dbContext)
                    .GetDocumentBody(documentBody.SaleZoneAreaObjectId, targetItem, setting.Amount, price.TaxIncludedPrice, 0);
            }
            else
            {
                temporaryBody = documentBody.Clone();
            }
            // Whatever the source, the offered line gets a new Guid and sort key, the rule's
            // amount as its quantity, a 100% discount and the manual offer mark. It is therefore
            // saved as a separate, fully discounted line.
            temporaryBody.Guid = Guid.NewGuid();
            temporaryBody.Quantity = setting.Amount;
            temporaryBody.Discount = "100";            
            temporaryBody.SortKey = StringUtils.GetUniqueId(false);
            temporaryBody.IsOffer = OfferMethod.Manual;            

            return temporaryBody;
        }

        /// <summary>
        /// Método para Detalhar Desconto Percentagem e Valor nas Condições Especiais
        /// </summary>
        /// <param name="document">DocumentHeaderBE</param>
        /// <param name="body">DocumentBodyBE</param>
        /// <param name="setting">AdvancedDiscountSettings</param>
        public static bool DetailDiscountAmountAdvancedDiscount(DocumentHeaderBE document, DocumentBodyBE body, AdvancedDiscountSettings setting)
        {
            // Gross and net line values are rounded away from zero to the current currency's
            // decimals, and the net value takes off the document's discount percentage. For
            // example, a retail price of 10, a quantity of 3 and a document discount of 10 give a
            // gross of 30 and a net of 27.
            decimal documentDiscount = document.DiscountValue;
            decimal bodyGrossAmount = Math.Round((body.RetailPrice * body.Quantity), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
            decimal bodyLiquidAmount = Math.Round(bodyGrossAmount - ((bodyGrossAmount) * (documentDiscount / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);

            // Compares setting.Amount (times the quantity for amount discounts) with the whole line's net value.
            if ((setting.Changes == AdvancedDiscountSettings.ChangeType.DiscountAmount ? setting.Amount * body.Quantity : setting.Amount) > bodyLiquidAmount) return false;
            // A line whose total is zero passes the check but keeps its current discount.
            if (body.TotalAmount == 0) return true;

            decimal discount = 0;

	        // A percentage rule takes its discount from DiscountPercentage, while the check above
	        // used Amount.
	        if (setting.Changes == AdvancedDiscountSettings.ChangeType.DiscountPercentage) 
            {
		        discount = setting.DiscountPercentage;
	        } else if (setting.Changes == AdvancedDiscountSettings.ChangeType.DiscountAmount) 
            {
		        // An amount rule is turned into a line percentage. With the figures above and an
		        // amount of 2 per unit, 30 - 6 gives 24, which is 80% of 30, so the discount is
		        // 20.
		        decimal discounBody= (bodyGrossAmount - (setting.Amount * body.Quantity));
		        discount = 100 - Math.Round((discounBody * 100) / bodyGrossAmount, 2, MidpointRounding.AwayFromZero);
	        }

	        // The discount is stored as text, and decimal.ToString formats it with the current
	        // culture's decimal separator.
	        body.Discount = discount.ToString();
            return true;
        }

        /// <summary>
        /// Método para fundir vouchers
        /// </summary>
        /// <param name="setting">AdvancedDiscountSettings</param>
        private void MergeVoucherAdvancedDiscount(AdvancedDiscountSettings setting)
        {
            // Only the two threshold change types build a voucher here; any other change type
            // leaves tempVoucher null.
            Voucher tempVoucher = null;
            switch (setting.Changes)
            {
                //Oferta de Voucher com um limiar inferior || Oferta de Voucher com um limiar superior
                case AdvancedDiscountSettings.ChangeType.OfferVoucherWithLowerThreshold:
                case AdvancedDiscountSettings.ChangeType.OfferVoucherWithHigherThreshold:
                    tempVoucher = new Voucher()
                    {
                        Guid = Guid.NewGuid(),
                        DocSerieId = _document.SerieId,
                        DocNumber = _document.Number,
                        CreationDate = _document.CreationDate,
                        CurrencyId = _document.CurrencyId,
                        CurrencyRate = _document.CurrencyRate,
                        DocGuid = _document.Guid,
                        TotalValue = Math.Round(setting.Amount, _document.OriginalCurrency.DecimalPlaces),
                        TypeEntity = _documentType,
                        DocTypeId = _document.DocumentTypeId,
                        Deleted = _document.Deleted,
                    };

                    tempVoucher.UsageDate = GlobalVars.SessionDate.Date.AddDays(setting.VoucherData.ActiveAfterNumberOfDays).Date;
                    tempVoucher.IsNew = true;
                    tempVoucher.ExpirationDate = tempVoucher.UsageDate.AddDays(setting.VoucherData.ExpiresAfterNumberOfDays).Date;
                break;
            }

            // With no voucher held yet, the new one is taken as it is.
            if (_voucher == null)
            {
                _voucher = tempVoucher;
                return;
            }

            // When merging, the usage date counts from the document's creation date rather than
            // the session date, and it may only move later. The expiry is then recomputed from the
            // resulting usage date and may also only move later, so merging never shortens a
            // voucher's validity.
            DateTime vusage = _document.CreationDate.AddDays(setting.VoucherData.ActiveAfterNumberOfDays).Date;
            if (_voucher.UsageDate < vusage)
            {
                _voucher.UsageDate = vusage;
            }
            DateTime validity = _voucher.UsageDate.AddDays(setting.VoucherData.ExpiresAfterNumberOfDays).Date;
            if (_voucher.ExpirationDate < validity)
            {
                _voucher.ExpirationDate = validity;
            }
            // Values add up: threshold rules of 5 and 10 give one voucher worth 15, in the
            // original currency's decimals.
            _voucher.TotalValue += Math.Round(setting.Amount, _document.OriginalCurrency.DecimalPlaces);
        }

        /// <summary>
        /// The getters return the same instances this object holds, so the lines and dictionary
        /// reflect every change Apply made in place.
        /// </summary>
        internal DocumentHeaderBE GetDocument()
        {
            return _document;
        }

        public List<DocumentBodyBE> GetDocumentLines()
        {
            return _documentLines;
        }

        public Dictionary<Guid, Guid> GetAlreadyApplied()
        {
            return _alreadyApplied;
        }
        public Voucher GetVoucher()
        {
            return _voucher;
        }

        #region Private Fields
        /// <summary>
        /// This context is shared with the business object and provider below, and used again when
        /// CreateTempBody builds a new line.
        /// </summary>
        private DbUniversal dbContext;

        private int _boardNumber;
        private List<AdvancedDiscountSettings> _settings;
        /// <summary>
        /// The header is read by the sales document rules, the voucher builders and the line
        /// discount check.
        /// </summary>
        private DocumentHeaderBE _document;
        private List<DocumentBodyBE> _documentLines;
        /// <summary>
        /// The voucher may be set before Apply so that threshold rules merge into it. Sales
        /// document voucher rules overwrite it.
        /// </summary>
        private Voucher _voucher;
        private XConfigDocumentsTypesBE _documentType;
        //Já aplicadas
        private Dictionary<Guid, Guid> _alreadyApplied;
        //Delegate
        private Action<int> _discountUpdaterCallback;

        private readonly DocumentBodyBO _documentBodyBO;
        private readonly SalesDocumentProvider _salesDocumentProvider;
        #endregion
    }
}
