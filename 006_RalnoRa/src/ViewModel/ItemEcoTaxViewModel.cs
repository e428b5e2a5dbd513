/*
 * Edits a single ItemEcoTax record, creating it, changing it and deleting it through an
 * ItemEcoTaxPresenter. SetEntity loads the form from an existing record or a fresh one, and it
 * sets the new-or-existing flag and the cached group description. SaveEntity and DeleteEntity both
 * reset the form through NewEntity and raise RefreshData when they succeed. The tax list shown to
 * the user is built once in the constructor from the region's tax codes. CanExecute gates saving
 * on the key, the description and a rule that relates the tax code to two flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Framework;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Presenter;
using RalnoRa.Utils;

using static RalnoRa.Utils.Localization;


namespace RalnoRa.ViewModel
{
    public class ItemEcoTaxViewModel : GC.Core.ViewModel.EntityViewModel<ItemEcoTax>
    {
        #region FIELDS        

        private ItemEcoTaxPresenter _presenter;        
        private ItemEcoTax _model;
        /// <summary>
        /// Set by SetEntity: true when the form holds a freshly created entity and false when it
        /// holds one loaded from an existing record.
        /// </summary>
        private bool _isNew;
        private GC.Core.Presenter.FamiliesPresenter _familiesPresenter;

        #endregion

        #region PROPERTIES


        public override object BaseModel
        {
            get { return this._model;  }
        }

        public override PresenterBase BasePresenter
        {
            get { return this._presenter; }
        }

        public override string[] BindingEntityKeysValues
        {
            get
            {
                return null;
            }
        }


        public override bool IsNew
        {
            get { return this._isNew; }
            protected set
            {
                this._isNew = value;
            }
        }

        public bool AllowCodeChange
        {
            get { return !_isNew; }
        }
        

        public override ItemEcoTax Model
        {
            get { return this._model; }
        }

        public override Type ModelType
        {
            get { return typeof(ItemEcoTax) ; }
        }
        public override PresenterBase<ItemEcoTax> Presenter
        {
            get { return this._presenter ; }
        }

        public override string Title
        {
            get { return this._title; }
        }

        protected override bool AllowExtraFieldsConfig
        {
            get
            {
                return false;
            }
        }

        public GC.Core.Presenter.FamiliesPresenter FamiliesPresenter
        {
            get { return _familiesPresenter; }
        }



        /// <summary>
        /// The getter returns 0 when there is no model. The setter looks the id up in the global
        /// item groups: when a group is found it stores the id and caches that group's description.
        /// When none is found it resets GroupId to 0 and clears the description, so setting 7 with
        /// no group 7 leaves GroupId at 0.
        /// </summary>
        public int GroupItem
        {
            get
            {
                if (_model != null)
                    return _model.GroupId;
                else
                    return 0;
            }
            set
            {
                ItemGroupBE item = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == value);
                if (item != null)
                {
                    this._model.GroupId = value;
                    _itemGroupDescription = item.Description;
                }

                else
                {
                    this._model.GroupId = 0;
                    _itemGroupDescription = "";
                }

                RaisePropertyChanged("GroupItem");
                RaisePropertyChanged("ItemGroupDescription");
            }
        }

        private string _itemGroupDescription;
        /// <summary>
        /// The setter does not raise a change notification; the description is refreshed on screen
        /// only by GroupItem's setter or by SetEntity.
        /// </summary>
        public string ItemGroupDescription
        {
            get { return _itemGroupDescription; }
            set
            {
                _itemGroupDescription = value;
            }

        }


        /// <summary>
        /// Translated once, when the instance is constructed.
        /// </summary>
        private string _title = Language.Translate(37323);
        private List<XConfigTaxCodeBE> _taxes;

        public List<XConfigTaxCodeBE> Taxes
        {
            get { return _taxes; }
        }


        #endregion


        /// <summary>
        /// The tax list starts with an entry whose Id is 0, followed by the tax codes for the
        /// configured region; choosing that first entry leaves TaxId at 0, which CanExecute treats
        /// as having no tax code.
        /// </summary>
        public ItemEcoTaxViewModel()
        {
            _presenter = new ItemEcoTaxPresenter();
            _model = new ItemEcoTax();
            _familiesPresenter = new GC.Core.Presenter.FamiliesPresenter();

            TaxCodeProvider TxP = new TaxCodeProvider();

            _taxes = new List<XConfigTaxCodeBE>();
            _taxes.Add(new XConfigTaxCodeBE() { Id = 0, Description = Language.Translate(32258) });
            _taxes.AddRange(TxP.GetListByRegion(GlobalVars.GlobalXConfigBE.RegionId));
        }




        /// <summary>
        /// Deletes the current model through the presenter, shows a confirmation, lets listeners
        /// reload through RefreshData, and then clears the form. On an exception it logs the error
        /// and shows the exception's own message.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            try
            {
                if (this._model != null)
                {
                    _presenter.Delete(this._model);

                    MessageDispatcher.ViewMessage(Language.Translate(41676), Language.Translate(42249));

                    if (this.RefreshData != null)
                        this.RefreshData(this, new EventArgs());

                    // Clears the form so it no longer shows the entity that was just deleted.
                    this.NewEntity(null);                    
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(65), ex.Message);
            }
        }

        
        public override void NewEntity(CommandParameter param)
        {
            this.SetEntity(null);
        }

        

        /// <summary>
        /// Writes the formula and notifies the change only when the value differs, so setting the
        /// same formula again does nothing.
        /// </summary>
        public void SetFormula(string formula)
        {
            if (formula != this._model.Formula)
            {
                this._model.Formula = formula;
                RaisePropertyChanged("Model");
            }
        }

        /// <summary>
        /// A non-null argument is stored as its Clone() result with IsNew false; null gives a fresh
        /// ItemEcoTax with IsNew true.
        /// </summary>
        public void SetEntity(ItemEcoTax itemEcoTax)
        {
            if (itemEcoTax != null)
            {
                this._model = itemEcoTax.Clone();
                this._isNew = false;
            }
            else
            {
                this._model = new ItemEcoTax();
                this._isNew = true;
            }

            // The group description is recomputed here because the model is replaced directly,
            // without going through GroupItem's setter; a GroupId with no matching group gives an
            // empty description.
            ItemGroupBE group = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == this._model.GroupId);
            _itemGroupDescription = group != null ? group.Description : "";

            // Every property derived from the model or from the new flag is renewed so the
            // bindings show the new state.
            RaisePropertyChanged("AllowCodeChange");
            RaisePropertyChanged("IsNew");
            RaisePropertyChanged("Model");
            RaisePropertyChanged("GroupItem");
            RaisePropertyChanged("ItemGroupDescription");
        }

 

        public override void SaveEntity(CommandParameter param)
        {
            try
            {
                if (this._model != null)
                {
                    if (_isNew)
                    {
                        // For a new record the key must not already exist, either among the eco
                        // taxes or among the item dictionary's keys. Either match shows its own
                        // warning and returns without saving, so the form keeps its contents.
                        if (GlobalVars.GlobalListItemEcoTax.Any(x => x.KeyId == _model.KeyId))
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation,
                                          Language.Translate(41676),
                                          Language.Translate(42250));
                            return;

                        }

                        else if (GlobalVars.GlobalDictionaryItems.ContainsKey(_model.KeyId))
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation,
                                          Language.Translate(41676),
                                          Language.Translate(47002));
                            return;

                        }
                    }
                    

                    
                    // The presenter's boolean result decides what happens: on true the form is
                    // reset, listeners refresh and a success message is shown; on false an error
                    // is shown and the form is left as it is.
                    if (_presenter.Save(this._model, this._isNew))
                    {
                        this.NewEntity(null);

                        if (this.RefreshData != null)
                            this.RefreshData(this, new EventArgs());

                        MessageDispatcher.ViewMessage(Language.Translate(41676), Language.Translate(42251));
                    }
                    else
                        MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Exclamation,
                                                    Language.Translate(65),
                                                    Language.Translate(42252)
                                                    );
                }
            }
            catch (Exception ex)
            {
                // Unlike DeleteEntity, this shows the same fixed error text as a failed save
                // rather than the exception message.
                Log.Write(ex);
                MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Exclamation, Language.Translate(65), Language.Translate(42252));
            }

        }


        /// <summary>
        /// Only the "save" action is gated, and it needs a non-blank KeyId and Description. Exactly
        /// one of these must then hold: TaxId above 0, or at least one of InformativeTax and
        /// IgnoreTaxDeduction set. For example, TaxId 3 with InformativeTax set is refused, TaxId 0
        /// with neither flag is refused, and TaxId 0 with IgnoreTaxDeduction set is allowed.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param.Action == "save")
            {
                if (String.IsNullOrWhiteSpace(_model.KeyId) || string.IsNullOrWhiteSpace(_model.Description))
                    return false;
                else if (this._model.TaxId > 0 && (this._model.InformativeTax || this._model.IgnoreTaxDeduction))
                    return false;
                else if (this._model.TaxId <= 0 && !(this._model.InformativeTax || this._model.IgnoreTaxDeduction))
                    return false;
            }

            return true;
        }
    }
}
