/*
 * Handles editing the current detail line's item and resetting the sales document, and builds the
 * column sets that the view's grids bind to. Tax summary columns depend on whether any document
 * tax has a secondary rate, and issue columns depend on the document type's stock flow. Item stock
 * columns join a fixed list from GetItemStockFields with per-user choices kept by ConfigProvider
 * in ItemStockFieldSettings.UserFields, keyed by the current user's Id. SaveStockVisibleFields
 * writes that entry and GetItemStockVisibleFields reads it back, so both must agree on the key and
 * on Column.FieldName.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel : ViewModelBase<ItemTransactionDocument>, IDataErrorInfo, ISubscriber, ICachedViewModel
    {
        #region Commands

        /// <summary>
        /// Takes the item for the current detail line from the global item dictionary when its key
        /// is there, or else from the detail's own item. In POS mode the item is handed to
        /// EditCurrentItemModePos as it is. Otherwise a missing item is first requested through
        /// RequestReference, and then the item view is shown and linked back to
        /// CurrentDetailItemKeyId.
        /// </summary>
        public void EditCurrentItem(CommandParameter obj)
        {
            //New Instance Catalog
            ItemBE catalog = null;
            SalesDocumentDetail selectedDetail = _presenter.SalesManager.DetailManager.CurrentDetail;

            // All three checks must pass: a detail, an item on it and a non-empty ItemKeyId. If
            // any one fails, catalog stays null and the branch below decides what happens.
            if (selectedDetail != null && selectedDetail.Item != null && !string.IsNullOrEmpty(selectedDetail.ItemKeyId))
            {
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(selectedDetail.ItemKeyId))
                {
                    catalog = GlobalVars.GlobalDictionaryItems[selectedDetail.ItemKeyId].Clone();
                }
                else
                {
                    catalog = selectedDetail.Item.Clone();
                    // Used only when the key is not in GlobalDictionaryItems: the clone of the
                    // detail's item gets UnitOfSale, CapacityUnit and Tax1 set to 1.
                    catalog.UnitOfSale = 1;
                    catalog.CapacityUnit = 1;
                    catalog.Tax1 = 1;
                }
            }

            //Verifier the flag for POS mode
            if(_POSModeActive)
            {
                // catalog can still be null here (no detail, no item or an empty key), and
                // handlers receive it that way. The RequestReference fallback below runs only
                // outside POS mode.
                EditCurrentItemModePos?.Invoke(this, new EditCurrentItemEventArgs(catalog));
            }
            else
            {
                //Issue 96211 - No doc continuous mode, Ao selecionar o último doc. de série ele não carrega os documentos, e clicar Tab para procurar a referência dá erro
                if (catalog == null)
                    catalog = RequestReference();

                // After the fallback, catalog is the instance from RequestReference, so this key
                // is whatever its handlers set. With no handler it is the KeyId of a newly built
                // ItemBE.
                CurrentDetailItemKeyId = catalog.KeyId;
                // Pairs this view model's CurrentDetailItemKeyId, as the source path, with
                // LinkedKeyId on the other side of the link.
                LinkHelper CatalogSelect = new LinkHelper(this, "CurrentDetailItemKeyId", "LinkedKeyId");

                ViewHelper helper = new ViewHelper();
                helper.ShowView(catalog, CatalogSelect);

                // Raises change notification for the source path after ShowView returns, so
                // anything bound to CurrentDetailItemKeyId re-reads its value.
                CatalogSelect.Source.RaisePropertyChanged(CatalogSelect.SourcePropertyPath);
            }
        }


        /// <summary>
        /// Builds an empty ItemBE and passes it to OnRequestReference handlers. It returns that
        /// same instance, filled by whatever the handlers did, or left as built if none is
        /// attached.
        /// </summary>
        private ItemBE RequestReference()
        {
            ItemBE refeference = new ItemBE();

            OnRequestReference?.Invoke(this, new EditCurrentItemEventArgs(refeference));

            return refeference;
        }

        #endregion

        /// <summary>Opens this terminal's configuration (in SalesDocumentViewModel.Terminal.cs).</summary>
        partial void EditCurrentTerminal(CommandParameter obj);

        /// <summary>
        /// Chooses the tax summary layout. If at least one document tax has SecondaryTax above
        /// zero, it uses six columns that split rate and amount into main and secondary parts.
        /// Otherwise it uses four columns with a single rate and amount. For example, taxes with
        /// SecondaryTax 0 and 5.2 give the six-column layout.
        /// </summary>
        private void FillCollumnResumeTaxList()
        {
            // FirstOrDefault serves only as an existence test; the tax it finds is used for
            // nothing else.
            TaxValue taxResumeNeedsSecondaryTax = _presenter.CurrentDocument.Taxes.FirstOrDefault(x => x.SecondaryTax > 0);
            ObservableCollection<Column> columnsResume = new ObservableCollection<Column>();

            if (taxResumeNeedsSecondaryTax != null)
            {
                // In this layout the rate and amount captions are fixed text. Only the incidence
                // and total captions go through Language.Translate.
                columnsResume.Add(new Column("Tax", "IVA %", true, new PercentageCellTemplateAttribute(), 0, true, true));
                columnsResume.Add(new Column("SecondaryTax", " RE %", true, new PercentageCellTemplateAttribute(), 0, true, true));
                columnsResume.Add(new Column("TaxIncidenceAmount", Language.Translate(30385), true, new AmountCellTemplateAttribute(), 0, true, true));
                columnsResume.Add(new Column("MainTaxAmount", "IVA €", true, new AmountCellTemplateAttribute(), 0, true, true));
                columnsResume.Add(new Column("SecondaryTaxAmount", " RE €", true, new AmountCellTemplateAttribute(), 0, true, true));
                columnsResume.Add(new Column("TaxTotalAmount", Language.Translate(30387), true, new AmountCellTemplateAttribute(), 0, true, true));
            }
            else
            {
                columnsResume.Add(new Column("Tax", Language.Translate(30384), true, new PercentageCellTemplateAttribute(), 0, true, true));
                columnsResume.Add(new Column("TaxIncidenceAmount", Language.Translate(30385), true, new AmountCellTemplateAttribute(), 0, true, true));
                columnsResume.Add(new Column("TaxAmount", Language.Translate(30386), true, new AmountCellTemplateAttribute(), 0, true, true));
                columnsResume.Add(new Column("TaxTotalAmount", Language.Translate(30387), true, new AmountCellTemplateAttribute(), 0, true, true));
            }

            // The backing field is set directly, so the notification on the next line is what
            // tells bindings that TableResumeTaxColumns changed.
            _tableResumeTaxColumns = columnsResume;

            RaisePropertyChanged(nameof(TableResumeTaxColumns));
        }

        /// <summary>
        /// Returns a new collection of three columns for origin-reference details on each call,
        /// with fixed widths of 150, 70 and 150.
        /// </summary>
        private ObservableCollection<Column> FillColumnReferencesDetailsDescriptor()
        {
            return new ObservableCollection<Column>()
            {
                new Column("CompleteOriginDocumentIdentifier", Language.Translate(33785), true, null, 0, true, false) { Width = 150 },
                new Column("Quantity", Language.Translate(33786), true, new QuantityCellTemplateAttribute(), 0, true, false) { Width = 70 },
                new Column("DestinationDocIdentifier", Language.Translate(35780), true, null, 0, true, false) { Width = 150 }
            };
        }

        /// <summary>
        /// Forwards SalesManager change notifications with the "CurrentDocument." text removed, so
        /// a change to "CurrentDocument.Total" is raised here as "Total".
        /// </summary>
        private void SalesManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName.Replace("CurrentDocument.", ""));
        }

        /// <summary>
        /// Builds a new stock column list on each call, hides every column, and then makes columns
        /// visible from the current user's saved list. If there is no saved list, the first three
        /// columns are shown instead. With onlyVisible it returns only the visible columns. Any
        /// exception is logged and an empty collection is returned.
        /// </summary>
        public ObservableCollection<Column> GetItemStockVisibleFields(bool onlyVisible = false)
        {
            try
            {
                ObservableCollection<Column> allColumns = GetItemStockFields() ?? new ObservableCollection<Column>();
                // Returns an empty collection when the column list is empty, before any
                // configuration is read.
                if (allColumns.Count == 0)
                {
                    return new ObservableCollection<Column>();
                }

                ItemStockFieldSettings configStockFields = new ItemStockFieldSettings();
                ConfigProvider configStockProvider = new ConfigProvider();

                //Get cached config
                bool hasUserConfig = configStockProvider.Get(configStockFields)
                                    && configStockFields.UserFields != null
                                    && configStockFields.UserFields.TryGetValue(SystemSettings.CurrentUser.Id, out List<Column> savedSettings)
                                    && savedSettings.Count > 0;

                //Set visibility and order defined in user config (for this user)
                foreach (Column column in allColumns)
                {
                    // Every column starts hidden, so only the saved list or the default of three
                    // decides what is shown.
                    column.Visible = false;
                }

                if (hasUserConfig)
                {
                    // Indexes the saved columns by FieldName. A duplicate FieldName in the saved
                    // list makes ToDictionary throw, and the catch below then returns an empty
                    // collection.
                    var visibleColumnNames = configStockFields.UserFields[SystemSettings.CurrentUser.Id].ToDictionary(f => f.FieldName);

                    foreach (Column availableColumn in allColumns)
                    {
                        if (visibleColumnNames.TryGetValue(availableColumn.FieldName, out Column visibleColumn))
                        {
                            availableColumn.Visible = true;
                            availableColumn.VisibleIndex = visibleColumn.VisibleIndex;
                            availableColumn.FieldCaption = visibleColumn.FieldCaption;

                            // Only in the saved-config branch: a visible column that is not
                            // ReadOnly is made non-editable and is left out of Enter-key focus.
                            if (!availableColumn.ReadOnly)
                            {
                                availableColumn.Editable = false;
                                availableColumn.EnterKeyFocusable = false;
                            }
                        }
                    }
                }
                else
                {
                    //Default first 3 columns visible
                    for (int i = 0; i < allColumns.Count && i < 3; i++)
                    {
                        // With the 17-column list, this shows WarehouseId, WarehouseDescription
                        // and AvailableQuantity at VisibleIndex 0, 1 and 2. With fewer than three
                        // columns, it shows all of them.
                        allColumns[i].Visible = true;
                        allColumns[i].VisibleIndex = i;
                    }
                }

                // The unfiltered result also contains the hidden columns. Both results hold the
                // same Column instances that were changed above.
                return onlyVisible ? new ObservableCollection<Column>(allColumns.Where(c => c.Visible)) : allColumns;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new ObservableCollection<Column>();
            }
        }

        #region Stock Visible Fields

        /// <summary>
        /// List of all possible item stock fields.
        /// </summary>
        private ObservableCollection<Column> GetItemStockFields()
        {
            try
            {
                // Lists 17 stock columns keyed by ItemStock property names through nameof. Their
                // order matters, because the first three become the default visible set when a
                // user has no saved configuration. Several captions have ":" removed from the
                // translated text.
                return new ObservableCollection<Column>()
                {
                    new Column(nameof(ItemStock.WarehouseId), Language.Translate(31874), true, new TextCellTemplateAttribute(150), 0, true, true) { Width = 100, VisibleIndex=0},
                    new Column(nameof(ItemStock.WarehouseDescription), Language.Translate(32002), true, new TextCellTemplateAttribute(150), 0, true, true) { Width = 150, VisibleIndex=1},
                    new Column(nameof(ItemStock.AvailableQuantity), Language.Translate(31987).Replace(":", ""), true, new QuantityCellTemplateAttribute(), 0, true, true) { Width = 75, VisibleIndex=2},
                    new Column(nameof(ItemStock.ItemKeyId), Language.Translate(32163), false, null, 0, true, true) { Width = 100},
                    new Column(nameof(ItemStock.ItemDescription), Language.Translate(35170), false, new TextCellTemplateAttribute(200), 0, true, true) { Width = 150 },
                    new Column(nameof(ItemStock.CustomerOrderQuantity), Language.Translate(31991).Replace(":", ""), false, new QuantityCellTemplateAttribute(), 0, true, true) { Width = 75 },
                    new Column(nameof(ItemStock.CustomerConsignmentQuantity), Language.Translate(31992).Replace(":", ""), false, new QuantityCellTemplateAttribute(), 0, true, true) { Width = 75 },
                    new Column(nameof(ItemStock.SupplierOrderQuantity), Language.Translate(31993).Replace(":", ""), false, new QuantityCellTemplateAttribute(), 0, true, true) { Width = 75 },
                    new Column(nameof(ItemStock.SupplierConsignmentQuantity), Language.Translate(31994).Replace(":", ""), false, new QuantityCellTemplateAttribute(), 0, true, true) { Width = 75 },
                    new Column(nameof(ItemStock.RestockQuantity), Language.Translate(31999).Replace(":", ""), false, new QuantityCellTemplateAttribute(), 0, true, true) { Width = 75 },
                    new Column(nameof(ItemStock.LastEntrance), Language.Translate(31995).Replace(":", ""), false, new DateCellTemplateAttribute(true, false), 0, true, true) { Width = 100 },
                    new Column(nameof(ItemStock.LastExit), Language.Translate(32123), false, new DateCellTemplateAttribute(true, false), 0, true, true) { Width = 100 },
                    new Column(nameof(ItemStock.LastCostPrice), Language.Translate(31997).Replace(":", ""), false, new AmountCellTemplateAttribute(true), 0, true, true) { Width = 100 },
                    new Column(nameof(ItemStock.AverageCostPrice), Language.Translate(33603).Replace(":", ""), false, new AmountCellTemplateAttribute(true), 0, true, true) { Width = 100 },
                    new Column(nameof(ItemStock.MinimumQuantity), Language.Translate(31998).Replace(":", ""), false, new QuantityCellTemplateAttribute(), 0, true, true) { Width = 75 },
                    new Column(nameof(ItemStock.WarehouseLocation), Language.Translate(32000).Replace(":", ""), false, new TextCellTemplateAttribute(150), 0, true, true) { Width = 150 },
                    // Adição da visualização do PCM existente na loja
                    new Column(nameof(ItemStock.PcmValueExisting), Language.Translate(45509), false, new AmountCellTemplateAttribute(), 0, true, true) { Width = 100 },
                };
            }
            catch (Exception e)
            {
                Log.Write(e);
                return new ObservableCollection<Column>();
            }
        }

        /// <summary>
        /// Stores the given list as the current user's stock column selection and replaces any
        /// earlier entry for that user. Failures are only logged, so the caller is not told when a
        /// save did not happen.
        /// </summary>
        public void SaveStockVisibleFields(List<Column> visibleFields)
        {
            try
            {
                ConfigProvider configStockProvider = new ConfigProvider();

                //Garante a compatibilidade de versões antigas de configuração cache
                ItemStockFieldSettings configStockFields = new ItemStockFieldSettings();
                // Existing settings are loaded first so that other users' entries survive the
                // save. If loading fails or UserFields is null, a new dictionary is used and only
                // this user's entry is written.
                if (!configStockProvider.Get(configStockFields) || configStockFields.UserFields == null)
                {
                    configStockFields.UserFields = new Dictionary<int, List<Column>>();
                }

                //Save user config in global entry
                configStockFields.UserFields[SystemSettings.CurrentUser.Id] = visibleFields;
                // Saves the whole settings object, including every user's entry, not just the
                // changed one.
                configStockProvider.Save(configStockFields);
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }
        }
        #endregion

        #region LocBathItem Columns

        /// <summary>
        /// Builds the batch columns from ItemBatch property names through nameof. ExpirationDate
        /// uses DateCellTemplateAttribute(false), while ProductionDate uses the parameterless form.
        /// </summary>
        private ObservableCollection<Column> GetItemBatchColumns()
        {
            return new ObservableCollection<Column>
            {
                new Column(nameof(ItemBatch.KeyId), Language.Translate(4251), true, null, 150, true, false),
                new Column(nameof(ItemBatch.BatchTypeHolder), Language.Translate(39599), true, null, 150, true, false),
                new Column(nameof(ItemBatch.Quantity), Language.Translate(41270), true, new QuantityCellTemplateAttribute(), 80, true, false),
                new Column(nameof(ItemBatch.ExpirationDate), Language.Translate(39600), true, new DateCellTemplateAttribute(false), 100, true, false),
                new Column(nameof(ItemBatch.ProductionDate), Language.Translate(39601), true, new DateCellTemplateAttribute(), 100, true, false)
            };
        }
        #endregion


        #region SerialNumberCoum
        /// <summary>
        /// These field names are plain strings, so the compiler does not check them against the
        /// bound type, unlike the nameof-based lists.
        /// </summary>
        private ObservableCollection<Column> GetItemSerialNumberColumns()
        {
            return new ObservableCollection<Column>
            {
                new Column("SerialNumberTypeHolder", Language.Translate(39622), true, null, 150, true, false),
                new Column("Identifier1", Language.Translate(39557), true, null, 150, true, false),
                new Column("Identifier2", Language.Translate(39560), true, null, 150, true, false),
                new Column("Identifier3", Language.Translate(39563), true, null, 150, true, false)
            };
        }
        #endregion

        /// <summary>
        /// Builds a new three-column set for composite item components on each call: key,
        /// description and quantity.
        /// </summary>
        private ObservableCollection<Column> GetItemCompositeColumns()
        {
            return new ObservableCollection<Column>
            {
                new Column("ItemKeyId", Language.Translate(4251), true, null, 150, true, false),
                new Column("DescriptionHolder", Language.Translate(42160), true, null, 150, true, false),
                new Column("Quantity", Language.Translate(41270), true, new QuantityCellTemplateAttribute(), 80, true, false)
            };
        }

        #region IssueIdColumns
        /// <summary>
        /// IssueId and ReturnWeekHolder are always present. A Quantity column is added only when
        /// the document type's stock flow is StockFlow.Out.
        /// </summary>
        private ObservableCollection<Column> GetItemIssueColumns()
        {
            ObservableCollection<Column> issueColumns = new ObservableCollection<Column>
            {
                new Column("IssueId", Language.Translate(46606), true, null, 120, true, false),
                //Coluna Temporaria até ser implementada a funcionalidade de Retorno/Devolução
                new Column("ReturnWeekHolder", Language.Translate(46623), true, null, 50, true, false),
            };

            // Reads TypeEntity through _presenter.CurrentDocument, so a current document with a
            // type must exist when this is called.
            if (_presenter.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.Out)
                issueColumns.Add(new Column("Quantity", Language.Translate(10302), true, new QuantityCellTemplateAttribute(), 50, true, false));

            return issueColumns;
        }
        #endregion


        /// <summary>
        /// Clean all the ducument field for a new document
        /// </summary>
        /// <param name="param"></param>
        public void ResetDocument(CommandParameter param)
        {
            // When ValidateLastOsDate fails, the user is asked Yes/No. Yes starts a new document
            // that keeps its options, and No asks the view to close. When validation passes, the
            // new document starts without a prompt.
            if (!SalesDocumentPresenter.ValidateLastOsDate())
            {
                MessageResult result = MessageDispatcher.Show(Language.Translate(33787), string.Empty, MessageButton.YesNo);
                if (result == MessageResult.Yes)
                {
                    //update
                    InitializeNewDocument(keepOptions: true);
                }
                else
                {
                    RaiseViewClosureRequest(false);
                }
            }
            else
            {
                //update
                InitializeNewDocument(keepOptions: true);
            }

            // Runs after both branches, including after a closure request. The default
            // configuration and the MB WAY and Guita payment checks are reset whatever the user
            // answered.
            _presenter.SalesManager.SetDocDefaultconfig();

            _presenter.ResetVerificationMbwayPayment();
            _presenter.ResetVerificationGuitaPayment();
            
        }
    }
}
