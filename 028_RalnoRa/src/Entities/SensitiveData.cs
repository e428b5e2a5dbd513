/*
 * Tracks which columns of one entity type are sensitive, and at what level from 1 to
 * MaxSensitiveLevel. It persists that map as a config keyed by "SensitiveData" and the type's
 * name. The constructor collects candidate field names from the type's list columns and from
 * properties carrying SensitiveDataCellTemplateAttribute, following referenced types into dotted
 * paths. It then loads saved levels through a ConfigProvider and drops saved entries that are no
 * longer candidates. Callers change levels with SetSensitiveData and call Save, which persists the
 * map, raises PropertiesChanged with a copy and can also force a SensitiveDataManager refresh.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using MySql.Data.MySqlClient;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;


namespace RalnoRa.Entities
{
    public partial class SensitiveData : IConfig
    {
        /// <summary>
        /// All candidate names, including dotted nested paths. It is null until LoadBaseData runs,
        /// and CanBeSensitiveData and VerifyLoadedData depend on it.
        /// </summary>
        private string[] _allProps = null;
        /// <summary>
        /// Holds only the type's own list columns, mapping each name to its caption, or to the name
        /// when the caption is empty. Attribute-only and nested names appear in _allProps but not
        /// here.
        /// </summary>
        private Dictionary<string, string> _allPropsWithDescription = null;
        /// <summary>
        /// Maps property name to level. SetSensitiveData keeps only positive levels here, while
        /// Deserialize and VerifyLoadedData replace the whole dictionary.
        /// </summary>
        private Dictionary<string, int> _sensitiveProps = new Dictionary<string, int>();
 
        /// <summary>
        /// Built once on first access, as 1..MaxSensitiveLevel (with 5: [1, 2, 3, 4, 5]). Later
        /// changes to MaxSensitiveLevel do not rebuild it.
        /// </summary>
        private static List<int> _sensitiveLevels;
        /// <summary>
        /// Serialize and Deserialize clamp any stored level above this bound to it, so 7 becomes 5.
        /// </summary>
        public static int MaxSensitiveLevel = 5;

        /// <summary>
        /// The bit of a level in a user's (or entity type's) levels mask: level i is 2^i, so level 1
        /// alone is 2 and bit 0 is never used (as the POS's level selector sets them).
        /// </summary>
        public static int LevelBit(int level)
        {
            // Levels outside 1..30 give 0 and add no bit. 31 is excluded because 1 << 31 overflows
            // into the sign bit of an int. For example, LevelBit(3) is 8.
            return level > 0 && level < 31 ? 1 << level : 0;
        }

        /// <summary>
        /// The mask of a user who sees every level (all level bits set: 62 with five levels).
        /// </summary>
        public static int MaxUserSensitiveLevel
        {
            get
            {
                int mask = 0;
                for (int level = 1; level <= MaxSensitiveLevel; level++)
                    mask |= LevelBit(level);
                return mask;
            }
        }
        public static List<int> SensitiveLevels
        {
            get
            {
                if (_sensitiveLevels == null)
                {
                    _sensitiveLevels = new List<int>();
                    for (var i = 1; i <= MaxSensitiveLevel; i++)
                    {
                        _sensitiveLevels.Add(i);
                    }
                }
                return _sensitiveLevels;
            }
        }

        /// <summary>
        /// The settings are read from and written to the current database at the time (a new
        /// provider each time, so a database opened later is the one used).
        /// </summary>
        private ConfigProvider _provider => new ConfigProvider();

        private Type _type;

        public SensitiveData(Type type)
        {
            // The order matters: VerifyLoadedData intersects the saved keys with _allProps, so
            // LoadBaseData must run first and LoadSavedData must fill _sensitiveProps in between.
            _type = type;
            LoadBaseData();
            LoadSavedData();
            VerifyLoadedData();
        }

        public Type Type => _type;

        public Dictionary<string, int> SensitiveProps => _sensitiveProps;

        /// <summary>
        /// Returns a copy, so callers cannot change the cached captions.
        /// </summary>
        public Dictionary<string, string> GetAllPropsWithDescription() => new Dictionary<string, string>(_allPropsWithDescription);

        public bool CanBeSensitiveData(string prop) => _allProps.Contains(prop);

        /// <summary>
        /// A property with no entry reads as 0, the same value that SetSensitiveData treats as not
        /// sensitive.
        /// </summary>
        public int GetSensitiveLevel(string prop) => _sensitiveProps.ContainsKey(prop) ? _sensitiveProps[prop] : 0;

        /// <summary>
        /// A positive level adds or overwrites the entry, and zero or a negative level removes it.
        /// Levels above MaxSensitiveLevel are kept as given until Serialize clamps them.
        /// </summary>
        public void SetSensitiveData(string prop, int sensitiveLevel)
        {
            if (sensitiveLevel > 0)
            {
                if (_sensitiveProps.ContainsKey(prop))
                {
                    _sensitiveProps[prop] = sensitiveLevel;
                }
                else
                {
                    _sensitiveProps.Add(prop, sensitiveLevel);
                }

            }
            else if (_sensitiveProps.ContainsKey(prop))
            {
                _sensitiveProps.Remove(prop);
            }
        }

        public void LoadBaseData()
        {
            // List columns are kept unless their cell template's parameters set IgnoreAsSensitive.
            // ToDictionary throws if two columns share a FieldName.
            _allPropsWithDescription =
                _type
                .GetColumns(BrowsableFlagTypes.InLists)
                .Where(x => x.CellTemplateAttribute?.SensitiveDataParameters == null || !x.CellTemplateAttribute.SensitiveDataParameters.IgnoreAsSensitive)
                .ToDictionary(x => x.FieldName, y => string.IsNullOrEmpty(y.FieldCaption) ? y.FieldName : y.FieldCaption);

            var fieldNames = _allPropsWithDescription.Keys.ToList();

            // Only properties that are not already columns are examined. When the attribute's
            // DataType is null or this type, a single name is added: its Property if set and not
            // yet listed, otherwise the property's own name. For any other DataType, that type's
            // columns are added under the same chosen name as a prefix, e.g. Property "Customer"
            // gives "Customer.Name".
            foreach (var prop in _type.GetProperties())
            {
                if (!fieldNames.Contains(prop.Name))
                {
                    var attributes = prop.GetCustomAttributes(typeof(SensitiveDataCellTemplateAttribute), false);
                    foreach (SensitiveDataCellTemplateAttribute attr in attributes)
                    {
                        if (!attr.SensitiveDataParameters.IgnoreAsSensitive)
                        {
                            if (attr.SensitiveDataParameters.DataType == null || attr.SensitiveDataParameters.DataType == _type)
                            {
                                if (attr.SensitiveDataParameters.Property != null && !fieldNames.Contains(attr.SensitiveDataParameters.Property))
                                {
                                    fieldNames.Add(attr.SensitiveDataParameters.Property);
                                }
                                else
                                {
                                    fieldNames.Add(prop.Name);
                                }
                            }
                            else
                            {
                                if (attr.SensitiveDataParameters.Property != null && !fieldNames.Contains(attr.SensitiveDataParameters.Property))
                                {
                                    AddExtraProps(fieldNames, attr.SensitiveDataParameters.DataType, attr.SensitiveDataParameters.Property);
                                }
                                else
                                {
                                    AddExtraProps(fieldNames, attr.SensitiveDataParameters.DataType, prop.Name);
                                }
                            }
                        }
                    }
                }
            }

            // The array keeps insertion order: direct columns first, then attribute-derived and
            // nested names.
            _allProps = fieldNames.ToArray();
        }

        /// <summary>
        /// Adds nested field paths as "prefix.Field", e.g. prefix "Customer" and column "Name" give
        /// "Customer.Name"; recursion extends the prefix one level per nested type, and a cycle
        /// through two or more nested types would recurse without end.
        /// </summary>
        private void AddExtraProps(List<string> props, Type type, string propPrefix)
        {
            props.AddRange(
                 type
                 .GetColumns(BrowsableFlagTypes.InLists)
                 .Where(x => x.CellTemplateAttribute?.SensitiveDataParameters == null || !x.CellTemplateAttribute.SensitiveDataParameters.IgnoreAsSensitive)
                 .Select(x => propPrefix + "." + x.FieldName));
            foreach (var prop in type.GetProperties())
            {
                if (!props.Contains(propPrefix + "." + prop.Name))
                {
                    var attributes = prop.GetCustomAttributes(typeof(SensitiveDataCellTemplateAttribute), false);
                    foreach (SensitiveDataCellTemplateAttribute attr in attributes)
                    {
                        if (!attr.SensitiveDataParameters.IgnoreAsSensitive)
                        {
                            // Compares against both the nested type being walked and the outer _type.
                            if (attr.SensitiveDataParameters.DataType == null || attr.SensitiveDataParameters.DataType == type || attr.SensitiveDataParameters.DataType == _type)
                            {
                                if (attr.SensitiveDataParameters.Property != null && !props.Contains(propPrefix + "." + attr.SensitiveDataParameters.Property))
                                {
                                    props.Add(propPrefix + "." + attr.SensitiveDataParameters.Property);
                                }
                                else
                                {
                                    props.Add(propPrefix + "." + prop.Name);
                                }
                            }
                            else
                            {
                                if (attr.SensitiveDataParameters.Property != null && !props.Contains(propPrefix + "." + attr.SensitiveDataParameters.Property))
                                {
                                    AddExtraProps(props, attr.SensitiveDataParameters.DataType, propPrefix + "." + attr.SensitiveDataParameters.Property);
                                }
                                else
                                {
                                    AddExtraProps(props, attr.SensitiveDataParameters.DataType, propPrefix + "." + prop.Name);
                                }
                            }

                        }
                    }
                }
            }
        }

        public void LoadSavedData()
        {
            // The provider fills this object's saved state; a fresh provider is created for each
            // call.
            _provider.Get(this);
        }

        public void VerifyLoadedData()
        {
            // Keeps only saved keys that are still candidates, with their levels. For example,
            // saved {"Name":2,"Old":3} with Old no longer a column becomes {"Name":2}.
            _sensitiveProps = _sensitiveProps.Keys.Intersect(_allProps).ToDictionary(x => x, y => _sensitiveProps[y]);
        }

        public void Save(bool forceRefresh = false)
        {
            // The map is persisted before listeners are notified, and the brute-force refresh for
            // this type runs last and only when forceRefresh is true.
            _provider.Save(this);
            RaisePropertiesChanged();
            if(forceRefresh) SensitiveDataManager.RefreshBruteForce(_type);

        }

        public void RaisePropertiesChanged()
        {
            // The null check skips the call when no handler is attached. The event arguments hold
            // a copy, so handlers cannot change _sensitiveProps through them.
            if (PropertiesChanged != null)
            {
                this.PropertiesChanged(this, new PropertiesChangedEventArgs()
                {
                    Props = new Dictionary<string, int>(_sensitiveProps)
                });
            }
        }

        public class PropertiesChangedEventArgs : EventArgs
        {
            public Dictionary<string, int> Props { set; get; }
        }

        /// <summary>
        /// A public delegate field rather than an event, so any caller can assign it or invoke it.
        /// </summary>
        public EventHandler<PropertiesChangedEventArgs> PropertiesChanged;

        public string Id
        {
            get
            {
                return "SensitiveData";
            }
        }

        public string SecondaryId
        {
            get
            {
                // The key uses the type's simple Name, without its namespace. The setter ignores
                // any value it is given.
                return _type.Name;
            }
            set { }
        }

        public string Serialize()
        {
            // Clamping runs before the map is written, so it also changes the in-memory map. The
            // output is a JSON object such as {"Name":2}.
            VerifyMaxSensitiveLevel();
            return Newtonsoft.Json.JsonConvert.SerializeObject(_sensitiveProps);
        }

        public bool Deserialize(string objectString)
        {
            try
            {

                // The object form {"prop": level} is tried first.
                _sensitiveProps = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, int>>(objectString);
            }
            catch
            {
                // If the object form fails, a JSON array of names is read with level 1 for each
                // entry, e.g. ["Name","Phone"] becomes {"Name":1,"Phone":1}.
                _sensitiveProps = Newtonsoft.Json.JsonConvert.DeserializeObject<HashSet<string>>(objectString).ToDictionary(x => x, y => 1);
            }

            // The JSON literal null parses to null and is replaced by an empty map. Whenever the
            // method completes, it returns true.
            if (_sensitiveProps == null)
            {
                _sensitiveProps = new Dictionary<string, int>();
            }
            else
            {
                VerifyMaxSensitiveLevel();
            }

            return true;
        }

        private void VerifyMaxSensitiveLevel()
        {
            // Iterates a snapshot of the entries so the dictionary can be written during the loop.
            // Only levels above the maximum change; zero or negative values read from JSON stay as
            // they are.
            foreach (var item in _sensitiveProps.ToList())
            {
                if (item.Value > SensitiveData.MaxSensitiveLevel)
                {
                    _sensitiveProps[item.Key] = SensitiveData.MaxSensitiveLevel;
                }
            }
        }
    }
}
