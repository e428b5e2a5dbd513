/*
 * Builds a modal, undecorated dialog that creates or edits one points plan (PointsConfig) and
 * stores it in the PointSystemSettings plan list, which ConfigProvider reads and writes. The
 * constructor treats a null plan as new. It builds every widget in MyBuild, then either proposes a
 * priority from the stored list size or copies the plan into the widgets with LoadObjectValues.
 * The selected index of comboCriteria drives most of the form: CheckControls shows or hides the
 * item and family selectors, SetComboAttribMode refills the value-field choices, and on save the
 * index picks which criteria object is built. Saving runs Validate, copies widget values back with
 * SetObjectValues, reloads the stored list, adds or replaces the plan, renumbers priorities, saves
 * and closes the window.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.Collections.Generic;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using System.Linq;

namespace XRest
{
    public class PointsConfigEditUI : Gtk.Window
    {
        /// <summary>
        /// Holds the last EntryXD, TextView or FormatedEntryWT that got focus through
        /// ActivateKeyboard, and OpenKeyboard opens a keyboard for it. Only ActivateKeyboard writes
        /// this field, so it keeps pointing at that widget after focus moves to a control without
        /// the handler.
        /// </summary>
        private object currentFocusedObject;

        /// <summary>
        /// Scaled window size. The background of fix and the size request of mainVBox use the same
        /// two values, so the content area matches the window.
        /// </summary>
        private int formWidth = ViewUtils.scale(800);
        private int formHeight = ViewUtils.scaleHeight(740);
        /// <summary>
        /// Holds the full list of plans. The constructor fills it from _configProvider only for a
        /// new plan, to propose a priority. The save path fills it again just before editing the
        /// list, so the list it saves reflects storage at save time, not when the dialog opened.
        /// </summary>
        private PointSystemSettings _pointsControl;
        /// <summary>
        /// The plan being edited. For an existing plan this is the same reference the caller passed
        /// in, so SetObjectValues writes into the caller's object even before the list is saved.
        /// </summary>
        private PointsConfig _pointsConfig;
        private ConfigProvider _configProvider;
        /// <summary>
        /// True only when the constructor received null. On save it decides between adding the plan
        /// to the list and replacing the entry that has the same Id.
        /// </summary>
        private bool _isNew;
        private Window _parentWindow;

        private Fixed fix;
        private VBox mainVBox;

        private NotebookXD notebookId;
        private NotebookXD notebookAttrib;
        private NotebookXD notebookItems;

        private Label labelDescription;
        private EntryXD entryDescription;

        private Label labelOrder;
        private EntryXD entryOrder;

        private Label labelFrom;
        private XDctrDateCalendarWT entryFrom;
        private ComboBox comboHourFrom;
        private ComboBox comboMinuteFrom;

        private Label labelTo;
        private XDctrDateCalendarWT entryTo;
        private ComboBox comboHourTo;
        private ComboBox comboMinuteTo;

        private Label labelCriteria;
        private ComboBox comboCriteria;

        private Label labelAttrib;
        private ComboBox comboAttrib;
        private ComboBox comboAttribMode;
        private Fixed fixAttrib;

        private Label labelPoints;
        private EntryXD entryPoints;

        private Label labelEntryPointsForEach;
        private EntryXD entryPointsForEach;

        private Label labelSelection;
        private ComboBox comboSelection;

        private VBox vboxItems;

        private Label labelId;
        private EntryXD entryId;
        private XDctrButtonWT buttonSearchItem;

        private Label labelItemTitle;
        private Label labelItemDescription;

        private VBox vboxItemsList;
        /// <summary>
        /// Two grids share one area, one for items and one for item groups. CheckControls shows at
        /// most one of them, depending on comboCriteria and comboSelection.
        /// </summary>
        private DataGridList<ItemBE> dataGridItems;
        private DataGridList<ItemGroupBE> dataGridItemsGroups;
        private XDctrButtonWT buttonAddItem;
        private XDctrButtonWT buttonRemoveItem;

        private CheckButton checkAllowJoin;
        private CheckButton checkPermitDecimalPoints;
        private CheckButton checkActive;

        private XDctrButtonWT buttonKeyboard;
        private XDctrButtonWT buttonSave;
        private XDctrButtonWT buttonClose;

        private List<ItemBE> _itemsList;
        private ItemProvider _itemProvider;

        private ItemGroupProvider _itemGroupProvider;
        private List<ItemGroupBE> _itemGroupsList;

        /// <summary>
        /// A null pointsConfig starts a new plan. The parent window becomes the transient owner in
        /// MyBuild, so _parentWindow must be set before MyBuild runs.
        /// </summary>
        public PointsConfigEditUI(Window parent, PointsConfig pointsConfig)
               : base(Gtk.WindowType.Toplevel)
        {
            _parentWindow = parent;
            _pointsConfig = pointsConfig;
            
            if (_pointsConfig == null)
            {
                _isNew = true;
                _pointsConfig = new PointsConfig();
            }

            _configProvider = new ConfigProvider();
            _pointsControl = new PointSystemSettings();

            _itemProvider = new ItemProvider();
            _itemGroupProvider = new ItemGroupProvider();
            _itemsList = new List<ItemBE>();
            _itemGroupsList = new List<ItemGroupBE>();

            // MyBuild has to run before the branch below, because both branches write into widgets
            // it creates.
            MyBuild();

            if (_isNew)
            {
                // The stored list is read here only to propose a default priority one past the
                // last plan. For example, with three stored plans entryOrder shows 4.
                _configProvider.Get(_pointsControl);
                entryOrder.Text = (_pointsControl.ConfigList.Count + 1).ToString();
            }
            else
            {
                // This runs after MyBuild has set its defaults, so the stored values override
                // them. The combo Changed handlers are already attached, so LoadObjectValues can
                // fire OnCriteriaChanged when it changes comboCriteria.
                LoadObjectValues();
            }
        }

        /// <summary>
        /// Runs CheckControls once the window is shown, so the item selectors and the per-each
        /// field match the loaded criteria and attribution choices.
        /// </summary>
        protected override void OnShown()
        {
            base.OnShown();
            CheckControls();
        }

        #region MyBuild

        /// <summary>
        /// Builds three notebook sections from top to bottom: identification (description,
        /// priority, period, criteria), item or family selection, and points attribution, followed
        /// by the button row. The Changed handlers on comboCriteria, comboSelection and comboAttrib
        /// are attached last, so the default Active values set during building trigger none of
        /// them.
        /// </summary>
        private void MyBuild()
        {
            this.Name = "XRest.PointsConfigEditUI";
            this.Title = Language.Translate(20480);// "Edição do Plano de Pontos";
            this.TypeHint = Gdk.WindowTypeHint.Utility;
            this.WindowPosition = WindowPosition.CenterAlways;
            this.Modal = true;
            // Without decoration the window has no title bar. In this code it closes only through
            // buttonClose or after a successful save.
            this.Decorated = false;
            this.BorderWidth = 3;
            this.Resizable = false;
            this.AllowGrow = false;
            this.TransientFor = _parentWindow;
            this.WidthRequest = formWidth;
            this.HeightRequest = formHeight;

            fix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, formWidth, formHeight);
            this.Add(fix);

            mainVBox = new VBox();
            mainVBox.Spacing = 6;
            mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
            mainVBox.HeightRequest = formHeight;
            mainVBox.WidthRequest = formWidth;
            
            #region identification

            notebookId = new NotebookXD();
            notebookId.Name = "notebook1";

            VBox vboxAttrib = new VBox();

            HBox vboxIdentification = new HBox();

            // Description
            labelDescription = new Label(Language.Translate(31629));// "Descrição";
            // Label and entry widths here are unscaled pixel values, unlike formWidth and
            // formHeight.
            labelDescription.WidthRequest = 120;
            labelDescription.Xalign = 0;
            vboxIdentification.PackStart(labelDescription, false, false, 6);

            entryDescription = new EntryXD();
            entryDescription.WidthRequest = 200;
            entryDescription.HasFrame = true;
            entryDescription.FocusInEvent += ActivateKeyboard;
            vboxIdentification.PackStart(entryDescription, false, false, 6);

            // Order
            labelOrder = new Label(Language.Translate(31603));// "Prioridade";
            labelOrder.Xalign = 0;
            labelOrder.WidthRequest = 100;
            vboxIdentification.PackStart(labelOrder, false, false, 6);

            entryOrder = new EntryXD();
            entryOrder.WidthRequest = 80;
            entryOrder.Xalign = 1;
            entryOrder.HasFrame = true;
            // Integer format. Validate and the save path read this entry with GetInteger, and they
            // treat a value of zero or less as no priority.
            entryOrder.Format = EntryXD.FormatType.Integer;
            entryOrder.FocusInEvent += ActivateKeyboard;
            vboxIdentification.PackStart(entryOrder, false, false, 6);

            vboxIdentification.PackStart(new Fixed(), false, true, 6);

            vboxAttrib.PackStart(vboxIdentification, false, false, 6);

            HBox vboxDocumentIds = new HBox();

            VBox vboxDate = new VBox();

            HBox hboxFrom = new HBox();

            labelFrom = new Label(Language.Translate(20068));// "Desde";
            labelFrom.Xalign = 0;
            labelFrom.WidthRequest = 60;
            hboxFrom.PackStart(labelFrom, false, false, 6);
            
            entryFrom = new XDctrDateCalendarWT(); // Don't add this control to an eventBox, this control already have an eventBox by default, and it have some issues in the way it was build
            // The default period runs from the session date to one month later. The hour and
            // minute combos below make the default times 00:00 and 23:59.
            entryFrom.Value = GlobalVars.GlobalXConfigBE.SessionDate;
            hboxFrom.PackStart(entryFrom, false, false, 6);

            comboHourFrom = Gtk.ComboBox.NewText();
            comboHourFrom.WidthRequest = 40;

            // The hour list holds "00" to "23", so the active index equals the hour.
            // SetObjectValues, Validate and LoadObjectValues all depend on this when they add
            // Active as hours or set Active from DateTime.Hour.
            for (int i = 0; i < 24; i++)
            {
                comboHourFrom.AppendText(i.ToString("00"));
            }
            comboHourFrom.Active = 0;
            hboxFrom.PackStart(comboHourFrom, false, false, 6);

            comboMinuteFrom = Gtk.ComboBox.NewText();
            comboMinuteFrom.WidthRequest = 40;

            // The same index-equals-value rule applies to minutes, 0 to 59.
            for (int i = 0; i < 60; i++)
            {
                comboMinuteFrom.AppendText(i.ToString("00"));
            }
            comboMinuteFrom.Active = 0;
            hboxFrom.PackStart(comboMinuteFrom, false, false, 6);

            vboxDate.PackStart(hboxFrom, false, false, 6);
    
            HBox hboxTo = new HBox();

            labelTo = new Label(Language.Translate(30606));// "Até";
            labelTo.WidthRequest = 60;
            labelTo.Xalign = 0;
            hboxTo.PackStart(labelTo, false, false, 6);

            entryTo = new XDctrDateCalendarWT(); // Don't add this control to an eventBox, this control already have an eventBox by default, and it have some issues in the way it was build
            entryTo.Value = GlobalVars.GlobalXConfigBE.SessionDate.AddMonths(1);
            hboxTo.PackStart(entryTo, false, false, 6);

            comboHourTo = Gtk.ComboBox.NewText();
            comboHourTo.WidthRequest = 40;

            for (int i = 0; i < 24; i++)
            {
                comboHourTo.AppendText(i.ToString("00"));
            }
            // Index 23 selects "23", and together with minute index 59 below the default end time
            // is 23:59.
            comboHourTo.Active = 23;
            hboxTo.PackStart(comboHourTo, false, false, 6);

            comboMinuteTo = Gtk.ComboBox.NewText();
            comboMinuteTo.WidthRequest = 40;

            for (int i = 0; i < 60; i++)
            {
                comboMinuteTo.AppendText(i.ToString("00"));
            }
            comboMinuteTo.Active = 59;
            hboxTo.PackStart(comboMinuteTo, false, false, 6);
            
            vboxDate.PackStart(hboxTo, false, false, 6);

            vboxDocumentIds.PackStart(vboxDate, false, false, 6);

            VBox vboxGeneral = new VBox();

            HBox hboxCriteria = new HBox();

            labelCriteria = new Label(Language.Translate(36883));// "Método";
            hboxCriteria.PackStart(labelCriteria, false, false, 6);

            // The criteria index is cast directly to PointsConfigCriteriaType on save and cast
            // back on load, so the entry order must match that enum. In this class's handlers,
            // index 1 works with items (ItemBE), index 2 with item groups (ItemGroupBE), and index
            // 0 hides the selection section.
            comboCriteria = Gtk.ComboBox.NewText();
            comboCriteria.AppendText(Language.Translate(36923));// "Cabeçalho";
            comboCriteria.AppendText(Language.Translate(36924));// "Detalhes (Família)";
            comboCriteria.AppendText(Language.Translate(36925));// "Detalhes (Artigo)";
            comboCriteria.Active = 0;
            hboxCriteria.PackStart(comboCriteria, false, false, 6);

            vboxGeneral.PackStart(hboxCriteria, false, false, 6);
            vboxGeneral.PackStart(new Fixed(), true, true, 6);

            vboxDocumentIds.PackStart(vboxGeneral, false, false, 6);

            vboxAttrib.PackStart(vboxDocumentIds, false, false, 6);

            notebookId.AddNewTab("Identificação", null, vboxAttrib);
            mainVBox.PackStart(notebookId, false, false, 6);

            #endregion

            #region items

            notebookItems = new NotebookXD();

            VBox vboxFamilyGroup = new VBox();

            HBox vboxSelection = new HBox();

            labelSelection = new Label(Language.Translate(40114));// "Selecção";
            labelSelection.Xalign = 0;
            labelSelection.WidthRequest = 60; 
            vboxSelection.PackStart(labelSelection, false, false, 6);

            // Index 0 means a list of several entries kept in a grid, saved as
            // SearchTypeEnum.MultiSelect. Index 1 means one code typed into entryId, saved as
            // SingleSelect. LoadObjectValues casts SearchType straight back to this index.
            comboSelection = Gtk.ComboBox.NewText();
            comboSelection.WidthRequest = 120;
            comboSelection.AppendText(Language.Translate(30342));
            comboSelection.AppendText(Language.Translate(33519));
            comboSelection.Active = 0;
            vboxSelection.PackStart(comboSelection, false, false, 6);
            
            vboxFamilyGroup.PackStart(vboxSelection, false, false, 6); 
 
            vboxItems = new VBox();

            HBox hboxId = new HBox();
            labelId = new Label("Código");
            labelId.Xalign = 0;
            labelId.WidthRequest = 60; 
            hboxId.PackStart(labelId, false, false, 6);

            entryId = new EntryXD();
            entryId.WidthRequest = 120;
            entryId.HasFrame = true;
            // Runs the lookup on every change of the text, including changes the code makes, so
            // the description label follows the typed code.
            entryId.Changed += OnEntryIdChanged;
            entryId.FocusInEvent += ActivateKeyboard;
            hboxId.PackStart(entryId, false, false, 6);

            buttonSearchItem = new XDctrButtonWT(ButtonType.Search);
            buttonSearchItem.HeightRequest = 35;
            buttonSearchItem.ButtonClicked += OnButtonSearchItemClicked;
            hboxId.PackStart(buttonSearchItem, false, true, 6);

            hboxId.PackStart(new Fixed(), false, true, 6);

            vboxItems.PackStart(hboxId, false, false, 6);

            HBox hboxItem = new HBox();

            labelItemTitle = new Label(Language.Translate(70));// Descrição;
            labelItemTitle.Xalign = 0;
            labelItemTitle.WidthRequest = 60; 
            hboxItem.PackStart(labelItemTitle, false, false, 6);

            labelItemDescription = new Label("");
            labelItemDescription.Xalign = 0;
            labelItemDescription.WidthRequest = 200;
            hboxItem.PackStart(labelItemDescription, false, false, 6);

            vboxItems.PackStart(hboxItem, false, false, 6); 

            vboxFamilyGroup.PackStart(vboxItems, false, false, 6);

            vboxItemsList = new VBox();

            HBox hboxItemList = new HBox();

            VBox vboxList = new VBox();

            dataGridItems = new DataGridList<ItemBE>(_itemsList,
                                             "Código,KeyId,left,100",
                                             Language.Translate(70) + ",Description,left,200");
            vboxList.PackStart(dataGridItems, true, true, 6);

            dataGridItemsGroups = new DataGridList<ItemGroupBE>(_itemGroupsList,
                                             "Código,Id,right,100",
                                             Language.Translate(70) + ",Description,left,200");
            vboxList.PackStart(dataGridItemsGroups, true, true, 6);
            
            hboxItemList.PackStart(vboxList, true, true, 6);

            VBox vboxItemButtons = new VBox();
            vboxItemButtons.PackStart(new Fixed(), false, true, 6);

            buttonAddItem = new XDctrButtonWT(ButtonType.Plus);
            buttonAddItem.WidthRequest = 60;
            // The add and remove buttons act on whichever grid matches the current comboCriteria
            // index, and they do nothing for index 0.
            buttonAddItem.Clicked += OnButtonAddItemClicked;
            vboxItemButtons.PackStart(buttonAddItem, false, false, 6);

            buttonRemoveItem = new XDctrButtonWT(ButtonType.Minus);
            buttonRemoveItem.WidthRequest = 60;
            buttonRemoveItem.Clicked += OnButtonRemoveItem;
            vboxItemButtons.PackStart(buttonRemoveItem, false, false, 6);

            vboxItemButtons.PackStart(new Fixed(), true, true, 6);

            hboxItemList.PackStart(vboxItemButtons, true, true, 6);
            vboxItemsList.PackStart(hboxItemList, false, false, 6);

            vboxFamilyGroup.PackStart(vboxItemsList, false, false, 6);
            
            notebookItems.AddNewTab("Seleção de Famílias ou Artigos", null, vboxFamilyGroup);
            mainVBox.PackStart(notebookItems, false, false, 6);

            #endregion

            #region notebook attrib

            notebookAttrib = new NotebookXD();
            VBox vboxAttrib2 = new VBox();
            
            HBox hboxPeriodSelection = new HBox();

            labelAttrib = new Label();
            labelAttrib.Xalign = 0;
            labelAttrib.WidthRequest = 60;
            labelAttrib.Text = Language.Translate(36947);// "Atribuição";
            hboxPeriodSelection.PackStart(labelAttrib, false, false, 6);

            // This index is cast to FormulaBaseEnum. CheckControls shows the per-each field only
            // at index 1, and the criteria builders read it only when the formula is
            // FormulaBaseEnum.Attrib_Formula.
            comboAttrib = Gtk.ComboBox.NewText();
            comboAttrib.AppendText(Language.Translate(36933));// "Documento/Artigo + Percentagem";
            comboAttrib.AppendText(Language.Translate(36934));// "Documento/Artigo + Fórmula de Cálculo";
            comboAttrib.WidthRequest = 220;
            comboAttrib.Active = 0;
            hboxPeriodSelection.PackStart(comboAttrib, false, false, 6);

            // Filled by SetComboAttribMode. Its index is cast to DocumentFieldsEnum for header
            // criteria, or to DetailFieldsEnum for detail criteria.
            comboAttribMode = Gtk.ComboBox.NewText();
            comboAttribMode.Active = 0;
            comboAttribMode.WidthRequest = 120;
            hboxPeriodSelection.PackStart(comboAttribMode, false, false, 6);
            vboxAttrib2.PackStart(hboxPeriodSelection, false, false, 6);
            // Called here because comboCriteria already exists and its Changed handler is not
            // attached yet. This fills the first list of choices for the default criteria, index
            // 0.
            SetComboAttribMode();

            HBox hboxPoints = new HBox();

            labelPoints = new Label();
            labelPoints.Xalign = 0;
            labelPoints.WidthRequest = 60;
            labelPoints.Text = Language.Translate(33693);// "Pontuação";
            hboxPoints.PackStart(labelPoints, false, false, 6);

            entryPoints = new EntryXD();
            entryPoints.WidthRequest = 60;
            entryPoints.Xalign = 1;
            entryPoints.HasFrame = true; 
            // Decimal format. Validate rejects a points value of zero or less.
            entryPoints.Format = EntryXD.FormatType.Decimal;
            entryPoints.FocusInEvent += ActivateKeyboard;
            hboxPoints.PackStart(entryPoints, false, false, 6);

            fixAttrib = new Fixed();
            hboxPoints.PackStart(fixAttrib, false, true, 6);

            labelEntryPointsForEach = new Label();
            labelEntryPointsForEach.Text = Language.Translate(36979);// "Por cada:";
            labelEntryPointsForEach.Xalign = 0;
            labelEntryPointsForEach.WidthRequest = 60;
            hboxPoints.PackStart(labelEntryPointsForEach, false, false, 6);

            entryPointsForEach = new EntryXD();
            entryPointsForEach.WidthRequest = 60;
            entryPointsForEach.Xalign = 1;
            entryPointsForEach.HasFrame = true;
            entryPointsForEach.FocusInEvent += ActivateKeyboard;
            hboxPoints.PackStart(entryPointsForEach, false, false, 6);

            vboxAttrib2.PackStart(hboxPoints, false, false, 6);

            checkAllowJoin = new CheckButton(Language.Translate(36915));// "Permitir acumulação de pontos";
            checkAllowJoin.Active = false;
            vboxAttrib2.PackStart(checkAllowJoin, false, false, 6);

            checkPermitDecimalPoints = new CheckButton(Language.Translate(38150));// "Permitir pontuação com decimais";
            checkPermitDecimalPoints.Active = false;
            vboxAttrib2.PackStart(checkPermitDecimalPoints, false, false, 6);

            checkActive = new CheckButton(Language.Translate(36916));// "Activo";
            // New plans start as active. For existing plans LoadObjectValues overwrites this with
            // the stored flag.
            checkActive.Active = true;
            vboxAttrib2.PackStart(checkActive, false, false, 6);

            notebookAttrib.AddNewTab(Language.Translate(36946), null, vboxAttrib2);//"Atribuição de Pontos";
            mainVBox.PackStart(notebookAttrib, false, false, 6);

            #endregion
            
            // This expanding spacer pushes the button row to the bottom of mainVBox.
            mainVBox.PackStart(new Fixed(), true, true, 6);

            // buttons

            HBox hboxButtons = new HBox();

            buttonKeyboard = new XDctrButtonWT(ButtonType.OpenKeyboard);
            buttonKeyboard.HeightRequest = 45;
            buttonKeyboard.Clicked += OpenKeyboard;
            hboxButtons.PackStart(buttonKeyboard, false, false, 6);

            hboxButtons.PackStart(new Fixed(), true, false, 6);

            buttonClose = new XDctrButtonWT(ButtonType.Close);
            buttonClose.HeightRequest = 45;
            // Closing asks for confirmation. A Yes answer destroys the window without writing
            // anything, so the caller's plan keeps whatever values it had.
            buttonClose.Clicked += (a) =>
            {
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(40115)) == MessageDG.MessageResponse.Yes)
                {
                    this.Destroy();
                }
            };
            hboxButtons.PackStart(buttonClose, false, false, 6);

            buttonSave = new XDctrButtonWT(ButtonType.Save);
            buttonSave.HeightRequest = 45;
            buttonSave.ButtonClicked += OnButtonSaveClicked;
            hboxButtons.PackStart(buttonSave, false, false, 6);

            mainVBox.PackStart(hboxButtons, false, false, 6);
            
            fix.Put(mainVBox, 0, 0);
            
            // Attaching these handlers only after every widget exists means CheckControls and
            // SetComboAttribMode never run on a half-built form. A criteria change also rebuilds
            // the attribution mode choices.
            comboCriteria.Changed += OnCriteriaChanged;
            comboSelection.Changed += OnNeedToCheckControls;
            comboAttrib.Changed += OnNeedToCheckControls;
        }

        /// <summary>
        /// Removes the selected row from the grid that matches the criteria, then refreshes that
        /// grid. A SelectedRow of -1 means no row is selected, and nothing changes.
        /// </summary>
        private void OnButtonRemoveItem(XDctrButtonWT button)
        {
            if (comboCriteria.Active == 1)
            {
                if (dataGridItems.SelectedRow > -1)
                {
                    dataGridItems.DocumentList.RemoveAt(dataGridItems.SelectedRow);
                    dataGridItems.ReConnectData();
                }
            }
            else if (comboCriteria.Active == 2)
            {
                if (dataGridItemsGroups.SelectedRow > -1)
                {
                    dataGridItemsGroups.DocumentList.RemoveAt(dataGridItemsGroups.SelectedRow);
                    dataGridItemsGroups.ReConnectData();
                }
            }
        }

        /// <summary>
        /// Opens a multi-select search over the global item or group list and adds each picked
        /// entry that is not already in the grid. Items are compared by KeyId, ignoring case, and
        /// groups by Id. For example, if the grid holds "ab1" and the user picks "AB1" and "C2",
        /// only "C2" is added. The grid is refreshed once after the loop.
        /// </summary>
        private void OnButtonAddItemClicked(XDctrButtonWT button) // add item 
        {
            if (comboCriteria.Active == 1)
            {
                QuickListSearchUI<ItemBE> itemQS = new QuickListSearchUI<ItemBE>(this, GlobalVars.GlobalListItemBE, QuickSearchTypes.ItemsMultiSelect, 800, 600);
                List<ItemBE> tempList = itemQS.GetSelectedListItems();

                if (tempList != null && tempList.Count > 0)
                {
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        if (dataGridItems.DocumentList.Find(o => o.KeyId.ToUpper() == tempList[i].KeyId.ToUpper()) == null)
                        {
                            dataGridItems.DocumentList.Add(tempList[i]);
                        }
                    }

                    dataGridItems.ReConnectData();
                }
            }
            else if (comboCriteria.Active == 2)
            {
                QuickListSearchUI<ItemGroupBE> itemQS = new QuickListSearchUI<ItemGroupBE>(this, GlobalVars.GlobalListItemGroups, QuickSearchTypes.ItemGroupsMultiSelect, 800, 600);
                List<ItemGroupBE> tempList = itemQS.GetSelectedListItems();

                if (tempList != null)
                {
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        if (dataGridItemsGroups.DocumentList.Find(o => o.Id == tempList[i].Id) == null)
                        {
                            dataGridItemsGroups.DocumentList.Add(tempList[i]);
                        }
                    }

                    dataGridItemsGroups.ReConnectData();
                }
            }
        }

        /// <summary>
        /// Shows the description for the code in entryId. For items (index 1) the match ignores
        /// case, and a code with no match leaves the label text as it was. For families (index 2)
        /// the text must parse to a positive integer that matches a group Id, otherwise entryId is
        /// cleared. For example, "12a" fails to parse, tempId stays 0 and the text becomes "". That
        /// change fires this handler again, and the final branch then blanks the label.
        /// </summary>
        private void OnEntryIdChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(entryId.Text) && comboCriteria.Active == 1)
            {
                ItemBE itemBE = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId.ToUpper() == entryId.Text.ToUpper());

                if (itemBE != null)
                {
                    labelItemDescription.LabelProp = itemBE.Description;
                }
            }
            else if (!string.IsNullOrEmpty(entryId.Text) && comboCriteria.Active == 2)
            {
                int tempId = 0;
                // TryParse leaves tempId at 0 when it fails, and the check below treats 0 as no
                // group.
                int.TryParse(entryId.Text, out tempId);

                ItemGroupBE itemGroupBE = null;

                if (tempId > 0)
                {
                    itemGroupBE = GlobalVars.GlobalListItemGroups.FirstOrDefault(o => o.Id == tempId);
                }

                if (itemGroupBE != null)
                {
                    labelItemDescription.LabelProp = itemGroupBE.Description;
                }
                else
                {
                    entryId.Text = "";
                }
            }
            else
            {
                labelItemDescription.LabelProp = "";
            }
        }

        /// <summary>
        /// Saving runs only when Validate returns an empty string. Otherwise all problems are shown
        /// in one message and the dialog stays open with its values.
        /// </summary>
        private void OnButtonSaveClicked(object sender, EventArgs args)
        {
            string returnString = Validate();

            if (!string.IsNullOrEmpty(returnString))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(40116) + " : \n\n" + returnString);
            }
            else
            {
                // Widget values are copied into _pointsConfig first. The stored list is then read
                // again, so the other plans keep their current stored values.
                SetObjectValues();
                _configProvider.Get(_pointsControl);

                _pointsConfig.Order = entryOrder.GetInteger();
                _pointsConfig.Description = entryDescription.Text;

                // A priority of zero or less falls back to one past the current count. For
                // example, with four stored plans the plan gets priority 5.
                if (_pointsConfig.Order <= 0)
                {
                    _pointsConfig.Order = _pointsControl.ConfigList.Count + 1;
                }

                // Only a new plan is appended here. An existing plan is swapped in by Id inside
                // the loop below.
                if (_isNew)
                {
                    _pointsControl.ConfigList.Add(_pointsConfig);
                }
                
                // order list
                _pointsControl.ConfigList = _pointsControl.ConfigList.OrderBy(o => o.Order).ToList();
                
                // pendingItems is the shift of 0 or 1 added to the other plans' positions.
                // thisItemOreder marks that the loop has passed the edited plan.
                int pendingItems = 0;
                bool thisItemOreder = false;

                // Renumber every other plan so the edited plan keeps the priority typed for it.
                // Each other plan takes its position among the other plans, pushed down one step
                // once that position reaches the edited plan's priority.
                // Example: stored A=1, B=2, C=3, and a new plan X saved with priority 2. After the
                // add and the sort the list is A1, B2, X2, C3. Then A stays 1, B becomes 2+1=3,
                // X is left at 2, and C becomes 3+1=4. The final sort gives A1, X2, B3, C4.
                for (int i = 0; i < _pointsControl.ConfigList.Count; i ++)
                {
                    // Matching is by Id, not by reference. Once the edited plan is reached,
                    // thisItemOreder stays true and pendingItems is reset, so later plans no
                    // longer count the edited plan's slot in their position.
                    if (_pointsControl.ConfigList[i].Id == _pointsConfig.Id)
                    {
                        thisItemOreder = true;
                        pendingItems = 0;
                    }

                    // For an existing plan, the list entry with the same Id is replaced by the
                    // edited instance, so the saved list carries the new values and the typed
                    // priority.
                    if (!_isNew && _pointsControl.ConfigList[i].Id == _pointsConfig.Id)
                    {
                        _pointsControl.ConfigList[i] = _pointsConfig;
                    }

                    if (_pointsControl.ConfigList[i].Id != _pointsConfig.Id)
                    {
                        // position counts the other plans from 1. Before the edited plan it is i +
                        // 1. After it, it is i, because the edited plan takes one of the earlier
                        // slots. For example, stored A1, B2, C3 with C saved at priority 1: A has
                        // position 1, which is at least 1, so it becomes 2; B becomes 3; C is
                        // replaced. The final order is C1, A2, B3.
                        int position = thisItemOreder ? i : i + 1;

                        if (position >= _pointsConfig.Order)
                        {
                            pendingItems = 1;
                        }

                        _pointsControl.ConfigList[i].Order = position + pendingItems;
                    }
                }

                // A second sort puts the renumbered list in priority order before it is saved.
                _pointsControl.ConfigList = _pointsControl.ConfigList.OrderBy(o => o.Order).ToList();
                
                // The save is followed by DataOperationsManager.OnCreate for both new and edited
                // plans, and then the dialog closes itself.
                _configProvider.Save(_pointsControl);
                DataOperationsManager.OnCreate(_pointsControl);
                this.Destroy();
            }
        }

        /// <summary>
        /// Copies every widget value into _pointsConfig. Each date keeps its calendar day and takes
        /// its time from the combos. The existing hour, minute and second are subtracted, then the
        /// combo indexes are added. For example, a calendar value at 14:35:20 with hour 8 and
        /// minute 30 selected becomes 00:00:00, then 08:30:00.
        /// </summary>
        private void SetObjectValues()
        {
            _pointsConfig.Description = entryDescription.Text;
            _pointsConfig.Order = entryOrder.GetInteger();
            _pointsConfig.Cumulative = checkAllowJoin.Active;
            _pointsConfig.AllowDecimalPoints = checkPermitDecimalPoints.Active;
            _pointsConfig.Active = checkActive.Active;

            _pointsConfig.StartDate = entryFrom.Value;
            _pointsConfig.EndDate = entryTo.Value;

            _pointsConfig.StartDate = _pointsConfig.StartDate.AddHours(-1 * _pointsConfig.StartDate.Hour);
            _pointsConfig.StartDate = _pointsConfig.StartDate.AddMinutes(-1 * _pointsConfig.StartDate.Minute);
            _pointsConfig.StartDate = _pointsConfig.StartDate.AddSeconds(-1 * _pointsConfig.StartDate.Second);

            _pointsConfig.StartDate = _pointsConfig.StartDate.AddHours(comboHourFrom.Active);
            _pointsConfig.StartDate = _pointsConfig.StartDate.AddMinutes(comboMinuteFrom.Active);

            _pointsConfig.EndDate = _pointsConfig.EndDate.AddHours(-1 * _pointsConfig.EndDate.Hour);
            _pointsConfig.EndDate = _pointsConfig.EndDate.AddMinutes(-1 * _pointsConfig.EndDate.Minute);
            _pointsConfig.EndDate = _pointsConfig.EndDate.AddSeconds(-1 * _pointsConfig.EndDate.Second);

            _pointsConfig.EndDate = _pointsConfig.EndDate.AddHours(comboHourTo.Active);
            _pointsConfig.EndDate = _pointsConfig.EndDate.AddMinutes(comboMinuteTo.Active);

            // The criteria are built last and read comboAttrib, comboAttribMode, the points
            // entries and the selection widgets directly.
            SetIPointsCriteriaInPointConfig();
        }

        /// <summary>
        /// Casts the criteria index to PointsConfigCriteriaType and stores the matching criteria
        /// object. It also stores the full name of that object's type in PreCompiledType and sets
        /// IsPreCompiled. An index that matches no case leaves Criteria, PreCompiledType and
        /// IsPreCompiled unchanged.
        /// </summary>
        private void SetIPointsCriteriaInPointConfig()
        {
            _pointsConfig.CriteriaType = (PointsConfigCriteriaType)comboCriteria.Active;
            
            switch (_pointsConfig.CriteriaType)
            {
                case PointsConfigCriteriaType.Header:
                    _pointsConfig.Criteria = GetDefaultHeaderCriteria();
                    _pointsConfig.PreCompiledType = typeof(DefaultHeaderCriteria).ToString();
                    _pointsConfig.IsPreCompiled = true;
                    break;

                case PointsConfigCriteriaType.DetailItemGroup:
                    _pointsConfig.Criteria = GetDefaultDetailsFamilyCriteria();
                    _pointsConfig.PreCompiledType = typeof(DefaultDetailsWithFamilySearchCriteria).ToString();
                    _pointsConfig.IsPreCompiled = true;
                    break;

                case PointsConfigCriteriaType.DetailItem:
                    _pointsConfig.Criteria = GetDefaultDetailsItemCriteria();
                    _pointsConfig.PreCompiledType = typeof(DefaultDetailsWithItemSearchCriteria).ToString();
                    _pointsConfig.IsPreCompiled = true;
                    break;
            }
        }

        /// <summary>
        /// Builds header criteria from the attribution combos and the points entry. EachY takes the
        /// per-each value only for Attrib_Formula and is otherwise set to 0, so a hidden per-each
        /// field is never saved.
        /// </summary>
        private DefaultHeaderCriteria GetDefaultHeaderCriteria()
        {
            DefaultHeaderCriteria defaultHeaderCriteria = new DefaultHeaderCriteria();

            defaultHeaderCriteria.FormulaBase = (FormulaBaseEnum)comboAttrib.Active;
            defaultHeaderCriteria.DocumentField = (DocumentFieldsEnum)comboAttribMode.Active;
            defaultHeaderCriteria.PointsBase = entryPoints.GetDecimal();

            if (defaultHeaderCriteria.FormulaBase == FormulaBaseEnum.Attrib_Formula)
            {
                defaultHeaderCriteria.EachY = entryPointsForEach.GetDecimal();
            }
            else
            {
                defaultHeaderCriteria.EachY = 0;
            }
            return defaultHeaderCriteria;
        }

        /// <summary>
        /// Builds family detail criteria. In list mode (index 0) SearchPool is the group grid's own
        /// DocumentList. In single mode it is a new list holding the group whose Id equals entryId
        /// as an integer, or nothing when no group matches. EachY is set only for Attrib_Formula;
        /// otherwise it keeps the new object's initial value.
        /// </summary>
        private DefaultDetailsWithFamilySearchCriteria GetDefaultDetailsFamilyCriteria()
        {
            DefaultDetailsWithFamilySearchCriteria defaultDetailsFamilyCriteria = new DefaultDetailsWithFamilySearchCriteria();

            if (comboSelection.Active == 0)
            {
                defaultDetailsFamilyCriteria.SearchType = SearchTypeEnum.MultiSelect;
                defaultDetailsFamilyCriteria.SearchPool = dataGridItemsGroups.DocumentList;
            }
            else
            {
                defaultDetailsFamilyCriteria.SearchType = SearchTypeEnum.SingleSelect;
                defaultDetailsFamilyCriteria.SearchPool = new List<ItemGroupBE>();

                ItemGroupBE tempItemGroup = GlobalVars.GlobalListItemGroups.FirstOrDefault(a => a.Id == entryId.GetInteger());

                if (tempItemGroup != null)
                {
                    defaultDetailsFamilyCriteria.SearchPool.Add(tempItemGroup);
                }
            }

            defaultDetailsFamilyCriteria.FormulaBase = (FormulaBaseEnum)comboAttrib.Active;
            defaultDetailsFamilyCriteria.DetailField = (DetailFieldsEnum)comboAttribMode.Active;
            defaultDetailsFamilyCriteria.PointsBase = entryPoints.GetDecimal();

            if (defaultDetailsFamilyCriteria.FormulaBase == FormulaBaseEnum.Attrib_Formula)
            {
                defaultDetailsFamilyCriteria.EachY = entryPointsForEach.GetDecimal();
            }

            return defaultDetailsFamilyCriteria;
        }

        /// <summary>
        /// Builds item detail criteria the same way as the family version. Single mode matches
        /// entryId to an item KeyId, ignoring case, so "ab1" finds "AB1".
        /// </summary>
        private DefaultDetailsWithItemSearchCriteria GetDefaultDetailsItemCriteria()
        {
            DefaultDetailsWithItemSearchCriteria defaultDetailsFamilyCriteria = new DefaultDetailsWithItemSearchCriteria();

            if (comboSelection.Active == 0)
            {
                defaultDetailsFamilyCriteria.SearchType = SearchTypeEnum.MultiSelect;
                defaultDetailsFamilyCriteria.SearchPool = dataGridItems.DocumentList;
            }
            else
            {
                defaultDetailsFamilyCriteria.SearchType = SearchTypeEnum.SingleSelect;
                defaultDetailsFamilyCriteria.SearchPool = new List<ItemBE>();
                
                ItemBE tempItem = GlobalVars.GlobalListItemBE.FirstOrDefault(a => a.KeyId.ToUpper() == entryId.Text.ToUpper());

                if (tempItem != null)
                {
                    defaultDetailsFamilyCriteria.SearchPool.Add(tempItem);
                }
            }

            defaultDetailsFamilyCriteria.FormulaBase = (FormulaBaseEnum)comboAttrib.Active;
            defaultDetailsFamilyCriteria.DetailField = (DetailFieldsEnum)comboAttribMode.Active;
            defaultDetailsFamilyCriteria.PointsBase = entryPoints.GetDecimal();

            if (defaultDetailsFamilyCriteria.FormulaBase == FormulaBaseEnum.Attrib_Formula)
            {
                defaultDetailsFamilyCriteria.EachY = entryPointsForEach.GetDecimal();
            }

            return defaultDetailsFamilyCriteria;
        }

        /// <summary>
        /// Collects every problem into one string, one line per problem, each starting with "- ".
        /// An empty result means the form is valid. The checks do not stop at the first failure, so
        /// an empty description together with an end before the start gives two lines.
        /// </summary>
        private string Validate()
        {
            string toReturn = "";
            DateTime StartDate;
            DateTime EndDate;

            // The period is checked as the calendar day plus the selected hour and minute, with
            // the time of day stripped as in SetObjectValues.
            StartDate = entryFrom.Value.Date;
            StartDate = StartDate.AddHours(comboHourFrom.Active);
            StartDate = StartDate.AddMinutes(comboMinuteFrom.Active);

            EndDate = entryTo.Value.Date;
            EndDate = EndDate.AddHours(comboHourTo.Active);
            EndDate = EndDate.AddMinutes(comboMinuteTo.Active);

            if (string.IsNullOrEmpty(entryDescription.Text))
            {
                toReturn += "- " + Language.Translate(40117) + " \n"; // Defina uma descrição para o Plano de Pontos
            }

            if (entryOrder.GetInteger() <= 0)
            {
                toReturn += "- " + Language.Translate(40118) + " \n"; // Defina uma prioridade para o Plano de Pontos
            }

            // Only a start later than the end is rejected. Equal start and end times pass.
            if (StartDate.CompareTo(EndDate) > 0)
            {
                toReturn += "- " + Language.Translate(40119) + " \n"; // A data de início tem que ser menor que a data de fim
            }

            // The default branch covers any index outside 0 to 2, such as -1 when no criteria
            // entry is selected.
            switch (comboCriteria.Active)
            {
                case 1:
                    if (comboSelection.Active == 0)
                    {
                        if (dataGridItems.DocumentList == null || dataGridItems.DocumentList.Count <= 0)
                        {
                            toReturn += "- " + Language.Translate(40120) + "\n"; // Defina pelo menos 1 artigo
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(entryId.Text))
                        {
                            toReturn += "- " + Language.Translate(40121) + "\n"; // Defina o artigo
                        }
                        else if (GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId.ToUpper() == entryId.Text.ToUpper()) == null)
                        {
                            toReturn += "- " + Language.Translate(40122) + "\n"; // O artigo não existe
                        }
                    }
                    break;

                case 2:
                    if (comboSelection.Active == 0)
                    {
                        if (dataGridItemsGroups.DocumentList == null || dataGridItemsGroups.DocumentList.Count <= 0)
                        {
                            toReturn += "- " + Language.Translate(40123) + "\n"; // Defina pelo menos 1 famíla de artigos
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(entryId.Text))
                        {
                            toReturn += "- " + Language.Translate(40124) + "\n"; // Defina a família de artigos
                        }
                        else if (GlobalVars.GlobalListItemGroups.FirstOrDefault(o => o.Id == entryId.GetInteger()) == null)
                        {
                            toReturn += "- " + Language.Translate(40125) + "\n"; // A Família de artigos não existe
                        }
                    }
                    break;

                case 0:
                    break;

                default:
                    toReturn += "- " + Language.Translate(40126) + "\n"; // Defina um critério para o cálculo da atribuição
                    break;
            }
            if (entryPoints.GetDecimal() <= 0)
            {
                toReturn += "- " + Language.Translate(40127) + "\n"; // Defina a pontuação a atribuir
            }

            // comboAttrib has two entries, so this means index 1, which is also the only case
            // where CheckControls shows the per-each field.
            if (comboAttrib.Active > 0)
            {
                if (entryPointsForEach.GetDecimal() <= 0)
                {
                    toReturn += "- " + Language.Translate(40128) + "\n"; // Defina a pontuação a atribuir por cada valor de fórmula
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Copies a stored plan into the widgets. comboCriteria is set before comboAttribMode
        /// because changing the criteria fires OnCriteriaChanged, which rebuilds comboAttribMode
        /// and resets it to 0. Setting the mode afterwards keeps the stored field. Setting entryId
        /// later also fires OnEntryIdChanged, which then uses the already-loaded criteria to show
        /// the description.
        /// </summary>
        private void LoadObjectValues()
        {
            entryDescription.Text = _pointsConfig.Description;
            entryOrder.Text = _pointsConfig.Order.ToString();
            checkAllowJoin.Active = _pointsConfig.Cumulative;
            checkPermitDecimalPoints.Active = _pointsConfig.AllowDecimalPoints;
            checkActive.Active = _pointsConfig.Active;

            entryFrom.Value = _pointsConfig.StartDate;
            entryTo.Value = _pointsConfig.EndDate;

            // The combo indexes equal hours and minutes, so a stored start of 08:30 selects index
            // 8 and index 30.
            comboHourFrom.Active = _pointsConfig.StartDate.Hour;
            comboMinuteFrom.Active = _pointsConfig.StartDate.Minute;

            comboHourTo.Active = _pointsConfig.EndDate.Hour;
            comboMinuteTo.Active = _pointsConfig.EndDate.Minute;
            
            comboCriteria.Active = (int)_pointsConfig.CriteriaType;
            
            switch (_pointsConfig.CriteriaType)
            {
                case PointsConfigCriteriaType.Header:
                    DefaultHeaderCriteria defaultHeaderCriteria = _pointsConfig.Criteria as DefaultHeaderCriteria;

                    if (defaultHeaderCriteria != null)
                    {
                        comboAttrib.Active = (int)defaultHeaderCriteria.FormulaBase;
                        comboAttribMode.Active = (int)defaultHeaderCriteria.DocumentField;
                        entryPoints.Text = defaultHeaderCriteria.PointsBase.ToString();

                        if (defaultHeaderCriteria.FormulaBase == FormulaBaseEnum.Attrib_Formula)
                        {
                            entryPointsForEach.Text = defaultHeaderCriteria.EachY.ToString();
                        }
                        else
                        {
                            // When the formula is not Attrib_Formula, the per-each entry shows 0,
                            // the same value the header builder saves.
                            entryPointsForEach.Text = "0";
                        }
                    }
                    
                break;

                case PointsConfigCriteriaType.DetailItemGroup:
                    DefaultDetailsWithFamilySearchCriteria defaultDetailWithFamilyCriteria = _pointsConfig.Criteria as DefaultDetailsWithFamilySearchCriteria;

                    if (defaultDetailWithFamilyCriteria != null)
                    {
                        comboSelection.Active = (int)defaultDetailWithFamilyCriteria.SearchType;
                        comboAttrib.Active = (int)defaultDetailWithFamilyCriteria.FormulaBase;
                        comboAttribMode.Active = (int)defaultDetailWithFamilyCriteria.DetailField;
                        entryPoints.Text = defaultDetailWithFamilyCriteria.PointsBase.ToString();

                        if (defaultDetailWithFamilyCriteria.SearchType == SearchTypeEnum.SingleSelect)
                        {
                            // In single-select mode the first element of SearchPool is the chosen
                            // family, and its Id goes into entryId.
                            entryId.Text = defaultDetailWithFamilyCriteria.SearchPool[0].Id.ToString();
                        }
                        else if (defaultDetailWithFamilyCriteria.SearchPool != null)
                        {
                            // In list mode the grid's list is replaced with the stored pool and
                            // redrawn.
                            dataGridItemsGroups.ModifyList(defaultDetailWithFamilyCriteria.SearchPool);
                            dataGridItemsGroups.ReConnectData();
                        }

                        if (defaultDetailWithFamilyCriteria.FormulaBase == FormulaBaseEnum.Attrib_Formula)
                        {
                            entryPointsForEach.Text = defaultDetailWithFamilyCriteria.EachY.ToString();
                        }
                        else
                        {
                            entryPointsForEach.Text = "0";
                        }
                    }
                    
                break;

                case PointsConfigCriteriaType.DetailItem:
                    DefaultDetailsWithItemSearchCriteria defaultDetailWithItemCriteria = _pointsConfig.Criteria as DefaultDetailsWithItemSearchCriteria;

                    if (defaultDetailWithItemCriteria != null)
                    {
                        comboSelection.Active = (int)defaultDetailWithItemCriteria.SearchType;
                        comboAttrib.Active = (int)defaultDetailWithItemCriteria.FormulaBase;
                        comboAttribMode.Active = (int)defaultDetailWithItemCriteria.DetailField;
                        entryPoints.Text = defaultDetailWithItemCriteria.PointsBase.ToString();

                        if (defaultDetailWithItemCriteria.SearchType == SearchTypeEnum.SingleSelect)
                        {
                            // In single-select mode the first pool element's KeyId fills entryId,
                            // which triggers the description lookup for items.
                            entryId.Text = defaultDetailWithItemCriteria.SearchPool[0].KeyId;
                        }
                        else if (defaultDetailWithItemCriteria.SearchPool != null)
                        {
                            dataGridItems.ModifyList(defaultDetailWithItemCriteria.SearchPool);
                            dataGridItems.ReConnectData();
                        }

                        if (defaultDetailWithItemCriteria.FormulaBase == FormulaBaseEnum.Attrib_Formula)
                        {
                            entryPointsForEach.Text = defaultDetailWithItemCriteria.EachY.ToString();
                        }
                        else
                        {
                            entryPointsForEach.Text = "0";
                        }
                    }
                break;
            }
        }
        #endregion

        #region oncriteria

        /// <summary>
        /// A criteria change first rebuilds the attribution mode choices, because header and detail
        /// criteria use different field lists, and then updates which widgets are visible.
        /// </summary>
        private void OnCriteriaChanged(object sender, EventArgs e)
        {
            SetComboAttribMode();
            CheckControls();
        }

        private void OnNeedToCheckControls(object sender, EventArgs e)
        {
            CheckControls();
        }

        /// <summary>
        /// Applies the visibility rules. Criteria 1 or 2 shows the selection notebook with a
        /// matching tab title, and any other index hides it. Selection index 1 shows the
        /// single-code row and hides the list. Any other selection shows the list with only the
        /// grid that matches the criteria. The per-each label and entry are visible only when
        /// comboAttrib is at index 1.
        /// </summary>
        public void CheckControls()
        {
            switch (comboCriteria.Active)
            {
                case 1:
                    notebookItems.Visible = true;
                    notebookItems.Tabs[0].TabTitle = Language.Translate(40129); // Seleção de produtos
                    if (comboSelection.Active == 1)
                    {
                        vboxItems.Visible = true;
                        vboxItemsList.Visible = false;
                        dataGridItems.Visible = false;
                        dataGridItemsGroups.Visible = false;
                    }
                    else
                    {
                        vboxItems.Visible = false;
                        vboxItemsList.Visible = true;
                        dataGridItems.Visible = true;
                        dataGridItemsGroups.Visible = false;
                    }
                    break;
                case 2:
                    notebookItems.Visible = true;
                    notebookItems.Tabs[0].TabTitle = Language.Translate(40130); // Seleção de famílias de produtos
                    if (comboSelection.Active == 1)
                    {
                        vboxItems.Visible = true;
                        vboxItemsList.Visible = false;
                        dataGridItems.Visible = false;
                        dataGridItemsGroups.Visible = false;
                    }
                    else
                    {
                        vboxItems.Visible = false;
                        vboxItemsList.Visible = true;
                        dataGridItems.Visible = false;
                        dataGridItemsGroups.Visible = true;
                    }
                    break;
                default:
                    notebookItems.Visible = false;
                    break;
            }

            if (comboAttrib.Active == 1)
            {
                labelEntryPointsForEach.Visible = true;
                entryPointsForEach.Visible = true;
            }
            else
            {
                labelEntryPointsForEach.Visible = false;
                entryPointsForEach.Visible = false;
            }
        }

        /// <summary>
        /// Rebuilds the attribution mode list for the current criteria. The null check lets the
        /// method run safely before comboAttribMode exists. Clear also removes the cell renderers,
        /// so a new text renderer and a string ListStore are attached before AppendText adds
        /// entries. The header criteria get four document totals and the detail criteria get five
        /// price or cost fields. The index is cast to DocumentFieldsEnum or DetailFieldsEnum, so
        /// the entry order must match those enums.
        /// </summary>
        private void SetComboAttribMode()
        {
            if (comboAttribMode == null)
            {
                return;
            }

            comboAttribMode.Clear();

            CellRendererText cell = new CellRendererText();
            comboAttribMode.PackStart(cell, false);
            comboAttribMode.AddAttribute(cell, "text", 0);

            ListStore store = new ListStore(typeof(string));
            comboAttribMode.Model = store;

            if (comboCriteria.Active == 0)
            {
                comboAttribMode.AppendText(Language.Translate(30834)); // Total Venda
                comboAttribMode.AppendText(Language.Translate(10390)); // Total
                comboAttribMode.AppendText(Language.Translate(30833)); // Total Líquido
                comboAttribMode.AppendText(Language.Translate(32041)); // Total Sem IVA
            }
            else
            {
                comboAttribMode.AppendText(Language.Translate(36926)); // PVP
                comboAttribMode.AppendText(Language.Translate(36927)); // PVP S/ IVA
                comboAttribMode.AppendText(Language.Translate(36928)); // PVP C/ IVA
                comboAttribMode.AppendText(Language.Translate(36929)); // CMP
                comboAttribMode.AppendText(Language.Translate(36930)); // CMP S/IVA
            }

            // Every rebuild selects the first entry, so LoadObjectValues must set the stored mode
            // after the criteria.
            comboAttribMode.Active = 0;
        }

        /// <summary>
        /// The search button works only in single-code mode. The item search returns a code, and an
        /// empty string means nothing was chosen. The family window is shown without blocking, and
        /// its chosen Id is read when that window is destroyed. entryId is updated only for an Id
        /// above 0, and that update then fires the description lookup.
        /// </summary>
        protected void OnButtonSearchItemClicked(object sender, EventArgs args)
        {
            if (comboCriteria.Active == 1 && comboSelection.Active == 1)
            {
                ItemSearchUI itemSearchUI = new ItemSearchUI(this, "", false, false);
                string item = itemSearchUI.SelectItem();

                if (item != "")
                {
                    entryId.Text = item;
                }
            }
            else if (comboCriteria.Active == 2 && comboSelection.Active == 1)
            {
                ItemGroupUI itemGroupUI;

                itemGroupUI = new ItemGroupUI(this);
                itemGroupUI.TransientFor = this;
                itemGroupUI.Modal = true;
                itemGroupUI.ShowAll();
                itemGroupUI.Destroyed += delegate(object a, EventArgs b)
                {
                    if (itemGroupUI.CurrentItemGroupId > 0)
                    {
                        entryId.Text = itemGroupUI.CurrentItemGroupId.ToString();
                    }
                };
            }
        }
        #endregion

        #region keyboard

        /// <summary>
        /// On each focus-in the keyboard button is first disabled. It is enabled again, and the
        /// sender is recorded, only when the sender's exact type is EntryXD, TextView or
        /// FormatedEntryWT and it has focus. Because the type must match exactly, subclasses do not
        /// count.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            buttonKeyboard.Sensitive = false;

            if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
            {
                currentFocusedObject = sender;
                buttonKeyboard.Sensitive = true;
            }

            if (sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
            {
                currentFocusedObject = sender;
                buttonKeyboard.Sensitive = true;
            }

            if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
            {
                currentFocusedObject = sender;
                buttonKeyboard.Sensitive = true;
            }
        }
        /// <summary>
        /// Opens a keyboard for the last focused widget. A Text-format EntryXD gets the on-screen
        /// keyboard, which receives the entry by ref. Other EntryXD formats get a numeric keypad,
        /// and its result replaces the whole text, so an entry holding "12" becomes "7.5" when 7.5
        /// is returned. A TextView gets the text keyboard as a modal window.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    EntryXD entryToFocus = currentFocusedObject as EntryXD;

                    if (entryToFocus.Format == EntryXD.FormatType.Text)
                    {
                        EntryXD eXD = currentFocusedObject as EntryXD;
                        KeyboardWT nKD = new KeyboardWT(this, ref eXD, false);
                    }
                    else
                    {
                        XDctrNumericKeyboardWT nKD = new XDctrNumericKeyboardWT(this, "", false, "");
                        decimal valueToReturn = (decimal)nKD.Run();

                        entryToFocus.Text = valueToReturn.ToString();
                    }
                }
                else if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
                {
                    Gtk.TextView tVO = currentFocusedObject as Gtk.TextView;
                    KeyboardWT nKD = new KeyboardWT(this, ref tVO, false, true);
                    nKD.Modal = true;
                }
            }
        }

        #endregion
    }
}
