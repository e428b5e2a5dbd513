/*
 * Backs a view that lists scheduled item tax changes, grouped by the app task that will apply
 * them. The constructor takes the UpdateItemsTaxesTask tasks from the shared task manager, reads
 * every ItemTempTaxCode once and buckets the rows by AppTaskGuid. Choosing a task makes TempTaxes
 * return that task's bucket. Choosing a row makes SelectedItem look its item up in the global item
 * dictionary. The menu is built lazily and offers deleting the chosen task's schedule, panel
 * configuration and closing; deleting removes the rows and the task from storage and the task
 * manager, then rebuilds the task list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Data.Providers;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ItemTaxChangeScheduleViewModel : ViewModelBase
    {
        private MenuGroups _menu = null;
        private List<BaseAppTask> _appTasks = null;
        private BaseAppTask _selectedAppTask = null;
        private ItemTempTaxCode _selectedTempTax = null;
        private System.Collections.ObjectModel.ObservableCollection<RalnoRa.Framework.Column> _columns = null;
        /// <summary>
        /// Temp tax rows keyed by the AppTaskGuid of the task that owns them; filled once in the
        /// constructor and only read after that.
        /// </summary>
        private Dictionary<Guid, List<ItemTempTaxCode>> _tempTaxes = null;

        public ItemTaxChangeScheduleViewModel()
        {
            _columns = RalnoRa.Framework.Extensions.GetColumns(typeof(ItemTempTaxCode));
            _tempTaxes = new Dictionary<Guid,List<ItemTempTaxCode>>();
            // Lists only tasks whose TaskType is UpdateItemsTaxesTask, as a new list, so later
            // changes to the manager show up only when the list is rebuilt, as
            // DeleteSelectedSchedulings does.
            _appTasks = new List<BaseAppTask>(MainWindowViewModel.AppTaskManager.Tasks.Where(x => x.TaskType == typeof(UpdateItemsTaxesTask)));
            List<ItemTempTaxCode> temp = new ItemTempTaxCodesProvider().GetAll();
            // Groups rows by task: the first row with a given guid creates its list and later rows
            // append, so two rows with guid A and one with guid B give two keys holding lists of 2
            // and 1.
            for (int i = 0; i < temp.Count; i++)
            {
                ItemTempTaxCode ittc = temp[i];
                if (!_tempTaxes.ContainsKey(ittc.AppTaskGuid))
                {
                    _tempTaxes.Add(ittc.AppTaskGuid, new List<ItemTempTaxCode>());
                }
                _tempTaxes[ittc.AppTaskGuid].Add(ittc);
            }
        }

        #region Properties

        public ItemBE SelectedItem
        {
            // Returns null when no row is selected or the row's ItemKeyId is not in
            // GlobalVars.GlobalDictionaryItems; the ContainsKey check keeps the indexer from
            // throwing.
            get 
            {
                ItemBE item = null;
                if (_selectedTempTax != null && 
                    GlobalVars.GlobalDictionaryItems.ContainsKey(_selectedTempTax.ItemKeyId))
                {
                    item = GlobalVars.GlobalDictionaryItems[_selectedTempTax.ItemKeyId];
                }
                return item;
            }
        }

        public List<BaseAppTask> AppTasks
        {
            get { return _appTasks; }
        }

        public BaseAppTask SelectedAppTask
        {
            get { return _selectedAppTask; }
            set 
            { 
                _selectedAppTask = value;
                // Raises TempTaxes rather than SelectedAppTask so bindings re-read the rows for
                // the new task; SelectedTempTax is left unchanged.
                this.RaisePropertyChanged("TempTaxes");
            }
        }

        public ItemTempTaxCode SelectedTempTax
        {
            get { return _selectedTempTax; }
            set
            {
                _selectedTempTax = value;
                this.RaisePropertyChanged("SelectedTempTax");
                // SelectedItem is computed from SelectedTempTax, so it is raised as well for its
                // bindings to refresh.
                this.RaisePropertyChanged("SelectedItem");
            }
        }

        public List<ItemTempTaxCode> TempTaxes
        {
            get
            {
                // With no task chosen, or none of its rows stored, a new empty list is returned on
                // each call; otherwise the stored list itself is returned, not a copy.
                if (_selectedAppTask != null && 
                    _tempTaxes != null &&
                    _tempTaxes.ContainsKey(_selectedAppTask.TaskGuid))
                {
                    return _tempTaxes[_selectedAppTask.TaskGuid];
                }
                else
                {
                    return new List<ItemTempTaxCode>();
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<RalnoRa.Framework.Column> Columns
        {
            get { return _columns; }
        }

        #endregion


        #region Methods


        private void ShowPanelsConfiguration(CommandParameter parameter)
        {
            // Acts only when ExtraData is present, which the menu button sets to the view id; any
            // other parameter does nothing.
            if (parameter != null && parameter.ExtraData != null)
            {
                MainWindowViewModel.ShowPanelConfiguration(this, parameter.ExtraData);
            }
        }

        public void DeleteSelectedSchedulings(CommandParameter parameter)
        {
            if (_selectedAppTask != null)
            {
                // Yes/No prompt with No as the default; any answer but Yes leaves storage and the
                // task list untouched.
                if (MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(38375), RalnoRa.Utils.Localization.Language.Translate(35764), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes)
                {
                    try
                    {
                        // Rows go before the task record, and both before the task leaves the
                        // manager; if a step throws, the later steps are skipped, the exception is
                        // logged and its message shown.
                        new ItemTempTaxCodesProvider().DeleteAllFromTask(_selectedAppTask.TaskGuid);
                        new AppTaskProvider().Delete(_selectedAppTask.TaskGuid.ToString());
                        MainWindowViewModel.AppTaskManager.RemoveTask(_selectedAppTask);
                        // Rebuilds the filtered list from the manager so the removed task drops
                        // out, then notifies AppTasks.
                        _appTasks = new List<BaseAppTask>(MainWindowViewModel.AppTaskManager.Tasks.Where(x => x.TaskType == typeof(UpdateItemsTaxesTask)));
                        this.RaisePropertyChanged("AppTasks");
                        MessageDispatcher.ViewMessage(string.Empty, RalnoRa.Utils.Localization.Language.Translate(38376));
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(35764), ex.Message);
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(35764), RalnoRa.Utils.Localization.Language.Translate(35783));
            }
        }

        private void CreateMenu()
        {
            _menu = new MenuGroups();

            _menu.Caption = RalnoRa.Utils.Localization.Language.Translate(38377);

            MenuGroup commandsMenu = new MenuGroup("General", RalnoRa.Utils.Localization.Language.Translate(31066));
            commandsMenu.Items.Add(CreateMenuButton("deleteSchedulings", RalnoRa.Utils.Localization.Language.Translate(35785), "deleteSchedulings",
                                                    "16x16/delete.png", "32x32/delete.png", DeleteSelectedSchedulings));

            MenuGroup config = new MenuGroup("Config", RalnoRa.Utils.Localization.Language.Translate(36491));
            // The panel button carries the base ViewId in ExtraData, which ShowPanelsConfiguration
            // passes on to the main window.
            config.Items.Add(CreateMenuButton("PanelConfig", RalnoRa.Utils.Localization.Language.Translate(30413), new CommandParameter("PanelConfig") { ExtraData = base.ViewId }, "16x16/window_gear.png", "32x32/panel_config.png", ShowPanelsConfiguration));


            MenuGroup GCClose = new MenuGroup("Close", RalnoRa.Utils.Localization.Language.Translate(31071));
            GCClose.Items.Add(CreateMenuButton("close", "", "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));
            // The close group is attached as LastItem of the commands group, not added to its
            // Items, while the config group below is added as an item.
            commandsMenu.LastItem = GCClose;

            commandsMenu.Items.Add(config);
            _menu.Items.Add(commandsMenu);
        }

        #endregion
        #region Class implementation

        public override string Title
        {
            get { return RalnoRa.Utils.Localization.Language.Translate(38378); }
        }

        public override Type ModelType
        {
            get { return typeof(ItemTempTaxCode); }
        }

        public override MenuGroups Menu
        {
            get 
            {
                // Built on first read and reused afterwards.
                if (_menu == null)
                {
                    CreateMenu();
                }
                return _menu; 
            }
        }

        public override object BaseModel
        {
            get { return null; }
        }

        public override string ColumnGenerator
        {
            get { return "columnGeneratorStyleWithWidth"; }
        }

        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        protected override bool CanExecute(CommandParameter param)
        {
            // Every command may run at any time; the checks live inside the handlers themselves.
            return true;
        }
        #endregion Class implementation
    }
}
