/*
 * Builds, by reflection, a flat list of text variables for an object's public properties; each
 * entry names its parent, so the list can be shown as a tree of folders and values. Each public
 * GetVariables overload resets the recursion depth and calls GetObjectVariables. That method lists
 * simple properties as leaves, with their current values as examples, and turns other object
 * properties into folders that it descends into. Property arrays are cached per type in
 * _typeBuffer until ClearPropertyBuffer empties it. An optional filter limits which properties
 * appear and can give each one a format string for its example value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RalnoRa.Utils.Engines
{
    public class TextVariableGenerator
    {
        /// <summary>
        /// Cache of GetProperties results per type; it is filled on first use and shared by all
        /// calls on this instance.
        /// </summary>
        private Dictionary<Type, PropertyInfo[]> _typeBuffer;

        public TextVariableGenerator()
        {
            _typeBuffer = new Dictionary<Type, PropertyInfo[]>();
        }

        public List<TextVariable> GetVariables(object mainObject)
        {
            deepLevel = 0;
            // The root type's name becomes the top folder, so an Order object gives the folder
            // "Order" and keys such as "Order.Total".
            return GetObjectVariables(mainObject, mainObject.GetType(), "", null);
        }


        public List<TextVariable> GetVariables(object mainObject, Tuple<string, string>[] filterVariables)
        {

            deepLevel = 0;
            return GetObjectVariables(mainObject, mainObject.GetType(), "", filterVariables);
        }


        public List<TextVariable> GetVariables(object mainObject, string parentKey)
        {
            deepLevel = 0;
            return GetVariables(mainObject, parentKey, null, null);

        }

        public List<TextVariable> GetVariables(object mainObject, string parentKey, string objectName)
        {
            deepLevel = 0;
            return GetVariables(mainObject, parentKey, objectName, null);

        }

        public List<TextVariable> GetVariables(object mainObject, string parentKey, string objectName, Tuple<string, string>[] filterVariables)
        {
            // With an empty objectName, the root folder is the type name with ParentKey "", and
            // that entry is moved under parentKey. With objectName "Order", no root folder is made
            // and the entries' parent is "Order", so a folder keyed "Order" under parentKey is
            // appended at the end instead.
            bool added = false;
            deepLevel = 0;
            List<TextVariable> vars = GetObjectVariables(mainObject, mainObject.GetType(), objectName, filterVariables);
            foreach (TextVariable var in vars)
            {
                if (string.IsNullOrEmpty(var.ParentKey))
                {
                    var.ParentKey = parentKey;
                    added = true;
                }

            }

            if (!added)
            {
                vars.Add(new TextVariable { Key = objectName, Caption = objectName, ParentKey = parentKey, IsFolder = true });
            }


            return vars;
        }

        public void ClearPropertyBuffer()
        {
            try
            {
                if (_typeBuffer != null)
                {
                    _typeBuffer.Clear();
                }
                else
                {
                    _typeBuffer = new Dictionary<Type, PropertyInfo[]>();
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Recursion depth, held in a static field and so common to every instance; each public
        /// entry point resets it to 0.
        /// </summary>
        static int deepLevel = 0;

        private List<TextVariable> GetObjectVariables(object obj, Type currenType, string lastObjectKey, Tuple<string, string>[] filterVariables)
        {
            List<TextVariable> output = new List<TextVariable>();


            if (!_typeBuffer.ContainsKey(currenType))
            {
                _typeBuffer.Add(currenType, currenType.GetProperties());
            }

            var availableProperties = _typeBuffer[currenType];
            string varKey, objKey;
            PropertyInfo currentProp;

            // Only the outermost call has an empty key, so only it adds a folder for the type;
            // nested calls reuse the property's key.
            if (string.IsNullOrEmpty(lastObjectKey))
            {
                objKey = currenType.Name;
                output.Add(new TextVariable { Caption = objKey, Key = objKey, ParentKey = "", IsFolder = true });
            }
            else
            {
                objKey = lastObjectKey;
            }


            for (int i = 0; i < availableProperties.Length; i++)
            {
                currentProp = availableProperties[i];
                varKey = objKey + "." + currentProp.Name;
                Tuple<string, string> currentFilter = null;
                //Ignoring SyncRoot
                if (currentProp.Name.Equals("SyncRoot", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                //Applying some filter
                if (filterVariables != null)
                {
                    // A property matches when a filter's first item contains its name as a
                    // substring, so the entry ("Order.CustomerName", ...) admits properties named
                    // CustomerName and Name alike. Folders that match nothing are dropped together
                    // with all their children.
                    currentFilter = filterVariables.FirstOrDefault(x => x.Item1.Contains(currentProp.Name));

                    if (currentFilter == null)
                    {
                        continue;
                    }
                }



                TextVariable txtVar = new TextVariable();
                txtVar.Key = varKey;
                txtVar.ParentKey = objKey;
                txtVar.Caption = currentProp.Name;

                // Chooses by the type's short name: the listed value types become leaves, the
                // second group is left out, and everything else goes to the default branch.
                switch (currentProp.PropertyType.Name)
                {
                    case "String":
                    case "Decimal":
                    case "Double":
                    case "Int16":
                    case "Int32":
                    case "Int64":
                    case "Float":
                    case "Single":
                    case "Boolean":
                    case "DateTime":
                    case "Date":
                        {

                            if (obj != null)
                            {
                                try
                                {
                                    // The second filter item is a .NET format string, so "0.00"
                                    // turns 12.5m into "12.50". An exception thrown by a getter is
                                    // swallowed and leaves ExampleValue unset.
                                    if (currentFilter == null || string.IsNullOrWhiteSpace(currentFilter.Item2))
                                    {
                                        txtVar.ExampleValue = currentProp.GetValue(obj, null);
                                    }
                                    else
                                    {
                                        txtVar.ExampleValue = string.Format("{0:" + currentFilter.Item2 + "}", currentProp.GetValue(obj, null));
                                    }

                                }
                                catch { }
                            }

                            txtVar.VariableType = currentProp.PropertyType;
                            output.Add(txtVar);
                            break;
                        }
                    case "Guid":
                    case "List`1":
                    case "ObservableCollection`1":
                    case "Dictionary`2":
                    case "Type":
                    case "Bitmap":
                        {

                            break;
                        }
                    default:
                        {
                            // A property whose type equals the type being listed is skipped, so a
                            // Next property of type Node on Node does not recurse into itself;
                            // indexers are skipped too.
                            if (currenType != currentProp.PropertyType)
                            {
                                var indexParameters = currentProp.GetIndexParameters();
                                if (indexParameters.Any())
                                {
                                    // property requires a parameter. ignore it
                                }
                                else
                                {
                                    try
                                    {
                                        // With obj null, no value is read and the property is
                                        // listed from its type alone.
                                        object value = obj != null ? currentProp.GetValue(obj, null) : null;

                                        // Enums become leaves carrying their value, not folders.
                                        if (currentProp.PropertyType.IsEnum)
                                        {
                                            if (obj != null)
                                            {
                                                txtVar.ExampleValue = currentProp.GetValue(obj, null);
                                            }
                                            txtVar.VariableType = currentProp.PropertyType;
                                            output.Add(txtVar);
                                        }
                                        else
                                        {
                                            output.Add(txtVar);
                                            txtVar.IsFolder = true;
                                            // Depths 0 to 3 descend, so the root and four nested
                                            // levels are read; at depth 4 an object property is
                                            // listed as a folder without children.
                                            if (deepLevel < 4)
                                            {

                                                deepLevel++;
                                                output.AddRange(GetObjectVariables(value, currentProp.PropertyType, varKey, filterVariables));
                                                deepLevel--;
                                            }
                                        }

                                    }
                                    catch
                                    {

                                    }
                                }
                            }

                            break;
                        }
                }
            }

            // Folders sort before leaves, then by caption. Because child lists are appended before
            // the parent sorts, the outermost result is ordered this way across all levels.
            return output.OrderByDescending(x => x.IsFolder).ThenBy(x => x.Caption).ToList();
        }
    }
}
