/*
 * Edits the component rows of a kit item for one sales document line, then turns those rows into
 * child sales lines. The constructor copies the kit's component definitions into a working row
 * list and scales fixed quantities. The grid works on CurrentItemCompositeDetail and asks
 * CanEditField and the per-cell validators about it; these may raise RequestItemAttributes so the
 * view can collect attribute values, and RequestGridUpdate so it can redraw after rows change.
 * SelectNextDetail walks the rows and, past the last one, calls FinalValidate; an open kit then
 * gets a new blank row and a closed kit raises RequestOkButton. GetDocumentDetailResult then
 * builds one sales line per remaining row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using System.Collections.ObjectModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.Presenter;

namespace RalnoRa.ViewModel
{
    public class ItemCompositeViewModel : ViewModelBase
    {
        /// <summary>
        /// Working rows shown in the grid. The constructor builds them, the row methods change
        /// them, and GetDocumentDetailResult reads them in list order.
        /// </summary>
        private List<CompositeDetail> _compositeDetails = new List<CompositeDetail>();
        /// <summary>
        /// Kit being edited, kept as the value returned by item.Clone(). Its CompositeDetails list
        /// is the definition that DeleteCurrentDetail restores rows from, by position.
        /// </summary>
        private ItemBE _item;
        private ObservableCollection<Column> _compositeDetailsColumns;
        /// <summary>
        /// Raised when a row's attributes need picking. The handler sets Handle and, when it is
        /// true, ItemAttributesCode, which is stored as the row's AttributesKey. With no subscriber
        /// the prompts are skipped and validation goes on.
        /// </summary>
        public event EventHandler<SelectItemAttributeEventArgs> RequestItemAttributes;
        /// <summary>
        /// Raised after rows are added, removed, replaced or given new attributes, so the view can
        /// redraw the grid.
        /// </summary>
        public event EventHandler<EventArgs> RequestGridUpdate;
        /// <summary>
        /// Row that the cell validators, CanRemoveCurrentDetail, SetItem and DeleteCurrentDetail
        /// act on. SetItem, CanRemoveCurrentDetail and the quantity validator read it directly, so
        /// it must be set before they are called.
        /// </summary>
        private CompositeDetail _currentCompositeDetail;
        /// <summary>
        /// Source sales line. When present, it is the template cloned for each output line, and its
        /// quantity multiplies each row quantity.
        /// </summary>
        private SalesDocumentDetail _originalDocumentDetail;

        /// <summary>
        /// Attribute key parsed with ItemAttributeElement.FromKey to supply default values for
        /// editable attributes that have none selected.
        /// </summary>
        private string _attributeKeySuggestion;
        /// <summary>
        /// Only stored and exposed through AllowEditAfterValidated; no logic in this class reads
        /// it.
        /// </summary>
        private bool _allowEditAfterValidated; 

        public ItemCompositeViewModel(ItemBE item, SalesDocumentDetail doc, string attributesSuggestion, bool allowEditAfterValidated)
        {
            this._item = item.Clone();
            this._originalDocumentDetail = doc;
            this._attributeKeySuggestion = attributesSuggestion;
            this._allowEditAfterValidated = allowEditAfterValidated;

            // Each definition row goes through Clone, and the clone is what gets edited.
            // DeleteCurrentDetail later reads Item.CompositeDetails by index, so working rows must
            // stay in the same order as these definitions.
            foreach (CompositeDetail p in this.Item.CompositeDetails)
            {
                CompositeDetail c = (CompositeDetail)p.Clone();
                //Verificar si esta asignado un itemId en lugar de un itemKey
                if (c.DetailType == CompositeDetailType.Item && !string.IsNullOrEmpty(c.ComponentKeyId) && GlobalVars.GlobalDictionaryItems.ContainsKey(c.ComponentKeyId.Trim()))
                {
                    c.DetailItemKey = c.ComponentKeyId;
                }
                // Fixed quantities are divided by the kit's CompositeNeededComponents; for
                // example, a fixed quantity of 6 with 3 needed components becomes 2. Ranged and
                // unlimited quantities stay as defined.
                if (item.CompositeNeededComponents != 1 && c.QuantityType == CompositeDetailQuantityType.Fixed)
                {
                    c.Quantity = c.Quantity / ((decimal)(item.CompositeNeededComponents));
                }
                this._compositeDetails.Add(c);
            }
        }

        #region Properties

        ~ItemCompositeViewModel()
        {
            
        }

        public SalesDocumentDetail OriginalDocumentDetail
        {
            get { return _originalDocumentDetail; }
        }

        public List<CompositeDetail> CompositeDetails
        {
            get { return _compositeDetails; }
            set { _compositeDetails = value; }
        }

        public CompositeDetail CurrentItemCompositeDetail
        {
            get { return _currentCompositeDetail; }
            set { _currentCompositeDetail = value; }
        }
        public CompositeDetail SelectedCompositeDetail
        {
            get;
            set;
        }

        /// <summary>
        /// The dialog has no menu, presenter or model of its own, so those overrides return null;
        /// ModelType names the row type.
        /// </summary>
        public override Type ModelType
        {
            get { return typeof(CompositeDetail); }
        }

        public override string Title
        {
            get { return Language.Translate(39745); } // Lista de Materiales (Kit)
        }

        public override RalnoRa.Framework.MenuGroups Menu
        {
            get { return null; }
        }

        public override RalnoRa.Framework.PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return null; }
        }

        public ItemBE Item
        {
            get { return this._item; }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
        #endregion //Properties

        public ObservableCollection<Column> CompositeDetailsTableViewColumns
        {
            // Columns are built once, on first read, and the same collection is returned after
            // that.
            get
            {
                if (this._compositeDetailsColumns == null)
                {
                    this.LoadCompositeDetailsTableViewColumns();
                }
                return this._compositeDetailsColumns;
            }
        }

        private void LoadCompositeDetailsTableViewColumns()
        {
            this._compositeDetailsColumns = new ObservableCollection<Column>();
            // The first argument of each column, such as DetailItemKey, is the same name
            // CanEditField compares against, so renaming one means changing the other.
            this._compositeDetailsColumns.Add(new Column("DetailItemKey", Language.Translate(33902), false, null, 0, true, true)
            {
                Width = 100,
                VisibleIndex = 0
            });

            this._compositeDetailsColumns.Add(new Column("DescriptionHolder", Language.Translate(39556), false, null, 0, true, true)
            {
                Width = 200,
                VisibleIndex = 1
            });

            // Quantity shows as many decimals as the global sales quantity setting allows.
            this._compositeDetailsColumns.Add(new Column("Quantity", Language.Translate(10302), false, new QuantityCellTemplateAttribute() { DecimalPlaces = GlobalVars.GlobalXConfigBE.OtherConfigurations.SalesQuantityDecimalsPlaces }, 0, true, true)
            {
                Width = 50,
                VisibleIndex = 2
            });

        }

        /// <summary>
        /// Valida que todos los campos sean correctos.
        /// </summary>        
        public FunctionResponse FinalValidate()
        {
            // For open kits, new rows with no item key or a quantity of zero or less are dropped
            // before the checks, so an unfinished row left by InitNewDetail does not fail them.
            // Rows not marked IsNew are kept even when blank, and closed kits keep all rows.
            if (!this._item.ClosedComposite)
            {
                this._compositeDetails.RemoveAll(x => (string.IsNullOrWhiteSpace(x.DetailItemKey) || x.Quantity <= decimal.Zero) && x.IsNew);
            }


            FunctionResponse r = new FunctionResponse() { Success = true };

            // The checks form an else-if chain, so at most one error is reported. The order is: a
            // non-positive quantity, then a ranged quantity out of bounds, then a missing item
            // key, and only then attributes.
            if (this._compositeDetails.Exists(x => x.Quantity <= 0))
            {
                r.ErrorList.Add(Language.Translate(39746));
                r.Success = false;
            }
            else if (this._compositeDetails.Exists(x => x.QuantityType == CompositeDetailQuantityType.Ranged && (x.Quantity < x.MinRangedQuantity || x.Quantity > x.MaxRangedQuantity)))
            {
                r.ErrorList.Add(Language.Translate(39747));
                r.Success = false;
            }
            else if (this._compositeDetails.Exists(x => x.DetailItemKey == null || x.DetailItemKey == string.Empty))
            {
                r.ErrorList.Add(Language.Translate(39748));
                r.Success = false;
            }
            else if (this._compositeDetails.Any(x => x.HasAttributes())) //Validar que los items que manejen atributos vengan correctamente
            {
                //si hay un solo detalle que no tiene atributos asignados y presenta atributos existe un error
                //aqui debe entrar un nuevo select de atributos
                bool Handle = true;
                // Only rows whose parsed AttributesKey has some value id of 0 are prompted. Rows
                // whose key parses to null, or whose values are all set, are accepted as they are.
                foreach (CompositeDetail d in this._compositeDetails.Where(x => x.HasAttributes()))
                {
                    List<ItemAttribute> attributeSuggestion = new List<ItemAttribute>();
                    var attribSelected = ItemAttributeElement.FromKey(d.AttributesKey);

                    if (attribSelected != null)
                    {
                        if (attribSelected.Any(x => x.ItemAttributeValueId == 0))
                        {
                            var attribElementsSuggestion = ItemAttributeElement.FromKey(this._attributeKeySuggestion);

                            // Each of the item's attributes is cloned into the prompt list. It is
                            // pre-filled first from a value already chosen in the row key, matched
                            // by name, and then from the suggestion key, matched by id.
                            foreach (var itemAttribute in d.Item.AttributeInfo.Attributes)
                            {
                                ItemAttribute newItemAttribute = itemAttribute.Clone();

                                //verificar si esta asignado en el atributo selecionado y ponerlo en la lista
                                if (attribSelected != null && attribSelected.Any(x => x.AttributeName == newItemAttribute.Name && x.ItemAttributeValueId != 0))
                                {
                                    ItemAttributeElement attribSelectedValue = attribSelected.FirstOrDefault(x => x.AttributeName == newItemAttribute.Name);
                                    newItemAttribute.SelectedValueId = attribSelectedValue.ItemAttributeValueId;

                                }
                                
                                //verificar si viene de un valor sugerido en el item y aplicar el valor sugerido como default.
                                if (attribElementsSuggestion != null && attribElementsSuggestion.Any(x => x.ItemAttributeId == itemAttribute.Id && itemAttribute.IsEditable && itemAttribute.SelectedValueId == 0))
                                {
                                    var attrib = attribElementsSuggestion.FirstOrDefault(x => x.ItemAttributeId == itemAttribute.Id);
                                    newItemAttribute.SelectedValueId = attrib.ItemAttributeValueId;
                                }

                                attributeSuggestion.Add(newItemAttribute);
                            }

                            SelectItemAttributeEventArgs args = new SelectItemAttributeEventArgs(attributeSuggestion, false, false);
                            args.ItemKeyid = d.ComponentKeyId;
                            args.ItemDescription = d.Description;
                            // A cancelled prompt sets Handle to false, but the loop still prompts
                            // the remaining rows, and accepted rows still get their new
                            // AttributesKey.
                            if (RequestItemAttributes != null)
                            {
                                RequestItemAttributes(this, args);
                                if (args.Handle)
                                {
                                    d.AttributesKey = args.ItemAttributesCode;
                                }
                                else
                                {
                                    Handle = false;
                                }
                            }
                        }

                    }

                }

                //si handle es falso es que hay mas filas sin información
                if (!Handle)
                {
                    // Any cancelled prompt fails validation with a single message, however many
                    // rows were cancelled.
                    r.ErrorList.Add(Language.Translate(39749));
                    r.Success = false;
                }

            }
            return r;
        }

        /// <summary>
        /// Tells the grid whether a cell is editable for the current row. DescriptionHolder never
        /// is; DetailItemKey is editable only when AllowEditItem is set, and Quantity only when
        /// AllowEditQuantity is set. Any other field, or any field while no row is current, is
        /// editable.
        /// </summary>
        public bool CanEditField(string FieldName)
        {
            if (_currentCompositeDetail != null)
            {
                
                if (FieldName == "DetailItemKey" && !_currentCompositeDetail.AllowEditItem)
                {
                    return false;
                }
                else if (FieldName == "DescriptionHolder")
                {
                    return false;
                }
                else if (FieldName == "Quantity" && !_currentCompositeDetail.AllowEditQuantity)
                {
                    return false;
                }

            }

            return true;


        }

        /// <summary>
        /// Valida el artículo del detalle actual
        /// </summary>
        public bool ValidateCurrentDetailItemKeyId(out string ErrorContent, object value = null)
        {
            // ErrorContent starts empty and keeps that value whenever true is returned or an
            // exception is caught.
            ErrorContent = string.Empty;
            try
            {
                // A non-null value is the typed key. It is rejected when it equals the kit's own
                // key, when no item in GlobalDictionaryItems has it (the lookup is not trimmed),
                // or when it names a production composite. Otherwise SetItem makes it the row's
                // DetailItemKey.
                if (value != null)
                {
                    var itemKey = Convert.ToString(value);

                    if (itemKey == this._item.KeyId)
                    {
                        ErrorContent = Language.Translate(45081); //El detalle es el mismo kit
                        return false;
                    }

                    if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemKey))
                    {
                        var item = GlobalVars.GlobalDictionaryItems[itemKey];

                        if (item.ItemType == (int)ItemType.Composite && item.CompositeType == CompositeType.ProductionComposite)
                        {
                            ErrorContent = Language.Translate(45082); //Este no puede ser un kit
                            return false;
                        }
                        this.SetItem(item);

                    }
                    else
                    {
                        ErrorContent = Language.Translate(36907); //Código inválido
                        return false;
                    }

                } 
                
                    // This check runs whether or not a value was given, so a call without a value
                    // returns false with the missing-item message.
                    if (string.IsNullOrEmpty((string)value))
                    {
                        ErrorContent = Language.Translate(39748); //El detalle no tiene asignado un artículo
                        return false;
                    }
                    else if(SolroMex.IsModuleActive(License.LicenseModules.TechnicalBrowsing) && _currentCompositeDetail.Item.AttributeInfo.HasAttributes)
                    {
                        //valida si hay atributos del metodo de atributos disponible
                            if (string.IsNullOrEmpty(_currentCompositeDetail.AttributesKey) || _currentCompositeDetail.AttributesKey.Contains("0"))
                            {
                                
                                List<ItemAttribute> attributeSuggestion = new List<ItemAttribute>();
                                var attribSelected = ItemAttributeElement.FromKey(_currentCompositeDetail.AttributesKey);
                                var attribElementsSuggestion = ItemAttributeElement.FromKey(this._attributeKeySuggestion);

                                foreach (var itemAttribute in _currentCompositeDetail.Item.AttributeInfo.Attributes)
                                {
                                    ItemAttribute newItemAttribute = itemAttribute.Clone();

                                    //verificar si esta asignado en el atributo selecionado y ponerlo en la lista
                                    if (attribSelected != null && attribSelected.Any(x => x.AttributeName == newItemAttribute.Name && x.ItemAttributeValueId != 0))
                                    {
                                        ItemAttributeElement attribSelectedValue = attribSelected.FirstOrDefault(x => x.AttributeName == newItemAttribute.Name);
                                        newItemAttribute.SelectedValueId = attribSelectedValue.ItemAttributeValueId;

                                    }

                                    //verificar si viene de un valor sugerido en el item y aplicar el valor sugerido como default.
                                    if (attribElementsSuggestion != null && attribElementsSuggestion.Any(x => x.ItemAttributeId == itemAttribute.Id && itemAttribute.IsEditable && itemAttribute.SelectedValueId == 0))
                                    {
                                        var attrib = attribElementsSuggestion.FirstOrDefault(x => x.ItemAttributeId == itemAttribute.Id);
                                        newItemAttribute.SelectedValueId = attrib.ItemAttributeValueId;
                                    }

                                    attributeSuggestion.Add(newItemAttribute);
                                }

                                SelectItemAttributeEventArgs args = new SelectItemAttributeEventArgs(attributeSuggestion, false, false);

                                if (RequestItemAttributes != null)
                                {
                                    RequestItemAttributes(this, args);
                                    if (args.Handle)
                                    {
                                        // The returned code is stored through the list entry found
                                        // by IndexOf. If the current row is not in the list,
                                        // nothing is stored, but the change notifications and grid
                                        // update still fire.
                                        int index = _compositeDetails.IndexOf(_currentCompositeDetail);
                                        if(index != -1 && index < _compositeDetails.Count)
                                        {
                                            _compositeDetails[index].AttributesKey = args.ItemAttributesCode;

                                        }
                                        RaisePropertyChanged("CurrentCompositeDetail.DescriptionHolder");
                                        RaisePropertyChanged("CompositeDetails");
                                        if (this.RequestGridUpdate != null)
                                        {
                                            this.RequestGridUpdate(this, new EventArgs());
                                        }
                                    }
                                    else
                                    {
                                       
                                        // Cancelling the prompt clears the row's item key and
                                        // fails validation, so the row does not keep an item whose
                                        // attributes were never chosen.
                                        SetItem(null);
                                        return false;
                                    }

                                    
                                    
                                }

                            }
                    }
                
                

            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as failure.
                Log.Write(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overload for callers that only need the outcome; the message is discarded.
        /// </summary>
        public bool ValidateCurrentDetailQuantity()
        {
            string v;
            return ValidateCurrentDetailQuantity(out v);
        }

        /// <summary>
        /// Valida las reglas para cantidades
        /// </summary>
        public bool ValidateCurrentDetailQuantity(out string ErrorContent, object value = null)
        {
            ErrorContent = string.Empty;
            try
            {
                // The value is written into the row before it is checked, so an out-of-range
                // quantity stays on the row even when false is returned.
                if (value != null)
                {
                    _currentCompositeDetail.Quantity = Convert.ToDecimal(value);
                }
               
                    // Example: a ranged row with bounds 1 and 5 and a quantity of 7 fails, and the
                    // message gets " [1-5]" appended.
                    if (_currentCompositeDetail.QuantityType == CompositeDetailQuantityType.Ranged)
                    {
                        if (_currentCompositeDetail.Quantity < _currentCompositeDetail.MinRangedQuantity || _currentCompositeDetail.Quantity > _currentCompositeDetail.MaxRangedQuantity)
                        {
                            ErrorContent = Language.Translate(39750) + " [" + _currentCompositeDetail.MinRangedQuantity.ToString() + "-" + _currentCompositeDetail.MaxRangedQuantity.ToString() + "]";
                            return false;
                        }

                    } 
                    
                    // Unlimited rows only need a positive quantity; fixed rows are not checked
                    // here.
                    if(_currentCompositeDetail.QuantityType == CompositeDetailQuantityType.Unlimited && _currentCompositeDetail.Quantity <= 0) {
                        ErrorContent = Language.Translate(39746);
                        return false;
                    }

                
            }
            catch (Exception ex)
            {
                // Conversion and other failures are logged and reported as false, with
                // ErrorContent left empty.
                Log.Write(ex);
                return false;
            }
            return true;
        }

        public bool CanRemoveCurrentDetail
        {
            // A row can be removed when the user added it and its item is editable, or at any time
            // when the kit is open. DeleteCurrentDetail uses this to choose between removing a row
            // and restoring it.
            get { return (_currentCompositeDetail.IsNew && _currentCompositeDetail.AllowEditItem) || !_item.ClosedComposite; }
        }

        public bool AllowEditAfterValidated
        {
            get { return _allowEditAfterValidated; }
            set { _allowEditAfterValidated = value; }
        }

        /// <summary>
        /// Elimina un detalle
        /// </summary>
        public void DeleteCurrentDetail()
        {
            // Removable rows are dropped outright, and the grid is told to refresh.
            if (_currentCompositeDetail != null && CanRemoveCurrentDetail)
            {
                
                    _compositeDetails.Remove(_currentCompositeDetail);
                    RaisePropertyChanged("CompositeDetails");
                    if (this.RequestGridUpdate != null)
                    {
                        this.RequestGridUpdate(this, new EventArgs());
                    }
            }
            else if (_currentCompositeDetail != null && !_currentCompositeDetail.IsNew)
            {
                // A definition row is restored only if it allows some editing; a row with neither
                // AllowEditItem nor AllowEditQuantity is left untouched.
                if (_currentCompositeDetail.AllowEditItem || _currentCompositeDetail.AllowEditQuantity)
                {
                    // Instead of removing a row from the kit definition, the edited row is swapped
                    // back for a fresh copy of the definition's entry at the same position. This relies on rows
                    // keeping the order of Item.CompositeDetails.
                    int index = this._compositeDetails.IndexOf(_currentCompositeDetail);
                    _compositeDetails.Remove(_currentCompositeDetail);
                    // The restored copy gets the same key mapping and fixed-quantity scaling as
                    // the constructor, so the two places must change together.
                    CompositeDetail restored = (CompositeDetail)this.Item.CompositeDetails[index].Clone();
                    if (restored.DetailType == CompositeDetailType.Item && !string.IsNullOrEmpty(restored.ComponentKeyId) && GlobalVars.GlobalDictionaryItems.ContainsKey(restored.ComponentKeyId.Trim()))
                    {
                        restored.DetailItemKey = restored.ComponentKeyId;
                    }
                    if (this.Item.CompositeNeededComponents != 1 && restored.QuantityType == CompositeDetailQuantityType.Fixed)
                    {
                        restored.Quantity = restored.Quantity / ((decimal)(this.Item.CompositeNeededComponents));
                    }
                    _compositeDetails.Insert(index, restored);
                    RaisePropertyChanged("CompositeDetails");
                    if (this.RequestGridUpdate != null)
                    {
                        this.RequestGridUpdate(this, new EventArgs());
                    }
                    
                }
            }

            // This runs after either branch, even when nothing was removed or restored.
            if (_compositeDetails.Count == 0)
            {
                InitNewDetail(); //Agregar un detalle para permitir nuevamente agregar
            }
        }

        /// <summary>
        /// Busca un artículo
        /// </summary>        
        public bool FindItem(out ItemBE item, string baseFilter = "")
        {
            // With no current row there is nothing to search for, so the method reports no item.
            if (_currentCompositeDetail == null)
            {
                item = null;
                return false;
            }

            ItemPresenter presenter = null;

            // Group and category rows restrict the search by the id held in ComponentKeyId,
            // converted to an int; the other filter position gets -1.
            if (_currentCompositeDetail.DetailType == CompositeDetailType.ItemGroup)
            {
                presenter = new ItemPresenter(true, Convert.ToInt32(_currentCompositeDetail.ComponentKeyId), -1);
            }
            else if (_currentCompositeDetail.DetailType == CompositeDetailType.ItemCategory)
            {
                presenter = new ItemPresenter(true, -1, Convert.ToInt32(_currentCompositeDetail.ComponentKeyId));
            }
            else
            {
                presenter = new ItemPresenter(true);
            }

            // The current row's item is replaced by the entry in GlobalDictionaryItems for its key
            // and passed to the search as a starting point. It is passed as null when the item has
            // no key or the key is not in the dictionary.
            if (this.CurrentItemCompositeDetail != null)
            {
                ItemBE i = this.CurrentItemCompositeDetail.Item;
                if (i != null && !string.IsNullOrEmpty(i.KeyId))
                {
                    if (GlobalVars.GlobalDictionaryItems.ContainsKey(i.KeyId))
                    {
                        i = GlobalVars.GlobalDictionaryItems[i.KeyId];
                    }
                    else
                    {
                        i = null;
                    }

                }
                else
                {
                    i = null;
                }
                item = RalnoRa.GC.Core.Utils.Search.FindEntity<ItemBE>(presenter, i, baseFilter, false, true, false);
            }
            else
            {
                item = RalnoRa.GC.Core.Utils.Search.FindEntity<ItemBE>(presenter, null, baseFilter, false, true, false);
            }

            // Returns true only when the search returned an item; the caller still has to apply
            // it, for example through SetItem.
            return item != null;
        }

        /// <summary>
        /// Cambia la referencia de un componente
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool SetItem(ItemBE item)
        {
            // Clearing writes an empty string, not null, into DetailItemKey, and false tells the
            // caller that no item was set.
            if (item == null || item.KeyId == null)
            {
                _currentCompositeDetail.DetailItemKey = string.Empty;
                return false;
            }
            else
            {
                _currentCompositeDetail.DetailItemKey = item.KeyId;
                return true;
            }
        }

        /// <summary>
        /// Chequea si puede pasar al siguiente detalle, sino hace la validaci[on del resto del documento para mandar al grabar
        /// </summary>
        public bool SelectNextDetail()
        {

            // Returns true only when the dialog was asked to close.
            bool S = false;
            int Current = this._compositeDetails.IndexOf(_currentCompositeDetail);
            // Example: with three rows and the second one current, Current is 1, and the third row
            // becomes both current and selected.
            if (Current + 1 < this._compositeDetails.Count)
            {
                CurrentItemCompositeDetail = this._compositeDetails[Current + 1];
                SelectedCompositeDetail = CurrentItemCompositeDetail;
            }
            else
            {
                // Past the last row the whole list is validated. FinalValidate may prompt for
                // attributes and may remove blank new rows.
                FunctionResponse fr = FinalValidate();
                // A valid closed kit asks the dialog to close; a valid open kit gets a new blank
                // row instead.
                if (fr.Success && this.Item.ClosedComposite)
                {
                    //Terminar y salvar el documento
                    if (RequestOkButton != null)
                        RequestOkButton(this, new EventArgs());
                    S = true;
                }
                else if (fr.Success && !this.Item.ClosedComposite)
                {
                    //Nuevo detalle
                    InitNewDetail();
                }
                else
                {
                    // On failure the first row is made current and selected, so the user works
                    // through the rows again from the top.
                    CurrentItemCompositeDetail = this._compositeDetails[0];
                    SelectedCompositeDetail = CurrentItemCompositeDetail;
                    
                }
            }

            return S;
        }

        /// <summary>
        /// A public delegate field rather than an event; FinalizeDialog and SelectNextDetail invoke
        /// it to close the dialog.
        /// </summary>
        public EventHandler RequestOkButton;

        public void FinalizeDialog()
        {

            if (RequestOkButton != null)
                RequestOkButton(this, new EventArgs());
        }

        /// <summary>
        /// Agrega un detalle nuevo a la lista de detalles
        /// </summary>
        public void InitNewDetail()
        {
            // New rows start with an unlimited quantity, so only a positive quantity is required.
            // IsNew marks them as removable, and lets FinalValidate drop them when left blank.
            CompositeDetail cd = new CompositeDetail()
            {
                ComponentKeyId = string.Empty,
                DetailType = CompositeDetailType.Item,
                QuantityType = CompositeDetailQuantityType.Unlimited,
                IsNew = true
            };
            _compositeDetails.Add(cd);
            // The new row becomes current, but SelectedCompositeDetail is not changed here.
            this.CurrentItemCompositeDetail = _compositeDetails.Last();
            RaisePropertyChanged("CurrentItemCompositeDetail");
            RaisePropertyChanged("CompositeDetails");
            if (this.RequestGridUpdate != null)
            {
                this.RequestGridUpdate(this, new EventArgs());
            }


        }


        /// <summary>
        /// Inserta la lista de items compuestos en un documento
        /// </summary>
        public List<SalesDocumentDetail> GetDocumentDetailResult()
        {
            // One output line per working row, in row order.
            List<SalesDocumentDetail> resultList = new List<SalesDocumentDetail>();

            foreach (CompositeDetail cd in _compositeDetails)
            {
                SalesDocumentDetail detail;
                //creacion objeto temporal AssemblySalesDocumentDetail
                if (_originalDocumentDetail != null)
                {
                    // Each line is a clone of the source line, linked to it through ParentGuid,
                    // marked Processed and priced at zero. The source line's quantity is kept for
                    // the multiplication below.
                    detail = _originalDocumentDetail.Clone(true, true, true);

                    detail.ParentGuid = _originalDocumentDetail.Guid;
                    detail.State = DetailStateType.Processed;
                    detail.UnitPrice = 0.0M;

                }
                else
                {
                    // Without a source line the quantity starts at 1, so the row quantity passes
                    // through unchanged.
                    detail = new SalesDocumentDetail() { State = DetailStateType.Processed, Quantity = 1 };

                }

                detail.Item = cd.Item.Clone();
                // Example: a component quantity of 2 on a source line for 5 kits gives 10; without
                // a source line it gives 2.
                detail.Quantity = cd.Quantity * detail.Quantity;

                if (!string.IsNullOrWhiteSpace(cd.AttributesKey))
                {
                    // The row's attribute key becomes the line's attribute info. Price lines are
                    // computed from those elements that the item marks as price attributes.
                    List<ItemAttributeElement> attributes = ItemAttributeElement.FromKey(cd.AttributesKey);

                    //llenar info de solo elemento que acabo de crear
                    detail.AttributesInfo = new ItemDocAttributeInfo()
                    {
                        Attributes = attributes
                    };

                    List<ItemAttributeElement> priceAttributes = detail.AttributesInfo.GetElements(detail.Item.AttributeInfo.GetPriceAttributes());

                    detail.AttributesInfo.PriceLines = detail.Item.AttributeInfo.AttributePriceInfo.GetPriceLines(priceAttributes);
                }

                // Batches and serial numbers are reset to empty lists on every line, whatever the
                // cloned source line held.
                detail.Batches = new List<ItemBatch>();
                detail.ListItemSerialNumber = new List<ItemSerialNumber>();

                resultList.Add(detail);
            }

            return resultList;

        }
    }
}
