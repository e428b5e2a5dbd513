/*
 * Collects a set of items and applies one chosen tax code to all of them, either at once or
 * through a scheduled task. Items come in through the search in AddItem or the constructor and
 * leave through the view-supplied GetSelectedItems delegate, with _currentItemsKeys kept in step
 * with _itemData so each KeyId appears once. ApplyNow and SaveTaskData both ask for confirmation,
 * raise ShowProgressView and run an ItemTempTaxCodesManager on a BackgroundWorker, relaying its
 * progress through UpdateProgressView. Scheduling takes two steps: ShowAppTaskScheduler raises
 * ShowAppTaskSchedulerRequest, and the scheduler later calls SaveTaskData with the task, whose
 * outcome goes out through OnTaskSaved.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ItemTaxChangeViewModel : ViewModelBase, IAppTaskScheduler
    {
        #region variables
        MenuGroups _menu;
        ItemBE _selectedItem;
        List<ItemBE> _itemData;
        string _progressViewTitle;
        XConfigTaxCodeBE _selectedNewTax;
        bool _isTaxIncluded;

        /// <summary>
        /// Holds the KeyId of every item in _itemData so FillItemData can skip duplicates without
        /// scanning the list; every add to or remove from the list does the same on this set.
        /// </summary>
        private HashSet<string> _currentItemsKeys;
        ItemTaxChangePresenter _presenter;
        List<XConfigTaxCodeBE> _taxesList;
        ObservableCollection<RalnoRa.Framework.Column> _itemColumns;

        public event EventHandler ShowAppTaskSchedulerRequest;
        public event EventHandler<EventArgs> ShowProgressView;
        public event EventHandler<EventArgs> CloseProgressView;
        public event EventHandler<ProgressBarEventArgs> UpdateProgressView;
        public delegate IEnumerable<ItemBE> GetSelectedItemsDelegate();
        /// <summary>
        /// Set by the view to return the items currently selected there; RemoveItem does nothing
        /// while it is null.
        /// </summary>
        public GetSelectedItemsDelegate GetSelectedItems;
        #endregion

        #region constructors
        public ItemTaxChangeViewModel() 
        {
            _itemData = new List<ItemBE>();
            _currentItemsKeys = new HashSet<string>();
            TaxCodeProvider tp = new TaxCodeProvider();
            // Only tax codes of the region configured in GlobalVars.GlobalXConfigBE are offered
            // through Taxes.
            _taxesList = new List<XConfigTaxCodeBE>(tp.GetListByRegion(GlobalVars.GlobalXConfigBE.RegionId));
            _itemColumns = RalnoRa.Framework.Extensions.GetColumns(typeof(ItemBE));
            // Only KeyId and Description (both read-only) and Tax1 stay visible; Tax1 keeps
            // whatever Editable value GetColumns gave it, and every other ItemBE column is hidden.
            foreach (RalnoRa.Framework.Column column in _itemColumns)
            {
                switch (column.FieldName)
                {
                    case "KeyId":
                    case "Description":
                        column.Editable = false;
                        column.Visible = true;
                        break;
                    case "Tax1":
                        column.Visible = true;
                        break;
                    default:
                        column.Visible = false;
                        break;
                }
            }
        }
        public ItemTaxChangeViewModel(List<ItemBE> items, int taxGroupId) : this()
        {
            // The default tax is looked up in GlobalVars.GlobalListTaxesCodes, not in the
            // region-filtered Taxes list; an unknown taxGroupId leaves it null, and ApplyNow then
            // stops with a message instead of running.
            _selectedNewTax = GlobalVars.GlobalListTaxesCodes.FirstOrDefault(x => x.Id == taxGroupId);
            FillItemData(items);
        }

        ~ItemTaxChangeViewModel()
        {
            this.ShowAppTaskSchedulerRequest = null;
            this.ShowProgressView = null;
            this.CloseProgressView = null;
            this.UpdateProgressView = null;
        }

        #endregion

        #region properties
        public ItemBE SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; }
        }
        public List<ItemBE> ItemData
        {
            get { return _itemData; }
            set { _itemData = value; }
        }
        public List<XConfigTaxCodeBE> Taxes
        {
            get { return this._taxesList; }
        }
        public XConfigTaxCodeBE SelectedNewTax
        {
            get { return _selectedNewTax; }
            set { _selectedNewTax = value; }
        }
        public bool IsTaxIncluded
        {
            get { return _isTaxIncluded; }
            set { _isTaxIncluded = value; }
        }
        public ObservableCollection<RalnoRa.Framework.Column> ItemColumns 
        {
            get { return _itemColumns; } 
        }
        #endregion

        #region private methods
        /// <summary>
        /// Called once from the Menu getter: a General group holds buttons wired to ApplyNow and
        /// ShowAppTaskScheduler plus the nested Items group, and the Close group is set as its
        /// LastItem rather than added to its Items.
        /// </summary>
        private void CreateMenu()
        {
            this._menu = new MenuGroups();
            this._menu.Caption = Language.Translate(35697);

            MenuGroup applyIncomeGroup = new MenuGroup("General", Language.Translate(36492));
            applyIncomeGroup.Items.Add(this.CreateMenuButton("ApplyNow", Language.Translate(35694), "ApplyNow", "16x16/ok_button.png", "32x32/ok_button.png  ", ApplyNow));
            applyIncomeGroup.Items.Add(this.CreateMenuButton("schedulePrices", Language.Translate(35695), "schedulePrices", "16x16/clock.png", "32x32/clock.png  ", ShowAppTaskScheduler));

            MenuGroup itemGroup = new MenuGroup("Items", Language.Translate(36490));
            itemGroup.Items.Add(this.CreateMenuButton("AddItem", Language.Translate(38382), "AddItem", "16x16/item-add.png", "32x32/item-add.png", AddItem));
            itemGroup.Items.Add(this.CreateMenuButton("RemoveItem", Language.Translate(38383), "RemoveItem", "16x16/item-delete.png", "32x32/item-delete.png", RemoveItem));

            MenuGroup close = new MenuGroup("Close", Language.Translate(31071));
            close.Items.Add(this.CreateMenuButton("close", "", "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));

            applyIncomeGroup.LastItem = close;
            applyIncomeGroup.Items.Add(itemGroup);
            
            this._menu.Items.Add(applyIncomeGroup);
        }
        public void AddItem(CommandParameter param)
        {
            // An empty search string is passed, and whatever IList the search returns, including
            // null, goes straight to FillItemData.
            IList items = Search.FindMultiple<ItemBE>(new ItemPresenter(), string.Empty);
            this.FillItemData(items);
        }
        /// <summary>
        /// Appends each item whose KeyId is not yet present, so adding A, B, A while A is already
        /// listed adds only B. A null list changes nothing and raises no notification; each element
        /// is cast to ItemBE, so an element of any other type throws InvalidCastException.
        /// </summary>
        private void FillItemData(IList items)
        {
            if (items != null)
            { 
                for (int i = 0; i < items.Count; i++) 
                {
                    ItemBE item = (ItemBE)items[i];
                    if (!_currentItemsKeys.Contains(item.KeyId))
                    {
                        this._itemData.Add(item);
                        this._currentItemsKeys.Add(item.KeyId);
                    }
                }
                    
                // Raised once after the loop, even when every item was a duplicate, and for the
                // same list instance.
                base.RaisePropertyChanged(nameof(ItemData));
            }
        }
        /// <summary>
        /// Instantiates the view model type in Parameter1 only to read AllowMultipleInstances and
        /// ViewId; when a single-instance view already exists, that fresh instance is discarded and
        /// the existing view is shown.
        /// </summary>
        public void ShowView(CommandParameter param)
        {
            ViewFactory factory = ViewFactoryService.GetService(param.Parameter1);
            if (factory != null)
            {
                ViewModelBase viewModel = (ViewModelBase)Activator.CreateInstance(param.Parameter1);

                if (viewModel.AllowMultipleInstances || factory.ViewManager.ViewExists(viewModel.ViewId) == false)
                {
                    factory.CreateOrAppendView(viewModel).Show();
                }
                else
                {
                    factory.ViewManager.ShowView(viewModel.ViewId, null);
                }
            }
        }
        /// <summary>
        /// Needs at least one item and a selected tax, each gap reported with its own stop message;
        /// the update only runs on the worker after the user answers Yes.
        /// </summary>
        private void ApplyNow(CommandParameter param)
        {
            if (this._itemData.Count > 0)
            {
                if (this._selectedNewTax != null)
                {
                    // The prompt is formatted with the tax Id and Description, and No is passed as
                    // the default result.
                    if (MessageDispatcher.Show(String.Format(Language.Translate(38384), this._selectedNewTax.Id, this._selectedNewTax.Description), "", MessageButton.YesNo,
                        MessageImage.Question, MessageResult.No) == MessageResult.Yes)
                    {
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.DoWork += new DoWorkEventHandler(bw_applyNow_DoWork);
                        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_applyNow_RunWorkerCompleted);

                        this._progressViewTitle = Language.Translate(38385);
                        // The progress view is opened before RunWorkerAsync, so it is already up
                        // when the worker starts reporting progress.
                        if (this.ShowProgressView != null)
                            this.ShowProgressView(this, EventArgs.Empty);

                        bw.RunWorkerAsync();
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(35764), Language.Translate(38386));
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(35764), Language.Translate(38387));
            }
        }
        /// <summary>
        /// Each selected item leaves both the list and the key set, so the same item can be added
        /// again later.
        /// </summary>
        public void RemoveItem(CommandParameter param)
        {
            if(GetSelectedItems != null)
            {
                IEnumerable<ItemBE> items = GetSelectedItems();
                for(int i = 0; i < items.Count(); i++)
                {
                    ItemBE item = items.ElementAt(i);
                    this._itemData.Remove(item);
                    this._currentItemsKeys.Remove(item.KeyId);
                }

                base.RaisePropertyChanged(nameof(ItemData));
            }
        }
        private void CloseView(CommandParameter param)
        {
            base.RaiseViewClosureRequest(false);
        }
        /// <summary>
        /// Applies the same item and tax checks as ApplyNow but only asks the view to open the
        /// scheduler; the work itself starts later in SaveTaskData.
        /// </summary>
        private void ShowAppTaskScheduler(CommandParameter param)
        {
            if (this._itemData.Count > 0)
            {
                if (this._selectedNewTax != null)
                {
                    if (this.ShowAppTaskSchedulerRequest != null)
                        this.ShowAppTaskSchedulerRequest(this, EventArgs.Empty);
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(35764), Language.Translate(38386));
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(35764), Language.Translate(38387));
            }
        }
        private void ShowPanelsConfiguration(CommandParameter parameter)
        {
            if (parameter != null && parameter.ExtraData != null)
            {
                MainWindowViewModel.ShowPanelConfiguration(this, parameter.ExtraData);
            }
        }
        /// <summary>
        /// Runs on the worker thread. The manager receives the same _itemData instance the view
        /// model edits, plus the current tax and tax-included flag, and its progress events are
        /// forwarded through the two manager_ handlers.
        /// </summary>
        private void bw_applyNow_DoWork(object sender, DoWorkEventArgs e)
        {
            ItemTempTaxCodesManager taxesItemManager = new ItemTempTaxCodesManager();
            taxesItemManager.MaxProgress += manager_MaxProgress;
            taxesItemManager.CurrentProgress += manager_CurrentProgress;

            taxesItemManager.UpdateItemsTaxCodes(_itemData, _selectedNewTax, _isTaxIncluded);
        }
        /// <summary>
        /// An exception thrown inside DoWork arrives here as e.Error instead of propagating. On
        /// failure the items stay listed; on success the list and the key set are emptied together
        /// so they stay in step.
        /// </summary>
        private void bw_applyNow_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.CloseProgressView != null)
                this.CloseProgressView(this, EventArgs.Empty);

            if (e.Error != null)
            {
                Log.Write(e.Error);
                MessageDispatcher.Show(Language.Translate(38388) + e.Error.Message);
            }
            else
            {
                MessageDispatcher.ViewMessage("", Language.Translate(38389));
                _itemData.Clear();
                _currentItemsKeys.Clear();
                base.RaisePropertyChanged("ItemData");
            }
        }
       
        /// <summary>
        /// Sets the progress total from the manager's count, narrowed to int by the cast.
        /// </summary>
        private void manager_MaxProgress(object sender, ItemTempTaxCodesManager.SetMaxProgressArgs e)
        {
            if (this.UpdateProgressView != null)
                this.UpdateProgressView(this, new ProgressBarEventArgs() { MainTotal = (int)e.Count });
        }
        /// <summary>
        /// Reports only the current position; MainTotal is left at its default in this event args
        /// object.
        /// </summary>
        private void manager_CurrentProgress(object sender, ItemTempTaxCodesManager.IncrementProgressArgs e)
        {
            if (this.UpdateProgressView != null)
                this.UpdateProgressView(this, new ProgressBarEventArgs() { MainProgress = (int)e.Progress });
        }
        #endregion

        #region ViewModelBase implementation
        public override string Title { get { return Language.Translate(42184); } }
        public override Type ModelType { get { return typeof(ItemTempTaxCode); } }
        public override MenuGroups Menu
        {
            get 
            {
                if(this._menu == null)
                    CreateMenu();

                return this._menu; 
            }
        }
        public override object BaseModel { get { return null; } }
        public override PresenterBase BasePresenter { get { return this._presenter; } }
        /// <summary>
        /// Every command is enabled; the item and tax checks live inside ApplyNow and
        /// ShowAppTaskScheduler instead.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
        #endregion

        #region IAppTaskScheduler

        public event SaveEventHandler OnTaskSaved;

        public Type TaskType
        {
            get { return typeof(UpdateItemsTaxesTask); }
        }
        /// <summary>
        /// Called by the scheduler with the task to store. It reads _selectedNewTax.Id directly, so
        /// a tax must be selected, which ShowAppTaskScheduler checks before raising its request;
        /// the task reaches the worker through RunWorkerAsync.
        /// </summary>
        public void SaveTaskData(BaseAppTask appTask)
        {
            if (MessageDispatcher.Show(String.Format(Language.Translate(42185), this._selectedNewTax.Id, this._selectedNewTax.Description), "", MessageButton.YesNo,
                        MessageImage.Question, MessageResult.No) == MessageResult.Yes)
            {
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(bw_schedule_DoWork);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_schedule_RunWorkerCompleted);

                this._progressViewTitle = Language.Translate(42186);
                if (this.ShowProgressView != null)
                    this.ShowProgressView(this, EventArgs.Empty);

                bw.RunWorkerAsync(appTask);
            }
        }
        private void bw_schedule_DoWork(object sender, DoWorkEventArgs e)
        {
            ItemTempTaxCodesManager taxesItemManager = new ItemTempTaxCodesManager();
            taxesItemManager.MaxProgress += manager_MaxProgress;
            taxesItemManager.CurrentProgress += manager_CurrentProgress;

            // e.Argument is the appTask passed to RunWorkerAsync; a task of any other BaseAppTask
            // type fails this cast, which surfaces as e.Error and is reported as an unsaved task.
            UpdateItemsTaxesTask task = (UpdateItemsTaxesTask)e.Argument;
            taxesItemManager.ScheduleUpdateItemsTaxCodes(task, _itemData, _selectedNewTax, _isTaxIncluded);
        }
        /// <summary>
        /// Unlike the apply-now path, the item list is kept after success. OnTaskSaved tells the
        /// scheduler whether the task was stored: false after an error, true otherwise.
        /// </summary>
        private void bw_schedule_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.CloseProgressView != null)
                this.CloseProgressView(this, EventArgs.Empty);

            if (e.Error != null)
            {
                Log.Write(e.Error);
                MessageDispatcher.Show(Language.Translate(42187) + " " + e.Error.Message);
                if (this.OnTaskSaved != null)
                    OnTaskSaved(false);
            }
            else
            {
                MessageDispatcher.ViewMessage("", Language.Translate(42188));
                if (this.OnTaskSaved != null)
                    OnTaskSaved(true);
            }

        }
        #endregion
    }
}
