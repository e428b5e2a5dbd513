/*
 * Edits the service-order configuration record. The constructor loads the record through
 * ConfigProvider, falling back to a fresh instance when loading fails, and fetches the layouts
 * available for service orders and interventions. Bound properties read and write that record
 * directly and convert the print modes between the enum and the int keys of LayoutOption. The save
 * button in the lazily built ribbon menu writes the record back through the same provider, and
 * CanExecute refuses save while a print mode other than NeverPrint has no layout chosen. Other
 * menu buttons open the extra-field configuration for service orders or interventions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ServiceOrderConfigurationViewModel : ViewModelBase
    {
        #region Attributes

        private ConfigProvider _provider;
        /// <summary>
        /// The single configuration record; every bound property reads and writes it, and
        /// SaveEntity persists it.
        /// </summary>
        private ServiceOrderConfigurationData _data;
        private List<Layout> _serviceOrderLayouts;
        private List<Layout> _interventionLayouts;
        /// <summary>
        /// Pairs of enum value and translated name, used as combo items for the print-mode
        /// properties.
        /// </summary>
        private List<KeyValuePair<int, string>> _layoutOption;

        /// <summary>
        /// Built on the first read of Menu.
        /// </summary>
        MenuGroups _menu;
        #endregion Attributes

        #region Constructors & init

        public ServiceOrderConfigurationViewModel()
        {
            _data = new ServiceOrderConfigurationData();
            _provider = new ConfigProvider();
            // Get fills the object it is given; when it reports failure, a new instance replaces
            // it so the screen starts from a fresh record.
            if (!_provider.Get(_data))
            {
                _data = new ServiceOrderConfigurationData();
            }

            LayoutProvider provider = new LayoutProvider();
            // Both lists are loaded once here, and the Current*Layout getters look up the stored
            // Guids in them.
            _serviceOrderLayouts = provider.GetLayoutsForPath(Utils.Extensions.GetLayoutPath(typeof(ServiceOrder)), false, true, true, true, true);
            _interventionLayouts = provider.GetLayoutsForPath(Utils.Extensions.GetLayoutPath(typeof(Intervention)), false, true, true, true, true);

            _layoutOption = new List<KeyValuePair<int, string>>();
            // One option per AskLayoutPrint value, keyed by its integer so the keys match
            // PrintServiceOrder and the related int properties.
            foreach (AskLayoutPrint item in Enum.GetValues(typeof(AskLayoutPrint)).Cast<AskLayoutPrint>())
            {
                _layoutOption.Add(new KeyValuePair<int, string>((int)item, item.GetEnumTranslation()));
            }

        }
        #endregion Constructors & init

        #region Abstract myth and properties
        public override string Title
        {
            get
            {
               return Language.Translate(37554);
            }

        }

        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override bool CanReceivePresenter
        {
            get { return true; }
        }

        public override object BaseModel
        {
            get { return _data; }
        }

        /// <summary>
        /// Creates the menu on first read and returns the same instance afterwards.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                    CreateMenu();

                return _menu;
            }
        }

        public override Type ModelType
        {
            get
            {
                return typeof(ServiceOrderConfigurationData);
            }
        }
        #endregion Abstract myth and properties

        #region Public propeties

        public ServiceOrderConfigurationData Model
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                RaisePropertyChanged(() => Model);
            }
        }

        /// <summary>
        /// Falls back to an empty list when the field is null.
        /// </summary>
        public List<Layout> ServiceOrderLayouts
        {
            get
            {
                if (_serviceOrderLayouts == null)
                {
                    _serviceOrderLayouts = new List<Layout>();
                }
                return _serviceOrderLayouts;
            }
        }

        public List<Layout> InterventionLayouts
        {
            get
            {
                if (_interventionLayouts == null)
                {
                    _interventionLayouts = new List<Layout>();
                }
                return _interventionLayouts;
            }
        }

        public List<KeyValuePair<int, string>> LayoutOption
        {
            get
            {
                return _layoutOption;
            }
        }

        /// <summary>
        /// Exposed as an int so a combo bound to LayoutOption's keys can set it; the setter casts
        /// the chosen key back to the enum.
        /// </summary>
        public int PrintServiceOrder
        {
            get
            {
                return (int)_data.PrintServiceOrder;
            }

            set
            {
                _data.PrintServiceOrder = (AskLayoutPrint)value;
            }
        }

        public int PrintIntervention
        {
            get
            {
                return (int)_data.PrintIntervention;
            }

            set
            {
                _data.PrintIntervention = (AskLayoutPrint)value;
            }
        }


        #region View resume
        public int PrintInterventionResume
        {
            get
            {
                return (int)_data.PrintInterventionResume;
            }

            set
            {
                _data.PrintInterventionResume = (AskLayoutPrint)value;
            }
        }
        #endregion View resume

        public bool AllowNumerationIntervals
        {
            get
            {
                return _data.AllowNumerationIntervals;
            }
            set
            {
                _data.AllowNumerationIntervals = value;
            }
        }

        /// <summary>
        /// When the stored Guid matches no layout, the first layout is returned and its Guid
        /// written into the record, so reading this property can change what gets saved. For
        /// example, a stored Guid.Empty resolves to the first layout, after which the save check in
        /// CanExecute no longer fails on it.
        /// </summary>
        public Layout CurrentServiceOrderLayout
        {
            get
            {
                Layout retValue = _serviceOrderLayouts.FirstOrDefault(x => x.Guid == _data.ServiceOrderLayout);
                if (retValue == null)
                {
                    retValue = _serviceOrderLayouts[0];
                    _data.ServiceOrderLayout = retValue.Guid;
                }
                return retValue;
            }

            set
            {
                // A null selection leaves the stored Guid unchanged.
                if (value != null)
                    _data.ServiceOrderLayout = value.Guid;
            }
        }

        public Layout CurrentInterventionLayout
        {
            get
            {
                // Same fallback as CurrentServiceOrderLayout, writing to InterventionLayout.
                Layout retValue = _interventionLayouts.FirstOrDefault(x => x.Guid == _data.InterventionLayout);
                if (retValue == null)
                {
                    retValue = _interventionLayouts[0];
                    _data.InterventionLayout = retValue.Guid;
                }
                return retValue;

            }
            set
            {
                if (value != null)
                    _data.InterventionLayout = value.Guid;
            }
        }

        #region View resume
        public Layout CurrentInterventionResumeLayout
        {
            get
            {
                // Uses the same first-layout fallback, writing the chosen Guid to
                // InterventionResumeLayout.
                Layout retValue = _serviceOrderLayouts.FirstOrDefault(x => x.Guid == _data.InterventionResumeLayout);
                if (retValue == null)
                {
                    retValue = _serviceOrderLayouts[0];
                    _data.InterventionResumeLayout = retValue.Guid;
                }
                return retValue;
            }

            set
            {
                if (value != null)
                    _data.InterventionResumeLayout = value.Guid;
            }
        }
        #endregion View resume


        public bool InterventionToScheduler
        {
            get
            {
                return _data.InterventionToScheduler;
            }
            set
            {
                _data.InterventionToScheduler = value;
            }
        }

        public bool InvoiceToCustomerRelatedEntity
        {
            get
            {
                return _data.InvoiceToCustomerRelatedEntity;
            }
            set
            {
                _data.InvoiceToCustomerRelatedEntity = value;
            }
        }

        /// <summary>
        /// The bound name differs from the record field IsEmployeeFillObligatory that it maps to.
        /// </summary>
        public bool IsEmployeeObligatory
        {
            get
            {
                return _data.IsEmployeeFillObligatory;
            }
            set
            {
                _data.IsEmployeeFillObligatory = value;
            }
        }
        #endregion Public propeties

        #region Dirty
        /// <summary>
        /// Yes saves and lets the view close only when CanExecute accepts the "save" action.
        /// Cancel keeps the view open, and No closes it.
        /// </summary>
        public override bool CanCloseRecord()
        {
            // The prompt appears only when the user preference asks for it and there are unsaved
            // changes; otherwise closing goes ahead.
            if (SystemSettings.CurrentUser.Preferences.AskConfirmationWhenIsDirty && IsDirty())
            {
                var result = MessageDispatcher.Show(Language.Translate(32880), Language.Translate(32881), MessageButton.YesNoCancel, MessageImage.Warning);
                if (result == MessageResult.Yes)
                {
                    try
                    {
                        // CanExecute reads only Action, so this command is checked against the
                        // layout rule below; SaveEntity here does not look at the "onClose"
                        // marker.
                        CommandParameter param = new CommandParameter("save") { CommandId = "save", ExtraData = "onClose" };
                        if (CanExecute(param))
                        {
                            SaveEntity(param);
                            return true;
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32882), Language.Translate(32883));
                            return false;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions that escape are shown to the user and keep the view open;
                        // SaveEntity already catches errors from the provider itself.
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32884), Language.Translate(32885) + ex.Message);
                        return false;
                    }
                }
                else if (result == MessageResult.Cancel)
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Only "save" is restricted: each of the three print modes needs a layout Guid unless it
        /// is NeverPrint. With PrintIntervention set to anything but NeverPrint and
        /// InterventionLayout equal to Guid.Empty, save is disabled. All other actions, and a null
        /// parameter, are allowed.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                if (param.Action == "save")
                {
                    if (_data.PrintServiceOrder != AskLayoutPrint.NeverPrint
                        && _data.ServiceOrderLayout == Guid.Empty)
                    {
                        return false;
                    }
                    if (_data.PrintIntervention != AskLayoutPrint.NeverPrint
                        && _data.InterventionLayout == Guid.Empty)
                    {
                        return false;
                    }

                    if (_data.PrintInterventionResume != AskLayoutPrint.NeverPrint
                        && _data.InterventionResumeLayout == Guid.Empty)
                    {
                        return false;
                    }

                    return true;

                }

                return true;
            }
            return true;
        }

        #endregion Dirty

        #region Private methods

        /// <summary>
        /// Raises change notifications for the title, the model and the numeration flag, plus two
        /// names given as plain strings.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged("KeyId");
            RaisePropertyChanged("Description");
            RaisePropertyChanged(() => Title);
            RaisePropertyChanged(() => Model);
            RaisePropertyChanged(() => AllowNumerationIntervals);
        }

        #region Menu
        /// <summary>
        /// Builds one ribbon group that holds an edit group with save, a config group with two
        /// extra-field buttons, and the close group.
        /// </summary>
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = RalnoRa.Framework.Extensions.GetClassDisplayName(this.ModelType);
            //ribbonGroup Save & edit & Close
            MenuGroup queriesGroup = new MenuGroup("ServiceOrderConfigurationMenuRibbon", Language.Translate(30424));

            MenuGroup editGroup = new MenuGroup("edit", Language.Translate(30425));

            editGroup.Items.Add(CreateMenuButton("save", Language.Translate(30427), "save", "16x16/save.png", "32x32/save.png", SaveEntity));

            queriesGroup.Items.Add(editGroup);


            MenuGroup configGroup = new MenuGroup("ExtraTablesConfig", Language.Translate(35595));
            // Each button carries the entity type in its CommandParameter; ShowExtraFieldsConfig
            // reads it back from Parameter1 to choose the view model.
            configGroup.Items.Add(CreateMenuButton("ConfigHeaderExtraFieldsServiceOrder", Language.Translate(38007), new CommandParameter(typeof(ServiceOrder)), "16x16/form-gear.png", "32x32/form-gear.png", ShowExtraFieldsConfig));
            configGroup.Items.Add(CreateMenuButton("ConfigHeaderExtraFieldsIntervention", Language.Translate(37700), new CommandParameter(typeof(Intervention)), "16x16/form-gear.png", "32x32/form-gear.png", ShowExtraFieldsConfig));

            queriesGroup.Items.Add(configGroup);


            MenuGroup exitGroup = new MenuGroup("CloseGroup", Language.Translate(30429));
            exitGroup.Items.Add(CreateMenuButton("close", string.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));
            MenuGroups lastButtons = new MenuGroups();
            lastButtons.Items.Add(exitGroup);
            // The close group is attached through LastItem instead of the group's Items.
            queriesGroup.LastItem = lastButtons;

            _menu.Items.Add(queriesGroup);


        }

        private void CloseView(CommandParameter obj)
        {
            RaiseViewClosureRequest(false);
        }
        #endregion

        #region Save

        /// <summary>
        /// Persists the whole record through the provider. A false result and an exception show the
        /// same warning, and only the exception is logged.
        /// </summary>
        private void SaveEntity(CommandParameter obj)
        {
            try
            {
                if (_provider.Save(_data))
                {
                    MessageDispatcher.ViewMessage(Language.Translate(32296), Language.Translate(42603));
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32296), Language.Translate(42604));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32296), Language.Translate(42604));
            }

        }
        #endregion
  
        #region Extra fields

        /// <summary>
        /// Show ExtraFields Config
        /// </summary>
        /// <param name="parameter"></param>
        public void ShowExtraFieldsConfig(CommandParameter parameter)
        {
            // Builds a fresh view model for the chosen entity, loads its extra fields, and opens
            // the configuration, passing this view model along with it; any other type does
            // nothing.
            if (parameter.Parameter1 == typeof(ServiceOrder))
            {
                ServiceOrderViewModel viewModel = new ServiceOrderViewModel();
                EntityExtraFieldHelper.Load(viewModel);
                MainWindowViewModel.ShowExtraFieldsConfiguration(this, viewModel);
            }
            else if (parameter.Parameter1 == typeof(Intervention))
            {
                InterventionMainViewModel viewModel = new InterventionMainViewModel();
                EntityExtraFieldHelper.Load(viewModel);
                MainWindowViewModel.ShowExtraFieldsConfiguration(this, viewModel);
            }
        }

        #endregion Extra fields
        #endregion Private methods

    }
}
