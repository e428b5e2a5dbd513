/*
 * A modal, undecorated dialog for editing the eco tax records held in
 * GlobalVars.GlobalListItemEcoTax and GlobalVars.GlobalDictionaryItemEcoTax. The constructor
 * builds the form and a grid, then LoadConfig fills the item group combo, the tax code combo and
 * the grid from global lists. Activating a grid row or confirming a code in the code entry sets
 * _currentEcoTax, and RaiseProperties copies that record into the fields. Save builds a fresh
 * record from the fields, persists it through ItemProvider, and updates both global collections
 * and the grid. Delete first asks _provider whether the key is in use. The tax code combo starts
 * with a placeholder entry, so combo index i matches GlobalListTaxesCodes[i - 1].
 */
using System;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Framework;
using System.Linq;
using RalnoRa.Data;
using System.Collections.Generic;

namespace XRest
{
    /// <summary>
    /// Dialog whose state lives in the widget fields plus _currentEcoTax; saved data goes to the
    /// shared GlobalVars collections, not to fields of this class.
    /// </summary>
    public class EcoTaxConfigUI : Dialog
    {
       
        /// <summary>
        /// Window passed to the constructor, also used as TransientFor so the dialog stays above
        /// it.
        /// </summary>
        private Window _parentWindow;
        private Entry _entryDescription;
        private Entry _entryCode;
        private EntryXD _entryTax;
        private ComboBoxXD _cmbItemGroup;
        private CheckBoxXD _cbInformativeTax;
        private CheckBoxXD _cbIgnoreTaxDeduction;
        /// <summary>
        /// Index 0 is the translated placeholder added first by LoadTaxes; index i &gt; 0 is
        /// GlobalListTaxesCodes[i - 1], which both RaiseProperties and SaveButton_Clicked rely on.
        /// </summary>
        private ComboBox _cbTaxCode;
        private TextView _tvFormula;
        /// <summary>
        /// Shows GlobalListItemEcoTax; rows are ItemEcoTax objects, so the selected row is returned
        /// as the record itself.
        /// </summary>
        private DataGridList<ItemEcoTax> _gridItemComplement;

        /// <summary>
        /// Record currently shown in the fields; null until a row or code is chosen, and reset to a
        /// new empty ItemEcoTax after a successful save or delete.
        /// </summary>
        private ItemEcoTax _currentEcoTax;
        /// <summary>
        /// Built in LoadConfig on a clone of the current database and used by DeleteButton_Clicked;
        /// saving creates its own ItemProvider instead.
        /// </summary>
        private ItemProvider _provider = null;
        /// <summary>
        /// Scaled size shared by the background of the Fixed body, the inner VBox and the dialog's
        /// own size request.
        /// </summary>
        private int _width = ViewUtils.scale(950);
        private int _height = ViewUtils.scaleHeight(600);

        public EcoTaxConfigUI(Window parent)
        {
            // Window settings are applied before MyBuild, which ends in ShowAll, so the dialog is
            // fully configured before it appears.
            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;

            _parentWindow = parent;
            // Closing the window destroys the dialog; the Exit button calls the same handler.
            DeleteEvent += OnDeleteEvent;

            MyBuild();
        }

