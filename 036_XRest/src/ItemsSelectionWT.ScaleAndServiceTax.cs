/*
 * Part of the item selection screen: it reads the trade scale, labels the current document, adds
 * or removes the service-tax line and reacts to lines added to or removed from the open document.
 * Most methods read shared state from GlobalVars and IniFile.TerminalConfiguration rather than
 * from parameters, so their results depend on the session and terminal setup. Scale reading may
 * ask the operator to retry, and it reports that choice back through a by-ref struct instead of
 * retrying itself. The item-added and item-removed handlers keep composite children, attributes,
 * serial numbers and batches in step with each line's quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using NLog;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.License;
using RalnoRa.Scales;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Log = RalnoRa.Utils.Log;
using StringUtils = RalnoRa.Utils.StringUtils;

namespace XRest
{
    public partial class ItemsSelectionWT : BinContainer
    {
        /// <summary>
        /// Static, so every instance of the screen shares one list; it starts as null until some
        /// code assigns it.
        /// </summary>
        static public List<int> ListOfPages = null;

        /// <summary>
        /// Evaluated once, when the type is first initialised, so it reflects IniFile.Terminal at
        /// that moment; with terminal 3 it is 999999 + 3 = 1000002, giving each terminal its own
        /// number.
        /// </summary>
        public static int DeliveryBoardNumber = 999999 + IniFile.Terminal;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// One reading of the scale: the price of the item weighed (the scale shows it) and whether
        /// the operator asked to read again.
        /// </summary>
        struct ScaleWeightReading {
            /// <summary>
            /// Passed as the third argument on every ReadWeight call, including the repeated
            /// verification reads.
            /// </summary>
            public decimal itemPrice;
            /// <summary>
            /// Only ReadScaleWeight sets this, and only when verification runs or an exception is
            /// caught; on other paths it keeps whatever the caller put in it.
            /// </summary>
            public bool shouldReadWeightAgain;
        }

        /// <summary>
        /// Returns the weight as the scale's string, or "0" when no scale is configured or reading
        /// failed; the caller decides whether to call again by checking
        /// reading.shouldReadWeightAgain, which is why the struct is passed by ref.
        /// </summary>
        string ReadScaleWeight(ref ScaleWeightReading reading) {
            try {
                // A scale is used only if the driver is the Mercury API one, which needs no port,
                // or if a port is configured; otherwise the weight is reported as "0" without
                // touching the hardware.
                if (IniFile.TerminalConfiguration.TradeBalanceDriver == (int)WeighingScaleManager.ScaleDriver.MercuryAPIScale
                    || !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TradeBalancePort)) {

                    // First reading; verification below only starts if this one came back
                    // non-empty.
                    string curWeight = new WeighingScaleManager().ReadWeight(IniFile.TerminalConfiguration.TradeBalanceDriver, 10, reading.itemPrice);
                    //Verify twice reading in read mode
                    if (IniFile.ScaleVerify > 0 && !string.IsNullOrEmpty(curWeight)) {
                        // Stays null if the loop never runs, so a mismatch is what the retry test
                        // sees in that case.
                        string secWeight = null;
                        // Takes up to ScaleVerify pairs of fresh readings and stops at the first
                        // pair that agrees; with ScaleVerify = 2 that is at most four more reads.
                        // If no pair agrees, the last first-of-pair reading is the one returned.
                        for (int i = 0; i < IniFile.ScaleVerify; i++) {
                            curWeight = new WeighingScaleManager().ReadWeight(IniFile.TerminalConfiguration.TradeBalanceDriver, 10, reading.itemPrice);
                            secWeight = new WeighingScaleManager().ReadWeight(IniFile.TerminalConfiguration.TradeBalanceDriver, 10, reading.itemPrice);
                            if (curWeight == secWeight)
                                break;
                        }

                        double weight;
                        // The parsed value is used only for the threshold test and for the number
                        // shown in the prompt; the string itself is what gets returned.
                        StringUtils.TryGetDouble(curWeight, out weight);

                        // The operator is asked to retry when the last pair disagreed, or when a
                        // ScaleVerifyAfter threshold is set and the weight exceeds it. For
                        // example, with a threshold of 5 and a weight of 6.2, the prompt appears
                        // even though both readings agree. Choosing Retry sets the flag, and
                        // Cancel clears it.
                        reading.shouldReadWeightAgain = (curWeight != secWeight || (IniFile.ScaleVerifyAfter > 0 && weight > IniFile.ScaleVerifyAfter))
                            && MessageDG.ShowQuestionRetryCancel(mainWindow, Constant.ApplicationName, Language.Translate(38522) + "\n\n" + weight.ToString("0.000")) == MessageDG.MessageResponse.Retry;
                    }

                    return curWeight;
                } else {
                    return "0";
                }
            } catch (UnstableWeightReadingException) {
                // An unstable weight gets its own translated message. As with any other failure,
                // the method still falls through to return "0", and only the flag tells the caller
                // to try again.
                reading.shouldReadWeightAgain = MessageDG.ShowQuestionRetryCancel(mainWindow, Constant.ApplicationName,Language.Translate(38518)) == MessageDG.MessageResponse.Retry;
            } catch (Exception ex) {
                // Any other error shows its raw message in the same retry or cancel prompt.
                reading.shouldReadWeightAgain = MessageDG.ShowQuestionRetryCancel(mainWindow, Constant.ApplicationName, ex.Message) == MessageDG.MessageResponse.Retry;
            }
            return "0";
        }

        /// <summary>
        /// Sets the display type serie.
        /// </summary>
        /// <param name="currentSaleZoneAreaObject">Current sale zone area object.</param>
        /// <param name="currentUser">Current user.</param>
        public void SetDisplayTypeSerie(SaleZoneAreaObjectBE currentSaleZoneAreaObject, UserBE currentUser)
        {
            // Null arguments are replaced with empty objects so that their Id can be read below.
            if (currentSaleZoneAreaObject == null)
                currentSaleZoneAreaObject = new SaleZoneAreaObjectBE();

            if (currentUser == null)
                currentUser = new UserBE();

            XConfigDocumentsTypesBE xConfigDocumentsTypesBE;
            XConfigDocumentsSeriesBE xConfigDocumentsSeries;

            DocumentControllerBO documentController = new DocumentControllerBO();
            // The controller picks the document type and series from the sale zone object and the
            // user; either of them may come back null, which the lines below allow for.
            documentController.GetDocumentTypeAndSerieObjectsToApply(currentSaleZoneAreaObject.Id, currentUser.Id, out xConfigDocumentsTypesBE, out xConfigDocumentsSeries);

            // Without the global list of document types the label is left as it was, even though
            // the type and series were already looked up.
            if (GlobalVars.GlobalListXConfigDocumentsTypes == null)
                return;
            
            // A document date set explicitly (anything other than DateTime.MinValue) takes
            // precedence over the session date.
            var workingDate = GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue
                ? GlobalVars.GlobalCurrentDocumentDate
                : GlobalVars.SessionDate;

            // When electronic invoicing is configured, the series text comes from the helper
            // rather than the raw series Id; otherwise a null series gives a null value, which
            // interpolates as empty.
            var serieValue = GlobalVars.IsElectronicInvoiceAOConfigured
                    ? AgtApiHelper.GetSerieValueForFE(xConfigDocumentsSeries?.Id.ToString(), xConfigDocumentsTypesBE, xConfigDocumentsSeries)
                    : xConfigDocumentsSeries?.Id.ToString();

            var keyId = xConfigDocumentsTypesBE?.KeyId ?? string.Empty;

            // Gives "dd-MM-yyyy [series / type key]", with an empty part wherever a value is
            // missing.
            var label = $"{workingDate:dd-MM-yyyy} [{serieValue} / {keyId}]";
            
            labelWorkingDate.Text = label;
            // The same string is assigned again through Markup, so GTK parses it as Pango markup
            // when displaying it.
            labelWorkingDate.Markup = labelWorkingDate.Text;
        }

        /// <summary>
        /// Sets the display type serie.
        /// </summary>
        /// <param name="currentDocumentSerieObject">Current document serie object.</param>
        /// <param name="currentDocumentTypeObject">Current document type object.</param>
        public void SetDisplayTypeSerie(XConfigDocumentsSeriesBE currentDocumentSerieObject, XConfigDocumentsTypesBE currentDocumentTypeObject)
        {
            // Starts from the session date and switches to the document date only when one is set;
            // this is the same choice as the first overload, but without the electronic-invoice
            // series lookup.
            DateTime workingDate = GlobalVars.SessionDate;
            if (GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue)
                workingDate = GlobalVars.GlobalCurrentDocumentDate;
            // A null series or type becomes an empty string inside the brackets instead of
            // throwing.
            labelWorkingDate.Text = workingDate.ToString("dd-MM-yyyy") + " [" + (currentDocumentSerieObject == null ?"":currentDocumentSerieObject.Id.ToString()) + " / " + (currentDocumentTypeObject == null ? "" : currentDocumentTypeObject.KeyId) + "]";
            labelWorkingDate.Markup = labelWorkingDate.Text;
        }

        /// <summary>
        /// Sets the display type serie.
        /// </summary>
        /// <param name="documentDate">Document date.</param>
        /// <param name="documentSerie">Document serie.</param>
        /// <param name="documentType">Document type.</param>
        public void SetDisplayTypeSerie(DateTime documentDate, int documentSerie, int documentType, int number)
        {
            // The global document date, when set, overrides the date passed in, so the
            // documentDate argument only counts while no global date is set.
            if (GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue)
                documentDate = GlobalVars.GlobalCurrentDocumentDate;
            // The type's key is resolved from its id through Function.GetDocumentTypeKeyIdById,
            // and the document number is added after "Nr.".
            labelWorkingDate.Text = documentDate.ToString("dd-MM-yyyy") + " [" + (documentSerie.ToString()) +
                                    " / " + Function.GetDocumentTypeKeyIdById(documentType) + "] Nr."+number.ToString();
            labelWorkingDate.Markup = labelWorkingDate.Text;
        }
        /// <summary>
        /// Resets the logins.
        /// </summary>
        /// <param name="dbContext">DbContext.</param>
        public void ResetLogins(DbUniversal dbContext)
        {
            try
            {
                // reset users logins
                var commandText = "update users set logins = 0";
                // Clears the logins column on every row of users, with no filter; any failure is
                // only logged, so the caller is never told.
                dbContext.ExecuteCommand(commandText);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Resets the logged commands.
        /// </summary>
        /// <param name="dbContext">Db context.</param>
        public void ResetLogedCommands(DbUniversal dbContext)
        {
            try
            {
                // reset work session
                var commandText = "update x64conections set isloged = 0;";
                // Sets isloged to 0 on every row of x64conections; as in ResetLogins, errors are
                // logged and swallowed.
                dbContext.ExecuteCommand(commandText);                                
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Inserts the service tax.
        /// </summary>
        /// <returns>The service tax.</returns>
        /// <param name="listDocs">List docs.</param>
        /// <param name="boardNumber">Board number.</param>
        /// <param name="employeeNumber">Employee number.</param>
        public decimal InsertServiceTax(List<DocumentBodyBE> listDocs, int boardNumber, int employeeNumber)
        {
            // While the delivery module dialog exists, no service tax is added unless delivery
            // service tax is enabled.
            if (DeliveryModuleDG != null && !GlobalVars.GlobalDeliveryServiceTax)
                return 0;

            var itemProvider = new ItemProvider();
            var salesDocumentProvider = new SalesDocumentProvider();

            // In Brazil a board whose service tax was cancelled or suspended gets none; a board
            // not found in the database is charged as usual.
            if (GlobalVars.GlobalIsBrazil)
            {
                var saleZoneAreaObject = SaleZoneAreaObjectBO.GetInstance().DbSelect(boardNumber);
                if (saleZoneAreaObject != null)
                {
                    if (saleZoneAreaObject.ServiceTxCanceled || saleZoneAreaObject.ServiceTxSuspended)
                    {
                        return 0;
                    }
                }
            }

            // Uses the tax whose Id matches the configured service-tax id, and otherwise falls
            // back to the first tax in the global list.
            var serviceTax = GlobalVars.GlobalListTaxes.Find(t => (decimal)t.Id == GlobalVars.GlobalServiceTaxesId);
            if (serviceTax == null)
                serviceTax = GlobalVars.GlobalListTaxes[0];

            // The amount comes from DocumentBodyBO.CalculateServiceTax over the given lines; a
            // zero or negative result adds nothing.
            var total = DocumentBodyBO.GetInstance().CalculateServiceTax(listDocs, false, false, false);
            if (total <= 0)
                return 0;
            // This check has to come before the header copy below, which reads listDocs[0].
            if (listDocs.Count == 0)
                return 0;

            // Creates or refreshes the reserved item "9003" with the translated description, this
            // total and the chosen tax, so that the line inserted below has a matching item.
            ItemProvider.CreateOrUpdateReservedItem(Db.CurrentDatabase, "9003", Language.Translate(13552), total, serviceTax);

            //Busca item criado ou existente
            var item = GlobalVars.GlobalListItemBE.Find(i => i.KeyId == "9003");
            //Preenche o DocumentBodyBE de acordo com o existente no listDocs de forma generica,independente do tipo de documento
            var serviceTaxDocument = new DocumentBodyBE();
            // Session, document number, series, terminal, shop, warehouse, dates, entity and order
            // are copied from the first line, so the service-tax row attaches to the same document
            // whatever its type.
            serviceTaxDocument.Session = listDocs[0].Session;
            serviceTaxDocument.Shift = listDocs[0].Shift;
            serviceTaxDocument.Number = listDocs[0].Number;
            serviceTaxDocument.SaleZoneAreaObjectId = boardNumber;
            serviceTaxDocument.SerieId = listDocs[0].SerieId;
            serviceTaxDocument.Terminal = listDocs[0].Terminal;
            serviceTaxDocument.NumDocCX = listDocs[0].NumDocCX;
            serviceTaxDocument.IdShop = listDocs[0].IdShop;
            serviceTaxDocument.OriginWarehouse = listDocs[0].OriginWarehouse;
            serviceTaxDocument.SessionDate = listDocs[0].SessionDate;
            serviceTaxDocument.CreationUserId = listDocs[0].CreationUserId;
            serviceTaxDocument.CreationDate = listDocs[0].CreationDate;
            serviceTaxDocument.EntityKeyId = listDocs[0].EntityKeyId;
            serviceTaxDocument.OrderNumber = listDocs[0].OrderNumber;
            serviceTaxDocument.ItemKeyId = "9003";
            serviceTaxDocument.ItemDescription = Language.Translate(13552);
            // One unit priced at the whole total, so Total, RetailPrice and TotalIncome are all
            // the same amount and no tax value is stored on the row.
            serviceTaxDocument.Total = total;
            serviceTaxDocument.RetailPrice = total;
            serviceTaxDocument.TotalIncome = total;
            serviceTaxDocument.TotalTaxes = 0;

            serviceTaxDocument.Quantity = 1;
            serviceTaxDocument.Discount = "0";
            // The tax id comes from the item found above, while the rate comes from the selected
            // service tax.
            serviceTaxDocument.TaxId = item.Tax1;
            serviceTaxDocument.TaxValue = serviceTax.Tax;

            // The row goes to TmpDocumentsTables, the same table DeleteServiceTax clears by board
            // number and item key "9003".
            salesDocumentProvider.DocumentBodyInsert(serviceTaxDocument, "TmpDocumentsTables");
            // Returns the amount added so the caller can add it to the document total; the early
            // exits above return 0.
            return total;
        }

        /// <summary>
        /// Deletes the service tax.
        /// </summary>
        /// <param name="boardNumber">Board number.</param>
        public void DeleteServiceTax(int boardNumber)
        {
            try
            {
                // only delete for Brazil
                if (GlobalVars.GlobalIsBrazil)
                {
                    // The board number is an int concatenated into the SQL. Only the reserved
                    // "9003" rows of that board are removed, and this runs only when
                    // GlobalIsBrazil is set.
                    string queryString = "Delete from TmpDocumentsTables where SaleZoneAreaObjectId = " + boardNumber.ToString() + " and ItemKeyId = '9003';";
                    Db.CurrentDatabase.ExecuteCommand(queryString);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex.ToString());
            }
        }

        #region activate buttons

        /// <summary>
        /// Long-press handler for an item button; it opens the quick item editor and, on OK, points
        /// the button at the saved item. It does nothing unless long press is enabled and the
        /// terminal is online.
        /// </summary>
        public void ARTIGOS(CustomButtonCC button) {
            if (!IniFile.TerminalConfiguration.TerminalMisc.UseButtonLongPress || GlobalVars.IsOffline)
                return;

            // If the logged-in employee is not in the global list, nothing happens.
            UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
            if (user == null)
                return;
            // Supervisors and managers skip the password. Other users must enter the password
            // stored for the CONSARTIGO function, if one is configured, and any response other
            // than Accept stops here.
            if (!user.Supervisor && !user.Manager) {
                string functionPassword = "";
                if (GlobalVars.GlobalDicFunctionPasswords != null)
                    GlobalVars.GlobalDicFunctionPasswords.TryGetValue(Localization.TranslateFunction("CONSARTIGO"), out functionPassword);
                if (!string.IsNullOrWhiteSpace(functionPassword)) {
                    PasswordUI passwordWindow = new PasswordUI(mainWindow, functionPassword);
                    int responsepass = passwordWindow.Run();
                    if (responsepass != (int)(Gtk.ResponseType.Accept))
                        return;
                }
            }

            // The button is checked only after the password step, so a null button can still
            // trigger the password prompt.
            if (button == null)
                return;

            ButtonBE _buttonBE = ButtonBO.GetInstance().FindById(matrixButtons, button.Id);
            if (_buttonBE == null)
                return;
            // Only buttons whose function maps to ITEM_N are edited; buttons for other functions
            // are ignored.
            if (Localization.PTFunction(_buttonBE.Function) != "ITEM_N")
                return;

            ItemBE _item = null;
            if (!String.IsNullOrEmpty(_buttonBE.Parameter)) {
                // The button parameter is matched against item keys ignoring case and surrounding
                // spaces.
                _item = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId.Trim().ToUpper() == _buttonBE.Parameter.Trim().ToUpper());
            }

            // With no parameter, or no matching item, a new item is started with a suggested key,
            // so a long press on an empty item button creates an item.
            if (_item == null) {
                _item = ItemBE.NewItem();
                ItemProvider _itemProvider = new ItemProvider();
                _item.KeyId = _itemProvider.GetNewSugestedKeyId();
            }

            // Edit Item Form
            ItemQuickEditUI _itemForm = null;
            // On the FamixPlus page the editor is opened with the fourth boolean set to false; on
            // every other page it is true.
            if (GlobalVars.GlobalPageNumber != GlobalVars.FamixPlus_PageNumber)
                _itemForm = new ItemQuickEditUI(mainWindow, _item, _buttonBE, null, true, true);
            else
                _itemForm = new ItemQuickEditUI(mainWindow, _item, _buttonBE, null, false, true);
            _itemForm.ShowAll();

            // FormItem Destroyed Event
            _itemForm.Destroyed += delegate (object sender, EventArgs e) {

                ItemQuickEditUI _itemForm2 = sender as ItemQuickEditUI;
                if (_itemForm2 == null)
                    return;

                // Cancelling or closing without OK leaves the button unchanged.
                if (_itemForm2.Response != MessageDG.MessageResponse.Ok)
                    return;

                _itemForm2.CurrentButtonBE.Function = "ITEM_N";
                // The button now points at the saved item's key, so a new item's suggested key
                // becomes the button's parameter.
                _itemForm2.CurrentButtonBE.Parameter = _itemForm2.CurrentItem.KeyId;

                CustomButtonCC.ItemTextBE _itemTextBE = _itemForm2.CurrentButtonBE.Button.CurrentItemTextBE;
                _itemTextBE.Text = _itemForm2.CurrentItem.Description;
                _itemForm2.CurrentButtonBE.Button.AddItemTextBE(_itemTextBE);
                _itemForm2.CurrentButtonBE.Text = _itemForm2.CurrentItem.Description;
                // A price is shown when either price option is on; the mask depends on
                // ShowPriceInItemsButtons, and spaces are removed from the formatted text.
                if (IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons
                    || (IniFile.TerminalConfiguration.TerminalMisc.ShowCurrencyPriceInItemsButtons)) {
                    _itemForm2.CurrentButtonBE.Button.SetPrice(string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons) + "}", _itemForm2.CurrentItem.RetailPrice1).Replace(" ", ""));
                    _itemForm2.CurrentButtonBE.Button.ShowLabelPrice();
                }

                // Normal pages persist the whole button matrix, while the FamixPlus page reloads
                // its current family instead of saving.
                if (GlobalVars.GlobalPageNumber != GlobalVars.FamixPlus_PageNumber) {
                    PageBO.GetInstance().SaveAll(MainWindow.listMatrixBE);
                } else {
                    _famixContent.InitFamily(_famixContent.CurrentItemGroup);
                }
            };
        }

        /// <summary>
        /// Opens the quick item editor for the item on the grid's selected line, behind the same
        /// password gate as ARTIGOS; nothing is done when the editor closes.
        /// </summary>
        public void ShowSelectedGridItem() {
            UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);

            if (user == null)
                return;

            if (!user.Supervisor && !user.Manager) {
                string functionPassword = "";
                if (GlobalVars.GlobalDicFunctionPasswords != null)
                    GlobalVars.GlobalDicFunctionPasswords.TryGetValue(Localization.TranslateFunction("CONSARTIGO"), out functionPassword);
                if (!string.IsNullOrWhiteSpace(functionPassword)) {
                    PasswordUI passwordWindow = new PasswordUI(mainWindow, functionPassword);
                    int responsepass = passwordWindow.Run();
                    if (responsepass != (int)(Gtk.ResponseType.Accept))
                        return;
                }
            }
            DocumentBodyBE selectedDocument = dataGridListView.GetSelectedDocument();
            if (selectedDocument == null)
                return;

            // The item is looked up by key ignoring case (without trimming); if the key is no
            // longer in the global list, nothing opens.
            ItemBE _item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId.ToUpper() == selectedDocument.ItemKeyId.ToUpper());
            if (_item == null)
                return;
            
            // Edit Item Form
            ItemQuickEditUI _itemForm = new ItemQuickEditUI(mainWindow, _item, null, null, false, true);
            _itemForm.ShowAll();
        }

        public void SectionScalesReset(DbUniversal dbContext) {
            // Resets the scales through GenericScaleManager; tickets are offered for printing only
            // when the call succeeds and returns at least one.
            FunctionResponse<List<ScaleTicket>> res = new GenericScaleManager(dbContext).ResetScales();
            if (res.Success && res.ResponseData != null && res.ResponseData.Count > 0) {

                try {

                    // The question shows how many tickets were returned, and printing runs only on
                    // Yes.
                    if (MessageDG.ShowQuestionYesNo(this.mainWindow,
                                                    Constant.ApplicationName,
                                                    Language.Translate(44800, new string[] { res.ResponseData.Count.ToString() })) == MessageDG.MessageResponse.Yes) {

                        // Chamar a função de imprimir as etiquetas
                        XCPrintSystem.PrintFunctionScaleTickets(res.ResponseData);
                    }

                } catch (Exception ex) {
                    // Errors from the dialog or the printing are logged and not shown to the user.
                    Log.Write(ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs after a line is added to the document: it saves attributes, expands composite items
        /// into their components with a stock check, and then opens the attribute request window
        /// when needed.
        /// </summary>
        protected void DocumentController_ItemAdded(DocumentBodyBO documentBodyBO, DocumentBodyBE body, ItemBE item)
        {
            var documentProvider = new SalesDocumentProvider(documentBodyBO.CurrentDb);

            // Attributes are saved only when the module is licensed, the line carries attribute
            // info and the item defines at least one attribute.
            if (SolroMex.IsModuleActive(LicenseModules.itemAttributes) && body.AttributesInfo != null && item.AttributeInfo.Attributes.Count > 0)
            {
                documentProvider.SaveAttributes(body, item, true);
            }

            // Collects the added line plus any component lines, so the attribute window below can
            // cover all of them.
            var selectedDocumentList = new List<DocumentBodyBE> { body };
            // Only composites of CompositeType.None that have component details are expanded here.
            if (item != null && item.ItemType == (int)ItemType.Composite && item.CompositeType == CompositeType.None && item.CompositeDetails != null)
            {
                // O item é composto, está sendo adicionado pela primeira vez ao doc e não possui componentes
                if (body.Parent != null)
                {
                    // When a component line triggered this, the work is done on its parent,
                    // because components are kept on the parent line.
                    body = body.Parent;
                }
                // A parent without components is being added for the first time, so its components
                // must be requested from the operator.
                if (body.Components == null || body.Components.Count == 0)
                {
                    // Clear para descartar os valores adicionados no FillData, 
                    // pois aqui estão sendo considerados os componentes que impactam estoque 
                    // e na adição sem componentes eles devem ser considerados
                    body.Components = null;
                    var compositeUI = new CompositeItemRequestUI(this.mainWindow, body, item);
                    // If the initial validation returns an empty string, the dialog is confirmed
                    // straight away without being shown; otherwise the operator fills it in.
                    if (compositeUI.DialogShowInitialValidate() != string.Empty)
                    {
                        compositeUI.Run();
                    }
                    else
                    {
                        compositeUI.FormButtonOK_Clicked(null);
                    }

                    if (compositeUI.Response == MessageDG.MessageResponse.Ok)
                    {
                        // Atualiza valor total do pai
                        documentBodyBO.RecalculateBody(body);

                        // Avoid duplicated register with same item on the document in the dabatase
                        var existingParentbody = this.documentController.GetBodyWithItem(body.ItemKeyId);
                        // Reusing the Id of the existing parent row makes the update below
                        // overwrite that row instead of creating a second one for the same item.
                        if (existingParentbody != null)
                        {
                            body.Id = existingParentbody.Id;
                        }

                        // Atualiza o body pai do item composto
                        documentProvider.DocumentBodyUpdate(body, "TmpDocumentsBodys" + IniFile.Terminal);

                        // Insere os filhos
                        foreach (var detail in body.Components)
                        {
                            detail.ParentGuid = body.Guid;                            
                            // Component quantity is the parent quantity times the units per
                            // parent; two parents of a component with 3 units give 6.
                            detail.Quantity = (body.Quantity * detail.ComponentUnits);

                            documentController.AddComplement(documentBodyBO, body, detail, false, detail.Guid);

                            var bodyComponent = new DocumentBodyBE();
                            bodyComponent.FillFromBodyComponent(detail, body, addingFirstTime: true);
                            // The stock is checked on a body built from the component; if it
                            // fails, the whole parent is removed and the remaining components are
                            // skipped.
                            if (!VerifyStock(this.mainWindow, detail.Item, bodyComponent, bodyComponent.Quantity, false, documentBodyBO.CurrentDb))
                            {
                                documentController.RemoveFromDocumentBody(null, body, body.Quantity, documentBodyBO);
                                break;
                            }
                            selectedDocumentList.Add(bodyComponent);
                        }
                    }
                    else
                    {
                        // Cancelling the component dialog removes the parent line that was just
                        // added.
                        documentController.RemoveFromDocumentBody(null, body, body.Quantity, documentBodyBO);
                    }
                }
                else
                {
                    // O item composto sendo adicionado é repetido, ou seja, não é a primeira vez que o pai é adicionado
                    // Atualiza somente os valores totais dos filhos
                    foreach (var branch in body.Components)
                    {
                        branch.Quantity = (body.Quantity * branch.ComponentUnits);

                        documentController.UpdateComplement(documentBodyBO, body, branch);

                        var bodyComponent = new DocumentBodyBE();
                        bodyComponent.FillFromBodyComponent(branch, body, addingFirstTime: true);
                        if (!VerifyStock(this.mainWindow, branch.Item, bodyComponent, bodyComponent.Quantity, false, documentBodyBO.CurrentDb))
                        {
                            documentController.RemoveFromDocumentBody(null, body, body.Quantity, documentBodyBO);
                            break;
                        }
                        selectedDocumentList.Add(bodyComponent);
                    }
                }
            }

            // Show attributes for selected item
            if (new AttributesRequestManager(documentBodyBO.CurrentDb).AttributesDetailRequestRequired(item, GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, null))
            {
                var list = new List<DocumentBodyBE>();
                // A clone of the grid's selected line replaces any collected line with the same
                // item key (ignoring case) and the same attributes code, so the window works on
                // the grid's version of that line.
                var selectedBody = dataGridListView.GetSelectedDocument()?.Clone();
                foreach (var bodyBE in selectedDocumentList)
                {
                    if (selectedBody != null)
                    {
                        if (selectedBody.ItemKeyId.Equals(bodyBE.ItemKeyId, StringComparison.InvariantCultureIgnoreCase) && (selectedBody.AttributesCode == bodyBE.AttributesCode))
                        {
                            list.Add(selectedBody);
                            continue;
                        }
                    }

                    list.Add(bodyBE);
                }

                var attributes = new AttributesRequestUI(mainWindow, list, GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber);
                // The window is run only when it reports something to show.
                if (attributes.ShowWindow)
                {
                    attributes.Run();
                }
            }
        }

        /// <summary>
        /// Runs after a line's quantity drops: attribute data is deleted, and collected serial
        /// numbers or batches are trimmed, so none of them outlive or exceed the line.
        /// </summary>
        protected void DocumentController_ItemRemoved(DocumentBodyBO documentBodyBO, DocumentBodyBE body)
        {
            // If modular attrbites is active remove the attributes pertaining to the removed document.
            if (SolroMex.IsModuleActive(LicenseModules.itemAttributes))
            {
                // Attribute rows are deleted only when the line reaches zero; a partial reduction
                // keeps them.
                if (body.Quantity == 0m)
                {
                    if (body.AttributesInfo != null && body.AttributesInfo.Attributes != null)
                    {
                        new SalesDocumentProvider(documentBodyBO.CurrentDb).DeleteDetailAttributes(body.Guid);
                    }
                }
            }

            // Se a funcionalidade de números de série está ativa e se o item do documento está nos números de série coletados,
            // remove ou diminui a quantidade de item da lista
            if (SolroMex.IsModuleActive(LicenseModules.itemSerialNumbers))
            {
                // Serial numbers are keyed by the line's Guid; lines without collected serials are
                // skipped.
                if (GlobalVars.GlobalDictionaryItemSerialNumbers.ContainsKey(body.Guid))
                {
                    if (body.Quantity == 0m)
                    {
                        // Retira coleção da lista
                        GlobalVars.GlobalDictionaryItemSerialNumbers.Remove(body.Guid);
                    }
                    else
                    {
                        // Retira os excedentes da lista
                        var itemSerialNumberList = GlobalVars.GlobalDictionaryItemSerialNumbers[body.Guid];
                        // Trims from the end of the list until no more serials remain than the
                        // quantity; a quantity of 2 with 5 serials drops the last 3, and 2.5 with
                        // 3 serials drops one.
                        while (itemSerialNumberList.Count > body.Quantity)
                        {
                            itemSerialNumberList.RemoveAt(itemSerialNumberList.Count - 1);
                        }
                    }
                }
            }

            // Se a funcionalidade de lotes está ativa e se o item do documento está nos lotes coletados,
            // remove ou diminui a quantidade de item da lista
            if (SolroMex.IsModuleActive(LicenseModules.itemBatches))
            {
                // Batches are also keyed by the line's Guid. A zero quantity drops the entry;
                // otherwise the batch quantity simply follows the line's quantity.
                if (GlobalVars.GlobalDictionaryItemBatchs.ContainsKey(body.Guid))
                {
                    if (body.Quantity == 0m)
                    {
                        // Retira coleção da lista
                        GlobalVars.GlobalDictionaryItemBatchs.Remove(body.Guid);
                    }
                    else
                    {
                        // Retira os excedentes da lista
                        GlobalVars.GlobalDictionaryItemBatchs[body.Guid].Quantity = body.Quantity;
                    }
                }
            }
        }       
    }
}
