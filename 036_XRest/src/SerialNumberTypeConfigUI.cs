/*
 * Edits serial number type records, with a form on the left (id, description, movement type and up
 * to three identifiers) and a grid of all records on the right. _selectedSerialNumber is the
 * record on screen and _isNew says whether it is still unsaved; the id spin button, a grid row
 * activation and the New button replace that pair and call RaiseProperties to copy it into the
 * widgets. Save copies the widgets back, validates, stores the record through
 * SerialNumberTypeProvider and mirrors the change in GlobalVars.GlobalSerialNumberTypes. The
 * constructor builds the widgets before GenerateNew and RefreshGrid write to them.
 */
using System;
using Gtk;
using System.Collections.Generic;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;

using GCP = RalnoRa.Utils.ViewUtils;
using System.Linq;
using RalnoRa.Utils;

namespace XRest
{
    public class SerialNumberTypeConfigUI : CommonFormUI
    {
        Window _parentWindow;

        /// <summary>
        /// Label and header widths go through GCP.scale; the entries themselves are created with a
        /// plain 180.
        /// </summary>
        int _labelWidth = GCP.scale(130);
        int _txtWidth = GCP.scale(180);

        /// <summary>
        /// Id of the record being edited; changing it loads the record with that id or, when none
        /// exists, starts a new record with the next free id instead of the typed one.
        /// </summary>
        SpinButton _spId;
        Entry _txtDescription;
        ComboBoxXD _cmbSerialNumber;
        Entry _txtIdentifier1;
        Entry _txtIdentifier2;
        Entry _txtIdentifier3;
        CheckButton _cbIdentifier1IsGlobal;
        CheckButton _cbIdentifier2IsGlobal;
        CheckButton _cbIdentifier3IsGlobal;
        CheckButton _cbUseIdentifier2;
        CheckButton _cbUseIdentifier3;

        DataGridList<SerialNumberType> _grid;

        /// <summary>
        /// Record the form edits; the constructor's GenerateNew sets it before any handler can run,
        /// and the id handlers read its Id.
        /// </summary>
        SerialNumberType _selectedSerialNumber;
        List<SerialNumberType> _serialNumberList;
        /// <summary>
        /// True while _selectedSerialNumber has not been stored; Delete does nothing while it is
        /// true, and Save hands it to the provider with the record.
        /// </summary>
        bool _isNew;

        public SerialNumberTypeConfigUI(Window parent)
            : base(parent, 800, 600, Language.Translate(39554), Language.Translate(39554))
        {
            _parentWindow = parent;
            // Initialize with FormType.DbObjectForm runs before MyBuild adds to Content;
            // GenerateNew and RefreshGrid then rely on the spin button, entries and _grid that
            // MyBuild creates.
            Initialize(FormType.DbObjectForm);
            MyBuild();
            GenerateNew();
            RefreshGrid();
            DeleteEvent += new DeleteEventHandler (OnDeleteEvent);
        }

