/*
 * Edits tax regions, each identified by an upper-cased KeyId plus a country, in a modal dialog
 * that shows a region grid beside an entry form. The country combo lists items in the same order
 * as _listCountries. Typing a KeyId or changing the country looks that pair up in
 * GlobalVars.GlobalListRegions, then either loads its description or prepares a new region. Save
 * and Delete re-read the pair through TaxRegionProvider, write or remove it, then reload the grid
 * and the GlobalVars lists so later lookups see the change. Closing reloads taxes, notifies
 * terminals and destroys the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// The dialog builds its own widget tree in MyBuild. All state is held in the fields below, and
    /// the Gtk signal handlers share it.
    /// </summary>
    public class XConfigRegionUI : Gtk.Dialog
    {
        /// <summary>
        /// Holds the last widget that gained focus and passed ActivateKeyboard's type check;
        /// OpenKeyboard writes into it. Focus moving to another widget only disables keyboardButton
        /// and leaves this reference as it was.
        /// </summary>
        private object currentFocusedObject;
        private Gtk.Window _parentWindow;
        
        private Gtk.Fixed fix;
        private Gtk.VBox mainVBox;
        private Gtk.HBox mainHBox;
        
        private XDctrButtonWT buttonCountry;
        private Gtk.ComboBox comboCountry;

        private Gtk.Label labelKeyId;
        private EntryXD txtKeyId;

        private Gtk.Label labelDescription;
        private EntryXD txtDescription;

        private Gtk.HBox hbox2;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT buttonNew;
        private Gtk.Fixed fixed4;
        private XDctrButtonWT buttonDelete;
        private XDctrButtonWT buttonClose;
        private XDctrButtonWT buttonSave;

        private Gtk.VSeparator vsep;

        private DataGridList<XConfigRegionBE> gridList;

        /// <summary>
        /// Rows shown in gridList; ReloadGrid replaces this list after each save or delete.
        /// </summary>
        private List<XConfigRegionBE> _listRegions;
        /// <summary>
        /// Index i here is item i in comboCountry, because LoadComboCountry fills both from one
        /// GetAll result. Every handler uses comboCountry.Active directly as an index into this
        /// list.
        /// </summary>
        private List<XConfigCountryBE> _listCountries;
        
        /// <summary>
        /// Set by the KeyId lookup, row activation, save and delete. It holds either a stored
        /// region or a fresh one with only CountryId set.
        /// </summary>
        private XConfigRegionBE _currentRegion;

        private TaxRegionProvider _taxRegionProvider = new RalnoRa.Data.TaxRegionProvider();
        private TaxCountryProvider _taxCountryProvider = new RalnoRa.Data.TaxCountryProvider();
        
        // Form Declaration
        public XConfigRegionUI(Gtk.Window parent)
        {
            _parentWindow = parent;
            TransientFor = _parentWindow;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            
            _listRegions = _taxRegionProvider.GetAll();
            _listCountries = _taxCountryProvider.GetAll();
            
            // Each column spec is a comma-joined string: a translated header, then an
            // XConfigRegionBE property name, then left and a number.
            gridList = new DataGridList<XConfigRegionBE>(_listRegions,
                                                         new string[] { Language.Translate(4251) + ",KeyId,left,80",
                                                             Language.Translate(70) + ",Description,left,120",
                                                             Language.Translate(4261) + ",CountryDescriptionHolder,left,80"
                                                         });


            gridList.SetScrollBarPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
            // MyBuild must run first because CleanUp and the loop use its widgets. By now
            // comboCountry.Changed is attached and txtKeyId is empty, so selecting the client
            // country runs CleanUp again. If no country matches, the combo stays on item 0, which
            // MyBuild set.
            MyBuild();
            CleanUp();
            for (int i = 0; i < _listCountries.Count; i++)
            {
                if(_listCountries[i].Id == SolroMex.ClientCountryCode)
                {
                    comboCountry.Active = i;
                    break;
                }
            }
            
        }

        // Screen
        public void MyBuild()
        {
            int windowWidth = ViewUtils.scale(750);
            int windowHeight = ViewUtils.scaleHeight(300);
            
            // Code for XRest.XConfigRegionUI
            this.Name = "XRest.XConfigRegionUI";
            this.Title = Language.Translate(44363);
            this.TypeHint = Gdk.WindowTypeHint.Utility;
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Modal = true;
            // With no decorations there is no title-bar close; the dialog ends through buttonClose
            // or a delete event, and both reach OnDeleteEvent.
            this.Decorated = false;
            this.BorderWidth = ((uint)(3));
            this.Resizable = false;
            this.AllowGrow = false;
            this.TransientFor = _parentWindow;
            this.WidthRequest = windowWidth;
            this.HeightRequest = windowHeight;
            
            this.DeleteEvent += new Gtk.DeleteEventHandler(this.OnDeleteEvent);
            this.fix = new Gtk.Fixed();
            // fix is the only child of the dialog's VBox; mainVBox is placed at 0,0 inside it at
            // the same scaled size.
            SkinUtilsUI.Background.SetFixedBackgroundColor(this.fix, windowWidth, windowHeight);
            this.VBox.Add(this.fix);
            this.mainVBox = new Gtk.VBox();
            this.mainVBox.Spacing = 6;
            this.mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
            this.mainVBox.HeightRequest = windowHeight;
            this.mainVBox.WidthRequest = windowWidth;

            this.mainHBox = new Gtk.HBox();
            this.mainHBox.Spacing = 6;

            Gtk.VBox vbox = new Gtk.VBox();
            vbox.Spacing = 6;
            
            Gtk.HBox hboxCountry = new Gtk.HBox();
            buttonCountry = new XDctrButtonWT(ButtonType.Country);
            buttonCountry.Text = Language.Translate(4261);
            buttonCountry.WidthRequest = ViewUtils.scale(100);
            buttonCountry.HeightRequest = 40;
            buttonCountry.Clicked += OnButtonCountryClicked;
            hboxCountry.PackStart(buttonCountry, false, false, 6);
            comboCountry = Gtk.ComboBox.NewText();
            comboCountry.Sensitive = true;
            comboCountry.WidthRequest = 150;
            LoadComboCountry();
            // This runs before the Changed handlers are attached at the end of MyBuild.
            // OnComboCountryChanged reads txtKeyId, which is not created until further down.
            comboCountry.Active = 0;
            hboxCountry.PackStart(comboCountry, false, false, 6);
            vbox.PackStart(hboxCountry, false, false, 6);

            Gtk.HBox hboxKeyId = new Gtk.HBox();
            this.labelKeyId = new Gtk.Label(Language.Translate(4294) + ":");
            this.labelKeyId.WidthRequest = ViewUtils.scale(100);
            SkinUtilsUI.Font.SetLabelFont(this.labelKeyId);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelKeyId, String.Empty);
            this.labelKeyId.Xalign = 0;
            hboxKeyId.PackStart(this.labelKeyId, false, false, 6);
            this.txtKeyId = new EntryXD();
            this.txtKeyId.Format = EntryXD.FormatType.Text;
            // KeyId is limited to 5 characters; the lookups compare it after Trim and ToUpper.
            this.txtKeyId.MaxLength = 5;
            this.txtKeyId.WidthRequest = 70;
            // Focus on either entry goes through ActivateKeyboard, which decides whether
            // keyboardButton is enabled.
            this.txtKeyId.FocusInEvent += new Gtk.FocusInEventHandler(this.ActivateKeyboard);
            hboxKeyId.PackStart(this.txtKeyId, false, false, 6);
            vbox.PackStart(hboxKeyId, false, false, 6);
            
            Gtk.HBox hboxDescription = new Gtk.HBox();
            this.labelDescription = new Gtk.Label(Language.Translate(12323) + " :");
            SkinUtilsUI.Font.SetLabelFont(this.labelDescription);
            SkinUtilsUI.Font.SetLabelFontColor(this.labelDescription, String.Empty);
            this.labelDescription.WidthRequest = ViewUtils.scale(100);
            this.labelDescription.Xalign = 0;
            hboxDescription.PackStart(this.labelDescription, false, false, 6);
            this.txtDescription = new EntryXD();
            this.txtDescription.Format = EntryXD.FormatType.Text;
            this.txtDescription.MaxLength = 20;
            this.txtDescription.FocusInEvent += new Gtk.FocusInEventHandler(this.ActivateKeyboard);
            hboxDescription.PackStart(this.txtDescription, false, false, 6);
            vbox.PackStart(hboxDescription, false, false, 6);

            Gtk.HBox hbox_ = new Gtk.HBox();
            Gtk.Fixed _fixed = new Gtk.Fixed();
            // This expanding empty Fixed takes the spare height of the form column, which keeps
            // the country, KeyId and description rows at the top.
            hbox_.PackStart(_fixed, true, true, 0);
            vbox.PackStart(hbox_, true, true, 6);
            
            this.hbox2 = new Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;
            this.hbox2.WidthRequest= ViewUtils.scale(windowWidth-20);

            
            // Container child hbox2.Gtk.Box+BoxChild
            this.keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            this.keyboardButton.CanFocus = true;
            this.keyboardButton.Name = "keyboardButton";
            // Opens an on-screen keyboard for currentFocusedObject.
            this.keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OpenKeyboard);
            this.hbox2.Add(this.keyboardButton);
            global::Gtk.Box.BoxChild w2 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.keyboardButton]));
            w2.Position = 0;
            w2.Expand = false;
            w2.Fill = false;
            
            // Container child hbox2.Gtk.Box+BoxChild
            this.buttonNew = new XDctrButtonWT(ButtonType.New);
            this.buttonNew.HeightRequest=40;
            this.buttonNew.CanFocus = true;
            this.buttonNew.Name = "buttonNew";
            this.buttonNew.Text = Language.Translate(32);
            this.hbox2.Add(this.buttonNew);
            global::Gtk.Box.BoxChild w3 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.buttonNew]));
            w3.Position = 1;
            w3.Expand = false;
            w3.Fill = false;
            this.buttonNew.Clicked +=new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonNewClick);
            this.fixed4 = new Gtk.Fixed();
            this.fixed4.Name = "fixed4";
            this.fixed4.HasWindow = false;
            // fixed4 is added without Expand=false, unlike its siblings, so it keeps Add's default
            // expand. It takes the spare width and pushes Delete, Close and Save to the right end.
            this.hbox2.Add(this.fixed4);
            global::Gtk.Box.BoxChild w4 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.fixed4]));
            w4.Position = 2;
            
            // Container child hbox2.Gtk.Box+BoxChild
            this.buttonDelete = new XDctrButtonWT(ButtonType.Delete);
            this.buttonDelete.HeightRequest=40;
            // Delete stays disabled until a lookup or a row activation finds a stored region.
            this.buttonDelete.Sensitive = false;
            this.buttonDelete.CanFocus = true;
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonDeleteClicked);
            this.hbox2.Add(this.buttonDelete);
            global::Gtk.Box.BoxChild w5 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.buttonDelete]));
            w5.Position = 3;
            w5.Expand = false;
            w5.Fill = false;
            
            // Container child hbox2.Gtk.Box+BoxChild
            this.buttonClose = new XDctrButtonWT(ButtonType.Close);
            this.buttonClose.HeightRequest=40;
            this.buttonClose.CanFocus = true;
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonCloseClicked);
            this.hbox2.Add(this.buttonClose);
            global::Gtk.Box.BoxChild w6 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.buttonClose]));
            w6.Position = 4;
            w6.Expand = false;
            w6.Fill = false;
            
            // Container child hbox2.Gtk.Box+BoxChild
            this.buttonSave = new XDctrButtonWT(ButtonType.Save);
            this.buttonSave.HeightRequest=40;
            this.buttonSave.CanFocus = true;
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonSaveClicked);
            this.hbox2.Add(this.buttonSave);
            global::Gtk.Box.BoxChild w7 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.buttonSave]));
            w7.Position = 5;
            w7.Expand = false;
            w7.Fill = false;
            this.vsep = new Gtk.VSeparator();

            // Activating a grid row loads that region's country and KeyId into the form.
            this.gridList.RowActivated += new Gtk.RowActivatedHandler(this.OnRowActivated);
            this.gridList.SetDataGridLines(Gtk.TreeViewGridLines.Both);

            this.mainHBox.PackStart(vbox, false, true, 10);
            this.mainHBox.PackStart(this.vsep, false, false, 10);
            this.mainHBox.PackStart(this.gridList, true, true, 10);

            this.mainVBox.PackStart(this.mainHBox, true, true, 6);
            this.mainVBox.PackStart(this.hbox2, false, true, 6);
            this.fix.Put(this.mainVBox,0,0);
            this.ShowAll();

            // These handlers are attached last, so building the widgets and setting the initial
            // combo item do not start lookups.
            this.txtKeyId.Changed += OnTxtKeyIdTextChange;
            this.comboCountry.Changed += OnComboCountryChanged;
        }
        
        /// <summary>
        /// The same teardown path serves the window delete event and buttonClose. It refreshes
        /// global taxes, notifies terminals of the configuration change, then destroys the dialog.
        /// args is never read.
        /// </summary>
        protected void OnDeleteEvent(object o, Gtk.DeleteEventArgs args)
        {
            RalnoRa.Utils.GlobalVars.LoadTaxes();
            
            TerminalProvider terminalProv = new TerminalProvider();
            terminalProv.NotifyTerminals_Configuration();
            
            Destroy();
        }

        protected void OnTxtKeyIdTextChange(object sender, EventArgs e)
        {
            // Active is -1 when no item is selected, for example after OnRowActivated sets
            // GetCountryPosition's -1. Forcing it to 0 keeps the _listCountries index below in
            // range when the list is non-empty.
            if (comboCountry.Active < 0)
            {
                comboCountry.Active = 0;
            }

            // The lookup uses the GlobalVars region list, which only changes after a save or delete
            // reloads it. The country comes from _listCountries, which matches the combo order.
            // SingleOrDefault throws if the same KeyId and country pair appears twice.
            _currentRegion = GlobalVars.GlobalListRegions.SingleOrDefault(o => o.KeyId == txtKeyId.Text.Trim().ToUpper() &&
                                                                                        o.CountryId == _listCountries[comboCountry.Active].Id);
            // Found: show the stored description and allow deletion.
            if (_currentRegion != null)
            {
                txtDescription.Text = _currentRegion.Description;
                buttonDelete.Sensitive = true;
            }
            else
            {
                // Not found: a fresh region carries only the chosen CountryId. KeyId and
                // Description are only assembled when Save is pressed.
                _currentRegion = new XConfigRegionBE();
                _currentRegion.CountryId = _listCountries[comboCountry.Active].Id;
                txtDescription.Text = "";
                buttonDelete.Sensitive = false;
            }
        }
        
        private void OnComboCountryChanged(object sender, EventArgs e)
        {
            // Setting the same text again would emit no Changed signal, so the key goes through an
            // empty value and back. Both steps fire OnTxtKeyIdTextChange. The last one repeats the
            // lookup for the unchanged key under the newly chosen country, e.g. key N1 is looked
            // up in the country at the new index.
            if (txtKeyId.Text != "")
            {
                string keyId = txtKeyId.Text;
                txtKeyId.Text = "";
                txtKeyId.Text = keyId;
            }
            else
            {
                // With no key there is nothing to look up, so only the description and the Delete
                // state are reset.
                CleanUp();
            }
        }
        
        protected void OnRowActivated(object o, Gtk.RowActivatedArgs args)
        {
            // An empty or missing grid list leaves the form untouched.
            if (gridList.DocumentList == null)
                return;
            if (gridList.DocumentList.Count == 0)
                return;
            
            _currentRegion = (XConfigRegionBE)gridList.GetSelectedDocument();
            
            if (_currentRegion != null)
            {
                // The key and country are copied first, because the combo and text changes below
                // run the lookup handlers, which overwrite _currentRegion.
                string keyId = _currentRegion.KeyId;
                int countryId = _currentRegion.CountryId;

                CleanUp();
                // Clearing the key first sends the combo change down the CleanUp path instead of a
                // lookup with a stale key. Setting keyId then runs one lookup, which fills the
                // description and enables Delete. A country missing from _listCountries gives -1
                // here, and the text-change handler moves the combo to 0.
                txtKeyId.Text = "";
                comboCountry.Active = GetCountryPosition(countryId);
                txtKeyId.Text = keyId;
            }
        }

        protected void OnButtonCountryClicked(XDctrButtonWT button)
        {
            // Run blocks until the country dialog closes. Countries may have changed there, so the
            // combo is rebuilt from the provider.
            new XConfigCountryUI(this) { Modal = true }.Run();
            LoadComboCountry();
            CleanUp();
            // Item 0 is the fallback when the client country code is not in the refreshed list.
            comboCountry.Active = 0;
            for (int i = 0; i < _listCountries.Count; i++)
            {
                if(_listCountries[i].Id == SolroMex.ClientCountryCode)
                {
                    comboCountry.Active = i;
                    break;
                }
            }
        }
        
        //--- New Object
        protected void OnButtonNewClick(XDctrButtonWT button)
        {
            // CleanUp leaves the KeyId text alone, so it is cleared here. That fires a lookup with
            // an empty key, which prepares a new region.
            CleanUp();
            txtKeyId.Text = "";
            txtKeyId.GrabFocus();
            for (int i = 0; i < _listCountries.Count; i++)
            {
                if(_listCountries[i].Id == SolroMex.ClientCountryCode)
                {
                    comboCountry.Active = i;
                    break;
                }
            }
        }
        
        //--- Save
        protected void OnButtonSaveClicked(XDctrButtonWT button)
        {
            // Both fields must be non-blank after trimming before anything is read from storage.
            if (txtKeyId.Text.Trim() == "")
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44364));
                return;
            }

            if (txtDescription.Text.Trim() == "")
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44365));
                return;
            }
            
            // The existing row is read from storage through the provider rather than from the
            // GlobalVars list. This Get runs before the try block.
            _currentRegion = null;
            _currentRegion = new XConfigRegionBE();
            _currentRegion.KeyId = txtKeyId.Text.Trim().ToUpper();
            _currentRegion = _taxRegionProvider.Get(_currentRegion.KeyId, _listCountries[comboCountry.Active].Id);
            
            try
            {
                if (_currentRegion == null)
                {
                    _currentRegion = new XConfigRegionBE();
                    _currentRegion.KeyId = txtKeyId.Text.Trim().ToUpper();
                    // KeyId is trimmed and upper-cased but Description is kept as typed, e.g. " n1
                    // " with " East" saves KeyId N1 and description " East".
                    _currentRegion.Description = txtDescription.Text;
                    _currentRegion.CountryId = _listCountries[comboCountry.Active].Id;
                    // The second argument is true on this new-record path and false on the
                    // existing-record path below.
                    _taxRegionProvider.Save(_currentRegion, true);
                }
                else
                {
                    _currentRegion.Description = txtDescription.Text;
                    _currentRegion.CountryId = _listCountries[comboCountry.Active].Id;
                    _taxRegionProvider.Save(_currentRegion, false);
                }

                // CleanUp clears the description and disables Delete but leaves the saved KeyId in
                // its entry.
                CleanUp();
                ReloadGrid();
                // Reloading the global lists makes the next KeyId lookup find the region just
                // saved.
                GlobalVars.LoadListCountries();
                GlobalVars.LoadListRegions();
                GlobalVars.LoadTaxes();

                txtKeyId.GrabFocus();
            }
            catch (Exception oEx)
            {
                Log.Write(oEx);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(14271));
            }
        }
        
        //--- Delete
        protected void OnButtonDeleteClicked(XDctrButtonWT button)
        {
            // As in Save, the region is re-read from storage by trimmed, upper-cased KeyId and the
            // selected country. The confirmation is only asked when a stored row exists.
            _currentRegion = null;
            _currentRegion = new XConfigRegionBE();
            _currentRegion.KeyId = txtKeyId.Text.Trim().ToUpper();
            _currentRegion = _taxRegionProvider.Get(_currentRegion.KeyId, _listCountries[comboCountry.Active].Id);
            if (_currentRegion != null)
            {
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(14270)) == MessageDG.MessageResponse.Yes)
                {
                    try
                    {
                        _taxRegionProvider.Delete(_currentRegion);
                    }
                    catch (Exception oEx)
                    {
                        Log.Write(oEx);
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14273));
                    }

                    // This refresh also runs when Delete has failed, so the grid always shows what
                    // is actually stored. The global region list is reloaded as well.
                    CleanUp();
                    ReloadGrid();
                    GlobalVars.LoadListRegions();
                    RalnoRa.Utils.GlobalVars.LoadTaxes();
                }
            }
        }

        
        //--- Close
        protected void OnButtonCloseClicked(XDctrButtonWT button)
        {
            // Close goes through the same reload, notify and destroy sequence as the window delete
            // event.
            OnDeleteEvent(this, null);
        }

        /// <summary>
        /// Only the description and the Delete state are reset; the KeyId text and the combo
        /// selection stay. Callers that need an empty key clear txtKeyId themselves.
        /// </summary>
        public void CleanUp()
        {
            txtDescription.Text = "";
            buttonDelete.Sensitive = false;
            txtKeyId.GrabFocus();
        }

        /// <summary>
        /// The grid gets a fresh GetAll result; the empty list created first is replaced at once.
        /// </summary>
        public void ReloadGrid()
        {
            _listRegions = new List<XConfigRegionBE>();
            _listRegions = _taxRegionProvider.GetAll();
            gridList.ModifyList(_listRegions);
        }

        /// <summary>
        /// Returns the combo index for a country Id, or -1 when the Id is not in _listCountries.
        /// </summary>
        public int GetCountryPosition(int countryId)
        {
            for (int i = 0; i < _listCountries.Count; i++)
            {
                if (_listCountries[i].Id == countryId)
                {
                    return i;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Both _listCountries and the combo model come from one GetAll call, so their indexes stay
        /// aligned after each reload.
        /// </summary>
        public void LoadComboCountry()
        {
            _listCountries = _taxCountryProvider.GetAll();
            // Clear removes the cell renderers added by an earlier call, so repeated loads do not
            // stack a second text column. The model is then replaced entirely.
            comboCountry.Clear();

            Gtk.CellRendererText cell = new Gtk.CellRendererText();
            comboCountry.PackStart(cell, false);
            comboCountry.AddAttribute(cell, "text", 0);

            Gtk.ListStore Sstore = new Gtk.ListStore(typeof(string));
            comboCountry.Model = Sstore;

            for (int itemInList = 0; itemInList < _listCountries.Count; ++itemInList)
            {
                // Each item reads Id, a dash, then the description, e.g. Id 3 with description
                // North shows as 3-North.
                Sstore.AppendValues(_listCountries[itemInList].Id.ToString() + "-" + _listCountries[itemInList].Description);
            }
        }
        
        /// <summary>
        /// keyboardButton is enabled only when the sender's exact type, not a subclass, is one of
        /// the three checked types and it holds focus. That sender is then recorded in
        /// currentFocusedObject.
        /// </summary>
        protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
        {
            keyboardButton.Sensitive = false;
            if (sender.GetType() == typeof(EntryXD))
            {
                if ((sender as EntryXD).IsFocus)
                {
                    currentFocusedObject = sender;
                    keyboardButton.Sensitive = true;
                }
            }
            if (sender.GetType() == typeof(Gtk.TextView))
            {
                if ((sender as Gtk.TextView).IsFocus)
                {
                    currentFocusedObject = sender;
                    keyboardButton.Sensitive = true;
                }
            }
            if (sender.GetType() == typeof(FormatedEntryWT))
            {
                if ((sender as FormatedEntryWT).IsFocus)
                {
                    currentFocusedObject = sender;
                    keyboardButton.Sensitive = true;
                }
            }
        }
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    EntryXD entryXD = currentFocusedObject as EntryXD;
                    EntryXD xEntry;
                    // Text-format entries get the full keyboard, which receives the entry by ref;
                    // ShowAll is called again after it returns.
                    if (entryXD.Format == EntryXD.FormatType.Text)
                    {
                        xEntry = currentFocusedObject as EntryXD;
                        new KeyboardWT(this, ref xEntry, false);
                        this.ShowAll();
                    }
                    else
                    {
                        // Other formats use the numeric keyboard; its Run result is cast to
                        // Decimal and written back as that number's string.
                        XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");
                        Decimal result = (Decimal)numericKeyboard.Run();
                        entryXD.Text = result.ToString();
                    }
                }
                if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
                {
                    Gtk.TextView _textView = currentFocusedObject as Gtk.TextView;
                    // A TextView gets the full keyboard created in multi-line form and set to
                    // modal.
                    new KeyboardWT(this, ref _textView, false, true).Modal = true;
                }
            }
        }
    }
}
