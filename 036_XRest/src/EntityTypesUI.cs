/*
 * Editor window for entity type records, with a form on the left (Id, description and, when
 * allowed, a sensitive-data selector) and a grid on the right listing every record returned by
 * EntityTypesProvider. The form always edits _currentEntityType, and _isNew tells the provider
 * whether Save inserts or updates. Load, GetNew and activating a grid row each replace that
 * object, and RaiseProperies then copies it into the widgets. The base form's New, Save, Delete
 * and Exit buttons call the overrides below. A successful save or delete resets the form to a
 * fresh record and reloads the grid.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using static XRest.SkinUtilsUI;

namespace XRest
{
    public class EntityTypesUI : CommonFormUI
    {
        private EntryXD _entryId;
        private EntryXD _entryDescription;
        private SensitiveDataMultiSelection _sensitiveDataMultiSelection;
        /// <summary>
        /// The record being edited; form values are written into it only when Save is clicked.
        /// </summary>
        private EntityTypes _currentEntityType;
        /// <summary>
        /// True when _currentEntityType came from GetNew, so Save inserts and CanDelete refuses.
        /// </summary>
        private Boolean _isNew;
        private EntityTypesProvider _provider;
        private DataGridList<EntityTypes> _grid;
        /// <summary>
        /// Employee whose Id matches GlobalEmployeeNumber in the global list; used only for the
        /// sensitive-data permission check in Build.
        /// </summary>
        private UserBE _currentUser;
        private Window _parentWindow;

        public EntityTypesUI(Window parent) : base(parent, 800, 600, Language.Translate(32153), Language.Translate(32153))
        {
            Initialize(CommonFormUI.FormType.DbObjectForm, true);
            _parentWindow = parent;
            _provider = new EntityTypesProvider();
            _currentUser = new UserBE();
            if (GlobalVars.GlobalListEmployee != null)
            {
                _currentUser = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
            }
            // Build must run first because LoadGrid and GetNew use the grid and the sensitive-data
            // selector it creates.
            Build();
            LoadGrid();
            GetNew();
            DeleteEvent += EntityTypesUI_DeleteEvent;
        }

        private void Build()
        {
            HBox mainBox = new HBox();
            VBox controlBox = new VBox();
            Label lblId = GetNewLabel(Language.Translate(33177), 100, 0, true, Font.FontSize.Paragraph1);
            Label lblDescription = GetNewLabel(Language.Translate(33178), 100, 0, true, Font.FontSize.Paragraph1);
            Label lblSensitiveData = GetNewLabel(Language.Translate(39952), 100, 0, true, Font.FontSize.Paragraph1);
            _entryId = GetNewEntryInt(0);
            _entryId.KeyReleaseEvent += _entryId_KeyReleaseEvent;
            _entryId.FocusOutEvent += _entryId_FocusOutEvent;
            _entryDescription = GetNewEntryText("", -1, 100);
            HBox box = new HBox();
            box.PackStart(lblId, false, false, 5);
            box.PackStart(_entryId, false, false, 5);
            controlBox.PackStart(box, false, false, 5);

            box = new HBox();
            box.PackStart(lblDescription, false, false, 5);
            box.PackStart(_entryDescription, false, false, 5);
            controlBox.PackStart(box, false, false, 5);

            box = new HBox();
            _sensitiveDataMultiSelection = new SensitiveDataMultiSelection(25);
            box.PackStart(lblSensitiveData, false, false, 5);
            box.PackStart(_sensitiveDataMultiSelection, false, false, 0);
            // The selector row is packed only when GDPR is active, the module is licensed and the
            // user holds the SensitiveData_Config permission. The widget is created and filled
            // either way, so when it is hidden, Save writes back the level that RaiseProperies
            // loaded and the stored value stays as it was.
            if (GlobalVars.GDPR.Active && SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.SensitiveData)&&
                _currentUser.CheckActionPermission("SensitiveData_Config"))
            {
                controlBox.PackStart(box, false, false, 5);
            }
            
            mainBox.PackStart(controlBox, false, false, 5);

            // Each column spec joins a translated title, the EntityTypes property it shows and its
            // alignment, separated by commas.
            string[] colum_titles = { Language.Translate(33177)+",Id,right",
                                      Language.Translate(33178)+",Description,left" };
            _grid = new DataGridList<EntityTypes>(new List<EntityTypes>(), colum_titles);
            _grid.RowActivated += _grid_RowActivated;
            _grid.SetColumnsResizable(true);
            _grid.SetSortableAndReordenable(true, true);
            _grid.SetScrollBarPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
            mainBox.PackStart(_grid, true, true, 5);
            Content.Add(mainBox);
            ShowAll();
        }

        private void _entryId_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            // Reloads only when the typed Id differs from the record shown, so leaving the field
            // unchanged keeps unsaved edits.
            if (_currentEntityType != null && _entryId.GetInteger() != _currentEntityType.Id)
            {
                Load();
            }
        }

        private void _entryId_KeyReleaseEvent(object o, Gtk.KeyReleaseEventArgs args)
        {
            // Enter loads the typed Id and then moves focus on to the description.
            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
            {
                Load();
                Focus = _entryDescription;
            }
        }

        private void Load()
        {
            // A positive Id is looked up. Zero, negative or unknown Ids fall back to GetNew, which
            // replaces the typed value: typing 999 when no such record exists shows a blank new
            // record carrying the provider's next free Id.
            if (_entryId.GetInteger() > 0)
            {
                _currentEntityType = _provider.Get(_entryId.GetInteger());
                if (_currentEntityType != null)
                {
                    _isNew = false;
                    RaiseProperies();
                }
                else
                {
                    GetNew();
                }
            }
            else
            {
                GetNew();
            }
        }

        private void LoadGrid()
        {
            var list = _provider.GetAll();
            // A null result from the provider shows as an empty grid.
            _grid.ModifyList(list ?? new List<EntityTypes>());
        }

        private void GetNew()
        {
            _isNew = true;
            _currentEntityType = new EntityTypes();
            // The new record takes its Id from the provider up front, so the Id field is filled
            // before the user types anything.
            _currentEntityType.Id = _provider.GetNextFreeEntityTypeId();
            _sensitiveDataMultiSelection.BitWise = 0;
            RaiseProperies();
            Focus = _entryDescription;
        }

        private void RaiseProperies()
        {
            if (_currentEntityType != null)
            {
                _entryId.Text = _currentEntityType.Id.ToString();
                _entryDescription.Text = _currentEntityType.Description ?? string.Empty;
                // SensitiveLevel is a flag set, which the selector shows as an integer bit mask.
                _sensitiveDataMultiSelection.BitWise = (int)_currentEntityType.SensitiveLevel;
            }
        }

        private void _grid_RowActivated(object o, RowActivatedArgs args)
        {
            // The selected row object itself becomes the edited record, so Save updates that same
            // instance.
            _currentEntityType = _grid.GetSelectedDocument();
            _isNew = false;
            RaiseProperies();
        }

        public override void FormButtonNew_Clicked(XDctrButtonWT button)
        {
            GetNew();
        }

        public override void FormButtonSave_Clicked(XDctrButtonWT button)
        {
            if (_currentEntityType != null)
            {
                // The record keeps its existing Id; only a cleared Id field gets a fresh one from
                // the provider before saving.
                if (string.IsNullOrEmpty(_entryId.Text))
                {
                    _currentEntityType.Id = _provider.GetNextFreeEntityTypeId();
                }
                _currentEntityType.Description = _entryDescription.Text;
                _currentEntityType.SensitiveLevel = (Bitwise)_sensitiveDataMultiSelection.BitWise;
                var message = CanSave();
                if (string.IsNullOrEmpty(message))
                {
                    if (_provider.Save(_currentEntityType, _isNew))
                    {
                        // Cached entities that hold this type under its Id get the new
                        // SensitiveLevel copied in, so they match the saved record without
                        // reloading.
                        foreach (Entity entityItem in GlobalVars.GlobalListEntity)
                        {
                            if (entityItem.Types.ContainsKey(_currentEntityType.Id))
                            {
                                entityItem.Types[_currentEntityType.Id].SensitiveLevel = _currentEntityType.SensitiveLevel;
                            }
                        }
                        // After a save the form resets to a new record and the grid reloads to
                        // show the change.
                        GetNew();
                        LoadGrid();
                    }
                    else
                    {
                        MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(34062));
                    }
                }
                else
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), message);
                }
            }
        }

        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            // Closes through the same handler as the window's close button, which destroys the
            // form.
            EntityTypesUI_DeleteEvent(this, null);
        }

        public override void FormButtonDelete_Clicked(XDctrButtonWT button)
        {
            try
            {
                var message = CanDelete();
                // Deletion needs a loaded record and an empty message from CanDelete; otherwise
                // the message is shown.
                if (_currentEntityType != null && string.IsNullOrEmpty(message))
                {
                    if (_provider.Delete(_currentEntityType))
                    {
                        GetNew();
                        LoadGrid();
                    }
                    else
                    {
                        MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(32323));
                    }
                }
                else
                {
                    MessageDG.ShowExclamation(this, Language.Translate(63), message);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the provider or the checks are logged and shown in a dialog
                // rather than propagated.
                Log.Write(ex);
                MessageDG.ShowError(this, Language.Translate(65), ex.Message);
            }
        }
        private void EntityTypesUI_DeleteEvent(object o, DeleteEventArgs args)
        {
            Destroy();
        }

        /// <summary>
        /// Returns an empty string when saving may go ahead, or else the translated reason; the
        /// description must not be empty.
        /// </summary>
        private string CanSave()
        {
            if (_currentEntityType == null)
            {
                return Language.Translate(34062);
            }
            if (string.IsNullOrEmpty(_entryDescription.Text))
            {
                return Language.Translate(37255);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string when deletion is allowed. An unsaved new record, the two
        /// reserved ids None and Unkown, and offline mode each block it, checked in that order.
        /// </summary>
        private string CanDelete()
        {
            if (_isNew)
            {
                return Language.Translate(32428);
            }
            if (_currentEntityType != null)
            {
                if (_currentEntityType.Id == (int)EntityTypesSpecial.None ||
                    _currentEntityType.Id == (int)EntityTypesSpecial.Unkown)
                {
                    return Language.Translate(32305);
                }
            }
            if (GlobalVars.IsOffline)
            {
                return Language.Translate(38543);
            }

            return string.Empty;
        }
    }
}