        /// <summary>
        /// Builds widgets and layout, then fills them; LoadConfig must run after the combos and
        /// grid exist because it writes into them. Any exception is logged and swallowed, which can
        /// leave the dialog partly built.
        /// </summary>
        private void MyBuild()
        {
            try
            {
                Label lblTitle = new Label(Language.Translate(37323));
                Label lblCode = new Label(Language.Translate(31872)) { WidthRequest = ViewUtils.scale(140), Xalign = 0 };
                Label lblDescription = new Label(Language.Translate(31072)) { WidthRequest = ViewUtils.scale(140), Xalign = 0 };
                Label lblTax = new Label(Language.Translate(31657)) { WidthRequest = ViewUtils.scale(140), Xalign = 0 };
                Label lblItemGrup = new Label(Language.Translate(31569)) { WidthRequest = ViewUtils.scale(140), Xalign = 0 };
                Label lblinformativeTax = new Label(Language.Translate(40750)) { WidthRequest = ViewUtils.scale(140), Xalign = 0 };
                Label lblIgnoreTaxDeduction = new Label(Language.Translate(40751)) { WidthRequest = ViewUtils.scale(140), Xalign = 0 };
                Label lblTaxCode = new Label(Language.Translate(14268)) { WidthRequest = ViewUtils.scale(140), Xalign = 0 };
                Label lblFormula = new Label(Language.Translate(37284)) { WidthRequest = ViewUtils.scale(140), Xalign = 0 };

                SkinUtilsUI.Font.SetLabelFont(lblTitle, true, SkinUtilsUI.Font.FontSize.H1);
                SkinUtilsUI.Font.SetLabelsFont(new Label[] { lblCode, lblDescription, lblTax, lblItemGrup, lblinformativeTax, lblIgnoreTaxDeduction, lblTaxCode, lblFormula }, false, SkinUtilsUI.Font.FontSize.Paragraph1, false);

                _entryCode = new Entry();          
                // Both events go to EntryCode_handler, which looks the code up on Enter or when
                // the entry loses focus.
                _entryCode.KeyReleaseEvent += EntryCode_handler;
                _entryCode.FocusOutEvent += EntryCode_handler;

                _entryDescription = new Entry();

                _entryTax = new EntryXD() { HasFrame = true, Format = EntryXD.FormatType.Decimal, AcceptsNegativeSignal = true };

                _cmbItemGroup = new ComboBoxXD() { WidthRequest = ViewUtils.scale(200), HasEntry = false, ExpandAll = true };

                _cbInformativeTax = new CheckBoxXD();
                _cbIgnoreTaxDeduction = new CheckBoxXD();

                _cbTaxCode = ComboBox.NewText();
                _cbTaxCode.WidthRequest = ViewUtils.scale(200);

                // The four formula buttons share btFormula_Click, which inserts each button's
                // label, so the label text is the token that ends up in the formula.
                _tvFormula = new TextView() { WidthRequest = ViewUtils.scale(200) };
                Button btnNetAmount = new Button();
                btnNetAmount.Label = "[NetAmount]";
                btnNetAmount.Clicked += btFormula_Click;
                Button btnTax = new Button();
                btnTax.Label = "[Tax]";
                btnTax.Clicked += btFormula_Click;
                Button btnCapacity = new Button();
                btnCapacity.Label = "[Capacity]";
                btnCapacity.Clicked += btFormula_Click;
                Button btnItemTax = new Button();
                btnItemTax.Label = "[ItemTax]";
                btnItemTax.Clicked += btFormula_Click;

                Fixed body = new Fixed();
                SkinUtilsUI.Background.SetFixedBackgroundColor(body, _width, _height);

                VBox vbox = new VBox() { BorderWidth = (uint)ViewUtils.scale(10) };
                // Homogeneous box, so the field column and the grid get equal widths.
                HBox hbox2 = new HBox(true, 1);
                VBox vExtraInfo = new VBox();

                vbox.SetSizeRequest(_width, _height);
                SetSizeRequest(_width, _height);

                HBox currentFields;
                vbox.PackStart(lblTitle, false, true, 1);

                currentFields = new HBox();
                currentFields.PackStart(lblCode, false, false, 1);
                currentFields.PackStart(_entryCode, false, false, 1);
                vExtraInfo.PackStart(currentFields, false, false, 5);

                currentFields = new HBox();
                currentFields.PackStart(lblDescription, false, false, 1);
                currentFields.PackStart(_entryDescription, false, false, 1);
                vExtraInfo.PackStart(currentFields, false, false, 5);

                currentFields = new HBox();
                currentFields.PackStart(lblTax, false, false, 1);
                currentFields.PackStart(_entryTax, false, false, 1);
                vExtraInfo.PackStart(currentFields, false, false, 5);

                currentFields = new HBox();
                currentFields.PackStart(lblItemGrup, false, false, 1);
                currentFields.PackStart(_cmbItemGroup, false, false, 1);
                vExtraInfo.PackStart(currentFields, false, false, 5);

                currentFields = new HBox();
                currentFields.PackStart(lblinformativeTax, false, false, 1);
                currentFields.PackStart(_cbInformativeTax, false, false, 1);
                vExtraInfo.PackStart(currentFields, false, false, 5);

                currentFields = new HBox();
                currentFields.PackStart(lblIgnoreTaxDeduction, false, false, 1);
                currentFields.PackStart(_cbIgnoreTaxDeduction, false, false, 1);
                vExtraInfo.PackStart(currentFields, false, false, 5);

                currentFields = new HBox();
                currentFields.PackStart(lblTaxCode, false, false, 1);
                currentFields.PackStart(_cbTaxCode, false, false, 1);
                vExtraInfo.PackStart(currentFields, false, false, 5);

                currentFields = new HBox();
                currentFields.PackStart(lblFormula, false, false, 1);
                currentFields.PackStart(_tvFormula, true, true, 1);
                VBox vbBtns = new VBox();
                vbBtns.PackStart(btnCapacity, false, false, 0);
                vbBtns.PackStart(btnNetAmount, false, false, 0);
                vbBtns.PackStart(btnItemTax, false, false, 0);
                
                vbBtns.PackStart(btnTax, false, false, 0);
                Viewport vpbtns = new Viewport();
                vpbtns.Add(vbBtns);
                currentFields.PackStart(vpbtns, true, true, 1);
                vExtraInfo.PackStart(currentFields, false, true, 5);

                // An expanding empty box at the end takes the spare height, keeping the field rows
                // at the top.
                vExtraInfo.PackEnd(new VBox(), true, true, 1);
                hbox2.PackStart(vExtraInfo, false, true, 1);
     
                // Each column spec joins a translated header, an ItemEcoTax property name and an
                // alignment with commas; the list starts empty and LoadConfig fills it.
                _gridItemComplement = new DataGridList<ItemEcoTax>(new List<ItemEcoTax>(),
                    Language.Translate(31872) + ",KeyId,left",
                    Language.Translate(14282) + ",Description,left",
                    Language.Translate(31657) + ",Tax,right",
                    Language.Translate(37284) + ",Formula,left"
                );

                // Activating a row loads that record into the fields.
                _gridItemComplement.RowActivated += new RowActivatedHandler(_gridItemComplement_RowActivated);                
                _gridItemComplement.SetDataGridLines(TreeViewGridLines.Both);
                _gridItemComplement.SetSortableAndReordenable(true, true);
                _gridItemComplement.SetColumnsResizable(true);
                _gridItemComplement.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
                hbox2.PackStart(_gridItemComplement, true, true, 1);

                HBox botones = new HBox();

                // Opens the on-screen keyboard for whichever text widget has focus.
                XDctrButtonWT btOsk = new XDctrButtonWT(ButtonType.CloseOSK) { Text = string.Empty };
                btOsk.Clicked += KeyBoardButton_Clicked;

                XDctrButtonWT btNew = new XDctrButtonWT(ButtonType.New);
                btNew.Clicked += NewButton_Clicked;
                
                XDctrButtonWT btSave = new XDctrButtonWT(ButtonType.Save);
                btSave.Clicked += SaveButton_Clicked;
                
                XDctrButtonWT btExit = new XDctrButtonWT(ButtonType.Exit);
                btExit.Clicked += ExitButton_Clicked;
                
                XDctrButtonWT btDelete = new XDctrButtonWT(ButtonType.Delete);
                btDelete.Clicked += DeleteButton_Clicked;

                // PackEnd fills from the right, so the right-hand buttons read Delete, Exit, Save,
                // with Save at the far right.
                botones.PackStart(btOsk, false, false, 5);
                botones.PackStart(btNew, false, false, 5);
                botones.PackEnd(btSave, false, false, 5);
                botones.PackEnd(btExit, false, false, 5);
                botones.PackEnd(btDelete, false, false, 5);

                vbox.PackStart(hbox2, true, true, 5);
                vbox.PackEnd(botones, false, true, 5);

                body.Put(vbox, 0, 0);
                // VBox here is the Dialog's own content area, not the local vbox.
                VBox.Add(body);

                LoadConfig();

                ShowAll();

            }
            catch (Exception Ex)
            {
                Log.Write(Ex);
            }
        }