        private void MyBuild()
        {
            var hbox = new HBox(); //hbox principal
            var vbox = new VBox(); //principal form
            var hbox2 = new HBox();

            var lblId = new Label("Id") { Xalign = 0.0f, WidthRequest = _labelWidth }; SkinUtilsUI.Font.SetLabelFont(lblId, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            // The spin button's range is 1 to 999999999 in steps of 1, and because IsEditable is
            // true the id can also be typed.
            _spId = new SpinButton(1, 999999999, 1) { Value = 1 };
            _spId.ValueChanged += new EventHandler(SpId_Changed);
            _spId.IsEditable = true;
            _spId.KeyReleaseEvent+= new KeyReleaseEventHandler (_spId_KeyReleaseEvent);
            _spId.FocusOutEvent+= new Gtk.FocusOutEventHandler(_spId_FocusOutEvent);

            var lblDescription = new Label(Language.Translate(39520)) { WidthRequest = _labelWidth, Xalign = 0.0f }; SkinUtilsUI.Font.SetLabelFont(lblDescription, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            _txtDescription = GetNewEntryText (String.Empty, 180, 100, true);
            
            var lblSerialNumber = new Label(Language.Translate(39524)) { Xalign = 0.0f, WidthRequest = _labelWidth }; SkinUtilsUI.Font.SetLabelFont(lblSerialNumber, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            // The combo lists each ItemMovementType display name in the order Enum.GetValues
            // returns, ascending by value. Save stores Active + 1 and RaiseProperties sets Active
            // to value - 1, so index 0 stands for value 1; the mapping holds only while the values
            // run 1, 2, 3 without gaps.
            var colOptions = Enum.GetValues(typeof(ItemMovementType)).Cast<ItemMovementType>().Select(x => x.GetEnumDisplayName()).ToArray();
            _cmbSerialNumber = GetNewComboXD(180, colOptions);
            _cmbSerialNumber.Active = 0;

            var lblTitle1 = new Label(Language.Translate(34573)) { WidthRequest = 50, Xalign = 0.5f };
            var lblTitle2 = new Label(Language.Translate(32204)) { Xalign = 0.5f, WidthRequest = _txtWidth };
            var lblTitle3 = new Label(Language.Translate(39585)) { Xalign = 0.5f }; SkinUtilsUI.Font.SetLabelsFont(new[] { lblTitle1, lblTitle2, lblTitle3 }, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            _txtIdentifier1 = GetNewEntryText (String.Empty, 180, 100, true);
            _txtIdentifier2 = GetNewEntryText (String.Empty, 180, 100, true);
            _txtIdentifier3 = GetNewEntryText (String.Empty, 180, 100, true);

            _cbIdentifier1IsGlobal = new CheckButton();
            _cbIdentifier2IsGlobal = new CheckButton();
            _cbIdentifier3IsGlobal = new CheckButton();

            // Identifiers 2 and 3 are optional: their check buttons enable the matching entry and
            // global box through the Toggled handlers, and Validate requires their text only when
            // checked.
            _cbUseIdentifier2 = new CheckButton();
            _cbUseIdentifier2.Toggled += _cbUseIdentifier2_Toggled;
            _cbUseIdentifier3 = new CheckButton();
            _cbUseIdentifier3.Toggled += _cbUseIdentifier3_Toggled;

            hbox2.PackStart(lblId, false, false, 5);
            hbox2.PackStart(_spId, false, false, 5);
            vbox.PackStart(hbox2, false, false, 5);
            hbox2 = new HBox();
            hbox2.PackStart(lblDescription, false, false, 5);
            hbox2.PackStart(_txtDescription, false, false, 5);
            vbox.PackStart(hbox2, false, false, 5);
            hbox2 = new HBox();
            hbox2.PackStart(lblSerialNumber, false, false, 5);
            hbox2.PackStart(_cmbSerialNumber, false, false, 5);
            vbox.PackStart(hbox2, false, false, 5);

            // Sequencia de serie

            var lbl1 = new Label("1") { WidthRequest = 50 };
            var lbl2 = new Label("2") { WidthRequest = 50 };
            var lbl3 = new Label("3") { WidthRequest = 50 };
            SkinUtilsUI.Font.SetLabelsFont(new[] { lbl1, lbl2, lbl3 }, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            #region DataGrid
            string[] columns = new string[]
            {
                Language.Translate(4294) + ",Id,left",
                Language.Translate(4252) + ",Description,left"
            };
            _grid = new DataGridList<SerialNumberType>(new List<SerialNumberType>(), columns);
            _grid.SetDataGridLines(TreeViewGridLines.Both);
            _grid.SetSortableAndReordenable(true, true);
            _grid.SetColumnsResizable(true);
            _grid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
            _grid.RowActivated += new RowActivatedHandler (_grid_RowActivated);
            #endregion

            // The 21-wide Fixed sits where rows 2 and 3 have their use check button, so the header
            // and identifier 1 line up with those rows.
            var fix = new Fixed { WidthRequest = 21 };
            hbox2 = new HBox();
            hbox2.PackStart(fix, false, false, 5);
            hbox2.PackStart(lblTitle1, false, false, 5);
            hbox2.PackStart(lblTitle2, false, false, 5);
            hbox2.PackStart(lblTitle3, false, false, 5);
            vbox.PackStart(hbox2, false, false, 5);

            fix = new Fixed { WidthRequest = 21 };
            hbox2 = new HBox();
            hbox2.PackStart(fix, false, false, 5);
            hbox2.PackStart(lbl1, false, false, 5);
            hbox2.PackStart(_txtIdentifier1, false, false, 5);
            hbox2.PackStart(_cbIdentifier1IsGlobal, false, false, 5);
            vbox.PackStart(hbox2, false, false, 5);

            hbox2 = new HBox();
            hbox2.PackStart(_cbUseIdentifier2, false, false, 5);
            hbox2.PackStart(lbl2, false, false, 5);
            hbox2.PackStart(_txtIdentifier2, false, false, 5);
            hbox2.PackStart(_cbIdentifier2IsGlobal, false, false, 5);
            vbox.PackStart(hbox2, false, false, 5);

            hbox2 = new HBox();
            hbox2.PackStart(_cbUseIdentifier3, false, false, 5);
            hbox2.PackStart(lbl3, false, false, 5);
            hbox2.PackStart(_txtIdentifier3, false, false, 5);
            hbox2.PackStart(_cbIdentifier3IsGlobal, false, false, 5);
            vbox.PackStart(hbox2, false, false, 5);

            hbox.PackStart(vbox, false, false, 5);

            // The grid expands to take the remaining width while the form column keeps its natural
            // size.
            hbox.PackStart(_grid, true, true, 5);

            Content.Add(hbox);
            ShowAll();
        }

        #region Events

        /// <summary>
        /// The activated item is loaded as an existing record; RaiseProperties then writes its Id
        /// into the spin button, which may fire SpId_Changed and reload the record from the
        /// provider.
        /// </summary>
        private void _grid_RowActivated(object o, RowActivatedArgs args)
        {
            _isNew = false;
            _selectedSerialNumber = _grid.GetSelectedDocument();
            RaiseProperties();
        }

        /// <summary>
        /// Sensitivity follows the check button; a disabled entry keeps its text, and Save still
        /// copies that text into the record.
        /// </summary>
        void _cbUseIdentifier3_Toggled(object sender, EventArgs e)
        {
            if (_cbUseIdentifier3.Active)
            {
                _txtIdentifier3.Sensitive = true;
                _cbIdentifier3IsGlobal.Sensitive = true;
            }
            else
            {
                _txtIdentifier3.Sensitive = false;
                _cbIdentifier3IsGlobal.Sensitive = false;
            }
        }

        void _cbUseIdentifier2_Toggled(object sender, EventArgs e)
        {
            if (_cbUseIdentifier2.Active)
            {
                _txtIdentifier2.Sensitive = true;
                _cbIdentifier2IsGlobal.Sensitive = true;
            }
            else
            {
                _txtIdentifier2.Sensitive = false;
                _cbIdentifier2IsGlobal.Sensitive = false;
            }
        }

        /// <summary>
        /// The spin range keeps Value at 1 or more. A found record is shown as existing, and a
        /// missing one is replaced by GenerateNew with the next free id. Because RaiseProperties
        /// writes _spId.Value, this handler re-enters whenever the id it writes differs from the
        /// current one.
        /// </summary>
        void SpId_Changed(object sender, EventArgs e)
        {
            if (_spId.Value > 0)
            {
                var prov = new SerialNumberTypeProvider();
                _selectedSerialNumber = prov.Get((int)_spId.Value);
                _isNew = false;

                if (_selectedSerialNumber == null)
                    GenerateNew();
                else
                    RaiseProperties();
            }
        }

        /// <summary>
        /// Focus loss and Enter reload only when the typed id differs from the loaded record's Id,
        /// so leaving the field on the same id keeps unsaved edits.
        /// </summary>
        private void _spId_FocusOutEvent(object o, Gtk.FocusOutEventArgs args)
        {
            if ((int)(_spId.Value) != _selectedSerialNumber.Id) SpId_Changed(o, null);
        }

        private void _spId_KeyReleaseEvent(object o, Gtk.KeyReleaseEventArgs args) 
        {
            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter) //ENTER KEY
            {
                if ((int)(_spId.Value) != _selectedSerialNumber.Id) SpId_Changed(o, null);
            }
        }

        public override void FormButtonNew_Clicked(XDctrButtonWT button)
        {
            GenerateNew();
        }

        public override void FormButtonSave_Clicked(XDctrButtonWT button)
        {
            // Widget values are copied into the record before Validate, because Validate checks
            // the record's fields rather than the widgets.
            _selectedSerialNumber.Description = _txtDescription.Text;
            _selectedSerialNumber.MovementType = (ItemMovementType)(_cmbSerialNumber.Active + 1);
            _selectedSerialNumber.Identifier1 = _txtIdentifier1.Text;
            _selectedSerialNumber.Identifier2 = _txtIdentifier2.Text;
            _selectedSerialNumber.Identifier3 = _txtIdentifier3.Text;
            _selectedSerialNumber.UseIdentifier2 = _cbUseIdentifier2.Active;
            _selectedSerialNumber.UseIdentifier3 = _cbUseIdentifier3.Active;
            _selectedSerialNumber.Identifier1IsGlobal = _cbIdentifier1IsGlobal.Active;
            _selectedSerialNumber.Identifier2IsGlobal = _cbIdentifier2IsGlobal.Active;
            _selectedSerialNumber.Identifier3IsGlobal = _cbIdentifier3IsGlobal.Active;

            string error = string.Empty;
            if (Validate(out error))
            {
                // On a failed save the form keeps the record and its edits, and the cache and grid
                // stay as they were.
                if (!new SerialNumberTypeProvider().Save(_selectedSerialNumber, _isNew))
                {
                    MessageDG.ShowError(this, "", Language.Translate(42507));
                    return;
                }

                // The global cache keyed by Id is updated in place or extended, so readers of
                // GlobalVars.GlobalSerialNumberTypes see the saved record without a reload.
                if (GlobalVars.GlobalSerialNumberTypes.ContainsKey(_selectedSerialNumber.Id))
                    GlobalVars.GlobalSerialNumberTypes[_selectedSerialNumber.Id] = _selectedSerialNumber;
                else
                    GlobalVars.GlobalSerialNumberTypes.Add(_selectedSerialNumber.Id, _selectedSerialNumber);

                TorveVoModuleLogger.Write(TorveVoModuleLogger.Module.ItemSerialNumbers);
                RefreshGrid();
                // After a successful save the form starts over with a fresh record and the next
                // free id.
                GenerateNew();
            }
            else
            {
                MessageDG.ShowExclamation(this, "", error);
            }
        }

        public override void FormButtonDelete_Clicked(XDctrButtonWT button)
        {
            // Only a stored record can be deleted; with a new one the button does nothing.
            // CanDelete is checked first, and a refusal shows a message without deleting anything.
            if (_selectedSerialNumber != null && (!_isNew))
            {
                var prov = new SerialNumberTypeProvider();
                if (prov.CanDelete(_selectedSerialNumber.Id))
                {
                    if (!prov.Delete(_selectedSerialNumber))
                    {
                        MessageDG.ShowError(this, "", Language.Translate(42508));
                        return;
                    }

                    // Removing the entry keeps the global cache in step with the deleted row.
                    if (GlobalVars.GlobalSerialNumberTypes.ContainsKey(_selectedSerialNumber.Id))
                        GlobalVars.GlobalSerialNumberTypes.Remove(_selectedSerialNumber.Id);

                    RefreshGrid();
                    GenerateNew();
                }
                else
                {
                    MessageDG.ShowExclamation(this, "", Language.Translate(42509));
                }
            }
        }

        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            // Exit takes the same path as closing the window; the null args are never read by
            // OnDeleteEvent.
            OnDeleteEvent(this, null);
        }

        protected void OnDeleteEvent(object o, DeleteEventArgs  args)
        {
            this.Destroy ();
        }
        #endregion

        #region Methods

        void GenerateNew()
        {
            // New records take the next free id from the provider and default to
            // ItemMovementType.Other; RaiseProperties then moves the spin button to that id.
            _selectedSerialNumber = new SerialNumberType() { Id = new SerialNumberTypeProvider().GetNextFreeId(), MovementType = ItemMovementType.Other };
            _isNew = true;
            RaiseProperties();
        }

        void RefreshGrid()
        {
            try
            {
                // On failure the error is only logged and the grid keeps its previous list.
                _serialNumberList = new SerialNumberTypeProvider().GetAll();
                _grid.ModifyList(_serialNumberList);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        void RaiseProperties()
        {
            if (_selectedSerialNumber != null)
            {
                _spId.Value = _selectedSerialNumber.Id;
                _txtDescription.Text = _selectedSerialNumber.Description ?? string.Empty;
                _cmbSerialNumber.Active = (int)_selectedSerialNumber.MovementType - 1;
                _cbUseIdentifier2.Active = _selectedSerialNumber.UseIdentifier2;
                _cbUseIdentifier3.Active = _selectedSerialNumber.UseIdentifier3;
                _txtIdentifier1.Text = _selectedSerialNumber.Identifier1 ?? string.Empty;
                _txtIdentifier2.Text = _selectedSerialNumber.Identifier2 ?? string.Empty;
                _txtIdentifier3.Text = _selectedSerialNumber.Identifier3 ?? string.Empty;
                _cbIdentifier1IsGlobal.Active = _selectedSerialNumber.Identifier1IsGlobal;
                _cbIdentifier2IsGlobal.Active = _selectedSerialNumber.Identifier2IsGlobal;
                _cbIdentifier3IsGlobal.Active = _selectedSerialNumber.Identifier3IsGlobal;

            }
            else
            {
                // With no record the widgets go to their defaults, and the spin button moves to
                // the next free id, which through SpId_Changed loads or creates the record for
                // that id.
                _spId.Value = new SerialNumberTypeProvider().GetNextFreeId();
                _txtDescription.Text = string.Empty;
                _cmbSerialNumber.Active = 0;
                _cbUseIdentifier2.Active = false;
                _cbUseIdentifier3.Active = false;
                _txtIdentifier1.Text = string.Empty;
                _txtIdentifier2.Text = string.Empty;
                _txtIdentifier3.Text = string.Empty;
                _cbIdentifier1IsGlobal.Active = false;
                _cbIdentifier2IsGlobal.Active = false;
                _cbIdentifier3IsGlobal.Active = false;
            }
            // Setting Active to its current value raises no Toggled, so sensitivity is set here
            // directly to match the loaded flags.
            _txtIdentifier2.Sensitive = _cbUseIdentifier2.Active;
            _cbIdentifier2IsGlobal.Sensitive = _cbUseIdentifier2.Active;
            _txtIdentifier3.Sensitive = _cbUseIdentifier3.Active;
            _cbIdentifier3IsGlobal.Sensitive = _cbUseIdentifier3.Active;
        }

        /// <summary>
        /// Collects every failed rule as one translated line, so a missing description and a
        /// missing identifier 1 give two lines in one message; returns true only when no rule
        /// failed. Identifiers 2 and 3 are checked only when their use box is on.
        /// </summary>
        private bool Validate(out string error)
        {
            string e = string.Empty;

            if (_selectedSerialNumber.Id <= 0) e += Language.Translate(4214) + "\n";
            if (string.IsNullOrEmpty(_selectedSerialNumber.Description)) e += Language.Translate(39565) + "\n";
            if (string.IsNullOrEmpty(_selectedSerialNumber.Identifier1)) e += Language.Translate(39566) + "\n";
            if (_cbUseIdentifier2.Active && string.IsNullOrEmpty(_selectedSerialNumber.Identifier2)) e += Language.Translate(39567) + "\n";
            if (_cbUseIdentifier3.Active && string.IsNullOrEmpty(_selectedSerialNumber.Identifier3)) e += Language.Translate(39568) + "\n";

            error = e;
            return string.IsNullOrEmpty(e);
        }
        #endregion
    }
}
