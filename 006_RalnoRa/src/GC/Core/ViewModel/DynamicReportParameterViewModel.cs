/*
 * Edits one dynamic report parameter. The editor works on the object returned by `Clone()`, and
 * callers read it back through `ReportParameter`. Property setters write straight into that object
 * and raise notifications for the flags that depend on them. The entity-type setter and the
 * available-value setter each clear the other's setting. A SQL source is screened by keyword
 * regexes before `ExecuteQuery` builds a `ReportViewModel` preview. `SaveParameter` first checks
 * the `IDataErrorInfo` `Error` text, then converts the constant default text into the parameter's
 * type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class DynamicReportParameterViewModel
        : BindableBase, IDataErrorInfo
    {
        //resources
        private Dictionary<Type, string> _fieldTypes = new Dictionary<Type, string>()
        {
            {typeof(string),Language.Translate(2103)},
            {typeof(int),Language.Translate(4300)},
            {typeof(decimal),Language.Translate(31261)},
            {typeof(bool),Language.Translate(31577)},
            {typeof(DateTime),Language.Translate(31578)},
            {typeof(Date),Language.Translate(32263)},
        };

        private DynamicReportParameter _reportParameter;
        /// <summary>
        /// Filled once in the constructor. The `DBNull` key with an empty name is the "no entity"
        /// choice, and it is the value the `AvailableValueType` setter writes back.
        /// </summary>
        private readonly Dictionary<Type, string> _paramEntityTypes;
        private ReportParameter _defaultParameter;
        private ParamListValue _selectedListValue;
        private ReportViewModel _reportViewModel;

        public DynamicReportParameterViewModel(DynamicReportParameter parameter)
        {
            //create a copy of the original object
            _reportParameter = parameter.Clone();

            _paramEntityTypes = new Dictionary<Type, string>();
            _paramEntityTypes.Add(typeof(DBNull), "");
            // `Dictionary.Add` throws if `Constant.Entitys` yields the same type twice. Types
            // whose display name is null or empty are left out of the list.
            foreach (Type type in Constant.Entitys)
            {
                string value = type.GetClassDisplayName(true);
                if (!string.IsNullOrEmpty(value))
                {
                    _paramEntityTypes.Add(type, value);
                }
            }
            // Built with `false` as the second argument, whereas `BuildDefaultParameter` passes
            // `true` and attaches the `SelectionChanged` handler. So selections are only copied
            // into `DefaultValue` after `DefaultValueType` has been set at least once.
            _defaultParameter = _reportParameter.GetReportParameter(0, false);
        }

        public Type EntityType
        {
            get
            {
                // With no parameter loaded, the getter reports `string` rather than returning
                // null.
                if (_reportParameter != null)
                    return _reportParameter.EntityType;

                return typeof(String);
            }
            set
            {
                if (value != null && _reportParameter != null)
                {
                    _reportParameter.EntityType = value;
                    // Picking any real entity resets the available-value mode to `None`, the
                    // mirror of the `AvailableValueType` setter. Only `AvailableValueType` is
                    // notified here; this setter never raises `EntityType`.
                    if (_reportParameter.EntityType != typeof(DBNull))
                    {
                        _reportParameter.AvailableValueType = ParamAvailableValue.None;
                        RaisePropertyChanged("AvailableValueType");
                    }
                }
            }
        }

        public Type ParameterType
        {
            get
            {
                if (_reportParameter != null)
                    return _reportParameter.ParameterType;

                return typeof(String);
            }
            set
            {
                if (value != null && _reportParameter != null)
                {
                    _reportParameter.ParameterType = value;
                }
                // Both notifications fire even when `value` is null and nothing changed.
                // `AllowDateTimeFunction` is raised because it reads `ParameterType`.
                RaisePropertyChanged("ParameterType");
                RaisePropertyChanged("AllowDateTimeFunction");
            }
        }

        public String ParameterName
        {
            get
            {
                if (_reportParameter != null)
                    return _reportParameter.Name;

                return string.Empty;
            }
        }

        public String ParameterCaption
        {
            get
            {
                if (_reportParameter != null)
                    return _reportParameter.Caption;

                return string.Empty;
            }
            set
            {
                if (_reportParameter != null)
                {
                    _reportParameter.Caption = value;
                }
            }
        }

        public int AvailableValueType
        {
            get
            {
                if (_reportParameter != null)
                    return (int)_reportParameter.AvailableValueType;

                return 0;
            }
            set
            {
                if (_reportParameter != null)
                {
                    // The int from the binding is cast to the enum without a range check.
                    _reportParameter.AvailableValueType = (ParamAvailableValue)value;
                    // Any mode other than `None` clears the entity lookup to `DBNull`. Through
                    // these two setters, a value source and an entity type are therefore never
                    // both set.
                    if (_reportParameter.AvailableValueType != ParamAvailableValue.None)
                    {
                        _reportParameter.EntityType = typeof(DBNull);
                        RaisePropertyChanged("EntityType");
                    }
                }
                RaisePropertyChanged("AvailableValueType");
                RaisePropertyChanged("IsValuesList");
                RaisePropertyChanged("AllowDateTimeFunction");
            }
        }

        public int DefaultValueType
        {
            get
            {
                if (_reportParameter != null)
                    return (int)_reportParameter.DefaultValueType;

                return 0;
            }
            set
            {
                if (_reportParameter != null)
                {
                    _reportParameter.DefaultValueType = (ParamDefaultValue)value;
                    // Replaces `_defaultParameter`, and with it the handler attached to the
                    // previous instance, so the editor follows the new default mode.
                    BuildDefaultParameter();
                }
                RaisePropertyChanged("DefaultValueType");
                RaisePropertyChanged("HasDefaultValue");
            }
        }

        public ParamListValue SelectedListValue
        {
            get { return _selectedListValue; }
            // Raises no change notification, so the view is not told when this is set from code.
            set { _selectedListValue = value; }
        }

        public Dictionary<Type, string> FieldTypes
        {
            get { return _fieldTypes; }
        }

        public DynamicReportParameter ReportParameter
        {
            get { return _reportParameter; }
            set { _reportParameter = value; }
        }

        public Dictionary<Type, string> ParamEntityTypes
        {
            get { return _paramEntityTypes; }
        }

        public ObservableCollection<ParamListValue> ValuesList
        {
            // Has no null guard, unlike the properties above; it throws if `_reportParameter` is
            // null.
            get { return _reportParameter.AvailableValuesList; }
            set { _reportParameter.AvailableValuesList = value; }
        }

        public ReportViewModel ReportViewModel
        {
            get { return _reportViewModel; }
        }

        public string DynamicParameterQuery
        {
            get { return _reportParameter.Query; }
            set
            {
                _reportParameter.Query = value;
            }
        }

        public ReportParameter DefaultParameter
        {
            get { return _defaultParameter; }
        }

        public bool IsValuesList
        {
            get
            {
                return (_reportParameter.AvailableValueType == ParamAvailableValue.Values);
            }
        }

        public bool IsQueryResult
        {
            get
            {
                return (_reportParameter.AvailableValueType == ParamAvailableValue.Query);
            }
        }

        public bool AllowDateTimeFunction
        {
            get
            {
                // True only for date types with no value list or query. For example, `DateTime`
                // with `AvailableValueType` `Query` gives false.
                return (_reportParameter.ParameterType == typeof(DateTime) ||
                       _reportParameter.ParameterType == typeof(Date)) &&
                       _reportParameter.AvailableValueType == ParamAvailableValue.None;
            }
        }

        public bool HasDefaultValue
        {
            // Any nonzero enum value counts as having some kind of default.
            get { return (int)_reportParameter.DefaultValueType != 0; }
        }

        /// <summary>
        /// execute the sql sentence on the editor
        /// </summary>
        public bool ExecuteQuery()
        {
            // On success, a throwaway `DynamicReportData` with no fields is built around the
            // current SQL and wrapped in a new `ReportViewModel` with null columns for the
            // preview. On failure, the validation message is shown and nothing changes.
            string message = string.Empty;
            //execute query
            if (ValidateQuery(out message))
            {
                DynamicReportData query = new DynamicReportData();
                query.Guid = Guid.Empty.ToString();
                query.Query.Sql = _reportParameter.Query;
                query.Fields = new List<DynamicReportField>();

                _reportViewModel = new ReportViewModel(query, (ObservableCollection<Column>)null);
                RaisePropertyChanged("ReportViewModel");
                return true;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error,
                         Language.Translate(35607),
                         message);
                return false;
            }
        }

        public bool ValidateQuery(out string error)
        {
            error = string.Empty;
            string sqlTrim = string.Empty;

            if (string.IsNullOrEmpty(_reportParameter.Query))
            {
                error = Language.Translate(34735);
            }
            else
            {
                // Lower-casing lets the lowercase patterns match any casing. The `\b` boundaries
                // make whole-word matches: "UPDATE t" is rejected, but "select updated_at" passes
                // because "d" follows "update". Checks run in order and the first hit sets the
                // error.
                sqlTrim = _reportParameter.Query.ToLower();
                if (Regex.IsMatch(sqlTrim, @"\bupdate\b",
                    RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace))
                {
                    error = Language.Translate(34727);
                }
                else if (Regex.IsMatch(sqlTrim, @"\binsert\b",
                         RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace))
                {
                    error = Language.Translate(34728);
                }
                else if (Regex.IsMatch(sqlTrim, @"\b(delete|drop|truncate|alter|exec|execute)\b",
                         RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace))
                {
                    error = Language.Translate(34729);
                }
                else if (Regex.IsMatch(sqlTrim, @"@p_",
                         RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace))
                {
                    error = Language.Translate(38959);
                }
            }

            // Valid only when no branch above set a message; an empty or null query fails with its
            // own message.
            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Build the default parameter for grid and combo default values
        /// </summary>
        public void BuildDefaultParameter()
        {
            // If `GetReportParameter` returns null, `_defaultParameter` becomes null and no
            // notification or handler is set up.
            _defaultParameter = _reportParameter.GetReportParameter(0, true);
            if (_defaultParameter != null)
            {
                // Each selection change converts the editor value into `DefaultValue`. Enums are
                // taken only when the value is defined, `Date` goes through `Date.Parse`, and
                // everything else goes through `Convert.ChangeType`. For example, with an `int`
                // parameter, "42" becomes 42. Conversion exceptions are swallowed, so a partial or
                // invalid entry keeps the previous `DefaultValue`.
                _defaultParameter.SelectionChanged += (object sender, EventArgs e) =>
                {
                    try
                    {
                        // The enum test reads the editor parameter's type, while the `Date` and
                        // general branches read `_reportParameter.ParameterType`.
                        if (_defaultParameter.ParameterType.IsEnum)
                        {
                            if (_defaultParameter.ParamValue != null &&
                                Enum.IsDefined(_defaultParameter.ParameterType, _defaultParameter.ParamValue))
                            {
                                _reportParameter.DefaultValue =
                                    Enum.Parse(_defaultParameter.ParameterType, _defaultParameter.ParamValue.ToString());
                            }
                        }
                        else if (_reportParameter.ParameterType == typeof(Date))
                        {
                            _reportParameter.DefaultValue = Date.Parse(_defaultParameter.ParamValue);
                        }
                        else
                        {
                            _reportParameter.DefaultValue = Convert.ChangeType(_defaultParameter.ParamValue, _reportParameter.ParameterType);
                        }
                    }
                    catch (Exception)
                    {
                    }
                };

                RaisePropertyChanged("DefaultParameter");
            }
        }

        public bool SaveParameter()
        {
            string error = String.Empty;

            if (CanSave(out error))
            {
                // Only a `Constant` default with non-empty text is converted again here. A failed
                // conversion shows the exception message and returns false, so the dialog can stay
                // open.
                if (_reportParameter.DefaultValueType == ParamDefaultValue.Constant &&
                        !string.IsNullOrEmpty(_defaultParameter.ParamValue))
                {
                    try
                    {
                        if (_reportParameter.ParameterType == typeof(Date))
                        {
                            _reportParameter.DefaultValue = Date.Parse(_defaultParameter.ParamValue);
                        }
                        else
                        {
                            _reportParameter.DefaultValue = Convert.ChangeType(_defaultParameter.ParamValue, _reportParameter.ParameterType);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error,
                                    Language.Translate(35607),
                                    ex.Message);
                        return false;
                    }
                }                
                return true;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error,
                            Language.Translate(35607),
                            error);
                return false;
            }
        }

        private bool CanSave(out string error)
        {
            // Save validation is exactly the `IDataErrorInfo` object-level error, so any rule
            // added to `Error` also blocks saving.
            error = this.Error;
            return string.IsNullOrEmpty(error);
        }

        #region IDataErrorInfo Members

        public string Error
        {
            get
            {                                
                String error = String.Empty;

                // The only object-level rule: the parameter type must be a `_fieldTypes` key. For
                // example, `long` is not a key and yields the error.
                if (_reportParameter != null &&
                    !_fieldTypes.ContainsKey(_reportParameter.ParameterType))
                {
                    error = Language.Translate(38958);
                }

                return error;
            }
        }

        public string this[string columnName]
        {
            get
            {
                String error = string.Empty;

                if (_reportParameter != null)
                {
                    // Only the column name "FieldType" is validated; every other name returns an
                    // empty string, which WPF binding treats as no error.
                    if (columnName == "FieldType" && !_fieldTypes.ContainsKey(_reportParameter.ParameterType))
                    {
                        error = Language.Translate(38958);
                    }
                }
                return error;
            }
        }
        #endregion
    }
}