        /// <summary>
        /// If no row is selected, GetSelectedDocument's result goes to RaiseProperties, which
        /// ignores null and leaves the fields as they were.
        /// </summary>
        protected void _gridItemComplement_RowActivated(object o, RowActivatedArgs args)
        {
			_currentEcoTax = _gridItemComplement.GetSelectedDocument();
            RaiseProperties();
		}

        /// <summary>
        /// Copies _currentEcoTax into every field, showing null strings as empty text; does nothing
        /// when the record is null.
        /// </summary>
        private void RaiseProperties()
        {
            if (_currentEcoTax != null)
            {
                _entryCode.Text = _currentEcoTax.KeyId == null ? string.Empty : _currentEcoTax.KeyId;
                _entryDescription.Text = _currentEcoTax.Description == null ? string.Empty : _currentEcoTax.Description;
                // Two fixed decimals, e.g. a Tax of 12.5 shows as 12.50 with the current culture's
                // separator.
                _entryTax.Text = _currentEcoTax.Tax.ToString("0.00");
                _cbInformativeTax.Value = _currentEcoTax.InformativeTax;
                _cbIgnoreTaxDeduction.Value = _currentEcoTax.IgnoreTaxDeduction;
                // A GroupId of 0 or less becomes -1, which clears the combo selection; a positive
                // GroupId is used directly as the combo index.
                _cmbItemGroup.Active = _currentEcoTax.GroupId > 0 ? _currentEcoTax.GroupId : -1;

                if (GlobalVars.GlobalListTaxesCodes != null && GlobalVars.GlobalListTaxesCodes.Count > 0 && _currentEcoTax.TaxId > 0) {
                    // FindIndex gives the list position and +1 skips the placeholder: TaxId 7 at
                    // position 2 selects index 3. An unknown TaxId gives -1 + 1 = 0, the
                    // placeholder.
                    _cbTaxCode.Active = (GlobalVars.GlobalListTaxesCodes.FindIndex(o => o.Id == _currentEcoTax.TaxId)) + 1;                
                } else {                    
                    _cbTaxCode.Active = 0;
                }

                _tvFormula.Buffer.Text = _currentEcoTax.Formula == null ? string.Empty : _currentEcoTax.Formula;       
            }
        }

