/*
 * Edits one item unit record at a time and steps through GlobalVars.GlobalListItemUnit, with
 * _currentIndex holding the position of the record shown, or -1 for one not in the list. Records
 * are loaded through the Id setter, which copies the matching list entry or creates a blank record
 * and sets _isnew and _currentIndex; NewEntity, SetItemUnit and the Navigate methods all reach it.
 * SaveEntity runs CanSave, a formula check and an optional update confirmation before Validate and
 * the presenter save, and CanExecute enables the navigation commands from the current position.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ItemUnitsViewModel : EntityViewModel<ItemUnitBE>
    {
        #region Variables
        ItemUnitsPresenter _presenter;
        ItemUnitBE _model;
        bool _isnew = true;
        int _currentIndex = -1;
        #endregion

        #region events
        public EventHandler<EventArgs> RefreshListRequest;
        #endregion

        #region Constructor
        public ItemUnitsViewModel() :this(false)
        { }
        /// <summary>
        /// With forEntityList true no blank record is created, so _model stays null until
        /// SetItemUnit is called; the parameterless constructor passes false and gets a blank
        /// record.
        /// </summary>
        public ItemUnitsViewModel(bool forEntityList)
        {
            this.SupportsNavigation = true;
            this.ForEntityList = forEntityList;
            this._presenter = new ItemUnitsPresenter();
            if (!forEntityList)
                NewEntity();
        }

        protected override void NavigateFirst()
        {
            if (GlobalVars.GlobalListItemUnit.Count > 0)
            {
                this._currentIndex = 0;
                this.SetItemUnit(GlobalVars.GlobalListItemUnit[0]);
            }
        }
        protected override void NavigateLast()
        {
            if (GlobalVars.GlobalListItemUnit.Count > 0)
            {
                this._currentIndex = GlobalVars.GlobalListItemUnit.Count - 1;
                this.SetItemUnit(GlobalVars.GlobalListItemUnit[_currentIndex]);
            }
        }
        /// <summary>
        /// Past the last entry it wraps to the first. From a new record at index -1 it moves to
        /// index 0; with an empty list it falls through to NavigateFirst, which does nothing.
        /// </summary>
        protected override void NavigateNext()
        {
            if (this._currentIndex < GlobalVars.GlobalListItemUnit.Count - 1)
            {
                this._currentIndex += 1;
                this.SetItemUnit(GlobalVars.GlobalListItemUnit[_currentIndex]);
            }
            else
            { this.NavigateFirst(); }
        }
        /// <summary>
        /// At index 0, at -1 for a new record, or at an index beyond the list's end, it wraps to
        /// the last entry.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (this._currentIndex > 0 && this._currentIndex < GlobalVars.GlobalListItemUnit.Count)
            {
                this._currentIndex -= 1;
                this.SetItemUnit(GlobalVars.GlobalListItemUnit[_currentIndex]);
            }
            else
            { this.NavigateLast(); }
        }

        protected override bool AllowExtraFieldsConfig { get { return false; } }
        #endregion

        #region Properties
        public int Id
        {
            get
            {
                if (_model != null)
                {
                    return _model.Id;
                }
                return 0;
            }
            // Ignores values of zero or less and does nothing while _model is null, which is why
            // NewEntity assigns _model before setting Id. With list Ids 3, 7 and 9, setting 7
            // loads index 1 as an existing record; setting 12 creates a blank record with Id 12 at
            // index -1, marked new.
            set
            {
                if (value > 0 && this._model != null)
                {
                    ItemUnitBE item = GlobalVars.GlobalListItemUnit.FirstOrDefault((x) => x.Id == value);

                    if (item == null)
                    {
                        item = new ItemUnitBE();
                        item.Id = value;
                        // The new record has no place in the list yet, so the index is set to -1
                        // (no position).
                        this._currentIndex = -1;
                        this._isnew = true;
                    }
                    else
                    {
                        this._currentIndex = GlobalVars.GlobalListItemUnit.FindIndex((x) => x.Id == value);
                        this._isnew = false;
                    }

                    // The JSON round trip yields a separate object, so edits in the form do not
                    // alter the entry held in the shared list.
                    this._model = JsonConvert.DeserializeObject<ItemUnitBE>(JsonConvert.SerializeObject(item));

                    base.RaisePropertyChanged("ItemUnit");
                    base.RaisePropertyChanged("Id");
                    base.RaisePropertyChanged("Title");
                }
            }
        }
        public ItemUnitBE ItemUnit
        {
            get { return _model; }
            set { _model = value; }
        }
        #endregion

        #region EntityViewModel implementation
        public override bool IsNew 
        {
            get { return _isnew; }
            protected set { _isnew = value; } 
        }
        public override string[] BindingEntityKeysValues { get { return null; } }
        public override ItemUnitBE Model { get { return this._model; } }
        public override PresenterBase<ItemUnitBE> Presenter { get { return this._presenter; } }
        public override Type ModelType { get { return typeof(ItemUnitBE); } }
        /// <summary>
        /// Built from the new flag and ShortName; empty when no record is loaded.
        /// </summary>
        public override string Title
        {
            get 
            {
                if (_model != null)
                    return Utils.Utils.SetTitle(this._isnew, Language.Translate(37553), Language.Translate(36675) + ": " + this._model.ShortName);
                return String.Empty;
            }
        }
        public override PresenterBase BasePresenter { get { return this._presenter; } }
        public override object BaseModel { get { return this._model; } }
        /// <summary>
        /// Stops at the first failing gate: CanSave, then a non-blank Formula when UseFormula is
        /// set, then the confirmation, then Validate; the presenter save runs only when Validate
        /// succeeds, because &amp;&amp; skips it otherwise.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            if (!this.CanSave())
                return;

            if (_model.UseFormula)
            {
                if (String.IsNullOrEmpty(_model.Formula) || String.IsNullOrWhiteSpace(_model.Formula))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(37797), Language.Translate(38439));
                    return;
                }
            }

            try
            {
                MessageResult result = MessageResult.Yes;
                String Param = "";

                try
                {
                    // The ExtraData text "onClose" marks a save triggered by closing the view; any
                    // error while reading it leaves Param empty.
                    if (param != null && param.ExtraData != null)
                        Param = param.ExtraData.ToString();

                }
                catch { }

                // Confirmation is asked only for an existing record, when the user's preference
                // requests it and the save is not from closing. Example: existing record,
                // preference on, user answers No: the condition below is false and nothing is
                // saved, with no message.
                if (!this._isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && Param != "onClose")
                {
                    result = MessageDispatcher.Show(Language.Translate(37549), Language.Translate(37550), MessageButton.YesNo, MessageImage.Question);
                }

                if (Param == "onClose")
                {
                    result = MessageResult.Yes;
                }

                if (this._isnew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    FunctionResponse response = Validate(param);

                    if (response.Success == true && this._presenter.Save(this._model, this._isnew))
                    {
                        OnResponseSuccess();

                        if (this._isnew)
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(37551));
                        else
                            MessageDispatcher.ViewMessage(Language.Translate(37419), Language.Translate(37552));

                        // Cleared only after a successful save, so from then on the record counts
                        // as existing and later saves ask for confirmation when the preference is
                        // on.
                        this._isnew = false;
                        RaiseRefreshData();
                        base.SetModel(_model);
                        OnEntitySaved(_model);
                    }
                    else
                    {
                        OnResponseUnsuccess(response);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Needs a loaded record; raises changes for ItemUnit, Model and Title so every binding to
        /// the record refreshes.
        /// </summary>
        public void SetFormula(String formula)
        {
            this._model.Formula = formula;
            base.RaisePropertyChanged(nameof(ItemUnit));
            base.RaisePropertyChanged(nameof(Model));
            base.RaisePropertyChanged(nameof(Title));
        }
        /// <summary>
        /// CanCloseRecord decides whether the current record may be replaced; the blank model is
        /// created first so the Id setter's null check passes, and the Id comes from the presenter.
        /// </summary>
        public override void NewEntity(CommandParameter param = null)
        {
            if (this.CanCloseRecord())
            {
                this._model = new ItemUnitBE();
                this.Id = this._presenter.GetNextFreeItemUnitId();
            }
        }
        /// <summary>
        /// Deletion is allowed only while online; after a successful delete the list is refreshed,
        /// the base model cleared and the view closed.
        /// </summary>
        public override void DeleteEntity(CommandParameter param = null)
        {
            try
            {
                if (this.CanDelete())
                {
                    if (this._presenter.Delete(this._model))
                    {
                        RaiseRefreshData();
                        base.SetModel(null);
                        CloseView(null);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Each navigation command is disabled at its end of the list or on an empty list, unless
        /// the record is new. With three units at index 2, next and last return _isnew; a new
        /// record has all four enabled in every case, since each branch then returns true or
        /// _isnew.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                switch (param.Action)
                {
                    case "next":
                        int ncount = GlobalVars.GlobalListItemUnit.Count - 1;
                        if (this._currentIndex >= ncount || ncount < 0)
                            return this._isnew;
                        else
                            return true;
                    case "previous":
                        int pcount = GlobalVars.GlobalListItemUnit.Count - 1;
                        if (this._currentIndex <= 0 || pcount < 0)
                            return this._isnew;
                        else
                            return true;
                    case "first":
                        int fcount = GlobalVars.GlobalListItemUnit.Count - 1;
                        if (this._currentIndex <= 0 || fcount < 0)
                            return this._isnew;
                        else
                            return true;
                    case "last":
                        int lcount = GlobalVars.GlobalListItemUnit.Count - 1;
                        if (this._currentIndex >= lcount || lcount < 0)
                            return this._isnew;
                        else
                            return true;
                    default:
                        return true;
                }
            }
            return true;
        }
        public bool CanDelete()
        {
            String errors = String.Empty;

            if (GlobalVars.IsOffline)
                errors += Language.Translate(38543);

            if (errors != "")
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(36674), errors);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Collects every problem into one message instead of stopping at the first. Short names
        /// are compared ignoring case: a new unit named "KG" clashes with an existing "kg", while
        /// an existing unit is checked only when its short name differs from its stored one, so
        /// renaming "Kg" to "KG" passes. Any exception is logged and returns false without a
        /// message.
        /// </summary>
        public bool CanSave()
        {
            String errors = "";
            try
            {

                if (this._model != null)
                {
                    if (string.IsNullOrEmpty(this._model.Description))
                        errors += Language.Translate(36671);

                    if (string.IsNullOrEmpty(this._model.ShortName))
                        errors += Language.Translate(36672);

                    if (this._isnew && !string.IsNullOrEmpty(this._model.ShortName) && (GlobalVars.GlobalListItemUnit.FirstOrDefault(x => x.ShortName.ToLower() == this._model.ShortName.ToLower()) != null))
                        errors += Language.Translate(36673);

                    else if (!this._isnew && !string.IsNullOrEmpty(this._model.ShortName) && (GlobalVars.GlobalListItemUnit.FirstOrDefault(x => x.Id == this._model.Id).ShortName.ToLower() != this._model.ShortName.ToLower()) && 
                        (GlobalVars.GlobalListItemUnit.FirstOrDefault(x => x.ShortName.ToLower() == this._model.ShortName.ToLower()) != null))
                        errors += Language.Translate(36673);
                }

                // Being offline blocks saving regardless of the record's content.
                if (GlobalVars.IsOffline)
                    errors += Language.Translate(38543);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
            if (errors != "")
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(36674), errors);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A non-null unit is loaded through the Id setter; null marks the view as new with no
        /// record. The base model is updated in both cases.
        /// </summary>
        public void SetItemUnit(ItemUnitBE entity)
        {
            if (entity != null)
                Id = entity.Id;
            else
            {
                this._isnew = true;
                this._model = null;
            }

            base.SetModel(_model);
        }
        /// <summary>
        /// A new dictionary is built on each read: key -1 maps to a translated text, and keys 0 to
        /// 6 map to their own digits.
        /// </summary>
        public Dictionary<Int32, String> DecimalPlacesDictionary { get { return new Dictionary<int, String> { { -1, Language.Translate(36444) }, { 0, "0" }, { 1, "1" }, { 2, "2" }, { 3, "3" }, { 4, "4" }, 
            { 5, "5" }, { 6, "6" } }; } }
    }
}
