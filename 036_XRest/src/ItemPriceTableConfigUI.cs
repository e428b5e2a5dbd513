/*
 * Editor window for one price table and its items, working on a PriceTable that is either passed
 * in or newly created by a PriceTableManager built over Db.CurrentDatabase.Clone(). Build creates
 * the controls once, PopulateValues copies the table into them, and AssignValues copies them back
 * and then repopulates. Every item action therefore calls AssignValues first, so header edits that
 * are not yet saved are kept before the manager changes the item list. CheckVisibility switches
 * between a discount layout and a percentage layout (reference table, signed reference discount,
 * item type column) based on the type combo position. OK validates and saves, and keeps the window
 * open on any error.
 */
using Gtk;
using System;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class ItemPriceTableConfigUI : CommonFormUI
    {

        #region Controllers
        /// <summary>
        /// Performs the loading, item changes, validation and saving for this form.
        /// </summary>
        PriceTableManager _priceTableManager;
        /// <summary>
        /// The table being edited; the controls are only a view of it, kept in step by
        /// PopulateValues and AssignValues.
        /// </summary>
        PriceTable _priceTable;
        /// <summary>
        /// Absolute price tables offered as a reference, with a placeholder at index 0 (Id 0).
        /// Positions match comboAbsoluteTableId entries one to one, so the combo index is used
        /// directly as a list index.
        /// </summary>
        System.Collections.Generic.List<PriceTable> _absolutePriceTablesList;
        #endregion

        #region Controls

        Label labelId;
        EntryXD entryId;

        Label labelDescription;
        EntryXD entryDescription;

        Label labelStartDate;
        XDctrDateTimeWT entryStartDate;
        Label labelEndDate;
        XDctrDateTimeWT entryEndDate;

        Label labelType;
        ComboBoxXD comboType;
        Label labelAbsoluteTableId;
        ComboBoxXD comboAbsoluteTableId;

        Label labelReferenceDiscount;
        EntryXD entryReferenceDiscount;
        ComboBoxXD comboReferenceDiscountSign;

        Label labelDiscount1;
        EntryXD entryDiscount1;
        Label labelDiscount2;
        EntryXD entryDiscount2;
        Label labelDiscount3;
        EntryXD entryDiscount3;

        Label labelItemRange;

        /// <summary>
        /// Column order matters: CheckVisibility toggles column 1 (item type) and column 3 (price)
        /// by position, so reordering the specs would switch the wrong columns.
        /// </summary>
        DataGridList<PriceTableItem> grid;
        /// <summary>
        /// Two label texts: [0] is shown while the table has no items, [1] once it has at least
        /// one.
        /// </summary>
        string[] itemRangeMessage;

        Label labelIsTaxIncludedPrice;
        CheckButton checkIsTaxIncludedPrice;

        /// <summary>
        /// Row holding the three table-level discounts, plus the apply-to-all button for ABS
        /// tables; the whole row is hidden in the percentage layout.
        /// </summary>
        HBox hboxDiscounts;
        /// <summary>
        /// True only when the constructor created the table itself; it enables editing the Id.
        /// </summary>
        bool _isNew;

        /// <summary>
        /// Default widths for labels and for entries and combos; the Discount 2 and 3 labels use 75
        /// instead.
        /// </summary>
        int labelSize = 100;
        int boxSize = 100;


        #endregion

        public ItemPriceTableConfigUI(Window parent, PriceTable priceTable) :
            base(parent, 1024, 600, "XRest.ItemPriceTableUI", Language.Translate(40109))
        {
            Initialize(FormType.OkCancelForm, true);

            _priceTableManager = new PriceTableManager(Db.CurrentDatabase.Clone());

            if (priceTable == null)
            {
                _priceTable = _priceTableManager.GetNewPriceTable();
                _isNew = true;
            }
            else
            {
                _priceTable = priceTable;
            }

            // Items are loaded only when the passed table has none attached. The second check
            // guarantees a non-null dictionary even if loading found nothing, since later code
            // reads Items.Values and Items.Count directly.
            if (_priceTable.Items == null)
            {
                _priceTableManager.LoadPriceTableItems(_priceTable);
            }

            if (_priceTable.Items == null)
            {
                _priceTable.Items = new System.Collections.Generic.Dictionary<string, PriceTableItem>();
            }

            _absolutePriceTablesList = _priceTableManager.GetAbsolutePriceTableList();
            // The placeholder with Id 0 makes combo position 0 mean "no reference table", and
            // PopulateValues maps an AbsolutePriceLineId of 0 back to it.
            _absolutePriceTablesList.Insert(0, new PriceTable() { Id = 0, Description = Language.Translate(39732) });

            itemRangeMessage = new string[] { Language.Translate(42167), Language.Translate(42168) };

            // Build must run before PopulateValues, which writes into the controls that Build
            // creates.
            Build();
            PopulateValues();
        }

        /// <summary>
        /// Reapplies the type-dependent visibility after the base handler runs, so the layout
        /// chosen by CheckVisibility holds whenever the window is exposed.
        /// </summary>
        protected override bool OnExposeEvent(Gdk.EventExpose evnt)
        {
            bool result = base.OnExposeEvent(evnt);
            CheckVisibility();
            return result;
        }
        
        public void Build()
        {
            HBox idBox = new HBox();
            labelId = GetNewLabel(Language.Translate(928), labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            entryId = GetNewEntryInt(0, false, boxSize, false);
            // The Id can be typed only for a new table, though AssignValues still re-reads it for
            // existing ones.
            entryId.Sensitive = _isNew;
            idBox.PackStart(labelId, false, false, 6);
            idBox.PackStart(entryId, false, false, 6);
            idBox.PackStart(new Fixed(), true, true, 6);
            Content.PackStart(idBox, false, false, 6);

            HBox descriptionBox = new HBox();
            labelDescription = GetNewLabel(Language.Translate(70) + ":", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            entryDescription = GetNewEntryText("", 250, 100, false);
            descriptionBox.PackStart(labelDescription, false, false, 6);
            descriptionBox.PackStart(entryDescription, false, false, 6);
            descriptionBox.PackStart(new Fixed(), true, true, 6);
            Content.PackStart(descriptionBox, false, false, 6);

            HBox dateBox = new HBox();
            labelStartDate = GetNewLabel(Language.Translate(10369), labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            entryStartDate = GetNewDateTimeWT(_priceTable.StartDate, false, -1);
            labelEndDate = GetNewLabel(Language.Translate(10370), labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            entryEndDate = GetNewDateTimeWT(_priceTable.EndDate, false, -1);
            dateBox.PackStart(labelStartDate, false, false, 6);
            dateBox.PackStart(entryStartDate, false, false, 6);
            dateBox.PackStart(labelEndDate, false, false, 6);
            dateBox.PackStart(entryEndDate, false, false, 6);
            Content.PackStart(dateBox, false, false, 6);

            HBox typeBox = new HBox();
            labelType = GetNewLabel(Language.Translate(30562), labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            // Combo positions are PriceTableType values: PopulateValues casts the type to int and
            // AssignValues casts it back. CheckVisibility treats any position above 0 as the
            // percentage layout.
            string[] typeStrings = { Language.Translate(43929), Language.Translate(43930) };
            comboType = GetNewComboXD(boxSize, typeStrings);
            // Changing the type switches the layout immediately; the table itself changes only
            // when AssignValues runs.
            comboType.Changed += (object sender, EventArgs e) =>
            {
                CheckVisibility();
            };

            labelAbsoluteTableId = GetNewLabel(Language.Translate(43931) + ":", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            comboAbsoluteTableId = GetNewComboXD(boxSize, _absolutePriceTablesList.Select(x => x.Description).ToArray());
            comboAbsoluteTableId.Active = 0;
            labelReferenceDiscount = GetNewLabel(Language.Translate(43933) + ":", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);

            entryReferenceDiscount = GetNewEntryDecimal(0, false, boxSize, false);
            entryReferenceDiscount.Text = "0.00";
            // Sign selector: position 0 keeps the reference discount positive and position 1
            // negates it in AssignValues, while the entry always holds the magnitude.
            comboReferenceDiscountSign = GetNewComboXD(80, new[] { Language.Translate(42170), Language.Translate(42169) });

            typeBox.PackStart(labelType, false, false, 6);
            typeBox.PackStart(comboType, false, false, 6);
            typeBox.PackStart(labelAbsoluteTableId, false, false, 6);
            typeBox.PackStart(comboAbsoluteTableId, false, false, 6);
            typeBox.PackStart(labelReferenceDiscount, false, false, 6);
            typeBox.PackStart(comboReferenceDiscountSign, false, false, 0);
            typeBox.PackStart(entryReferenceDiscount, false, false, 6);
            typeBox.PackStart(new Fixed(), true, true, 6);
            Content.PackStart(typeBox, false, false, 6);

            hboxDiscounts = new HBox();
            labelDiscount1 = GetNewLabel(Language.Translate(4287) + " 1:", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            entryDiscount1 = GetNewEntryDecimal(0, false, boxSize, false);
            labelDiscount2 = GetNewLabel(Language.Translate(4287) + " 2:", 75, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            entryDiscount2 = GetNewEntryDecimal(0, false, boxSize, false);
            labelDiscount3 = GetNewLabel(Language.Translate(4287) + " 3:", 75, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            entryDiscount3 = GetNewEntryDecimal(0, false, boxSize, false);

            hboxDiscounts.PackStart(labelDiscount1, false, false, 6);
            hboxDiscounts.PackStart(entryDiscount1, false, false, 6);
            hboxDiscounts.PackStart(labelDiscount2, false, false, 6);
            hboxDiscounts.PackStart(entryDiscount2, false, false, 6);
            hboxDiscounts.PackStart(labelDiscount3, false, false, 6);
            hboxDiscounts.PackStart(entryDiscount3, false, false, 6);
            // The apply-to-all button is added only if the table was ABS when the form was built;
            // it is not added or removed if the type combo changes later.
            if (_priceTable.PriceTableType == PriceTableType.ABS)
            {
                XDctrButtonWT buttonApplyToAll = GetNewButton(Language.Translate(45528), -1, ButtonType.Apply);
                // The entered discounts are copied onto the table first because
                // ApplyMainDiscountsToAll is given _priceTable, and the grid is then refreshed
                // from the updated items. No other header field is assigned here.
                buttonApplyToAll.Clicked += ((XDctrButtonWT b) =>
                {
                    _priceTable.Discount1 = entryDiscount1.GetDecimal();
                    _priceTable.Discount2 = entryDiscount2.GetDecimal();
                    _priceTable.Discount3 = entryDiscount3.GetDecimal();

                    _priceTableManager.ApplyMainDiscountsToAll(_priceTable);
                    grid.ModifyList(_priceTable.Items.Values.ToList());
                });                    
                    hboxDiscounts.PackStart(buttonApplyToAll, false, false, 6);
            }
            hboxDiscounts.PackStart(new Fixed(), false, false, 6);
            Content.PackStart(hboxDiscounts, false, false, 6);

            HBox hIsTaxInclude = new HBox();
            labelIsTaxIncludedPrice = GetNewLabel(Language.Translate(20095) + ":", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            checkIsTaxIncludedPrice = GetNewCheckBox("", -1, true, false);
            hIsTaxInclude.PackStart(labelIsTaxIncludedPrice, false, false, 6);
            hIsTaxInclude.PackStart(checkIsTaxIncludedPrice, false, false, 6);
            Content.PackStart(hIsTaxInclude, false, false, 6);

            HBox labelBox = new HBox();
            labelItemRange = GetNewLabel(Language.Translate(43934), -1, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            labelBox.PackStart(labelItemRange, true, true, 6);
            Content.PackStart(labelBox, false, false, 6);

            string[] gridCols = {
                    Language.Translate(4251) + ",ItemKeyId,left,70",
                    Language.Translate(322) + ",ItemTypeHolder,left,70",
                    Language.Translate(70) + ",DescriptionHolder,left,200",
                    Language.Translate(933) + ",PriceHolder,right,100",
                    Language.Translate(32991) + ",Discount1Holder,right,80",
                    Language.Translate(32992) + ",Discount2Holder,right,80",
                    Language.Translate(32993) + ",Discount3Holder,right,80",
                    Language.Translate(10761) + ",ItemPriceLineHolder,right,120",
            };


            // The grid gets a new list built from the dictionary values, so after any change to
            // Items it must be handed a fresh list through ModifyList.
            grid = new DataGridList<PriceTableItem>(_priceTable.Items.Values.ToList(), gridCols);
            Content.PackStart(grid, true, true, 6);

            XDctrButtonWT buttonAddItems = GetNewButton(Language.Translate(1003), -1, ButtonType.Add);
            buttonAddItems.Clicked += OnButtonAddItemsClicked;
            XDctrButtonWT buttonAddItemGroups = GetNewButton(Language.Translate(1002), -1, ButtonType.Add);
            buttonAddItemGroups.Clicked += OnButtonAddItemGroupsClicked;
            XDctrButtonWT buttonEdit = GetNewButton("", -1, ButtonType.Edit);
            buttonEdit.Text = Language.Translate(33);
            buttonEdit.Clicked += OnButtonEditClicked;
            XDctrButtonWT buttonDelete = GetNewButton("", -1, ButtonType.Delete);
            buttonDelete.Text = Language.Translate(28);
            buttonDelete.Clicked += OnButtonDeleteClicked;
            ContentButtons.PackStart(buttonAddItems, false, false, 6);
            ContentButtons.PackStart(buttonAddItemGroups, false, false, 6);
            ContentButtons.PackStart(buttonEdit, false, false, 6);
            ContentButtons.PackStart(buttonDelete, false, false, 6);

        }

        /// <summary>
        /// Copies the table into the controls and refreshes the grid; it runs after every change so
        /// the view matches _priceTable.
        /// </summary>
        public void PopulateValues()
        {
            entryId.Text = _priceTable.Id.ToString();
            entryDescription.Text = _priceTable.Description;
            entryStartDate.Value = _priceTable.StartDate;
            entryEndDate.Value = _priceTable.EndDate;
            comboType.Active = (int)_priceTable.PriceTableType;
            // FindIndex returns -1 when the stored reference Id is not in the list, leaving the
            // combo with no selection, and AssignValues then keeps the old AbsolutePriceLineId.
            comboAbsoluteTableId.Active = _absolutePriceTablesList.FindIndex(o => o.Id == _priceTable.AbsolutePriceLineId);
            // Example: a PercentageReference of -5 shows as 5.00 with sign position 1, and
            // AssignValues rebuilds -5. A value of 0 also picks position 1, and negating 0 still
            // gives 0.
            entryReferenceDiscount.Text = Math.Abs(_priceTable.PercentageReference).ToString("0.00");
            comboReferenceDiscountSign.Active = (_priceTable.PercentageReference > 0 ? 0 : 1);
            entryDiscount1.Text = _priceTable.Discount1.ToString("0.00");
            entryDiscount2.Text = _priceTable.Discount2.ToString("0.00");
            entryDiscount3.Text = _priceTable.Discount3.ToString("0.00");
            checkIsTaxIncludedPrice.Active = _priceTable.IsTaxIncludedPrice;
            labelItemRange.LabelProp = (_priceTable.Items.Count > 0 ? itemRangeMessage[1] : itemRangeMessage[0]);

            if (_priceTable.Items != null)
            {
                grid.ModifyList(_priceTable.Items.Values.ToList());
            }
            else
            {
                grid.ModifyList(new System.Collections.Generic.List<PriceTableItem>());
            }

            // CheckVisibility runs after ModifyList so that RowsCount already reflects the new
            // items when it locks the type combo and the tax checkbox.
            CheckVisibility();
            grid.ReConnectData();
        }

        /// <summary>
        /// Copies the controls into the table and then calls PopulateValues, so the controls
        /// redisplay the stored values; handlers call it before any manager action to keep edits
        /// that are not yet saved.
        /// </summary>
        public void AssignValues()
        {
            _priceTable.Id = entryId.GetInteger();
            // Any Id below 5 is replaced by the Id of a fresh table from GetNewPriceTable; only
            // the Id of that new object is kept.
            if(_priceTable.Id < 5)
            {
                _priceTable.Id = _priceTableManager.GetNewPriceTable().Id;
            }
            _priceTable.Description = entryDescription.Text;
            _priceTable.StartDate = entryStartDate.Value;
            _priceTable.EndDate = entryEndDate.Value;

            // A negative Active means nothing is selected and falls back to ABS.
            if (comboType.Active >= 0)
            {
                _priceTable.PriceTableType = (PriceTableType)comboType.Active;
            }
            else
            {
                _priceTable.PriceTableType = PriceTableType.ABS;
            }

            if (comboAbsoluteTableId.Active >= 0)
            {
                _priceTable.AbsolutePriceLineId = _absolutePriceTablesList[comboAbsoluteTableId.Active].Id;
            }

            // Sign position 0 stores the entry as typed and any other position stores it negated,
            // so 3.50 with position 1 becomes -3.50.
            _priceTable.PercentageReference = (comboReferenceDiscountSign.Active == 0 ? entryReferenceDiscount.GetDecimal() : -entryReferenceDiscount.GetDecimal());
            _priceTable.Discount1 = entryDiscount1.GetDecimal();
            _priceTable.Discount2 = entryDiscount2.GetDecimal();
            _priceTable.Discount3 = entryDiscount3.GetDecimal();
            _priceTable.IsTaxIncludedPrice = checkIsTaxIncludedPrice.Active;

            PopulateValues();
        }

        /// <summary>
        /// The layout is derived from comboType.Active alone, not from the stored type, so it
        /// follows the combo even before AssignValues runs.
        /// </summary>
        public void CheckVisibility()
        {
            bool _isPercentageType = false;
            if (comboType.Active > 0)
            {
                _isPercentageType = true;
            }

            labelAbsoluteTableId.Visible = _isPercentageType;
            comboAbsoluteTableId.Visible = _isPercentageType;
            labelReferenceDiscount.Visible = _isPercentageType;
            entryReferenceDiscount.Visible = _isPercentageType;
            comboReferenceDiscountSign.Visible = _isPercentageType;

            hboxDiscounts.Visible = !_isPercentageType;
            grid.Columns[1].Visible = _isPercentageType;
            grid.Columns[3].Visible = !_isPercentageType;
            labelItemRange.Visible = _isPercentageType;

            // Once the grid has rows, the type can no longer be changed. The tax flag stays
            // editable at position 0 only while there are no rows, and at position 1 at any time:
            // a position-0 table with items locks it, while a position-1 table with items does
            // not.
            comboType.Sensitive = (grid.RowsCount <= 0);
            checkIsTaxIncludedPrice.Sensitive = (grid.RowsCount <= 0 && comboType.Active == 0) || comboType.Active == 1;
        }

        private void OnButtonAddItemsClicked(XDctrButtonWT button)
        {
            // AssignValues runs first so the manager sees the current header values, including the
            // table discounts used below as dialog defaults.
            AssignValues();
            // Candidates exclude ingredients, compound parents and components, item types that
            // cannot take a discount, and discontinued items.
            var _allItems = GlobalVars.GlobalListItemBE
                .Where(o => o.ItemType != (int)ItemType.Ingredient && o.ItemType != (int)ItemType.CompoundItemParent 
                && o.ItemType != (int)ItemType.CompoundItemComponet && ((ItemType)o.ItemType).CanApplyDiscount() && o.Discontinued == false).ToList();
            
            QuickListSearchUI<ItemBE> _sListUI = new QuickListSearchUI<ItemBE>(this, _allItems, QuickSearchTypes.ItemsMultiSelect);
            _sListUI.Run();
            // Cancelling the search returns here, after AssignValues has already written the
            // controls into the table.
            if (_sListUI.Canceled)
            {
                return;
            }

            var itemList = _sListUI.GetSelectedList();
            if (itemList != null && itemList.Count > 0)
            {
                var _priceTableConfig = new ItemPriceTableConfigNewUI(this, _priceTable.Discount1,
                    _priceTable.Discount2, _priceTable.Discount3, 0);
                _priceTableConfig.Run();
                if(_priceTableConfig.Response == MessageDG.MessageResponse.Ok)
                {
                    _priceTableManager.AddItemToPriceTable(_priceTable, itemList, _priceTableConfig.Discount1,
                        _priceTableConfig.Discount2, _priceTableConfig.Discount3, _priceTableConfig.PriceLine);
                }

                // Runs even when the discount dialog was cancelled, so the grid and the
                // row-dependent locks are redrawn either way.
                PopulateValues();
            }
        }

        /// <summary>
        /// Same flow as adding items, except that item groups are chosen from the global group list
        /// and passed to AddItemGroupToPriceTable.
        /// </summary>
        private void OnButtonAddItemGroupsClicked(XDctrButtonWT button)
        {
            AssignValues();

            QuickListSearchUI<ItemGroupBE> _sListUI = new QuickListSearchUI<ItemGroupBE>(this,
                GlobalVars.GlobalListItemGroups, QuickSearchTypes.ItemGroupsMultiSelect)
            {
            };
            _sListUI.Run();
            if (_sListUI.Canceled)
            {
                return;
            }
            var itemGroupList = _sListUI.GetSelectedList();
            if (itemGroupList != null && itemGroupList.Count > 0)
            {
                var _priceTableConfig = new ItemPriceTableConfigNewUI(this, _priceTable.Discount1,
                    _priceTable.Discount2, _priceTable.Discount3, 0);
                _priceTableConfig.Run();
                if (_priceTableConfig.Response == MessageDG.MessageResponse.Ok)
                {
                    _priceTableManager.AddItemGroupToPriceTable(_priceTable, itemGroupList, _priceTableConfig.Discount1,
                        _priceTableConfig.Discount2, _priceTableConfig.Discount3, _priceTableConfig.PriceLine);
                }

                PopulateValues();
            }
        }

        private void OnButtonEditClicked(XDctrButtonWT button)
        {
            // Works on the grid selection; with nothing selected, an info message is shown and the
            // table is left as it is.
            PriceTableItem ptItem = grid.GetSelectedDocument();
            if (ptItem != null)
            {
                AssignValues();
                
                // ABS tables edit the item price through a numeric keyboard that starts at 0, and
                // the price is set and the view refreshed only inside its OK callback.
                if(_priceTable.PriceTableType == PriceTableType.ABS)
                {
                    MacEmployeeKeyboardWT newValueQueryUI = new MacEmployeeKeyboardWT(this, Language.Translate(61), 0m);
                    newValueQueryUI.OnOKClickedEvent += delegate (double nValue)
                    {
                        ptItem.Price = (decimal)nValue;
                        PopulateValues();
                    };
                }
                else
                {
                    // Other types edit the item's three discounts and price line in the shared
                    // dialog, seeded with the item's own values. On Ok, these are written to the
                    // item and the item is handed to AddItemPriceToPriceTable.
                    var _priceTableConfig = new ItemPriceTableConfigNewUI(this, ptItem.Discount1,
                    ptItem.Discount2, ptItem.Discount3, ptItem.ItemPriceLineId);
                    _priceTableConfig.Run();
                    if (_priceTableConfig.Response == MessageDG.MessageResponse.Ok)
                    {
                        ptItem.Discount1 = _priceTableConfig.Discount1;
                        ptItem.Discount2 = _priceTableConfig.Discount2;
                        ptItem.Discount3 = _priceTableConfig.Discount3;
                        ptItem.ItemPriceLineId = _priceTableConfig.PriceLine;
                        _priceTableManager.AddItemPriceToPriceTable(_priceTable, ptItem);
                        PopulateValues();
                    }
                }
            }
            else
            {
                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43935));
            }
        }

        private void OnButtonDeleteClicked(XDctrButtonWT button)
        {
            PriceTableItem ptItem = grid.GetSelectedDocument();

            if (ptItem != null)
            {
                // The manager removes items by list, so the single selection is wrapped in a
                // one-element list.
                System.Collections.Generic.List<PriceTableItem> ptList = new System.Collections.Generic.List<PriceTableItem> { ptItem };

                // Removal happens only after the user answers Yes to a question naming the item
                // key and description.
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName,
                    Language.Translate(43936, ptItem.ItemKeyId, ptItem.DescriptionHolder)) == MessageDG.MessageResponse.Yes)
                {
                    _priceTableManager.RemoveItemsFromPriceTable(_priceTable, ptList);
                    PopulateValues();
                } 
            }
            else
            {
                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(43935));
            }
        }

        /// <summary>
        /// Saves only after AssignValues and a passing PreValidate. A non-empty validation message
        /// or a Save exception is shown and the window stays open, and Destroy runs only after Save
        /// returns.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            AssignValues();

            var errMessage = _priceTableManager.PreValidate(_priceTable);
            if (!string.IsNullOrEmpty(errMessage))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43938) + ":\n" + errMessage);
                return;
            }

            try
            {
                _priceTableManager.Save(_priceTable);
                Destroy();
            }
            catch (Exception ex)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43938) + ":\n" + ex.Message);
            }
        }
                
    }
}