        private void LoadConfig()
        {
            // A cloned connection gives this dialog its own database object for the provider.
            _provider = new ItemProvider(Db.CurrentDatabase.Clone());

            LoadItemGroups();
            LoadTaxes();
            // When the global list is null the grid keeps its empty list.
            if (GlobalVars.GlobalListItemEcoTax != null)
            {
                _gridItemComplement.ModifyList(GlobalVars.GlobalListItemEcoTax);
            }
        }

        /// <summary>
        /// Adds the placeholder first, then one "Id-Description" line per tax code in list order,
        /// e.g. Id 7 with description VAT becomes "7-VAT".
        /// </summary>
        public void LoadTaxes()
        {
            _cbTaxCode.AppendText(Language.Translate(10493));
            for (int i = 0; i < GlobalVars.GlobalListTaxesCodes.Count; i++)
            {
                _cbTaxCode.AppendText(GlobalVars.GlobalListTaxesCodes[i].Id.ToString() + "-" + GlobalVars.GlobalListTaxesCodes[i].Description);
            }
        }

        /// <summary>
        /// Turns each global item group into a Node(Id, IdParent, Description) for the combo's
        /// tree, then clears the selection; with no groups the combo is left untouched.
        /// </summary>
        public void LoadItemGroups()
        {
            List<Node> lstitemsGroup = new List<Node>();
            ItemGroupBE itemGroupNull = new ItemGroupBE();
            itemGroupNull.Id = 0;
            itemGroupNull.Description = " ";
            
            if (GlobalVars.GlobalListItemGroups != null && GlobalVars.GlobalListItemGroups.Count > 0)
            {
                lstitemsGroup = GlobalVars.GlobalListItemGroups.Select(o => new Node(o.Id, o.IdParent, o.Description)).ToList();
                _cmbItemGroup.ModifyList(lstitemsGroup);
                _cmbItemGroup.Active = -1;
            }
        }

