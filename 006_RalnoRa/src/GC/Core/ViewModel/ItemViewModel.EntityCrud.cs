/*
 * Drives the item editor's create, save, delete and command-availability logic, working on the
 * shared fields _item, _isnew, _currentIndex and _loadedPicsFromResource. SaveEntity runs a fixed
 * chain of checks that each abort with a warning. It then asks for update confirmation, runs
 * Validate, syncs the picture, records manual cost changes and saves the item through the
 * presenter. Dependent collections are persisted afterwards, and the editor is reset to a non-new
 * clone of the saved item. NewEntity fills a fresh ItemBE with defaults and empty collections, and
 * DeleteEntity refuses items the presenter reports as in use. CanExecute enables or disables
 * commands by their action string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class ItemViewModel : EntityViewModel<ItemBE>, IDataErrorInfo, ISubscriber, IExtendableScriptEnabled
    {
        /// <summary>
        /// Checks run in a fixed order, and the first failure returns before anything is persisted.
        /// The param may be null; an ExtraData value of "onClose" suppresses the
        /// update-confirmation prompt further down.
        /// </summary>
        public override void SaveEntity(Framework.CommandParameter param)
        {
            // An item whose categories share a description, compared without regard to case, is
            // refused before any other check.
            if (!this.ValidateItemCategories())
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37797), Language.Translate(42253));
                return;
            }

            // Reserved item keys need explicit confirmation. The question defaults to No, and only
            // a Yes answer lets the save continue.
            if (ItemBE.Reserved.ReservedItems.Contains(this._item.KeyId))
            {
                if (MessageDispatcher.Show(Language.Translate(14214) + "\n" + Language.Translate(38234), Language.Translate(37797), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.No)
                {
                    return;
                }
            }

            // DESA-62977; Caso seja um item do tipo tara ; O IVA referente ao artigo tem que ser isento
            if(this._item.ItemType == (int)RalnoRa.Utils.ItemType.TaxFreeSurety)
            {
                // The tax is looked up from this.Tax and the global region. The save goes on only
                // when the rate is exactly zero and the exemption key equals "M99"; failing either
                // condition aborts it.
                XConfigTaxesBE currentTax = this._presenter.GetTax(this.Tax, GlobalVars.GlobalXConfigBE.RegionId);
                if(currentTax.Tax != decimal.Zero || currentTax.ExemptionKeyId != "M99")
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37797), Language.Translate(42254));
                    return;
                }
            }

            // DESA-62151; Caso seja um item do tipo Key Code ; O IVA referente ao artigo tem que ser 0
            if (_item.ItemType == (int)RalnoRa.Utils.ItemType.comment && _item.Tax1 != 0)
            {
                // Applies when a comment-type item carries a non-zero Tax1.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37797), Language.Translate(42255));
                return;
            }     

            // Existing items that are not complements themselves are refused if the global
            // complement list uses this item's key as a Normal complement of another item. New
            // items skip this check.
            if (!_isnew && this._item.ItemType != (int)RalnoRa.Utils.ItemType.Complement && this._item.ItemType != (int)RalnoRa.Utils.ItemType.ComplementScreen)
            {
                if (GlobalVars.GlobalListItemsComplements.Exists(p => p.ComplementKeyId == this._item.KeyId && p.ComplementType == ComplementType.Normal))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(46336), Language.Translate(46336));
                    return;
                }
            }

            // This is the same check CanExecute runs with false for the "save" action; here it is
            // called with true.
            if (!this.CanSaveItem(true))
            {
                return;
            }

            // Unlike the warnings above, this level shows no message when the check fails.
            if (!this.VerifyReturnablePackageTax())
            {
                return;
            }

            if (!this.ValidateItemSuppliers())
            {
                return;
            }

            // A composite item of CompositeType.Composite may not have stock control switched on.
            if (this._item.ItemType == (int)RalnoRa.Utils.ItemType.Composite && this._item.CompositeType == CompositeType.Composite && this._item.StockControl == true)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(42256));
                return;
            }

            // Either a batch type or a serial-number type with an Exit movement is enough to
            // demand stock control.
            if ((this._item.BatchType != null &&  this._item.BatchType.MovementType == ItemMovementType.Exit) || ( this._item.SerialNumberType != null && this._item.SerialNumberType.MovementType == ItemMovementType.Exit))
            {
                if (this._item.StockControl == false)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(42257));
                    return;
                }
            }

            // É enviada mensagem de aviso caso seja tentada a criação ou edição
            // de um "Complex Item" com controlo de stock desativado
            if (_item.ItemType == 21 && this._item.StockControl == false)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(46616));
                return;
            }

            // DESA-58142; Hacer validaciones iguales en Factsheet si lote y/o NºSerie son obligatorios de la misma forma que se hace con la pestaña de composiciones
            if (!this.ValidateFactsheetHaveBatchAndSerialNumber())
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(45532));
                return;
            }

            // The response starts as successful. It is replaced by the barcode-mask result or by
            // Validate, and the outer catch appends exception text to it.
            FunctionResponse response = new FunctionResponse { Success = true };

            // A non-empty barcode of type 4 needs attributes. The barcode is then checked against
            // those attributes by the mask manager, and a failed result shows its own error.
            if (!string.IsNullOrEmpty(this._item.Barcode) && this._item.BarcodeType == 4)
            {
                if (this._item.AttributeInfo == null || !this._item.AttributeInfo.HasAttributes)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(42258));
                    return;
                }

                response = GlobalVars.ItemAttributeMaskManager.IsValid(this._item.Barcode, this._item.AttributeInfo.Attributes);
                if (!response.Success)
                {
                    response.ShowErrorMessage(false, false);
                    return;
                }
            }

            // PBI 52106 - DESA-27002 = Caixa "Stock" com a verificação "Stock" e caixa "Attribute" sem a verificação "Stock"
            if (this._item.StockControl && this._item.AttributeInfo != null && this._item.AttributeInfo.HasAttributes)
            {
                // When both the item and its attributes exist with item stock control on, at least
                // one attribute must also have stock control.
                if (!this._item.AttributeInfo.Attributes.Any(x => x.StockControl))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(45800));
                    return;
                }
            }

            // Exceptions raised from here to the end of persistence are turned into an error on
            // the response and passed to OnResponseUnsuccess instead of propagating.
            try
            {
                MessageResult ask = MessageResult.None;
                string csSave = string.Empty;
                // O processo de save em contexto de fecho de ficha não devia levar para gerar um WARNING;
                // Acontecia na descrição e retiros de vasilhame temos que remover este warning ao fazer save
                // Desenvolvimento @54607
                try
                {
                    // csSave stays empty when there is no param or no ExtraData, so the normal
                    // confirmation rules apply.
                    if (param != null && param.ExtraData != null)
                    {
                        csSave = param.ExtraData.ToString();
                    }
                }
                catch{ /* Silenciar caso o param seja nulo em qualquer update de information */}

                // The prompt appears only when editing an existing item, when the user preference
                // asks for it, and when the save does not come from closing.
                if (!this._isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && csSave != "onClose")
                {
                    ask = MessageDispatcher.Show(Language.Translate(32324), Language.Translate(32325), MessageButton.YesNo, MessageImage.Question);
                }

                // A save made while closing counts as confirmed without asking.
                if(csSave == "onClose")
                {
                    ask = MessageResult.Yes;
                } 

                // The save goes ahead for new items, confirmed edits, or when the preference is
                // off. For example, an existing item with the preference on and a No answer fails
                // every condition, so the method ends silently without saving.
                if (this._isnew || ask == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    if (!this._isnew)
                    {
                        // The description-change check applies only to existing items.
                        if (!ValidateDescriptionChange())
                        {
                            return;
                        }
                    }

                    if (this._isnew)
                    {
                        // For new items, every supplier row receives the item's key, so the rows
                        // later written by SaveItemSupplierData point to this item.
                        if (_itemSupplierData?.Count > 0)
                        {
                            foreach (var item in _itemSupplierData)
                            {
                                item.ItemId = _item.KeyId;
                            }
                        }
                    }

                    // The result of Validate replaces the response built so far, and everything
                    // below needs it to succeed.
                    response = Validate(param);
                    if (response.Success)
                    {
                        // The picture is synced only while _loadedPicsFromResource is false; the
                        // flag is then set to true, and the private NewEntity clears it again. An
                        // existing thumb with a bitmap updates the stored picture. No thumb with a
                        // bitmap saves new pictures. A thumb with no bitmap deletes both. After
                        // the second case sets ThumbId, the third case does not fire because the
                        // bitmap is non-null.
                        if (!this._loadedPicsFromResource)
                        {
                            PictureResourceManager prManager = new PictureResourceManager();
                            if (!Guid.Equals(this._item.ThumbId, System.Guid.Empty) && this.ItemBitmap != null) // If an Item complex was already saved and there are thumb and preview on DB, you must update that thumb.
                            {
                                try
                                {
                                    // A failed picture update shows a message but does not stop
                                    // the item save.
                                    prManager.UpdatePicture(this._item.PictureId, this._item.ThumbId, this.ItemBitmap);
                                }
                                catch (Exception ex)
                                {
                                    MessageDispatcher.Show(ex.Message, Language.Translate(32290));
                                }
                            }

                            if(Guid.Equals(this._item.ThumbId, System.Guid.Empty) && this.ItemBitmap != null) // If there is a bitmap on the filds, and the database has no picture, save the picture on the DB.
                            {
                                try
                                {
                                    // SavePicture returns the ids in order: index 0 is the picture
                                    // id and index 1 is the thumb id.
                                    var ids = prManager.SavePicture(this.ItemBitmap, false);
                                    this._item.PictureId = ids[0];
                                    this._item.ThumbId = ids[1];
                                }
                                catch (Exception ex)
                                {
                                    MessageDispatcher.Show(ex.Message, Language.Translate(32290));
                                }
                            }
                            // If there is any picture stored in the database for the Item and the pictures fields are empty
                            // the picture must be deleted.
                            if (!Guid.Equals(this._item.ThumbId, System.Guid.Empty) && this.ItemBitmap == null)
                            {
                                // These deletions are not wrapped in their own try, so a failure
                                // here reaches the outer catch and the item is not saved.
                                prManager.Delete(_item.ThumbId);
                                prManager.Delete(_item.PictureId);
                                this._item.ThumbId = System.Guid.Empty;
                                this._item.PictureId = System.Guid.Empty;
                            }
                        }

                        this._loadedPicsFromResource = true;

                        // The composite and contract pre-save steps run before the item is handed
                        // to the presenter.
                        if (this.IsComposite)
                        {
                            this.PreSaveCompositeItem();
                        }

                        if (this.IsItemContract)
                        {
                            this.PreSaveItemContract();
                        }

                        // Cost changes are worked out before the presenter save and written only
                        // if that save returns true.
                        List<ManualItemPriceChanges> manualItemPriceChanges = this.GetAllItemCostChanges();
                        // A false result leads to the else branch, which adds the last logged
                        // error to the response.
                        if (this._presenter.Save(this._item, this._isnew))
                        {
                            // Success is reported before the dependent data is written. A failure
                            // inside the following try shows a message, but the item stays saved
                            // and the state reset below still runs.
                            this.OnResponseSuccess();
                            try
                            {
                                // insert manual changes of ItemPrices and Attribute Prices
                                if (manualItemPriceChanges != null && manualItemPriceChanges.Count > 0)
                                {
                                    var mrpPresenter = new ManualItemPriceChangesPresenter();

                                    foreach (var mrp in manualItemPriceChanges)
                                    {
                                        mrpPresenter.Save(mrp);
                                    }
                                }

                                // Complement, factsheet and eco-tax collections are written only
                                // when they are non-null. Supplier data is always written.
                                if (this._alternativeProducts != null)
                                {
                                    this._presenter.SaveItemComplements(_item.KeyId, AlternativeProducts, ComplementType.Alternative);
                                }

                                if (this._associatedProducts != null)
                                {
                                    this._presenter.SaveItemComplements(_item.KeyId, AssociatedProducts, ComplementType.Associates);
                                }

                                if (this._factsheet != null)
                                {
                                    this._presenter.SaveFactsheet(_item.KeyId, Factsheet);
                                }

                                if (_ecoTaxes != null)
                                {
                                    this._presenter.SaveItemComplements(_item.KeyId, _ecoTaxes, ComplementType.EcoTax);
                                }                              

                                this._presenter.SaveItemSupplierData(_item.KeyId, ItemSupplierData);

                                if (this._isnew)
                                {
                                    MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32326) + " \"" + this._item.Description + "\" " + Language.Translate(32327));
                                }
                                else
                                {
                                    MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(32326) + " \"" + this._item.Description + "\" " + Language.Translate(32328));
                                }

                                // Stock data is saved last, after the confirmation message.
                                this.SaveItemStock();
                            }
                            catch (Exception ex)
                            {
                                MessageDispatcher.Show(Language.Translate(40599) + "\n" + ex.Message, Language.Translate(32275));
                            }

                            // wasNew is captured before IsNew is cleared, so OnSaved can still
                            // tell whether this save created the item.
                            bool wasNew = this._isnew;
                            this.IsNew = false;
                            this.SetModel(this._item);
                            this.LinkedItem(this._item);
                            this.OnEntitySaved(_item);
                            this.OnSaved(this._item, wasNew);
                            // The saved instance goes to SetModel and the events first; only after
                            // that is the editor switched to a clone for further editing.
                            this._item = this._item.Clone();

                            this.RaiseRefreshData();
                            this.RaisePropertyChanged("Title");
                        }
                        else
                        {
                            // This presenter failure path marks the response as failed even if
                            // Validate had succeeded.
                            response.Success = false;
                            var ex = Log.GetLastError();
                            if (ex != null)
                            {
                                response.ErrorList.Add(ex.Message);
                            }
                            this.OnResponseUnsuccess(response);
                        }
                    }
                    else
                    {
                        this.OnResponseUnsuccess(response);
                    }
                }
            }
            catch (Exception ex)
            {
                response.AppendError(ex.Message);
                this.OnResponseUnsuccess(response);
            }
        }

        /// <summary>
        /// When the view is linked, the item is pushed to the binding sources and the view is
        /// closed; when it is not linked, nothing happens.
        /// </summary>
        public void LinkedItem(ItemBE item)
        {
            if (this.Linked)
            {
                this.UpdateBindingSources(item);
                this.CloseView(null);
            }
        }


        /// <summary>
        /// Builds cost-change records by comparing _item with the cached copy in
        /// GlobalVars.GlobalDictionaryItems. For example, an original net price of 10 changed to 12
        /// gives one record with an empty attribute key, 10 as the old value and 12 as the new one.
        /// </summary>
        private List<ManualItemPriceChanges> GetAllItemCostChanges()
        {
            List<ManualItemPriceChanges> itemPriceChanges = new List<ManualItemPriceChanges>();
            ManualItemPriceChanges mrp = new ManualItemPriceChanges();
                        
            // Whether the item counts as existing or new depends on its key being in the global
            // dictionary, not on _isnew.
            if (GlobalVars.GlobalDictionaryItems.ContainsKey(_item.KeyId))
            {
                var originalItem = GlobalVars.GlobalDictionaryItems[_item.KeyId];

                // Only the net price is compared, so a change in PurchasePrice alone produces no
                // record.
                if (_item.PurchaseNetPrice != originalItem.PurchaseNetPrice)
                {
                    mrp = new ManualItemPriceChanges(_item.KeyId, "", originalItem.PurchaseNetPrice, originalItem.PurchasePrice,
                        _item.PurchaseNetPrice, _item.PurchasePrice, 0, SystemSettings.CurrentUser.Id, IniFile.Terminal, DateTime.Now);

                    itemPriceChanges.Add(mrp);
                }
                
                if (this._item.AttributeInfo != null && _item.AttributeInfo.HasAttributes &&
                    this._item.AttributeInfo.AttributePriceInfo != null && this._item.AttributeInfo.AttributePriceInfo.HasPrices &&
                    this._item.AttributeInfo.AttributePriceInfo.PriceMode == ItemAttributePriceMode.PriceMatrix)
                {
                    // Attribute prices are compared one by one only when the original item also
                    // used matrix pricing.
                    var originalItemHasAttributesIndividualPricing = originalItem.AttributeInfo != null && originalItem.AttributeInfo.HasAttributes &&
                        originalItem.AttributeInfo.AttributePriceInfo != null &&
                        originalItem.AttributeInfo.AttributePriceInfo.HasPrices && originalItem.AttributeInfo.AttributePriceInfo.PriceMode == ItemAttributePriceMode.PriceMatrix;

                    // O item atual tem preços de atributos
                    foreach (var iap in _item.AttributeInfo.AttributePriceInfo.Prices)
                    {
                        ItemAttributePrices originalitemAttributePrice = null;

                        // If the original had no matrix pricing, no original price is found and
                        // every attribute price is treated as new.
                        if (originalItemHasAttributesIndividualPricing)
                        {
                            // Existe preco no item original para o atributo, verificar se teve alteracoes
                            originalitemAttributePrice = originalItem.AttributeInfo.AttributePriceInfo.Prices.FirstOrDefault(x => x.AttributesKey == iap.AttributesKey);
                        }

                        // An attribute price that exists in the original and has the same net
                        // value produces no record.
                        if (originalitemAttributePrice != null)
                        {
                            // Tem precos no original
                            if (originalitemAttributePrice.PurchasePrice.NetPrice != iap.PurchasePrice.NetPrice)
                            {
                                mrp = new ManualItemPriceChanges(_item.KeyId, iap.AttributesKey, originalitemAttributePrice.PurchasePrice.NetPrice,
                                originalitemAttributePrice.PurchasePrice.TaxIncludedPrice,
                                    iap.PurchasePrice.NetPrice, iap.PurchasePrice.TaxIncludedPrice, 0, SystemSettings.CurrentUser.Id, IniFile.Terminal, DateTime.Now);

                                itemPriceChanges.Add(mrp);
                            }
                        }
                        // Nao existe preco no item original para o atributo, verificar se insere novo registo de custo
                        // Já que não tem informação do preço original para qualquer atributo é-se obrigado a inserir novo valor de preco
                        else if (iap.PurchasePrice.NetPrice > decimal.Zero)
                        {
                            // For example, an attribute with no original price and a net price of
                            // 5 is recorded as going from 0 to 5. A net price of 0 is skipped.
                            mrp = new ManualItemPriceChanges(_item.KeyId, iap.AttributesKey, decimal.Zero,
                           decimal.Zero,
                               iap.PurchasePrice.NetPrice, iap.PurchasePrice.TaxIncludedPrice, 0, SystemSettings.CurrentUser.Id, IniFile.Terminal, DateTime.Now);

                            itemPriceChanges.Add(mrp);
                        }
                    }

                }
            }
            else // Item Novo
            {
                // For a new item, a record is written only when the net purchase price is
                // positive, and the old values are zero.
                if (this._item.PurchaseNetPrice > decimal.Zero)
                {
                    mrp = new ManualItemPriceChanges(_item.KeyId, "", decimal.Zero, decimal.Zero, _item.PurchaseNetPrice, _item.PurchasePrice, 0, SystemSettings.CurrentUser.Id, IniFile.Terminal, DateTime.Now);
                    itemPriceChanges.Add(mrp);
                }

                // Verificar os atributos tambem, caso tenha sido inserido novos preços de atributos
                if (this._item.AttributeInfo != null && _item.AttributeInfo.HasAttributes &&
                    this._item.AttributeInfo.AttributePriceInfo != null)
                {
                    // Unlike the existing-item path, this does not check PriceMode or HasPrices
                    // before looping over the prices.
                    foreach (var iap in _item.AttributeInfo.AttributePriceInfo.Prices)
                    {
                        if (iap.PurchasePrice.NetPrice > decimal.Zero)
                        {
                            mrp = new ManualItemPriceChanges(_item.KeyId, iap.AttributesKey, decimal.Zero,
                              decimal.Zero,
                                  iap.PurchasePrice.NetPrice, iap.PurchasePrice.TaxIncludedPrice, 0, SystemSettings.CurrentUser.Id, IniFile.Terminal, DateTime.Now);

                            itemPriceChanges.Add(mrp);
                        }
                    }
                }
            }

            // An empty list means nothing changed, and the caller checks Count before saving.
            return itemPriceChanges;
        }

        /// <summary>
        /// Verifica se o item tem categorias com descrições repetidas
        /// </summary>
        private bool ValidateItemCategories()
        {
            bool response = true;
            // With fewer than two categories the result is true. For example, "Food" and "FOOD"
            // fall into one group of two, so the result is false.
            if (_item.Categories != null && _item.Categories.Count > 1)
            {
                // Um item nao pode estar pendurado nas duas categorias usadas em conjunto, se estiverem significa que a categoria becebeu esse tratamento erroneo
                if (_item.Categories.GroupBy(x => x.Value.Description, StringComparer.InvariantCultureIgnoreCase).Where(x => x.Count() > 1).Count() >= 1)
                {
                    response = false;
                }
            }
            return response;
        }

        /// <summary>
        /// Stops if the current record cannot be closed. Otherwise the index is reset, a blank
        /// ItemBE is created, and the next free id from the presenter is passed on with key
        /// generation enabled.
        /// </summary>
        public override void NewEntity(Framework.CommandParameter param)
        {
            if (!this.CanCloseRecord())
            {
                return;
            }

            try
            {
                this._currentIndex = -1;
                this._item = new ItemBE();
                this.NewEntity(this._presenter.GetNextFreeItemId(), true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The key must be set before BarcodeGenerator runs, because it receives the item with that
        /// key. Every collection is reset to an empty instance rather than null, so a later save
        /// writes these empty sets for the new item.
        /// </summary>
        private void NewEntity(string newkeyid, bool generateKeyId)
        {
            this._item.KeyId = newkeyid;
            _selectedExtraTable = _nullExtraTable;
            this.Tax = 1;
            this._item.UnitOfSale = 1;
            this._item.CapacityUnit = 1;
            this._item.CreationDate = DateTime.Now;
            this._item.VisibleOnFamiN = true;
            this._itemPicture = null;
            this._itemBitmap = null;
            this._loadedPicsFromResource = false;
            this._alternativeProducts = new ObservableCollection<ItemComplementBE>();
            this._associatedProducts = new ObservableCollection<ItemComplementBE>();
            this._factsheet = new ObservableCollection<ItemCompositionBE>();
            this._ecoTaxes = new ObservableCollection<ItemComplementBE>();
            this._itemSupplierData = new ObservableCollection<ItemSupplier>();
            this._isDuplicate = false;
            this._item.CompositeDetails = new List<CompositeDetail>();
            this._item.CompositeType = CompositeType.Composite;
            // All five margins are cleared together in one chained assignment.
            this._margin1 = this._margin2 = this._margin3 = this._margin4 = this._margin5 = decimal.Zero;
            this.WhithoutDocuments = true;
            this.GroupItem = 0;
            this.SelectedSupplierKeyId = "";
            BarcodeGenerator.ProcessBarcodeGeneration(this._item, generateKeyId);
            // The new record sits one past the last index; for example, if LastItemIndex is 41,
            // _currentIndex becomes 42.
            this._currentIndex = this._presenter.LastItemIndex + 1;
            // IsNew is set before SetModel and RaiseProperties, so bindings refreshed by them see
            // the new state.
            this.IsNew = true;
            this.SetModel(this._item);
            this.RaiseProperties();
            this.SetItemStockData();
            // The batch and serial-number stock lists are created only when the item allows them,
            // and are otherwise left as they were.
            if (this.AllowBatch)
            {
                this.ItemBatchStockData = new List<ItemBatchStock>();
            }
            if (this.AllowSerialNumbers)
            {
                this.ItemSerialNumbersStockData = new List<ItemSerialNumberStock>();
            }
            this.SelectedItemStock = null;
            this.NewExtraFieldsRegistries();
            this.OnCreate(this._item);
        }

        /// <summary>
        /// Deletion needs CanDeleteItem(true) and a negative ItemInUse answer. An item in use sets
        /// WhithoutDocuments to false and shows a warning. If Delete returns false, nothing is
        /// cleaned up.
        /// </summary>
        public override void DeleteEntity(Framework.CommandParameter param)
        {
            if (!this.CanDeleteItem(true))
            {
                return;
            }

            try
            {
                if (!this._presenter.ItemInUse(this._item.KeyId))
                {
                    if (this._presenter.Delete(this._item))
                    {
                        // After a successful delete, extra fields are removed first, then events
                        // and refresh run, and the model is cleared before the view closes.
                        this.DeleteExtraFieldsRegistries();
                        this.OnDelete(this._item);
                        this.RaiseRefreshData();
                        this.SetModel(null);
                        this.CloseView(null);
                    }
                }
                else
                {
                    this.WhithoutDocuments = false;
                    MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning, Language.Translate(32305), Language.Translate(32329));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override ItemBE Model
        {
            get
            {
                return this._item;
            }
        }

        public override PresenterBase<ItemBE> Presenter
        {
            get
            {
                return this._presenter;
            }
        }

        public override Type ModelType
        {
            get
            {
                return typeof(ItemBE);
            }
        }

        public override string Title
        {
            get
            {
                // The title combines the new flag with two translated texts, the second followed
                // by the item key; it is empty when there is no item.
                if (this._item != null)
                    return Utils.Utils.SetTitle(this._isnew, Language.Translate(32330), Language.Translate(32331) + this.Item.KeyId);

                return string.Empty;
            }
        }

        /// <summary>
        /// A null param always enables the command. For eco-tax items, a param whose Parameter1
        /// name is "DigitalArchiveViewModel" is refused before the action is looked at.
        /// </summary>
        protected override bool CanExecute(Framework.CommandParameter param)
        {
            if (param == null)
                return true;

            if (this._item != null && this._item.ItemType == (int)RalnoRa.Utils.ItemType.EcoTax && param.Parameter1?.Name == "DigitalArchiveViewModel")
                return false;

            switch (param.Action)
            {
                case "save":
                    return this.CanSaveItem(false);
                case "delete":
                    return this.CanDeleteItem(false);
                case "next":
                    // For example, with _currentIndex at 0 and LastItemIndex at 5, "next" and
                    // "last" are enabled while "previous" and "first" are not. If LastItemIndex is
                    // -1, all four are disabled unless the item is new, which enables every
                    // navigation action.
                    return (this._currentIndex < this._presenter.LastItemIndex && this._presenter.LastItemIndex >= 0) || this._isnew;
                case "previous":
                    return (this._currentIndex > 0 && this._presenter.LastItemIndex >= 0) || this._isnew;
                case "first":
                    return (this._currentIndex > 0 && this._presenter.LastItemIndex >= 0) || this._isnew;
                case "last":
                    return (this._currentIndex < this._presenter.LastItemIndex && this._presenter.LastItemIndex >= 0) || this._isnew;
                case "duplicate":
                case "AlternativeBarcode":
                case "itemExtraDescription":
                    // Duplicating, alternative barcodes and extra descriptions need an item that
                    // is not an eco-tax item.
                    return this._item != null && !(this._item.ItemType == (int)RalnoRa.Utils.ItemType.EcoTax);
                default:
                    return true;
            }
        }

        public override PresenterBase BasePresenter { get { return this._presenter; } }

        public override object BaseModel { get { return this._item; } }

        /// <summary>
        /// Gives the runtime type of the current key value, so a loaded model with a key is
        /// required.
        /// </summary>
        public override Type ModelKeyType { get { return this.Model.KeyId.GetType(); } }

        public override string ModelKeyString { get { return this.Model.KeyId; } }

        public override bool IsNew
        {
            get { return this._isnew; }
            // Every change raises IsNew, which bindings that depend on the new state use.
            protected set
            {
                this._isnew = value;
                this.RaisePropertyChanged("IsNew");
            }
        }

        /// <summary>
        /// A model that is not an ItemBE is ignored. Otherwise SetItem runs first, and the entity
        /// flag is recorded after it.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is ItemBE item)
            {
                this.SetItem(item);
                this._isModel = isEntityModel;
            }
        }
    }
}
