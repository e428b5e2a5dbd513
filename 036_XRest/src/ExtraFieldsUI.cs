/*
 * Builds a modal, full-screen dialog that edits the extra fields of one extra table for the
 * current global customer entity, then saves them. ShowExtraFieldsFrom drives the flow:
 * LoadExtraFieldsData reads field metadata into dictionaries sharing an integer key,
 * LoadExtraFields turns each entry into a labelled widget, and OnSaveButtonClicked reads the
 * widgets back into the entity before persisting it. The same integer key links metadata, allowed
 * values and the created widget, so all three dictionaries must be filled in step. Text-like
 * widgets report focus to ActivateKeyboard, which enables the on-screen keyboard button that
 * OpenKeyboard uses.
 */
using Gtk;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;

namespace XRest
{
    public class ExtraFieldsUI : Gtk.Window
    {
        #region Widgets
        Gtk.VBox mainVBox;
        Gtk.VBox contentVBox;
        Gtk.HBox buttonHBox;
        Gtk.ScrolledWindow scrollContainer;

        /// <summary>
        /// The keyboard button starts disabled and is enabled only by ActivateKeyboard when a
        /// supported input widget gains focus.
        /// </summary>
        XDctrButtonWT exitButton;
        XDctrButtonWT saveButton;
        XDctrButtonWT keyboardButton;

        Label lbTableName;
        #endregion

        #region Private Properties

        /// <summary>
        /// Maps each field key to (qualified "table.field" name, field type, description, display
        /// order, length); the qualified name is the indexer key on the entity instance.
        /// </summary>
        private Dictionary<int, Tuple<string, Type, string, int, int>> DataIdentificationDictionary = new Dictionary<int, Tuple<string, Type, string, int, int>>();
        /// <summary>
        /// Reverse of DataIdentificationDictionary, so LoadExtraFields can recover a key after
        /// sorting the tuples; tuples compare by value, so a duplicate tuple would make Add throw.
        /// </summary>
        private Dictionary<Tuple<string, Type, string, int, int>, int> InvertedDataIdentificationDictionary = new Dictionary<Tuple<string, Type, string, int, int>, int>();
        /// <summary>
        /// Allowed values per key; a non-empty array on a string field turns it into a combo box
        /// both when building and when saving.
        /// </summary>
        private Dictionary<int, string[]> DataValuesDictionary = new Dictionary<int, string[]>();
        /// <summary>
        /// Widget created for each key, read back on save with a cast chosen by the same rules used
        /// to create it.
        /// </summary>
        private Dictionary<int, Widget> WidgetDictionary = new Dictionary<int, Widget>();

        /// <summary>
        /// The customer's entity taken from the global dictionary; edits are written straight into
        /// this shared object.
        /// </summary>
        ExtendableObject instance;
        ExtraFieldsTable table;
        Dictionary<string, ExtraFieldsTable> extraTables;
        Dictionary<string, EntityExtraField> extraFields;


        Type entityType = typeof(Entity);
        string tableDescription = "";
        /// <summary>
        /// Last text-like widget that gained focus; it is not cleared when focus moves, so
        /// OpenKeyboard targets the last one recorded.
        /// </summary>
        object currentFocusedObject;

        #endregion

        #region Constructor
        /// <summary>
        /// Lays out a scaled 1024x768 background holding a 984x728 column at offset 20,20: title
        /// label, scrollable field list, and a bottom row with the keyboard button at the left and
        /// cancel and accept at the right.
        /// </summary>
        public ExtraFieldsUI(Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
        {
            Decorated = false;
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            TransientFor = parent;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            Fixed background = new Fixed();

            background.WidthRequest = Convert.ToInt32(ViewUtils.scale(1024));
            background.HeightRequest = Convert.ToInt32(ViewUtils.scaleHeight(768));

            SkinUtilsUI.Background.SetFixedBackgroundColor(background, Convert.ToInt32(ViewUtils.scale(1024)), Convert.ToInt32(ViewUtils.scaleHeight(768)));
            Add(background);

            this.mainVBox = new VBox();
            this.buttonHBox = new HBox();
            this.contentVBox = new VBox();

            this.scrollContainer = new ScrolledWindow();
            this.scrollContainer.AddWithViewport(contentVBox);

            mainVBox.WidthRequest = Convert.ToInt32(ViewUtils.scale(984));
            mainVBox.HeightRequest = Convert.ToInt32(ViewUtils.scaleHeight(728));

            this.lbTableName = new Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(lbTableName, false, SkinUtilsUI.Font.FontSize.H2);
            lbTableName.Xalign = 0;

            mainVBox.PackStart(this.lbTableName, false, false, 0);
            mainVBox.PackStart(this.scrollContainer, true, true, 5);
            mainVBox.PackEnd(this.buttonHBox, false, false, 5);

            //painel de botões
            keyboardButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
            keyboardButton.Sensitive = false;
            keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);
            buttonHBox.PackStart(keyboardButton, false, false, 5);

            saveButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Accept);
            saveButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnSaveButtonClicked);
            buttonHBox.PackEnd(this.saveButton, false, false, 5);

            exitButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
            exitButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnExitButtonClicked);
            buttonHBox.PackEnd(this.exitButton, false, false, 5);

            background.Put(mainVBox, 20, 20);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Expected to be called once per window: calling it again would reuse key 0 and make the
        /// dictionary Add calls throw. Any failure while loading (for example a table name not in
        /// the extra-table dictionary) shows a localized message with the table name, logs it and
        /// destroys the window.
        /// </summary>
        public void ShowExtraFieldsFrom(string tableName)
        {
            try
            {
                LoadExtraFieldsData(tableName);
                LoadExtraFields();

            }
            catch (Exception ex)
            {
                MessageDG.ShowExclamation(this.TransientFor, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(42612) + " '" + tableName + "'");
                Log.Write(ex);

                this.Destroy();
            }
        }
        #endregion

        #region Private Methods
        private void LoadExtraFieldsData(string tableName)
        {
            // Indexing by the customer's KeyId throws if the entity is missing, which
            // ShowExtraFieldsFrom turns into its error message.
            instance = GlobalVars.GlobalDictionaryEntities[GlobalVars.GlobalCustomer.KeyId];
            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(entityType.Name))
            {
                this.extraTables = GlobalVars.GlobalDictionaryExtraTablesByType[entityType.Name];
                // Indexing throws when tableName is unknown; a missing entry is not checked here.
                this.table = extraTables[tableName];
                this.tableDescription = table.Description;

                // Fields are loaded only for single-registry tables; otherwise, or when the table
                // has no fields, the dictionaries stay empty and the window shows just the title
                // and buttons.
                if (!table.AllowMultipleRegistries)
                {
                    if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(table.GetFullTableName()))
                    {
                        this.extraFields = GlobalVars.GlobalDictionaryExtraFieldsByTable[table.GetFullTableName()];
                        int key = 0;

                        // Keys are numbered 0, 1, 2… over the fields in reverse dictionary order;
                        // display order comes later from Order, so this numbering only sets save
                        // order and tie-breaking.
                        foreach (EntityExtraField field in extraFields.Values.Reverse())
                        {
                            DataIdentificationDictionary.Add(key, new Tuple<string, Type, string, int, int>(this.table.Name + "." + field.Name, field.FieldType, field.Description, field.Order, field.Length));
                            InvertedDataIdentificationDictionary.Add(new Tuple<string, Type, string, int, int>(this.table.Name + "." + field.Name, field.FieldType, field.Description, field.Order, field.Length), key);
                            DataValuesDictionary.Add(key, field.Values.Values.ToArray());
                            key++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carrega os campos baseado nos dados
        /// </summary>
        private void LoadExtraFields()
        {
            lbTableName.Text = tableDescription;

            // OrderBy is stable, so fields with equal Order keep their key order, e.g. orders 2,
            // 1, 2 on keys 0, 1, 2 display as key 1, key 0, key 2.
            foreach (var item in DataIdentificationDictionary.Values.ToList().OrderBy(x => x.Item4).ToList())
            {
                int key = InvertedDataIdentificationDictionary[item];

                Label lb = new Label(item.Item3);
                lb.Xalign = 0;
                lb.Yalign = 0;
                lb.WidthRequest = Convert.ToInt32(ViewUtils.scale(300));

                Widget wdg = null;

                // Widget kind depends on type: a string with allowed values becomes a combo box, a
                // plain string a text view, Boolean a check box, DateTime a calendar, Int32 and
                // Decimal formatted entries, anything else a text view. Each branch first writes a
                // default into the entity when its value is null, so the entity is changed even if
                // the dialog is later cancelled.
                if (item.Item2 == typeof(string) && DataValuesDictionary[key].Length != 0) //combobox
                {
                    wdg = new ComboBoxXD(DataValuesDictionary[key]);
                    // A null value defaults to the first allowed value, which is safe to index
                    // because this branch requires a non-empty array.
                    if (this.instance[item.Item1] == null)
                        this.instance[item.Item1] = DataValuesDictionary[key][0];

                    ((ComboBoxXD)wdg).ActiveText = (string)this.instance[item.Item1];
                }
                else if (item.Item2 == typeof(string)) //text
                {

                    wdg = new Gtk.TextView();
                    if (this.instance[item.Item1] == null)
                        this.instance[item.Item1] = "";

                    ((Gtk.TextView)wdg).Buffer.Text = (string)this.instance[item.Item1];
                    ((Gtk.TextView)wdg).FocusInEvent += ActivateKeyboard;

                    // Length picks the text box height: a field of length 100 gets the scaled 50
                    // height, one of length 50 or less gets 30.
                    if (item.Item5 > 50)
                    {
                        ((Gtk.TextView)wdg).HeightRequest = ViewUtils.scaleHeight(50);
                    }
                    else
                    {
                        ((Gtk.TextView)wdg).HeightRequest = ViewUtils.scaleHeight(30);
                    }

                }
                else if (item.Item2 == typeof(Boolean)) //checkbox
                {
                    if (this.instance[item.Item1] == null)
                        this.instance[item.Item1] = false;

                    wdg = new CheckButton();
                    wdg.HeightRequest = Convert.ToInt32(ViewUtils.scaleHeight(30));
                    ((CheckButton)wdg).Active = Convert.ToBoolean(this.instance[item.Item1]);
                }
                else if (item.Item2 == typeof(DateTime)) //date
                {
                    // A missing date defaults to the moment the dialog is built.
                    if (this.instance[item.Item1] == null)
                        this.instance[item.Item1] = DateTime.Now;

                    wdg = new XDctrDateCalendarWT();
                    wdg.HeightRequest = Convert.ToInt32(ViewUtils.scaleHeight(30));
                    ((XDctrDateCalendarWT)wdg).Value = Convert.ToDateTime(this.instance[item.Item1]);
                }
                else if (item.Item2 == typeof(Int32)) //inteiro
                {
                    // Integer and decimal entries show the stored value through ToString and
                    // register for keyboard focus handling.
                    wdg = new EntryXD();

                    if (this.instance[item.Item1] == null)
                        this.instance[item.Item1] = 0;

                    ((EntryXD)wdg).Format = EntryXD.FormatType.Integer;
                    ((EntryXD)wdg).Text = this.instance[item.Item1].ToString();
                    ((EntryXD)wdg).FocusInEvent += ActivateKeyboard;

                    wdg.HeightRequest = Convert.ToInt32(ViewUtils.scaleHeight(30));
                }
                else if (item.Item2 == typeof(Decimal)) //decimal
                {
                    wdg = new EntryXD();

                    if (this.instance[item.Item1] == null)
                        this.instance[item.Item1] = 0;

                    ((EntryXD)wdg).Format = EntryXD.FormatType.Decimal;
                    ((EntryXD)wdg).Text = this.instance[item.Item1].ToString();
                    ((EntryXD)wdg).FocusInEvent += ActivateKeyboard;

                    wdg.HeightRequest = Convert.ToInt32(ViewUtils.scaleHeight(30));
                }
                else //text
                {

                    wdg = new Gtk.TextView();
                    if (this.instance[item.Item1] == null)
                        this.instance[item.Item1] = "";

                    ((Gtk.TextView)wdg).Buffer.Text = (string)this.instance[item.Item1];
                    ((Gtk.TextView)wdg).FocusInEvent += ActivateKeyboard;

                    // Same height rule as the string text view.
                    if (item.Item5 > 50)
                    {
                        ((Gtk.TextView)wdg).HeightRequest = ViewUtils.scaleHeight(50);
                    }
                    else
                    {
                        ((Gtk.TextView)wdg).HeightRequest = ViewUtils.scaleHeight(30);
                    }
                }


                wdg.WidthRequest = Convert.ToInt32(RalnoRa.Utils.ViewUtils.scale(300));


                // Stored under the field's key so OnSaveButtonClicked can find the widget for each
                // metadata entry.
                WidgetDictionary.Add(key, wdg);

                HBox hbox = new HBox();
                hbox.BorderWidth = 5;

                hbox.PackStart(lb, false, false, 0);
                hbox.PackStart(wdg, false, false, 0);

                // The expanding empty Fixed takes the remaining row width, keeping label and
                // widget packed at the left.
                Gtk.Fixed f = new Fixed();

                Gtk.HBox fieldBox = new Gtk.HBox();
                fieldBox.PackStart(hbox, false, false, 0);
                fieldBox.PackStart(f, true, true, 0);

                contentVBox.PackStart(fieldBox, false, false, 0);
            }


            // ShowAll is needed because the rows were added after the window was built; it also
            // makes the window visible.
            this.ShowAll();
        }
        #endregion

        #region Widget actions
        /// <summary>
        /// Closes without saving widget contents; defaults written during loading remain in the
        /// entity.
        /// </summary>
        protected void OnExitButtonClicked(XDctrButtonWT button)
        {
            this.Destroy();
            this.Dispose();
        }

        protected void OnSaveButtonClicked(XDctrButtonWT button)
        {
            try
            {
                // Walks the metadata in key order and repeats the type tests of LoadExtraFields
                // exactly, so each cast matches the widget that was created for that key.
                foreach (KeyValuePair<int, Tuple<string, Type, string, int, int>> item in DataIdentificationDictionary)
                {
                    if (item.Value.Item2 == typeof(string) && DataValuesDictionary[item.Key].Length != 0) //combobox
                    {
                        this.instance[item.Value.Item1] = ((ComboBoxXD)WidgetDictionary[item.Key]).ActiveText;
                    }
                    else if (item.Value.Item2 == typeof(string)) //text
                    {
                        this.instance[item.Value.Item1] = ((Gtk.TextView)WidgetDictionary[item.Key]).Buffer.Text;
                    }
                    else if (item.Value.Item2 == typeof(Boolean)) //checkbox
                    {
                        this.instance[item.Value.Item1] = ((CheckButton)WidgetDictionary[item.Key]).Active;
                    }
                    else if (item.Value.Item2 == typeof(DateTime)) //date
                    {
                        this.instance[item.Value.Item1] = ((XDctrDateCalendarWT)WidgetDictionary[item.Key]).Value;
                    }
                    else if (item.Value.Item2 == typeof(Int32)) //int
                    {
                        // Integer and decimal fields are stored as the entry's text string, not as
                        // a converted number.
                        this.instance[item.Value.Item1] = ((EntryXD)WidgetDictionary[item.Key]).Text;
                    }
                    else if (item.Value.Item2 == typeof(Decimal)) //decimal
                    {
                        this.instance[item.Value.Item1] = ((EntryXD)WidgetDictionary[item.Key]).Text;
                    }
                    else //text
                    {
                        this.instance[item.Value.Item1] = ((Gtk.TextView)WidgetDictionary[item.Key]).Buffer.Text;
                    }
                }

                (new ExtendableObjectDataProvider<Entity>()).Save((Entity)(object)this.instance, false);
            }
            catch (Exception ex)
            {
                // On any failure during read-back or save the error is logged and shown, and the
                // method returns so the window stays open with the user's input.
                Log.Write(ex);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, ex.Message);
                return;
            }

            // The window closes only after the save succeeded; on failure the user is told and it stays open.
            this.Destroy();
        }

        #endregion

        #region Keyboard
        /// <summary>
        /// The button is disabled first, then re-enabled only when the sender's exact runtime type
        /// is one of the listed types and it holds focus; subclasses do not match because GetType
        /// is compared directly.
        /// </summary>
        protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
        {
            this.keyboardButton.Sensitive = false;
            if ((sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus))
            {
                currentFocusedObject = sender;
                this.keyboardButton.Sensitive = true;
            }
            if ((sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus))
            {
                currentFocusedObject = sender;
                this.keyboardButton.Sensitive = true;
            }
            if ((sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus))
            {
                currentFocusedObject = sender;
                this.keyboardButton.Sensitive = true;
            }
            if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
            {
                currentFocusedObject = sender;
                this.keyboardButton.Sensitive = true;
            }
        }
        /// <summary>
        /// Numeric entries get the numeric keypad, whose result is converted to decimal and written
        /// back as text; other entries and text views open the text keyboard on a reference to the
        /// widget. Focused objects of any other type are ignored.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    EntryXD entry = (currentFocusedObject as EntryXD);
                    if (entry.Format == EntryXD.FormatType.Integer || entry.Format == EntryXD.FormatType.Decimal)
                    {
                        XDctrNumericKeyboardWT tecladoNumerico = new XDctrNumericKeyboardWT(this, "", false, "");
                        decimal value = Convert.ToDecimal(tecladoNumerico.Run());
                        entry.Text = value.ToString();
                    }
                    else
                    {
                        EntryXD entryTxt = (currentFocusedObject as EntryXD);
                        KeyboardWT tl = new KeyboardWT(this, ref entryTxt, false);
                        // ShowAll runs again after the text keyboard is created for an entry.
                        this.ShowAll();
                    }
                }
                else if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
                {
                    Gtk.TextView txtView = (currentFocusedObject as Gtk.TextView);
                    // The extra true argument applies only to text views; the keyboard window is
                    // then made modal.
                    KeyboardWT tla = new KeyboardWT(this, ref txtView, false, true);
                    tla.Modal = true;
                }
            }
        }
        #endregion
    }
}