        /// <summary>
        /// Runs the lookup only when the global eco tax list exists, and only for Return or keypad
        /// Enter on key release, or on any focus loss.
        /// </summary>
        private void EntryCode_handler(object sender, EventArgs args)
        {
            if (GlobalVars.GlobalListItemEcoTax != null)
            {
                bool runEvent = false;

                // Exact type comparison, so only these event argument types pass, not subclasses.
                if (args.GetType().Equals(typeof(KeyReleaseEventArgs)))
                {
                    if ((args as KeyReleaseEventArgs).Event.Key == Gdk.Key.Return || (args as KeyReleaseEventArgs).Event.Key == Gdk.Key.KP_Enter)
                        runEvent = true;
                }
                else if (args.GetType().Equals(typeof(FocusOutEventArgs)))
                    runEvent = true;

                if (runEvent)
                {
                    // Case-insensitive match, so typing "abc" finds a record keyed "ABC".
                    _currentEcoTax = GlobalVars.GlobalListItemEcoTax.FirstOrDefault(x => x.KeyId.Equals(_entryCode.Text, System.StringComparison.InvariantCultureIgnoreCase));

                    // An unknown code starts a new record with the upper-cased key and moves focus
                    // to the description; RaiseProperties then resets the other fields from the
                    // new record.
                    if (_currentEcoTax == null)
                    {
                        _currentEcoTax = new ItemEcoTax();
                        _currentEcoTax.KeyId = _entryCode.Text.ToUpper();

                        Focus = _entryDescription;
                    }
                    RaiseProperties();
                }
            }
        }

        /// <summary>
        /// Appends the button label at the end of the buffer whatever the cursor position; clicking
        /// [Tax] on "2*" gives "2*[Tax]".
        /// </summary>
        private void btFormula_Click(object sender, EventArgs args) 
        {
            if (_tvFormula != null)
            {
                _tvFormula.Buffer.Text += (sender as Button).Label;
            }
        }

        /// <summary>
        /// Picks the KeyboardWT overload by the focused widget's exact type; EntryXD needs its own
        /// branch because an exact comparison with Entry does not match it. Any other focused
        /// widget opens nothing.
        /// </summary>
        private void KeyBoardButton_Clicked(XDctrButtonWT button)
        {
            if (Focus != null && Focus.GetType().Equals(typeof(TextView)))
            {
                TextView txt = (TextView)Focus;
                new KeyboardWT(this, ref txt, true, true);
            }
            else if (Focus != null && Focus.GetType().Equals(typeof(Entry)))
            {
                Entry txt = (Entry)Focus;
                new KeyboardWT(this, ref txt, true, true);
            }
            else if (Focus != null && Focus.GetType().Equals(typeof(EntryXD)))
            {
                EntryXD txt = (EntryXD)Focus;
                new KeyboardWT(this, ref txt, true);
            }
        }

        /// <summary>
        /// Clears the form by showing a new ItemEcoTax; null strings appear as empty text.
        /// </summary>
        private void NewButton_Clicked(XDctrButtonWT button)
        {
            _currentEcoTax = new ItemEcoTax();
            RaiseProperties();
        }


