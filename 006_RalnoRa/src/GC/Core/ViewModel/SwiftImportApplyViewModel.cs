/*
 * Runs a table import on BackgroundWorker threads: each row of the DataTable held by the
 * ISwiftImport source is parsed into an entity, validated, and saved through its Presenter. Apply
 * used alone parses, validates and saves row by row. Preview instead parses and validates every
 * row first and caches the valid entities with their new flags. Once Preview has completed,
 * PreLoaded is set and Apply only saves that cache. Counters, the error list and the messages are
 * fields that each run resets and that the completion handlers publish as bound properties and
 * events. The static helpers match sheet headers to fields, copy cell values onto properties by
 * reflection, build grid columns and resolve item attribute values.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using System.Collections.ObjectModel;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Utils;
using System.Linq.Expressions;
using System.ComponentModel.Composition;
using System.Reflection;
using RalnoRa.Data;

namespace RalnoRa.GC.Core.ViewModel
{
    public class SwiftImportApplyViewModel : BindableBase
    {
        /// <summary>
        /// Set only by preview_RunWorkerCompleted. From then on, Apply uses the progress maximum
        /// from the preview and saves the cached entities instead of reparsing rows.
        /// </summary>
        private bool _preLoaded;
        /// <summary>
        /// Count of entities saved in the latest apply run. The completion summary reads it.
        /// </summary>
        private int _appliedCount;
        /// <summary>
        /// Rows that passed validation in the latest preview. This always equals _entityData.Count,
        /// because both grow together in preview_DoWork.
        /// </summary>
        private int _validCount;
        /// <summary>
        /// Rows that failed in the latest preview, counted once per row however many error lines
        /// the row produced.
        /// </summary>
        private int _failedCount;
        private String _preProcessMessage = String.Empty;
        private String _failedRowsMessage = String.Empty;
        /// <summary>
        /// Replaced by a new list at the start of every preview or apply run. Each entry names its
        /// row number, starting at 1.
        /// </summary>
        private List<String> _errors;
        /// <summary>
        /// Valid entities from the latest preview. _entityDataNewFlag runs parallel to it, so index
        /// i of both lists describes the same entity.
        /// </summary>
        private List<object> _entityData;
        private List<bool> _entityDataNewFlag;
        private ISwiftImport _iSwiftImport;
        private String _appliedRowsMessage;
        private ObservableCollection<Column> _columns;
        private DelegateCommand<CommandParameter> _showErrors;
        /// <summary>
        /// Kept so the apply completion handler can reach the progress arguments even when the
        /// worker failed and e.Result cannot be read.
        /// </summary>
        private SwiftImportAppyProgressEventArgs _applyProgressEvent;

        /// <summary>
        /// ImportCompleted is raised after every apply run, including failed ones. The progress
        /// events are raised from the worker thread and forwarded from ProgressChanged.
        /// </summary>
        public event EventHandler<EventArgs> ImportCompleted;
        public event EventHandler<EventArgs> PreviewCompleted;
        public event EventHandler<ItemCostEventArgs> SetProgressMaximum;
        public event EventHandler<ProgressChangedEventArgs> ReportProgressRequest;
        public event EventHandler<SwiftImportAppyProgressEventArgs> ShowApplyProgressDialog;

        public SwiftImportApplyViewModel(ISwiftImport iSwiftImport)
        {
            _iSwiftImport = iSwiftImport;
            // Config is created here and handed to ConfigProvider.Get before any other member
            // reads it, so the Config property is never null after construction.
            _iSwiftImport.Config = new SwiftImportConfig(_iSwiftImport.ModelType);
            var configProvider = new ConfigProvider();
            configProvider.Get(_iSwiftImport.Config);
            _showErrors = new DelegateCommand<CommandParameter>("ShowErrors", ShowErrors);
        }
        
        public int RowCount
        {
            get
            {
                // Both levels may be null. With no source or no table, the count is 0 instead of
                // throwing.
                var dataTable = _iSwiftImport.Source?.Source;
                return dataTable?.Rows.Count ?? 0;
            }
        }
        
        public bool PreLoaded
        {
            get
            {
                return _preLoaded;
            }
        }

        public bool AllowApply
        {
            get
            {
                // This property is only announced as changed from PreProcess, so bindings see a
                // new source only after PreProcess runs.
                return RowCount >= 1;
            }
        }

        
        public List<object> EntityData
        {
            get
            {
                return _entityData;
            }
        }

        public string PreProcessMessage
        {
            get
            {
                return _preProcessMessage;
            }
        }
        
        public string FailedRowsMessage
        {
            get
            {
                return _failedRowsMessage;
            }
        }

        public SwiftImportConfig Config
        {
            get
            {
                return _iSwiftImport.Config;
            }
        }

        public String AppliedRowsMessage
        {
            get
            {
                return _appliedRowsMessage;
            }
        }

        public ISwiftImport ISwiftImport
        {
            get
            {
                return _iSwiftImport;
            }
        }

        public List<string> PreErrorList
        {
            get
            {
                return _errors;
            }
        }
    
        public ObservableCollection<Column> Columns
        {
            get
            {
                return _columns;
            }
        }
     
        public void Apply()
        {
            // After a preview, the maximum is the number of cached valid entities, not the number
            // of sheet rows. For example, 10 rows with 3 failures give a maximum of 7.
            var progressEvent = new SwiftImportAppyProgressEventArgs
            {
                Message = Language.Translate(MessageCore.IMPORTING),
                Maximum = _preLoaded ? _validCount : RowCount
            };
            _applyProgressEvent = progressEvent;
            // The dialog handler receives the same instance that travels through the worker as its
            // argument and result. The completion handler later cancels that instance's token.
            if (ShowApplyProgressDialog != null)
            {
                ShowApplyProgressDialog(this, progressEvent);
            }
            var bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            // The choice of worker depends on whether a preview has completed. Without one, rows
            // are parsed and validated again during the save.
            if (_preLoaded)
            {
                bw.DoWork += new DoWorkEventHandler(preLoaded_DoWork);
            }
            else
            {
                bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            }
            bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            // The argument is copied to e.Result by the DoWork handlers, so bw_RunWorkerCompleted
            // gets the same object back.
            bw.RunWorkerAsync(progressEvent);
        }
        
        public void Preview()
        {
            // Columns are read synchronously before the worker starts. The two cache lists are
            // replaced here, which discards any earlier preview's entities.
            LoadColumns();
            _entityData = new List<object>();
            _entityDataNewFlag = new List<bool>();
            // No progress is reported for a preview. Only completion is signalled, through
            // preview_RunWorkerCompleted.
            var bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(preview_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(preview_RunWorkerCompleted);
            bw.RunWorkerAsync();
        }
        
        public void PreProcess()
        {
            // Chooses the message by row count: 0 gives the empty-file text, 1 gives the
            // single-row text, and any other count gives the plural text. The non-empty cases each
            // add two further translated lines.
            switch (RowCount)
            {
                case 0:
                    {
                        _preProcessMessage = Language.Translate(MessageCore.EMPTY_IMPORT_FILE) + "\n";
                        break;
                    }
                case 1:
                    {
                        _preProcessMessage = String.Format(Language.Translate(MessageCore.IMPORT_WILL_PROCESS_SINGLE_ROW) + "\n", RowCount);
                        _preProcessMessage += Language.Translate(37848) + "\n";
                        _preProcessMessage += Language.Translate(37849) + "\n";
                        break;
                    }
                default:
                    {
                        _preProcessMessage = String.Format(Language.Translate(MessageCore.IMPORT_WILL_PROCESS_MULTIPLE_ROWS) + "\n", RowCount);
                        _preProcessMessage += Language.Translate(37851) + "\n";
                        _preProcessMessage += Language.Translate(37852) + "\n";
                        break;
                    }
            }
            // AllowApply depends on RowCount, so it is announced here together with the message,
            // after a source has been set.
            RaisePropertyChanged("AllowApply");
            RaisePropertyChanged("PreProcessMessage");
        }
      
        private void LoadColumns()
        {
            _columns = _iSwiftImport.GetColumns();
        }

        /// <summary>
        /// checks whether there are rows to import
        /// </summary>
        private bool CanApply(out String error)
        {
            error = String.Empty;

            // A source that is null or has no rows gives a count of 0, which fails this check.
            if (this.RowCount <= 0)
            {
                error = Language.Translate(MessageCore.NO_ITEMS_TO_IMPORT);
            }
            return String.IsNullOrEmpty(error);
        }
        
        public void ShowErrors(CommandParameter param)
        {
            string title = string.Empty;
            // Shows whatever the latest preview or apply run left in _errors, under an empty
            // title.
            MessageDispatcher.ShowMessageList(title, string.Empty, _errors);
        }


        public void SetSource(SwiftImportDataSource source)
        {
            // Setting a new source does not reset PreLoaded or the cached entities from an earlier
            // preview.
            _iSwiftImport.Source = source;
        }
        
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            _appliedCount = 0;
            _errors = new List<string>();
            // Echoing the argument makes the progress arguments available as e.Result in the
            // completion handler when the work succeeds.
            e.Result = e.Argument;
            if (SetProgressMaximum != null)
            {
                // Raised on the worker thread with the table's row count, matching the i + 1
                // values reported below.
                SetProgressMaximum(this, new ItemCostEventArgs(RowCount));
            }
            var table = _iSwiftImport.Source.Source;
            for (var i = 0; i < table.Rows.Count; i++)
            {
                try
                {
                    var row = table.Rows[i];
                    var isNew = false;
                    var entity = _iSwiftImport.Parse(row, out isNew);
                    var fr = _iSwiftImport.Validate(entity);
                    
                    // Extra-field validation runs only when the base validation passed and the
                    // entity is an ExtendableObject. Its result is merged in, so Success is
                    // checked again afterwards.
                    if (fr.Success && entity is ExtendableObject extendableEntity)
                    {
                        fr.Merge(ExtraFieldsViewModel.Validate(extendableEntity));
                    }
                    
                    if (fr.Success)
                    {
                        // With no Presenter, nothing is saved, but the valid row is still counted
                        // as applied.
                        if (_iSwiftImport.Presenter != null)
                        {
                            var saved = _iSwiftImport.Presenter.Save(entity, isNew);
                            if (saved)
                            {
                                _appliedCount++;
                            }
                            else
                            {
                                // The row number is 1-based. For example, a failed save of the
                                // table's first row is reported as row 1.
                                _errors.Add(String.Format(Language.Translate(MessageCore.ROW_COULD_NOT_BE_INSERTED), i + 1));
                            }
                        }
                        else
                        {
                            _appliedCount++;
                        }
                    }
                    else
                    {
                        foreach (var error in fr.ErrorList)
                        {
                            _errors.Add(string.Format(Language.Translate(MessageCore.ROW_HAS_ERROR), i + 1, error));
                        }
                    }
                }
                catch (Exception exc)
                {
                    // A parse, validation or save exception is recorded against its row, and the
                    // loop carries on with the next row.
                    _errors.Add(string.Format(Language.Translate(MessageCore.ROW_HAS_ERROR), i + 1, exc.Message));
                }
                (sender as BackgroundWorker).ReportProgress(i + 1);
            }
        }

        private void preview_DoWork(object sender, DoWorkEventArgs e)
        {
            _validCount = 0;
            _failedCount = 0;
            _errors = new List<string>();
            // Runs on the worker thread and fills the lists created in Preview. They are published
            // only when preview_RunWorkerCompleted raises the property changes.
            var table = _iSwiftImport.Source.Source;
            for (var i = 0; i < table.Rows.Count; i++)
            {
                try
                {
                    var row = table.Rows[i];
                    var isNew = false;
                    var entity = _iSwiftImport.Parse(row, out isNew);
                    var fr = _iSwiftImport.Validate(entity);
                    
                    if (fr.Success && entity is ExtendableObject extEntity)
                    {
                        fr.Merge(ExtraFieldsViewModel.Validate(extEntity));
                    }
                    
                    if (fr.Success)
                    {
                        // Entity and flag are added together so that preLoaded_DoWork can pair
                        // them by index.
                        _entityData.Add(entity);
                        _entityDataNewFlag.Add(isNew);
                        _validCount++;
                    }
                    else
                    {
                        // One failure per row, but one error line per validation message. A row
                        // with two errors adds 1 here and 2 lines below.
                        _failedCount++;
                        foreach (var error in fr.ErrorList)
                        {
                            _errors.Add(String.Format(Language.Translate(MessageCore.ROW_HAS_ERROR), i + 1, error));
                        }
                    }
                }
                catch (Exception exc)
                {
                    _failedCount++;
                    _errors.Add(String.Format(Language.Translate(MessageCore.ROW_HAS_ERROR), i + 1, exc.Message));
                }
            }
        }

        private void preLoaded_DoWork(object sender, DoWorkEventArgs e)
        {
            _appliedCount = 0;
            _errors = new List<string>();
            // Same echo of the argument as in bw_DoWork, so the completion handler finds the
            // progress arguments.
            e.Result = e.Argument;
            if (SetProgressMaximum != null)
            {
                SetProgressMaximum(this, new ItemCostEventArgs(_entityData.Count));
            }
            for (var i = 0; i < _entityData.Count; i++)
            {
                try
                {
                    // Unlike bw_DoWork, an entity is not counted as applied when there is no
                    // Presenter.
                    if (_iSwiftImport.Presenter != null)
                    {
                        // The flag stored during the preview tells Save whether this entity is
                        // new.
                        var saved = _iSwiftImport.Presenter.Save(_entityData[i], _entityDataNewFlag[i]);
                        if (saved)
                        {
                            _appliedCount++;
                        }
                        else
                        {
                            // Here i + 1 is the position in the cached list, not the sheet row.
                            // Rows that failed the preview are skipped, so if sheet row 2 failed,
                            // sheet row 3 is reported as 2.
                            _errors.Add(String.Format(Language.Translate(MessageCore.ROW_COULD_NOT_BE_INSERTED_WITHOUT_MESSAGE), i + 1));
                        }
                    }
                }
                catch (Exception exc)
                {
                    _errors.Add(String.Format(Language.Translate(MessageCore.ROW_HAS_ERROR), i + 1, exc.Message));
                }
                (sender as BackgroundWorker).ReportProgress(i + 1);
            }
        }

        /// <summary>
        /// BackgroundWorker raises ProgressChanged on the context Apply was called from, and this
        /// handler passes the event on unchanged.
        /// </summary>
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (ReportProgressRequest != null)
            {
                ReportProgressRequest(this, e);
            }
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageDispatcher.Show(e.Error.Message);
            }

            // Reading e.Result throws when the worker failed, so the stored field is used instead.
            // On success, both refer to the same object.
            var progressArgs = e.Error != null ? _applyProgressEvent : e.Result as SwiftImportAppyProgressEventArgs;
            // Cancelling the token tells whoever holds these arguments, such as the progress
            // dialog handler, that the run has ended.
            progressArgs.CancellationToken.Cancel();

            if (_iSwiftImport.ShowMessages)
            {
                string msg = string.Empty;
                // A count of 0 also uses the single-row text.
                if (_appliedCount <= 1)
                {
                    msg = String.Format(Language.Translate(MessageCore.IMPORT_SUCCESS_MESSAGE_SINGLE_ROW) + "\n", _appliedCount);
                }
                else
                {
                    msg = String.Format(Language.Translate(MessageCore.IMPORT_SUCCESS_MESSAGE_MULTIPLE_ROWS) + "\n", _appliedCount);
                }

                // This counts error lines, not rows. One row with two validation errors adds 2.
                var errors = _errors.Count;
                if (_errors.Count >= 1)
                {
                    if (errors > 1)
                    {
                        msg += String.Format(Language.Translate(MessageCore.IMPORT_SUCCESS_WITH_ERRORS_MESSAGE_MULTIPLE_ROWS) + "\n", errors);
                    }
                    else
                    {
                        msg += String.Format(Language.Translate(MessageCore.IMPORT_SUCCESS_WITH_ERRORS_MESSAGE_SINGLE_ROW) + "\n", errors);
                    }
                    MessageDispatcher.ShowMessageList(msg, Language.Translate(MessageCore.LIST_OF_ERRORS), _errors);
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Ok, String.Empty, msg);
                }
            }

            // Raised whether or not the worker threw and whether or not messages were shown.
            if (ImportCompleted != null)
            {
                ImportCompleted(this, EventArgs.Empty);
            }
        }

        private void preview_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageDispatcher.Show(e.Error.Message);
            }

            // The singular text covers 0 and 1 valid rows. The failure text is set only when at
            // least one row failed.
            var validCount = _validCount;
            
            if (validCount <= 1)
            {
                _appliedRowsMessage = String.Format(Language.Translate(MessageCore.SUCCESS_ROWS_SINGLE), validCount);
            }
            else
            {
                _appliedRowsMessage = String.Format(Language.Translate(MessageCore.SUCCESS_ROWS), validCount);
            }

            if (_failedCount > 1)
            {
                _failedRowsMessage = String.Format(Language.Translate(MessageCore.FAILED_ROWS), _failedCount);
            }
            else if (_failedCount == 1 )
            {
                _failedRowsMessage = String.Format(Language.Translate(MessageCore.FAILED_ROWS_SINGLE), _failedCount);           
            }

            // PreLoaded is set even when the preview worker threw. The next Apply then saves
            // whatever entities were cached before the failure.
            _preLoaded = true;
            RaisePropertyChanged("AppliedRowsMessage");
            RaisePropertyChanged("FailedRowsMessage");
            RaisePropertyChanged("Columns");
            RaisePropertyChanged("PreLoaded");
            RaisePropertyChanged("EntityData");
            RaisePropertyChanged("PreErrorList");

            if (PreviewCompleted != null)
            {
                PreviewCompleted(this, EventArgs.Empty);
            }
        }

        public static void SetValues(Type valueType, DataRow tableRow, List<ImportDataField> configFields, object entity)
        {
            // Properties are read from valueType, not from the runtime type of entity. Every
            // column of the row's table is visited, and colName keeps the current column for the
            // error text.
            var properties = TypeDescriptor.GetProperties(valueType);
            string colName = String.Empty;
            try
            {
                foreach (DataColumn column in tableRow.Table.Columns)
                {
                    colName = column.ColumnName;
                    // Header matching ignores case through ToUpper. One sheet column can feed
                    // several configured fields, and each field is applied in turn.
                    var fieldItems = configFields.FindAll(x => x.DataHeader != null && x.DataHeader.ToUpper().Equals(colName.ToUpper()));
                    foreach (var configField in fieldItems)
                    {
                        // A fresh reference for each field, because FindProperty may replace it
                        // with a nested object when the field name is a dotted path.
                        var entityToApply = entity;
                        var property = FindProperty(properties, configField.FieldName, ref entityToApply);

                        if (property != null)
                        {
                            var type = property.PropertyType;
                            // Nullable properties are converted using their underlying type, so an
                            // int? column is handled like int.
                            if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                            {
                                type = property.PropertyType.GetGenericArguments()[0];
                            }

                            var valueToSet = tableRow[colName];
                            // For numeric targets, a null, DBNull or empty cell becomes the string
                            // "0" before the conversions below run.
                            if (type.IsNumeric())
                            {
                                if (valueToSet is DBNull || valueToSet == null || string.IsNullOrEmpty((string)valueToSet))
                                {
                                    valueToSet = "0";
                                }
                            }

                            if (valueToSet is DBNull)
                            {
                               // Value types get their default, for example false for bool or the
                               // empty DateTime. Reference and nullable types get null.
                               if (property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null)
                                {
                                    valueToSet = Activator.CreateInstance(type);
                                }
                                else
                                {
                                    valueToSet = null;
                                }
                            }
                            else if (type == typeof(bool))
                            {
                                // Booleans go through DbUtil.GetBoolean instead of
                                // Convert.ChangeType.
                                valueToSet = DbUtil.GetBoolean(valueToSet);
                            }
                            else if (type.IsEnum)
                            {
                                // Enum.Parse accepts either a member name or a numeric string, and
                                // is case-sensitive in this overload.
                                valueToSet = Enum.Parse(type, valueToSet.ToString());
                            }
                            else if (type == typeof(Decimal))
                            {
                                if (!string.IsNullOrEmpty(valueToSet as string))
                                {
                                    valueToSet = StringUtils.StringToDecimal(valueToSet as string);
                                }
                                else
                                {
                                    // A decimal that is zero with one decimal place, 0.0. It is
                                    // used when the value is not a non-empty string.
                                    valueToSet = new Decimal(0, 0, 0, false, 1);
                                }
                            }
                            else if (type == typeof(DateTime))
                            {
                                DateTime parsedDate = new DateTime();
                                // Parsed with the current culture from the value's text. Text that
                                // cannot be parsed becomes the default DateTime instead of an
                                // error.
                                if (DateTime.TryParse((valueToSet).ToString(), out parsedDate))
                                {
                                   valueToSet = parsedDate; 
                                }
                                else
                                {
                                    valueToSet = new DateTime();
                                }
                            }
                            else if (type == typeof(String))
                            {
                                // Text values are stored trimmed at both ends.
                                valueToSet = valueToSet.ToString()?.Trim();
                            }
                            else
                            {
                                // Convert.ChangeType uses the current culture, so text such as
                                // "1,5" converts differently depending on the machine settings.
                                valueToSet = Convert.ChangeType(valueToSet, type);
                            }
                            property.SetValue(entityToApply, valueToSet);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any conversion or assignment failure stops the whole row. The new exception
                // carries only the column name and the original message, so the inner exception
                // and stack trace are lost.
                throw new Exception(Language.Translate(MessageCore.ERROR_FIELD) + ": " + colName + " " + Language.Translate(MessageCore.ERROR) + ": " + e.Message);
            }
        }

        public static ObservableCollection<Column> GetColumns<T>(List<ImportDataField> configFields)
        {
            ObservableCollection<Column> columns = new ObservableCollection<Column>();
            var properties = TypeDescriptor.GetProperties(typeof(T));

            // Only fields mapped to a sheet header get a column. VisibleIndex takes the running
            // count, so columns follow configuration order without gaps.
            for (int i = 0; i < configFields.Count; i++)
            {
                if (!String.IsNullOrEmpty(configFields[i].DataHeader))
                {
                    object entityToApply = null;
                    // Called with a null entity, FindProperty only walks property types and never
                    // reads values.
                    var property = FindProperty(properties, configFields[i].FieldName, ref entityToApply);
                    if (property != null)
                    {
                        // Plain reflection on the declaring type finds nothing for a dotted field
                        // name. Such fields fall through to the default column below.
                        var dxProperty = property.ComponentType.GetProperty(configFields[i].FieldName);
                        if (dxProperty != null)
                        {
                            var column = dxProperty.GetColumn();

                            // A property whose GetColumn returns null gets no column at all. The
                            // default column is only built when reflection found no property.
                            if (column != null)
                            {
                               column.VisibleIndex = columns.Count;
                               columns.Add(column);
                            }
                        }
                        else
                        {
                            var column = new Column()
                            {
                                FieldName = configFields[i].FieldName,
                                FieldCaption = property.Name,
                                PropertyType = property.PropertyType,
                                Width = 100,
                                VisibleIndex = columns.Count
                            };
                            columns.Add(column);
                        }
                    }
                }
            }
            return columns;
        }

        private static PropertyDescriptor FindProperty(PropertyDescriptorCollection properties, string fieldName, ref object entityToApply)
        {
            PropertyDescriptor result = null;

            // A dotted name such as "Address.City" is resolved one segment at a time, and the
            // lookup ignores case. For example, Address is found first, then City among the
            // properties of Address's type.
            if (fieldName.Contains("."))
            {
                var names = fieldName.Split('.');
                for (int i = 0; i < names.Length; i++)
                {
                    result = properties.Find(names[i], true);
                    if (result == null)
                    {
                        // If a segment is missing, the whole dotted name is tried against the
                        // collection reached so far, and the walk stops.
                        result = properties.Find(fieldName, true);
                        break;
                    }
                    properties = TypeDescriptor.GetProperties(result.PropertyType);
                    // With an entity, every segment except the last moves entityToApply down to
                    // the nested object, so the final property is set on that object.
                    if (i < names.Length - 1 && entityToApply != null)
                    {
                        entityToApply = result.GetValue(entityToApply);
                        
                        if (entityToApply == null)
                        {
                            // A null intermediate object means there is nothing to set on, so null
                            // is returned and SetValues skips the field.
                            result = null;
                            break;
                        }
                    }
                }
            }
            else
            {
                result = properties.Find(fieldName, true);
            }
            return result;
        }

        public static List<ImportDataField> LoadConfig(ISwiftImport source, bool loadConfig)
        {
            List<ImportDataField> fields;
            if (!loadConfig)
            {
                // Without loadConfig, the saved settings are ignored and the source's own fields
                // are returned in code order.
                return new List<ImportDataField>(source.GetFields());
            }
            var configProvider = new ConfigProvider();
            var config = new SwiftImportConfig(source.ModelType);
            configProvider.Get(config);

            if(config.Fields != null && config.Fields.Count > 0)
            {
                // The saved list is edited in place, so config.Fields itself changes.
                fields = config.Fields;
                var temp = new List<ImportDataField>(source.GetFields());
                var allCodeFields = temp.Select(x => x.FieldName).ToList();

                // Saved fields that no longer exist in code are dropped.
                fields.RemoveAll(x => !allCodeFields.Contains(x.FieldName));

                foreach (var field in temp.Where(field => fields.All(x => x.FieldName != field.FieldName)))
                {
                    // Each missing code field goes in at its code index. For example, with code
                    // fields A,B,C and saved fields C,A, B is inserted at index 1, giving C,B,A.
                    // The index never passes the list end, because every earlier code field is
                    // already present by then.
                    fields.Insert(allCodeFields.IndexOf(field.FieldName), field);
                }
            }
            else
            {
                fields = new List<ImportDataField>(source.GetFields());
            }
            return fields;
        }

        public static ObservableCollection<string> LoadHeaders(SwiftImportDataSource dataSource)
        {
            // The translated none entry always comes first, followed by the column names in table
            // order.
            ObservableCollection<string> headers = new ObservableCollection<string> { Language.Translate(MessageCore.NONE) };
            foreach (DataColumn column in dataSource.Source.Columns)
            {
                headers.Add(column.ColumnName);
            }
            return headers;
        }

        public static List<ImportDataField> OrganizeRequiredFields(List<ImportDataField> fields)
        {
            // This query is deferred. Count and ElementAt rerun it on each pass, so each step sees
            // the list as it stands after the previous swaps.
            IEnumerable<ImportDataField> requiredFields = fields.Where(x => x.IsRequired);
            for (int i = 0; i < requiredFields.Count(); i++)
            {
                ImportDataField fieldToReplace = requiredFields.ElementAt(i);
                ImportDataField fieldToSwapWith = fields.FirstOrDefault(x => x.FieldName.Equals(fieldToReplace.FieldName));
                if (fieldToSwapWith != null)
                {
                    // Passes the i-th required field and the entry at position i. For example,
                    // with fields A,R1,B,R2, the first pass hands R1 and A to Swap.
                    fields.Swap(fieldToSwapWith, fields.ElementAt(i));
                }
            }
            return fields;
        }

        public static List<ImportDataField> MapHeadersToFields(ObservableCollection<string> headers, List<ImportDataField> fields)
        {
            // Only the list is copied. The field objects are shared, so setting DataHeader also
            // changes the entries of the list passed in.
            List<ImportDataField> concurrentFields = new List<ImportDataField>(fields);
            for (int i = 0; i < headers.Count; i++)
            {
                string header = headers[i];
                // Matches on field name first and falls back to caption, both ignoring case in the
                // current culture. When several headers match the same field, the last one wins.
                ImportDataField importDataField =
                    concurrentFields.FirstOrDefault(x => x.FieldName.Equals(header, StringComparison.CurrentCultureIgnoreCase)) ??
                    concurrentFields.FirstOrDefault(x => x.Caption.Equals(header, StringComparison.CurrentCultureIgnoreCase));

                if (importDataField != null)
                {
                    importDataField.DataHeader = header;
                }
            }
            return concurrentFields;
        }

        public static ItemDetailImport ProcessCustomValues(DataRow tableRow, SwiftImportConfig config, out bool isNew)
        {
            // isNew is always true on this path.
            isNew = true;
            var itemDI = new ItemDetailImport();

            var localItemFields = config.Fields;
            // Cell values are copied onto a new ItemDetailImport using the configured fields,
            // including any CustomValues the configuration maps.
            SetValues(typeof(ItemDetailImport), tableRow, localItemFields, itemDI);

            if (itemDI.CustomValues != null && itemDI.CustomValues.Count > 0)
            {
                // An item key that is not in the global dictionary gives null. Attribute lookups
                // then find nothing and no attributes are set.
                var itemToCheck = GlobalVars.GlobalDictionaryItems.ContainsKey(itemDI.KeyId)
                    ? GlobalVars.GlobalDictionaryItems[itemDI.KeyId]
                    : null;

                var attributeElements = new List<ItemAttributeElement>();

                ProcessCustomValuesForAttributes(itemDI, itemToCheck, attributeElements);

                // Attributes are replaced only when at least one value resolved. Otherwise,
                // whatever SetValues left there is kept.
                if (attributeElements.Count > 0)
                {
                    itemDI.Attributes = attributeElements;
                }
            }

            return itemDI;
        }

        private static void ProcessCustomValuesForAttributes(ItemDetailImport itemDI, ItemBE item, List<ItemAttributeElement> attributeElements)
        {
            foreach (var act in itemDI.CustomValues)
            {
                string attId = string.Empty;
                string attValue = act.Value?.ToString();

                // Only custom keys carrying either attribute prefix are used, and entries with
                // blank values are ignored.
                if (act.Key.Contains("AttributeId_") || act.Key.Contains("AttributeValueId_"))
                {
                    attId = ExtractAttributeId(act.Key);

                    if (!string.IsNullOrWhiteSpace(attValue))
                    {
                        ProcessAttributeValue(item, attributeElements, attId, attValue);
                    }
                }
            }
        }

        private static string ExtractAttributeId(string key)
        {
            if (key.Contains("AttributeId_"))
            {
                // Replace removes every occurrence of the prefix. For example, "AttributeId_12"
                // gives "12".
                return key.Replace("AttributeId_", String.Empty);
            }
            if (key.Contains("AttributeValueId_"))
            {
                return key.Replace("AttributeValueId_", String.Empty);
            }
            return String.Empty;
        }

        private static void ProcessAttributeValue(ItemBE item, List<ItemAttributeElement> attributeElements, string attId, string attValue)
        {
            // The id is compared as text, and the value text is compared ignoring case with the
            // invariant culture. A value not found among the attribute's values is dropped.
            var iAttribute = item?.AttributeInfo?.Attributes?.FirstOrDefault(x => x.Id.ToString() == attId);
            var value = iAttribute?.Values?.FirstOrDefault(x => string.Equals(x.Value, attValue, StringComparison.InvariantCultureIgnoreCase));

            if (value != null)
            {
                AddOrUpdateAttributeElement(attributeElements, iAttribute, value);
            }
        }

        #region Utils
        private static void AddOrUpdateAttributeElement(List<ItemAttributeElement> attributeElements, ItemAttribute iAttribute, ItemAttributeValue value)
        {
            // Keeps one element per attribute. When both key forms resolve for the same attribute
            // id, the later one in CustomValues overwrites the value id.
            var ae = attributeElements.Find(x => x.ItemAttributeId == iAttribute.Id);
            if (ae == null)
            {
                ae = new ItemAttributeElement
                {
                    ItemAttributeId = iAttribute.Id,
                    ItemAttributeValueId = value.Id
                };
                attributeElements.Add(ae);
            }
            else
            {
                ae.ItemAttributeValueId = value.Id;
            }
        }
        #endregion
    }
}
