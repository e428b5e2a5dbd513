/*
 * Loads scheduled price-update tasks through ItemPricesSchedulingPresenter and shows, for the
 * chosen task, its pending item prices as grid rows whose five price columns hold text in either
 * the net or the retail form. The constructor builds the column sets, loads the tasks and selects
 * the first one. Selecting a task through the SelectedTaskPres setter reloads the price rows. Each
 * row's ValueSelected event keeps the tri-state "all selected" values in step, and two flags mute
 * that sync while the check-all setters write every row. Menu commands apply, delete or print
 * labels for the checked rows, or delete the current task, and then reload the data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ItemPricesSchedulingViewModel : ViewModelBase
    {
        /// <summary>
        /// Built lazily by the Menu getter through CreateMenu, so it stays null until the menu is
        /// first read.
        /// </summary>
        private MenuGroups _menu;
        /// <summary>
        /// 1 makes SetPresPrices show net prices. Any other value shows retail prices.
        /// </summary>
        private int _selectedPriceTaxOption;
        /// <summary>
        /// Tri-state check-all for the price rows: true when all rows are checked, false when none
        /// are, null when only some are.
        /// </summary>
        private bool? _allItemPricesSelected;
        private bool? _allUpdatePricesSelected;
        /// <summary>
        /// True only while the AllItemPricesSelected setter runs, so per-row change handlers skip
        /// recounting during the bulk write.
        /// </summary>
        private bool _allItemPricesSelectedFlag;
        private bool _allUpdatePricesSelectedFlag;
        private ItemTempPrices _selectedItemTempPrices;
        private ItemPricesSchedulingPresenter _presenter;
        private UpdatePriceTaskPresentation _selectedTaskPres;
        /// <summary>
        /// Maps each tax option value to its translated label. Key 1 is net and key 2 is retail,
        /// matching SetPresPrices.
        /// </summary>
        private Dictionary<int, string> _pricesTaxOptionLabel;
        private ObservableCollection<Column> _updatePricesTaskColumns;
        private ItemTempPricesPresentation _selectedItemTempPricesPres;
        private ObservableCollection<Column> _itemTempPricesPresColumns;
        private ObservableCollection<ItemTempPricesPresentation> _itemTempPricesPresData;
        private List<UpdatePriceTaskPresentation> _itemPricesScheduleDataPres;
        private ItemBE _selectedItem;

        /// <summary>
        /// Raised after the task list is reloaded or all tasks are checked or unchecked at once.
        /// </summary>
        public event EventHandler ScheduledDataChanged;
        /// <summary>
        /// Raised after the price rows are rebuilt, reformatted, or all checked or unchecked at
        /// once.
        /// </summary>
        public event EventHandler ItemTempPricesDataChanged;

        public ItemPricesSchedulingViewModel() :
            base()
        {
            // The option must be set to 1 before LoadScheduleData, because selecting the first
            // task builds rows that read _selectedPriceTaxOption. The columns are prepared before
            // that, for the same reason.
            _presenter = new ItemPricesSchedulingPresenter();
            _pricesTaxOptionLabel = new Dictionary<int, string>() { { 1, Language.Translate(32252) }, { 2, Language.Translate(32251) } };
            _selectedPriceTaxOption = 1;
            SetItemTempPriceColumns();
            SetUpdatePricesTaskColumns();

            // Selects the first task, or null, through the SelectedTaskPres setter, which calls
            // LoadItemTempPriceFromTask. After this call _itemTempPricesPresData is never null,
            // even when there are no tasks.
            LoadScheduleData();

            // The check-all fields are written directly, so no rows are touched and no events are
            // raised.
            _allItemPricesSelected = false;
            _allUpdatePricesSelected = false;
        }

        ~ItemPricesSchedulingViewModel()
        {
            // Clears both event fields when the object is finalized.
            ScheduledDataChanged = null;
            ItemTempPricesDataChanged = null;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the Selected Price Tax Option
        /// </summary>
        public int SelectedPriceTaxOption
        {
            get { return _selectedPriceTaxOption; }
            set
            {
                _selectedPriceTaxOption = value;
                RaisePropertyChanged("SelectedPriceTaxOption");
                // Reformats every existing row for the new option before subscribers are told the
                // row data changed.
                UpdatePresPrices();
                if (ItemTempPricesDataChanged != null)
                {
                    ItemTempPricesDataChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets All ItemPrices Selected status
        /// </summary>
        public bool? AllItemPricesSelected
        {
            get { return _allItemPricesSelected; }
            set
            {
                _allItemPricesSelectedFlag = true;
                _allItemPricesSelected = value;
                // A null value, the indeterminate state, leaves the row checks untouched but still
                // raises the change event below.
                if (_allItemPricesSelected.HasValue)
                {
                    foreach (ItemTempPricesPresentation iTemPrices in _itemTempPricesPresData)
                    {
                        // The flag set above makes ItemTempPricesPresentation_IsSelectedChanged
                        // return early for any ValueSelected raised here. Without it, every row
                        // would recount and overwrite the value being assigned.
                        iTemPrices.IsSelected = _allItemPricesSelected.Value;
                    }
                }

                if (ItemTempPricesDataChanged != null)
                {
                    ItemTempPricesDataChanged.Invoke(this, EventArgs.Empty);
                }

                RaisePropertyChanged("AllItemPricesSelected");
                // Cleared only after the notification, so handlers reacting to it also see the
                // bulk write as still in progress.
                _allItemPricesSelectedFlag = false;
            }
        }

        /// <summary>
        /// Gets or sets All UpdatePrices Selected status
        /// </summary>
        public bool? AllUpdatePricesSelected
        {
            get { return _allUpdatePricesSelected; }
            set
            {
                _allUpdatePricesSelectedFlag = true;
                _allUpdatePricesSelected = value;
                // Works the same way as AllItemPricesSelected, but over the task rows and with
                // _allUpdatePricesSelectedFlag.
                if (_allUpdatePricesSelected.HasValue)
                {
                    foreach (UpdatePriceTaskPresentation iTemPrices in _itemPricesScheduleDataPres)
                    {
                        iTemPrices.IsSelected = _allUpdatePricesSelected.Value;
                    }
                }
                if (ScheduledDataChanged != null)
                {
                    ScheduledDataChanged.Invoke(this, EventArgs.Empty);
                }

                RaisePropertyChanged("AllUpdatePricesSelected");
                _allUpdatePricesSelectedFlag = false;
            }
        }

        /// <summary>
        /// Gets or sets the selected Item
        /// </summary>
        public ItemBE SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Gets or sets the selected ItemTempPrices
        /// </summary>
        public ItemTempPrices SelectedItemTempPrices
        {
            get { return _selectedItemTempPrices; }
            set
            {
                _selectedItemTempPrices = value;
                RaisePropertyChanged("SelectedItemTempPrices");
            }
        }

        /// <summary>
        /// Gets or sets the selected UpdatePricesTask
        /// </summary>
        public UpdatePriceTaskPresentation SelectedTaskPres
        {
            get { return _selectedTaskPres; }
            set
            {
                _selectedTaskPres = value;
                RaisePropertyChanged("SelectedTaskPres");
                // The new task's rows replace the old collection. The check-all is reset through
                // its field rather than the property, because the property would loop over the
                // fresh rows and raise ItemTempPricesDataChanged a second time.
                LoadItemTempPriceFromTask();
                _allItemPricesSelected = false;
                RaisePropertyChanged("AllItemPricesSelected");
            }
        }

        /// <summary>
        /// Gets the prices tax option label
        /// </summary>
        public Dictionary<int, string> PricesTaxOptionLabel
        {
            get { return _pricesTaxOptionLabel; }
        }

        /// <summary>
        /// Gets the selected UpdatePriceTask columns
        /// </summary>
        public ObservableCollection<Column> UpdatePriceTaskColumns
        {
            get { return _updatePricesTaskColumns; }
        }

        /// <summary>
        /// Gets or sets the selected ItemTempPricesPresentation
        /// </summary>
        public ItemTempPricesPresentation SelectedItemTempPricesPres
        {
            get { return _selectedItemTempPricesPres; }
            set
            {
                _selectedItemTempPricesPres = value;
                RaisePropertyChanged("SelectedItemTempPricesPres");
                // SelectedItem changes only when the row's ItemKeyId is found in
                // GlobalVars.GlobalDictionaryItems. A null row or an unknown key leaves the
                // previous item selected.
                if(_selectedItemTempPricesPres != null && GlobalVars.GlobalDictionaryItems.ContainsKey(_selectedItemTempPricesPres.ItemKeyId))
                {
                    SelectedItem = GlobalVars.GlobalDictionaryItems[_selectedItemTempPricesPres.ItemKeyId];
                }                    
            }
        }

        /// <summary>
        /// Gets the itemTempPricesPresentation Columns
        /// </summary>
        public ObservableCollection<Column> ItemTempPricesPresColumns
        {
            get { return _itemTempPricesPresColumns; }
        }

        /// <summary>
        /// Gets or sets the ItemTempPricesPresentation data
        /// </summary>
        public ObservableCollection<ItemTempPricesPresentation> ItemTempPricesPresData
        {
            get { return _itemTempPricesPresData; }
            set
            {
                _itemTempPricesPresData = value;
                RaisePropertyChanged("ItemTempPricesPresData");
            }
        }

        /// <summary>
        /// Gets or sets the Schedule data
        /// </summary>
        public List<UpdatePriceTaskPresentation> ItemPricesScheduleDataPres
        {
            get { return _itemPricesScheduleDataPres; }
            set
            {
                _itemPricesScheduleDataPres = value;
                RaisePropertyChanged("ItemPricesScheduleDataPres");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Recalculates the temp prices presentation according to the price option selected
        /// </summary>
        private void UpdatePresPrices()
        {
            // The null guard covers a call made before the first load has built the collection.
            if (_itemTempPricesPresData != null)
            {
                foreach (ItemTempPricesPresentation itemPricePres in _itemTempPricesPresData)
                {
                    // The rows' ItemTempPrices are reused, so only the formatted price strings
                    // change and the rows themselves stay the same objects.
                    SetPresPrices(itemPricePres.ItemTempPrices, itemPricePres, _selectedPriceTaxOption);
                }
            }
        }

        /// <summary>
        /// Loads the schedule data
        /// </summary>
        private void LoadScheduleData()
        {
            // The presenter's list is wrapped row by row. Each wrapper is subscribed to
            // UpdatePricesTaskPresentation_IsSelectedChanged.
            List<UpdatePricesTask> pricesTasks = _presenter.GetUpdatePriceTasks();
            _itemPricesScheduleDataPres = ConvertTasksToPresentation(pricesTasks);

            // The field is assigned directly, so the notification is raised here by hand.
            RaisePropertyChanged("ItemPricesScheduleDataPres");
            if (ScheduledDataChanged != null)
            {
                ScheduledDataChanged.Invoke(this, EventArgs.Empty);
            }

            // Assigning through the property, even null, always triggers a reload of the price
            // rows. With an empty list the price grid is left with an empty collection.
            if (_itemPricesScheduleDataPres.Count > 0)
            {
                SelectedTaskPres = _itemPricesScheduleDataPres.ElementAt(0);
            }
            else
            {
                SelectedTaskPres = null;
            }
        }

        /// <summary>
        /// Sets the itemtempprices column properties
        /// </summary>
        private void SetItemTempPriceColumns()
        {
            // Builds the columns from the presentation type. The loop then leaves only the
            // IsSelected checkbox column editable and makes every other column read-only.
            _itemTempPricesPresColumns = RalnoRa.Framework.Extensions.GetColumns(typeof(ItemTempPricesPresentation));

            foreach (Column item in _itemTempPricesPresColumns)
            {
                if (item.FieldName == "IsSelected")
                {
                    item.Editable = true;
                    item.ReadOnly = false;
                }
                else
                {
                    item.Editable = false;
                    item.ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Loads the item temp prices from task
        /// </summary>
        private void LoadItemTempPriceFromTask()
        {
            // Starts empty, so a null task still yields an empty, non-null row collection.
            List<ItemTempPrices> itemTempPricesData = new List<ItemTempPrices>();
            if (_selectedTaskPres != null)
            {
                // The presenter looks up the task's prices by its TaskGuid in string form.
                itemTempPricesData = _presenter.GetItemTempPricesFromTask(_selectedTaskPres.UpdatePricesTask.TaskGuid.ToString());
            }

            // A new collection replaces the old one instead of clearing it, so views bound to the
            // old instance need the notification below to rebind.
            _itemTempPricesPresData = new ObservableCollection<ItemTempPricesPresentation>(ConvertToPresentation(itemTempPricesData));
            RaisePropertyChanged("ItemTempPricesPresData");
            if (ItemTempPricesDataChanged != null)
            {
                ItemTempPricesDataChanged.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets the updatepricestask column properties
        /// </summary>
        private void SetUpdatePricesTaskColumns()
        {
            // Same rule as SetItemTempPriceColumns: only the IsSelected column of the task grid
            // can be edited.
            _updatePricesTaskColumns = RalnoRa.Framework.Extensions.GetColumns(typeof(UpdatePriceTaskPresentation));

            foreach (Column item in _updatePricesTaskColumns)
            {
                if (item.FieldName == "IsSelected")
                {
                    item.Editable = true;
                    item.ReadOnly = false;
                }
                else
                {
                    item.Editable = false;
                    item.ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Builds a custom numeric format with grouping separators and as many fixed decimals as
        /// GlobalCurrency.DecimalItemPlaces. With 2 places, the format ends in "0.00" and 1234.5
        /// formats as 1,234.50 under a culture that uses a comma for grouping and a dot for
        /// decimals.
        /// </summary>
        private string GetStringPrice(decimal price)
        {
            string format = string.Format("#,###,###,###,##0.{0}", new string('0', RalnoRa.Utils.GlobalVars.GlobalCurrency.DecimalItemPlaces));
            return price.ToString(format);
        }

        /// <summary>
        /// Applies the Selected Prices
        /// </summary>
        /// <param name="parameter"></param>
        public void ApplyPrices(RalnoRa.Framework.CommandParameter parameter)
        {
            if (_selectedTaskPres != null)
            {
                // Only checked rows are applied. This is a deferred query, so Count() and the
                // foreach below each run it against the current collection.
                IEnumerable<ItemTempPrices> pricesToApply = _itemTempPricesPresData.Where(x => x.IsSelected).Select(x => x.ItemTempPrices);

                if (pricesToApply.Count() > 0)
                {
                    // Nothing is written unless the user answers Yes, and No is the default
                    // button.
                    if (MessageDispatcher.Show(Language.Translate(35768), Language.Translate(36496), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes)
                    {
                        bool updateSuccess = true;
                        List<string> errorItems = new List<string>();
                        // Each price is updated on its own call. A failure does not stop the loop,
                        // so the other items are still attempted and each failing ItemKeyId is
                        // recorded.
                        foreach (ItemTempPrices itemTemp in pricesToApply)
                        {
                            if (!_presenter.UpdateItemPrice(itemTemp))
                            {
                                errorItems.Add(itemTemp.ItemKeyId);
                                updateSuccess = false;
                            }
                        }

                        if (updateSuccess)
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(35762), Language.Translate(35763));
                            // The rows are reloaded only when every update succeeded. After a
                            // partial failure the grid keeps its current rows and checks.
                            LoadItemTempPriceFromTask();
                        }
                        else
                        {
                            string items = string.Empty;
                            foreach (string item in errorItems)
                            {
                                // Each failed key is written on its own line with a leading space.
                                // For example, keys A1 and B2 give " A1\n B2\n", which is appended
                                // to the translated message.
                                items = items + " " + item + "\n";
                            }
                            MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(35764), Language.Translate(35765) + items);
                        }
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(35764), Language.Translate(35766));
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(35764), Language.Translate(35767));
            }
        }

        /// <summary>
        /// Deletes the Selected Prices
        /// </summary>
        /// <param name="parameter"></param>
        public void DeleteSelectedPrices(RalnoRa.Framework.CommandParameter parameter)
        {
            if (_selectedTaskPres != null)
            {
                // Checked rows are removed in one presenter call. On failure none of the follow-up
                // steps run.
                IEnumerable<ItemTempPrices> pricesToDelete = _itemTempPricesPresData.Where(x => x.IsSelected).Select(x => x.ItemTempPrices);

                if (pricesToDelete.Count() > 0)
                {
                    if (MessageDispatcher.Show(Language.Translate(35768), Language.Translate(35764), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes)
                    {
                        if (_presenter.DeleteItemPriceList(pricesToDelete.ToList()))
                        {
                            MessageDispatcher.ViewMessage(Language.Translate(35762), Language.Translate(35769));
                            // The rows are reloaded first, so the count below shows what is left
                            // in the task after the deletion.
                            LoadItemTempPriceFromTask();
                            // Once a task has no prices left, the user is offered the option to
                            // remove the task itself.
                            if (_itemTempPricesPresData.Count == 0)
                            {
                                if (MessageDispatcher.Show(Language.Translate(35770), Language.Translate(35764), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes)
                                {
                                    // The task is read from _selectedTaskPres, which still refers
                                    // to the same task because reloading the rows does not change
                                    // the selection.
                                    if (_presenter.DeleteTaskOnly(_selectedTaskPres.UpdatePricesTask))
                                    {
                                        // Reloading the schedule selects the first remaining task,
                                        // or null, which in turn reloads the price grid.
                                        LoadScheduleData();
                                        MessageDispatcher.ViewMessage(Language.Translate(35771), Language.Translate(35772));
                                    }
                                    else
                                    {
                                        MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(35764), Language.Translate(35773));
                                    }
                                }
                            }
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(35764), Language.Translate(35774));
                        }
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(35764), Language.Translate(35775));
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(35764), Language.Translate(35776));
            }
        }

        private void ShowPanelsConfiguration(RalnoRa.Framework.CommandParameter parameter)
        {
            // Runs only when ExtraData is set. The menu button passes ViewId there.
            if (parameter != null && parameter.ExtraData != null)
            {
                MainWindowViewModel.ShowPanelConfiguration(this, parameter.ExtraData);
            }
        }

        /// <summary>
        /// Deletes the Selected Schedulings
        /// </summary>
        /// <param name="parameter"></param>
        public void DeleteSelectedSchedulings(RalnoRa.Framework.CommandParameter parameter)
        {
            // Works on the single task in SelectedTaskPres, which must have an UpdatePricesTask.
            // The IsSelected checks on the task rows are not read here.
            if (_selectedTaskPres != null && _selectedTaskPres.UpdatePricesTask != null)
            {
                if (MessageDispatcher.Show(Language.Translate(35777), Language.Translate(35764), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes)
                {
                    // Removes the task together with its pending prices. On success, the reload
                    // selects another task and no confirmation message is shown.
                    if (_presenter.DeleteTaskAndTempPrices(_selectedTaskPres.UpdatePricesTask))
                    {
                        LoadScheduleData();
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(35764), Language.Translate(35779));
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(35764), Language.Translate(35783));
            }
        }

        /// <summary>
        /// When the status of the selected Itemtempprices changes
        /// the "SelectPricesCheck" should be changed in order to show if all values are selected or not
        /// </summary>
        private void ItemTempPricesPresentation_IsSelectedChanged(object sender, EventArgs e)
        {
            // Skipped while the AllItemPricesSelected setter is writing every row. Otherwise it
            // recounts: with 3 rows, 0 checked gives false, 3 gives true, and 2 gives null.
            if (_allItemPricesSelectedFlag == false)
            {
                int sel = _itemTempPricesPresData.Count(x => x.IsSelected == true);
                if (sel == 0)
                {
                    _allItemPricesSelected = false;
                }
                else if (sel == _itemTempPricesPresData.Count)
                {
                    _allItemPricesSelected = true;
                }
                else
                {
                    _allItemPricesSelected = null;
                }
                // The field is written directly and then announced, so the check-all never writes
                // back to the rows from here.
                RaisePropertyChanged("AllItemPricesSelected");
            }
        }

        /// <summary>
        /// When the status of the selected UpdatePricesTaskPrescentation changes
        /// the "SelectPricesCheck" should be changed in order to show if all values are selected or not
        /// </summary>
        private void UpdatePricesTaskPresentation_IsSelectedChanged(object sender, EventArgs e)
        {
            // Mirrors the price-row handler for the task rows. For example, 1 of 4 tasks checked
            // sets _allUpdatePricesSelected to null.
            if (_allUpdatePricesSelectedFlag == false)
            {
                int sel = _itemPricesScheduleDataPres.Count(x => x.IsSelected == true);
                if (sel == 0)
                {
                    _allUpdatePricesSelected = false;
                }
                else if (sel == _itemPricesScheduleDataPres.Count)
                {
                    _allUpdatePricesSelected = true;
                }
                else
                {
                    _allUpdatePricesSelected = null;
                }
                RaisePropertyChanged("AllUpdatePricesSelected");
            }
        }

        /// <summary>
        /// Converts a List<ItemTempPrices> to ItemTempPricesPresentation
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private List<ItemTempPricesPresentation> ConvertToPresentation(List<ItemTempPrices> data)
        {
            List<ItemTempPricesPresentation> newData = new List<ItemTempPricesPresentation>();
            // Each row keeps a reference to its source ItemTempPrices, records the current tax
            // option, subscribes to the selection handler and gets its price text filled in.
            foreach (ItemTempPrices itemTemPrices in data)
            {
                ItemTempPricesPresentation pres = new ItemTempPricesPresentation();
                pres.ItemTempPrices = itemTemPrices;
                pres.PriceTaxOption = _selectedPriceTaxOption;
                pres.ValueSelected += ItemTempPricesPresentation_IsSelectedChanged;
                SetPresPrices(itemTemPrices, pres, _selectedPriceTaxOption);
                newData.Add(pres);
            }

            return newData;
        }

        /// <summary>
        /// Fills each of the five price slots with text. A slot whose Ignore flag is set gets the
        /// translated placeholder in "test". Otherwise option 1 takes NetPriceN and any other value
        /// takes RetailPriceN. For example, option 2 with IgnorePrice3 set gives retail text in
        /// slots 1, 2, 4 and 5 and the placeholder in slot 3.
        /// </summary>
        private void SetPresPrices(ItemTempPrices tempPrices, ItemTempPricesPresentation pres, int priceTaxOption)
        {
            string test = Language.Translate(35784);

            if (tempPrices.IgnorePrice1)
            {
                pres.Price1 = test;
            }
            else 
                if (priceTaxOption == 1)
                {
                    pres.Price1 = GetStringPrice(tempPrices.NetPrice1);
                }
                else
                {
                    pres.Price1 = GetStringPrice(tempPrices.RetailPrice1);
                }

            if (tempPrices.IgnorePrice2)
            {
                pres.Price2 = test;
            }
            else 
                if (priceTaxOption == 1)
                {
                    pres.Price2 = GetStringPrice(tempPrices.NetPrice2);
                }
                else
                {
                    pres.Price2 = GetStringPrice(tempPrices.RetailPrice2);
                }

            if (tempPrices.IgnorePrice3)
            {
                pres.Price3 = test;
            }
            else 
                if (priceTaxOption == 1)
                {
                    pres.Price3 = GetStringPrice(tempPrices.NetPrice3);
                }
                else
                {
                    pres.Price3 = GetStringPrice(tempPrices.RetailPrice3);
                }

            if (tempPrices.IgnorePrice4)
            {
                pres.Price4 = test;
            }
            else 
                if (priceTaxOption == 1)
                {
                    pres.Price4 = GetStringPrice(tempPrices.NetPrice4);
                }
                else
                {
                    pres.Price4 = GetStringPrice(tempPrices.RetailPrice4);
                }

            if (tempPrices.IgnorePrice5)
            {
                pres.Price5 = test;
            }
            else 
                if (priceTaxOption == 1)
                {
                    pres.Price5 = GetStringPrice(tempPrices.NetPrice5);
                }
                else
                {
                    pres.Price5 = GetStringPrice(tempPrices.RetailPrice5);
                }
        }

        /// <summary>
        /// Converts a List<UpdatePricesTask> to UpdatePriceTaskPresentation
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private List<UpdatePriceTaskPresentation> ConvertTasksToPresentation(List<UpdatePricesTask> data)
        {
            List<UpdatePriceTaskPresentation> newData = new List<UpdatePriceTaskPresentation>();
            // Task rows are wrapped one for one. The only logic added is the subscription that
            // keeps AllUpdatePricesSelected in sync.
            foreach (UpdatePricesTask itemTemPrices in data)
            {
                UpdatePriceTaskPresentation pres = new UpdatePriceTaskPresentation();
                pres.UpdatePricesTask = itemTemPrices;
                pres.ValueSelected += UpdatePricesTaskPresentation_IsSelectedChanged;
                newData.Add(pres);
            }

            return newData;
        }

        private void ShowView(RalnoRa.Framework.CommandParameter param)
        {
            var viewHelper = new ViewHelper();

            // Only the label-printing view gets extra preparation. Any other view type goes
            // straight to ViewHelper.ShowView with the parameter unchanged.
            if (param.Parameter1 == typeof(PrintLabelsViewModel))
            {
                List<ItemTempPrices> pricesList = new List<ItemTempPrices>(_itemTempPricesPresData.Where(x => x.IsSelected).Select(x => x.ItemTempPrices));
                if (pricesList.Count == 0)
                {
                    // With no checked rows, a message is shown and the method returns without
                    // opening the view.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(63), Language.Translate(40404));
                    return;
                }
                List<ItemBE> itemsList = new List<ItemBE>();
                ItemPresenter presItem = new ItemPresenter();
                for (int i = 0; i < pricesList.Count(); i++)
                {
                    ItemTempPrices iPrices = pricesList[i];
                    // Items the presenter cannot find are skipped, so the list passed on can be
                    // shorter than the number of checked rows.
                    ItemBE item = presItem.GetItem(iPrices.ItemKeyId);
                    if(item != null)
                    {                        
                        // Only the slots that are not ignored are overwritten with the scheduled
                        // net and retail prices. For example, with IgnorePrice2 set, slot 2 keeps
                        // the price that GetItem returned.
                        if (!iPrices.IgnorePrice1)
                        {
                            item.NetPrice1 = iPrices.NetPrice1;
                            item.RetailPrice1 = iPrices.RetailPrice1;
                        }
                        if (!iPrices.IgnorePrice2)
                        {
                            item.NetPrice2 = iPrices.NetPrice2;
                            item.RetailPrice2 = iPrices.RetailPrice2;
                        }
                        if (!iPrices.IgnorePrice3)
                        {
                            item.NetPrice3 = iPrices.NetPrice3;
                            item.RetailPrice3 = iPrices.RetailPrice3;
                        }
                        if (!iPrices.IgnorePrice4)
                        {
                            item.NetPrice4 = iPrices.NetPrice4;
                            item.RetailPrice4 = iPrices.RetailPrice4;
                        }
                        if (!iPrices.IgnorePrice5)
                        {
                            item.RetailPrice5 = iPrices.RetailPrice5;
                            item.NetPrice5 = iPrices.NetPrice5;
                        }
                        itemsList.Add(item);
                    }
                }

                // The prepared items reach the label view through ExtraData.
                param.ExtraData = itemsList;
            }

            viewHelper.ShowView(param);
        }

        private void CreateMenu()
        {
            // Called at most once, from the Menu getter, while _menu is still null.
            _menu = new MenuGroups();
            _menu.Caption = Language.Translate(35696);

            MenuGroup menu = new MenuGroup("General", Language.Translate(31066));
            // The delete button invokes DeleteSelectedSchedulings, which acts on the current task.
            menu.Items.Add(CreateMenuButton("deleteSchedulings", Language.Translate(35785), "deleteSchedulings", "16x16/delete.png", "32x32/delete.png", DeleteSelectedSchedulings));

            MenuGroup menuClose = new MenuGroup("Config", Language.Translate(36491));
            // ViewId is captured when the menu is built and is what ShowPanelsConfiguration passes
            // on.
            menuClose.Items.Add(CreateMenuButton("PanelConfig", Language.Translate(30413), new CommandParameter("PanelConfig") { ExtraData = ViewId }, "16x16/window_gear.png", "32x32/panel_config.png", ShowPanelsConfiguration));

            MenuGroup menuItemPrices = new MenuGroup("ItemPrices", Language.Translate(36497));
            menuItemPrices.Items.Add(CreateMenuButton("ApplyNow", Language.Translate(35694), "ApplyNow", "16x16/ok_button.png", "32x32/ok_button.png  ", ApplyPrices));
            menuItemPrices.Items.Add(CreateMenuButton("RemovePrices", Language.Translate(35798), "ApplyNow", "16x16/table_row_delete.png", "32x32/table_row_delete.png  ", DeleteSelectedPrices));

            MenuGroup menuPrintLabels = new MenuGroup("PrintLabels", Language.Translate(818));
            // Passing the view model type as the parameter is what lets ShowView recognize this
            // button and prepare the label items.
            menuPrintLabels.Items.Add(CreateMenuButton("PrintLabels", Language.Translate(32373), new CommandParameter(typeof(PrintLabelsViewModel)), "16x16/barcode-print.png", "32x32/barcode-print.png", ShowView));

            MenuGroup menuClose2 = new MenuGroup("Close", Language.Translate(31071));
            menuClose2.Items.Add(CreateMenuButton("close", "", "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));

            // The close group is attached as LastItem rather than added to Items like the other
            // groups.
            menu.LastItem = menuClose2;

            // The price, label and config groups are nested inside the General group, after its
            // delete button.
            menu.Items.Add(menuItemPrices);
            menu.Items.Add(menuPrintLabels);
            menu.Items.Add(menuClose);

            _menu.Items.Add(menu);
        }

        #endregion

        #region ViewModelBase

        public override string Title
        {
            get { return Language.Translate(35786); }
        }

        public override System.Type ModelType
        {
            get { return typeof(ItemTempPrices); }
        }

        public override MenuGroups Menu
        {
            get
            {
                // Builds the menu on first access and returns the same instance afterwards.
                if (_menu == null)
                    CreateMenu();

                return _menu;
            }
        }

        public override object BaseModel
        {
            // There is no single base model object. Rows are held in the two collections above.
            get { return null; }
        }

        public override string ColumnGenerator
        {
            get { return "columnGeneratorStyleWithWidth"; }
        }

        public override PresenterBase BasePresenter
        {
            // There is no base presenter. All data access goes through the private _presenter.
            get { return null; }
        }

        private void CloseView(RalnoRa.Framework.CommandParameter param)
        {
            // Closing goes through the base class request, with false as its argument.
            RaiseViewClosureRequest(false);
        }

        protected override bool CanExecute(RalnoRa.Framework.CommandParameter param)
        {
            // Every command of this view model is always executable. The command methods check
            // selection and show messages themselves.
            return true;
        }

        #endregion
    }
}