        /// <summary>
        /// Only a form that passes CanSave is saved; a new record is built from the fields, and its
        /// KeyId decides whether this is an update or an insert.
        /// </summary>
        private void SaveButton_Clicked(XDctrButtonWT button)
        {
            try
            {
                if (CanSave())
                {
                    _currentEcoTax = new ItemEcoTax();
                    _currentEcoTax.KeyId = _entryCode.Text;
                    _currentEcoTax.Description = _entryDescription.Text;
                    _currentEcoTax.Tax = _entryTax.GetDecimal();
                    _currentEcoTax.InformativeTax = _cbInformativeTax.Value;
                    _currentEcoTax.IgnoreTaxDeduction = _cbIgnoreTaxDeduction.Value;
                    
                    // With the placeholder selected, TaxId keeps the value a new ItemEcoTax has.
                    if (_cbTaxCode.Active > 0) {
                        _currentEcoTax.TaxId = GlobalVars.GlobalListTaxesCodes[_cbTaxCode.Active - 1].Id;
                    }

                    // The combo index is stored as GroupId, so no selection stores -1.
                    _currentEcoTax.GroupId = _cmbItemGroup.Active;
                    _currentEcoTax.Formula = _tvFormula.Buffer.Text;
                    
                    // Exact, case-sensitive key match, unlike the lookup in EntryCode_handler; a
                    // match updates, otherwise the record is inserted.
                    if (GlobalVars.GlobalListItemEcoTax.Exists(x => x.KeyId == _currentEcoTax.KeyId))
                    {
                        if(new ItemProvider().Save(_currentEcoTax, false))
                        {
                            var itemindex = GlobalVars.GlobalListItemEcoTax.FindIndex(x => x.KeyId == _currentEcoTax.KeyId);
                            
                            // The list and dictionary entries are replaced by the new object, so
                            // the grid and dictionary see the saved values.
                            GlobalVars.GlobalListItemEcoTax[itemindex] = _currentEcoTax;

                            GlobalVars.GlobalDictionaryItemEcoTax[_currentEcoTax.KeyId] = _currentEcoTax;
                            
                            DataOperationsManager.OnUpdate(_currentEcoTax);
                        }
                    }
                    else
                    {
                        if (new ItemProvider().Save(_currentEcoTax, true))
                        {
                            GlobalVars.GlobalListItemEcoTax.Add(_currentEcoTax);

                            // Dictionary.Add throws if the key is already present; the catch below
                            // would then log it and show the message.
                            GlobalVars.GlobalDictionaryItemEcoTax.Add(_currentEcoTax.KeyId, _currentEcoTax);

                            DataOperationsManager.OnCreate(_currentEcoTax);
                        }
                    }
                   
                    // The grid is refreshed from the global list, then the form is cleared for the
                    // next entry.
                    if (GlobalVars.GlobalListItemEcoTax != null)
                    {
                        _gridItemComplement.ModifyList(GlobalVars.GlobalListItemEcoTax);
                    }
                    _currentEcoTax = new ItemEcoTax();
                    RaiseProperties();
                }
                else {
                    MessageDG.ShowInfo(this, "", Language.Translate(36985));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, string.Empty, ex.Message);
            }
        }

        /// <summary>
        /// Code and description are required, and a tax code excludes both check boxes: tax code
        /// with both boxes off passes, no tax code with either box on passes, tax code with a box
        /// on fails, nothing chosen fails.
        /// </summary>
        private bool CanSave()
        {
            if (string.IsNullOrEmpty(_entryCode.Text)) 
                return false;
            
            if (string.IsNullOrEmpty(_entryDescription.Text)) 
                return false;
            
            if(_cbTaxCode.Active <= 0 && _cbInformativeTax.Value == false && _cbIgnoreTaxDeduction.Value == false)
                return false;

            if(_cbTaxCode.Active > 0)
            {
                if(_cbInformativeTax.Value || _cbIgnoreTaxDeduction.Value)
                {
                    return false;
                }
            }

            return true;
        }

        private void DeleteButton_Clicked(XDctrButtonWT button)
        {
            // Only a record that has a key can be deleted; an unsaved blank form does nothing.
            if (_currentEcoTax != null && !string.IsNullOrEmpty(_currentEcoTax.KeyId))
            {
                // A key still in use is refused with a message instead of being deleted.
                if (!_provider.ItemInUse(_currentEcoTax.KeyId))
                {
                    if (MessageDG.ShowQuestionYesNo(this, string.Empty, Language.Translate(326)) == MessageDG.MessageResponse.Yes)
                    {
                        _provider.Delete(_currentEcoTax.ToItem());
                        GlobalVars.GlobalListItemEcoTax.Remove(_currentEcoTax);
                        _gridItemComplement.ModifyList(GlobalVars.GlobalListItemEcoTax);

                        // The dictionary is checked first because the key may be missing from it.
                        if (GlobalVars.GlobalDictionaryItemEcoTax.ContainsKey(_currentEcoTax.KeyId))
                        {
                            GlobalVars.GlobalDictionaryItemEcoTax.Remove(_currentEcoTax.KeyId);
                        }

                        // After deletion the form is cleared so the deleted record is not shown.
                        _currentEcoTax = new ItemEcoTax();
                        RaiseProperties();
                    }
                }
                else
                {
                    MessageDG.ShowExclamation(this, string.Empty, Language.Translate(32381));
                }
            }
        }

        private void ExitButton_Clicked(XDctrButtonWT button)
        {
            // Goes through the same path as closing the window, which destroys the dialog.
            OnDeleteEvent(null, null);
        }

        protected void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            Destroy();
        }
    }
}
