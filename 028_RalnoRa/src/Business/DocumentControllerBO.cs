using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;

using RalnoRa.Utils;
using RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    /// <summary>
    /// The lists below are replaced, not cleared, by CleanUp and ReorderGroupedList, so code that
    /// keeps a reference from GetList or NewList across those calls sees the old contents.
    /// </summary>
    public class DocumentControllerBO
    {
        // Variáveis de controlo do documento em curso
        private decimal _grandTotal = 0;
        /// <summary>
        /// The grand fields hold the totals as they stood at the last SaveGrandValues call, which
        /// Clear makes before emptying the lists; each Virtual property adds the matching live
        /// total to them, and ClearGrandValues zeroes them.
        /// </summary>
        private decimal _grandSubtotal = 0;
        private decimal _grandTotalTaxes = 0;
        private decimal _grandTotalDiscounts = 0;
        private decimal _grandTotalServiceTaxes = 0;
        private bool _useGrandValues = true;
        /// <summary>
        /// Created by the first GetInstance call and returned by every later one.
        /// </summary>
        private static DocumentControllerBO _instance;
        /// <summary>
        /// Lines shown in the order. Each is a head whose ChildList holds the entries grouped into
        /// it, and its Quantity is the sum of the children sharing its item key, as rebuilt by
        /// RecalculateGroupedBodies.
        /// </summary>
        private List<DocumentBodyBE> _groupedList;
        /// <summary>
        /// Clones of every child entry, written by SaveGrandValues; CleanUp leaves it alone,
        /// ValidateOffer counts it together with the live list and RecalculateOpenDocumentListMenu
        /// adds menu product totals into it.
        /// </summary>
        private List<DocumentBodyBE> _originalList;
        /// <summary>
        /// Entries created in this session; each has a row in TmpDocumentsBodys plus the terminal
        /// number, and an entry with a negative Quantity records a cancellation of a quantity
        /// already sent.
        /// </summary>
        private List<DocumentBodyBE> _newList;
        /// <summary>
        /// Campaign percentage per trimmed, upper-cased item key; null until
        /// ApplyItemCampaignDiscounts or CleanUp creates it.
        /// </summary>
        private Dictionary<String, decimal> _itemToApplyDiscount;

        // Eventos associados
        public event EventHandler<EventArgs> ListChanged;
        /// <summary>
        /// ItemAdded and ItemRemoved use the delegates declared at the end of the class; all three
        /// events are raised only through the On helpers below.
        /// </summary>
        public event EventHandlerItemAdded ItemAdded;
        public event EventHandlerItemRemoved ItemRemoved;

        /// <summary>
        /// The grouped line that the last AddDocumentBody call created or added to; CleanUp resets
        /// it to null.
        /// </summary>
        private DocumentBodyBE _lastGroupedBody;
        /// <summary>
        /// Zero or below means no user was set, so CurrentUserId falls back to the global employee
        /// number.
        /// </summary>
        private int _currentUserId = 0;
        /// <summary>
        /// Null means no customer was set, so CurrentCustomer falls back to the global customer.
        /// </summary>
        private Entity _currentCustomer = null;

        /// <summary>
        /// Starts with three empty lists; _itemToApplyDiscount stays null until a campaign discount
        /// or a CleanUp creates it.
        /// </summary>
        public DocumentControllerBO()
        {
            _groupedList = new List<DocumentBodyBE>();
            _newList = new List<DocumentBodyBE>();
            _originalList = new List<DocumentBodyBE>();
        }

        /// <summary>
        /// Each raise helper checks for subscribers first, so raising with no handler attached does
        /// nothing instead of throwing.
        /// </summary>
        private void OnListChanged(object sender, EventArgs args)
        {
            if (ListChanged != null)
                ListChanged(sender, args);
        }

        private void OnItemAdded(DocumentBodyBE body, ItemBE item)
        {
            if (ItemAdded != null)
                ItemAdded(body, item);
        }

        private void OnItemRemoved(DocumentBodyBE body)
        {
            if (ItemRemoved != null)
                ItemRemoved(body);
        }

        /// <summary>
        /// Lazy creation on first use; later calls return the same object, whose lists and grand
        /// values are shared by every caller.
        /// </summary>
        public static DocumentControllerBO GetInstance()
        {
            if (_instance == null)
                _instance = new DocumentControllerBO();
            return _instance;
        }

        // Selecção do documento actual
        public int CurrentUserId
        {
            // Setting zero or a negative id restores the fallback to the global employee number
            // rather than storing an invalid user.
            get
            {
                if (_currentUserId <= 0)
                    return GlobalVars.GlobalEmployeeNumber;
                return _currentUserId;
            }
            set { _currentUserId = value; }
        }

        public Entity CurrentCustomer
        {
            // Falls back first to GlobalVars.GlobalCustomer and then to the entity whose KeyId is
            // "0"; SingleOrDefault returns null when no such entity exists and throws when two
            // share that key.
            get
            {
                if (_currentCustomer == null)
                {
                    if (GlobalVars.GlobalCustomer == null)
                        return GlobalVars.GlobalListEntity.SingleOrDefault(o => o.KeyId == "0");
                    else
                        return GlobalVars.GlobalCustomer;
                }
                else
                    return _currentCustomer;
            }
            set { _currentCustomer = value; }
        }

        // Contadores
        public int Count { get { return _groupedList.Count; } }

        /// <summary>
        /// NewList hands out the live list, not a copy, so entries added to it directly get no
        /// temp-table row from AddBody.
        /// </summary>
        public int CountNew { get { return _newList.Count; } }
        public List<DocumentBodyBE> NewList { get { return _newList; } }
        /// <summary>
        /// Reads the first grouped line, so it throws ArgumentOutOfRangeException on an empty
        /// order.
        /// </summary>
        public int FirstCreationUserId
        {
            get { return _groupedList[0].CreationUserId; }
        }

        /// <summary>
        /// Subtotal less the rounded header discount plus service tax. Example: SubTotal 100,
        /// global discount 10% and 2 currency decimals give HeaderDiscount 10, so with service tax
        /// 5 Total is 95.
        /// </summary>
        public decimal Total
        {
            get { return (SubTotal - HeaderDiscount + TotalServiceTax); }
        }

        /// <summary>
        /// Builds one entry per pair of tax id and tax rate from the grouped lines. Menu-type lines
        /// (4 and 6) add their ChildrenMenu totals, and each amount is reduced by the global
        /// discount before it is summed. Example: two lines at the same tax with totals 10 and 20
        /// and a 10% global discount give one entry of 9 + 18 = 27.
        /// </summary>
        public List<DocumentBodyTotalByTaxWithTaxBE> GetTotalByTaxWithTax()
        {
            var result = new List<DocumentBodyTotalByTaxWithTaxBE>();

            for (var nB = 0; nB < _groupedList.Count; nB++)
            {
                // Lines keyed "9017", the key ApplyNonFiscalAdvancedPayment gives the non-fiscal
                // advance item, carry no tax base and are skipped here as in SubTotal.
                if (_groupedList[nB].ItemKeyId == "9017") continue;

                // An entry matches only on both id and rate, so one tax id seen at two rates
                // yields two entries.
                var index = GetTaxWithTaxListIndex(result, _groupedList[nB].TaxId, _groupedList[nB].TaxValue);
                if (index >= 0) 
                {
                    var __total = _groupedList[nB].Total;
                    if (_groupedList[nB].ItemType == 4 || _groupedList[nB].ItemType == 6)
                        __total += _groupedList[nB].ChildrenMenu.Sum(x => x.Total);
                    
                    // The discount is applied per line, unrounded, so the entry totals are not
                    // rounded to the currency.
                    result[index].Total += __total - (__total * (GlobalVars.GlobalDiscountPercentage / 100));
                }
                else
                {
                    // Lines without a positive tax id never start an entry, and since no entry
                    // with such an id exists they can never match one either, so they are left out
                    // of the result.
                    if (_groupedList[nB].TaxId <= 0) continue;
                    var docTaxObj = new DocumentBodyTotalByTaxWithTaxBE();
                    docTaxObj.TaxId = _groupedList[nB].TaxId;
                    docTaxObj.TaxValue = _groupedList[nB].TaxValue;

                    var __total = _groupedList[nB].Total;
                    if (_groupedList[nB].ItemType == 4 || _groupedList[nB].ItemType == 6)
                        __total += _groupedList[nB].ChildrenMenu.Sum(x => x.Total);
                    
                    docTaxObj.Total = __total - (__total * (GlobalVars.GlobalDiscountPercentage / 100));

                    result.Add(docTaxObj);
                }

            }

            return result;
        }

        /// <summary>
        /// Linear search that returns the first index with the same tax id and rate, or -1 when
        /// none matches.
        /// </summary>
        private int GetTaxWithTaxListIndex(List<DocumentBodyTotalByTaxWithTaxBE> list, int taxId, decimal taxValue)
        {
            for (var i = 0; i < list.Count; i += 1)
            {
                if (list[i].TaxId == taxId && list[i].TaxValue == taxValue)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Adds the totals saved by the last Clear to the live Total, so a reopened table shows
        /// sent plus new lines.
        /// </summary>
        public decimal VirtualTotal { get { return _grandTotal + Total; } }
        /// <summary>
        /// Sum of line totals plus their menu product totals, leaving out "9017" lines;
        /// ChildrenMenu is added for every line type here, not only for types 4 and 6.
        /// </summary>
        public decimal SubTotal
        {
            get
            {
                return _groupedList.Where(o => o.ItemKeyId != "9017").Sum(o =>
                {
                    return o.Total + o.ChildrenMenu.Sum(m => m.Total);
                });
            }
        }
        // Adaptação para quando não deve ser gerado lançamento QL e QP em documentos internos
        public decimal SubTotalWithoutEntrance
        {
            // Same sum as SubTotal but also leaves out lines keyed "9016".
            get
            {
                return _groupedList.Where(o => o.ItemKeyId != "9017" && o.ItemKeyId != "9016").Sum(o =>
                {
                    return o.Total + o.ChildrenMenu.Sum(m => m.Total);
                });
            }
        }
        public decimal VirtualSubTotal { get { return _grandSubtotal + SubTotal; } }
        /// <summary>
        /// Rounds the discounted subtotal to the currency's decimal places, away from zero, and
        /// returns the difference, so the discount absorbs the rounding. Example: SubTotal 10.05 at
        /// 10% gives 9.045, rounded to 9.05, so the discount is 1.00.
        /// </summary>
        public decimal HeaderDiscount
        {
            get
            {
                decimal discountWorth = Math.Round((SubTotal - (SubTotal * (GlobalVars.GlobalDiscountPercentage / 100))), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                return (SubTotal - discountWorth);
            }
        }

        /// <summary>
        /// Applies the discount and rounding to saved plus live subtotal in one step, so it can
        /// differ by a cent from adding two separately rounded discounts.
        /// </summary>
        public decimal VirtualHeaderDiscount
        {
            get
            {
                decimal __tempSubTotal = _grandSubtotal + SubTotal;
                decimal discountWorth = Math.Round((__tempSubTotal - (__tempSubTotal * (GlobalVars.GlobalDiscountPercentage / 100))), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                return (__tempSubTotal - discountWorth);
            }
        }
        /// <summary>
        /// Unlike SubTotal this includes "9017" lines and ignores menu products.
        /// </summary>
        public decimal TotalDiscounts { get { return _groupedList.Sum(o => o.TotalDiscounts); } }
        public decimal VirtualTotalDiscounts { get { return _grandTotalDiscounts + TotalDiscounts; } }

        /// <summary>
        /// Sums line and menu product taxes outside "9017" lines and scales them by the global
        /// discount without rounding. Example: taxes 23 with a 10% global discount give 20.7.
        /// </summary>
        public decimal TotalTaxes
        {
            get
            {
                decimal _total =  _groupedList.Where(o => o.ItemKeyId != "9017").Sum(o => { return o.TotalTaxes + o.ChildrenMenu.Sum(m => m.TotalTaxes); });

                return _total - (_total * (GlobalVars.GlobalDiscountPercentage / 100));
            }
        }
        public decimal VirtualTotalTaxes { get { return _grandTotalTaxes + TotalTaxes; } }
        /// <summary>
        /// Every read rewrites HoldingTaxValue and TotalHoldingTaxes on service lines (type 5) from
        /// GlobalVars.GlobalCustomer, which must be set when such a line exists; other lines keep
        /// their stored values. Example: TotalIncome 200, global discount 10% and holding rate 25%
        /// give round(180 × 0.25) = 45.
        /// </summary>
        public decimal TotalHoldingTaxes
        {
            get
            {
                return _groupedList.Select(o =>
                {
                    if (o.ItemType == 5) //se for serviço calcula a retenção.
                    {
                        o.HoldingTaxValue = GlobalVars.GlobalCustomer.HoldingTaxAmount;
                        o.TotalHoldingTaxes = Math.Round((o.TotalIncome - (o.TotalIncome * (RalnoRa.Utils.GlobalVars.GlobalDiscountPercentage / 100))) * (GlobalVars.GlobalCustomer.HoldingTaxAmount / 100), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    }
                    return o;
                }).Sum(x => x.TotalHoldingTaxes);
            }
        }

        /// <summary>
        /// Computed afresh by DocumentBodyBO from the grouped lines on every read, so Total and
        /// SaveGrandValues each trigger a new calculation.
        /// </summary>
        public decimal TotalServiceTax {
            get {
                return DocumentBodyBO.GetInstance().CalculateServiceTax(_groupedList, false, false);
            }
        }
        /// <summary>
        /// Sums the totals of type 10 lines; an empty or null list gives 0.
        /// </summary>
        public decimal TotalShipmentCosts
        {
            get
            {
                decimal total = 0;
                if (_groupedList != null && _groupedList.Count > 0)
                    total = _groupedList.Where(o => o.ItemType == 10).Sum(o => o.Total);
                return total;
            }
        }
        /// <summary>
        /// Saved service tax plus the live one, as for the other Virtual totals.
        /// </summary>
        public decimal VirtualTotalServiceTax { get { return _grandTotalServiceTaxes + TotalServiceTax; } }
        public DocumentBodyBE LastGroupedBody { get { return _lastGroupedBody; } set { _lastGroupedBody = value; } }
        /// <summary>
        /// Exposes the dictionary itself, which may be null before the first campaign discount.
        /// </summary>
        public Dictionary<String, decimal> ItemsToApplyDiscount { get { return _itemToApplyDiscount; } set { _itemToApplyDiscount = value; } }

        // Verifica se existem adiantamentos não fiscais no pedido
        public decimal TotalNonFiscalAdvance { get { return _groupedList.Where(o => o.ItemKeyId == "9017").Sum(o => o.Total); } }
        /// <summary>
        /// Builds a new list on each read holding the "9017" lines whose totals
        /// TotalNonFiscalAdvance adds.
        /// </summary>
        public List<DocumentBodyBE> NonFiscalAdvanceList
        {
            get
            {
                return _groupedList.Where(o => o.ItemKeyId == "9017").ToList();
            }
        }

        // Efectua a contagem de artigos na caixa, convertendo os decimais para inteiros
        public int ItemsCount
        {
            // Types 5, 9, 10, 12, 13, 14 and 15 are not counted, each type 1 line counts as one
            // whatever its quantity, and the rest add their quantity; the sum is truncated toward
            // zero. Example: a type 1 line of 2.5 and another line of 1.7 give 1 + 1.7 = 2.7,
            // returned as 2.
            get
            {
                var _count = new decimal(0);

                if (_groupedList != null)
                {
                    foreach (var item in _groupedList)
                    {
                        if (item.ItemType != 12 && item.ItemType != 5 && item.ItemType != 10 && item.ItemType != 13 && item.ItemType != 15 && item.ItemType != 14 && item.ItemType != 9)
                        {
                            if (item.ItemType == 1)
                                _count += 1;
                            else
                                _count += item.Quantity;
                        }
                    }
                }
                return Convert.ToInt32(Math.Truncate(_count));
            }
        }

        /// <summary>
        /// Rebuilt from the "9017" lines on every read, so it always matches the current order.
        /// </summary>
        public List<InvoicePaymentDetailsBE> InvoicePaymentDetailsList
        {
            get
            {
                return MountInvoicePaymentDetailsList(NonFiscalAdvanceList);
            }
        }

        /// <summary>
        /// Turns each line into one payment detail carrying its currency, rate, payment type and
        /// total, with the mechanism looked up from the payment type; the remaining positional
        /// arguments are fixed zeros and false. A null or empty list gives an empty result.
        /// </summary>
        public List<InvoicePaymentDetailsBE> MountInvoicePaymentDetailsList(List<DocumentBodyBE> list)
        {
            List<InvoicePaymentDetailsBE> _list = new List<InvoicePaymentDetailsBE>();

            PaymentTypeProvider _paymentTypeProvider = new PaymentTypeProvider();

            if (list != null && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    InvoicePaymentDetailsBE _body = new InvoicePaymentDetailsBE(0, 
                                                                        0,
                                                                        0,
                                                                        list[i].CurrencyId,
                                                                        list[i].CurrencyRate,
                                                                        list[i].PaymentType,
                                                                        list[i].Total,
                                                                        _paymentTypeProvider.GetPaymentMechanism(list[i].PaymentType),
                                                                        false,
                                                                        0
                                                                        );
                    _list.Add(_body);
                }
            }

            return _list;
        }


        #region Manutenção
        // Adiciona um documento à caixa
        public void AddDocumentBody(DocumentBodyBE body)
        {
            // SingleOrDefault gives null for an unknown key, which the overload treats as an item
            // that cannot be grouped and that gets no eco-tax, and it throws when two catalogue
            // items share the key.
            var item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == body.ItemKeyId);

            AddDocumentBody(body, item);
        }

        // Adiciona um documento à caixa
        // Nesta versão é efectuado um agrupamento conforme ao artigo e preço
        public void AddDocumentBody(DocumentBodyBE body, ItemBE item)
        {
            // checkBody ends up as the grouped line the new quantity joins, or stays null when a
            // new group has to be started.
            DocumentBodyBE checkBody = null;

            // A menu line (type 4) is zeroed and recalculated first, so its value comes from its
            // menu products rather than its own price.
            if (body.ItemType == 4)
            {
                body.RetailPrice = 0;
                RecalculateBody(body);
            }

            // Unsent cancellations of the same item, excluding menus and deleted ones; a new
            // positive quantity is first used to offset these before any grouping happens.
            List<DocumentBodyBE> cancelList = _newList.Where(o => o.ItemKeyId == body.ItemKeyId 
                                                                && o.ItemType != 4 && 
                                                                o.Quantity < 0 &&
                                                                o.Deleted == false).ToList();
            if (_newList.Count > 0 && cancelList != null && cancelList.Count > 0)
            {
                //verifica se o pai do artigo não foi apagado
                DocumentBodyBE checkParent = _groupedList.LastOrDefault(o => o.ItemKeyId == body.ItemKeyId);

                // A cancellation is kept only while a grouped line for the item still exists; if
                // none does, the cancellations are flagged Deleted and dropped from the working
                // list, though they remain in _newList.
                if (checkParent == null)
                {
                    //o pai não existe por tanto apagam se os artigos do novo documento
                    foreach (DocumentBodyBE bodyTemp in cancelList)
                    {
                        bodyTemp.Deleted = true;
                    }

                    cancelList.Clear();
                }

            }


            //MULTIPLAS CANCELAS_TR
            if (cancelList != null && cancelList.Count > 0)
            {
                // Each cancellation absorbs as much of body.Quantity as it can; once nothing is
                // left the method returns from inside the loop, which also skips the events and
                // the eco-tax step below.
                foreach (DocumentBodyBE checkBodyTemp in cancelList)
                {
                    if (body.Quantity == 0)
                        return;

                    // The cancellation is fully absorbed. Example: cancel -2 then add 3: the
                    // cancel row is deleted, a clone with quantity 2 joins the grouped parent's
                    // ChildList, and 1 is left to add normally.
                    if (Math.Abs(checkBodyTemp.Quantity) <= body.Quantity)
                    {
                        // The cancellation row is taken out of _newList and the temp table, and a
                        // clone with the absolute cancelled quantity and its own empty ChildList
                        // is attached to the grouped line instead, so the cancelled quantity is
                        // shown under that line.
                        _newList.Remove(checkBodyTemp); //remove a quantidade que já existe antigo
                        DocumentBodyBE bodyTempNew = checkBodyTemp.Clone(); //cria um novo body para a nova cancela não ficar ligada ao body antigo (cancela) quando fica sem quantidade.
                        bodyTempNew.ChildList = new List<DocumentBodyBE>();
                        bodyTempNew.Id = 0; //Gera novo Id
                        bodyTempNew.Quantity = Math.Abs(checkBodyTemp.Quantity);//verifica qual as rela quantidade a cancelar TR

                        // The check above cleared cancelList whenever no grouped line for the item
                        // existed, so founBody is found here.
                        DocumentBodyBE founBody = _groupedList.LastOrDefault(o => o.ItemKeyId == body.ItemKeyId); //procura o body associado a cancela TR

                        //MULTIPLAS CANCELAS_TR APAGAR CHILDLIST E MENU 
                        DocumentBodyBO.GetInstance().DbDelete(checkBodyTemp, "TmpDocumentsBodys" + IniFile.Terminal); //removo o da base de dados o body antigo
                        // Menu-type rows (4 and 6) also delete their menu product rows, which
                        // share the same SortLevel in the temp table.
                        if (checkBodyTemp.ItemType == 4 || checkBodyTemp.ItemType == 6)
                            DocumentBodyBO.GetInstance().DeleteMenu("TmpDocumentsBodys" + IniFile.Terminal, checkBodyTemp.SortLevel); //remove os menus relacionados

                        //criar referencia do body(cancela) ao grouped
                        RecalculateBody(bodyTempNew);
                        founBody.ChildList.Add(bodyTempNew); //adiciono o bodyTemp(clone) na childList
                        // Resumming the head counts the new positive child, whose key matches the
                        // head's.
                        RecalculateGroupedBodies(founBody); //manda recalcuar o parent body

                        body.Quantity += checkBodyTemp.Quantity;
                    }
                    else
                    {
                        // The new quantity is smaller than the cancellation, so the cancellation
                        // shrinks instead of going. Example: cancellation -5 and new quantity 2: a
                        // clone of 2 joins the parent's ChildList, the cancellation becomes -3 and
                        // is updated in the temp table, and body.Quantity becomes 0 so nothing
                        // further is added.
                        DocumentBodyBE bodyTempClone = checkBodyTemp.Clone(); //clona o body que fica no parent (para nao ser recalculado)
                        bodyTempClone.Id = 0; //Gera novo Id
                        bodyTempClone.Quantity = body.Quantity;//verifica qual as rela quantidade a cancelar TR
                        checkBodyTemp.Quantity += body.Quantity; //quantidade a cancelar para o body antigo TR (valor negativo)
                        body.Quantity += (-1) * body.Quantity;

                        //recalcula os valore do body antigo cancela TR
                        RecalculateBody(checkBodyTemp);

                        if (checkBodyTemp.Quantity == 0) //verificar se passou a zero, então não faz DBUpdate, mas sim um DBDelete TR
                        {
                            DocumentBodyBO.GetInstance().DbDelete(checkBodyTemp, "TmpDocumentsBodys" + IniFile.Terminal);
                            if (checkBodyTemp.ItemType == 4 || checkBodyTemp.ItemType == 6)
                                DocumentBodyBO.GetInstance().DeleteMenu("TmpDocumentsBodys" + IniFile.Terminal, checkBodyTemp.SortLevel);
                        }
                        else
                            DocumentBodyBO.GetInstance().DbUpdate(checkBodyTemp, "TmpDocumentsBodys" + IniFile.Terminal); //recalcula a cancela não deleta porque a quantidade ainda não é zero TR

                        //criar referencia do body(cancela) ao grouped TD
                        checkBodyTemp.Parent.ChildList.Add(bodyTempClone);
                        // This uses the cancellation's own Parent instead of a lookup, so a
                        // cancellation reaching this branch must carry a Parent.
                        RecalculateGroupedBodies(checkBodyTemp.Parent); //manda recalcuar o parent body TD
                    }
                }
            }//fim multiplascancelas

            // When the last cancellation absorbs the whole quantity, no line is added and no event
            // is raised, yet the eco-tax step after this block still runs.
            if (body.Quantity != 0)
            {
                //MULTIPLAS CANCELAS_TR
                //Faz o recalculo do novo body a TR
                RecalculateBody(body);

                // Grouping is attempted only for catalogue items flagged GroupOnOrders without
                // attributes; a candidate must match key, description, price, discount text and
                // value, bar, creator and SortLevel and still allow changes.
                if (item != null && item.GroupOnOrders == true && item.AttributeInfo.HasAttributes == false)
                {
                    //MULTIPLAS CANCELAS_TR
                    //verifica se já existe algum documento com igual (quantidade positivo, e não tem cancela/ quantidade negativa associada)
                    //Percorro a lista para verificar se o newlist tem já associado um quantidade a cancelar
                    
                    List<DocumentBodyBE> checkDocumentList = _groupedList.Where(o => o.ItemKeyId == body.ItemKeyId
                                                        && o.ItemDescription == body.ItemDescription
                                                        && o.RetailPrice == body.RetailPrice
                                                        && o.Discount == body.Discount
                                                        && o.DiscountValue == body.DiscountValue
                                                        && o.Bar == body.Bar
                                                        && o.CreationUserId == body.CreationUserId
                                                        && o.SortLevel == body.SortLevel
                                                        && o.CanChange == true).ToList();

                    //MULTIPLAS CANCELAS_TR
                    //verifica se já existe algumu associado na lista que ainda não foram enviados os artigos 
                    // checkDocumentList deve possuir apenas é corresponde ao artigo que contém apenas quantidades positivas. DEVE IGNORAR QUE TENHA 
                    // cancelas associados que ainda não são enviadas TR
                    if (checkDocumentList != null && checkDocumentList.Count > 0 && IniFile.TerminalConfiguration.TerminalMisc.KeepTableArrowOrders == true)
                    {
                        // With KeepTableArrowOrders on, candidates are narrowed to lines whose
                        // CreationDate is still DateTime.MinValue.
                        checkDocumentList = checkDocumentList.Where(o => o.CreationDate == DateTime.MinValue).ToList();
                    }


                    //verificando se o parent item (TIPO 3 - Artigo E Preço em Aberto TIPO 8 - Artigo (Quantidade)) no groupedlist(não estão sorlevel acima de 1 e não pode ser envidado) se encontra
                    //como último

                    if (checkDocumentList.Count > 0 && checkDocumentList != null)
                    {
                        // A candidate is used only when no complement line (type 3 or 8) in the
                        // grouped list shares its SortKey; the first such candidate becomes
                        // checkBody and lends its SortKey to the new body, so the new quantity
                        // lands in that group.
                        int i = 0;
                        while (checkDocumentList.Count > i)
                        {
                            DocumentBodyBE lastParent = _groupedList.LastOrDefault(o => o.SortKey == checkDocumentList[i].SortKey && (o.ItemType == 3 || o.ItemType == 8));

                            //caso encontre e seja null a adicionar o artigo vai para a posição do artigo na checkdocument
                            if (lastParent == null)
                            {
                                checkBody = checkDocumentList[i]; //body encontrado
                                body.SortKey = checkBody.SortKey;
                                break;//tal som parent por tanto adiciona o artigo nessa posição
                            }

                            i += 1;
                        }
                    }

                    // A SortKey of 0 makes AddBody generate a new unique key for the new group.
                    if (checkBody == null)
                        body.SortKey = 0;  //sempre que o body contido na checkBody for nullo é gerado um novo sortKey

                }
                else
                    body.SortKey = 0; //sempre que um artigo não pode ser agrupado, é gerado um novo sortKey

                // New group: a clone of body becomes its first child and is the entry inserted
                // into the temp table and _newList, while body itself is the head shown in the
                // grouped list; body.SortKey is copied back because AddBody may have just
                // generated it.
                if (checkBody == null)
                {
                    //Inciar a um novo documento na lista
                    DocumentBodyBE bodyTemp = new DocumentBodyBE();
                    bodyTemp = body.Clone();
                    bodyTemp.Parent = body;
                    body.ChildList.Add(bodyTemp);

                    AddBody(bodyTemp);

                    body.SortKey = bodyTemp.SortKey;

                    // Inserir diretamente no grouped list se a opção sem grupo estiver activa
                    if (body.SortLevel > 1 && body.ItemType != 4 && body.ItemType != 6)
                    {
                        // Verificar se temos o seu parent já na grouped list, caso aconteça inserimos na sua lista ChildrenMenu, caso contrário será
                        // adicionado na lista grouped quando este aparecer na origem
                        DocumentBodyBE providerBody = null;
                        DocumentBodyBE _body = null;

                        // A menu product (SortLevel above 1, not a menu itself) is not shown on
                        // its own: it joins ChildrenMenu of the first grouped menu head with the
                        // same SortLevel and of the matching child entry found in any grouped
                        // line. With no such head yet, it exists only in the temp table and
                        // _newList.
                        if ((_body = _groupedList.FirstOrDefault(x => x.SortLevel == body.SortLevel && x.SortLevel > 1 && (x.ItemType == 4 || x.ItemType == 6))) != null)
                        {
                            _body.ChildrenMenu.Add(body);

                            // Verificar na lista dos ChildList do object documento se existe a referência para meter após o body sortLevel > 1
                            if ((providerBody = _groupedList.SelectMany(x => x.ChildList).ToList().FirstOrDefault(x => x.SortLevel == body.SortLevel && x.SortLevel > 1 && (x.ItemType == 4 || x.ItemType == 6))) != null)
                                providerBody.ChildrenMenu.Add(body);
                        }
                    }
                    else
                    {
                        // The condition holds for any SortLevel of zero or more, so only a
                        // negative SortLevel together with type 0 and price 0 keeps the head out
                        // of the grouped list.
                        if (body.SortLevel >= 0 || body.ItemType != 0 || body.RetailPrice != 0)
                            _groupedList.Add(body);
                    }

                    _lastGroupedBody = body;
                }
                //caso já exista igual e que não tenha a alterar
                else
                {
                    // Joining an existing group: body becomes a child of checkBody, UpdateBody
                    // either adds the quantity to an unsent entry with the same key, description,
                    // price, discount and SortKey or records a new entry, and the head is then
                    // resummed.
                    body.Parent = checkBody;
                    UpdateBody(body, body.Quantity);
                    RecalculateGroupedBodies(checkBody);

                    _lastGroupedBody = checkBody;
                }

                // Events fire only after the lists are updated, so handlers see the new totals;
                // ItemAdded receives body, which is a head for a new group and a child for a
                // joined one.
                OnListChanged(this, new EventArgs());
                OnItemAdded(body,item);
            }

            // Aplicar Ecotaxa ao produto
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.AllowSalesWithEcoTax)
                ApplyEcotaxToBody(body, item);
        }

        // Remove um item da caixa ou anula se tiver permissões
        // Nesta versão é efectuado um agrupamento conforme ao artigo e preço
        public void RemoveFromDocumentBody(UserBE currentUser, DocumentBodyBE body, decimal quantityToRemove)
        {
            // Works on the absolute amount, so a negative argument removes the same quantity as a
            // positive one.
            quantityToRemove = Math.Abs(quantityToRemove);

            // A null user means the current user looked up by CurrentUserId; that id must be in
            // the employee list, since RegisterCancel is read next.
            if (currentUser == null)
                currentUser = GlobalVars.GlobalListEmployee.SingleOrDefault(o => o.Id == CurrentUserId);

            // Verificar se o colaborador não tem permissões para eliminar e não se encontra a eliminar nenhum produto que não tenha sido
            // anteriormente adicionado nesta mesma sessão, neste mesmo Id de Mesa
            if (currentUser.RegisterCancel == false)
            {
                // Without RegisterCancel a user may only take back quantities still unsent with
                // the same key, description, price and equivalent discount. Their quantities are
                // subtracted, negative ones raising the need, and translated message 57 is thrown
                // if anything remains. Example: removing 3 with unsent entries of 2 and 1 passes;
                // removing 4 throws.
                decimal _totalQuantity = quantityToRemove;

                if (_newList.Count > 0)
                {
                    foreach (DocumentBodyBE checkBody in _newList)
                    {
                        //verifica se já não existiu alteração ao novo body(zonaserviço,mesa,etc...) e retira a quantidade a efectuar na validação
                        if (checkBody.ItemKeyId == body.ItemKeyId && checkBody.ItemDescription == body.ItemDescription && checkBody.RetailPrice == body.RetailPrice && StringUtils.CompareDiscountString(checkBody.Discount, body.Discount))
                        {
                            _totalQuantity -= checkBody.Quantity;
                        }

                        if (_totalQuantity <= 0)
                            break;
                    }
                }
                
                if (_totalQuantity > 0)
                    throw new Exception(Language.Translate(57));
            }

            //procura todos os artigos que:
            //Item key id for igual
            //Sort key for também igual (se existir sortKey a 0 caí no Artigos Normais)
            // e efectua a eliminação das quantidades pretendidas
            List<DocumentBodyBE> checkDocumentList = _newList.Where(o => o.ItemKeyId == body.ItemKeyId
                                                                && o.SortKey == body.SortKey
                                                                && o.Quantity > 0).ToList();

            // First pass: unsent positive entries with the same key and SortKey, each giving up as
            // much as it holds. Example: removing 5 from entries of 3 and 4 sends -3 to the first
            // and -2 to the second, leaving quantityToRemove at -2, which ends the method.
            if (checkDocumentList != null && checkDocumentList.Count > 0)
            {
                foreach (DocumentBodyBE bodyTemp in checkDocumentList)
                {
                    if (quantityToRemove <= 0)
                        break;

                    //coloca o motivo anulação
                    bodyTemp.ReasonsCancellation = body.ReasonsCancellation;

                    decimal oldQtd = quantityToRemove;
                    quantityToRemove -= bodyTemp.Quantity;

                    if (oldQtd > bodyTemp.Quantity)
                        UpdateBody(bodyTemp, ((-1) * bodyTemp.Quantity));
                    else
                        UpdateBody(bodyTemp, ((-1) * oldQtd));
                }
            }

            // Each pass ends the same way once the amount is covered: campaign prices are checked
            // again for the item and both events fire before returning.
            if (quantityToRemove <= 0)
            {
                VerifyCampaignPrices(body); // Verifica se o artigo estava associado a uma campanha e reverte os seus preços
                OnListChanged(this, new EventArgs());
                OnItemRemoved(body);
                return;
            }

            //verifica a lista e para artigos que tenham a mesma Key, mesma descrição, mesmo preço,mesmo discount para efectuar a anulação
            checkDocumentList = _newList.Where(o => o.ItemKeyId == body.ItemKeyId
                                                                && o.ItemDescription == body.ItemDescription
                                                                && o.RetailPrice == body.RetailPrice
                                                                && StringUtils.CompareDiscountString(o.Discount, body.Discount)
                                                                && o.Quantity > 0).ToList();
            
            // Second pass: any SortKey, but the same description, price and equivalent discount,
            // catching unsent entries that were grouped under another key.
            if (checkDocumentList != null && checkDocumentList.Count > 0)
            {
                foreach (DocumentBodyBE bodyTemp in checkDocumentList)
                {
                    if (quantityToRemove <= 0)
                        break;

                    //coloca o motivo anulação
                    bodyTemp.ReasonsCancellation = body.ReasonsCancellation;
                    
                    decimal oldQtd = quantityToRemove;
                    quantityToRemove -= bodyTemp.Quantity;
                    
                    if (oldQtd > bodyTemp.Quantity)
                        UpdateBody(bodyTemp, ((-1) * bodyTemp.Quantity));
                    else
                        UpdateBody(bodyTemp, ((-1) * oldQtd));
                }
            }

            if (quantityToRemove <= 0)
            {
                VerifyCampaignPrices(body); 
                OnListChanged(this, new EventArgs());
                OnItemRemoved(body);
                return;
            }
            
            // Reaching this point means sent quantities must be cancelled, which needs Supervisor,
            // Manager or RegisterCancel.
            if(currentUser == null || ((currentUser.Supervisor == false &&
                currentUser.Manager == false &&
                currentUser.RegisterCancel == false)))
                throw new Exception(Language.Translate(57));

            // Sent quantities come from the grouped line's children, newest first, in three
            // widening passes: same creator and bar, then same creator, then anyone. body must be
            // present in the grouped tree, since the found line's ChildList is read directly.
            DocumentBodyBE founBody = FindBodyInList(_groupedList, body);
            // A global bar of 0 falls back to the terminal's configured bar, as AddBody does.
            int currentBar = GlobalVars.GlobalBar;
            if (currentBar == 0)
                currentBar = IniFile.TerminalConfiguration.Bar;

            List<DocumentBodyBE> list;

            list = founBody.ChildList
                .Where(o => o.ItemKeyId == founBody.ItemKeyId &&
                            o.CreationUserId == CurrentUserId &&
                            o.Bar == currentBar)
                .OrderByDescending(o => o.CreationDate)
                .ToList();

            // For a sent child, UpdateBody with a negative amount reduces the child and records a
            // new negative entry in _newList and the temp table, which is how a cancellation of a
            // sent quantity is stored.
            foreach (DocumentBodyBE checkBody in list)
            {
                if (quantityToRemove <= 0)
                    break;

                checkBody.ReasonsCancellation = body.ReasonsCancellation;
                
                decimal oldQtd = quantityToRemove;
                quantityToRemove -= checkBody.Quantity;

                if (oldQtd > checkBody.Quantity)
                    UpdateBody(checkBody, ((-1) * checkBody.Quantity));
                else
                    UpdateBody(checkBody, ((-1) * oldQtd));
            }
            
            if (quantityToRemove <= 0)
            {
                VerifyCampaignPrices(body);
                OnListChanged(this, new EventArgs());
                OnItemRemoved(body);
                return;
            }

            // Same as the previous pass without the bar condition, so entries this user made at
            // another bar are cancelled next.
            list = founBody.ChildList
                .Where(o => o.ItemKeyId == founBody.ItemKeyId &&
                            o.CreationUserId == CurrentUserId)
                .OrderByDescending(o => o.CreationDate)
                .ToList();

            foreach (DocumentBodyBE checkBody in list)
            {
                if (quantityToRemove <= 0)
                    break;

                decimal oldQtd = quantityToRemove;
                quantityToRemove -= checkBody.Quantity;

                if (oldQtd > checkBody.Quantity)
                    UpdateBody(checkBody, ((-1) * checkBody.Quantity));
                else
                    UpdateBody(checkBody, ((-1) * oldQtd));
            }
            
            if (quantityToRemove <= 0)
            {
                VerifyCampaignPrices(body);
                OnListChanged(this, new EventArgs());
                OnItemRemoved(body);
                return;
            }
            
            // Last pass takes any creator.
            list = founBody.ChildList
                .Where(o => o.ItemKeyId == founBody.ItemKeyId)
                .OrderByDescending(o => o.CreationDate)
                .ToList();
            // Any amount beyond what the children hold is not removed; the method still ends with
            // the campaign check and both events.
            if (list.Count > 0)
            {
                foreach (DocumentBodyBE checkBody in list)
                {
                    if (quantityToRemove <= 0)
                        break;

                    decimal oldQtd = quantityToRemove;
                    quantityToRemove -= checkBody.Quantity;

                    if (oldQtd > checkBody.Quantity)
                        UpdateBody(checkBody, ((-1) * checkBody.Quantity));
                    else
                        UpdateBody(checkBody, ((-1) * oldQtd));
                }
            }

            VerifyCampaignPrices(body);
            
            OnListChanged(this, new EventArgs());
            OnItemRemoved(body);

        }

        // Verifica se o artigo estava associado a uma campanha e reverte os seus preços
        public void VerifyCampaignPrices(DocumentBodyBE body)
        {
            // Only items with an active campaign whose required quantity is positive and that
            // exist in the catalogue go further; campaigns are then walked in list order and the
            // first one with a matching rule decides.
            bool afterQuantity;
            decimal campaignQuantity = 0;
            ItemBE itemBE = null;

            if (ItemHasActiveCampaign(body.ItemKeyId, out afterQuantity, out campaignQuantity))
            {
                if (campaignQuantity <= 0)
                    return;
                itemBE = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == body.ItemKeyId);
            }

            if (itemBE == null)
                return;

            decimal discount = 0;
            var config = GlobalVars.GlobalXConfigBE;

            DateTime dateToVerify;
            if (GlobalVars.GlobalListCampaign.Count > 0)
            {
                foreach (SalesPromoBE campaign in GlobalVars.GlobalListCampaign)
                {
                    // Dates are compared by day only and inclusively, so a campaign running from
                    // day 1 to day 3 is active all through days 1, 2 and 3.
                    dateToVerify = new DateTime(config.SessionDate.Year, config.SessionDate.Month, config.SessionDate.Day, 0, 0, 0);
                    DateTime initialDate = new DateTime(campaign.InitialDate.Date.Year, campaign.InitialDate.Date.Month, campaign.InitialDate.Date.Day, 0, 0, 0);
                    DateTime endDate = new DateTime(campaign.EndDate.Date.Year, campaign.EndDate.Date.Month, campaign.EndDate.Date.Day, 0, 0, 0);

                    if (dateToVerify >= initialDate && dateToVerify <= endDate) // verify if campaign is active
                    {
                        // An empty TerminalList makes the campaign apply to every terminal.
                        if (campaign.TerminalList.Contains(IniFile.Terminal.ToString()) || campaign.TerminalList.Length == 0) // true if campaign is for this terminal or for all terminals
                        {
                            // procura a promoção associada ao item
                            decimal totalQuantity = GetBoardQuantityOfItemByKeyId(GlobalVars.GlobalBoardNumber, itemBE);

                            // An item rule whose minimum is met by the board quantity wins first,
                            // then a family rule; either applies its percentage through
                            // ApplyItemCampaignDiscounts and stops the search.
                            if (campaign.PromoItems.Any(x => x.Id == itemBE.KeyId && x.Type == PromoType.Item && x.Quantity <= totalQuantity))
                            {
                                PromoItemBE itemPromo = campaign.PromoItems.FirstOrDefault(x => x.Id == itemBE.KeyId && x.Type == PromoType.Item);
                                discount = itemPromo.Percentage;
                                ApplyItemCampaignDiscounts(itemBE, discount);
                                break;
                            }

                            if (campaign.PromoItems.Any(x => x.Id == itemBE.GroupId.ToString() && x.Type == PromoType.Family && x.Quantity <= totalQuantity))
                            {
                                PromoItemBE itemPromo = campaign.PromoItems.FirstOrDefault(x => x.Id == itemBE.GroupId.ToString() && x.Type == PromoType.Family);
                                discount = itemPromo.Percentage;
                                ApplyItemCampaignDiscounts(itemBE, discount);
                                break;
                            }

                            // A family rule not met by the item alone is tested against the whole
                            // family's board quantity, using the item's own rule when one exists
                            // and the family rule otherwise.
                            if (campaign.PromoItems.Any(x => x.Id == itemBE.GroupId.ToString() && x.Type == PromoType.Family))
                            {
                                decimal familyQuantigy = GetBoardQuantityOfItemByGroupId(GlobalVars.GlobalBoardNumber, itemBE.GroupId);

                                PromoItemBE itemFamily = campaign.PromoItems.FirstOrDefault(x => x.Id == itemBE.KeyId && x.Type == PromoType.Item);
                                if (itemFamily == null)
                                    itemFamily = campaign.PromoItems.FirstOrDefault(x => x.Id == itemBE.GroupId.ToString() && x.Type == PromoType.Family);

                                if (itemFamily != null && itemFamily.Quantity <= familyQuantigy)
                                {
                                    discount = itemFamily.Percentage;
                                    ApplyItemCampaignDiscounts(itemBE, itemFamily.Percentage);
                                    // When the rule is not AfterQuantity, the percentage also goes
                                    // to every grouped line of the same family.
                                    if (!itemFamily.AfterQuantity)
                                    {
                                        var itemList = _groupedList.Where(o => o.ItemGroupId == itemBE.GroupId);
                                        ItemBE companionItemBE = null;
                                        foreach (var documentBody in itemList)
                                        {
                                            companionItemBE = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId.Equals(documentBody.ItemKeyId, StringComparison.InvariantCultureIgnoreCase));
                                            if (companionItemBE != null)
                                                ApplyItemCampaignDiscounts(companionItemBE, itemFamily.Percentage);
                                        }
                                    }
                                    
                                }
                                else
                                {
                                    // Rule no longer met: each family item on the order gets a 0%
                                    // discount, and itemFamilyKeys stops a key being reset twice,
                                    // since ApplyItemCampaignDiscounts already updates every line
                                    // with that key.
                                    var itemFamilyKeys = new List<string>();

                                    foreach (var documentBody in _groupedList)
                                    {
                                        if (documentBody.ItemGroupId == body.ItemGroupId && !itemFamilyKeys.Contains(documentBody.ItemKeyId))
                                        {
                                            var itemFamilyBE = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == documentBody.ItemKeyId);
                                            if (itemFamilyBE != null)
                                            {
                                                ApplyItemCampaignDiscounts(itemFamilyBE, 0);
                                                itemFamilyKeys.Add(itemFamilyBE.KeyId);
                                            }
                                        }
                                    }
                                }
                                break;
                            }

                        }
                    }
                }
            }
        }

        // Adicionar artigos complementares que são sempre folha directa do artigo principal
        public void AddComplement(DocumentBodyBE parentBody, string complementKeyId, decimal quantity)
        {
            // SingleOrDefault throws when two catalogue items share the key and returns null for
            // an unknown one.
            var item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == complementKeyId);
            AddComplement(parentBody, item, quantity);
        }

        // Adicionar artigos complementares que são sempre folha directa do artigo principal
        public void AddComplement(DocumentBodyBE parentBody, ItemBE complement, decimal quantity)
        {
            // A complement is an entry at SortLevel 1 with price 0 that shares its parent line's
            // SortKey, which ReorderGroupedList uses to place type 3 and 8 lines right after their
            // parent.
            DocumentBodyBE checkDocument = null;
            DocumentBodyBE checkDocumentNotGrouped = null;
            DocumentBodyBE newDoc = null;
            int lastSortKey = 0;
            int itemGroupId = 0;
            int sortLevel = 1;

            // Aberto com base em outro documento
            if (parentBody != null)
            {
                itemGroupId = parentBody.ItemGroupId;

                // A parent at a SortLevel other than 1 lends its own SortKey; at level 1 the key
                // comes from the parent's last child through GetLastBodySortKey, which returns 0
                // for a parent outside the grouped list, and a new unique key is generated further
                // down.
                if (parentBody.SortLevel != 1)
                    lastSortKey = parentBody.SortKey; // Verificar se o SortLevel é diferente de 1, caso seja não tentar gerar novo lastSortKey
                else
                    lastSortKey = GetLastBodySortKey(parentBody); // Ir buscar o Sortkey o último ChildLevel
                
                // An unsent entry of the same complement under that SortKey takes the quantity
                // instead of a new entry being created; the last such entry is used.
                var docTemp = _newList.Where(o => o.ItemKeyId == complement.KeyId
                    && o.ItemDescription == complement.Description
                    && o.SortKey == lastSortKey).ToList();

                if(docTemp != null && docTemp.Count > 0)
                    checkDocument = docTemp[docTemp.Count - 1];

                // Caso body principal exista na list de novos lançamentos efectuar o somatório de quantidades do body inicial
                if (checkDocument != null)
                {
                    checkDocument.Quantity += quantity;

                    // A quantity brought to 0 detaches the entry through RemoveBodyFromList and
                    // deletes its temp row; otherwise the new quantity is saved. Example: quantity
                    // -1 on an entry of 1 removes it.
                    if (checkDocument.Quantity == 0)
                    {
                        RemoveBodyFromList(_newList, checkDocument);
                        RemoveBodyFromList(parentBody.ChildList, checkDocument);

                        DocumentBodyBO.GetInstance().DbDelete(checkDocument, "TmpDocumentsBodys" + IniFile.Terminal);
                        if (checkDocument.ItemType == 4)
                            DocumentBodyBO.GetInstance().DeleteMenu("TmpDocumentsBodys" + IniFile.Terminal, checkDocument.SortLevel);
                    }
                    else
                    {
                        DocumentBodyBO.GetInstance().DbUpdate(checkDocument, "TmpDocumentsBodys" + IniFile.Terminal);
                    }
                    
                    // Both paths end by reordering, so complements stay right after their parent.
                    ReorderGroupedList();
                    return;
                }
            }
            else
            {
                // Without a parent, an unsent entry with the same key and description is reused
                // only when the complement is flagged GroupOnOrders.
                checkDocumentNotGrouped = _newList.LastOrDefault(o => { bool required = true; return o.ItemKeyId == complement.KeyId && o.ItemDescription == complement.Description && complement.GroupOnOrders == required; });
            }

            // Adiciona o artigo directamente na documentação do artigo principal
            if (checkDocumentNotGrouped != null)
            {
                checkDocumentNotGrouped.Quantity += quantity;
                DocumentBodyBO.GetInstance().DbUpdate(checkDocumentNotGrouped, "TmpDocumentsBodys" + IniFile.Terminal);
            }
            else
            {
                // A new complement row takes the parent's SortKey or a generated one, the parent's
                // family when it has one, price 0, the effective bar and the current user, and a
                // clone of itself as its only child so it can act as a grouped head.
                newDoc = new DocumentBodyBE();

                newDoc.Id = 0; // Gera novo Id
                newDoc.SaleZoneAreaObjectId = GlobalVars.GlobalBoardNumber;
                if (lastSortKey > 0)
                    newDoc.SortKey = lastSortKey; // Caso exista usa o SortKey recebido
                else
                    newDoc.SortKey = StringUtils.GetUniqueId(); // Gera sortKey
                
                if (itemGroupId > 0)
                    newDoc.ItemGroupId = itemGroupId;
                else
                    newDoc.ItemGroupId = complement.GroupId;
                newDoc.ItemKeyId = complement.KeyId;
                newDoc.ItemDescription = complement.Description;
                newDoc.ItemType = complement.ItemType;
                newDoc.SortLevel = sortLevel;
                newDoc.RetailPrice = 0;
                newDoc.Quantity = quantity;
                newDoc.CreationUserId = CurrentUserId;
                newDoc.Terminal = IniFile.Terminal;
                if (GlobalVars.GlobalBar > 0)
                    newDoc.Bar = GlobalVars.GlobalBar;
                else
                    newDoc.Bar = IniFile.TerminalConfiguration.Bar;
                newDoc.SortNumber = 1;
                newDoc.Discount = "";

                newDoc.ChildList.Add(newDoc.Clone());

                //insere na base de dados nas tabelas temporárias do modo a que se for desligado nao seja perdido
                DocumentBodyBO.GetInstance().DbInsert(newDoc, "TmpDocumentsBodys" + IniFile.Terminal);

                // Unlike AddDocumentBody, the head itself goes into the temp table and _newList
                // while its clone only sits in ChildList; with sortLevel fixed at 1 the row also
                // always enters the grouped list.
                _newList.Add(newDoc);

                // O artigo único directo por adicionar é root, deve ser de imediato colocado no grouped
                // para aparecer na caixa do contrário apenas será adicionado pela função ReorderedGroupedList
                // a embaixo do documento com o SORTKEY associado
                if (newDoc.SortLevel == 1)
                    _groupedList.Add(newDoc);
            }

            ReorderGroupedList();
        }

        public DocumentBodyBE GetBodyWithItem(string itemKeyId)
        {
            // A global bar of 0 falls back to the terminal's bar before delegating.
            var bar = GlobalVars.GlobalBar;
            if (bar == 0)
                bar = IniFile.TerminalConfiguration.Bar;
            return GetBodyWithItem(itemKeyId, CurrentUserId, bar);
        }

        public DocumentBodyBE GetBodyWithItem(string itemKeyId, int employeeId)
        {
            var bar = GlobalVars.GlobalBar;
            if (bar == 0)
                bar = IniFile.TerminalConfiguration.Bar;
            return GetBodyWithItem(itemKeyId, employeeId, bar);
        }

        /// <summary>
        /// Takes the last grouped line with the key and returns the last entry of its ChildList, or
        /// null when no line has the key.
        /// </summary>
        public DocumentBodyBE GetBodyWithItem(string itemKeyId, int employeeId, int bar)
        {
            int result = _groupedList.FindLastIndex(o => o.ItemKeyId == itemKeyId);
            if(result > -1)
                return _groupedList[result].ChildList[_groupedList[result].ChildList.Count - 1];
            return null;
        }

        /// <summary>
        /// Only the first element of the list is examined: if it has children the search moves into
        /// that child list, otherwise the last element of the current list with the SortKey and a
        /// type other than 3 or 8 is returned. An empty list returns null.
        /// </summary>
        public DocumentBodyBE GetMainItemBodyWithSortKey(List<DocumentBodyBE> list, int sortkeyToFind)
        {
            foreach (DocumentBodyBE childList in list)
            {
                if (childList.ChildList != null && childList.ChildList.Count > 0)
                {
                    return GetMainItemBodyWithSortKey(childList.ChildList, sortkeyToFind);
                }
                return list.LastOrDefault(o => o.SortKey == sortkeyToFind && o.ItemType != 3 && o.ItemType != 8);
            }

            return null;
        }

        #endregion

        #region Manipulação de lista
        // Retorna a lista em edição
        public List<DocumentBodyBE> GetList()
        {
            // Returns the live list; CleanUp and ReorderGroupedList replace the field, so a
            // reference kept across those calls no longer reflects the order.
            return _groupedList;
        }

        /// <summary>
        /// Live list of clones filled by SaveGrandValues; CleanUp does not empty it.
        /// </summary>
        public List<DocumentBodyBE> GetOriginalList()
        {
            return _originalList;
        }

        // Retorna um integer com o ultimo SortKey do body enviado em argumento
        // Se o body mecionado tiver filhos como se uma mesa se tratar, mistura,vai buscar ao último filho
        public int GetLastBodySortKey(DocumentBodyBE body)
        {
            // Returns the last child's SortKey, the body's own when it has no children, or 0 when
            // body is not a grouped line.
            int bodyIndex = _groupedList.IndexOf(body);

            if (bodyIndex > -1)
            {
                if (_groupedList[bodyIndex].ChildList != null && _groupedList[bodyIndex].ChildList.Count > 0)
                    return _groupedList[bodyIndex].ChildList[_groupedList[bodyIndex].ChildList.Count - 1].SortKey;
                else
                    return _groupedList[bodyIndex].SortKey;
            }

            return 0;
        }
        #endregion

        #region Alteração de dados
        // Actualiza os descontos de cada artigo
        public void UpdateDiscounts(decimal percentage)
        {
            // Sets DiscountValue on every child and recalculates it, then resums each head through
            // RecalculateGroupedBodies; nothing is written to the database.
            for (int i = 0; i < _groupedList.Count; i++)
            {
                foreach (var child in _groupedList[i].ChildList)
                {
                    child.DiscountValue = percentage;
                    RecalculateBody(child);
                }
                RecalculateGroupedBodies(_groupedList[i]);
            }
        }

        /// <summary>
        /// CleanUp discards the previous lists without saving totals, and an empty input returns
        /// before ListChanged, leaving an empty order with no event.
        /// </summary>
        public void LoadCurrentOrder(List<DocumentBodyBE> list)
        {
            CleanUp();

            if (list == null || list.Count <= 0)
                return;

            // Each row passes as new, so it lands in _newList with this terminal, bar and user
            // stamped on it, but no row is inserted into the database here.
            foreach (var body in list)
            {
                // Caso SortLevel > 1 e não é produto de menu ignorar pois não apresenta no grouped
                if (body.SortLevel > 1 && body.ItemType != 4)
                    continue;

                AddBodyToActiveOrder(body, true);
            }

            // Reordena a lista para meter os complementos na posição do parent
            ReorderGroupedList();

            OnListChanged(this, new EventArgs());
        }

        /// <summary>
        /// Same shape as LoadCurrentOrder, but rows are not marked new, so nothing enters _newList
        /// and sent lines cannot be taken back without cancel rights.
        /// </summary>
        public void LoadSentOrders(List<DocumentBodyBE> list)
        {
            CleanUp();
            if (list == null || list.Count <= 0)
                return;
            DocumentBodyBE checkBody;
            foreach (var body in list)
            {
                // Caso SortLevel > 1 e não é produto de menu ignorar pois não apresenta no grouped
                if (body.SortLevel > 1 && body.ItemType != 4)
                {
                    // Caso body seja um complemento adiciona o total dele no total do artigo principal
                    checkBody = _groupedList.FirstOrDefault(o => o.SortLevel == body.SortLevel && body.ItemType == 4);
                    if (checkBody != null)
                        checkBody.Total += body.Total; // Ir buscar o valor de suplemento também
                    
                    continue;
                }

                AddBodyToActiveOrder(body, false);
            }
            // Reordena a lista para meter os complementos na posição do parent
            ReorderGroupedList();

            OnListChanged(this, new EventArgs());
        }

        public void AddBodyToActiveOrder(DocumentBodyBE b, bool isNew)
        {
            // Grouping mirrors AddDocumentBody: only GroupOnOrders items without attributes that
            // are not "9017" and not menus (types 4 and 6) can join an existing line.
            var item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == b.ItemKeyId);
            DocumentBodyBE checkBody = null;
            if (item != null && item.GroupOnOrders && item.KeyId != "9017" && item.ItemType != 4 && item.ItemType != 6 && item.AttributeInfo.HasAttributes == false)
            {
                // Verificar se temos os identicos na seguinte lista, caso verdadeiro inserimos o artigo dentro da sua lista de elementos da documentbody
                // de cada body na lista sendo colocado como ParentKey da sua posição
                if (item.ItemType == 3 || item.ItemType == 8) // Caso de incrementar quantidade ou artigo a preço em aberto
                    checkBody = _groupedList.LastOrDefault(o => o.ItemKeyId == b.ItemKeyId && o.ItemDescription == b.ItemDescription && o.SortKey == b.SortKey);
                else
                {
                    // Complement types 3 and 8 join the last line with the same key, description
                    // and SortKey; other items need matching price, description, discount text and
                    // CanChange, and a candidate whose SortKey is shared by a type 3 or 8 line is
                    // passed over.
                    var checkList = _groupedList.Where(o => o.ItemKeyId == b.ItemKeyId &&
                        o.RetailPrice == b.RetailPrice &&
                        o.ItemDescription == b.ItemDescription &&
                        o.Discount == b.Discount &&
                        o.CanChange == true).ToList();

                    // Verificando se o parent item está dentro da lista como last, se sim insere o parent na posição correcta
                    if (checkList != null && checkList.Count > 0)
                    {
                        int i = 0;
                        while (checkList.Count > i)
                        {
                            // Se o body não for last da lista insere na posição do body
                            // ele pode estar antes do last porque como não tem grupo de cancelamento, a ordem fica do inicio até ao fim(do artigo eliminado)
                            DocumentBodyBE lastDocument = _groupedList.LastOrDefault(o => o.SortKey == checkList[i].SortKey && (o.ItemType == 3 || o.ItemType == 8));
                            if (lastDocument == null)
                            {
                                checkBody = checkList[i]; //body encontrado
                                break;//o body não é last por tanto adiciona na posição
                            }

                            i += 1;
                        }
                    }
                }
            }
                
            // Caso tenha encontrado o body na lista grouped coloca este artigo na sua lista Filhos e posteriormente recalcula totais
            if (checkBody != null)
            {
                // b joins as a child; when new, it is stamped with this terminal, the effective
                // bar and the current user and listed in _newList.
                b.Parent = checkBody;
                checkBody.ChildList.Add(b);

                if (isNew)
                {
                    // Provisionario vendas pendentes
                    b.Terminal = IniFile.Terminal;
                    if (GlobalVars.GlobalBar > 0)
                        b.Bar = GlobalVars.GlobalBar;
                    else
                        b.Bar = IniFile.TerminalConfiguration.Bar;
                    b.CreationUserId = CurrentUserId;

                    _newList.Add(b);
                }

                RecalculateGroupedBodies(checkBody);
            }
            else
            {
                // Caso artigo seja "incrementação de quantidade/preço em aberto", ou esteja parametrizado a sem grupo
                // adiciona este artigo a sua lista de artigos na caixa (grouped list)
                DocumentBodyBE bodyToAdd = b.Clone();
                // Otherwise b becomes a head: a clone of it is its first child, holds the _newList
                // entry when new, and receives b's menu products in its ChildrenMenu so the head's
                // menu cost can be rebuilt from its children.
                bodyToAdd.Parent = b;

                // No caso de ser produto de menus verificar se este já tem os Children associados
                bodyToAdd.ChildrenMenu.AddRange(b.ChildrenMenu);

                b.ChildList.Add(bodyToAdd);

                if (isNew)
                {
                    // Provisionario vendas pendentes
                    bodyToAdd.Terminal = IniFile.Terminal;
                    if (GlobalVars.GlobalBar > 0)
                        bodyToAdd.Bar = GlobalVars.GlobalBar;
                    else
                        bodyToAdd.Bar = IniFile.TerminalConfiguration.Bar;
                    bodyToAdd.CreationUserId = CurrentUserId;

                    _newList.Add(bodyToAdd);
                }

                _groupedList.Add(b); // Adiciona o artigo original na qual o qual os seus filhos vão ser colocados
            }
        }

        // Mudar o preço de um artigo na lista Grouped
        // NOTA: Esta função deve ser evitada sempre que possivel devido à performance
        public void ChangeBodyRetailPrice(DocumentBodyBE body, decimal newRetailPrice)
        {
            // Targets grouped lines with the same key, price, creator, bar and SortKey. For a
            // menu, the new price is spread over the priced menu products in proportion to their
            // current price times quantity.
            List<DocumentBodyBE> list = _groupedList.Where(o => o.ItemKeyId == body.ItemKeyId
                && o.RetailPrice == body.RetailPrice
                && o.CreationUserId == body.CreationUserId
                && o.Bar == body.Bar
                && o.SortKey == body.SortKey).ToList();

            if (body.ItemType == 4) // Caso "Menu"
            {
                // O calculo do custo dos menus é efectuado sempre em cada body por tanto calculo inicial retorna o valor à cobrar por artigo
                decimal totalMenuFinalPrice = 0;
                decimal valueToApplyInLastItem = 0;
                bool isNew = false;

                for (int i = 0; i < list.Count(); i++)
                {
                    // Verificar se o body é adicionado ou já foi previamente inserido na tabela da base de dados
                    // para decidir a tabela qual efectuar a alteração
                    isNew = _newList.Contains(list[i].ChildList[0]);
                    Console.WriteLine("IsNew? {0}", isNew);

                    // A menu whose products add to zero or less is left unchanged.
                    totalMenuFinalPrice = list[i].ChildrenMenu.Sum(o => o.RetailPrice * o.Quantity);

                    if (totalMenuFinalPrice <= 0)
                        continue;

                    foreach (var menuItem in list[i].ChildrenMenu)
                    {
                        if (menuItem.RetailPrice <= 0) // Caso artigo seja incluído no menu por costumização mas não adicionar preço, não efectuar cálculo
                            continue;
                        // Example: new price 10 over products worth 6 and 3 gives round(60 / 9) =
                        // 6.67 and round(30 / 9) = 3.33, together 10.00.
                        menuItem.RetailPrice = Math.Round((newRetailPrice * menuItem.RetailPrice) / totalMenuFinalPrice, 2);
                        RecalculateBody(menuItem);
                    }

                    // Soma efectuar os recalculos dos preços divididos por produto de menu
                    // no caso algum recalculo ter gerado Lixo na composição de preços de menu efectua-se
                    // a distribuição da diferença no primeiro item do Menu que contem preço
                    valueToApplyInLastItem = list[i].ChildrenMenu.Sum(o => o.RetailPrice * o.Quantity);
                    // Rounding leftovers go to the first priced product. Example: 10 over three
                    // products of 3 gives 3.33 each, 9.99 in all, so the first becomes 3.34.
                    valueToApplyInLastItem = newRetailPrice - valueToApplyInLastItem;
                    if (valueToApplyInLastItem != 0)
                    {
                        foreach (var menuItem in list[i].ChildrenMenu)
                        {
                            if (menuItem.RetailPrice > 0)
                            {
                                menuItem.RetailPrice += valueToApplyInLastItem;
                                RecalculateBody(menuItem);
                                break;
                            }
                        }
                    }

                    foreach (var menuItem in list[i].ChildrenMenu)
                    {
                        if (isNew == true)
                            DocumentBodyBO.GetInstance().DbUpdate(menuItem, "TmpDocumentsBodys" + IniFile.Terminal);
                        else
                            DocumentBodyBO.GetInstance().DbUpdate(menuItem, "TmpDocumentsTables");
                    }
                }
            }
            else
            {
                // Verificar se a parametrização dos terminais é com preços com iva incluído, nesse caso
                // deve converter o preço antes de ser gravado (usamos retail price)
                if (IniFile.TerminalConfiguration.PriceIncome == true)
                    newRetailPrice = Math.Round(newRetailPrice * (1 + (body.TaxValue / 100)), 2, MidpointRounding.AwayFromZero);

                // When the terminal works with tax-included prices, the entered price was grossed
                // up first by the line's tax, for example 10 at 23% becomes 12.30. Each head and
                // all its children then take the price, each child is recalculated and saved to
                // the table matching whether it is still unsent, and the head is resummed.
                foreach (DocumentBodyBE checkParent in list)
                {
                    checkParent.RetailPrice = newRetailPrice;
                    foreach (DocumentBodyBE checkBody in checkParent.ChildList)
                    {
                        checkBody.RetailPrice = newRetailPrice;
                        RecalculateBody(checkBody);

                        if (_newList.Contains(checkBody) == true) // Body é novo na sessão
                            DocumentBodyBO.GetInstance().DbUpdate(checkBody, "TmpDocumentsBodys" + IniFile.Terminal);
                        else
                            DocumentBodyBO.GetInstance().DbUpdate(checkBody, "TmpDocumentsTables");
                    }
                    RecalculateGroupedBodies(checkParent);
                }
            }
        }

        // Reset das variáveis de pedido em curso e guarda os dados caso seja pretendido
        public void Clear()
        {
            // SaveGrandValues must come before CleanUp, because it reads the totals and children
            // from the lists that CleanUp replaces; the grand fields and _originalList survive the
            // clear.
            SaveGrandValues();
            CleanUp();
            OnListChanged(this, new EventArgs());
        }

        // Observação de Linha
        public void LineObs(DocumentBodyBE body, String obs)
        {
            // Sets the note on the head and all its children, then rewrites every unsent entry in
            // _newList, not only this line's, and writes the sent children to TmpDocumentsTables.
            List<DocumentBodyBE> childToUpdateTable = new List<DocumentBodyBE>();

            body.Observation = obs;

            foreach (DocumentBodyBE child in body.ChildList)
            {
                child.Observation = obs;

                if (!_newList.Contains(child)) // Body já enviado
                    childToUpdateTable.Add(child);
            }

            foreach (DocumentBodyBE i in _newList)
                DocumentBodyBO.GetInstance().DbUpdate(i, "TmpDocumentsBodys" + IniFile.Terminal);

            foreach (DocumentBodyBE i in childToUpdateTable)
                DocumentBodyBO.GetInstance().DbUpdate(i, "TmpDocumentsTables");
        }

        // Desconto de Linha
        public void LineDiscount(DocumentBodyBE body, decimal discountValue)
        {
            List<DocumentBodyBE> childToUpdateTable = new List<DocumentBodyBE>();
            
            // Decimals whose text runs past 9 characters are rounded to 6 places. Example:
            // 12.3456789, ten characters, becomes 12.345679.
            if(discountValue.ToString().Length > 9)
                discountValue = Math.Round(discountValue, 6, MidpointRounding.AwayFromZero);

            // Children get both the text and numeric forms of the discount and are recalculated;
            // sent ones are collected for TmpDocumentsTables.
            foreach (DocumentBodyBE child in body.ChildList)
            {
                child.Discount = discountValue.ToString();
                child.DiscountPercent1 = discountValue;
                RecalculateBody(child);

                if (!_newList.Contains(child)) // Body já enviado
                    childToUpdateTable.Add(child);
            }
            
            //update da alterção na tmpdocuments caso o a linha já tenha sido enviada TR
            foreach (DocumentBodyBE i in _newList)
            {
                // Every unsent entry except menu products is saved, whatever line it belongs to.
                if (i.SortLevel > 1 && i.ItemType != 4) // Caso artigo seja 'filho' ignorar na re-atribuição de preço pois este suplemento já herdou o valor do principal
                {

                }
                else
                {
                    //actualiza o body em tmpbodys
                    DocumentBodyBO.GetInstance().DbUpdate(i, "TmpDocumentsBodys" + IniFile.Terminal);

                    if (i.ItemType == 4) //caso seja um body do tipo menú actulizar os menús TR
                    {
                        // For unsent menus the menu products are reloaded from the temp table by
                        // SortLevel, given the menu's discount, recalculated and saved, replacing
                        // ChildrenMenu.
                        List<DocumentBodyBE> newMenuItens = RalnoRa.Data.Db.CurrentDatabase.GetMenuComposition("TmpDocumentsBodys" + IniFile.Terminal, i.SortLevel);
                        i.ChildrenMenu.Clear();

                        foreach (DocumentBodyBE menu in newMenuItens)
                        {
                            menu.Discount = i.Discount;
                            menu.DiscountPercent1 = i.DiscountPercent1;
                            RecalculateBody(menu);
                            i.ChildrenMenu.Add(menu);
                            //actualiza o newbody do menu correspondente ao body em tmpbodys
                            DocumentBodyBO.GetInstance().DbUpdate(menu, "TmpDocumentsBodys" + IniFile.Terminal);
                        }
                    }
                }
            }

            //update da alterção na tmpdocumentsTABLE posição normal
            foreach (DocumentBodyBE i in childToUpdateTable)
            {
                // Sent menus keep their ChildrenMenu and have each product updated in
                // TmpDocumentsTables instead of reloaded.
                DocumentBodyBO.GetInstance().DbUpdate(i, "TmpDocumentsTables");

                //update alterção do menu
                if (i.ItemType == 4)
                {
                    foreach (DocumentBodyBE menu in i.ChildrenMenu)
                    {
                        menu.Discount = i.Discount;
                        menu.DiscountPercent1 = i.DiscountPercent1;
                        RecalculateBody(menu);
                        DocumentBodyBO.GetInstance().DbUpdate(menu, "TmpDocumentsTables");
                    }
                }
            }

            // The head is set last, after its children, and its totals come from its own
            // recalculation rather than from RecalculateGroupedBodies.
            body.Discount = discountValue.ToString();
            body.DiscountPercent1 = discountValue;
            RecalculateBody(body);
        }

        #endregion

        #region Validações e Métodos Auxiliares

        /// <summary>
        /// Decides whether the item can be given as an offer. FinalValue returns the part of the
        /// price above the offer's per-item cap or remaining plafond, and FinalQuatity how many of
        /// the requested units qualify, staying 0 when nothing limits them. Counts come from the
        /// saved and live lists together; the first offer that can apply decides, and false is
        /// returned when none does.
        /// </summary>
        public bool ValidateOffer(ItemBE item, decimal ItemPrice, out decimal FinalValue, decimal ItemQnatity, out decimal FinalQuatity)
        {
            var itemProvider = new ItemProvider();

            List<DocumentBodyBE> listBody = new List<DocumentBodyBE>();
            listBody.AddRange(GetOriginalList());
            listBody.AddRange(GetList());

            int bordNumber = GlobalVars.GlobalBoardNumber;
            int barId = GlobalVars.GlobalBar;

            bool result = false;
            decimal finalCalcPrice = ItemPrice;
            FinalValue = 0;
            FinalQuatity = 0;

            // Offers apply only when the running program check passes and the item key is not a
            // reserved PLU.
            if (SolroMex.XDProgram != License.XDProg.XDTouch)
                return false;

            if (itemProvider.VerifyPluReserved(item.KeyId))
                return false;

            if (GlobalVars.GlobalListOfferBE != null && GlobalVars.GlobalListOfferBE.Count > 0)
            {
                List<XConfigOfferSystemBE> listOffer = new List<XConfigOfferSystemBE>();
 
                        
                // An offer matches by bracketed item key or family, or applies to everything when
                // both its ids are "0"; the board number must lie within MinCard and MaxCard, 0
                // meaning open, and the item, family and bar must not be excluded. Example: item
                // key 12 is searched for as "[12]".
                listOffer = GlobalVars.GlobalListOfferBE.Where(Offer => (Offer.ItemKeyId.Contains("[" + item.KeyId + "]") || Offer.GroupId.Contains("[" + item.GroupId.ToString() + "]") || (Offer.GroupId == "0" && Offer.ItemKeyId == "0"))
                    && (Offer.MinCard <= bordNumber || Offer.MinCard == 0) 
                    && (Offer.MaxCard >= bordNumber || Offer.MaxCard == 0) 
                    && Offer.ExcludedItems.Contains("[" + item.KeyId + "]") == false 
                    && Offer.ExcludedGroups.Contains("[" + item.GroupId.ToString() + "]") == false
                    && Offer.ExcludedBars.Contains("[" + barId.ToString() + "]") == false
                    && (Offer.MaxQuantity > 0) &&
                         Offer.Active == true).
                        ToList();

                foreach (var Offer in listOffer)
                {
                    int totalQuantity = 0;
                    decimal totalManualQuantity = 0;

                    // A plafond of 0 is written back as decimal.MaxValue so it no longer limits;
                    // this changes the offer object held in GlobalListOfferBE.
                    Offer.Plafond = (Offer.Plafond == 0) ? decimal.MaxValue : Offer.Plafond;

                    if (Offer.Type == OfferType.Discount)
                    {
                        // Discount offers count every line already flagged as an offer; item
                        // offers count this item's lines and, separately, its flagged ones;
                        // register offers count all lines, minus excluded items and families when
                        // exclusions exist, and all flagged lines. The casts to int truncate
                        // fractional quantities.
                        totalQuantity = (int)listBody.Where(a => a.IsOffer == OfferMethod.Manual || a.IsOffer == OfferMethod.Automatic).Select(a => a.Quantity).Sum();
                    }
                    else if (Offer.Type == OfferType.Item)
                    {
                        totalQuantity = (int)listBody.Where(a => a.ItemKeyId == item.KeyId).Select(a => a.Quantity).Sum();
                        totalManualQuantity = listBody.Where(a => a.ItemKeyId == item.KeyId && (a.IsOffer == OfferMethod.Manual || a.IsOffer == OfferMethod.Automatic)).Select(a => a.Quantity).Sum();
                    }
                    else if (Offer.Type == OfferType.Regist)
                    {
                        if ((Offer.ExcludedGroups.Length > 0 && Offer.ExcludedGroups != "0") || 
                            (Offer.ExcludedItems.Length > 0 && Offer.ExcludedItems != "0"))
                        {
                            totalQuantity = (int)listBody.Where(e => !Offer.ExcludedGroups.Contains("[" + e.ItemGroupId.ToString() + "]")
                                                                     && !Offer.ExcludedItems.Contains("[" + e.ItemKeyId + "]")).
                                                                     Select(e => e.Quantity).
                                                                     Sum();

                            totalManualQuantity = (int)listBody
                                .Where(a => a.IsOffer == OfferMethod.Manual || a.IsOffer == OfferMethod.Automatic)
                                .Select(a => a.Quantity)
                                .Sum();
                        }
                        else
                        {
                            totalQuantity = (int)listBody.Select(a => a.Quantity).Sum();

                            totalManualQuantity = (int)listBody
                                .Where(a => a.IsOffer == OfferMethod.Manual || a.IsOffer == OfferMethod.Automatic)
                                .Select(a => a.Quantity)
                                .Sum();
                        }
                    }
                    else
                        totalQuantity = -1;
                    
                    //-------------------------Validar Discount----------------------------
                    if (Offer.Type == OfferType.Discount && (totalQuantity + 1) <= Offer.MaxQuantity)
                    {
                        // ValueWithDiscount is the value already given away: price times quantity
                        // times discount percentage over flagged lines. Example: one flagged line
                        // of price 5, quantity 2, discount 100 adds 10.
                        decimal ValueWithDiscount = listBody.Where(a => a.IsOffer == OfferMethod.Manual || a.IsOffer == OfferMethod.Automatic).
                            Select(a => a.RetailPrice * a.Quantity * (StringUtils.StringToDecimal(a.Discount) / 100)).
                            Sum();

                        // A price above MaxItemValue, 0 meaning no cap, is offered only up to the
                        // cap, and FinalValue is the part still charged. Example: price 12 and cap
                        // 8 give FinalValue 4 and finalCalcPrice 8.
                        if (ItemPrice > Offer.MaxItemValue && Offer.MaxItemValue != 0)
                        {
                            FinalValue = ItemPrice - Offer.MaxItemValue;
                            finalCalcPrice = ItemPrice - FinalValue;
                        };

                        // With ExcessPlafond set, the excess over the remaining plafond is charged
                        // instead and overrides the cap. Example: 10 already given, price 12 and
                        // plafond 15 give FinalValue 7 and finalCalcPrice 5.
                        if (Offer.ExcessPlafond && ((ValueWithDiscount + ItemPrice) > Offer.Plafond) && Offer.Plafond != 0)
                        {
                            FinalValue = ValueWithDiscount + ItemPrice - Offer.Plafond;
                            finalCalcPrice = ItemPrice - FinalValue;
                        }

                        if (ItemQnatity > 1)
                        {
                            // For several units, the do-while counts how many fit, at least one.
                            // Example: finalCalcPrice 4, ValueWithDiscount 2, plafond 12, nothing
                            // counted yet, MaxQuantity 10 and 3 units: 14 reaches the plafond, the
                            // loop reaches 2 since 4 × 2 + 2 = 10 fits, and stops since 4 × 3 + 2
                            // = 14 does not.
                            if ((finalCalcPrice * ItemQnatity) + ValueWithDiscount >= Offer.Plafond)
                            {
                                FinalQuatity = 0;
                                do
                                {
                                    FinalQuatity++;
                                } while ((finalCalcPrice * (FinalQuatity + 1)) + ValueWithDiscount <= Offer.Plafond && totalQuantity + FinalQuatity + 1 <= Offer.MaxQuantity);
                            }
                            else if (ItemQnatity + totalQuantity > Offer.MaxQuantity)
                            {
                                // Only what is left under MaxQuantity is offered. Example: 3
                                // already, 4 more, maximum 5 gives 2.
                                FinalQuatity = Offer.MaxQuantity - totalQuantity;
                            }

                        }
                        else
                        {
                            // A single unit is refused outright, with both outputs zeroed, when it
                            // would push the given value past the plafond.
                            if (ValueWithDiscount + finalCalcPrice > Offer.Plafond)
                            {
                                FinalQuatity = 0;
                                FinalValue = 0;
                                result = false;
                                break;
                            }
                        }

                        result = true;
                        break;
                    }
                    else if (totalManualQuantity + 1 <= Offer.MaxQuantity && Offer.Type != OfferType.Discount)
                    {
                        // Item and register offers trigger on every Number-th unit, or whenever
                        // more than one unit is asked for. Example: Number 3 with 2 already
                        // counted: the next unit makes 3, and 3 % 3 is 0, so it is offered.
                        if ((totalQuantity + 1) % Offer.Number == 0 || ItemQnatity > 1)
                        {
                            decimal ValueWithDiscount = listBody.Where(a => a.IsOffer == OfferMethod.Manual || a.IsOffer == OfferMethod.Automatic).
                                Select(a => a.RetailPrice * a.Quantity * (StringUtils.StringToDecimal(a.Discount) / 100)).
                                Sum();

                            if (ItemPrice > Offer.MaxItemValue && Offer.MaxItemValue != 0)
                            {
                                FinalValue = ItemPrice - Offer.MaxItemValue;
                                finalCalcPrice = ItemPrice - FinalValue;
                            };

                            if (Offer.ExcessPlafond && ((ValueWithDiscount + ItemPrice) > Offer.Plafond) && Offer.Plafond != 0)
                            {
                                FinalValue = ValueWithDiscount + ItemPrice - Offer.Plafond;
                                finalCalcPrice = ItemPrice - FinalValue;
                            }


                            if (ItemQnatity > 1)
                            {
                                // Several units are offered in whole multiples of Number. Example:
                                // 7 units with Number 3 give 2.
                                FinalQuatity = Convert.ToInt32(Math.Floor(ItemQnatity / Offer.Number));
                                // Refused when those units at finalCalcPrice plus what was already
                                // given exceed the plafond.
                                if (finalCalcPrice * FinalQuatity + ValueWithDiscount > Offer.Plafond)
                                {
                                    FinalQuatity = 0;
                                    FinalValue = 0;
                                    result = false;
                                    break;
                                }
                                if (FinalQuatity + totalManualQuantity > Offer.MaxQuantity)
                                {
                                    // This comes to Offer.MaxQuantity.
                                    FinalQuatity = totalManualQuantity + ItemQnatity - (totalManualQuantity + ItemQnatity - Offer.MaxQuantity);
                                }
                                

                            } else
                            {
                                if (ValueWithDiscount + finalCalcPrice > Offer.Plafond)
                                {
                                    FinalQuatity = 0;
                                    FinalValue = 0;
                                    result = false;
                                    break;
                                }
                            }
                            result = true;
                            break;

                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// A new provider is created for each call; the optional body is passed through unchanged.
        /// </summary>
        public decimal GetBoardQuantityOfItemByKeyId(int boardNumber, ItemBE item, DocumentBodyBE body = null)
        {
            return new ItemStockProvider().GetBoardQuantityOfItemByKeyId(boardNumber, item, body);
        }

        public decimal GetBoardQuantityOfItemByGroupId(int boardNumber, int itemGroupId)
        {
            return new ItemStockProvider().GetBoardQuantityOfItemGroupById(boardNumber, itemGroupId);
        }
        #endregion

        #region Guardar, Carregar e eliminar de pedidos temporários
        // Envia para a base de dados um registo de pedido temporário
        public void SaveNewToTemporaryOrders()
        {
            // The current user must be in the employee list, since its id and name are stored with
            // the order.
            var user = GlobalVars.GlobalListEmployee.SingleOrDefault(o => o.Id == CurrentUserId);
            var customer = CurrentCustomer;

            var tempBody = new TmpBodyBE();

            tempBody.Uid = Guid.NewGuid();
            tempBody.OrderDate = DbUtil.GetSessionDateTime();
            tempBody.UserId = user.Id;
            tempBody.UserName = user.Name;
            tempBody.CustomerKeyId = customer.KeyId;
            tempBody.CustomerName = customer.Name;
            tempBody.GlobalDiscount = GlobalVars.GlobalDiscountPercentage;
            tempBody.Total = 0;

            tempBody.BodiesList = new List<DocumentBodyBE>();
            // Only entries with quantity zero or more are parked, so unsent cancellations are
            // dropped; their totals are summed and then reduced by the global discount. Example:
            // entries of 30 and 20 with a 10% global discount store Total 45.
            foreach (DocumentBodyBE body in _newList)
            {
                if (body.Quantity >= 0)
                {
                    tempBody.Total += body.Total;
                    tempBody.BodiesList.Add(body.Clone());
                    // Clearing Parent on the stored clone keeps it free of any link to the live
                    // grouped line.
                    tempBody.BodiesList[tempBody.BodiesList.Count - 1].Parent = null;
                }
            }

            if (tempBody.GlobalDiscount > 0)
                tempBody.Total -= (tempBody.Total * (tempBody.GlobalDiscount / 100));

            TmpBodyBO tbo = new TmpBodyBO();
            tbo.Add(tempBody);
            tbo.SaveAll();
        }

        // Altera os intervenientes dos documentos temporários
        public void ChangeEmployeeOnCurrentTempOrders(int employeeId)
        {
            // Reassigns creator and closer on every row of this terminal's temp table, with no
            // board filter; the in-memory lists keep their old user ids.
            RalnoRa.Data.Db.CurrentDatabase.ExecuteCommand("update tmpdocumentsbodys" + IniFile.Terminal.ToString() +
                " set CloseUserId = " + employeeId.ToString() + ", CreationUserId = " + employeeId.ToString() + ";");
        }

        // Recupera dados de base de dados num documento temporário e apaga os dados persistentes na base de dados
        public void LoadNewFromTemporaryOrders(Guid uid, int destinationBoardId)
        {
            // Clear saves the current totals and ClearGrandValues then zeroes them, so the
            // restored order starts with no carried totals.
            TmpBodyBO br = new TmpBodyBO();
            TmpBodyBE documentTemp = br.Load(uid);

            Clear();
            ClearGrandValues();

            // Each stored entry is re-added through AddDocumentBody with Id 0 and the destination
            // board, which regroups it and inserts fresh temp rows; the stored order is removed
            // only after all entries are added.
            foreach (DocumentBodyBE item in documentTemp.BodiesList)
            {
                item.Id = 0;
                item.SaleZoneAreaObjectId = destinationBoardId;
                AddDocumentBody(item);
            }

            br.Remove(uid);
            br.SaveAll();

            // A stored discount of 0 leaves the current global discount as it is.
            if (documentTemp.GlobalDiscount > 0)
                GlobalVars.GlobalDiscountPercentage = documentTemp.GlobalDiscount;
        }

        // Apaga um documento temporário
        public void RemoveTemporaryOrder(Guid uid)
        {
            TmpBodyBO br = new TmpBodyBO();
            br.LoadAll();

            br.Remove(uid);
            br.SaveAll();
        }

        // Verifica se existem artigos do igual na lista de novos artigos, para assim permitir cobrar varios artigos na caixa
        public bool HasNew(DocumentBodyBE body)
        {
            // True when any unsent entry of the same item has a positive quantity; price,
            // description and SortKey are not compared.
            List<DocumentBodyBE> checkDocumentList = _newList.Where(o => o.ItemKeyId == body.ItemKeyId && o.Quantity > 0).ToList();

            if (checkDocumentList != null && checkDocumentList.Count > 0)
                return true;

            return false;
        }

        // Aplicar campanha aos artigos associados
        public void ApplyItemCampaignDiscounts(ItemBE item, decimal discount)
        {
            // Records the percentage under the trimmed, upper-cased key, writes it as discount
            // text on every grouped line with that key, compared trimmed and case-insensitively,
            // and on all their children, then resums every grouped line, not only the changed
            // ones.
            if (_itemToApplyDiscount == null)
            {
                _itemToApplyDiscount = new Dictionary<String, decimal>();
            }

            if (!_itemToApplyDiscount.ContainsKey(item.KeyId.ToUpper().Trim()))
                _itemToApplyDiscount.Add(item.KeyId.ToUpper().Trim(), discount);
            else
                _itemToApplyDiscount[item.KeyId.ToUpper()] = discount;

            for (int i = 0; i < _groupedList.Count; i++)
            {
                if (_groupedList[i].ItemKeyId.Trim().ToUpper() == item.KeyId.Trim().ToUpper())
                {
                    _groupedList[i].Discount = discount.ToString();

                    for (int j = 0; j < _groupedList[i].ChildList.Count; j++)
                    {
                        _groupedList[i].ChildList[j].Discount = discount.ToString();
                        RecalculateBody(_groupedList[i].ChildList[j]);
                    }
                }
            }

            foreach (var docBody in _groupedList)
            {
                RecalculateGroupedBodies(docBody);
            }
        }

        // Reserva na forma de pagamento tmp o valor dos adiagmentos não fiscais adicionando as TmpDocumentsTables para
        // obrigar o utilizador, havendo mais de uma forma de pagemnto, a liquidar os adiantamentos também
        public void ApplyNonFiscalAdvancedPayment(int boardNumber, decimal totalAdvanced, int paymentTypeId)
        {
            // Preparar PLU para adiagmentos não fiscais com valor 0 no preço e iva a zero, todos os outros valores serão
            // suportados pelo documento da mesa em TmpDocumentsTables
            ItemProvider itemProvider = new ItemProvider();

            // Cria objecto do novo artigo para adiagmentos não fiscais
            ItemBE item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == "9017");
            // index stays -1 for a new item so it is inserted and appended below; otherwise the
            // catalogue entry at that index is saved as an update and replaced.
            int index = 0;
            if (item == null)
            {
                item = new ItemBE();
                index = -1;

                // A new "9017" item takes the first item group's id, so that list must not be
                // empty.
                item.GroupId = GlobalVars.GlobalListItemGroups[0].Id; // Carrega a partir da primeira
            }
            else
                index = GlobalVars.GlobalListItemBE.IndexOf(item);

            // Preenche o Objecto com informação
            item.KeyId = "9017";
            // The same fixed settings are written every time, whether the item is new or existing:
            // type 8, no grouping, no automatic service tax and zero rates on each tax field.
            item.Description = Language.Translate(20141);
            item.ItemType = 8;
            item.FollowItem = false;
            item.GroupOnOrders = false;
            item.ServiceTxAuto = false;
            item.NcmCode = 0;
            item.NcmRegion = 0;
            item.IcmsCode = 5;
            item.IcmsTax = 0;
            item.PisInCode = 5;
            item.PisInTax = 0;
            item.PisOutCode = 10;
            item.PisOutTax = 0;
            item.CofinsInCode = 0;
            item.CofinsInTax = 0;
            item.CofinsOutCode = 10;
            item.CofinsOutTax = 0;
            item.IpiCode = 0;
            item.IpiTax = 0;
            item.Cfop = 5102;
            item.VisibleOnFamiN = false;
            item.VisibleOnFamiX = 2;
            item.VisibleOnMobile = 2;
            item.VisibleOnAutoPLU = 2;
            item.VisibleOnDelivery = 2;

            if (index > -1) // Já existe na lista, actualiza o articulo
            {
                itemProvider.Save(item, false);
                GlobalVars.GlobalListItemBE[index] = item;
            }
            else  // Articulo não existe na lista, inserir o artigo
            {
                itemProvider.Save(item, true);
                GlobalVars.GlobalListItemBE.Add(item);
            }

            // Força a actualização para os terminais
            TerminalProvider _terminalProvider = new TerminalProvider();
            // Terminals are told to reload configuration so they see the saved item.
            _terminalProvider.NotifyTerminals_Configuration();

            // Criar pagamento em caixa
            var paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == paymentTypeId);

            // The advance becomes a line of quantity 1 priced at the advanced amount, taxed with
            // the first configured tax, stamped with the session and current user, and in the
            // payment type's currency or the current one; paymentTypeId must exist in the payment
            // type list, since its currency is read.
            DocumentBodyBE body = new DocumentBodyBE();
            body.ItemKeyId = item.KeyId;
            body.ItemDescription = item.Description;
            body.PaymentType = paymentTypeId;
            body.SaleZoneAreaObjectId = boardNumber;
            body.TaxId = GlobalVars.GlobalListTaxes[0].Id;
            body.TaxValue = GlobalVars.GlobalListTaxes[0].Tax;
            body.RetailPrice = totalAdvanced;
            body.Total = totalAdvanced;
            body.SessionDate = DbUtil.GetSessionDateTime(GlobalVars.GlobalXConfigBE);
            body.Session = GlobalVars.GlobalXConfigBE.Session;
            body.CreationDate = body.SessionDate;
            body.CreationUserId = CurrentUserId;
            body.CloseUserId = CurrentUserId;
            body.SortNumber = 1;
            body.SortLevel = 1;
            body.EntityKeyId = ("0");
            body.Quantity = 1;
            body.Deleted = false;
            body.Terminal = IniFile.Terminal;
            body.NumDocCX = IniFile.TerminalConfiguration.NumDocCX;
            body.CurrencyId = paymentType.Currency() == null ? GlobalVars.GlobalActualCurrency.Id : paymentType.Currency().Id;
            body.CurrencyRate = paymentType.Currency() == null ? GlobalVars.GlobalActualCurrency.EuroConvertionRate : paymentType.Currency().EuroConvertionRate;
            body.DiscountValue = 0;
            body.Discount = "0";
            body.DiscountPercent1 = 0;
            body.SortKey = StringUtils.GetUniqueId();

            // The line goes straight into TmpDocumentsTables and not into the in-memory lists, so
            // it shows up only when the table is loaded again.
            DocumentBodyBO.GetInstance().DbInsert(body, "TmpDocumentsTables");
        }
        #endregion

        #region Manutenção dos preços e valores no grouped list
        // Reaplica os preços nas tabelas de preços para obter novos valores num documento aberto já em curso
        public void ReloadAndRecalculateAll(Entity customer, bool force = false)
        {
            // A null customer falls back to the entity keyed "0", which must exist since it is
            // cloned; the clone is stored, not the shared entity object.
            if (customer != null)
                CurrentCustomer = customer.Clone();
            else
            {
                CurrentCustomer = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.KeyId == "0").Clone();
            }

            ReloadAndRecalculateAll(force);
        }

        public void ReloadAndRecalculateAll(bool force = false)
        {
            // Starts from an empty order: Clear saves and resets, ClearGrandValues zeroes the
            // saved totals, and with no board selected the method stops there.
            Clear();
            ClearGrandValues();

            int currentRegionId = 0;
            int currentPriceLine = 0;
            decimal currentLineDiscount = 0;

            if (GlobalVars.GlobalBoardNumber <= 0) //Se não houver mesa seleccionada, sai
                return;

            if (CurrentCustomer != null)
            {
                if (CurrentCustomer.RegionId > 0 || CurrentCustomer.PriceLine > 0)
                    force = true;

                currentRegionId = CurrentCustomer.RegionId;
                currentPriceLine = CurrentCustomer.PriceLine;

                if (GlobalVars.GlobalXConfigBE.CustomerLineDiscount)
                    currentLineDiscount = CurrentCustomer.Discount;

                if (currentPriceLine <= 0)
                    currentPriceLine = 1; // Linha base é um
            }

            // A region of 0 means the configured region.
            if (currentRegionId <= 0)
                currentRegionId = GlobalVars.GlobalXConfigBE.RegionId;

            // Aplica as alterações para as mesas
            List<DocumentBodyBE> list = DocumentBodyBO.GetInstance().GetAllTableDocuments("TmpDocumentsTables", GlobalVars.GlobalBoardNumber);
            // Sent rows are repriced in TmpDocumentsTables and loaded first. When unsent rows
            // exist, the second Clear saves the sent totals into the grand fields before
            // LoadCurrentOrder rebuilds the live lists from the unsent rows, so VirtualTotal
            // covers both.
            if (list != null && list.Count > 0)
            {
                RecalculateOpenDocumentList("TmpDocumentsTables", list, currentRegionId, currentPriceLine, currentLineDiscount, force);

                LoadSentOrders(list);
            }

            list = DocumentBodyBO.GetInstance().GetAllTableDocuments("TmpDocumentsBodys" + IniFile.Terminal, GlobalVars.GlobalBoardNumber);
            if (list != null && list.Count > 0)
            {
                Clear();

                RecalculateOpenDocumentList("TmpDocumentsBodys" + IniFile.Terminal, list, currentRegionId, currentPriceLine, currentLineDiscount, force);

                LoadCurrentOrder(list);
            }

            // Actualiza os totais da mesa na base de dados consoante aos valores obtidos
            var board = SaleZoneAreaObjectBO.GetInstance().DbSelect(GlobalVars.GlobalBoardNumber);
            if (board != null)
            {
                // The board's stored total becomes VirtualTotal.
                board.Total = VirtualTotal;
                SaleZoneAreaObjectBO.GetInstance().DbUpdate(board);
            }
        }

        // Recalcula preços, descontos e impostos dos artigos de um documento em aberto
        private void RecalculateOpenDocumentList(string tableName, List<DocumentBodyBE> listBodys, int currentRegionId, int currentPriceLine, decimal currentLineDiscount, bool allwaysRecalc)
        {
            // Callers pass a non-empty list, since the first row is read for the board.
            if (listBodys == null)
                return;

            PriceTableManager priceTableManager = new PriceTableManager();
            decimal price = 0;
            bool recalculate = true;
            bool hasMenus = false;

            // A region other than the configured one always reprices every line.
            if (currentRegionId > 0 && GlobalVars.GlobalXConfigBE.RegionId != currentRegionId)
                allwaysRecalc = true;

            // The board comes from the first row; when it is missing from the board list, a new
            // board object is built with the first row's Id.
            var board = GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == listBodys[0].SaleZoneAreaObjectId);
            if (board == null)
            {
                board = new SaleZoneAreaObjectBE();
                board.Id = listBodys[0].Id;
            }

            // The document type is resolved from that board and the global employee; with none
            // configured, translated message 5014 is thrown, and credit notes (NC) return without
            // touching any row.
            var user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
            var docType = GetDocumentTypeObjectToApply(board, user);
            if (docType == null)
                throw new Exception(Language.Translate(5014));

            // Notas de crédito não são recalculadas
            if (docType.InvoiceType == "NC")
                return;

            for (int i = 0; i < listBodys.Count; i++)
            {
                // Menus e os seus produtos são recalculados à parte
                if (listBodys[i].ItemType == 4 || listBodys[i].SortLevel > 1)
                {
                    // Menus and menu products are recalculated separately and mark that menu
                    // totals must be rebuilt at the end.
                    hasMenus = true;
                    RecalculateOpenDocumentListMenu(tableName, listBodys[i], currentRegionId);
                    continue;
                }

                // Type 6 rows and rows with a negative SortLevel are left untouched.
                if (listBodys[i].ItemType == 6 || listBodys[i].SortLevel < 0)
                    continue;

                var item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == listBodys[i].ItemKeyId);
                bool isAfterQuantity = false;
                bool hasCampaign = false;
                decimal campaignQuantity = 0;

                // Without a catalogue item, an invoice document type or an active campaign, the
                // line takes the global discount as DiscountValue and the line discount as
                // Discount; with a campaign both are kept. The comma replacement keeps the text in
                // dot-decimal form whatever the culture.
                if (item == null || !docType.IsInvoice() || !ItemHasActiveCampaign(item, out isAfterQuantity, out campaignQuantity))
                {
                    price = 0;
                    listBodys[i].DiscountValue = GlobalVars.GlobalDiscountPercentage;
                    listBodys[i].Discount = currentLineDiscount.ToString().Replace(",", ".");
                }
                else
                    hasCampaign = true;

                if (item == null)
                    continue;

                // Without a campaign, Discount then becomes the price table's total percentage,
                // replacing the value set just above.
                CommonStructures.PriceAndDiscounts priceAndDiscounts = priceTableManager.GetPriceAndDiscounts(currentPriceLine, listBodys[i].ItemKeyId);
                if (!hasCampaign)
                    listBodys[i].Discount = priceAndDiscounts.Discounts.TotalPercentage.ToString().Replace(",", ".");

                // In another region the net price is taken and that region's taxes are added
                // below; otherwise the tax-included price is used as it is.
                if (GlobalVars.GlobalXConfigBE.RegionId != currentRegionId && currentRegionId > 0)
                    price = priceAndDiscounts.Prices.NetPrice;
                else
                    price = priceAndDiscounts.Prices.TaxIncludedPrice;

                TaxCodeProvider taxCodeProvider = new TaxCodeProvider();
                XConfigTaxesBE primaryTax;
                XConfigTaxesBE secondaryTax;
                try
                {
                    // Tax lookup failures are logged and rethrown, stopping the whole
                    // recalculation.
                    primaryTax = taxCodeProvider.GetPrimaryTax(item.Tax1, currentRegionId);
                    secondaryTax = taxCodeProvider.GetSecondaryTax(item.Tax1, currentRegionId);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    throw;
                }

                // Imposto alternativo da zona da mesa
                if (GlobalVars.GlobalXConfigBE.RegionId == currentRegionId && currentRegionId > 0)
                {
                    // In the configured region, a board-zone alternative tax replaces both taxes.
                    var alternativeTax = BoardZoneBO.GetInstance().GetItemAlternativeTax(listBodys[i].SaleZoneAreaObjectId, item);
                    if (alternativeTax != null)
                    {
                        primaryTax = alternativeTax;
                        secondaryTax = null;
                    }
                }

                // Noutra região o preço é líquido, acrescenta os impostos da região
                if (GlobalVars.GlobalXConfigBE.RegionId != currentRegionId && currentRegionId > 0)
                {
                    // Example: net 10 with 23% primary and 2% secondary tax becomes 10 + 2.50 =
                    // 12.50, rounded to the currency's decimal places.
                    decimal totalTax = 0;
                    if (primaryTax != null) totalTax += primaryTax.Tax;
                    if (secondaryTax != null) totalTax += secondaryTax.Tax;
                    price += Math.Round(price * totalTax / 100, GlobalVars.GlobalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
                }

                // An AskingPrice item with a positive price is always repriced; other items only
                // when forced. A line without a primary tax is left unchanged.
                recalculate = (item.AskingPrice && price > 0) ? true : allwaysRecalc;

                if (primaryTax != null && recalculate)
                {
                    listBodys[i].TaxId = primaryTax.Id;
                    listBodys[i].TaxValue = primaryTax.Tax;
                    if (listBodys[i].ItemType != 4)
                        listBodys[i].RetailPrice = price;
                    if (secondaryTax != null)
                    {
                        listBodys[i].SecondTaxId = secondaryTax.Id;
                        listBodys[i].SecondTaxValue = secondaryTax.Tax;
                    }

                    // Recalculated rows are written back to the table they came from.
                    DocumentBodyBO.GetInstance().CalculateBody(listBodys[i]);
                    DocumentBodyBO.GetInstance().DbUpdate(listBodys[i], tableName);
                }
            }

            // Os totais dos menus são a soma dos seus produtos
            if (hasMenus)
            {
                // Menu heads are rebuilt from rows sharing their SortLevel, Total from their
                // totals and TotalTaxes from their TotalTaxAmount; these head totals are not
                // written to the database.
                for (int i = 0; i < listBodys.Count; i++)
                {
                    if (listBodys[i].ItemType != 4)
                        continue;

                    var menuBodies = listBodys.Where(o => o.ItemType != 4 && o.SortLevel == listBodys[i].SortLevel).ToList();
                    listBodys[i].Total = menuBodies.Sum(o => o.Total);
                    listBodys[i].TotalTaxes = menuBodies.Sum(o => o.TotalTaxAmount);
                }
            }
        }

        // Recalcula os impostos de um produto de menu de um documento em aberto
        private void RecalculateOpenDocumentListMenu(string tableName, DocumentBodyBE body, int currentRegionId)
        {
            // A menu head gets price 0 and is recalculated in memory only; its totals are rebuilt
            // afterwards by the caller.
            if (body.ItemType == 4)
            {
                body.RetailPrice = 0;
                DocumentBodyBO.GetInstance().CalculateBody(body);
                return;
            }

            // The matching menu in _originalList, found by SortLevel, gets this product's new
            // total added to it.
            var menuBody = _originalList.FirstOrDefault(o => o.SortLevel == body.SortLevel);
            // The catalogue item is matched case-insensitively and must exist when no alternative
            // tax applies, since its Tax1 is read.
            var item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId.ToUpper() == body.ItemKeyId.ToUpper());
            TaxCodeProvider taxCodeProvider = new TaxCodeProvider();

            // A board-zone alternative tax replaces only the primary tax and leaves the second tax
            // as it was; otherwise the region's primary and secondary taxes are set when found.
            var alternativeTax = BoardZoneBO.GetInstance().GetItemAlternativeTax(body.SaleZoneAreaObjectId, item);
            if (alternativeTax != null)
            {
                body.TaxId = alternativeTax.Id;
                body.TaxValue = alternativeTax.Tax;
            }
            else
            {
                var primaryTax = taxCodeProvider.GetPrimaryTax(item.Tax1, currentRegionId);
                var secondaryTax = taxCodeProvider.GetSecondaryTax(item.Tax1, currentRegionId);
                if (primaryTax != null)
                {
                    body.TaxId = primaryTax.Id;
                    body.TaxValue = primaryTax.Tax;
                }
                if (secondaryTax != null)
                {
                    body.SecondTaxId = secondaryTax.Id;
                    body.SecondTaxValue = secondaryTax.Tax;
                }
            }

            DocumentBodyBO.GetInstance().CalculateBody(body);
            DocumentBodyBO.GetInstance().DbUpdate(body, tableName);

            if (menuBody != null)
                menuBody.Total += body.Total;
        }
        #endregion

        #region Manutenção interna de objectos da gestão do documento
        // Limpa todas as varáveis de pedido em curso
        private void CleanUp()
        {
            // Assigns new lists rather than clearing the old ones, so lists handed out earlier
            // keep their contents; _originalList and the grand fields are left as they are.
            _groupedList = new List<DocumentBodyBE>();
            _newList = new List<DocumentBodyBE>();
            _lastGroupedBody = null;
            _itemToApplyDiscount = new Dictionary<String, decimal>();
        }

        /// <summary>
        /// Zeroes the same fields as ClearGrandValues.
        /// </summary>
        private void CleanUpGrandValues()
        {
            _grandTotal = 0;
            _grandSubtotal = 0;
            _grandTotalTaxes = 0;
            _grandTotalDiscounts = 0;
            _grandTotalServiceTaxes = 0;
        }

        // Adiciona um item à lista de novos lançamentos
        private void AddBody(DocumentBodyBE body)
        {
            // Every new entry passes through here: Id 0, this terminal, the effective bar and the
            // current user are stamped, a SortKey of 0 is replaced by a unique one, and the row is
            // inserted into TmpDocumentsBodys plus terminal number before joining _newList.
            body.Id = 0; // Gera novo Id
            body.Terminal = IniFile.Terminal;
            if (GlobalVars.GlobalBar > 0)
                body.Bar = GlobalVars.GlobalBar;
            else
                body.Bar = IniFile.TerminalConfiguration.Bar;
            body.CreationUserId = CurrentUserId;
            if (body.SortKey == 0)
                body.SortKey = StringUtils.GetUniqueId(); // Gera todos os Sorkeys na mesma Lista se não vir informação 

            DocumentBodyBO.GetInstance().DbInsert(body, "TmpDocumentsBodys" + IniFile.Terminal);

            // A negative menu entry (type 4 or 6) also cancels the matching sent menu products by
            // the same quantity.
            _newList.Add(body);

            // Guarda nos temporarios a quantidade enviada para a cozinha para que ao retrieve apareça tudo correctamente;
            if (body.Quantity < 0)
                if (body.ItemType == 4 || body.ItemType == 6) DocumentBodyBO.GetInstance().CancelSentMenuItemsByQuantity(body.SortLevel, IniFile.Terminal, body.Quantity);
        }

        // Remove um item à lista de novos lançamentos
        private void RemoveBody(DocumentBodyBE body)
        {
            // An unsent entry is deleted from the temp table, with its menu rows for types 4 and
            // 6, and dropped from _newList. Any other body has its quantity negated and is added
            // as a new cancellation entry, and menus above SortLevel 1 also cancel their sent menu
            // products.
            int index = _newList.IndexOf(body);
            if (index >= 0)
            {
                DocumentBodyBO.GetInstance().DbDelete(body, "TmpDocumentsBodys" + IniFile.Terminal);
                if (body.ItemType == 4 || body.ItemType == 6) DocumentBodyBO.GetInstance().DeleteMenu("TmpDocumentsBodys" + IniFile.Terminal, body.SortLevel);
                
                _newList.RemoveAt(index);
            }
            else
            {
                body.Quantity = (-1) * body.Quantity;
                AddBody(body);
                
                if (body.SortLevel > 1)
                {
                    if (body.ItemType == 4 || body.ItemType == 6) DocumentBodyBO.GetInstance().CancelSentMenuItems(body.SortLevel, IniFile.Terminal);
                }
            }
        }

        // Actualizar a quantidade: este método cria um novo body na lista grouped caso seja encontrado o body na SEGUNDA PASSAGEM do método
        private void UpdateBody(DocumentBodyBE body, decimal quantity)
        {
            // Three cases: a negative change goes to the last unsent entry with the same key and
            // SortKey; failing that, it is taken from a sent child; a positive change adds to an
            // unsent entry with the same key, description, price, discount and SortKey, or creates
            // a new entry.
            DocumentBodyBE checkBody = null;

            // Caso a quantidade seja negativa, usar o último body do artigo para poder anular as ultimas quantidades
            if (quantity < 0)
            {
                // Verifica se o sortKey corresponde ao body que chegou
                checkBody = _newList.LastOrDefault(o => o.ItemKeyId == body.ItemKeyId && o.SortKey == body.SortKey);
                if (checkBody == null)
                {
                    // The SortKeys of unsent entries of the item are handed to FindBodyInList,
                    // where a match carrying one of them does not end the search through child
                    // lists; when nothing is found the method throws.
                    List<int> exceptSortKeys = _newList.Where(o => o.ItemKeyId == body.ItemKeyId).Select(o => o.SortKey).ToList();
                    DocumentBodyBE list = FindBodyInList(_groupedList, body, exceptSortKeys);
                    if (list == null)
                        throw new Exception("Cannot Delete this DocumentBody");
                    // The found child is reduced in place, and detached when it reaches 0, while a
                    // clone holding the negative change is recorded through AddBody. Example: sent
                    // child of 3 and change -1: the child becomes 2 and an entry of -1 is added.
                    checkBody = list.Clone();
                    checkBody.Quantity = quantity;
                    list.Quantity += checkBody.Quantity;
                    if (list.Quantity == 0)
                        RemoveBodyFromList(list.Parent.ChildList, list);
                    RecalculateBody(checkBody);
                    checkBody.ReasonsCancellation = body.ReasonsCancellation;
                    AddBody(checkBody);
                    if (checkBody.Parent != null)
                        RecalculateGroupedBodies(checkBody.Parent);
                    return;
                }
            }
            else // Caso seja positiva adicionar a quantidade no body, para mesmos preços e mesmo producto
            {
                // Percorre o artigo, verificando se a mesma descrição, mesmo preço e mesmo discount
                foreach (DocumentBodyBE bodyTemp in _newList)
                {
                    if (bodyTemp.ItemKeyId == body.ItemKeyId
                        && bodyTemp.ItemDescription == body.ItemDescription
                        && bodyTemp.RetailPrice == body.RetailPrice
                        && bodyTemp.Discount == body.Discount
                        && bodyTemp.SortKey == body.SortKey
                        && !bodyTemp.Deleted)
                    {
                        checkBody = bodyTemp;
                        break;
                    }
                }
            }

            // Caso body seja encontrado actualiza toda a documentação
            if (checkBody != null)
            {
                // When body is a different object from the matched entry, a negative change is
                // applied to body too, so a head passed in loses the quantity as well. Example:
                // unsent entry of 2 and change -2: it reaches 0 and RemoveBody deletes it.
                checkBody.Quantity += quantity;

                if (!checkBody.Equals(body) && quantity <= 0)
                    body.Quantity += quantity;

                if (checkBody.Quantity == 0)
                    RemoveBody(checkBody);
                else
                {
                    RecalculateBody(checkBody);
                    DocumentBodyBO.GetInstance().DbUpdate(checkBody, "TmpDocumentsBodys" + IniFile.Terminal);
                }

                // A body at 0 leaves its parent's ChildList, or the grouped list when it has no
                // parent; otherwise the parent is resummed and dropped from the grouped list when
                // it sums to 0.
                if (body.Quantity == 0)
                {
                    // Caso quantidade seja a zero verificar documentos no grouped, para eliminar documentação
                    if (body.Parent != null)
                        RemoveBodyFromList(body.Parent.ChildList, body);
                    else
                        RemoveBodyFromList(_groupedList, body);
                }
                else
                {
                    // Recalcular a documentação caso haja quantidades que seja maior que zero
                    if (checkBody.Parent != null)
                    {
                        RecalculateGroupedBodies(checkBody.Parent);

                        // Verificar se ao anular ficou sem quantidade o parent, caso sim, remove na grouped list
                        if (checkBody.Parent.Quantity == 0)
                            RemoveBodyFromList(_groupedList, checkBody.Parent);
                    }
                }
                return;
            }

            // Caso body não seja encontrado, adiciona um novo body com a quantidade
            checkBody = new DocumentBodyBE();
            checkBody = body.Clone();
            checkBody.Quantity = quantity;
            checkBody.SortKey = 0; // Quando se adiciona um novo body, deve regenerar um novo sortKey;

            RecalculateBody(checkBody);
            AddBody(checkBody);
            checkBody.Parent.ChildList.Add(checkBody);
        }

        // Recalcula os sub-totais dos documentos no grouped
        private void RecalculateGroupedBodies(DocumentBodyBE body)
        {
            // The head's quantity is the sum of the children with the head's own key, so children
            // with other keys add nothing; ChildrenMenu is rebuilt from the children's menu
            // products, and CalculateBody then derives the head's totals. Example: children of 2,
            // -1 and 3 give quantity 4.
            decimal quantities = 0;
            //verificar qual o código de artigo em questão
            for (int i = 0; i < body.ChildList.Count; i++)
            {
                if (body.ChildList[i].ItemKeyId == body.ItemKeyId)
                {
                    quantities += body.ChildList[i].Quantity;

                    DocumentBodyBO.GetInstance().CalculateBody(body);
                }
            }

            // Gera lista directas dos body filhos do tipo menú para calculo de custo e quantidade do artigo
            body.ChildrenMenu = body.ChildList.SelectMany(x => x.ChildrenMenu).ToList();

            body.Quantity = quantities;

            DocumentBodyBO.GetInstance().CalculateBody(body);
        }

        /// <summary>
        /// Public so other code can recalculate a single line through the same DocumentBodyBO call
        /// used inside this class.
        /// </summary>
        public void RecalculateBody(DocumentBodyBE body)
        {
            DocumentBodyBO.GetInstance().CalculateBody(body);
        }

        // Encontra um body na lista de pedidos
        private DocumentBodyBE FindBodyInList(List<DocumentBodyBE> list, DocumentBodyBE body)
        {
            return FindBodyInList(list, body, null);
        }

        /// <summary>
        /// Checks the given list first and then each element's ChildList depth-first; IndexOf
        /// compares with the type's Equals.
        /// </summary>
        private DocumentBodyBE FindBodyInList(List<DocumentBodyBE> list, DocumentBodyBE body, List<int> exceptSortKeys)
        {
            DocumentBodyBE returnBody = null;

            int index = list.IndexOf(body);
            if (index >= 0)
                returnBody = list[index];

            // Se body não for encontrado em nenhuma lista corrente, procurar nas suas listas
            if (returnBody == null)
            {
                foreach (var item in list)
                {
                    returnBody = FindBodyInList(item.ChildList, body);

                    // A match ends the search unless its SortKey is among exceptSortKeys; with no
                    // exclusions the first match wins.
                    if (returnBody != null && (exceptSortKeys == null || returnBody == null || !exceptSortKeys.Contains(returnBody.SortKey)))
                        break;
                }
            }

            return returnBody;
        }

        // Remove um body da lista, actualiza os totais recursivamente e efectua a reordenação da grouped list se for necessário
        private void RemoveBodyFromList(List<DocumentBodyBE> list, DocumentBodyBE body)
        {
            // The list argument is used only to locate body: a body without Parent is removed from
            // the grouped list, any other from its parent's lists. Throws when body is not found
            // in the list or its children.
            DocumentBodyBE checkBody = FindBodyInList(list, body);
            if (checkBody == null)
                throw new Exception("Cant find DocumentBody");

            if (checkBody.Parent == null) // Não é filho, logo directo da lista grouped
            {
                // Remove da grouped list o documento
                int index = _groupedList.IndexOf(checkBody);
                if (index >= 0)
                    _groupedList.RemoveAt(index);
            }
            else
            {
                // Remove da sublist do body grouped secundário
                DocumentBodyBE parentBody = FindBodyInList(_groupedList, checkBody.Parent);

                // Remove das duas listagens de ocurencias
                parentBody.ChildList.Remove(checkBody);
                // The child's menu products leave the parent's ChildrenMenu too, and complement
                // entries (types 3 and 8) with the same SortKey are removed through
                // RemoveFromDocumentBody, which can lead back into this method.
                foreach (DocumentBodyBE childrenItem in checkBody.ChildrenMenu)
                    parentBody.ChildrenMenu.Remove(childrenItem);

                // Verificar se existe complementos na lista de remoção, caso aconteça irá eliminar todas as
                // ocorrências deste na lista do documento
                List<DocumentBodyBE> complementToDelete = parentBody.ChildList.Where(o => o.SortKey == body.SortKey && (o.ItemType == 3 || o.ItemType == 8)).ToList();
                if (complementToDelete != null && complementToDelete.Count > 0)
                {
                    foreach (var item in complementToDelete)
                    {
                        RemoveFromDocumentBody(null, item, item.Quantity);
                    }
                }

                // Recalcular a documentação
                RecalculateGroupedBodies(parentBody);

                // Se a lista dos filhos estiver vazia, apagar o parent deste body porque
                // o documento foi anulado na totalidade
                if (parentBody.ChildList.Count == 0)
                {
                    // A parent left without children is removed as well, recursively.
                    RemoveBodyFromList(_groupedList, parentBody);
                }
            }
        }
        
        // Verifica se existe algum body nas restantes listas que tenha as mesmas características para agrupar a este ultimo
        private DocumentBodyBE GetComplementBody(string itemKeyId, string itemDescription, decimal quantity, int sortkey)
        {
            return null; // Por obsoleto
        }

        // Ordena a grouped list para meter artigos complementares junto ao artigo
        private void ReorderGroupedList()
        {
            // Retirar artigos complementares da lista
            List<DocumentBodyBE> complementList = _groupedList.Where(o => o.ItemType == 3 || o.ItemType == 8).ToList();
            // Splits the lines into complements (types 3 and 8) and the rest; each kept line is
            // followed by the complements sharing its SortKey, menu products outside menus are
            // left out, and unmatched complements go at the end. Example: [C1, A1, B2, D2] with C
            // and D as complements and the digits as SortKeys becomes [A1, C1, B2, D2].
            List<DocumentBodyBE> tempList = _groupedList.Where(o => o.ItemType != 3 && o.ItemType != 8).ToList();
            List<DocumentBodyBE> orderedTempList = new List<DocumentBodyBE>();
            
            foreach (DocumentBodyBE body in tempList)
            {
                // Caso SortLevel > 1 e não é produto de menu ignorar, pois estes estão numa propriedade
                // afecta ao body parent onde o body é calculado quando chega pela primeira vez na lista original
                if (body.SortLevel > 1 && body.ItemType != 4)
                    continue;

                orderedTempList.Add(body);

                // Inserir complemento por SortKey na posição correcta (a seguir ao parent)
                for (int i = 0; i < complementList.Count; i++)
                {
                    if (complementList[i].SortKey == body.SortKey)
                    {
                        orderedTempList.Add(complementList[i]);
                        complementList.RemoveAt(i);
                        // Stepping back after RemoveAt keeps the next complement from being
                        // skipped.
                        i--;
                    }
                }

            }

            // Inserção dos últimos artigos complementares por precaução
            for (int i = 0; i < complementList.Count; i++)
                orderedTempList.Add(complementList[i]);

            _groupedList = orderedTempList;
        }
        #endregion

        #region Grand Values
        // Guarda os dados temporários na grand variable
        public void SaveGrandValues()
        {
            // Each grand field is overwritten with the live total, not added to, so a second save
            // replaces the first.
            if (_useGrandValues)
            {
                _grandTotal = Total;
                _grandSubtotal = SubTotal;
                _grandTotalDiscounts = TotalDiscounts;
                _grandTotalServiceTaxes = TotalServiceTax;
                _grandTotalTaxes = TotalTaxes;
            }

            // Carrega lista original para permitir redução posterior de artigos que não são suposto serem cobraveis
            // mesmo em mesas abertas
            _originalList.Clear();
            // _originalList is refilled with a clone of every child of every grouped line,
            // replacing what it held.
            foreach (DocumentBodyBE body in _groupedList)
            {
                foreach (DocumentBodyBE child in body.ChildList)
                    _originalList.Add(child.Clone());
            }

        }

        // Reset da varíavel grand
        public void ClearGrandValues()
        {
            // Leaves _originalList as it is.
            _grandTotal = 0;
            _grandSubtotal = 0;
            _grandTotalDiscounts = 0;
            _grandTotalServiceTaxes = 0;
            _grandTotalTaxes = 0;
        }
        #endregion

        #region Preços, descontos e impostos Inteligentes
        // BODY FUNCTIONS
        public decimal VerifyPriceCampaign(string itemKeyId)
        {
            // The quantity being added is GlobalVars.GlobalQuantity, parsed through its text form.
            return VerifyPriceCampaign(itemKeyId, StringUtils.StringToDecimal(GlobalVars.GlobalQuantity.ToString()));
        }

        public decimal VerifyPriceCampaign(string itemKeyId, decimal quantity)
        {
            // Matches the key trimmed and case-insensitively; an unknown key yields 0.
            var itemBE = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId.Trim().ToUpper() == itemKeyId.Trim().ToUpper());
            if (itemBE != null)
            {
                return VerifyPriceCampaign(itemBE, quantity);
            }
            return 0;
        }

        public decimal VerifyPriceCampaign(ItemBE itemBE)
        {
            // Same quantity source as the string overload.
            return VerifyPriceCampaign(itemBE, StringUtils.StringToDecimal(GlobalVars.GlobalQuantity.ToString()));
        }

        // Verifica se o item enviado tem campanha associada ao body e retorna o valor em percentagem
        // para ser usado posteriormente em calculos de desconto ou ajustamento de preço
        public decimal VerifyPriceCampaign(ItemBE itemBE, decimal quantity)
        {
            // Returns the percentage of the first active campaign rule met by the board quantity
            // plus the quantity being added, or 0; a met item or family rule also applies the
            // discount to the lines unless it is AfterQuantity. Returns 0 at once when no campaign
            // list is loaded.
            decimal discount = 0;

            if (GlobalVars.GlobalListCampaign == null)
                return discount;

            var config = GlobalVars.GlobalXConfigBE;

            DateTime dateToVerify;
            if (GlobalVars.GlobalListCampaign.Count > 0)
            {
                foreach (SalesPromoBE campaign in GlobalVars.GlobalListCampaign)
                {
                    dateToVerify = new DateTime(config.SessionDate.Year, config.SessionDate.Month, config.SessionDate.Day, 0, 0, 0);
                    DateTime initialDate = new DateTime(campaign.InitialDate.Date.Year, campaign.InitialDate.Date.Month, campaign.InitialDate.Date.Day, 0, 0, 0);
                    DateTime endDate = new DateTime(campaign.EndDate.Date.Year, campaign.EndDate.Date.Month, campaign.EndDate.Date.Day, 0, 0, 0);

                    if (dateToVerify >= initialDate && dateToVerify <= endDate) // verify if campaign is active
                    {
                        if (campaign.TerminalList.Contains(IniFile.Terminal.ToString()) || campaign.TerminalList.Length == 0) // true if campaign is for this terminal or for all terminals
                        {
                            // procura a promoção associada ao item
                            decimal totalQuantity = GetBoardQuantityOfItemByKeyId(GlobalVars.GlobalBoardNumber, itemBE);
                            // Example: 2 already on the board plus 1 being added reaches an item
                            // rule of quantity 3, so its percentage is returned.
                            totalQuantity += quantity;

                            if (campaign.PromoItems.Any(x => x.Id == itemBE.KeyId && x.Type == PromoType.Item && x.Quantity <= totalQuantity))
                            {
                                PromoItemBE itemPromo = campaign.PromoItems.FirstOrDefault(x => x.Id == itemBE.KeyId && x.Type == PromoType.Item);
                                discount = itemPromo.Percentage;
                                if (!itemPromo.AfterQuantity) // after quantity
                                    ApplyItemCampaignDiscounts(itemBE, discount);
                                break;
                            }
                            
                            if (campaign.PromoItems.Any(x => x.Id == itemBE.GroupId.ToString() && x.Type == PromoType.Family && x.Quantity <= totalQuantity))
                            {
                                PromoItemBE itemPromo = campaign.PromoItems.FirstOrDefault(x => x.Id == itemBE.GroupId.ToString() && x.Type == PromoType.Family);
                                discount = itemPromo.Percentage;
                                if (!itemPromo.AfterQuantity) // after quantity
                                    ApplyItemCampaignDiscounts(itemBE, discount);
                                break;
                            }
                            
                            if (campaign.PromoItems.Any(x => x.Id == itemBE.GroupId.ToString() && x.Type == PromoType.Family))
                            {
                                // Family rules are then tested against the whole family's board
                                // quantity plus this quantity; when unmet, 0 is returned even if
                                // an item rule exists, and when met the item always gets the
                                // discount while the rest of the family gets it only for rules
                                // that are not AfterQuantity.
                                decimal familyQuantigy = GetBoardQuantityOfItemByGroupId(GlobalVars.GlobalBoardNumber, itemBE.GroupId);
                                familyQuantigy += quantity;

                                PromoItemBE itemFamily = campaign.PromoItems.FirstOrDefault(x => x.Id == itemBE.KeyId && x.Type == PromoType.Item);
                                if (itemFamily == null)
                                    itemFamily = campaign.PromoItems.FirstOrDefault(x => x.Id == itemBE.GroupId.ToString() && x.Type == PromoType.Family);

                                if (itemFamily != null && itemFamily.Quantity <= familyQuantigy) // quantitty of family is satisfied
                                {
                                    discount = itemFamily.Percentage;
                                    ApplyItemCampaignDiscounts(itemBE, itemFamily.Percentage);
                                    if (!itemFamily.AfterQuantity) 
                                    {
                                        var itemList = _groupedList.Where(o => o.ItemGroupId == itemBE.GroupId);
                                        ItemBE companionItemBE = null;
                                        foreach (var documentBody in itemList)
                                        {
                                            companionItemBE = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId.Equals(documentBody.ItemKeyId, StringComparison.InvariantCultureIgnoreCase));
                                            if (companionItemBE != null)
                                                ApplyItemCampaignDiscounts(companionItemBE, itemFamily.Percentage);
                                        }
                                    }
                                }
                                else
                                {
                                    discount = 0;
                                }
                                break;
                            }

                        }
                    }
                }
            }

            return discount;
        }

        public bool ItemHasActiveCampaign(string itemKeyId, out bool isAfterQuantity, out decimal campaignQuantity)
        {
            // An unknown key returns false with both outputs at their defaults.
            isAfterQuantity = false;
            campaignQuantity = 0;

            var item = GlobalVars.GlobalListItemBE.SingleOrDefault(o => o.KeyId == itemKeyId);
            if (item != null)
                return ItemHasActiveCampaign(item, out isAfterQuantity, out campaignQuantity);

            return false;
        }

        public bool ItemHasActiveCampaign(ItemBE item, out bool isAfterQuantity, out decimal campaignQuantity)
        {
            // Reports the first active campaign for this terminal with a rule for the item or its
            // family, giving that rule's AfterQuantity and Quantity; no board quantity is checked
            // here.
            isAfterQuantity = false;
            campaignQuantity = 0;

            DateTime dateToVerify;
            if (GlobalVars.GlobalListCampaign.Count > 0)
            {
                foreach (SalesPromoBE campaign in GlobalVars.GlobalListCampaign)
                {
                    dateToVerify = new DateTime(GlobalVars.GlobalXConfigBE.SessionDate.Year, GlobalVars.GlobalXConfigBE.SessionDate.Month, GlobalVars.GlobalXConfigBE.SessionDate.Day, 0, 0, 0);
                    DateTime initialDate = new DateTime(campaign.InitialDate.Date.Year, campaign.InitialDate.Date.Month, campaign.InitialDate.Date.Day, 0, 0, 0);
                    DateTime endDate = new DateTime(campaign.EndDate.Date.Year, campaign.EndDate.Date.Month, campaign.EndDate.Date.Day, 0, 0, 0);

                    if (dateToVerify >= initialDate && dateToVerify <= endDate) // verify if campaign is active
                    {
                        if (campaign.TerminalList.Contains(IniFile.Terminal.ToString()) || campaign.TerminalList.Length == 0) // true if campaign is for this terminal or for all terminals
                        {
                            List<PromoItemBE> promoItem = campaign.PromoItems.Where(x => (x.Id == item.KeyId && x.Type == PromoType.Item) || (x.Id == item.GroupId.ToString() && x.Type == PromoType.Family)).ToList();
                            if (promoItem != null && promoItem.Count > 0)
                            {
                                isAfterQuantity = promoItem[0].AfterQuantity;
                                campaignQuantity = promoItem[0].Quantity;
                                 return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        // CUSTOMER_BAR
        public bool GetCustomerBarDiscount(string entitykeyId, int bar, out decimal discount)
        {
            // Reads the discount for a customer and bar with a parameterized query; a missing row
            // or NULL returns false with discount 0, and any database error is logged and also
            // returns false.
            discount = 0;
            try
            {
                String query = "Select iddesconto from customerbardiscount where idcliente = @p_idcliente and idzonaservico = @p_idzonaservico;";
                var row = RalnoRa.Data.Db.CurrentDatabase.GetDataRow(query, Db.CurrentDatabase.CreateParameter("@p_idcliente", entitykeyId), Db.CurrentDatabase.CreateParameter("@p_idzonaservico", bar));
                if (row != null && !row.IsNull("iddesconto"))
                {
                    discount = StringUtils.StringToDecimal(row["iddesconto"].ToString());
                    return true;
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }

        }

        // DOCUMENTS
        // Get objects functions
        public XConfigDocumentsTypesBE GetDocumentTypeObjectToApply(int szaoId, int userId)
        {
            // Turns ids into board and employee objects, passing null when a list is not loaded or
            // holds no match.
            return GetDocumentTypeObjectToApply(GlobalVars.GlobalListBoardsBD != null? GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == szaoId) : null, GlobalVars.GlobalListEmployee != null ? GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == userId) : null);
        }

        public XConfigDocumentsTypesBE GetDocumentTypeObjectToApply(SaleZoneAreaObjectBE szao, UserBE user)
        {
            // An explicitly selected type wins; otherwise ConfigPriority orders the board,
            // employee and terminal defaults, and type 1 is the last fallback. Example: with
            // EmployeeTableTerminal, employee default 0 and board default 3, type 3 is used.
            // Returns null when no types are configured or the chosen id is missing.
            if (GlobalVars.GlobalListXConfigDocumentsTypes == null || GlobalVars.GlobalListXConfigDocumentsTypes.Count <= 0)
                return null;

            var currentDocumentType = 0;
            if (GlobalVars.GlobalSelectedDocumentTypeId > 0)
                currentDocumentType = GlobalVars.GlobalSelectedDocumentTypeId;
            else if (GlobalVars.GlobalXConfigBE.OtherConfigurations.ConfigPriority == ConfigPriorities.TableTerminalEmployee)
            {
                if (szao != null && szao.DefaultDocumentTypeId > 0)
                    currentDocumentType = szao.DefaultDocumentTypeId;
                else if (user != null && user.DefaultDocumentTypeId > 0)
                    currentDocumentType = user.DefaultDocumentTypeId;
                else if (IniFile.TerminalConfiguration.DefaultDocumentTypeId > 0)
                    currentDocumentType = IniFile.TerminalConfiguration.DefaultDocumentTypeId;
            }
            else if (GlobalVars.GlobalXConfigBE.OtherConfigurations.ConfigPriority == ConfigPriorities.EmployeeTableTerminal)
            {
                if (user != null && user.DefaultDocumentTypeId > 0)
                    currentDocumentType = user.DefaultDocumentTypeId;
                else if (szao != null && szao.DefaultDocumentTypeId > 0)
                    currentDocumentType = szao.DefaultDocumentTypeId;
                else if (IniFile.TerminalConfiguration.DefaultDocumentTypeId > 0)
                    currentDocumentType = IniFile.TerminalConfiguration.DefaultDocumentTypeId;
            }

            if (currentDocumentType <= 0)
                currentDocumentType = 1;

            return GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.Id == currentDocumentType);
        }

        public XConfigDocumentsSeriesBE GetDocumentSerieObjectToApply(int szaoId, int userId)
        {
            return GetDocumentSerieObjectToApply(GlobalVars.GlobalListBoardsBD != null ? GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == szaoId) : null, GlobalVars.GlobalListEmployee != null ? GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == userId) : null);
        }

        public XConfigDocumentsSeriesBE GetDocumentSerieObjectToApply(SaleZoneAreaObjectBE szao, UserBE user)
        {
            // Same order of sources as the document type but with no fallback to 1: when nothing
            // is chosen the id stays 0, and a serie is returned only if one has Id 0.
            if (GlobalVars.GlobalListXConfigDocumentsSeries == null || GlobalVars.GlobalListXConfigDocumentsSeries.Count <= 0)
                return null;

            var currentDocumentSerie = 0;
            if (GlobalVars.GlobalSelectedSerieId > 0)
                currentDocumentSerie = GlobalVars.GlobalSelectedSerieId;
            else if (GlobalVars.GlobalXConfigBE.OtherConfigurations.ConfigPriority == ConfigPriorities.TableTerminalEmployee)
            {
                if (szao != null && szao.DefaultSerieId > 0)
                    currentDocumentSerie = szao.DefaultSerieId;
                else if (user != null && user.DefaultSerieId > 0)
                    currentDocumentSerie = user.DefaultSerieId;
                else if (IniFile.TerminalConfiguration.DefaultSerieId > 0)
                    currentDocumentSerie = IniFile.TerminalConfiguration.DefaultSerieId;
            }
            else if (GlobalVars.GlobalXConfigBE.OtherConfigurations.ConfigPriority == ConfigPriorities.EmployeeTableTerminal)
            {
                if (user != null && user.DefaultSerieId > 0)
                    currentDocumentSerie = user.DefaultSerieId;
                else if (szao != null && szao.DefaultSerieId > 0)
                    currentDocumentSerie = szao.DefaultSerieId;
                else if (IniFile.TerminalConfiguration.DefaultSerieId > 0)
                    currentDocumentSerie = IniFile.TerminalConfiguration.DefaultSerieId;
            }

            return GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(o => o.Id == currentDocumentSerie);
        }

        /// <summary>
        /// Resolves type and serie from the same board and user ids.
        /// </summary>
        public void GetDocumentTypeAndSerieObjectsToApply(int szaoId, int userId, out XConfigDocumentsTypesBE docType, out XConfigDocumentsSeriesBE docSerie)
        {
            docType = GetDocumentTypeObjectToApply(szaoId, userId);
            docSerie = GetDocumentSerieObjectToApply(szaoId, userId);
        }

        public void GetDocumentTypeAndSerieObjectsToApply(SaleZoneAreaObjectBE szao, UserBE user, out XConfigDocumentsTypesBE docType, out XConfigDocumentsSeriesBE docSerie)
        {
            docType = GetDocumentTypeObjectToApply(szao, user);
            docSerie = GetDocumentSerieObjectToApply(szao, user);
        }

        /// <summary>
        /// Plain lookups by id; each output is null when its list is missing or holds no match.
        /// </summary>
        public void GetDocumentTypeAndSerieObjectsById(int docTypeId, out XConfigDocumentsTypesBE docType, int docSerieId, out XConfigDocumentsSeriesBE docSerie)
        {
            if (GlobalVars.GlobalListXConfigDocumentsTypes == null)
                docType = null;
            else
                docType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.Id == docTypeId);

            if (GlobalVars.GlobalListXConfigDocumentsSeries == null)
                docSerie = null;
            else
                docSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(o => o.Id == docSerieId);
        }

        // ECOTAXA
        public void ApplyEcotaxToBody(DocumentBodyBE body, ItemBE item)
        {
            // For each eco-tax complement of the item, a clone of body becomes an information line
            // (type 15) of the complement item, taxed with the complement's own taxes in the
            // configured region, priced by its formula and added through AddDocumentBody.
            if (item == null)
                return;

            var _itemComplementProvider = new ItemComplementProvider();
            List<ItemComplementBE> list = _itemComplementProvider.GetAll(item.KeyId, ComplementType.EcoTax);

            TaxCodeProvider _taxCodeProvider = new TaxCodeProvider();
            XConfigTaxesBE primaryTax = null;
            XConfigTaxesBE secondaryTax = null;

            ItemBE itemEcotax = null;
            ItemEcoTax itemEcoTaxParameter = null;
            DocumentBodyBE bodyTemp = null;

            ExpressionEvaluator evaluator;

            decimal totalSum = 0;

            for (int i = 0; i < list.Count; i++)
            {
                totalSum = 0;

                itemEcotax = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == list[i].ComplementKeyId);
                // The eco-tax parameter must exist whenever the complement item does, since its
                // Formula is read.
                itemEcoTaxParameter = GlobalVars.GlobalListItemEcoTax.FirstOrDefault(o => o.KeyId == list[i].ComplementKeyId); // Itens de ecotaxa na tabela de base de dados (nos artigos)

                if (itemEcotax != null)
                {
                    primaryTax = _taxCodeProvider.GetPrimaryTax(itemEcotax.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                    secondaryTax = _taxCodeProvider.GetSecondaryTax(itemEcotax.Tax1, GlobalVars.GlobalXConfigBE.RegionId);

                    bodyTemp = body.Clone(); // Duplica o body original para gravar os dados por cima
                    bodyTemp.Id = 0; // Gera novo Id
                    // An empty Guid and a ParentGuid pointing at the source line tie the eco-tax
                    // line to it.
                    bodyTemp.Guid = default(Guid);
                    bodyTemp.ParentGuid = body.Guid;

                    // Faz os preenchimentos dos dados correspondentes do Complemento
                    bodyTemp.ItemKeyId = itemEcotax.KeyId;
                    bodyTemp.ItemDescription = itemEcotax.Description;
                    bodyTemp.ItemType = 15; // O artigo é apenas informação das ecotaxas

                    // Caso não exista nenhum parametrizado de iva, envia DocBodyBE com "sem iva"
                    if (primaryTax != null)
                    {
                        bodyTemp.TaxId = primaryTax.Id;
                        bodyTemp.TaxValue = primaryTax.Tax;
                    }
                    else
                    {
                        bodyTemp.TaxId = 0;
                        bodyTemp.TaxValue = 0;
                    }

                    if (secondaryTax != null)
                    {
                        bodyTemp.SecondTaxId = secondaryTax.Id;
                        bodyTemp.SecondTaxValue = secondaryTax.Tax;
                    }
                    else
                    {
                        bodyTemp.SecondTaxId = 0;
                        bodyTemp.SecondTaxValue = 0;
                    }

                    // gerir primeiro valores do parametro vindo da tabela Ecotax
                    evaluator = new ExpressionEvaluator(itemEcoTaxParameter.Formula);
                    // With a valid formula, Capacity, TotalNetAmount, the complement's Quantity as
                    // ItemTax and the parameter's Tax feed the evaluation, and the result is
                    // grossed up by both taxes. Example: result 1.00 with 23% tax gives price
                    // 1.23. Without a valid formula, price and quantity stay as cloned from body.
                    if (!String.IsNullOrEmpty(itemEcoTaxParameter.Formula) && !evaluator.HasErrors)
                    {
                        decimal? result = 0;

                        evaluator.TrySetParamValue("Capacity", item.Capacity);
                        evaluator.TrySetParamValue("TotalNetAmount", body.TotalNetAmount);
                        evaluator.TrySetParamValue("ItemTax", list[i].Quantity);
                        evaluator.TrySetParamValue("Tax", itemEcoTaxParameter.Tax);
                        result = evaluator.GetValue();

                        bodyTemp.Quantity = body.Quantity;
                        bodyTemp.RetailPrice = Convert.ToDecimal(result);

                        // Verfica se o itemTax da ecotax tem iva válido
                        if (primaryTax != null) totalSum += primaryTax.Tax;
                        if (secondaryTax != null) totalSum += secondaryTax.Tax;

                        // Acrescenta os impostos ao preço da ecotaxa
                        bodyTemp.RetailPrice = bodyTemp.RetailPrice * (1 + (totalSum / 100));
                    }

                    RecalculateBody(bodyTemp);
                    AddDocumentBody(bodyTemp, itemEcotax);
                }
            }
        }

        #endregion

        /// <summary>
        /// Picks the first positive price line in order: when automatic recalculation is off or the
        /// customer has no line, GlobalFPreco then GlobalPriceRange; then happy hour, the
        /// customer's line, the bar's line, the card serie's price and finally the table's. Returns
        /// 0 when none applies.
        /// </summary>
        public int GetActivePriceLineId(Entity customer, int tableNumber, SeriesDiscountBE cardSerie, int bar)
        {
            int priceRangeToApply = 0;
            if (!IniFile.TerminalConfiguration.AutoRecalculateDocument || customer == null || (customer != null && customer.PriceLine <= 0))
            {
                priceRangeToApply = GlobalVars.GlobalFPreco;
                if (priceRangeToApply <= 0)
                    priceRangeToApply = GlobalVars.GlobalPriceRange;
            }
            if (priceRangeToApply <= 0)  // Verificar Happy_hour
                priceRangeToApply = GetHappyHourPriceLine();
            if (priceRangeToApply <= 0 && customer != null && customer.PriceLine > 0)
                priceRangeToApply = customer.PriceLine;
            if (priceRangeToApply <= 0 && bar > 0 && GlobalVars.GlobalListBarPrices != null && GlobalVars.GlobalListBarPrices.Count > 0)
            {
                var barPrice = GlobalVars.GlobalListBarPrices.FirstOrDefault(o => o.Id == bar);
                if (barPrice != null)
                    priceRangeToApply = barPrice.PriceId;
            }
            if (priceRangeToApply <= 0 && cardSerie != null && cardSerie.Price > 0)
                priceRangeToApply = cardSerie.Price;
            if (priceRangeToApply <= 0 && tableNumber > 0)
                priceRangeToApply = BoardZoneBO.GetBoardItemPrice(tableNumber);

            return priceRangeToApply;
        }

        public int GetHappyHourPriceLine()
        {
            // Returns the Price of the first active happy hour whose terminal range, weekday, date
            // range and time window all contain the current moment, or 0. The day comes from the
            // OS clock or the session date according to UseOSDate, but the time of day always
            // comes from the OS clock.
            int packPriceRange = 0;
            foreach (var _happyhour in GlobalVars.GlobalListHappyHour)
            {
                if (_happyhour.Inactive) continue;
                if (IniFile.Terminal < _happyhour.StartTerminal || IniFile.Terminal > _happyhour.EndTerminal) continue;
                DateTime happyHourDate;

                if (_happyhour.UseOSDate)
                    happyHourDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                else
                    happyHourDate = new DateTime(GlobalVars.GlobalXConfigBE.SessionDate.Year, GlobalVars.GlobalXConfigBE.SessionDate.Month, GlobalVars.GlobalXConfigBE.SessionDate.Day, 0, 0, 0);


                if (!_happyhour.IsWeekDayActive(Utils.Utils.GetWeekDayFromDate(happyHourDate))) continue;

                var _dtStart = new DateTime(_happyhour.StartDate.Year, _happyhour.StartDate.Month, _happyhour.StartDate.Day, 0, 0, 0);
                var _dtEnd = new DateTime(_happyhour.EndDate.Year, _happyhour.EndDate.Month, _happyhour.EndDate.Day, 0, 0, 0);

                if (happyHourDate.CompareTo(_dtStart) >= 0 && happyHourDate.CompareTo(_dtEnd) <= 0)
                {
                    happyHourDate = happyHourDate.AddHours(DateTime.Now.Hour);
                    happyHourDate = happyHourDate.AddMinutes(DateTime.Now.Minute);
                    happyHourDate = happyHourDate.AddSeconds(DateTime.Now.Second);

                    _dtStart = new DateTime(happyHourDate.Year, happyHourDate.Month, happyHourDate.Day,
                                         _happyhour.StartHour.Hour, _happyhour.StartHour.Minute,
                                         _happyhour.StartHour.Second);
                    _dtEnd = new DateTime(_dtStart.Year, _dtStart.Month, _dtStart.Day,
                                         _happyhour.EndHour.Hour, _happyhour.EndHour.Minute,
                                         _happyhour.EndHour.Second);
                    // A window whose start is not before its end crosses midnight, so the end
                    // moves to the next day, and a time before the start shifts the window back a
                    // day. Example: 22:00 to 02:00 checked at 01:00 becomes 22:00 the day before
                    // to 02:00 today, which contains 01:00.
                    if (_dtStart.CompareTo(_dtEnd) >= 0)
                    {
                        _dtEnd = _dtEnd.AddDays(1);
                        if (happyHourDate.CompareTo(_dtStart) < 0)
                        {
                            _dtStart = _dtStart.AddDays(-1);
                            _dtEnd = _dtEnd.AddDays(-1);
                        }
                    }

                    if (happyHourDate.CompareTo(_dtStart) >= 0 && happyHourDate.CompareTo(_dtEnd) <= 0
                    && IniFile.Terminal >= _happyhour.StartTerminal &&
                    IniFile.Terminal <= _happyhour.EndTerminal)
                    {
                        packPriceRange = _happyhour.Price;
                        break;
                    }
                }
            }
            return packPriceRange;
        }

        /// <summary>
        /// body is the line passed to AddDocumentBody and item its catalogue entry, which may be
        /// null.
        /// </summary>
        public delegate void EventHandlerItemAdded(DocumentBodyBE body, ItemBE item);
        /// <summary>
        /// body is the line passed to RemoveFromDocumentBody, raised after the quantities are
        /// removed.
        /// </summary>
        public delegate void EventHandlerItemRemoved(DocumentBodyBE body);
    }
}
