/*
 * A DevExpress window for creating, editing, saving and deleting named mappings that pair external
 * field names with internal document type ids and series ids. The constructor takes type, series
 * and stored mapping lists, or falls back to global config lists and ConfigHelper, then loads the
 * given mapping into a working copy. Selecting a mapping runs LoadModel, which builds that copy
 * through CloneAndVerify, so edits do not touch the list item until Save. Save validates with
 * CanSaveModel, replaces or adds a deep clone in Models, persists it by Guid and reselects it.
 * Delete removes the mapping from config and list, then resets the form to a blank model.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Printing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.CustomControls
{
    public partial class DocFieldsMappingView : DXWindow, INotifyPropertyChanged
    {
        #region Data
        /// <summary>
        /// Internal type ids that a types row may refer to; CloneAndVerify drops internal fields
        /// not found here.
        /// </summary>
        List<string> _types;
        /// <summary>
        /// Key is a series id as a string, value its description; CloneAndVerify checks series
        /// internal fields against the keys.
        /// </summary>
        List<KeyValuePair<string, string>> _series;
        /// <summary>
        /// Stored mappings shown in the list; SaveModel and DeleteModel keep it in step with
        /// ConfigHelper.
        /// </summary>
        ObservableCollection<FieldsMapping> _models;
        /// <summary>
        /// The list item chosen by the user, or null while a new unsaved model is being edited.
        /// </summary>
        FieldsMapping _selectedModel;
        /// <summary>
        /// Working copy bound to the form; LoadModel and SaveModel always keep it a separate object
        /// from the items in _models.
        /// </summary>
        FieldsMapping _editingModel;
        #endregion

        #region Constructor
        public DocFieldsMappingView(List<string> types, List<KeyValuePair<string, string>> series, List<FieldsMapping> models, FieldsMapping model)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/query-export.png",
                IconPathType = UriKind.Absolute
            });

            // Null arguments fall back to the global config lists: types take each KeyId, and
            // series take Id as a string key with Description as the value.
            if (types != null)
                _types = types;
            else
                _types = new List<string>(GlobalVars.GlobalListXConfigDocumentsTypes.Select(x => x.KeyId));

            if (series != null)
                _series = series;
            else
                _series = new List<KeyValuePair<string, string>>(GlobalVars.GlobalListXConfigDocumentsSeries.Select(x => new KeyValuePair<string, string>(x.Id.ToString(), x.Description)));

            // Copies into a new collection, so adding or removing here does not change the
            // caller's list, though the items themselves are shared.
            if (models != null)
                _models = new ObservableCollection<FieldsMapping>(models);
            else
                _models = new ObservableCollection<FieldsMapping>(ConfigHelper.GetAll<FieldsMapping>(null));

            _selectedModel = null;
            // The working copy is loaded while _selectedModel stays null, so ModelName shows the
            // translated fallback even when a model is passed in.
            LoadModel(model);

            this.InitializeComponent();
            // Sorting the list view by Description leaves the order of _models itself unchanged.
            ModelsList.Items.SortDescriptions.Clear();
            ModelsList.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Description", System.ComponentModel.ListSortDirection.Ascending));
            ModelsList.Items.Refresh();
        }
        #endregion

        #region Actions
        public List<string> Types
        {
            get
            {
                return _types;
            }
            set
            {
                _types = value;
                RaisePropertyChanged(nameof(Types));
            }
        }
        public List<KeyValuePair<string, string>> Series
        {
            get
            {
                return _series;
            }
            set
            {
                _series = value;
                RaisePropertyChanged(nameof(Series));
            }
        }
        public ObservableCollection<FieldsMapping> Models
        {
            get
            {
                return _models;
            }
            set
            {
                _models = value;
                RaisePropertyChanged(nameof(Models));
            }
        }
        /// <summary>
        /// Setting this loads a fresh working copy of the chosen model and also notifies ModelName,
        /// which is derived from _selectedModel.
        /// </summary>
        public FieldsMapping SelectedModel
        {
            get
            {
                return _selectedModel;
            }
            set
            {
                _selectedModel = value;
                LoadModel(value);
                RaisePropertyChanged(nameof(SelectedModel));
                RaisePropertyChanged(nameof(ModelName));
            }
        }
        public FieldsMapping EditingModel
        {
            get
            {
                return _editingModel;
            }
            set
            {
                _editingModel = value;
                RaisePropertyChanged(nameof(EditingModel));
            }
        }
        /// <summary>
        /// The selected model's description, or a translated fallback text when nothing is
        /// selected.
        /// </summary>
        public string ModelName
        {
            get
            {
                if (_selectedModel != null)
                    return _selectedModel.Description;
                else
                    return Language.Translate(43532);
            }
        }
        /// <summary>
        /// Visible only with more than one types row, so the last row cannot be removed; RemoveType
        /// checks the same count. Callers raise the change notification after altering the rows.
        /// </summary>
        public Visibility RemoveTypeButtonVisibility
        {
            get
            {
                if (_editingModel != null && _editingModel.TypesMapping != null && _editingModel.TypesMapping.Count > 1)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }
        /// <summary>
        /// Same rule as for types: hidden unless more than one series row exists.
        /// </summary>
        public Visibility RemoveSerieButtonVisibility
        {
            get
            {
                if (_editingModel != null && _editingModel.SeriesMapping != null && _editingModel.SeriesMapping.Count > 1)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds a new mapping with the same Guid and Description but fresh rows. A row keeps its
        /// external field if non-empty, and its internal field only when it is a known type. A row
        /// with neither is dropped. Example: rows {A, X} and {"", Z} with _types ["X"] give one row
        /// {A, X}.
        /// </summary>
        private FieldsMapping CloneAndVerify(FieldsMapping model)
        {
            FieldsMapping result = new FieldsMapping
            {
                Guid = model.Guid,
                Description = model.Description,
                TypesMapping = new ObservableCollection<FieldMap>(),
                SeriesMapping = new ObservableCollection<FieldMap>()
            };

            if (model.TypesMapping != null)
            {
                foreach (FieldMap tm in model.TypesMapping)
                {
                    FieldMap temp = new FieldMap();
                    bool add = false;
                    if (!string.IsNullOrEmpty(tm.ExternalField))
                    {
                        temp.ExternalField = tm.ExternalField;
                        add = true;
                    }
                    if (!string.IsNullOrEmpty(tm.InternalField) && _types.Contains(tm.InternalField))
                    {
                        temp.InternalField = tm.InternalField;
                        add = true;
                    }

                    if (add)
                        result.TypesMapping.Add(temp);
                }
            }
            else
                result.TypesMapping = new ObservableCollection<FieldMap>();

            // Each list keeps at least one row, so the form always has an editable row.
            if (result.TypesMapping.Count < 1)
                result.TypesMapping.Add(new FieldMap());

            if (model.SeriesMapping != null)
            {
                foreach (FieldMap sm in model.SeriesMapping)
                {
                    FieldMap temp = new FieldMap();
                    bool add = false;
                    if (!string.IsNullOrEmpty(sm.ExternalField))
                    {
                        temp.ExternalField = sm.ExternalField;
                        add = true;
                    }
                    if (!string.IsNullOrEmpty(sm.InternalField))
                    {
                        // FirstOrDefault on a struct list returns a default pair when nothing
                        // matches, so the comparison with a new KeyValuePair detects an unknown
                        // series id.
                        var verifyserie = _series.FirstOrDefault(x => x.Key == sm.InternalField);
                        if (!verifyserie.Equals(new KeyValuePair<string, string>()))
                        {
                            temp.InternalField = sm.InternalField;
                            add = true;
                        }
                    }

                    if (add)
                        result.SeriesMapping.Add(temp);
                }
            }
            else
                result.SeriesMapping = new ObservableCollection<FieldMap>();

            if (result.SeriesMapping.Count < 1)
                result.SeriesMapping.Add(new FieldMap());

            return result;
        }
        /// <summary>
        /// True only when there is a description, each list has at least one row, and every row has
        /// both fields non-empty. Example: one types row with only InternalField set gives false,
        /// and SaveModel shows a warning.
        /// </summary>
        private bool CanSaveModel()
        {
            if (_editingModel != null && !string.IsNullOrEmpty(_editingModel.Description) &&
                _editingModel.TypesMapping != null && _editingModel.TypesMapping.Count > 0 &&
                _editingModel.SeriesMapping != null && _editingModel.SeriesMapping.Count > 0)
            {
                foreach (FieldMap tm in _editingModel.TypesMapping)
                {
                    if (string.IsNullOrEmpty(tm.InternalField) || string.IsNullOrEmpty(tm.ExternalField))
                        return false;
                }
                foreach (FieldMap sm in _editingModel.SeriesMapping)
                {
                    if (string.IsNullOrEmpty(sm.InternalField) || string.IsNullOrEmpty(sm.ExternalField))
                        return false;
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Null gives a blank model with one empty row per list. If a non-empty Guid matches a
        /// stored model, the stored version is cloned instead of the passed one; otherwise the
        /// passed model is cloned.
        /// </summary>
        private void LoadModel(FieldsMapping model)
        {
            if (model != null)
            {
                if (!model.Guid.Equals(Guid.Empty) && _models != null && _models.Count > 0)
                {
                    var stored = _models.FirstOrDefault(x => x.Guid == model.Guid);
                    if (stored != null)
                        EditingModel = CloneAndVerify(stored);
                    else
                        EditingModel = CloneAndVerify(model);
                }
                else
                    EditingModel = CloneAndVerify(model);
            }
            else
            {
                EditingModel = new FieldsMapping
                {
                    TypesMapping = new ObservableCollection<FieldMap>()
                    {
                        new FieldMap()
                    },
                    SeriesMapping = new ObservableCollection<FieldMap>()
                    {
                        new FieldMap()
                    }
                };
            }
        }
        /// <summary>
        /// Setting SelectedModel to null already loads a blank copy through LoadModel; the
        /// assignment that follows replaces it with another blank one.
        /// </summary>
        private void NewModel(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            SelectedModel = null;
            EditingModel = new FieldsMapping
            {
                TypesMapping = new ObservableCollection<FieldMap>()
                {
                    new FieldMap()
                },
                SeriesMapping = new ObservableCollection<FieldMap>()
                {
                    new FieldMap()
                }
            };
            // The visibility properties are computed, so they must be raised by hand after the
            // rows change.
            RaisePropertyChanged(nameof(RemoveTypeButtonVisibility));
            RaisePropertyChanged(nameof(RemoveSerieButtonVisibility));
        }
        private void SaveModel(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (CanSaveModel())
            {
                // Cloning keeps the stored list item separate from the working copy that the form
                // goes on editing.
                var model = _editingModel.Clone();
                // A new model gets a fresh Guid; an existing one replaces its old list entry,
                // matched by Guid.
                if (model.Guid.Equals(Guid.Empty))
                    model.Guid = Guid.NewGuid();
                else
                    _models.Remove(_models.FirstOrDefault(x => x.Guid == model.Guid));

                _models.Add(model);
                // Persisted under the Guid's string form, the same key DeleteModel uses.
                ConfigHelper.Save(model.Guid.ToString(), model);

                // Reselecting reloads the working copy through CloneAndVerify, so internal fields
                // not among the known types or series are cleared from the form.
                SelectedModel = model;
            }
            else
                MessageBox.Show(Language.Translate(43538), Language.Translate(8509), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        /// <summary>
        /// Only a model that has a Guid can be deleted. Its list entry is removed only when
        /// ConfigHelper.Delete reports success, and then the form is reset.
        /// </summary>
        private void DeleteModel(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (!_editingModel.Guid.Equals(Guid.Empty))
            {
                if (ConfigHelper.Delete<FieldsMapping>(_editingModel.Guid.ToString()))
                {
                    _models.Remove(_models.FirstOrDefault(x => x.Guid == _editingModel.Guid));
                    NewModel(null, null);
                }
            }
        }
        /// <summary>
        /// The close button's Tag carries its row; FirstOrDefault with == matches that exact row
        /// object by reference. Removal is refused when only one row is left.
        /// </summary>
        private void RemoveType(object sender, RoutedEventArgs e)
        {
            if (_editingModel.TypesMapping.Count > 1 && sender is DevExpress.Xpf.Editors.ButtonClose)
            {
                var button = (DevExpress.Xpf.Editors.ButtonClose)sender;
                if (button.Tag is FieldMap)
                    _editingModel.TypesMapping.Remove(_editingModel.TypesMapping.FirstOrDefault(x => x == button.Tag));
            }
            RaisePropertyChanged(nameof(RemoveTypeButtonVisibility));
        }
        /// <summary>
        /// Appends an empty row; the notification updates the remove button, since the count may
        /// now exceed one.
        /// </summary>
        private void AddType(object sender, RoutedEventArgs e)
        {
            _editingModel.TypesMapping.Add(new FieldMap());
            RaisePropertyChanged(nameof(RemoveTypeButtonVisibility));
        }
        /// <summary>
        /// Same as RemoveType, but for series rows.
        /// </summary>
        private void RemoveSerie(object sender, RoutedEventArgs e)
        {
            if (_editingModel.SeriesMapping.Count > 1 && sender is DevExpress.Xpf.Editors.ButtonClose)
            {
                var button = (DevExpress.Xpf.Editors.ButtonClose)sender;
                if (button.Tag is FieldMap)
                    _editingModel.SeriesMapping.Remove(_editingModel.SeriesMapping.FirstOrDefault(x => x == button.Tag));
            }
            RaisePropertyChanged(nameof(RemoveSerieButtonVisibility));
        }
        private void AddSerie(object sender, RoutedEventArgs e)
        {
            _editingModel.SeriesMapping.Add(new FieldMap());
            RaisePropertyChanged(nameof(RemoveSerieButtonVisibility));
        }
        private void Close(object sender, RoutedEventArgs e)
        {
            // The parameterless call resolves to Window.Close, not to this two-argument handler.
            this.Close();
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies bindings that the named property changed; with no subscribers it does nothing.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One named mapping, stored and deleted by its Guid, with a list of type rows and a list of
    /// series rows.
    /// </summary>
    public class FieldsMapping
    {
        public Guid Guid { get; set; }
        public string Description { get; set; }
        public ObservableCollection<FieldMap> TypesMapping { get; set; }
        public ObservableCollection<FieldMap> SeriesMapping { get; set; }

        /// <summary>
        /// A deep copy: MemberwiseClone copies Guid and Description, then both lists are rebuilt
        /// from cloned rows so edits do not reach the original. Both lists must be non-null, as
        /// they are enumerated.
        /// </summary>
        public FieldsMapping Clone()
        {
            var result = MemberwiseClone() as FieldsMapping;
            result.TypesMapping = new ObservableCollection<FieldMap>();
            foreach (FieldMap tm in this.TypesMapping)
            {
                result.TypesMapping.Add(tm.Clone());
            }
            result.SeriesMapping = new ObservableCollection<FieldMap>();
            foreach (FieldMap sm in this.SeriesMapping)
            {
                result.SeriesMapping.Add(sm.Clone());
            }
            return result;
        }
    }
    /// <summary>
    /// Pairs an external field name with an internal type or series id; Clone copies both strings.
    /// </summary>
    public class FieldMap
    {
        public string ExternalField { get; set; }
        public string InternalField { get; set; }
        public FieldMap Clone()
        {
            return MemberwiseClone() as FieldMap;
        }
    }
}
