/*
 * A modal full-screen dialog for the extra-field records that the global customer has in one
 * extra-fields table: it lists them, lets the user pick one, edit it in typed inputs, add a new
 * one or remove one, and saves through ExtraFieldsRegistryProvider. After construction,
 * ShowExtraFieldsFrom must be called. It loads the table's field definitions and records into the
 * keyed dictionaries, builds the list and one input widget per field, then clears the inputs for a
 * new record. The int key shared by the four dictionaries ties each field's definition, its
 * allowed values and its widget together. IsNewRegistry, CurrentId, CurrentRowNumber and
 * CurrentDataRow track what Save and Remove act on. Text and number inputs enable an on-screen
 * keyboard button.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// The widget class chosen for a field in LoadExtraFields must match the casts in SelectRow,
    /// OnAddButtonClicked and OnSaveButtonClicked, which repeat the same type tests; changing one
    /// branch means changing all four.
    /// </summary>
    public class MultipleExtraFieldsUI : Gtk.Window
    {
        /// <summary>
        /// Records of the extra-fields table whose Entity_KeyId equals the global customer's KeyId,
        /// as returned by the provider; the list view is built over it.
        /// </summary>
        private DataTable RecordTable;
        private DataRow CurrentDataRow;
        private ExtraFieldsRegistryProvider extraRegProvider;
        /// <summary>
        /// True when the next Save must insert with a fresh id rather than update CurrentId; set by
        /// Add and on load, cleared by row selection and by a successful save.
        /// </summary>
        private bool IsNewRegistry;
        private int CurrentId;
        /// <summary>
        /// Index of the selected row in the list view, used by Save to update that row after
        /// writing to the database.
        /// </summary>
        private int CurrentRowNumber;
        /// <summary>
        /// Field key to (qualified "table.field" name, field type, description, order, length);
        /// keys run from 0 in the reverse order of the table's field collection.
        /// </summary>
        private Dictionary<int, Tuple<string, Type, string, int, int>> DataIdentificationDictionary = new Dictionary<int, Tuple<string, Type, string, int, int>>();
        /// <summary>
        /// Reverse lookup of the same tuples; Tuple compares by value, so an equal tuple built
        /// elsewhere finds its key.
        /// </summary>
        private Dictionary<Tuple<string, Type, string, int, int>, int> InvertedDataIdentificationDictionary = new Dictionary<Tuple<string, Type, string, int, int>, int>();
        /// <summary>
        /// Allowed values per field key; a string field with a non-empty array is edited with a
        /// combo box instead of free text.
        /// </summary>
        private Dictionary<int, string[]> DataValuesDictionary = new Dictionary<int, string[]>();
        /// <summary>
        /// The input widget created for each field key, read back and written by selection, Add and
        /// Save.
        /// </summary>
        private Dictionary<int, Gtk.Widget> WidgetDictionary = new Dictionary<int, Gtk.Widget>();
        private VBox mainVBox;
        private VBox contentVBox;
        private HBox buttonHBox;
        private ScrolledWindow scrollContainer;
        private XDctrButtonWT exitButton;
        private XDctrButtonWT saveButton;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT addButton;
        private XDctrButtonWT removeButton;
        private Gtk.Label lbTableName;
        private XDctrListView DataListView;
        private Type entityType = typeof(Entity);       
        private RalnoRa.Entities.ExtraFieldsTable table;
        private Dictionary<string, RalnoRa.Entities.ExtraFieldsTable> extraTables;
        private Dictionary<string, RalnoRa.Entities.EntityExtraField> extraFields;
        private string tableDescription = "";
        /// <summary>
        /// The last focused input whose exact type qualified for the keyboard in ActivateKeyboard;
        /// OpenKeyboard edits this object.
        /// </summary>
        private object currentFocusedObject;

        /// <summary>
        /// Builds only the frame and buttons; the field inputs and list are added later by
        /// ShowExtraFieldsFrom.
        /// </summary>
        public MultipleExtraFieldsUI(Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
        {
            // A borderless dialog, always centred and modal over its parent, so the user cannot
            // reach the parent window until this one closes.
            Decorated = false;
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            TransientFor = parent;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            Gtk.Fixed fixed1 = new Gtk.Fixed();
            fixed1.WidthRequest = ViewUtils.scale(1024);
            fixed1.HeightRequest = ViewUtils.scaleHeight(768);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixed1, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
            this.Add(fixed1);

            mainVBox = new VBox();
            buttonHBox = new HBox();
            contentVBox = new VBox();
            scrollContainer = new ScrolledWindow();
            // The VBox cannot scroll on its own, so it is wrapped in a viewport to let a long
            // field list scroll.
            scrollContainer.AddWithViewport(contentVBox);

            // 984 by 728 inside a 1024 by 768 area, placed at (20, 20) below, leaves a 20-unit
            // margin on every side.
            mainVBox.WidthRequest = ViewUtils.scale(984);
            mainVBox.HeightRequest = ViewUtils.scaleHeight(728);

            lbTableName = new Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(lbTableName, false, SkinUtilsUI.Font.FontSize.H2);
            lbTableName.Xalign = 0f;
            mainVBox.PackStart(lbTableName, false, false, 0);
            mainVBox.PackStart(scrollContainer, true, true, 5);
            mainVBox.PackEnd(buttonHBox, false, false, 5);
            
            // Disabled until ActivateKeyboard sees a suitable input take focus.
            keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            keyboardButton.Sensitive = false;
            keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);
            buttonHBox.PackStart(keyboardButton, false, false, 5);

            addButton = new XDctrButtonWT(ButtonType.Add);
            addButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnAddButtonClicked);
            buttonHBox.PackStart(addButton, false, false, 5);

            removeButton = new XDctrButtonWT(ButtonType.Remove);
            removeButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnRemoveButtonClicked);
            buttonHBox.PackStart(removeButton, false, false, 5);

            // PackEnd fills from the right, so Save ends up at the far right with Exit to its
            // left, while keyboard, Add and Remove stay on the left.
            saveButton = new XDctrButtonWT(ButtonType.Save);
            saveButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnSaveButtonClicked);
            buttonHBox.PackEnd(saveButton, false, false, 5);

            exitButton = new XDctrButtonWT(ButtonType.Exit);
            exitButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnExitButtonClicked);
            buttonHBox.PackEnd(exitButton, false, false, 5);

            fixed1.Put(mainVBox, 20, 20);
        }

        /// <summary>
        /// Entry point: the order matters, because LoadExtraFields needs the dictionaries and
        /// RecordTable filled first, and the Add reset needs the widgets to exist. Any exception,
        /// including a missing table name, shows a message, is logged and closes the window.
        /// </summary>
        public void ShowExtraFieldsFrom(string tableName)
        {
            try
            {
                this.LoadExtraFieldsData(tableName);
                this.LoadExtraFields();
                // LoadExtraFields prefills the inputs from the last record; this reset turns the
                // form into a blank new record, so the dialog opens ready for an insert.
                this.OnAddButtonClicked(null);
            }
            catch (Exception e)
            {
                // The owner window is used as the message parent because this window is destroyed
                // right after.
                MessageDG.ShowExclamation(this.TransientFor, Constant.ApplicationName, Language.Translate(42612) + " '" + tableName + "'");
                Log.Write(e);
                this.Destroy();
            }
        }

        /// <summary>
        /// Fills the field dictionaries and RecordTable only when both global lookups find an
        /// entry; otherwise they stay empty and RecordTable stays unset.
        /// </summary>
        private void LoadExtraFieldsData(string tableName)
        {
            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(entityType.Name))
            {
                this.extraTables = GlobalVars.GlobalDictionaryExtraTablesByType[entityType.Name];
                // The indexer throws KeyNotFoundException for an unknown name, which
                // ShowExtraFieldsFrom catches.
                this.table = extraTables[tableName];
                this.tableDescription = table.Description;

                if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(table.GetFullTableName()))
                {
                    this.extraFields = GlobalVars.GlobalDictionaryExtraFieldsByTable[table.GetFullTableName()];
                    // Keys count up while walking the fields in reverse, e.g. fields A, B, C get
                    // keys C=0, B=1, A=2. The dictionaries are never cleared, so a second load on
                    // the same instance would add key 0 again and throw.
                    int value = 0;
                    foreach (var extraField in this.extraFields.Values.Reverse())
                    {
                        this.DataIdentificationDictionary.Add(value, new Tuple<string, Type, string, int, int>(table.Name + "." + extraField.Name, extraField.FieldType, extraField.Description, extraField.Order, extraField.Length));
                        this.InvertedDataIdentificationDictionary.Add(new Tuple<string, Type, string, int, int>(table.Name + "." + extraField.Name, extraField.FieldType, extraField.Description, extraField.Order, extraField.Length), value);
                        // Copies the allowed values into an array so the combo box and the null
                        // default in SelectRow can index it.
                        this.DataValuesDictionary.Add(value, extraField.Values.Values.ToArray());
                        value++;
                    }

                    // The provider treats Entity_KeyId as the key column, and GetAll is filtered
                    // on it, so only this customer's rows are loaded.
                    extraRegProvider = new ExtraFieldsRegistryProvider(table.GetFullTableName(), new List<string>() { "Entity_KeyId" });
                    RecordTable = extraRegProvider.GetAll(new string[] { "Entity_KeyId" }, new string[] { GlobalVars.GlobalCustomer.KeyId });
                    // With no stored rows there is nothing to update, so the first Save must
                    // insert.
                    if (RecordTable.Rows.Count == 0)
                    {
                        IsNewRegistry = true;
                    }
                }
            }
        }

        private void LoadExtraFields()
        {
            lbTableName.Text = tableDescription;            
            // Display order follows each field's Order value; OrderBy is stable, so fields with
            // equal Order keep their dictionary order.
            List<Tuple<string, Type, string, int, int>> tupleList = DataIdentificationDictionary.Values.ToList().OrderBy(x => x.Item4).ToList();

            DataListView = new XDctrListView(RecordTable);
            DataListView.HeightRequest = ViewUtils.scaleHeight(300);
            DataListView.SetActiveRowColor(SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut, SkinUtilsUI.LoadedSkin.SkinButton.LabelFontColor);
            DataListView.ShowLineColor = true;
            DataListView.Resizable = true;
            DataListView.Sortable = false;
            DataListView.LineSize = 2;
            DataListView.MultiSelect = false;
            DataListView.RowActivated += new XDctrListView.RowActivateHandler(this.ReportDataListDataTable_RowActivated);
            contentVBox.PackStart(DataListView, false, false, 0);


            foreach (var tuple in tupleList)
            {
                // The key links this display-ordered tuple back to its allowed values and to the
                // slot in WidgetDictionary.
                int key = this.InvertedDataIdentificationDictionary[tuple];

                Gtk.Label lbText = new Gtk.Label(tuple.Item3);
                lbText.Xalign = 0f;
                lbText.Yalign = 0f;
                lbText.WidthRequest = ViewUtils.scale(300);

                Gtk.Widget widget = null;
                DataRow dr = null;

                // Runs on every field but always picks the same last row, so the inputs are filled
                // from and positioned on the newest record.
                if (RecordTable.Rows.Count > 0)
                {
                    dr = RecordTable.Rows[RecordTable.Rows.Count - 1];
                    CurrentId = Convert.ToInt32(dr["Id"]);
                    CurrentRowNumber = RecordTable.Rows.Count - 1;
                    DataListView.SelectedRow = CurrentRowNumber;
                    CurrentDataRow = dr;
                }

                // Strips the table prefix to get the DataTable column name, e.g. table "T" and
                // "T.Color" give "Color".
                string dataColumn = tuple.Item1.Replace(table.Name + ".", "");                

                // Type tests run in this order, and any type not listed falls to the final
                // TextView branch.
                if (tuple.Item2 == typeof(string) && DataValuesDictionary[key].Length != 0)
                {
                    widget = new ComboBoxXD(DataValuesDictionary[key]);
                    if (dr != null)
                    {
                        ((ComboBoxXD)widget).ActiveText = dr[dataColumn].ToString();
                    }
                }
                else if (tuple.Item2 == typeof(string))
                {
                    widget = new Gtk.TextView();
                    ((Gtk.TextView)widget).FocusInEvent += this.ActivateKeyboard;

                    // Fields allowing more than 50 characters get a taller text box, e.g. length
                    // 200 gives height 50 and length 20 gives height 30.
                    if (tuple.Item5 > 50)
                    {
                        ((Gtk.TextView)widget).HeightRequest = ViewUtils.scaleHeight(50);
                    }
                    else
                    {
                        ((Gtk.TextView)widget).HeightRequest = ViewUtils.scaleHeight(30);
                    }

                    if (dr != null)
                    {
                        ((Gtk.TextView)widget).Buffer.Text = dr[dataColumn].ToString();
                    }
                }
                else if (tuple.Item2 == typeof(bool))
                {
                    widget = new CheckButton();
                    ((Gtk.CheckButton)widget).HeightRequest = ViewUtils.scaleHeight(30);
                    if (dr != null)
                    {
                        ((CheckButton)widget).Active = DbUtil.GetBoolean((dr[dataColumn]));
                    }
                }
                else if (tuple.Item2 == typeof(DateTime))
                {
                    widget = new XDctrDateCalendarWT();
                    ((XDctrDateCalendarWT)widget).HeightRequest = ViewUtils.scaleHeight(30);
                    // Only this branch checks for DBNull before converting, because
                    // Convert.ToDateTime cannot take a database null.
                    if (dr != null && !Convert.IsDBNull(dr[dataColumn]))
                    {
                        ((XDctrDateCalendarWT)widget).Value = Convert.ToDateTime(dr[dataColumn]);
                    }
                }
                else if (tuple.Item2 == typeof(int))
                {
                    widget = new EntryXD();
                    ((EntryXD)widget).Format = EntryXD.FormatType.Integer;
                    ((EntryXD)widget).FocusInEvent += this.ActivateKeyboard;
                    ((EntryXD)widget).HeightRequest = ViewUtils.scaleHeight(30);
                    if (dr != null)
                        ((EntryXD)widget).Text = dr[dataColumn].ToString();
                }
                else if (tuple.Item2 == typeof(decimal))
                {
                    widget = new EntryXD();
                    ((EntryXD)widget).Format = EntryXD.FormatType.Decimal;
                    ((EntryXD)widget).FocusInEvent += this.ActivateKeyboard;
                    ((EntryXD)widget).HeightRequest = ViewUtils.scaleHeight(30);
                    if (dr != null)
                        ((EntryXD)widget).Text = dr[dataColumn].ToString();
                }
                else
                {
                    widget = new Gtk.TextView();
                    ((Gtk.TextView)widget).FocusInEvent += this.ActivateKeyboard;

                    if (tuple.Item5 > 50)
                    {
                        ((Gtk.TextView)widget).HeightRequest = ViewUtils.scaleHeight(50);
                    }
                    else
                    {
                        ((Gtk.TextView)widget).HeightRequest = ViewUtils.scaleHeight(30);
                    }

                    if (dr != null)
                    {
                        ((Gtk.TextView)widget).Buffer.Text = dr[dataColumn].ToString();
                    }
                }

                // Every input has the same width as its label column, so the rows line up.
                widget.WidthRequest = ViewUtils.scale(300);                
                WidgetDictionary.Add(key, widget);                
                
                Gtk.HBox hBox = new Gtk.HBox();
                hBox.BorderWidth = 5;

                hBox.PackStart(lbText, false, false, 0);
                hBox.PackStart(widget, false, false, 0);

                // The empty Fixed expands to take the spare width, which keeps the label and input
                // pair packed at the left.
                Gtk.Fixed fixedContainer = new Gtk.Fixed();

                Gtk.HBox hBoxContainer = new Gtk.HBox();
                hBoxContainer.PackStart(hBox, false, false, 0);
                hBoxContainer.PackStart(fixedContainer, true, true, 0);
                contentVBox.PackStart(hBoxContainer, false, false, 0);
            }

            this.ShowAll();

            // Scrolls the list to its end so the newest record, selected above, is visible.
            var upper = DataListView.Vadjustment.Upper;
            DataListView.Vadjustment.Value = upper;
        }

        /// <summary>
        /// Loads one record into the inputs and makes it the target of the next Save and Remove.
        /// </summary>
        private void SelectRow(int line)
        {
            // A selected row already exists, so Save must update it instead of inserting.
            IsNewRegistry = false;
            DataRow dr = RecordTable.Rows[line];
            CurrentDataRow = dr;
            CurrentId = Convert.ToInt32(dr["Id"]);
            CurrentRowNumber = line;
            DataListView.SelectedRow = CurrentRowNumber;

            foreach (var extraReg in DataIdentificationDictionary)
            {
                string dataColumn = extraReg.Value.Item1.Replace(table.Name + ".", "");

                // Database nulls get defaults here: unchecked, the current time, "0" for numbers,
                // the first allowed value, or empty text.
                if (extraReg.Value.Item2 == typeof(bool))
                {
                    if (!Convert.IsDBNull(dr[dataColumn]))
                    {
                        ((Gtk.CheckButton)WidgetDictionary[extraReg.Key]).Active = DbUtil.GetBoolean((dr[dataColumn]));
                    }
                    else
                    {
                        ((Gtk.CheckButton)WidgetDictionary[extraReg.Key]).Active = false;
                    }                    
                }
                else if (extraReg.Value.Item2 == typeof(DateTime))
                {
                    if (!Convert.IsDBNull(dr[dataColumn]))
                    {
                        ((XDctrDateCalendarWT)WidgetDictionary[extraReg.Key]).Value = Convert.ToDateTime(dr[dataColumn]);
                    }
                    else
                    {
                        ((XDctrDateCalendarWT)WidgetDictionary[extraReg.Key]).Value = DateTime.Now;
                    }
                }
                else if ((extraReg.Value.Item2 == typeof(int) || extraReg.Value.Item2 == typeof(decimal)))
                {
                    if (!Convert.IsDBNull(dr[dataColumn]))
                    {
                        ((EntryXD)WidgetDictionary[extraReg.Key]).Text = dr[dataColumn].ToString();
                    }
                    else
                    {
                        ((EntryXD)WidgetDictionary[extraReg.Key]).Text = "0";
                    }
                }
                else if (extraReg.Value.Item2 == typeof(string) && DataValuesDictionary[extraReg.Key].Length != 0)
                {
                    if (!Convert.IsDBNull(dr[dataColumn]))
                    {
                        ((ComboBoxXD)WidgetDictionary[extraReg.Key]).ActiveText = dr[dataColumn].ToString();
                    }
                    else
                    {
                        ((ComboBoxXD)WidgetDictionary[extraReg.Key]).ActiveText = DataValuesDictionary[extraReg.Key][0];
                    }
                }
                else
                {
                    if (!Convert.IsDBNull(dr[dataColumn]))
                    {
                        ((Gtk.TextView)WidgetDictionary[extraReg.Key]).Buffer.Text = dr[dataColumn].ToString();
                    }
                    else
                    {
                        ((Gtk.TextView)WidgetDictionary[extraReg.Key]).Buffer.Text = "";
                    }
                }                
            }
        }

        /// <summary>
        /// Activating a list row is the only path by which the user picks an existing record.
        /// </summary>
        private void ReportDataListDataTable_RowActivated(int line, TreeViewColumn column)
        {
            this.SelectRow(line);
        }

        /// <summary>
        /// Closes the dialog without saving the inputs.
        /// </summary>
        protected void OnExitButtonClicked(XDctrButtonWT button)
        {
            this.Destroy();
            this.Dispose();
        }

        /// <summary>
        /// Clears every input for a new record. Numbers become empty text, unlike the "0" used for
        /// nulls in SelectRow, so a Save before typing a number fails in the conversion and is
        /// reported. The selected list row and CurrentId are left unchanged.
        /// </summary>
        protected void OnAddButtonClicked(XDctrButtonWT button)
        {
            IsNewRegistry = true;            

            foreach (var extraReg in DataIdentificationDictionary)
            {
                if (extraReg.Value.Item2 == typeof(bool))
                {
                    ((Gtk.CheckButton)WidgetDictionary[extraReg.Key]).Active = false;
                }
                else if (extraReg.Value.Item2 == typeof(DateTime))
                {
                    ((XDctrDateCalendarWT)WidgetDictionary[extraReg.Key]).Value = DateTime.Now;
                }
                else if ((extraReg.Value.Item2 == typeof(int) || extraReg.Value.Item2 == typeof(decimal)))
                {
                    ((EntryXD)WidgetDictionary[extraReg.Key]).Text = "";
                }
                else if (extraReg.Value.Item2 == typeof(string) && DataValuesDictionary[extraReg.Key].Length != 0)
                {
                    ((ComboBoxXD)WidgetDictionary[extraReg.Key]).ActiveText = DataValuesDictionary[extraReg.Key][0];
                }
                else
                {
                    ((Gtk.TextView)WidgetDictionary[extraReg.Key]).Buffer.Text = "";
                }
            }
        }

        /// <summary>
        /// Deletes the record from the database by CurrentId, removes the selected row from the
        /// list, then loads the last remaining row of RecordTable into the inputs.
        /// </summary>
        protected void OnRemoveButtonClicked(XDctrButtonWT button)
        {
            extraRegProvider.Delete(CurrentId);
            DataListView.DeleteSelectedRow();
            this.SelectRow(RecordTable.Rows.Count - 1);
        }

        /// <summary>
        /// Collects every input into one registry and inserts or updates it depending on
        /// IsNewRegistry. A failed save is logged and shown, and leaves the form as it was.
        /// </summary>
        protected void OnSaveButtonClicked(XDctrButtonWT button)
        {
            try
            {
                int id;
                DataRow dr = null;

                // The next free id comes from the provider for inserts; updates reuse the selected
                // record's id.
                if (IsNewRegistry)
                {
                    id = extraRegProvider.GetNextFreeId();
                }
                else 
                {
                    id = CurrentId;
                }

                ExtraFieldsRegistry extraReg = new ExtraFieldsRegistry();
                extraReg.Id = id;
                extraReg.Values = new Dictionary<string, object>();
                // Id and Entity_KeyId are stored alongside the fields so the new record matches
                // the customer filter used when loading.
                extraReg.Values.Add("Id", id);
                extraReg.Values.Add("Entity_KeyId", GlobalVars.GlobalCustomer.KeyId);
                foreach (var extraField in DataIdentificationDictionary)
                {
                    string dataColumn = "";
                    object data = null;

                    // For an update, the values are also written into the selected DataRow so the
                    // list view can be refreshed from its ItemArray.
                    if (!IsNewRegistry)
                    {
                        dr = CurrentDataRow;
                    }                    

                    dataColumn = extraField.Value.Item1.Replace(table.Name + ".", "");

                    if (extraField.Value.Item2 == typeof(bool))
                    {
                        data = ((Gtk.CheckButton)WidgetDictionary[extraField.Key]).Active;
                    }
                    else if (extraField.Value.Item2 == typeof(decimal))
                    {
                        // Convert throws on empty or non-numeric text; the exception reaches the
                        // catch before the provider's Save is called.
                        data = Convert.ToDecimal(((EntryXD)WidgetDictionary[extraField.Key]).Text);
                    }
                    else if (extraField.Value.Item2 == typeof(int))
                    {
                        data = Convert.ToInt32(((EntryXD)WidgetDictionary[extraField.Key]).Text);
                    }
                    else if (extraField.Value.Item2 == typeof(DateTime))
                    {
                        data = ((XDctrDateCalendarWT)WidgetDictionary[extraField.Key]).Value;
                    }
                    else if (extraField.Value.Item2 == typeof(string) && DataValuesDictionary[extraField.Key].Length != 0)
                    {
                        data = ((ComboBoxXD)WidgetDictionary[extraField.Key]).ActiveText;
                    }
                    else
                    {
                        data = ((Gtk.TextView)WidgetDictionary[extraField.Key]).Buffer.Text;
                    }

                    extraReg.Values.Add(dataColumn, data);

                    if (!IsNewRegistry)
                    {
                        dr[dataColumn] = data;
                    }                    
                }

                // The flag tells the provider whether to insert or update this record.
                extraRegProvider.Save(extraReg, IsNewRegistry);
                if (IsNewRegistry)
                {
                    // The inserted row is read back from the provider by its id, appended to the
                    // list and selected, so a further Save updates it instead of inserting again.
                    DataRow dataRow =  extraRegProvider.GetAsDataRow(id);
                    DataListView.AddRow(dataRow);
                    CurrentRowNumber = DataListView.GetDataTable().Rows.Count - 1;
                    DataListView.SelectedRow = CurrentRowNumber;
                    CurrentDataRow = dataRow;
                    CurrentId = Convert.ToInt32(dataRow["Id"]);
                }
                else
                {
                    // Refreshes the selected list row from the DataRow that the loop above
                    // updated.
                    DataListView.UpdateRow(CurrentRowNumber, dr.ItemArray);
                }

                // From here on the form edits the record just saved.
                IsNewRegistry = false;
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, e.Message);
            }
        }

        /// <summary>
        /// Enables the keyboard button only for a focused input whose exact runtime type is one of
        /// the four listed, and remembers that input; subclasses of these types do not match.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            // Disabling first means focus on any other sender leaves the button off.
            keyboardButton.Sensitive = false;

            if (sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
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

        /// <summary>
        /// Only EntryXD and Gtk.TextView are handled; any other remembered input leaves the button
        /// without effect.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    EntryXD entryXD = currentFocusedObject as EntryXD;

                    // Integer and decimal entries get the numeric keypad, whose result is written
                    // back as text.
                    if (entryXD.Format == EntryXD.FormatType.Integer || entryXD.Format == EntryXD.FormatType.Decimal)
                    {
                        XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(this, "", false, "");

                        // The Run result is cast to decimal, so the entry receives that decimal's
                        // string form.
                        decimal numpadResult = (decimal)numericKeyboard.Run();
                        entryXD.Text = numpadResult.ToString();
                    }
                    else
                    {
                        EntryXD entry = currentFocusedObject as EntryXD;

                        // Passes the entry by reference so the keyboard edits it directly, then
                        // redraws this window.
                        new KeyboardWT(this, ref entry, false);
                        this.ShowAll();
                    }
                }
                else if (currentFocusedObject.GetType() == typeof(TextView))
                {
                    TextView textView = currentFocusedObject as TextView;

                    // Opens a keyboard over the focused text view, passing it by reference, and
                    // makes the keyboard modal.
                    KeyboardWT formKeyboard = new KeyboardWT((Window)this, ref textView, false, true);
                    formKeyboard.Modal = true;
                }
            }
        }
    }
}
