/*
 * Tracks which properties of sensitive-data types are masked for the current user. When the class
 * is first initialized it finds every type in the probed assemblies that is marked with
 * HasSensitiveDataAttribute. Load then builds a SensitiveData for each such type from its columns
 * and subscribes to that object's PropertiesChanged event. The handler keeps one SensitiveFlag per
 * property: all flags are cleared when the current user may see sensitive data; otherwise a flag
 * is set exactly when the event names its property. Bindings obtain flags through
 * GetSensitiveFlag, and ClearSensitiveDataToExport applies the same flags to exported rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    public static partial class SensitiveDataManager
    {
        /// <summary>
        /// The bindable masked state of one property of one type.
        /// </summary>
        public class SensitiveFlag : INotifyPropertyChanged
        {
            private bool _isSensitive;

            public bool IsSensitive
            {
                get { return _isSensitive; }
                set
                {
                    // Assigning the value it already has raises no notification; RefreshBruteForce
                    // is how a refresh is forced anyway.
                    if (_isSensitive != value)
                    {
                        _isSensitive = value;
                        RaisePropertyChanged("IsSensitive");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// This is public so that RefreshBruteForce can raise the notification without changing
            /// the value.
            /// </summary>
            public void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// The flag is set before loading starts. A second Load, or a GetData call, therefore only
        /// raises the events again instead of adding the types a second time, which Dictionary.Add
        /// would reject by throwing.
        /// </summary>
        private static bool _isLoaded;

        /// <summary>
        /// This field must stay declared above _sensitiveDataTypes, because static initializers run
        /// in textual order and the search reads this list.
        /// </summary>
        private static List<Assembly> _probeAssemblies = new List<Assembly>{ typeof(SensitiveData).Assembly };
        /// <summary>
        /// Computed once, when the class is initialized; assemblies added to _probeAssemblies
        /// afterwards are never searched.
        /// </summary>
        private static readonly Type[] _sensitiveDataTypes = FindSensitiveDataTypes().ToArray();

        private static IEnumerable<Type> FindSensitiveDataTypes()
        {
            // The attribute lookup does not follow inheritance, so a subclass of a marked type is
            // included only if it is marked itself.
            return from _assembly in _probeAssemblies
                   from t in _assembly.GetTypes()
                   where t.GetCustomAttributes(typeof(HasSensitiveDataAttribute), false).Length > 0
                   select t;
        }

        /// <summary>
        /// The SensitiveData of each type that loaded successfully.
        /// </summary>
        private static readonly Dictionary<Type, SensitiveData> _dictionary = new Dictionary<Type, SensitiveData>();
        /// <summary>
        /// For each loaded type, its flags keyed by property name; entries are added by
        /// GetSensitiveFlag or by the change handler.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, SensitiveFlag>> _sensitiveFlags = new Dictionary<Type, Dictionary<string, SensitiveFlag>>();

        public static void Load()
        {
            if (!_isLoaded)
            {
                _isLoaded = true;

                foreach (var type in _sensitiveDataTypes)
                {
                    // A type whose columns cannot be listed is left out (and logged), so the other
                    // types still load.
                    try
                    {
                        Dictionary<string, string> propsWithDescription;
                        var props = GetAllPropsThatCanBeSensitive(type, out propsWithDescription);
                        var ok = new SensitiveData(type, props, propsWithDescription);
                        _dictionary.Add(type, ok);
                        // The flag map has to exist before the event is raised, because the
                        // handler indexes _sensitiveFlags[data.Type] without checking for it.
                        _sensitiveFlags.Add(type, new Dictionary<string, SensitiveFlag>());
                        ok.PropertiesChanged += PropertiesChanged;
                        // The event is raised after the subscription, so PropertiesChanged sets
                        // this type's flags at once.
                        ok.RaisePropertiesChanged();
                    }
                    catch (Exception e)
                    {
                        Log.Write(e);
                    }
                }
            }
            else
            {
                // Later calls run the handler again for every loaded type, working out the flags
                // for whoever is the current user at that moment.
                foreach (var item in _dictionary.Values)
                    item.RaisePropertiesChanged();
            }
        }

        /// <summary>
        /// Gathers the candidate property names in two steps. First come the type's columns that
        /// are not marked IgnoreAsSensitive, each mapped to its caption, or to its field name when
        /// the caption is empty. Then come any other public properties whose own
        /// SensitiveDataCellTemplateAttribute does not ignore sensitivity; these get no description
        /// entry.
        /// </summary>
        private static string[] GetAllPropsThatCanBeSensitive(Type t, out Dictionary<string, string> propsWithDescription)
        {
            List<string> ret = null;
            propsWithDescription = null;
            if (TypeHasSensitiveData(t))
            {
                // A column with no cell template attribute, or with no sensitive parameters,
                // counts as a candidate. ToDictionary throws on a repeated FieldName, and Load
                // then logs the error and leaves that whole type out.
                propsWithDescription =
                    (from x in Extensions.GetColumns(t)
                    where x.CellTemplateAttribute?.SensitiveDataParameters == null || !x.CellTemplateAttribute.SensitiveDataParameters.IgnoreAsSensitive
                    select x).ToDictionary(x => x.FieldName,
                                           y => 
                                           string.IsNullOrEmpty(y.FieldCaption) ? y.FieldName : y.FieldCaption
                        );
                ret = propsWithDescription.Keys.ToList();
                foreach (var columns in t.GetProperties())
                {
                    // Properties that are already listed as columns are skipped, so no name
                    // appears twice.
                    if (!ret.Contains(columns.Name))
                    {
                        var attr = columns.GetCustomAttributes(typeof (SensitiveDataCellTemplateAttribute), false);
                        if (attr.Length > 0)
                        {
                            // Only the first attribute found is read.
                            var attribute = (SensitiveDataCellTemplateAttribute) attr[0];
                            if (!attribute.SensitiveDataParameters.IgnoreAsSensitive)
                            {
                                ret.Add(columns.Name);
                            }
                        }
                    }
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Tells every binding of the type's flags to read them again, changed or not (a flag only
        /// notifies its own changes).
        /// </summary>
        public static void RefreshBruteForce(Type t)
        {
            // Types that never loaded are ignored.
            if (_sensitiveFlags.ContainsKey(t))
            {
                foreach (var flag in _sensitiveFlags[t].Values)
                    flag.RaisePropertyChanged("IsSensitive");
            }
        }

        public static SensitiveData GetData(Type t)
        {
            // Loads on the first lookup if needed; returns null for a type that is unmarked or
            // that failed to load.
            if (!_isLoaded)
                Load();
            if (_dictionary.ContainsKey(t))
            {
                return _dictionary[t];
            }
            return null;
        }

        public static bool TypeHasSensitiveData(Type t)
        {
            // A linear search over the discovered types; the answer does not depend on whether
            // Load has run.
            return _sensitiveDataTypes.Contains(t);
        }


        /// <summary>
        /// Clears, in rows of the type handed to an export or a print, the properties masked for the
        /// current user, so that what leaves the screen shows no more than the screen does.
        /// </summary>
        public static void ClearSensitiveDataToExport(Type t, System.Collections.IEnumerable rows)
        {
            // Rows are left untouched when the type has no flag map yet, either because Load has
            // not run or because the type failed to load.
            if (rows == null || !TypeHasSensitiveData(t) || !_sensitiveFlags.ContainsKey(t))
                return;
            // Only properties that have a flag, are currently masked and can be written on t are
            // cleared; a flag name with no matching public property is skipped.
            var masked = _sensitiveFlags[t].Where(k => k.Value.IsSensitive).Select(k => t.GetProperty(k.Key)).Where(p => p != null && p.CanWrite).ToList();
            // Value-type properties get their default (0 for an int, false for a bool) and all
            // others get null; items in rows that are not instances of t are skipped.
            foreach (object row in rows)
                if (t.IsInstanceOfType(row))
                    masked.ForEach(p => p.SetValue(row, p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null));
        }

        /// <summary>
        /// Creates the flag on the first request, so a binding can hold it before the handler has
        /// ever named the property. A flag created here starts unmasked until the next
        /// PropertiesChanged sets it.
        /// </summary>
        public static SensitiveFlag GetSensitiveFlag(Type t, string prop)
        {
            if (_sensitiveFlags.ContainsKey(t))
            {
                if (!_sensitiveFlags[t].ContainsKey(prop))
                {
                    _sensitiveFlags[t].Add(prop, new SensitiveFlag());
                }

                return _sensitiveFlags[t][prop];
            }

            // Returns null when the type has no flag map.
            return null;
        }

        /// <summary>
        /// Recomputes all of one type's flags from the set of properties the event carries.
        /// </summary>
        private static void PropertiesChanged(object sender, SensitiveData.PropertiesChangedEventArgs e)
        {
            if (sender != null)
            {
                // Only SensitiveData senders are handled.
                if (sender is SensitiveData)
                {
                    SensitiveData data = (SensitiveData) sender;
                    // The user may see everything when nobody is logged in, when they hold the
                    // SensitiveData_Show permission, or when their level equals
                    // SensitiveData.MaxUserSensitiveLevel.
                    var allowed = SystemSettings.CurrentUser == null || SystemSettings.CurrentUser.CheckActionPermission("SensitiveData_Show")
                                  || SystemSettings.CurrentUser.SensitiveDataLevel == SensitiveData.MaxUserSensitiveLevel;
                    if (allowed)
                    {
                        // When allowed, every existing flag is cleared, and flags missing for the
                        // event's properties are created unmasked.
                        foreach (var kdata in _sensitiveFlags[data.Type])
                        {
                            if (kdata.Value.IsSensitive)
                            {
                                kdata.Value.IsSensitive = false;
                            }
                        }
                        // New flags are added only after the loop over the dictionary finishes,
                        // because adding entries while enumerating it would throw.
                        foreach (var prop in e.Props.Keys)
                        {
                            if (!_sensitiveFlags[data.Type].ContainsKey(prop))
                            {
                                _sensitiveFlags[data.Type].Add(prop, new SensitiveFlag() {IsSensitive = false});
                            }
                        }
                    }
                    else
                    {
                        // When not allowed, a flag is set exactly when its property is in e.Props.
                        // For example, flags {A, B} with e.Props {B, C} leave A clear and B set,
                        // and C is then added as set.
                        foreach (var kdata in _sensitiveFlags[data.Type])
                        {
                            if (e.Props.ContainsKey(kdata.Key))
                            {
                                if (!kdata.Value.IsSensitive)
                                {
                                    kdata.Value.IsSensitive = true;
                                }
                            }
                            else
                            {
                                if (kdata.Value.IsSensitive)
                                {
                                    kdata.Value.IsSensitive = false;
                                }
                            }
                        }
                        foreach (var prop in e.Props.Keys)
                        {
                            if (!_sensitiveFlags[data.Type].ContainsKey(prop))
                            {
                                _sensitiveFlags[data.Type].Add(prop, new SensitiveFlag() { IsSensitive = true });
                            }
                        }
                    }
                }
            }
        }
    }
}
