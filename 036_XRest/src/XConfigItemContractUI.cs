/*
 * Builds and runs a modal OK/Cancel form for editing an item's contract: its lifetime with a time
 * unit, a maximum value, a tax-included flag, and a list of contract details. Each detail is
 * limited by a maximum value and quantity and points at an item, item group or item category. The
 * constructor clones the passed item, and all edits go to that clone. Adding and removing details
 * updates the clone's detail list and the grid rows together, linked by Guid. On OK the header
 * fields are parsed into the clone and validated. Only if validation passes are the values and the
 * clone's detail list copied onto the original item, and the form destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class XConfigItemContractUI : CommonFormUI
	{
        #region Controles

        /// <summary>
        /// Owner window passed to the search dialogs and message boxes, so they open over the
        /// caller rather than over this form.
        /// </summary>
        private Gtk.Window parentWindow;

        private Gtk.Label LabelExpireTime;

        private Gtk.CheckButton CheckTaxInclude;

        private Gtk.Entry TextExpireTime;

        private Gtk.ComboBox ComboExpireTimeUnit;

        private Gtk.Label LabelMaxValue;

        private Gtk.Entry TextMaxValue;

        private Gtk.Label LabelItemContractDetailType;

        private Gtk.ComboBox ComboItemContractDetailType;

        private Gtk.Label LabelItemContractDetailKeyId;

        private Gtk.Entry TextItemContractDetailKeyId;

        private Gtk.Label LabelItemContractDetailMaxValue;

        private Gtk.Entry TextItemContractDetailMaxValue;

        private Gtk.Label LabelItemContractDetailMaxQuantity;

        private Gtk.Entry TextItemContractDetailMaxQuantity;

        private ItemContractDetailProvider _provider;

        /// <summary>
        /// Working copy of the item, exposed through Item; every add, remove and save step reads
        /// and writes this instance, not the caller's.
        /// </summary>
        private ItemBE _item = null;

        /// <summary>
        /// The caller's own item instance; it is written only at the end of a successful save.
        /// </summary>
        private ItemBE OriginalItem;

        private XDctrButtonWT AddDetailButton;

        private XDctrButtonWT RemoveButton;

        private XDctrButtonWT ComponentSearchButton;

        /// <summary>
        /// Grid of display rows; each row carries the Guid of the ItemContractDetail it shows,
        /// which is how removal finds the matching detail.
        /// </summary>
        private DataGridList<ItemContractDetailEntry> detailsDataGrid;

        #endregion

        /// <summary>
        /// Last entry that gained focus, recorded by ActivateKeyboard and read by OpenKeyboard to
        /// decide which entry the on-screen keyboard writes into.
        /// </summary>
        private object currentFocusedObject;

        #region Constructors

        public XConfigItemContractUI(Gtk.Window parent, ItemBE item)  : base(parent, 800, 600, "ItemContractConfig", Language.Translate(44344))
        {
            this.parentWindow = parent;

            // Sets up the form with OK and Cancel buttons; FormButtonOK, used later in MyBuild,
            // comes from the base form.
            this.Initialize(FormType.OkCancelForm, true);

            // Item must be assigned before MyBuild, which fills the entries and the grid from it;
            // working on a clone keeps the caller's item unchanged unless OK passes validation.
            Item = item.Clone();

            OriginalItem = item;

            _provider = new ItemContractDetailProvider();

            MyBuild();

        }

        private void MyBuild()
        {

            #region Campos

            LabelExpireTime = new Gtk.Label(Language.Translate(41397));

            LabelMaxValue = new Gtk.Label(Language.Translate(41398));

            LabelItemContractDetailType = new Gtk.Label(Language.Translate(39741));

            LabelItemContractDetailKeyId = new Gtk.Label(Language.Translate(14181));

            LabelItemContractDetailMaxValue = new Gtk.Label(Language.Translate(41400));

            LabelItemContractDetailMaxQuantity = new Gtk.Label(Language.Translate(41401));

            //Tempo de vida do contrato
            TextExpireTime = new Gtk.Entry();

            //UNIDADE DE TEMPO
            string[] periodicityUnits = new string[] {
                RalnoRa.Utils.PeriodicityUnity.Daily.GetEnumDisplayName(),
                RalnoRa.Utils.PeriodicityUnity.Monthly.GetEnumDisplayName(),
                RalnoRa.Utils.PeriodicityUnity.Yearly.GetEnumDisplayName()
            };
            // The order of these three units is tied to the enum: loading sets the index to the
            // enum value minus one and saving stores the index plus one, so index 1 (Monthly) is
            // saved as enum value 2.
            ComboExpireTimeUnit = new Gtk.ComboBox(periodicityUnits);
            ComboExpireTimeUnit.Active = 0;

            //Valor máximo do item para contratar
            TextMaxValue = new Gtk.Entry();

            CheckTaxInclude = new Gtk.CheckButton(Language.Translate(41399));

            //Tipo do detalhe do contrato
            string[] detailTypes = new string[] {
                RalnoRa.Utils.ItemContractDetailType.Item.GetEnumDisplayName(),
                RalnoRa.Utils.ItemContractDetailType.ItemGroup.GetEnumDisplayName(),
                RalnoRa.Utils.ItemContractDetailType.ItemCategory.GetEnumDisplayName()
            };
            // The selected index is cast straight to ItemContractDetailType with no offset, so
            // this list must stay in the same order as that enum's numeric values.
            ComboItemContractDetailType = new Gtk.ComboBox(detailTypes);
            ComboItemContractDetailType.Active = 0;

            TextItemContractDetailKeyId = new Gtk.Entry();

            //Valor máximo do item que pode ser contratado por cada componente do contrato
            TextItemContractDetailMaxValue = new Gtk.Entry();

            //Quantidade máxima do item que pode ser contratado por cada componente do contrato
            TextItemContractDetailMaxQuantity = new Gtk.Entry();
            ComponentSearchButton = new XDctrButtonWT(ButtonType.search);
            // Opens a search list that matches the detail type currently selected in the combo.
            ComponentSearchButton.Clicked += ComponentSearchButton_Clicked;
            ComponentSearchButton.HeightRequest = ViewUtils.scale(30);
            #endregion

            #region Overrides    	       

            LabelExpireTime.WidthRequest = ViewUtils.scale(70);
            LabelExpireTime.Xalign = 0F;
            LabelMaxValue.WidthRequest = ViewUtils.scale(100);
            LabelMaxValue.Xalign = 0F;

            LabelItemContractDetailType.WidthRequest = ViewUtils.scale(70);
            LabelItemContractDetailType.Xalign = 0F;
            LabelItemContractDetailKeyId.WidthRequest = ViewUtils.scale(70);
            LabelItemContractDetailKeyId.Xalign = 0F;
            LabelItemContractDetailMaxValue.WidthRequest = ViewUtils.scale(70);
            LabelItemContractDetailMaxValue.Xalign = 0F;
            LabelItemContractDetailMaxQuantity.WidthRequest = ViewUtils.scale(70);
            LabelItemContractDetailMaxQuantity.Xalign = 0F;

            TextExpireTime.WidthRequest = ViewUtils.scale(70);
            ComboExpireTimeUnit.WidthRequest = ViewUtils.scale(70);
            TextMaxValue.WidthRequest = ViewUtils.scale(100);
            CheckTaxInclude.WidthRequest = ViewUtils.scale(100);
            ComboItemContractDetailType.WidthRequest = ViewUtils.scale(70);
            TextItemContractDetailKeyId.WidthRequest = ViewUtils.scale(100);
            TextItemContractDetailMaxValue.WidthRequest = ViewUtils.scale(100);
            TextItemContractDetailMaxQuantity.WidthRequest = ViewUtils.scale(60);

            // Any change of detail type clears the key and resets both limits, because a key
            // chosen for one type has no meaning for another.
            ComboItemContractDetailType.Changed += ComboItemContractDetailType_Changed;

            #endregion

            HBox hbContractContainer = new HBox();
            hbContractContainer.PackStart(LabelExpireTime, false, false, 3); //Tempo de vida do contrato
            hbContractContainer.PackStart(TextExpireTime, false, false, 3);
            hbContractContainer.PackStart(ComboExpireTimeUnit, false, false, 3);
            hbContractContainer.PackStart(LabelMaxValue, false, false, 3); //Valor máximo do item para contratar
            hbContractContainer.PackStart(TextMaxValue, false, false, 3);
            hbContractContainer.PackStart(CheckTaxInclude, false, false, 3);

            VBox detailContainer = new VBox();
            detailContainer.PackStart(LabelItemContractDetailType, false, false, 3);
            detailContainer.PackStart(ComboItemContractDetailType, false, false, 3);
            detailContainer.PackStart(LabelItemContractDetailKeyId, false, false, 3);

            HBox hboxChave = new HBox();
            hboxChave.PackStart(TextItemContractDetailKeyId, true, true, 3);
            hboxChave.PackStart(ComponentSearchButton, false, false, 0);
            detailContainer.PackStart(hboxChave, false, true, 3);

            detailContainer.PackStart(LabelItemContractDetailMaxValue, false, false, 3);
            detailContainer.PackStart(TextItemContractDetailMaxValue, false, false, 3);
            detailContainer.PackStart(LabelItemContractDetailMaxQuantity, false, false, 3);
            detailContainer.PackStart(TextItemContractDetailMaxQuantity, false, false, 3);
            detailContainer.PackStart(new HSeparator(), false, true, 6);

            HBox containerBtns = new HBox();
            containerBtns.PackStart(new Gtk.Label(), true, true, 3);
            HBox containerAdd = new HBox();
            containerAdd.PackStart(new Gtk.Label(Language.Translate(2015)));
            AddDetailButton = new XDctrButtonWT(ButtonType.add);
            AddDetailButton.WidthRequest = ViewUtils.scale(100);
            AddDetailButton.HeightRequest = ViewUtils.scaleHeight(40);
            AddDetailButton.Clicked += OnAddButtonClicked;
            containerBtns.PackStart(AddDetailButton, false, false, 3);
            HBox containerRemove = new HBox();
            containerAdd.PackStart(new Gtk.Label(Language.Translate(2016)));
            RemoveButton = new XDctrButtonWT(ButtonType.remove);
            RemoveButton.WidthRequest = ViewUtils.scale(100);
            RemoveButton.HeightRequest = ViewUtils.scaleHeight(40);
            RemoveButton.Clicked += OnRemoveButtonClicked;
            containerBtns.PackStart(RemoveButton, false, false, 3);
            detailContainer.PackStart(containerBtns, false, false, 3);

            HBox containerItemContractDetail = new HBox();
            // The grid starts from a projection of the clone's detail list. Each column string
            // holds, comma-separated, a translated header, the ItemContractDetailEntry property it
            // shows (DetailType, ComponentHolder, MaxValue, MaxQuantity), an alignment and a
            // number.
            detailsDataGrid = new DataGridList<ItemContractDetailEntry>(ListItemContractDetailsEntry, DetailsColumns);
            detailsDataGrid.ReConnectData();
            containerItemContractDetail.PackStart(detailsDataGrid, true, true, 3);

            VBox mainContainer = new VBox();

            mainContainer.PackStart(hbContractContainer, false, false, 3);


            mainContainer.PackStart(new HSeparator(), false, true, 6);
            HBox containerTable = new HBox();
            containerTable.PackStart(detailContainer, false, false, 3);
            containerTable.PackStart(containerItemContractDetail, true, true, 3);
            mainContainer.PackStart(containerTable, true, true, 3);

            // Every editable text entry reports focus so the keyboard button is enabled only while
            // one of them holds focus.
            TextExpireTime.FocusInEvent += ActivateKeyboard;
            TextMaxValue.FocusInEvent += ActivateKeyboard;
            TextItemContractDetailKeyId.FocusInEvent += ActivateKeyboard;
            TextItemContractDetailMaxValue.FocusInEvent += ActivateKeyboard;
            TextItemContractDetailMaxQuantity.FocusInEvent += ActivateKeyboard;

            //Campos principais do contrato
            TextExpireTime.Text = Item.ExpireTime.ToString();
            TextMaxValue.Text = Item.MaxValue.ToString();
            // Converts the stored unit back to a combo index; for example, a stored value of 3
            // selects index 2, Yearly.
            ComboExpireTimeUnit.Active = (int)Item.ExpireTimeUnit - 1;
            this.CheckTaxInclude.Active = Item.TaxInclude;

            //Detalhes dos contratos e seus valores
            NewEmptyItemContractDetail();

            HBox hboxFinal = new HBox();
		    hboxFinal.PackStart(mainContainer, true, true, 5);
                        

            // Save is hooked to the base form's OK button; validation and copying to the original
            // item happen there.
            FormButtonOK.Clicked += OnSaveButtonClicked;

            this.Content.Add(hboxFinal);
            this.ShowAll();

        }

        /// <summary>
        /// Loads every record of the selected kind, shows them in a quick search list and copies
        /// the chosen key into the key entry. Items supply their KeyId, while groups and categories
        /// supply their numeric Id as text. If nothing is selected, the entry is left as it was.
        /// </summary>
        void ComponentSearchButton_Clicked(XDctrButtonWT button)
        {
            // Same no-offset cast as the detail type combo; the index picks which provider and
            // search list to use.
            ItemContractDetailType type = (ItemContractDetailType)ComboItemContractDetailType.Active;
            switch (type)
            {
                case ItemContractDetailType.Item:
                    List<ItemBE> items = new ItemProvider().GetAll();
                    QuickListSearchUI<ItemBE> item = new QuickListSearchUI<ItemBE>(parentWindow, items, QuickSearchTypes.Items);
                    if (item.GetSelectedItem() != null)
                    {
                        TextItemContractDetailKeyId.Text = item.GetSelectedItem().KeyId;
                    }
                    break;
                case ItemContractDetailType.ItemGroup:
                    ItemGroupProvider iGP = new ItemGroupProvider();
                    List<ItemGroupBE> groups = iGP.GetAll();
                    QuickListSearchUI<ItemGroupBE> group = new QuickListSearchUI<ItemGroupBE>(parentWindow, groups, QuickSearchTypes.ItemGroups);
                    if (group.GetSelectedItem() != null)
                    {
                        TextItemContractDetailKeyId.Text = group.GetSelectedItem().Id.ToString();
                    }
                    break;
                case ItemContractDetailType.ItemCategory:
                    ItemCategoriesProvider iCP = new ItemCategoriesProvider();
					List<ItemCategories> categories = iCP.GetAll();
                    var category = new QuickListSearchUI<ItemCategories>(parentWindow, categories, QuickSearchTypes.ItemCategories);
                    if (category.GetSelectedItem() != null)
                    {
                        TextItemContractDetailKeyId.Text = category.GetSelectedItem().Id.ToString();
                    }
                    break;
                default:
                    // Any index outside the three known types leaves the key entry untouched.
                    return;
            }
        }

        /// <summary>
        /// Resets the component inputs whenever the detail type changes, so a key picked for one
        /// type cannot be added under another.
        /// </summary>
        void ComboItemContractDetailType_Changed(object sender, EventArgs e)
        {
            TextItemContractDetailKeyId.Text = string.Empty;
            TextItemContractDetailMaxQuantity.Text = "0";
            TextItemContractDetailMaxValue.Text = "0";
        }

        /// <summary>
        /// Validates and commits the contract. The header entries are parsed into the clone first,
        /// so the validation in CanSaveItemContract sees the values as typed. If any conversion
        /// throws, for example on an empty or non-numeric entry, a message is shown and the form
        /// stays open with the original item untouched. Fields parsed before the failure stay
        /// changed on the clone only.
        /// </summary>
        private void OnSaveButtonClicked(XDctrButtonWT button)
        {
            try
            {
                Item.ExpireTime   = Convert.ToInt32(TextExpireTime.Text);
                // Adds one to turn the zero-based combo index back into the stored enum value,
                // mirroring the minus one used when the form was filled.
                Item.ExpireTimeUnit = (PeriodicityUnity)this.ComboExpireTimeUnit.Active + 1;
                Item.MaxValue     = Convert.ToDecimal(TextMaxValue.Text);
                Item.TaxInclude = this.CheckTaxInclude.Active;
            }
            catch (Exception)
            {				
				MessageDG.ShowExclamation(parentWindow, Language.Translate(14049), Language.Translate(44347));
                return;
            }

            // An empty string means valid; otherwise it holds the joined validation messages,
            // shown as they are.
            string canSave = CanSaveItemContract;
            if (canSave == string.Empty)
            {
                // Parses the same text again; it already succeeded above, so these conversions
                // cannot fail here.
                OriginalItem.ExpireTime     = Convert.ToInt32(TextExpireTime.Text);
                OriginalItem.ExpireTimeUnit = (PeriodicityUnity)ComboExpireTimeUnit.Active + 1;
                OriginalItem.MaxValue       = Convert.ToDecimal(this.TextMaxValue.Text);
                OriginalItem.TaxInclude = CheckTaxInclude.Active;
                // Hands over the clone's list object itself, so the original item and the clone
                // share one detail list from this point.
                OriginalItem.ItemContractDetails = Item.ItemContractDetails;

                // Closing the form only after a successful commit keeps it open for correction
                // when validation fails.
                this.Destroy();
            }
            else
            {
				MessageDG.ShowExclamation(parentWindow, Language.Translate(14049), canSave);
            }
        }


        /// <summary>
        /// Opens an on-screen keyboard for the last focused entry. An entry named XDctrNumbersEntry
        /// gets a numeric keypad whose result is written back as a decimal; any other plain
        /// Gtk.Entry gets the text keyboard, which receives the entry by reference. Nothing happens
        /// if no entry has been focused yet.
        /// </summary>
        private void OpenKeyboard(XDctrButtonWT button)
        {
            if (currentFocusedObject != null)
            {
                // An exact type check, so widgets derived from Gtk.Entry are not handled here.
                if (currentFocusedObject.GetType() == typeof(Gtk.Entry))
                {
                    Gtk.Entry entryNumber = currentFocusedObject as Gtk.Entry;

                    if (entryNumber.Name.ToString().Equals("XDctrNumbersEntry"))
                    {                        
                        XDctrNumericKeyboardWT keyboardWT = new XDctrNumericKeyboardWT(this, Language.Translate(1042),false,"");
                        var valorDecimal = (decimal)keyboardWT.Run();
                        entryNumber.Text = valorDecimal.ToString();
                        return;
                    }


                    Gtk.Entry entry = currentFocusedObject as Gtk.Entry;
                    KeyboardWT keyboard = new KeyboardWT(this, ref entry, false, true);
                    this.ShowAll();
                }
            }
        }

        /// <summary>
        /// Removes the selected grid row and the detail behind it. Nothing happens when no row is
        /// selected.
        /// </summary>
        private void OnRemoveButtonClicked(XDctrButtonWT button)
        {
            ItemContractDetailEntry selectedDetail = this.detailsDataGrid.GetSelectedDocument();
            if (selectedDetail != null)
            {
                // Matches by Guid rather than by key, because the grid rows are separate display
                // objects and hold only the detail's Guid.
                _item.ItemContractDetails.RemoveAll(x => x.Guid == selectedDetail.Guid);
                this.detailsDataGrid.RemoveDocument(selectedDetail);
                // Clears the input fields and reloads the grid from its data.
                NewEmptyItemContractDetail();
                this.detailsDataGrid.ReConnectData();
            }
        }

        /// <summary>
        /// Adds a detail built from the input fields, but only when a key is entered. It rejects
        /// the item itself as its own Item-type component and any repeat of the same key and type.
        /// Limits that fail to parse are rejected with a message. On success the detail goes into
        /// the clone's list and a matching row into the grid, and the inputs are reset.
        /// </summary>
        private void OnAddButtonClicked(XDctrButtonWT button)
        {
            if (!string.IsNullOrEmpty(this.TextItemContractDetailKeyId.Text))
            {
                // The list may be null on an item with no details yet; it is created here so the
                // checks and Add below can use it.
                if (this._item.ItemContractDetails == null)
                {
                    this._item.ItemContractDetails = new List<ItemContractDetail>();
                }
                string componentKeyId = this.TextItemContractDetailKeyId.Text;
                ItemContractDetailType type = (ItemContractDetailType)this.ComboItemContractDetailType.Active;
                // For example, on an item with KeyId "A", adding component "A" of type Item is
                // refused, while a group or category keyed "A" is allowed.
                if (this._item.KeyId == componentKeyId && type == ItemContractDetailType.Item)
                {
                    this.TextItemContractDetailKeyId.Text = string.Empty;
					MessageDG.ShowExclamation(parentWindow, Language.Translate(40644), Language.Translate(42268));
                    return;
                }
                // Duplicates are judged on key and type together: group "5" and category "5" can
                // both be added, but a second group "5" is refused. The key text is compared
                // exactly as typed.
                if (this._item.ItemContractDetails.Any(x => x.ComponentKeyId == componentKeyId && type == x.DetailType))
                {
                    this.TextItemContractDetailKeyId.Text = string.Empty;
					MessageDG.ShowExclamation(parentWindow, Language.Translate(40644), Language.Translate(42269));
                    return;
                }
                decimal maxQuantity, maxValue;
                // Both limits must parse as decimals; the type-change handler and the reset put
                // "0" in each, so untouched fields pass as zero.
                if (!decimal.TryParse(this.TextItemContractDetailMaxQuantity.Text, out maxQuantity)
                    || !decimal.TryParse(this.TextItemContractDetailMaxValue.Text, out maxValue))
                {
					MessageDG.ShowExclamation(parentWindow, Language.Translate(14049), Language.Translate(44347));
                    return;
                }
                // A new Guid is the only link between this detail and its grid row; removal
                // depends on it.
                ItemContractDetail detail = new ItemContractDetail()
                {
                    Guid = Guid.NewGuid(),
                    ItemKeyId = this._item.KeyId,
                    ComponentKeyId = this.TextItemContractDetailKeyId.Text,
                    DetailType = (ItemContractDetailType)this.ComboItemContractDetailType.Active,
                    MaxQuantity = maxQuantity,
                    MaxValue = maxValue
                };

                // Builds the grid row from the detail just made, so its text matches what
                // ListItemContractDetailsEntry would produce for the same detail.
                ItemContractDetailEntry entry = new ItemContractDetailEntry()
                {
                    Guid = detail.Guid,
                    DetailType = detail.DetailType.GetEnumDisplayName(),
                    ComponentHolder = detail.ComponentStringHolder,
                    MaxQuantity = detail.MaxQuantity,
                    MaxValue = detail.MaxValue
                };
                // The list and the grid are updated together here; the grid is not rebuilt from
                // the list after an add.
                this._item.ItemContractDetails.Add(detail);
                this.detailsDataGrid.AddDocument(entry);
                NewEmptyItemContractDetail();
            }
        }

        #endregion

        #region Propriedades

        /// <summary>
        /// Gets or sets the item.
        /// </summary>
        /// <value>The item.</value>
        public ItemBE Item
        {
            get { return this._item; }
            set { this._item = value; }
        }

        /// <summary>
        /// Gets or sets the item contract detail.
        /// </summary>
        /// <value>The item contract detail.</value>
        public List<ItemContractDetail> ItemContractDetails
        {
            // Returns null, not an empty list, when there is no working item or it has no detail
            // list.
            get
            {
                if (this._item != null && this._item.ItemContractDetails != null)
                {
                    return _item.ItemContractDetails;
                }
                return null;
            }
        }

        /// <summary>
        /// Pode salvar a Contrato do item?
        /// </summary>
        /// <value>An empty string if the item contract can be saved; otherwise, the validation messages.</value>
        public string CanSaveItemContract
        {
            // Builds the validation result from the working item. It adds one message when the
            // item has no details. It adds another when the contract has no lifetime and no
            // maximum value and some detail also has a zero maximum value and a zero maximum
            // quantity. Messages are joined with no separator, and an empty result means the item
            // can be saved.
            get
            {
                string canSave = string.Empty;

                // A null list and an empty list fail the same way; in both cases the second check
                // below adds nothing.
                if (this._item.ItemContractDetails == null || this._item.ItemContractDetails.Count <= 0)
                {
					canSave += Language.Translate(40021);
                }
                // Example: ExpireTime 0, MaxValue 0 and one detail with limits 0 and 0 give only
                // the second message, since the list is not empty; setting ExpireTime to 12 makes
                // the result empty.
                if (this._item.ExpireTime == 0 && this._item.MaxValue == 0.00M && this._item.ItemContractDetails != null)
                {
                    if (this._item.ItemContractDetails.Any(x => x.MaxValue == 0.00M && x.MaxQuantity == 0.00M))
                    {
						canSave += Language.Translate(40022);
                    }
                }

                return canSave;
            }
        }

        /// <summary>
        /// Cria uma lista de itens do tipo de dado ItemContractDetailEntry
        /// </summary>
        internal List<ItemContractDetailEntry> ListItemContractDetailsEntry
        {
            // Builds a fresh list of display rows on each read, one per detail with the same Guid;
            // it is empty when the item has no detail list.
            get
            {
                List<ItemContractDetailEntry> list = new List<ItemContractDetailEntry>();
                if (this._item.ItemContractDetails != null)
                {
                    this._item.ItemContractDetails.ForEach(item => list.Add(new ItemContractDetailEntry()
                    {
                        Guid = item.Guid,
                        DetailType = item.DetailType.GetEnumDisplayName(),
                        ComponentHolder = item.ComponentStringHolder,
                        MaxQuantity = item.MaxQuantity,
                        MaxValue = item.MaxValue
                    }));
                }
                return list;
            }
        }

        /// <summary>
        /// Colunas que serão usadas na criação do gridview.
        /// </summary>
		public string[] DetailsColumns => new[]
		{
			Language.Translate(39741) + ",DetailType,left,200",
			Language.Translate(37457) + ",ComponentHolder,left,150",
			Language.Translate(41400) + ",MaxValue,right,80",
			Language.Translate(41401) + ",MaxQuantity,right,100",
		};
		#endregion

        #region Métodos Privados

        /// <summary>
        /// Display row for the grid: the detail type as its display name, the component shown
        /// through the detail's ComponentStringHolder, and both limits. Guid ties it back to its
        /// ItemContractDetail.
        /// </summary>
        internal class ItemContractDetailEntry
        {
            public Guid Guid { get; set; }

            public string DetailType { get; set; }

            public string ComponentHolder { get; set; }

            public decimal MaxValue { get; set; }

            public decimal MaxQuantity { get; set; }
        }

        private int winWidth = ViewUtils.scale(800);
		private int winHeight = ViewUtils.scaleHeight(600);

		/// <summary>
		/// Cria um detalhe do contrato vazio.
		/// </summary>
		private void NewEmptyItemContractDetail()
        {
            // Resets the inputs for the next detail: empty key, first detail type, and zero for
            // both limits so a later parse succeeds.
            this.TextItemContractDetailKeyId.Text = string.Empty;
            this.ComboItemContractDetailType.Active = 0;
            this.TextItemContractDetailMaxQuantity.Text = "0";
            this.TextItemContractDetailMaxValue.Text = "0";
        }

        /// <summary>
        /// Runs on focus-in of each text entry. The keyboard button is disabled first and
        /// re-enabled only when the sender is exactly a Gtk.Entry that holds focus, in which case
        /// it also becomes the target that OpenKeyboard uses.
        /// </summary>
        protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
        {
            this.FormButtonKeyboard.Sensitive = false;
            // An exact type check, so a subclass of Gtk.Entry leaves the keyboard button disabled
            // and the focus target unchanged.
            if (sender.GetType() == typeof(Gtk.Entry))
            {
                var entryKeyboard = sender as Gtk.Entry;

                if (entryKeyboard.IsFocus)
                {
                    currentFocusedObject = sender;
                    this.FormButtonKeyboard.Sensitive = true;
                }
            }
        }

        #endregion
    }
}
