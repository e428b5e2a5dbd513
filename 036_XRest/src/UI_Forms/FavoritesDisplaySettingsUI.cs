/*
 * Shows a modal, undecorated window that edits the display settings for the favourites item group
 * and its items, kept under the key Int32.MaxValue. The constructor lays out a title and a
 * notebook with two tabs, each holding a ButtonConfigWT editor; the item editor's text entry is
 * disabled. It then loads the stored settings through ConfigProvider or falls back to defaults,
 * and adds keyboard, save and back buttons. Saving copies both editors' values into a new settings
 * object, persists it and, on success, puts a clone into
 * GlobalVars.GlobalItemGroupDisplaySettings. The keyboard button acts on the last text widget that
 * ActivateKeyboard recorded as focused.
 */
using Gdk;
using Gtk;
using System;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.UI_Forms
{
    public class FavoritesDisplaySettingsUI : Gtk.Window
    {
        #region Vars
        private VBox mainVBox;
        private HBox buttonHBox;
        /// <summary>
        /// Unscaled base size; ViewUtils scales it both for the window request and for the painted
        /// background.
        /// </summary>
        private int winWidth = 820;
        private int winHeigth = 400;

        private NotebookXD notebook;

        private ButtonConfigWT _itemgroupSettings;
        private ButtonConfigWT _itemSettings;
        private XDctrButtonWT keyboardButton, buttonClose, buttonSave;
        /// <summary>
        /// Set by ActivateKeyboard and read by OpenKeyboard; it stays null until a watched widget
        /// gains focus, so until then the keyboard button does nothing.
        /// </summary>
        private object currentFocusedObject = null;
        /// <summary>
        /// Loaded in the constructor, then replaced by a freshly built object in Save.
        /// </summary>
        private ItemGroupDisplaySettings _itemGroupDisplaySettings;
        #endregion Vars


        public FavoritesDisplaySettingsUI(Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
        {
            //Widgets
            this.WidthRequest = ViewUtils.scale(winWidth);
            this.HeightRequest = ViewUtils.scaleHeight(winHeigth);
            this.Name = "FavoritesDisplaySettingsUI";
            this.Title = "FavoritesDisplaySettingsUI";
            this.TypeHint = WindowTypeHint.Dialog;
            this.TransientFor = parent;
            this.Modal = true;
            this.WindowPosition = WindowPosition.CenterAlways;
            this.Resizable = false;
            this.AllowGrow = false;
            this.Decorated = false;

            Fixed fixed1 = new Fixed();
            // The background is painted on a Fixed container at the scaled window size, and
            // mainVBox is placed at its origin.
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixed1, ViewUtils.scale(winWidth), ViewUtils.scaleHeight(winHeigth));
            this.Add(fixed1);

            mainVBox = new VBox();
            mainVBox.BorderWidth = 15;
            fixed1.Put(mainVBox, 0, 0);

            var macchinaSettings = new Label();
            macchinaSettings.LabelProp = Language.Translate(2100);
            macchinaSettings.Xalign = 0f;
            macchinaSettings.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale(14)));
            SkinUtilsUI.Font.SetLabelFontColor(macchinaSettings, "");

            mainVBox.PackStart(macchinaSettings, false, false, 0);
            // An empty Fixed packed with expand acts as a flexible spacer between the title and
            // the notebook.
            mainVBox.PackStart(new Fixed(), true, true, 20);

            // start notebook
            notebook = new NotebookXD();
            notebook.Name = "notebook";
            mainVBox.PackStart(notebook, false, false, 5);

            //ItemGroupDisplaySettings
            var itemGroupHbox = new VBox();
            _itemgroupSettings = new ButtonConfigWT(this, typeof(ItemGroupDisplaySettings));
            // Only the group editor's entry feeds the focus tracking; the item editor's entry is
            // made non-editable and insensitive below.
            _itemgroupSettings.EntryText.FocusInEvent += ActivateKeyboard;
            itemGroupHbox.PackStart(_itemgroupSettings, true, false, 5);
            notebook.AddNewTab(Language.Translate(38390), null, itemGroupHbox);

            //ItemDisplaySettings
            var itemHbox = new VBox();
            _itemSettings = new ButtonConfigWT(this, typeof(ItemDisplaySettings));
            _itemSettings.EntryText.IsEditable = false;
            _itemSettings.EntryText.Sensitive = false;
            itemHbox.PackStart(_itemSettings, true, false, 5);
            notebook.AddNewTab(Language.Translate(38391), null, itemHbox);


            var _Provider = new ConfigProvider();
            // Int32.MaxValue is the key of the favourites settings record; Save and the global
            // cache use the same key.
            _itemGroupDisplaySettings = new ItemGroupDisplaySettings(Int32.MaxValue);
            // When the provider reports a stored record, both editors load from it, the item
            // editor from its nested ItemDisplaySettings. Otherwise the group editor gets a
            // default with translated upper-case text and the item editor gets null text.
            if (_Provider.Get(_itemGroupDisplaySettings))
            {
                _itemgroupSettings.SetDisplaySettings(_itemGroupDisplaySettings);
                _itemSettings.SetDisplaySettings(_itemGroupDisplaySettings.ItemDisplaySettings);
            }
            else
            {
                _itemgroupSettings.SetDisplaySettings(typeof(ItemGroupDisplaySettings), Language.Translate(38066).ToUpper());

                _itemSettings.SetDisplaySettings(typeof(ItemDisplaySettings), null);
            }

            //Widgets
            keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            keyboardButton.Clicked += OpenKeyboard;

            buttonSave = new XDctrButtonWT(ButtonType.Save);
            buttonSave.Clicked += ButtonSave_Clicked;

            buttonClose = new XDctrButtonWT(ButtonType.Back);
            buttonClose.Clicked += ButtonCloseOnClicked;

            buttonHBox = new HBox();
            buttonHBox.PackStart(keyboardButton, false, false, 0);
            buttonHBox.PackEnd(buttonClose, false, false, 0);
            // PackEnd places widgets from the right edge, so close ends up rightmost with save to
            // its left, while the keyboard button stays on the left.
            buttonHBox.PackEnd(buttonSave, false, false, 5);

            mainVBox.PackStart(new Fixed(), true, true, 25);
            mainVBox.PackEnd(buttonHBox, false, false, 5);
            ShowAll();
        }

        private void ButtonCloseOnClicked(XDctrButtonWT button)
        {
            // Closes without saving; any edits are discarded.
            Destroy();
        }

        /// <summary>
        /// On success a confirmation is shown and the window closes; on any exception it is logged,
        /// a warning is shown and the window stays open for another try.
        /// </summary>
        private void ButtonSave_Clicked(XDctrButtonWT button)
        {
            try
            {
                Save();
                MessageDispatcher.Show(Language.Translate(35501), Constant.ApplicationName);
                Destroy();
            }

            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.Show(Language.Translate(35505), Constant.ApplicationName, MessageButton.Ok, MessageImage.Warning);
            }

        }

        /// <summary>
        /// Does nothing unless both editors exist and at least one reports a change. It asks the
        /// provider whether a record already exists to choose between insert and update, builds the
        /// new object, saves it, and then adds or replaces the cache entry.
        /// </summary>
        public void Save()
        {
            if (_itemgroupSettings != null && _itemSettings != null)
            {
                if (_itemgroupSettings.SettingsHasChanged || _itemSettings.SettingsHasChanged)
                {
                    bool _new = true;
                    ConfigProvider _Provider = new ConfigProvider();
                    // Makes sure Get receives a non-null object; the constructor normally sets
                    // this field already.
                    if (_itemGroupDisplaySettings == null)
                    {
                        _itemGroupDisplaySettings = new ItemGroupDisplaySettings();
                    }

                    // Only the existence result matters here; it decides the _new flag, and the
                    // object is then replaced.
                    if (_Provider.Get(_itemGroupDisplaySettings))
                    {
                        _new = false;
                    }

                    // A new object is built from the group editor's current values, with the key
                    // fixed at Int32.MaxValue, one property at a time.
                    _itemGroupDisplaySettings = new ItemGroupDisplaySettings(Int32.MaxValue)
                    {
                        Text = _itemgroupSettings.GetDisplaySetting().Text,
                        Font = _itemgroupSettings.GetDisplaySetting().Font,
                        FontColor = _itemgroupSettings.GetDisplaySetting().FontColor,
                        FontPosition = _itemgroupSettings.GetDisplaySetting().FontPosition,
                        ImagePath = _itemgroupSettings.GetDisplaySetting().ImagePath,
                        ImagePosition = _itemgroupSettings.GetDisplaySetting().ImagePosition,
                        BackgroudImagePath = _itemgroupSettings.GetDisplaySetting().BackgroudImagePath,
                    };

                    _itemGroupDisplaySettings.ItemDisplaySettings = _itemSettings.GetDisplaySetting();
                    // The global cache changes only when the provider reports that the save
                    // succeeded.
                    if (_Provider.Save(_itemGroupDisplaySettings, _new))
                    {
                        if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(Int32.MaxValue))
                            GlobalVars.GlobalItemGroupDisplaySettings[Int32.MaxValue] = _itemGroupDisplaySettings.Clone();
                        else
                            GlobalVars.GlobalItemGroupDisplaySettings.Add(Int32.MaxValue, _itemGroupDisplaySettings.Clone());
                    }
                }
            }
        }

        #region KeyBoardEvents
        /// <summary>
        /// The keyboard button is disabled first and re-enabled only when the sender's exact type
        /// is Entry, TextView or FormatedEntryWT and it has focus; subclasses of those types do not
        /// match.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            keyboardButton.Sensitive = false;
            if (sender.GetType() == typeof(Entry) && (sender as Entry).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
        }

        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(Entry))
                {
                    Entry _entry = currentFocusedObject as Entry;

                    // An entry named "XDctrNumbersEntry" gets the numeric keypad, and the decimal
                    // that Run returns is written as the entry text.
                    if (_entry.Name.ToString().Equals("XDctrNumbersEntry"))
                    {
                        XDctrNumericKeyboardWT _numKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");

                        decimal value = (decimal)_numKeyboard.Run();
                        _entry.Text = value.ToString();
                    }
                    else
                    {
                        Entry _keyboardEntry = currentFocusedObject as Entry;
                        // The keyboard receives the entry by reference so it can edit it; ShowAll
                        // then shows the window again afterwards.
                        KeyboardWT keyboardEntry = new KeyboardWT(this, ref _keyboardEntry, false, true);

                        this.ShowAll();
                    }
                }
                else if (currentFocusedObject.GetType() == typeof(TextView))
                {
                    TextView _keyboardTextView = currentFocusedObject as TextView;
                    KeyboardWT keyboardSentence = new KeyboardWT(this, ref _keyboardTextView, false, true);
                    // For a TextView the keyboard window is made modal.
                    keyboardSentence.Modal = true;
                }
            }
        }
        #endregion KeyBoardEvents
    }

}
