/*
 * Edits batch type records in one window: a form on the left shows the fields of one batch type
 * and a grid on the right lists every record held in GlobalVars.GlobalBatchTypes. The shared state
 * is _currentBatchType together with _isNew. GenerateNew creates a blank record, RaiseProperties
 * copies the record into the widgets, and ApplyChanges copies the widgets back just before a save.
 * Saves and deletes go through BatchTypeProvider, then notify DataOperationsManager, update the
 * global dictionary and reload the grid from it. MyBuild must create the widgets before
 * RaiseProperties or RefreshGrid touch them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;

namespace XRest
{
    public class BatchConfigUI : CommonFormUI
    {
        /// <summary>
        /// Setting Model replaces the record being edited but neither refreshes the widgets nor
        /// changes _isNew.
        /// </summary>
        public BatchType Model
        {
            get { return _currentBatchType; }
            set { _currentBatchType = value; }
        }


        private Gtk.Window _parentWindow;
        DataGridList<BatchType> _grid;
        private BatchType _currentBatchType;
        private BatchTypeProvider _provider;
        /// <summary>
        /// True while the form holds a record from GenerateNew, and passed to the provider's Save.
        /// It becomes false when a record is picked in the grid or by typing the Id of a stored
        /// one.
        /// </summary>
        private bool _isNew;

        private EntryXD _entryId;
        private EntryXD _entryDescription;
        private EntryXD _entryMinExpirationDays;
        private ComboBoxXD _comboMovmentSuggestions;
        private ComboBoxXD _comboMovmentType;
        private CheckButton _cbAllowExpirationDate;
        private CheckButton _cbAllowProductionDate;

        /// <summary>
        /// The order matters. GenerateNew needs _provider for the next free Id, RaiseProperties
        /// needs the widgets MyBuild creates, and RefreshGrid needs _grid.
        /// </summary>
        public BatchConfigUI(Window parent)
            : base(parent, 800, 600, Language.Translate(39519), Language.Translate(39519))
        {
            _parentWindow = parent;

            _provider = new BatchTypeProvider();

            GenerateNew();

            this.Initialize(FormType.DbObjectForm, true);
            this.MyBuild();
            this.RaiseProperties();
            this.RefreshGrid();

            this.ShowAll();
        }

        public override void FormButtonSave_Clicked(XDctrButtonWT button)
        {
            try
            {
                // Combo positions start at zero while MovementType values are compared as starting
                // at one, hence Active + 1. For example, a stored value of 2 with Active 0 means
                // the user picked another type. If batches of this type already exist, the change
                // is refused and nothing is saved.
                if (!_isNew && (int)_currentBatchType.MovementType != _comboMovmentType.Active + 1)
                {
                    if (_provider.HasBatches(_currentBatchType))
                    {
                        MessageDG.ShowError(this, Language.Translate(35576),
                            Language.Translate(45761));

                        return;
                    }
                }

                // ApplyChanges then reads the Id entry into the record, so the Id typed or shown
                // in the form is the one saved.
                if (_isNew && _currentBatchType.Id == 0)
                    _currentBatchType.Id = _provider.GetNextFreeId();
                ApplyChanges();

                if (this._provider.Save(_currentBatchType, _isNew))
                {
                    TorveVoModuleLogger.Write(TorveVoModuleLogger.Module.ItemBatches);


                    if (this._isNew)
                        DataOperationsManager.OnCreate(_currentBatchType);
                    else
                        DataOperationsManager.OnUpdate(_currentBatchType);

                    // Keeps the shared dictionary, keyed by Id, in step with the saved record,
                    // because RefreshGrid reads the grid's rows from it.
                    if (GlobalVars.GlobalBatchTypes.ContainsKey(_currentBatchType.Id))
                        GlobalVars.GlobalBatchTypes[_currentBatchType.Id] = _currentBatchType;
                    else
                        GlobalVars.GlobalBatchTypes.Add(_currentBatchType.Id, _currentBatchType);

                    MessageDG.ShowInfo(this, Language.Translate(39519),
                        String.Format(Language.Translate(39532),_currentBatchType.Description));

                    // After a successful save the form resets to a fresh record and the grid
                    // reloads. When Save returns false, the user's input stays in the form.
                    GenerateNew();
                    RaiseProperties();
                    RefreshGrid();
                }
                else
                    MessageDG.ShowError(this, Language.Translate(39519),
                        Language.Translate(39592));
            }
            catch (Exception ex)
            {
                // Any exception from the provider, the notifications or the dictionary update is
                // shown and logged, and the form keeps its current record.
                MessageDG.ShowError(this, Language.Translate(39519),
                       Language.Translate(39592) + "\n- " + ex.Message);
                Log.Write(ex);
            }
        }

        public override void FormButtonNew_Clicked(XDctrButtonWT button)
        {
            GenerateNew();
            RaiseProperties();
        }
        public override void FormButtonDelete_Clicked(XDctrButtonWT button)
        {
            // Deletion needs a stored record: an Id above zero and _isNew false. If CanDelete
            // passes but Delete returns false, no message appears and the form is left unchanged.
            if (_currentBatchType != null && _currentBatchType.Id > 0 && !_isNew)
            {
                if (_provider.CanDelete(_currentBatchType.Id))
                {
                    if (_provider.Delete(_currentBatchType))
                    {
                        DataOperationsManager.OnDelete(_currentBatchType);

                        if (GlobalVars.GlobalBatchTypes.ContainsKey(_currentBatchType.Id))
                            GlobalVars.GlobalBatchTypes.Remove(_currentBatchType.Id);

                        this.RefreshGrid();
                        this.GenerateNew();
                        this.RaiseProperties();
                    }
                }
                else
                {
                    MessageDG.ShowExclamation(this, "", Language.Translate(42504));
                }
            }
            else
            {
                MessageDG.ShowExclamation(this, Language.Translate(39519),
                  Language.Translate(42505));
            }
        }
        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            base.FormButtonExit_Clicked(button);
        }

        /// <summary>
        /// Asks the provider for the next free Id at creation time, so the Id box shows the number
        /// a new record would take. MovementSuggestion 0 becomes combo position -1 in
        /// RaiseProperties, which leaves that Gtk combo with no selection.
        /// </summary>
        private void GenerateNew()
        {
            _isNew = true;

            _currentBatchType = new BatchType
            {
                Id = _provider.GetNextFreeId(),
                Description = "",
                MovementType = ItemMovementType.Both,
                MovementSuggestion = 0,
                MinimumExpirationDays = 0,
                HasExpirationDate = false,
                HasProductionDate = false
            };
        }

        /// <summary>
        /// Builds the form column of labelled rows and the list grid beside it. Each combo's
        /// positions follow the enum declaration order, which ApplyChanges and RaiseProperties rely
        /// on.
        /// </summary>
        public void MyBuild()
        {
            try
            {
                HBox lineMax = new HBox();
                Content.PackStart((Gtk.Widget)lineMax, true, true, 1);

                VBox vboxPanelLeft = new VBox()
                {
                    Spacing = 5,
                };
                lineMax.PackStart((Gtk.Widget)vboxPanelLeft, false, false, 1);

                HBox lineId = new HBox();
                lineId.PackStart(GetNewLabel("Id", 200), false, false, 1);
                _entryId = GetNewEntryInt(0, false);
                _entryId.FocusOutEvent += new FocusOutEventHandler(this.EntryIdChanged);
                _entryId.KeyReleaseEvent += _entryId_KeyReleaseEvent;              
                lineId.PackStart(_entryId, false, false, 1);
                vboxPanelLeft.PackStart(lineId,false,false,1);

                HBox lineDescription = new HBox();
                lineDescription.PackStart(GetNewLabel(Language.Translate(39520), 200), false, false, 1);
                _entryDescription = GetNewEntryText("", 250);
                lineDescription.PackStart(_entryDescription, false, false, 1);
                vboxPanelLeft.PackStart(lineDescription, false, false, 1);

                HBox lineBatchType = new HBox();
                lineBatchType.PackStart(GetNewLabel(Language.Translate(39524), 200), false, false, 1);

                // Position 0 of this list is taken as enum value 1 by the +1/-1 conversions
                // elsewhere, so the enum's values are expected to run 1, 2, 3 in declaration
                // order.
                var arrayTypesItems = Enum.GetValues(typeof(ItemMovementType))
                    .Cast<ItemMovementType>().Select(x => x.GetEnumDisplayName()).ToArray();

                _comboMovmentType = GetNewComboXD(250, arrayTypesItems);
                lineBatchType.PackStart(_comboMovmentType, false, false, 1);

                vboxPanelLeft.PackStart(lineBatchType, false, false, 1);

                HBox lineBatchSuggestion = new HBox();
                lineBatchSuggestion.PackStart(GetNewLabel(Language.Translate(39525), 200), false, false, 1);

                var arrayTypesSuggestions = Enum.GetValues(typeof(BatchMovementSuggestion))
                    .Cast<BatchMovementSuggestion>().Select(x => x.GetEnumDisplayName()).ToArray();

                _comboMovmentSuggestions = GetNewComboXD(250, arrayTypesSuggestions);
                lineBatchSuggestion.PackStart(_comboMovmentSuggestions, false, false, 1);

                vboxPanelLeft.PackStart(lineBatchSuggestion, false, false, 1);

                //Linha  Dias mínimos Lote/Serie
                HBox lineMinDays = new HBox();
                lineMinDays.PackStart(GetNewLabel(Language.Translate(39523), 200), false, false, 1);
                _entryMinExpirationDays = GetNewEntryInt(0, false, 250);
                lineMinDays.PackStart(_entryMinExpirationDays, false, false, 1);
                vboxPanelLeft.PackStart(lineMinDays, false, false, 1);


                //Linha Habilita Validade Próxima Validade
                _cbAllowExpirationDate = GetNewCheckBox(Language.Translate(39521), -1);
                vboxPanelLeft.PackStart(_cbAllowExpirationDate, false, false, 1);

                //Linha Habilita Fabricação
                _cbAllowProductionDate = GetNewCheckBox(Language.Translate(39522), -1);
                vboxPanelLeft.PackStart(_cbAllowProductionDate, false, false, 1);

                // Each column spec joins a header text, a BatchType property name and an alignment
                // with commas. The list starts empty and RefreshGrid fills it.
                _grid = new DataGridList<BatchType>(new List<BatchType>(),
                    new string[] { Language.Translate(31872) + ",Id,left",
                                  Language.Translate(39520) + ",Description,left"
                    });

                _grid.RowActivated += Grid_RowActivated;
                _grid.SetDataGridLines(Gtk.TreeViewGridLines.Both);
                _grid.SetSortableAndReordenable(true, true);
                _grid.SetColumnsResizable(true);
                _grid.SetScrollBarPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
                lineMax.PackStart(_grid, true, true, 7);
            }
            catch (Exception ex)
            {
                // A build error is shown and not rethrown, so the constructor carries on with
                // whatever widgets were created.
                MessageDG.ShowError(this, Language.Translate(39519), Language.Translate(42506) + "\n - "+ex.Message);
            }

        }

        private void _entryId_KeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            // Releasing either of these two key codes moves focus on to the description entry.
            if ((int)args.Event.Key == 65421 || (int)args.Event.Key == 65293)
                _entryDescription.GrabFocus();
        }

        /// <summary>
        /// Runs when the Id entry loses focus. An unchanged Id does nothing. An Id found in the
        /// global dictionary loads that record into the form as a stored one. Any other value,
        /// including 0 or a negative number, resets the form. For example, typing an unused 7 gives
        /// a fresh record whose Id box then shows the provider's next free number, not 7.
        /// </summary>
        private void EntryIdChanged(object sender, EventArgs e)
        {
            var batchId = this._entryId.GetInteger();
            if (_currentBatchType != null && batchId == _currentBatchType.Id)
                return;
            if (batchId > 0 && batchId != _currentBatchType.Id && GlobalVars.GlobalBatchTypes.ContainsKey(batchId))
            {
                // The record is looked up in the grid's list, which RefreshGrid fills from the
                // same dictionary.
                _currentBatchType = _grid.DocumentList.FirstOrDefault(x => x.Id.Equals(batchId));
                this.RaiseProperties();

                if (_currentBatchType != null)
                {
                    _isNew = false;
                    return;
                }
            }
            else
            {
                GenerateNew();
                RaiseProperties();
            }
        }

        /// <summary>
        /// Copies the widgets into _currentBatchType. An empty description is stored as null. Combo
        /// positions map to enum values by adding one, so Active 1 is saved as value 2.
        /// </summary>
        private void ApplyChanges()
        {
            _currentBatchType.Id = _entryId.GetInteger();
            _currentBatchType.Description = string.IsNullOrEmpty(_entryDescription.Text) ? null : _entryDescription.Text;
            _currentBatchType.MovementType = (ItemMovementType)_comboMovmentType.Active + 1;
            _currentBatchType.MovementSuggestion = (BatchMovementSuggestion)_comboMovmentSuggestions.Active + 1;
            _currentBatchType.MinimumExpirationDays = _entryMinExpirationDays.GetInteger();
            _currentBatchType.HasExpirationDate = _cbAllowExpirationDate.Active ;
            _currentBatchType.HasProductionDate = _cbAllowProductionDate.Active ;
        }

        /// <summary>
        /// Mirrors ApplyChanges: a null description shows as empty, and enum values become combo
        /// positions by subtracting one. Nothing happens when there is no current record.
        /// </summary>
        private void RaiseProperties()
        {
            if (_currentBatchType != null)
            {
                _entryId.Text = _currentBatchType.Id.ToString();
                _entryDescription.Text = string.IsNullOrEmpty(_currentBatchType.Description) ? string.Empty : _currentBatchType.Description;
                _comboMovmentType.Active = Convert.ToInt32(_currentBatchType.MovementType) - 1;
                _comboMovmentSuggestions.Active = Convert.ToInt32(_currentBatchType.MovementSuggestion) - 1;
                _entryMinExpirationDays.Text = _currentBatchType.MinimumExpirationDays.ToString();
                _cbAllowExpirationDate.Active = _currentBatchType.HasExpirationDate;
                _cbAllowProductionDate.Active = _currentBatchType.HasProductionDate;
            }
        }

        /// <summary>
        /// Replaces the grid rows with the current values of GlobalVars.GlobalBatchTypes.
        /// </summary>
        private void RefreshGrid()
        {
            _grid.ModifyList(GlobalVars.GlobalBatchTypes.Select(x => x.Value).ToList());
        }

        /// <summary>
        /// Activating a row makes the selected grid object the record being edited and marks it as
        /// stored, so the next save updates it rather than inserting.
        /// </summary>
        void Grid_RowActivated(object o, RowActivatedArgs args)
        {
            _isNew = false;
            _currentBatchType = _grid.GetSelectedDocument();

            this.RaiseProperties();
        }

    }
}
