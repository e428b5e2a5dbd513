/*
 * Edits discount-offer records in a modal window: a top grid lists the stored offers, either the
 * ladies-night set or the full set depending on the constructor flag, and the form below edits one
 * offer with its included items and groups and its excluded items, groups and bars. Activating a
 * grid row copies that offer into the form through LoadCurrentItem. Save runs Validate, then
 * UpdateCurrentItem writes the form and the five small grids back into _currentOffer, and the
 * offer's Id decides between DbUpdate and DbInsert on the controller. Id lists are stored as
 * bracketed, comma-joined strings such as "[12],[15]", built by GetColumn1 and GetGroupsId and
 * parsed back by GetListFrom, and chosen groups are widened to include every descendant group.
 * Groups are picked in a modal tree dialog whose nodes are matched back to groups by hash code,
 * and a keyboard button fills whichever entry last took focus.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gtk;
using HollyLibrary;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace XRest
{
    /// <summary>
    /// Top-level modal window that is both the list of offers and their editor. Which controls
    /// exist depends on the mode flag given to the constructor, and every mode-dependent method
    /// branches on that same flag so that it never touches a control that was not built.
    /// </summary>
    public class XConfigOfferSystemUI : Window
    {
        #region Components

        /// <summary>
        /// Grid of whole offers; its rows are loaded once in MyBuild and afterwards changed locally
        /// with AddDocument and RemoveDocument rather than reloaded from the controller.
        /// </summary>
        private DataGridList<XConfigOfferSystemBE> geralDataGrid;

        /// <summary>
        /// Tree of item groups shown inside the group selector dialog; it is recreated every time
        /// ShowGroupSelector opens the dialog.
        /// </summary>
        private HTreeView htreeview1;

        /// <summary>
        /// Two-string row shared by all five small grids. Column1 holds the key (item KeyId, group
        /// Id or bar id) and is the value checked for duplicates and joined into the stored
        /// strings; Column2 holds the description, which is left empty for bars.
        /// </summary>
        public struct SmallStruct
        {
            public string Column1 { get; set; }
            public string Column2 { get; set; }
        }
        
        /// <summary>
        /// Included items of the offer; its Column1 values become ItemKeyId on save.
        /// </summary>
        private DataGridList<SmallStruct> itemsDataGrid;
        /// <summary>
        /// Included groups; on save they are expanded with their descendants into GroupId.
        /// </summary>
        private DataGridList<SmallStruct> groupsDataGrid;
        /// <summary>
        /// Excluded items, saved into ExcludedItems.
        /// </summary>
        private DataGridList<SmallStruct> exItemsDataGrid;
        /// <summary>
        /// Excluded groups, expanded with their descendants into ExcludedGroups.
        /// </summary>
        private DataGridList<SmallStruct> exGroupsDataGrid;
        /// <summary>
        /// Excluded bars, single column, saved into ExcludedBars.
        /// </summary>
        private DataGridList<SmallStruct> exBarsDataGrid;


        /// <summary>
        /// Dialog built by ShowGroupSelector; kept in a field so the tree's row activation handler
        /// can close it.
        /// </summary>
        private Dialog groupSelectorWin;
        
        #endregion

        #region Form Elements

        /// <summary>
        /// entryDescription, entryNumberCounter, comboTypes and their labels are only created in
        /// general mode and stay null in ladies-night mode, so every use of them is guarded by a
        /// _ladiesNight check.
        /// </summary>
        EntryXD entryDescription;
        EntryXD entryMaxValue;     
        EntryXD entryNumberCounter;
        EntryXD entryMaxQnt;   
        EntryXD entryPlafond;
        /// <summary>
        /// Row index of this combo is used directly as an index into SeriesList.
        /// </summary>
        ComboBox comboSerie;  
        ComboBox comboTypes;  
        Label lbSerie; 
        Label lbNumberCounter;
        Label lbMaxValue;
        Label lbMaxQnt;
        Label lbTypes;
        Label lbDescription;
        /// <summary>
        /// Active state of the offer, written to and read from the offer's Active property.
        /// </summary>
        CheckButton cbActiveOffer;  
        /// <summary>
        /// Written to and read from ExcessPlafond; it exists in both modes.
        /// </summary>
        CheckButton cbExcessPlafond;

        /// <summary>
        /// Filler packed with expand and fill at the bottom of the field column so the spare height
        /// goes to it and the fields stay at the top.
        /// </summary>
        private Fixed fixed1;
        /// <summary>
        /// Spacer in the bottom button row; Box.Add packs it with expand, so it takes the spare
        /// width and pushes Exit and Save to the right.
        /// </summary>
        private Fixed fixed3;

        /// <summary>
        /// The Name strings given to these ten add/remove buttons are what OnAddButtonClicked and
        /// OnRemoveButtonClicked compare against, so a name change here must be repeated there.
        /// </summary>
        private XDctrButtonWT btAddDrink;
        private XDctrButtonWT btRemoveDrink;
        private XDctrButtonWT btAddGroup;
        private XDctrButtonWT btRemoveGroup;

        private XDctrButtonWT exBtAddDrink;
        private XDctrButtonWT exBtRemoveDrink;
        private XDctrButtonWT exBtAddGroup;
        private XDctrButtonWT exBtRemoveGroup;
        private XDctrButtonWT exBtAddBar;
        private XDctrButtonWT exBtRemoveBars;

        XDctrButtonWT btDelete;
        XDctrButtonWT btNew;
        XDctrButtonWT btExit;
        XDctrButtonWT btSave;

        #endregion
        
        #region Private Properties
        
        /// <summary>
        /// Fixed at construction; chooses the grid's data source and columns, which fields are
        /// built and, on save, forces the offer type to Ladies_Night.
        /// </summary>
        private bool _ladiesNight;
        private Window _parentWin;
        /// <summary>
        /// Business controller obtained through GetInstance; used for loading, inserting, updating
        /// and deleting offers.
        /// </summary>
        private XConfigOfferSystemBO _controler;
        /// <summary>
        /// Offer currently being edited. It starts with Id -1 and ClearData sets it to a fresh
        /// offer with Id 0; IdExists only reports positive ids found in the grid, so both starting
        /// values lead Save to insert.
        /// </summary>
        private XConfigOfferSystemBE _currentOffer;
        /// <summary>
        /// Result slot of the group selector: LoadTree sets it to a root placeholder with Id 0 and
        /// the confirm or row-activation handler overwrites it with the chosen group.
        /// </summary>
        private ItemGroupBE _itemGroup;
        /// <summary>
        /// Top-level groups returned by GetTreeList(-1) while the tree is built.
        /// </summary>
        private List<ItemGroupBE> _dtItems;
        /// <summary>
        /// Flat list of every group put into the tree, each carrying the hash code of its node in
        /// TreeHash, so a selected node can be mapped back to its group.
        /// </summary>
        private List<ItemGroupBE> _currentList;
        /// <summary>
        /// Reference to GlobalVars.GlobalListItemGroups taken in the constructor; used to find
        /// descendant groups and to turn stored group strings back into rows.
        /// </summary>
        private List<ItemGroupBE> _AllGroups;
        private ItemGroupBO _itemGroupControl = new ItemGroupBO();
        /// <summary>
        /// Series sorted by Id; entry i is the series shown on row i of comboSerie, so the two must
        /// be filled together by LoadCardSeries.
        /// </summary>
        private List<SeriesDiscountBE> SeriesList;
        /// <summary>
        /// Last EntryXD or TextView that received focus; OpenKeyboard writes into it.
        /// </summary>
        private object currentFocusedObject;
        /// <summary>
        /// Disabled and enabled by ActivateKeyboard depending on which widget took focus.
        /// </summary>
        private XDctrButtonWT keyboardButton;

        #endregion

        #region Hotel Window

        /// <summary>
        /// Stores the parent and mode, starts from an unsaved offer and builds the whole layout;
        /// _ladiesNight has to be assigned before MyBuild runs because the build branches on it.
        /// </summary>
        public XConfigOfferSystemUI(Window ParentWin, bool LadiesNight) : base(WindowType.Toplevel)
        {
            _parentWin = ParentWin;
            _ladiesNight = LadiesNight;
            _controler = XConfigOfferSystemBO.GetInstance();
            _currentOffer = new XConfigOfferSystemBE();
            // Id -1 is not positive, so a save without first activating a row goes down the insert
            // path.
            _currentOffer.Id = -1;
            // Taken before MyBuild so the group lookups made later always see the global group
            // list.
            _AllGroups = GlobalVars.GlobalListItemGroups;

            
            // Undecorated, non-resizable modal dialog kept above the parent window.
            Modal = true;
            this.Decorated = false;
            this.Parent = _parentWin;
            this.TransientFor = _parentWin;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.Resizable = false;
            // Size is derived from a 1024x768 design through the ViewUtils scaling helpers.
            WidthRequest = ViewUtils.scale(1024);
            HeightRequest = ViewUtils.scaleHeight(768);
            WindowPosition = WindowPosition.CenterOnParent;
            // The title text depends on the mode.
            if (_ladiesNight)
            {
                Title = Language.Translate(13538);
            }
            else
            {
                Title = Language.Translate(212);
            }
 
            // Builds controls, wires events and shows the window.
            this.MyBuild();
        }

        /// <summary>
        /// Builds the layout top to bottom: the offers grid, a notebook with an offer-data tab and
        /// an exclusions tab, then the bottom button row, all placed on a background Fixed. It also
        /// fills SeriesList through LoadCardSeries and ends by wiring the events, so everything
        /// that the handlers use exists once it returns.
        /// </summary>
        protected virtual void MyBuild()
        {
            // Each column spec is a comma-joined string of a translated header, the bound property
            // name and an alignment, sometimes followed by a width and a format; col1 is the
            // single-column spec used by the bars grid.
            string[] col1 = new string[] { Language.Translate(2071) + ",Column1,left" };
            // Key and description columns bound to SmallStruct.Column1 and Column2; dg is used by
            // both item grids and dg2 by both group grids.
            string[] dg = new string[]
            {
                Language.Translate(900) + ",Column1,left",
                Language.Translate(1102) + ",Column2,left"
            };
            string[] dg2 = new string[]
            {
                Language.Translate(10353) + ",Column1,left",
                Language.Translate(1102) + ",Column2,left"
            };
            
            // Full offer columns used in general mode, including the stored id strings and
            // MaxItemValue with the N2 format.
            string[] dc = new string[]
            {
                "ID,Id,left",
                Language.Translate(1102) + ",Description,Left",
                Language.Translate(1101) + ",Number,right",
                Language.Translate(4039) + ",StringType,left",
                Language.Translate(900) + ",ItemKeyId,right,110",
                Language.Translate(10353) + ",GroupId,right,110",
                Language.Translate(5001) + ",SerieId,right",
                Language.Translate(214) + ",MaxItemValue,right,0,N2",
                Language.Translate(215) + ",ExcludedItems,right,140",
                Language.Translate(216) + ",ExcludedGroups,right,140",
                Language.Translate(217) + ",ExcludedBars,right,140"
            };

            // Ladies-night columns leave out Description, Number and StringType; UpdateCurrentItem
            // stores an empty description and a zero number in that mode.
            string[] NwNightLifeDg = new string[]
            {
                "ID,Id,left",
                Language.Translate(900) + ",ItemKeyId,right,110",
                Language.Translate(10353) + ",GroupId,right,110",
                Language.Translate(5001) + ",SerieId,right",
                Language.Translate(214) + ",MaxItemValue,left",
                Language.Translate(215) + ",ExcludedItems,right,140",
                Language.Translate(216) + ",ExcludedGroups,right,140",
                Language.Translate(217) + ",ExcludedBars,right,140"
            };

            // Vertical stack of the offers grid, the editor notebook and the button row.
            VBox mainVbox = new VBox();
            mainVbox.Spacing = 12;
            mainVbox.BorderWidth = 3;

            //GERAL OFFERS ========
            NotebookXD ntbkGeral = new NotebookXD();
            ntbkGeral.CanFocus = true;
            // Grid data comes from a different controller query in each mode; later inserts and
            // deletes update this grid directly instead of re-querying.
            if (_ladiesNight)
            {
                 geralDataGrid = new DataGridList<XConfigOfferSystemBE>(_controler.GetAllLadiesNightOffers(), NwNightLifeDg);
            }
            else
            {
                geralDataGrid = new DataGridList<XConfigOfferSystemBE>(_controler.GetAllOfferAdvance(), dc);
            }

            geralDataGrid.HeightRequest = 200;
            // Rows can be sorted and reordered by the user.
            geralDataGrid.SetSortableAndReordenable(true, true);
            geralDataGrid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
            ntbkGeral.AddNewTab(Language.Translate(15020), null, geralDataGrid);
            mainVbox.Add(ntbkGeral);
            ((Box.BoxChild)mainVbox[ntbkGeral]).Position = 0;
            ((Box.BoxChild)mainVbox[ntbkGeral]).Expand = false;
            ((Box.BoxChild)mainVbox[ntbkGeral]).Fill = false;

            //=====================

            //ADD/DELETE OFFERS ======
            #region OfferCRUD


            NotebookXD NTBK = new NotebookXD();
            // Notebook with two tabs: the offer's data with its included items and groups, and the
            // exclusions.
            NTBK.CanFocus = true;
            NTBK.BackgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
            
            // MAIN HBOX
            HBox MainHbox = new HBox();
            MainHbox.Spacing = 6;
            MainHbox.BorderWidth = 3;

            //CHECK BUTTON & CMBSERIE
            VBox vbxCheck = new VBox();
            vbxCheck.Spacing = 6;
            // The checkbox's first child is taken as its Label so the skin font colour can be
            // applied.
            cbActiveOffer = new CheckButton(Language.Translate(12001));
            SkinUtilsUI.Font.SetLabelFontColor(cbActiveOffer.Children[0] as Label, "");
            vbxCheck.PackStart(cbActiveOffer,false,false,0);

            // The type selector is only built in general mode; in ladies-night mode the type is
            // fixed on save.
            if (!_ladiesNight)
            {
                HBox TypesHbox = new HBox(false, 6);
                lbTypes = new Label();
                lbTypes.LabelProp = Language.Translate(4039);
                lbTypes.Xalign = 0;
                lbTypes.WidthRequest = (ViewUtils.scale(60));
                SkinUtilsUI.Font.SetLabelFont(lbTypes);
                TypesHbox.PackStart(lbTypes, false, false, 0);
                
                // Combo rows come from LoadTypes; row 0 and row 1 are mapped to offer types in
                // UpdateCurrentItem and back in LoadCurrentItem.
                comboTypes = new ComboBox(LoadTypes());
                TypesHbox.PackStart(comboTypes, true, true, 0);
                vbxCheck.PackStart(TypesHbox, false, false, 0);
                
            }

            HBox serieHbox = new HBox(false, 6);
            lbSerie = new Label();
            lbSerie.LabelProp = Language.Translate(10449);
            lbSerie.Xalign = 0;
            lbSerie.WidthRequest = (ViewUtils.scale(60));
            SkinUtilsUI.Font.SetLabelFont(lbSerie);
            serieHbox.PackStart(lbSerie, false, false, 0);
            // LoadCardSeries fills SeriesList as a side effect, which keeps combo rows and list
            // entries in the same order.
            comboSerie = new ComboBox(LoadCardSeries());
            serieHbox.PackStart(comboSerie, true, true, 0);
            vbxCheck.PackStart(serieHbox, false, false, 0);

            // Description and counter fields exist only in general mode.
            if (!_ladiesNight)
            {
                HBox DescriptionHbox = new HBox(false, 6);
                lbDescription = new Label();
                lbDescription.LabelProp = Language.Translate(1102);
                lbDescription.Xalign = 0;
                lbDescription.WidthRequest = (ViewUtils.scale(60));
                SkinUtilsUI.Font.SetLabelFont(lbDescription);
                DescriptionHbox.PackStart(lbDescription, false, false, 0);
                entryDescription = new EntryXD();
                entryDescription.CanFocus = true;
                // Every editable entry registers ActivateKeyboard so the keyboard button knows
                // which entry to fill.
                entryDescription.FocusInEvent += ActivateKeyboard;                
                DescriptionHbox.PackStart(entryDescription, true, true, 0);
                vbxCheck.PackStart(DescriptionHbox, false, false, 0);
                
                HBox NumberCounterHbox = new HBox(false, 6);
                lbNumberCounter = new Label();
                lbNumberCounter.LabelProp = Language.Translate(218);
                lbNumberCounter.WidthRequest = ( ViewUtils.scale(100));
                lbNumberCounter.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbNumberCounter);
                NumberCounterHbox.PackStart(lbNumberCounter, false, false, 0);
                entryNumberCounter = new EntryXD();
                entryNumberCounter.WidthRequest = (ViewUtils.scale(110));
                entryNumberCounter.CanFocus = true;
                // Integer-only and non-negative; Validate additionally rejects zero.
                entryNumberCounter.Format = EntryXD.FormatType.Integer;
                entryNumberCounter.AcceptsNegativeSignal = false;
                entryNumberCounter.FocusInEvent += ActivateKeyboard;                
                NumberCounterHbox.PackStart(entryNumberCounter, true, true, 0);
                vbxCheck.PackStart(NumberCounterHbox, false, false, 0);
            }
            
            HBox MaxValueHbox = new HBox(false, 6);
            lbMaxValue = new Label();
            lbMaxValue.LabelProp = Language.Translate(214);
            lbMaxValue.WidthRequest = (ViewUtils.scale(100));
            lbMaxValue.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbMaxValue);
            MaxValueHbox.PackStart(lbMaxValue, false, false, 0);
            entryMaxValue = new EntryXD();
            entryMaxValue.CanFocus = true;
            // Decimal field; UpdateCurrentItem reads it with GetDecimal into MaxItemValue.
            entryMaxValue.Format = EntryXD.FormatType.Decimal;
            entryMaxValue.WidthChars = 10;
            entryMaxValue.AcceptsNegativeSignal = false;
            entryMaxValue.WidthRequest = (ViewUtils.scale(110));
            entryMaxValue.FocusInEvent += ActivateKeyboard;
            MaxValueHbox.PackStart(entryMaxValue, true, true, 0);
            vbxCheck.PackStart(MaxValueHbox, false, false, 0);


            //Maximo Qtd Item
            HBox MaxQntHbox = new HBox(false, 6);
            lbMaxQnt = new Label();
            lbMaxQnt.LabelProp = Language.Translate(219);
            lbMaxQnt.WidthRequest =( ViewUtils.scale(100));
            lbMaxQnt.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbMaxQnt);
            MaxQntHbox.PackStart(lbMaxQnt, false, false, 0);
            entryMaxQnt = new EntryXD();
            entryMaxQnt.CanFocus = true;
            // Integer field read with GetInteger into MaxQuantity.
            entryMaxQnt.Format = EntryXD.FormatType.Integer;
            entryMaxQnt.AcceptsNegativeSignal = false;
            entryMaxQnt.WidthRequest = (ViewUtils.scale(110));
            entryMaxQnt.FocusInEvent += ActivateKeyboard;                
            MaxQntHbox.PackStart(entryMaxQnt, true, true, 0);
            vbxCheck.PackStart(MaxQntHbox, false, false, 0);

            //Plafond
            HBox PlafondHbox = new HBox(false, 6);
            Label lbPlafond = new Label();
            lbPlafond.LabelProp = Language.Translate(220);
            lbPlafond.WidthRequest =( ViewUtils.scale(100));
            lbPlafond.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbPlafond);
            PlafondHbox.PackStart(lbPlafond, false, false, 0);
            entryPlafond = new EntryXD();
            entryPlafond.CanFocus = true;
            // Decimal field read with GetDecimal into Plafond.
            entryPlafond.Format = EntryXD.FormatType.Decimal;
            entryPlafond.WidthChars = 10;
            entryPlafond.AcceptsNegativeSignal = false;
            entryPlafond.WidthRequest = (ViewUtils.scale(110));
            entryPlafond.FocusInEvent += ActivateKeyboard;                
            PlafondHbox.PackStart(entryPlafond, true, true, 0);
            vbxCheck.PackStart(PlafondHbox, false, false, 0);


            cbExcessPlafond = new CheckButton(Language.Translate(20403));
            (cbExcessPlafond.Child as Label).Xalign = 0;
            SkinUtilsUI.Font.SetLabelFontColor(cbExcessPlafond.Child as Label, "");
            vbxCheck.PackStart(cbExcessPlafond, false, false, 0);
            
            // Starts unchecked; ClearData resets it again in general mode and LoadCurrentItem sets
            // it from the offer.
            cbExcessPlafond.Active = false;
            
            // Filler that takes the remaining height of the field column.
            fixed1 = new Fixed();
            fixed1.HasWindow = false;
            vbxCheck.PackStart(fixed1, true, true, 0);


            // The field column is packed without expand, so the item and group tabs added after it
            // share the remaining width.
            MainHbox.PackStart(vbxCheck, false, false, 0);

            // ITEMS TAB
            NotebookXD itemTab = new NotebookXD();
            itemTab.CanFocus = true;
            VBox itemsVbox = new VBox();
            itemsVbox.Spacing = 6;
            itemsVbox.BorderWidth = 3;
            // Starts empty; filled by LoadCurrentItem or by the add button, and emptied by
            // ClearData.
            itemsDataGrid = new DataGridList<SmallStruct>(new List<SmallStruct>(), dg);
            itemsVbox.Add(itemsDataGrid);
            ((Box.BoxChild)itemsVbox[itemsDataGrid]).Position = 0;

            //Botoões
            HBox boxBtns = new HBox();
            boxBtns.Spacing = 6;
            // The button Name values set here and below are what the add and remove handlers
            // dispatch on.
            btAddDrink = new XDctrButtonWT(ButtonType.Add);
            btAddDrink.Name = "btAddDrink";
            btAddDrink.CanFocus = true;
            btAddDrink.UseSecondBorderLineColor = true;
            boxBtns.Add(btAddDrink);
            ((Box.BoxChild)boxBtns[btAddDrink]).Position = 0;
            btRemoveDrink = new XDctrButtonWT(ButtonType.Remove);
            // Only the two included-list remove buttons get this translated text; the exclusion
            // remove buttons keep whatever the Remove button type shows by default.
            btRemoveDrink.Text = Language.Translate(2016);
            btRemoveDrink.Name = "btRemoveDrink";
            btRemoveDrink.CanFocus = true;
            btRemoveDrink.UseSecondBorderLineColor = true;
            boxBtns.Add(btRemoveDrink);
            ((Box.BoxChild)boxBtns[btRemoveDrink]).Position = 1;
            itemsVbox.Add(boxBtns);
            ((Box.BoxChild)itemsVbox[boxBtns]).Position = 1;
            ((Box.BoxChild)itemsVbox[boxBtns]).Expand = false;
            ((Box.BoxChild)itemsVbox[boxBtns]).Fill = false;


            itemTab.AddNewTab(Language.Translate(900), null, itemsVbox);
            
            MainHbox.Add(itemTab);
            ((Box.BoxChild)MainHbox[itemTab]).Position = 1;

            // ITEMGROUP TABLE ========
            NotebookXD itemGroupTab = new NotebookXD();
            itemGroupTab.CanFocus = true;
            VBox groupsVbox = new VBox();
            groupsVbox.Spacing = 6;
            groupsVbox.BorderWidth = 3;
            groupsDataGrid = new DataGridList<SmallStruct>(new List<SmallStruct>(), dg2);
            groupsVbox.Add(groupsDataGrid);
            ((Box.BoxChild)groupsVbox[groupsDataGrid]).Position = 0;

            //Botoões
            HBox boxBtns2 = new HBox();
            boxBtns2.Spacing = 6;
            btAddGroup = new XDctrButtonWT(ButtonType.Add);
            btAddGroup.Name = "btAddGroup";
            btAddGroup.CanFocus = true;
            btAddGroup.UseSecondBorderLineColor = true;
            boxBtns2.Add(btAddGroup);
            ((Box.BoxChild)boxBtns2[btAddGroup]).Position = 0;
            btRemoveGroup = new XDctrButtonWT(ButtonType.Remove);
            btRemoveGroup.Text = Language.Translate(2016);
            btRemoveGroup.Name = "btRemoveGroup";
            btRemoveGroup.CanFocus = true;
            btRemoveGroup.UseSecondBorderLineColor = true;
            boxBtns2.Add(btRemoveGroup);
            ((Box.BoxChild)boxBtns2[btRemoveGroup]).Position =1;
            groupsVbox.Add(boxBtns2);
            ((Box.BoxChild)groupsVbox[boxBtns2]).Position = 1;
            ((Box.BoxChild)groupsVbox[boxBtns2]).Expand = false;
            ((Box.BoxChild)groupsVbox[boxBtns2]).Fill = false;

            itemGroupTab.AddNewTab(Language.Translate(4142), null, groupsVbox);
            MainHbox.Add(itemGroupTab);
            ((Box.BoxChild)MainHbox[itemGroupTab]).Position = 2;
            
            // First notebook tab holds the field column and the included items and groups.
            NTBK.AddNewTab(Language.Translate(221), null, MainHbox);
            #endregion
            //=========================

            //EXCLUDE TABLE
            HBox hbxExcludeMain = new HBox();
            hbxExcludeMain.Spacing = 6;
            hbxExcludeMain.BorderWidth = 6;
            
            // ITEMS
            NotebookXD exItemTab = new NotebookXD();
            exItemTab.CanFocus = true;
            VBox exItemsVbox = new VBox();
            exItemsVbox.Spacing = 6;
            exItemsVbox.BorderWidth = 3;
            
            // Uses the same column spec as the included items grid.
            exItemsDataGrid = new DataGridList<SmallStruct>(new List<SmallStruct>(), dg);
            
            exItemsVbox.Add(exItemsDataGrid);
            ((Box.BoxChild)exItemsVbox[exItemsDataGrid]).Position = 0;

            //Botoões
            HBox exBoxItemsBtns = new HBox();
            exBoxItemsBtns.Spacing = 6;
            exBtAddDrink = new XDctrButtonWT(ButtonType.Add);
            exBtAddDrink.Name = "exBtAddDrink";
            exBtAddDrink.CanFocus = true;
            exBtAddDrink.UseSecondBorderLineColor = true;
            exBoxItemsBtns.Add(exBtAddDrink);
            ((Box.BoxChild)exBoxItemsBtns[exBtAddDrink]).Position = 0;
            exBtRemoveDrink = new XDctrButtonWT(ButtonType.Remove);
            exBtRemoveDrink.Name = "exBtRemoveDrink";
            exBtRemoveDrink.CanFocus = true;
            exBtRemoveDrink.UseSecondBorderLineColor = true;
            exBoxItemsBtns.Add(exBtRemoveDrink);
            ((Box.BoxChild)exBoxItemsBtns[exBtRemoveDrink]).Position = 1;
            exItemsVbox.Add(exBoxItemsBtns);
            ((Box.BoxChild)exItemsVbox[exBoxItemsBtns]).Position = 1;
            ((Box.BoxChild)exItemsVbox[exBoxItemsBtns]).Expand = false;
            ((Box.BoxChild)exItemsVbox[exBoxItemsBtns]).Fill = false;
            
            exItemTab.AddNewTab(Language.Translate(900), null, exItemsVbox);
            
            hbxExcludeMain.Add(exItemTab);
            ((Box.BoxChild)hbxExcludeMain[exItemTab]).Position = 0;

            //Itemgroups TABLE
            NotebookXD exITemGroupTab = new NotebookXD();
            exITemGroupTab.CanFocus = true;
            VBox exGroupsVbox = new VBox();
            exGroupsVbox.Spacing = 6;
            exGroupsVbox.BorderWidth = 3;
            // Uses the same column spec as the included groups grid.
            exGroupsDataGrid = new DataGridList<SmallStruct>(new List<SmallStruct>(), dg2);
            
            exGroupsVbox.Add(exGroupsDataGrid);
            ((Box.BoxChild)exGroupsVbox[exGroupsDataGrid]).Position = 0;

            //Botoões
            HBox exBoxGroupsBtns = new HBox();
            exBoxGroupsBtns.Spacing = 6;
            exBtAddGroup = new XDctrButtonWT(ButtonType.Add);
            exBtAddGroup.Name = "exBtAddGroup";
            exBtAddGroup.CanFocus = true;
            exBtAddGroup.UseSecondBorderLineColor = true;
            exBoxGroupsBtns.Add(exBtAddGroup);
            ((Box.BoxChild)exBoxGroupsBtns[exBtAddGroup]).Position = 0;
            exBtRemoveGroup = new XDctrButtonWT(ButtonType.Remove);
            exBtRemoveGroup.Name = "exBtRemoveGroup";
            exBtRemoveGroup.CanFocus = true;
            exBtRemoveGroup.UseSecondBorderLineColor = true;
            exBoxGroupsBtns.Add(exBtRemoveGroup);
            ((Box.BoxChild)exBoxGroupsBtns[exBtRemoveGroup]).Position =1;
            exGroupsVbox.Add(exBoxGroupsBtns);
            ((Box.BoxChild)exGroupsVbox[exBoxGroupsBtns]).Position = 1;
            ((Box.BoxChild)exGroupsVbox[exBoxGroupsBtns]).Expand = false;
            ((Box.BoxChild)exGroupsVbox[exBoxGroupsBtns]).Fill = false;

            
            exITemGroupTab.AddNewTab(Language.Translate(4142), null, exGroupsVbox);
            
            hbxExcludeMain.Add(exITemGroupTab);
            ((Box.BoxChild)hbxExcludeMain[exITemGroupTab]).Position = 1;

            //Bars TABLE
            NotebookXD exBarsTab = new NotebookXD();
            exBarsTab.CanFocus = true;
            VBox exBarsVbox = new VBox();
            exBarsVbox.Spacing = 6;
            exBarsVbox.BorderWidth = 3;
            // Bars only carry an id, so this grid has one column bound to Column1.
            exBarsDataGrid = new DataGridList<SmallStruct>(new List<SmallStruct>(), col1);
            
            exBarsVbox.Add(exBarsDataGrid);
            ((Box.BoxChild)exBarsVbox[exBarsDataGrid]).Position = 0;

            //Botoões
            HBox exBoxBarsBtns = new HBox();
            exBoxBarsBtns.Spacing = 6;
            exBtAddBar = new XDctrButtonWT(ButtonType.Add);
            exBtAddBar.Name = "exBtAddBar";
            exBtAddBar.CanFocus = true;
            exBtAddBar.UseSecondBorderLineColor = true;
            exBoxBarsBtns.Add(exBtAddBar);
            ((Box.BoxChild)exBoxBarsBtns[exBtAddBar]).Position = 0;
            exBtRemoveBars = new XDctrButtonWT(ButtonType.Remove);
            exBtRemoveBars.Name = "exBtRemoveBars";
            exBtRemoveBars.CanFocus = true;
            exBtRemoveBars.UseSecondBorderLineColor = true;
            exBoxBarsBtns.Add(exBtRemoveBars);
            ((Box.BoxChild)exBoxBarsBtns[exBtRemoveBars]).Position = 1;
            exBarsVbox.Add(exBoxBarsBtns);
            ((Box.BoxChild)exBarsVbox[exBoxBarsBtns]).Position = 1;
            ((Box.BoxChild)exBarsVbox[exBoxBarsBtns]).Expand = false;
            ((Box.BoxChild)exBarsVbox[exBoxBarsBtns]).Fill = false;
            
            exBarsTab.AddNewTab(Language.Translate(2071), null, exBarsVbox);
            
            hbxExcludeMain.Add(exBarsTab);
            ((Box.BoxChild)hbxExcludeMain[exBarsTab]).Position = 2;
            
           
            // Second notebook tab with the three exclusion lists.
            NTBK.AddNewTab(Language.Translate(222), null, hbxExcludeMain);

            //final notebook

            mainVbox.Add(NTBK);
            ((Box.BoxChild)mainVbox[NTBK]).Position = 1;

            HBox btcontrols = new HBox();
            btcontrols.Spacing = 6;
            // Opens a keyboard for the entry recorded by ActivateKeyboard.
            keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            keyboardButton.Clicked += OpenKeyboard;            
            btcontrols.Add(keyboardButton);
            ((Box.BoxChild)btcontrols[keyboardButton]).Position = 0;
            ((Box.BoxChild)btcontrols[keyboardButton]).Expand = false;
            ((Box.BoxChild)btcontrols[keyboardButton]).Fill = false;
                        
            btDelete = new XDctrButtonWT(ButtonType.Trash);
            btDelete.CanFocus = true;            
            btcontrols.Add(btDelete);
            ((Box.BoxChild)btcontrols[btDelete]).Position = 1;
            ((Box.BoxChild)btcontrols[btDelete]).Expand = false;
            ((Box.BoxChild)btcontrols[btDelete]).Fill = false;
             
            // New only resets the form through ClearData.
            btNew = new XDctrButtonWT(ButtonType.New);
            btNew.CanFocus = true;            
            btcontrols.Add(btNew);
            ((Box.BoxChild)btcontrols[btNew]).Position = 2;
            ((Box.BoxChild)btcontrols[btNew]).Expand = false;
            ((Box.BoxChild)btcontrols[btNew]).Fill = false;

            fixed3 = new Fixed();
            fixed3.HasWindow = false;
            btcontrols.Add(fixed3);
            ((Box.BoxChild)btcontrols[fixed3]).Position = 3;

            btExit = new XDctrButtonWT(ButtonType.Exit);
            btExit.CanFocus = true;            
            // Exit and Save are packed without expand after the spacer, so they sit at the right
            // end of the row.
            btcontrols.PackStart(btExit, false, false, 0);

            btSave = new XDctrButtonWT(ButtonType.Save);
            btSave.CanFocus = true;

            btcontrols.PackStart(btSave, false, false, 0);
            
            mainVbox.PackStart(btcontrols, false, false, 0);
            mainVbox.HeightRequest=(ViewUtils.scaleHeight(768));
            mainVbox.WidthRequest=(ViewUtils.scale(1024));            
            mainVbox.BorderWidth = 15;
            
            // Background Fixed sized to the scaled design and coloured by the skin; the main stack
            // is placed at its origin.
            Fixed fixedbg = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedbg, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
            fixedbg.Put(mainVbox, 0, 0);
            
            Add(fixedbg);
            WidthRequest=(ViewUtils.scale(1024));
            HeightRequest=(ViewUtils.scaleHeight(768));  
 
            // Subscribes handlers on the widgets created above, so it has to run after them.
            this.LoadEvents();
            ShowAll();
        }

        #endregion

        #region Controls Events

        /// <summary>
        /// The five add buttons share one handler and the five remove buttons share another, each
        /// choosing its grid by the sender's Name; the main buttons, the offers grid and the
        /// window's delete event get their own handlers.
        /// </summary>
        protected void LoadEvents()
        {
            exBtAddBar.Clicked += OnAddButtonClicked;
            btAddDrink.Clicked += OnAddButtonClicked;
            exBtAddDrink.Clicked+= OnAddButtonClicked;
            btAddGroup.Clicked += OnAddButtonClicked;
            exBtAddGroup.Clicked += OnAddButtonClicked;
            exBtRemoveBars.Clicked += OnRemoveButtonClicked;
            btRemoveDrink.Clicked += OnRemoveButtonClicked;
            exBtRemoveDrink.Clicked += OnRemoveButtonClicked;
            btRemoveGroup.Clicked += OnRemoveButtonClicked;
            exBtRemoveGroup.Clicked += OnRemoveButtonClicked;

            btDelete.Clicked += OnBtDeleteClicked;
            btNew.Clicked += OnBtNewClicked;
            btExit.Clicked += OnBtExitClicked;
            btSave.Clicked += OnBtSaveClicked;
            geralDataGrid.RowActivated += OnGeralGridListRowActivate;
            
            // Closing from the window manager goes through the same cleanup as the Exit button.
            this.DeleteEvent += HandleDeleteEvent;
        }

        /// <summary>
        /// ON BT SAVE CLiCK EVENT
        /// Salva ma atualiza uma nova ofera de acordo com o ID
        /// </summary>
        /// <param name="sender"></param>
        protected void OnBtSaveClicked(XDctrButtonWT sender)
        {
//Valida os dados           
            if (!Validate())
                return;
//Carrega os dados na class if id exist update or add the new entyti            

            if (IdExists((int) _currentOffer.Id))
            {
                // The edited offer already exists in the grid with a positive Id, so its stored
                // record is updated.
                UpdateExistinOffer();
            }
            else
            {
                // Not found or not positive: a new Id is taken and the offer is inserted.
                AddNewOffer();
            }

            // After either path the form is reset and _currentOffer becomes a new offer with Id 0,
            // so a following save inserts unless a row is activated first.
            this.ClearData();
        }

        
        /// <summary>
        /// Makes the activated grid row the offer being edited and copies its values into the form.
        /// </summary>
        protected void OnGeralGridListRowActivate(object o, RowActivatedArgs args)
        {
            _currentOffer = geralDataGrid.GetSelectedDocument();
            LoadCurrentItem();
        }

        /// <summary>
        /// Removes the selected row from the grid named by the sender's Name; each branch first
        /// checks that the grid has rows, and nothing is written to the database until Save.
        /// </summary>
        protected void OnRemoveButtonClicked(XDctrButtonWT sender)
        {
            //Remove Offer Items
            if (sender.Name == "btRemoveDrink")
            {
                //Garante que tem algom na lista depois apaga e atualiza a datagrid
                if (itemsDataGrid.DocumentList.Count > 0)
                {
                    // ReConnectData is called after every change to a grid's list so the view
                    // shows it.
                    itemsDataGrid.RemoveDocument(itemsDataGrid.GetSelectedDocument());
                    itemsDataGrid.ReConnectData();
                }
              }
            else if (sender.Name == "btRemoveGroup")
            {
                //Garante que tem algom na lista e depois apaga e atualiza a datagrid
                if (groupsDataGrid.DocumentList.Count > 0)
                {
                    groupsDataGrid.RemoveDocument(groupsDataGrid.GetSelectedDocument());
                    groupsDataGrid.ReConnectData();
                }
                
            }
            else if (sender.Name == "exBtRemoveDrink")
            {
                //Garante que tem algom na lista depois apaga e atualiza a datagrid
                if (exItemsDataGrid.DocumentList.Count > 0)
                {
                    exItemsDataGrid.RemoveDocument(exItemsDataGrid.GetSelectedDocument());
                    exItemsDataGrid.ReConnectData();
                }
            }
            
            else if (sender.Name == "exBtRemoveGroup")
            {
                //Garante que tem algom na lista depois apaga e atualiza a datagrid
                if (exGroupsDataGrid.DocumentList.Count > 0)
                {
                    exGroupsDataGrid.RemoveDocument(exGroupsDataGrid.GetSelectedDocument());
                    exGroupsDataGrid.ReConnectData();
                }
            }
            else if (sender.Name == "exBtRemoveBars")
            {
                //Garante que tem algom na lista depois apaga e atualiza a datagrid
                if (exBarsDataGrid.DocumentList.Count > 0)
                {
                    exBarsDataGrid.RemoveDocument(exBarsDataGrid.GetSelectedDocument());
                    exBarsDataGrid.ReConnectData();
                }
                
            }
        }

        /// <summary>
        /// Adds one row to the grid chosen by the sender's Name: items come from an item search
        /// window, groups from the tree selector and bars from a numeric text prompt. A row whose
        /// Column1 already exists in that grid is refused with a warning, and an empty or cancelled
        /// choice adds nothing.
        /// </summary>
        protected void OnAddButtonClicked(XDctrButtonWT sender)
        {
            string keyId = "";
            string desc = "";
            // Overwritten by ShowGroupSelector in the group branches.
            ItemGroupBE tmpGroup = new ItemGroupBE();
            SmallStruct qq;
            if (sender.Name == "btAddDrink")
            {
                // SelectItem returns the chosen item's key and passes its description back through
                // desc; an empty key means nothing was chosen.
                ItemSearchUI item = new ItemSearchUI(this, "", false, false);
                keyId = item.SelectItem(out desc);
                if (!string.IsNullOrEmpty(keyId))
                {
                    // Duplicate keys are refused, so each key appears at most once in the grid.
                    if (itemsDataGrid.DocumentList.Any(a => a.Column1 == keyId))
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44350));
                        return;
                    }
                    qq = new SmallStruct();
                    qq.Column1 = keyId;
                    qq.Column2 = desc;
                    itemsDataGrid.AddDocument(qq);
                    itemsDataGrid.ReConnectData();
                }
            }
            else if (sender.Name == "btAddGroup")
            {
                // A null result or Id 0, the root placeholder set by LoadTree, means no group was
                // chosen.
                tmpGroup = ShowGroupSelector();
                if (tmpGroup != null && tmpGroup.Id != 0)
                {

                    // Column1 holds the group Id as text, so the comparison uses its string form.
                    if (groupsDataGrid.DocumentList.Any(a => a.Column1 == tmpGroup.Id.ToString()))
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44351));
                        return;
                    }
//We add the new list           
                    qq = new SmallStruct();
                    qq.Column1 = tmpGroup.Id.ToString();
                    qq.Column2 = tmpGroup.Description;
                    groupsDataGrid.AddDocument(qq);
                    groupsDataGrid.ReConnectData();
                }
            }            
            // Starts a second if chain; the sender names are all different, so at most one branch
            // of either chain runs.
            if (sender.Name == "exBtAddDrink")
            {
                ItemSearchUI item = new ItemSearchUI(this, "", false, false);
                keyId = item.SelectItem(out desc);
                if (!string.IsNullOrEmpty(keyId))
                {
                    if (exItemsDataGrid.DocumentList.Any(a => a.Column1 == keyId))
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44350));
                        return;
                    }
                    qq = new SmallStruct();
                    qq.Column1 = keyId;
                    qq.Column2 = desc;
                    exItemsDataGrid.AddDocument(qq);
                    exItemsDataGrid.ReConnectData();
                }
            }
            else if (sender.Name == "exBtAddGroup")
            {
                tmpGroup = ShowGroupSelector();
                if (tmpGroup != null  && tmpGroup.Id !=0)
                {

                    if ( exGroupsDataGrid.DocumentList.Any(a => a.Column1 == tmpGroup.Id.ToString()))
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44351));
                        return;
                    }
//We add the new list           
                    qq = new SmallStruct();
                    qq.Column1 = tmpGroup.Id.ToString();
                    qq.Column2 = tmpGroup.Description;
                    exGroupsDataGrid.AddDocument(qq);
                    exGroupsDataGrid.ReConnectData();
                } 
            }
            else if (sender.Name == "exBtAddBar")
            {
                string barId = "";
                // The bar id is typed into a numbers-only prompt and trimmed before use; an empty
                // answer adds nothing.
                RequestWindowDG reqGenericDG = new RequestWindowDG(this, RequestWindowDG.WindowMode.Dialog,RequestWindowDG.TextEntryFormar.NumbersOnly,Language.Translate(35100));
                barId = reqGenericDG.Run().Trim();
                if (!string.IsNullOrEmpty(barId))
                {

                    // A bar already in the exclusion list is refused with its own warning.
                    if (exBarsDataGrid.DocumentList.Any(a => a.Column1 == barId))
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44352));
                        return;
                    }
//We add the new list           
                    qq = new SmallStruct();
                    qq.Column1 = barId;
                    // Bars have no description.
                    qq.Column2 = "";
                    exBarsDataGrid.AddDocument(qq);
                    exBarsDataGrid.ReConnectData();
                }
            }
        }

        /// <summary>
        /// Discards the form contents and starts a new, unsaved offer.
        /// </summary>
        protected void OnBtNewClicked(XDctrButtonWT sender)
        {
            ClearData();
        }

        /// <summary>
        /// Deletes the selected offer. ClearData runs first and replaces _currentOffer, so the
        /// selection is read again afterwards; DbDelete runs before RemoveDocument, so if the
        /// delete throws the row stays in the grid and the exception is only logged.
        /// </summary>
        protected void OnBtDeleteClicked(XDctrButtonWT sender)
        {
            try
            {
                if (geralDataGrid.GetSelectedDocument() != null)
                {
                    this.ClearData();
                    _currentOffer = geralDataGrid.GetSelectedDocument();
                    _controler.DbDelete(_currentOffer);
                    geralDataGrid.RemoveDocument(_currentOffer);
                    geralDataGrid.ReConnectData();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            
        }

        /// <summary>
        /// Passes null arguments; HandleDeleteEvent does not read them.
        /// </summary>
        protected void OnBtExitClicked(XDctrButtonWT sender)
        {
            HandleDeleteEvent(null, null);
        }


        /// <summary>
        /// Both the Exit button and the window manager close end here:
        /// GlobalVars.LoadListOfferSystem is called first, then the window is destroyed and
        /// disposed.
        /// </summary>
        protected void HandleDeleteEvent(object o, DeleteEventArgs args)
        {
            GlobalVars.LoadListOfferSystem();
            this.Destroy();
            this.Dispose();
        }

        #endregion

        #region Events Helper Methods
        /// <summary>
        /// Resets every control to its default and starts a new offer with Id 0. Money fields are
        /// set to "0", the culture's currency decimal separator and "00", for example "0,00" where
        /// that separator is a comma. The ladies-night branch leaves out the controls that are not
        /// built in that mode.
        /// </summary>
        private void ClearData()
        {
            if (_ladiesNight)
            {
                cbActiveOffer.Active = true;
                comboSerie.Active = -1;
                // Example: with "." as the currency decimal separator this shows "0.00".
                entryMaxValue.Text = "0" + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + "00";
                entryMaxQnt.Text = "0";                
                entryPlafond.Text = "0" + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + "00"; 
                itemsDataGrid.ModifyList(new List<SmallStruct>()); 
                exItemsDataGrid.ModifyList(new List<SmallStruct>()); 
                groupsDataGrid.ModifyList(new List<SmallStruct>()); 
                exGroupsDataGrid.ModifyList(new List<SmallStruct>());
                exBarsDataGrid.ModifyList(new List<SmallStruct>());
                _currentOffer = new XConfigOfferSystemBE();
                // Id 0 is not positive, so IdExists returns false and the next save inserts.
                _currentOffer.Id = 0;               
            }
            else
            {
                cbExcessPlafond.Active = false;
                cbActiveOffer.Active = true;
                comboSerie.Active = -1;
                // -1 clears the type selection, which Validate then rejects until a type is
                // picked.
                comboTypes.Active = -1;
                entryDescription.Text = "";
                entryNumberCounter.Text = "0";
                entryMaxValue.Text = "0" + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + "00";
                entryMaxQnt.Text = "0";                
                entryPlafond.Text = "0" + CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + "00"; 
                itemsDataGrid.ModifyList(new List<SmallStruct>()); 
                exItemsDataGrid.ModifyList(new List<SmallStruct>()); 
                groupsDataGrid.ModifyList(new List<SmallStruct>()); 
                exGroupsDataGrid.ModifyList(new List<SmallStruct>());
                exBarsDataGrid.ModifyList(new List<SmallStruct>());
                _currentOffer = new XConfigOfferSystemBE();
                _currentOffer.Id = 0;
            }
        }

        /// <summary>
        /// True only when the grid holds exactly one offer with this Id and that Id is positive;
        /// for example -1 and 0 always give false. SingleOrDefault throws when two grid rows share
        /// the Id, and that exception is logged and rethrown wrapped in a translated message, so it
        /// leaves the Save handler uncaught.
        /// </summary>
        private bool IdExists(int id)
        {
            try
            {
                if (geralDataGrid.DocumentList.Count > 0)
                {
                    XConfigOfferSystemBE tmp = geralDataGrid.DocumentList.SingleOrDefault(o => o.Id.Equals(id));
                    if (tmp != null)
                    {
                        return tmp.Id > 0 ? true : false;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw new Exception(Language.Translate(44353), ex);
            }
                       
        }

        /// <summary>
        /// Copies the form and the five small grids into _currentOffer. Any exception is logged and
        /// not rethrown, so the assignments made before the failing one stay in the offer.
        /// </summary>
        private void UpdateCurrentItem()
        {
            try
            {
                _currentOffer.Active = cbActiveOffer.Active;              
                // In ladies-night mode the description and counter controls do not exist, so fixed
                // values are stored instead.
                _currentOffer.Description = _ladiesNight? "": entryDescription.Text;                
                // Validate has already required this text to parse to a number above zero in
                // general mode.
                _currentOffer.Number = _ladiesNight? 0: Convert.ToInt32(entryNumberCounter.Text.Trim());
                _currentOffer.ExcessPlafond = cbExcessPlafond.Active;
                if (_ladiesNight)
                {
                    _currentOffer.Type = OfferType.Ladies_Night;
                }
                else
                {
                    // Combo row 0 gives Days_Of_The_Week and row 1 gives Nationality; any other
                    // index falls back to Ladies_Night, though Validate blocks a missing selection
                    // in general mode.
                    switch (comboTypes.Active)
                    {
                        case 0:
                            _currentOffer.Type = OfferType.Days_Of_The_Week;
                            break;
                        case 1:
                            _currentOffer.Type = OfferType.Nationality;
                            break;
                        default:
                            _currentOffer.Type = OfferType.Ladies_Night;
                            break;
                    }
                    
                }
                
                _currentOffer.MaxQuantity = entryMaxQnt.GetInteger();
                _currentOffer.Plafond = entryPlafond.GetDecimal();                
                _currentOffer.MaxItemValue = entryMaxValue.GetDecimal();
                // comboSerie.Active indexes SeriesList directly; Validate has ensured a row is
                // selected. The series Id is stored as text and its start and end values become
                // MinCard and MaxCard.
                _currentOffer.SerieId = SeriesList[comboSerie.Active].Id.ToString();                               
                _currentOffer.MaxCard = SeriesList[comboSerie.Active].EndSerie;
                _currentOffer.MinCard = SeriesList[comboSerie.Active].StartSerie;
                
                // Item and bar lists are joined as "[a],[b]" and stored as "0" when empty;
                // GetListFrom reads "0" back as an empty list.
                _currentOffer.ItemKeyId = itemsDataGrid.DocumentList.Count > 0 ? GetColumn1(itemsDataGrid.DocumentList) : "0";
                // Group lists go through GetGroupsId, which also appends every descendant group of
                // each chosen group.
                _currentOffer.GroupId = GetGroupsId(false);
                _currentOffer.ExcludedBars = exBarsDataGrid.DocumentList.Count > 0 ? GetColumn1(exBarsDataGrid.DocumentList) : "0";
                _currentOffer.ExcludedGroups = GetGroupsId(true);
                _currentOffer.ExcludedItems = exItemsDataGrid.DocumentList.Count > 0 ? GetColumn1(exItemsDataGrid.DocumentList) : "0";
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Fills the form from _currentOffer. The series combo is found by matching the stored
        /// SerieId against SeriesList, and each stored id string is turned back into rows by
        /// GetListFrom.
        /// </summary>
        private void LoadCurrentItem()
        {
            int serieId = 0;
            // A SerieId that does not parse leaves serieId at 0.
            int.TryParse(_currentOffer.SerieId, out serieId);
            cbActiveOffer.Active = _currentOffer.Active;
            // When no series has this Id, SingleOrDefault gives null and IndexOf(null) gives -1,
            // which leaves the combo without a selection.
            comboSerie.Active = SeriesList.IndexOf(SeriesList.SingleOrDefault(s => s.Id == serieId));
            entryMaxQnt.Text = _currentOffer.MaxQuantity.ToString();
            // Formatted with two decimals using the current culture's separator.
            entryMaxValue.Text = _currentOffer.MaxItemValue.ToString("0.00");
            entryPlafond.Text = _currentOffer.Plafond.ToString("0.00");
            // Type code 1 looks up items, 2 looks up groups and 3 splits bar ids.
            itemsDataGrid.ModifyList(GetListFrom(_currentOffer.ItemKeyId,1));
            // The stored group string also holds the descendants saved by GetGroupsId, so each of
            // them returns as its own row; for example "[5],[7],[9]" where 7 and 9 sit under 5
            // shows three rows.
            groupsDataGrid.ModifyList(GetListFrom(_currentOffer.GroupId, 2));
            exBarsDataGrid.ModifyList(GetListFrom(_currentOffer.ExcludedBars, 3));
            exItemsDataGrid.ModifyList(GetListFrom(_currentOffer.ExcludedItems, 1));
            exGroupsDataGrid.ModifyList(GetListFrom(_currentOffer.ExcludedGroups, 2));
            cbExcessPlafond.Active = _currentOffer.ExcessPlafond;
            if (!_ladiesNight)
            {                
                entryNumberCounter.Text = _currentOffer.Number.ToString();
                entryDescription.Text = string.IsNullOrEmpty(_currentOffer.Description)? "" : _currentOffer.Description;
                // Inverse of the mapping in UpdateCurrentItem; any other type sets Active to -2.
                switch (_currentOffer.Type)
                {
                    case OfferType.Days_Of_The_Week:
                        comboTypes.Active = 0;
                        break;
                    case OfferType.Nationality:
                        comboTypes.Active = 1;
                        break;
                    default:
                        comboTypes.Active = -2;
                        break;
                }
            
            
            }
        }

        /// <summary>
        /// The order of these two labels must match the index mapping in UpdateCurrentItem and
        /// LoadCurrentItem.
        /// </summary>
        private string[] LoadTypes()
        {
            return new[]
            {
                Language.Translate(41896),
                Language.Translate(44354)
            };
        }

        /// <summary>
        /// Loads every series, sorts them by Id and returns their names in that order, so combo row
        /// i and SeriesList[i] match. On an exception it logs and returns null.
        /// </summary>
        private string[] LoadCardSeries()
        {
            try
            {
                SeriesDiscountProvider provider = new SeriesDiscountProvider();
                // If GetAll throws, SeriesList stays as this empty list.
                SeriesList = new List<SeriesDiscountBE>();
                SeriesList = provider.GetAll();
                // Sorting here fixes the row order that every index-based lookup in this class
                // relies on.
                SeriesList = SeriesList.OrderBy(s => s.Id).ToList();
                string[] tmp = SeriesList.Select(a=>a.Name).ToArray();
                
                return tmp;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
            
        }

        /// <summary>
        /// Writes the form into the current offer, sends it to DbUpdate and refreshes the grid; any
        /// exception is logged and not rethrown, and the Save handler clears the form afterwards in
        /// either case.
        /// </summary>
        private void UpdateExistinOffer()
        {
            try
            {
                UpdateCurrentItem();
                _controler.DbUpdate(_currentOffer);
                geralDataGrid.ShowAll();
                geralDataGrid.ReConnectData();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            
        }

        /// <summary>
        /// Gives the offer a new Id from GetLastOfferSystemId before writing the form into it,
        /// inserts it and appends it to the grid. Because ClearData then replaces _currentOffer
        /// with a new object, the grid row keeps the inserted offer.
        /// </summary>
        private void AddNewOffer()
        {
            try
            {
                _currentOffer.Id = XConfigOfferSystemBO.GetLastOfferSystemId();
                UpdateCurrentItem();
                _controler.DbInsert(_currentOffer);
                geralDataGrid.AddDocument(_currentOffer);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Checks the fields in order and stops at the first failure with a warning: in general
        /// mode the counter must be above zero, the description non-empty and a type chosen; in
        /// both modes a series must be chosen.
        /// </summary>
        private bool Validate()
        {
            if (!_ladiesNight)
            {
                int counter;
                // Text that does not parse leaves counter at 0, so "abc" is refused the same as
                // "0", while "3" passes.
                int.TryParse(entryNumberCounter.Text.Trim(), out counter);
                if (counter<=0 )
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44355));
                    return false;
                }
            }

            if (!_ladiesNight && string.IsNullOrEmpty(entryDescription.Text))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44356));
                return false;
            }
            
            if (!_ladiesNight && comboTypes.Active < 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44357));
                return false;
            }
                            
            // Required because UpdateCurrentItem uses this index on SeriesList.
            if (comboSerie.Active < 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44358));
                return false;
            }
            
            
            return true;
        }

        /// <summary>
        /// Turns a stored id string back into grid rows. Blank text gives null and "0" gives an
        /// empty list. For items and groups every known entry whose bracketed id occurs in the
        /// string is returned, in the order of the global list rather than the string; for bars the
        /// string is split and unbracketed. Any other type code gives an empty list.
        /// </summary>
        private List<SmallStruct> GetListFrom (string pater,int ObjectTipe)
        {
            if (pater.Trim().Length == 0)
            {
                return null;
            }
            if (pater.Trim() == "0")
            {
                return new List<SmallStruct>();
            }
            List<SmallStruct> auxList = new List<SmallStruct>();
            SmallStruct s;
            switch (ObjectTipe)
            {
                    //item ALL REGISTERS
                case 1:
                    // Matching the bracketed key avoids partial hits: key "1" is looked for as
                    // "[1]", so it does not match inside "[12]".
                    List<ItemBE> auxItem = GlobalVars.GlobalListItemBE.Where(i => pater.Contains("[" + i.KeyId + "]")).ToList();
                    for (int i = 0; i < auxItem.Count; i++)
                    {
                        s = new SmallStruct();
                        s.Column1 = auxItem[i].KeyId;
                        s.Column2 = auxItem[i].Description;
                        auxList.Add(s);
                    }
                    return auxList;
                    //grupitens
                case 2:
                    // Looked up in the group list taken at construction, so the row gets the
                    // group's current description.
                    List<ItemGroupBE> auxGroup = _AllGroups.Where(g => pater.Contains("[" + g.Id.ToString() + "]")).ToList();
                    for (int i = 0; i < auxGroup.Count; i++)
                    {
                        s = new SmallStruct();
                        s.Column1 = auxGroup[i].Id.ToString();
                        s.Column2 = auxGroup[i].Description;
                        auxList.Add(s);
                    }

                    return auxList;
                    //BARS
                case 3:
                    // Example: "[3],[8]" splits into "[3]" and "[8]", which become bar rows "3"
                    // and "8" with empty descriptions.
                    string[] pat = pater.Split(',');
                    for (int i = 0; i < pat.Length; i++)
                        pat[i] = pat[i].Replace("[", "").Replace("]", "");
                    for (int i = 0; i < pat.Length; i++)
                    {
                        s = new SmallStruct();
                        s.Column1 = pat[i];
                        s.Column2 = "";
                        auxList.Add(s);
                    }

                    return auxList;
                    
                default:
                    return auxList;
            }
        }

        /// <summary>
        /// Joins the non-null Column1 values as "[v]," and drops the last comma, so rows "A1" and
        /// "B2" give "[A1],[B2]". With no non-null values the string is empty, Remove is called
        /// with -1 and throws, and the catch returns an empty string.
        /// </summary>
        private string GetColumn1(List<SmallStruct> list)
        {
            try
            {
                string tmpStg = "";           
                string [] tmpList = list.Where(c=>c.Column1 != null).Select(c => c.Column1).ToArray();
                
                for (int i=0;i<tmpList.Length;i++)
                {
                    tmpStg += "[" + tmpList[i] + "],";
                }
                
                tmpStg = tmpStg.Remove(tmpStg.Length-1);
                return tmpStg;
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                return "";
            }
           
        }
        
        /// <summary>
        /// Builds the stored group string from the included or excluded group grid. An absent or
        /// empty list gives "0"; otherwise each chosen group is written as "[id]," followed by all
        /// its descendants from GetAllFinalFamilies, and the final comma is removed. Example: group
        /// 5 with child 7, which has child 9, gives "[5],[7],[9]".
        /// </summary>
        private string GetGroupsId(bool excludes)
        {
            string retValue = "";
            List<SmallStruct> tmpList = new List<SmallStruct>();
            tmpList = excludes? exGroupsDataGrid.DocumentList : groupsDataGrid.DocumentList;
            if (tmpList == null)
            {
                return "0";
            }
            if (tmpList.Count == 0)
            {
                return "0";
            }
            string [] list = tmpList.Where(c=>c.Column1 != null).Select(c => c.Column1).ToArray();
            
         for (int i = 0; i < list.Length; i++)
            {
                retValue += "[" + list[i] + "]" + ",";
                // Column1 must be numeric here; group rows always get it from a group Id, either
                // in OnAddButtonClicked or in GetListFrom.
                retValue+=GetAllFinalFamilies(Convert.ToInt32(list[i]));
            }

            retValue = retValue.Remove(retValue.Length - 1);
            
            
            return retValue;
        }
        
        /// <summary>
        /// Returns every descendant of the group, depth first, as "[id]," pieces with children
        /// ordered by ParentOrder; a group without children gives an empty string. The trailing
        /// comma is kept for GetGroupsId to remove. If the query throws, the message is logged and
        /// the loop in finally runs over the empty list.
        /// </summary>
        private string GetAllFinalFamilies(int FamiliId)
        {
            string stg = "";
            List<ItemGroupBE> gs = new List<ItemGroupBE>();
            try
            {
                gs = _AllGroups.Where(n => n.IdParent == FamiliId).OrderBy(n=>n.ParentOrder).ToList();
            }
            catch(Exception ex)
            {
                Log.Write(ex.Message);
            }
            finally
            {
                foreach (ItemGroupBE n in gs)
                {
                    stg = stg + "[" + n.Id.ToString() + "]" + ",";
                    // The recursive call puts each child's own descendants directly after it, so
                    // the order is depth first.
                    stg = stg + GetAllFinalFamilies(n.Id);
                }
            }

            return stg;
        }
        
        #endregion

        #region Selctor Methods
        
        /// <summary>
        /// Builds a new modal dialog with the group tree and Confirm and Exit buttons, blocks in
        /// Run until one of the handlers destroys it, and returns _itemGroup. LoadTree sets
        /// _itemGroup to the root placeholder with Id 0 first, so leaving without a choice returns
        /// that placeholder, which the caller rejects.
        /// </summary>
        private ItemGroupBE ShowGroupSelector()
        {
            groupSelectorWin = new Dialog (Constant.ApplicationName, this, DialogFlags.Modal);
            // Removing the dialog's own VBox leaves room for the custom layout as its only child.
            groupSelectorWin.Remove(groupSelectorWin.VBox);
            groupSelectorWin.WindowPosition = WindowPosition.CenterAlways;
            groupSelectorWin.Modal = true;
            groupSelectorWin.TransientFor = this;
            groupSelectorWin.TypeHint = Gdk.WindowTypeHint.Dialog;
            groupSelectorWin.WidthRequest = ViewUtils.scale(300);
            groupSelectorWin.HeightRequest = ViewUtils.scaleHeight(400);

            VBox mainVbox = new VBox();
            groupSelectorWin.Add(mainVbox);
            
            ScrolledWindow swTree = new ScrolledWindow();
            swTree.WidthRequest = ViewUtils.scale(260);
            swTree.HeightRequest = ViewUtils.scaleHeight(340);
            mainVbox.PackStart(swTree, false, false, 3);

            Viewport vp = new Viewport();
            swTree.Add(vp); 
            
            htreeview1 = new HollyLibrary.HTreeView();
            // Fills the tree and resets _itemGroup and _currentList; it must run after htreeview1
            // is created.
            this.LoadTree();
            htreeview1.RowActivated += OnHtreeview1RowActivated;
            vp.Add(htreeview1);

            HBox hBox = new HBox();
            mainVbox.PackStart(hBox, true, true, 3);

            Fixed fixd = new Fixed();
            hBox.PackStart(fixd, true, true, 3);
            
            Button btConfirm = new Button();
            btConfirm.Label = Language.Translate(20);
            btConfirm.HeightRequest = ViewUtils.scaleHeight(50);
            btConfirm.WidthRequest = ViewUtils.scale(70);
            hBox.PackStart(btConfirm, false, false, 3);
            btConfirm.Clicked += delegate 
            {            
                try
                {
                    // Finds the group whose TreeHash equals the selected node's hash code. The
                    // root placeholder returns without closing, so the dialog stays open; any
                    // other match is looked up in GlobalVars.GlobalListItemGroups by Id. Any
                    // exception is logged, sets _itemGroup to null and still closes the dialog,
                    // and the caller treats null as no choice.
                    if (htreeview1.SelectedNodes[0] != null)
                    {
                       
                        int nodeHashCode = htreeview1.SelectedNodes[0].GetHashCode();
                        for (int i = 0; i < _currentList.Count; i++)
                        {
                           if (_currentList[i].TreeHash == nodeHashCode)
                           {
                               if (_currentList[i].Id == 0)
                               {
                                   // Leaving here skips Destroy, so choosing the root keeps the
                                   // dialog open.
                                   return;
                               }
                               _itemGroup = GlobalVars.GlobalListItemGroups.Find(g => g.Id == _currentList[i].Id);
                           }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    _itemGroup = null;
      
                }

                // Destroying the dialog ends the blocking Run in ShowGroupSelector.
                groupSelectorWin.Destroy();
                groupSelectorWin.Dispose();
            };

            
            Button btSair = new Button();
            btSair.Label =Language.Translate(21);
            btSair.HeightRequest = ViewUtils.scaleHeight(50);
            btSair.WidthRequest = ViewUtils.scale(70);
            hBox.PackStart(btSair, false, false, 3);
            // Closes without changing _itemGroup, so the placeholder with Id 0 from LoadTree is
            // returned.
            btSair.Clicked += delegate 
            {           
                groupSelectorWin.Destroy();
                groupSelectorWin.Dispose();
                return;
            };
            
            groupSelectorWin.ShowAll();
            // Blocks until the dialog is destroyed by a button or by row activation.
            groupSelectorWin.Run();

            return _itemGroup;
        }
        
        /// <summary>
        /// Rebuilds the group tree under a translated root node. The root is registered in
        /// _currentList as a placeholder group with Id 0, and each top-level group from
        /// GetTreeList(-1) is cloned, tied to its node through TreeHash and expanded recursively by
        /// LoadTreeAppendGroups.
        /// </summary>
        public void LoadTree()
        {
            _itemGroupControl = new ItemGroupBO();
            _currentList= new List<ItemGroupBE>();
            _itemGroup = new ItemGroupBE();
            _itemGroup.Id = 0;
            _itemGroup.Description = Language.Translate(4142);
            htreeview1.NodeIconVisible = false;
            htreeview1.IsCheckBoxTree = false;
            htreeview1.Editable = false;

            HTreeNode groupNode = new HTreeNode(Language.Translate(4142));
            this.htreeview1.Nodes.Add(groupNode);
            // TreeHash links a node to its group; the selection handlers compare it with
            // GetHashCode of the selected node.
            _itemGroup.TreeHash = groupNode.GetHashCode();
            _currentList.Add(_itemGroup);
            htreeview1.expandNode(groupNode);
            
            // -1 asks GetTreeList for the groups at the top level.
            _dtItems = _itemGroupControl.GetTreeList(-1);
            if (_dtItems != null)
            {              
                for (int i = 0; i < _dtItems.Count; i++)
                {    
                    ItemGroupBE itemGroup = _dtItems[i].Clone();
                    HTreeNode itemNode = new HTreeNode(itemGroup.Description);
                    itemGroup.TreeHash = itemNode.GetHashCode();
                    _currentList.Add(itemGroup);
                    groupNode.Nodes.Add(itemNode);
                    this.LoadTreeAppendGroups(itemNode, itemGroup);
                }
            }            
            // ExpandAll shows the whole hierarchy as soon as the dialog opens.
            if (this.htreeview1.Nodes.Count > 0)
            {
                this.htreeview1.ExpandAll();
            }                
        }
        
        /// <summary>
        /// Adds the children of parentGroup under parentNode and recurses into each, depth first,
        /// calling GetTreeList once for each group in the tree.
        /// </summary>
        private void LoadTreeAppendGroups(HTreeNode parentNode, ItemGroupBE parentGroup)
        {
            HTreeNode node;
            ItemGroupBE itemGroup;
            // This local list hides the _dtItems field, so the field keeps the top-level groups.
            List<ItemGroupBE> _dtItems = _itemGroupControl.GetTreeList(parentGroup.Id);
            if ((_dtItems != null) && (_dtItems.Count > 0)) 
            {
                node = new HTreeNode();
                for (int i = 0; i < _dtItems.Count; i++)
                {
                    itemGroup = _dtItems[i].Clone();
                    node = new HTreeNode(itemGroup.Description);
                    itemGroup.TreeHash = node.GetHashCode();
                    _currentList.Add(itemGroup);
                    parentNode.Nodes.Add(node);
                    this.LoadTreeAppendGroups(node, itemGroup);
                }
            }
        }
        
        /// <summary>
        /// Activating a row chooses it directly: the group is found the same way as with the
        /// Confirm button and the dialog closes, except on the root placeholder, which returns and
        /// keeps the dialog open.
        /// </summary>
        protected void OnHtreeview1RowActivated(object o, RowActivatedArgs args)
        {
            if (htreeview1.SelectedNodes[0] != null)
            {
                int nodeHashCode = htreeview1.SelectedNodes[0].GetHashCode();
                for (int i = 0; i < _currentList.Count; i++)
                {
                    if (_currentList[i].TreeHash == nodeHashCode)
                    {
                        if (_currentList[i].Id == 0)
                        {
                            return;
                        }
                        
                        _itemGroup = GlobalVars.GlobalListItemGroups.Find(g => g.Id == _currentList[i].Id);
                    }
                }
            }
            
            groupSelectorWin.Destroy();
            groupSelectorWin.Dispose();
        }

        #endregion
     
        #region Events
        
        /// <summary>
        /// Runs on focus-in of the editable entries. The keyboard button is disabled first and
        /// enabled again only when the sender's exact type is EntryXD or TextView and it has focus;
        /// that widget becomes the keyboard's target. The exact type comparison means subclasses of
        /// these types do not count.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            keyboardButton.Sensitive = false;
            
            if (sender.GetType() == typeof (EntryXD) && (sender as EntryXD).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus )
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
                
            }
        }

        /// <summary>
        /// Opens a keyboard for the recorded widget: integer and decimal entries get the numeric
        /// keyboard and receive its result as text, other entries get the text keyboard by
        /// reference, and a TextView gets a modal text keyboard. Nothing happens until some entry
        /// has taken focus.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof (EntryXD))
                {
                    EntryXD currentObj = currentFocusedObject as EntryXD;
                    if (currentObj.Format == EntryXD.FormatType.Decimal || currentObj.Format == EntryXD.FormatType.Integer )
                    {
                        XDctrNumericKeyboardWT keyb = new XDctrNumericKeyboardWT(this,"", false, "");
        
                        decimal num = (decimal) keyb.Run();
                        // The result is written with decimal.ToString, so it uses the current
                        // culture; for example 12.5 is shown as "12,5" where the decimal separator
                        // is a comma.
                        currentObj.Text = num.ToString();
                    }
                    else
                    {
                        EntryXD currentObj2 = currentFocusedObject as EntryXD;
                        new KeyboardWT(this, ref currentObj2, false);
                        ShowAll();
                    }
                }
                else 
                {
                    if(currentFocusedObject.GetType() == typeof(TextView)) 
                    {
                        TextView currentObj3 = currentFocusedObject as TextView;
                        KeyboardWT tmpKeyb = new KeyboardWT(this, ref currentObj3, false, true);
                        tmpKeyb.Modal = true;
                    }
                }
            }
        }
        #endregion
    }
}
