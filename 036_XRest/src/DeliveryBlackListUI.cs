/*
 * A dialog for listing, adding, editing and deleting delivery blacklist entries, each a phone
 * number with a description. The constructor stores the phone number and calls MyBuild, which
 * builds the background, calls AddComponents for the form, grid and buttons, then calls LoadData
 * to fill listBlackList from the provider. A non-empty phone number locks the phone entry to that
 * number and loads only its entries; an empty one leaves the phone editable and adds a search row.
 * The entries and grid share listBlackList: Save and Delete change the provider and the list,
 * re-sort it, reset the grid source and raise ListChanged.
 */
using System;
using System.Collections.Generic;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class DeliveryBlackListUI : Dialog
    {

        private int width;
        private int height;
        private Fixed fixedBack;
        private VBox vboxMain;
        private Window mainWindow;
        /// <summary>
        /// Chooses the mode for the whole dialog: null or empty gives an editable phone entry and a
        /// search row; any other value fixes the phone entry to this number.
        /// </summary>
        private string phoneNumber;
        private Entry entryId;
        private Entry entryPhone;
        private Entry entryDescription;
        /// <summary>
        /// Raised with null event args after each confirmed delete and each save that passes the
        /// description check, so the owner can react to the change.
        /// </summary>
        public EventHandler ListChanged;
        /// <summary>
        /// Backing list for the grid. LoadData replaces it with the provider's result; Save and
        /// Delete change it and then hand it back to the grid with SetSource.
        /// </summary>
        public List<DeliveryBlackListBE> listBlackList;
        public  XDctrGridView<DeliveryBlackListBE> gridBlackList;

        private DeliveryBlacklistProvider _deliveryBlacklistProvider;

        #region Construtor
        /// <summary>
        /// The phone number is also passed to the base Dialog as its title.
        /// </summary>
        public DeliveryBlackListUI(string phoneNumber, Window parent, DialogFlags flags, params object[] button_data)
            : base(phoneNumber, parent, flags, button_data)
        {
            // Must be created before MyBuild runs, because MyBuild ends by calling LoadData, which
            // queries this provider.
            _deliveryBlacklistProvider = new DeliveryBlacklistProvider();
            this.phoneNumber = phoneNumber;
            mainWindow = parent;
            Parent = parent;
            width = ViewUtils.scale(500);
            // The unfiltered mode gets 50 more units of height for the separator and search row
            // that only it adds; for example, an empty phone asks for scaleHeight(510) and a set
            // one for scaleHeight(460).
            height = ViewUtils.scaleHeight(string.IsNullOrEmpty(phoneNumber) ? 510 : 460);
            this.MyBuild();
            ShowAll();
            // Subscribed after the window is built and shown, so only key releases from then on
            // are handled.
            KeyReleaseEvent += new KeyReleaseEventHandler(DeliveryBlackListUI_KeyReleaseEvent);
        }

        /// <summary>
        /// Handles only the Return key and moves focus to the widget that WidgetUtil picks as the
        /// next one, so Enter steps through the fields.
        /// </summary>
        private void DeliveryBlackListUI_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Return)
            {
                //os comandos seguintes fazem o widget com foco passar para o proximo
                Focus = WidgetUtil.GetNextFocusObject(this);
            }
        }
        #endregion

        #region MyBuild
        protected virtual void MyBuild()
        {
            WidthRequest = width;
            HeightRequest = height;

            Name = "XRest.DeliveryBlackListUI";                           // Widget full name
            WindowPosition = WindowPosition.CenterAlways;                  // Window properties - position
            Decorated = false;                                            // Window properties - border
            // The dialog's built-in VBox is taken out of the window, so the custom Fixed
            // background added below can hold the layout.
            VBox dialog1_VBox = VBox;
            dialog1_VBox.Name = "dialog1_VBox";                           // Window properties - dialog_VBox
            dialog1_VBox.BorderWidth = 2;                                 // Window properties - border
            this.Remove(dialog1_VBox);
            fixedBack = new Fixed();
            fixedBack.WidthRequest = width;
            fixedBack.HeightRequest = height;
            fixedBack.Name = "fixedBack";
            // With no GDK window of its own, the Fixed draws on its parent's window.
            fixedBack.HasWindow = false;

            //fixedBack : responsavel por definir o background de forma a pertencer só à interface
            // se definir no this; este altera os components de "todas"
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBack, width, height);

            vboxMain = new VBox();
            vboxMain.Spacing = 6;
            vboxMain.BorderWidth = 15;
            vboxMain.SetSizeRequest(width, height);

            Add(fixedBack);
            fixedBack.Put(vboxMain, 0, 0);
            this.AddComponents();
            // Child is fixedBack at this point, so its whole tree, including the components just
            // added, is shown.
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            Add(vboxMain);
            DefaultWidth = width;
            DefaultHeight = height;
            ShowAll();
            // Runs last because it needs the entries and the grid created in AddComponents.
            LoadData();
        }
        #endregion

        #region AddComponents
        /// <summary>
        /// Builds the caption, the ID, phone and description rows, the optional search row, the
        /// grid and the button row. A local vboxMain stacks them; it is placed in a Fixed, and that
        /// Fixed is packed into the field vboxMain.
        /// </summary>
        private void AddComponents()
        {
            Fixed fixedComponents = new Fixed();
            fixedComponents.WidthRequest = width;
            fixedComponents.HeightRequest = height;

            VBox vboxMain = new VBox();

            // Titulo
            Label lbCaption = new Label(Language.Translate(20316));
            lbCaption.SetAlignment(0, 0.5f);
            lbCaption.HeightRequest = 40;
            lbCaption.ModifyFont(FontDescription.FromString("Sans bold 12"));
            lbCaption.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));

            // ID
            HBox hbID = new HBox();
            Label lbID = new Label("ID:");
            lbID.SetAlignment(0, 0.5f);
            lbID.SetSizeRequest(120, 35);
            lbID.ModifyFont(FontDescription.FromString("Sans 11"));
            hbID.PackStart(lbID, false, false, 3);
            entryId = new Entry();
            entryId.SetSizeRequest(ViewUtils.scale(50), ViewUtils.scaleHeight(30));
            // Never editable. It is filled only by a row double-click, and whether it is empty
            // decides if Save inserts or updates.
            entryId.Sensitive = false;
            hbID.PackStart(entryId, false, false, 3);

            // Telefone
            HBox hbPhone = new HBox();
            Label lbPhone = new Label(Language.Translate(2502) + ":");
            lbPhone.SetAlignment(0, 0.5f);
            lbPhone.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(35));
            lbPhone.ModifyFont(FontDescription.FromString("Sans 11"));
            hbPhone.PackStart(lbPhone, false, false, 3);
            entryPhone = new Entry();
            entryPhone.SetSizeRequest(ViewUtils.scale(150), ViewUtils.scaleHeight(30));
            // Starts disabled. LoadData, New and Save enable it only when the dialog has no phone
            // number.
            entryPhone.Sensitive = false;
            hbPhone.PackStart(entryPhone, false, false, 3);

            // Descrição
            HBox hbDescription = new HBox();
            Label lbDescription = new Label(Language.Translate(4028) +":");
            lbDescription.SetAlignment(0, 0.5f);
            lbDescription.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(35));
            lbDescription.ModifyFont(FontDescription.FromString("Sans 11"));
            hbDescription.PackStart(lbDescription, false, false, 3);
            entryDescription = new Entry();
            entryDescription.SetSizeRequest(ViewUtils.scale(340), ViewUtils.scaleHeight(30));
            hbDescription.PackStart(entryDescription, false, false, 3);


            // Grid
            this.listBlackList = new List<DeliveryBlackListBE>();
            // Filtering is turned on only in the unfiltered mode; with a phone number the grid
            // gets null settings.
            var gsettings = string.IsNullOrEmpty(phoneNumber) ? new XDctrGridView.settings { CanFilter = true }
                                                              : null;
            List<XDctrGridViewColumn.Settings> lsettings = new List<XDctrGridViewColumn.Settings>();
            lsettings.Add(new XDctrGridViewColumn.Settings("Phone", null, null, true) { Caption = Language.Translate(2502) });
            lsettings.Add(new XDctrGridViewColumn.Settings("Description", null, null, true) { Caption = Language.Translate(4028) });
            // The empty list is only a starting source, since LoadData replaces listBlackList and
            // calls SetSource again.
            this.gridBlackList = new XDctrGridView<DeliveryBlackListBE>(listBlackList, gsettings, lsettings, false, false);
            this.gridBlackList.RowDoubleClicked += BlackListRowDoubleClicked;

            // Pesquisa
            HBox hbPesquisa = null;
            if (string.IsNullOrEmpty(phoneNumber))
            {
                hbPesquisa = new HBox();
                Label lbPesquisa = new Label(Language.Translate(10432) + ":");
                lbPesquisa.SetAlignment(0, 0.5f);
                lbPesquisa.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(35));
                lbPesquisa.ModifyFont(FontDescription.FromString("Sans 11"));
                hbPesquisa.PackStart(lbPesquisa, false, false, 3);
                SkinUtilsUI.Font.SetLabelsFont(new Label[] { lbPesquisa }, false, SkinUtilsUI.Font.FontSize.Paragraph1, false);
                var entryPesquisa = new Entry();
                entryPesquisa.SetSizeRequest(ViewUtils.scale(260), ViewUtils.scaleHeight(30));
                hbPesquisa.PackStart(entryPesquisa, false, false, 3);

                // When the grid's own search text changes, the search entry is updated so both
                // show the same filter.
                gridBlackList.SearchChanged += delegate (object sender, EventArgs e)
                {
                    entryPesquisa.Text = gridBlackList.SearchText;
                };

                ButtonXD buttonPesquisa = new ButtonXD();
                buttonPesquisa.Image = XDctrGridView.GetIcon("find", 25, 25, false);
                buttonPesquisa.WidthRequest = ViewUtils.scale(35);
                buttonPesquisa.HeightRequest = ViewUtils.scaleHeight(35);
                buttonPesquisa.ButtonBorder = 1;
                buttonPesquisa.LabelPosition = ButtonXD.Position.Center;
                // Applies the typed text as the grid's search text through UseGridHideShow, then
                // shows the "found" icon while a filter is set and the "find" icon when the text
                // is empty.
                buttonPesquisa.ButtonPressEvent += delegate {
                    gridBlackList.UseGridHideShow(() => gridBlackList.SearchText = entryPesquisa.Text);
                    if (string.IsNullOrEmpty(entryPesquisa.Text))
                        buttonPesquisa.Image = XDctrGridView.GetIcon("find", 25, 25, false);
                    else
                        buttonPesquisa.Image = XDctrGridView.GetIcon("found", 25, 25, false);
                };
                hbPesquisa.PackStart(buttonPesquisa, false, false, 3);

                ButtonXD buttonApagar = new ButtonXD();
                buttonApagar.Image = XDctrGridView.GetIcon("erase", 25, 25, false);
                buttonApagar.WidthRequest = ViewUtils.scale(35);
                buttonApagar.HeightRequest = ViewUtils.scaleHeight(35);
                buttonApagar.ButtonBorder = 1;
                buttonApagar.LabelPosition = ButtonXD.Position.Center;
                // Clears the entry and applies the empty text as the search, then restores the
                // "find" icon.
                buttonApagar.ButtonPressEvent += delegate {
                    entryPesquisa.Text = "";
                    gridBlackList.UseGridHideShow(() => gridBlackList.SearchText = entryPesquisa.Text);
                    buttonPesquisa.Image = XDctrGridView.GetIcon("find", 25, 25, false);
                };
                hbPesquisa.PackStart(buttonApagar, false, false, 3);
            }

            SkinUtilsUI.Font.SetLabelsFont(new Label[] { lbID, lbPhone, lbDescription },
                                           false, SkinUtilsUI.Font.FontSize.Paragraph1, false);

            var frameGrid = new Frame();
            frameGrid.Add(gridBlackList);
            frameGrid.HeightRequest = ViewUtils.scaleHeight(210);

            // Botões
            HBox hbButtons = new HBox();
            // One variable is reused for all four buttons; each handler is attached before the
            // variable is reassigned, packing them as New, Delete, Exit, Save.
            var butNew = new XDctrButtonWT(ButtonType.New);
            butNew.Clicked += this.OnButtonNewClicked;
            hbButtons.PackStart(butNew, false, false, 0);
            butNew = new XDctrButtonWT(ButtonType.Delete);
            butNew.Clicked += this.OnButtonDeleteClicked;
            hbButtons.PackStart(butNew, false, false, 5);
            butNew = new XDctrButtonWT(ButtonType.Exit);
            butNew.Clicked += this.OnButtonExitClicked;
            hbButtons.PackStart(butNew, false, false, 0);
            butNew = new XDctrButtonWT(ButtonType.Save);
            butNew.Clicked += this.OnButtonSaveClicked;
            hbButtons.PackStart(butNew, false, false, 5);

            vboxMain.PackStart(lbCaption, false, false, 3);
            vboxMain.PackStart(hbID, false, false, 3);
            vboxMain.PackStart(hbPhone, false, false, 3);
            vboxMain.PackStart(hbDescription, false, false, 3);
            if (hbPesquisa != null)
            {
                vboxMain.PackStart(new HSeparator(), false, false, 3);
                vboxMain.PackStart(hbPesquisa, false, false, 3);
            }

            // Grid
            vboxMain.PackStart(frameGrid, false, false, 3);
            vboxMain.PackStart(hbButtons, false, false, 3);
            fixedComponents.Put(vboxMain, 0, 0);

            this.vboxMain.PackStart(fixedComponents, true, true, 0);
        }
        #endregion

        #region LoadData
        /// <summary>
        /// Fills the form and the grid for the current mode. With a phone number the entry shows it
        /// locked, focus goes to the description, and the provider is queried with that number.
        /// Otherwise the phone entry is cleared and enabled, gets focus, and the provider is
        /// queried with an empty string.
        /// </summary>
        private void LoadData()
        {
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                entryPhone.Text = phoneNumber;
                entryPhone.Sensitive = false;
                entryDescription.GrabFocus();
                listBlackList = _deliveryBlacklistProvider.GetAll(phoneNumber);
                this.gridBlackList.SetSource(listBlackList);
            }
            else
            {
                entryPhone.Text = "";
                entryPhone.Sensitive = true;
                entryPhone.GrabFocus();
                listBlackList = _deliveryBlacklistProvider.GetAll("");
                this.gridBlackList.SetSource(listBlackList);
            }
        }
        #endregion

        #region CrudButtons
        /// <summary>
        /// Puts the form back into insert mode: clearing entryId makes the next Save insert. The
        /// phone entry gets the dialog's phone number again, locked or editable by mode.
        /// </summary>
        private void OnButtonNewClicked(XDctrButtonWT button)
        {
            entryId.Text = "";
            entryDescription.Text = "";
            entryPhone.Text = phoneNumber;
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                entryPhone.Sensitive = false;
                entryDescription.GrabFocus();
            }
            else
            {
                entryPhone.Sensitive = true;
                entryPhone.GrabFocus();
            } 
        }
        /// <summary>
        /// Does nothing without a selected row. After a Yes answer, the row is deleted in the
        /// provider and removed from the local list. The list is then re-sorted by description,
        /// handed back to the grid, and ListChanged is raised. The form entries are left as they
        /// were.
        /// </summary>
        private void OnButtonDeleteClicked(XDctrButtonWT button)
        {
            DeliveryBlackListBE item = this.gridBlackList.SelectedItem;
            if (item != null)
            {
                if (MessageDG.ShowQuestionYesNo(mainWindow, Language.Translate(31070), Language.Translate(40661)) == MessageDG.MessageResponse.Yes)
                {
                    _deliveryBlacklistProvider.Delete(item);
                    listBlackList.Remove(item);
                    listBlackList.Sort(delegate (DeliveryBlackListBE X, DeliveryBlackListBE Y) { return X.Description.CompareTo(Y.Description); });
                    this.gridBlackList.SetSource(listBlackList);
                    if (ListChanged != null)
                    {
                        ListChanged(this, null);
                    }
                }
            }
        }
        /// <summary>
        /// The Close response is emitted before Destroy, so response handlers run while the dialog
        /// still exists.
        /// </summary>
        private void OnButtonExitClicked(XDctrButtonWT button)
        {
            Respond(ResponseType.Close);
            Destroy();
        }
        /// <summary>
        /// Copies the selected row into the form. Setting entryId switches Save to update mode, and
        /// the phone entry is locked so an edit changes only the description.
        /// </summary>
        private void BlackListRowDoubleClicked(object sender, EventArgs e)
        {
            DeliveryBlackListBE selectedItem = gridBlackList.SelectedItem; 
            entryId.Text = selectedItem.Id.ToString();
            entryPhone.Text = selectedItem.Phone;
            entryDescription.Text = selectedItem.Description;
            entryPhone.Sensitive = false;
        }
        /// <summary>
        /// An empty description only shows a warning, and nothing is saved. Otherwise an empty
        /// entryId inserts a new entry and a filled one updates the entry with that Id. The list is
        /// sorted and the grid refreshed, the form is reset to insert mode, and ListChanged is
        /// raised.
        /// </summary>
        private void OnButtonSaveClicked(XDctrButtonWT button)
        {
            if (string.IsNullOrEmpty(entryDescription.Text))
                MessageDG.ShowExclamation(mainWindow, Language.Translate(14317), Language.Translate(42517));
            else
            {
                if (string.IsNullOrEmpty(entryId.Text))
                {
                    DeliveryBlackListBE newBLItem = new DeliveryBlackListBE();
                    newBLItem.Phone = entryPhone.Text;
                    newBLItem.Description = entryDescription.Text;
                    _deliveryBlacklistProvider.Insert(newBLItem);
                    // The inserted object has no Id from the form, so the provider's last Id is
                    // read right after Insert and stored on it. Later double-clicks and updates
                    // then match this row by Id.
                    int newId = _deliveryBlacklistProvider.GetLastId();
                    newBLItem.Id = newId;
                    listBlackList.Add(newBLItem);
                }
                else
                {
                    // Edit replaces the row matched by the Id in entryId, whatever the grid has
                    // selected now.
                    listBlackList.RemoveAll(x => x.Id == Convert.ToInt32(entryId.Text));
                    // Builds a new object from the form and the Id in entryId instead of changing
                    // the old list item. That object is sent to Update and then added in place of
                    // the row removed above.
                    DeliveryBlackListBE oldBLItem = new DeliveryBlackListBE();
                    oldBLItem.Id = Convert.ToInt32(entryId.Text);
                    oldBLItem.Phone = entryPhone.Text;
                    oldBLItem.Description = entryDescription.Text;
                    _deliveryBlacklistProvider.Update(oldBLItem);
                    listBlackList.Add(oldBLItem);
                }
                // Keeps the grid in description order after every save. For example, a list with
                // descriptions "b" and "a" becomes "a", "b".
                listBlackList.Sort(delegate(DeliveryBlackListBE X, DeliveryBlackListBE Y) { return X.Description.CompareTo(Y.Description); });
                this.gridBlackList.SetSource(listBlackList);

                // Clearing entryId here means that saving again inserts instead of updating the
                // same row.
                entryId.Text = "";
                entryDescription.Text = "";
                entryPhone.Text = phoneNumber; 
                if (!string.IsNullOrEmpty(phoneNumber))
                {
                    this.entryDescription.GrabFocus();
                    this.entryPhone.Sensitive = false;
                }
                else
                {
                    this.entryPhone.Sensitive = true;
                    this.entryPhone.GrabFocus();
                }
                if (ListChanged != null)
                {
                    ListChanged(this, null);
                }
            }
        }
        #endregion
    }
}
