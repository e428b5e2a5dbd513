using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ComponentModel;
using System.Reflection;
using System.Collections;
using System.Linq.Expressions;
using System.Drawing;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Utils.Engines
{
    public class TextVariableGenerator
    {
        private Dictionary<Type, PropertyDescriptorCollection> _typeBuffer;
        private static int deepLevel;
        public bool AllowImages { get; set; }

        public TextVariableGenerator()
        {
            _typeBuffer = new Dictionary<Type, PropertyDescriptorCollection>();
        }

        public List<TextVariable> GetVariables(object mainObject)
        {
            deepLevel = 0; 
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
        public List<TextVariable> GetVariables(object mainObject, string parentKey, bool addGuidAndBitmap)
        {
            deepLevel = 0;
            return GetVariables(mainObject, parentKey, null, null, addGuidAndBitmap);
        }

        public List<TextVariable> GetVariables(object mainObject, string parentKey, string objectName)
        {
            deepLevel = 0; 
            return GetVariables(mainObject, parentKey, objectName, null);
        }
        public List<TextVariable> GetVariables(object mainObject, string parentKey, string objectName, bool addGuidAndBitmap)
        {
            deepLevel = 0;
            return GetVariables(mainObject, parentKey, objectName, null, addGuidAndBitmap);
        }

        public List<TextVariable> GetVariables(object mainObject, string parentKey, string objectName, Tuple<string, string>[] filterVariables)
        {
            return GetVariables(mainObject, parentKey, objectName, filterVariables, false);
        }
        public List<TextVariable> GetVariables(object mainObject, string parentKey, string objectName, Tuple<string, string>[] filterVariables, bool addGuidAndBitmap)
        {
            bool rootAdded = false; 
            deepLevel = 0; 
            var res = GetObjectVariables(mainObject, mainObject.GetType(), objectName, filterVariables, addGuidAndBitmap);
            foreach (var v in res)
            {
                if (string.IsNullOrEmpty(v.ParentKey))
                {
                    v.ParentKey = parentKey;
                    rootAdded = true; 
                }     
            }
            if (!rootAdded)
                res.Add(new TextVariable() { Key = objectName, Caption = objectName, ParentKey = parentKey, IsFolder = true });
            return res;
        }

        public List<TextVariable> GetListsVariables(object mainObject, string parentKey, bool onlyILists)
        {
            deepLevel = 0;
            return GetListsVariables(mainObject, parentKey, null, null, onlyILists);
        }
        public List<TextVariable> GetListsVariables(object mainObject, string parentKey, string objectName, Tuple<string, string>[] filterVariables, bool onlyILists)
        {
            bool rootAdded = false;
            deepLevel = 0;
            var res = GetObjectListsVariables(mainObject, 
                        mainObject.GetType(), 
                        objectName, 
                        filterVariables, 
                        onlyILists);
            foreach (var v in res)
            {
                if (string.IsNullOrEmpty(v.ParentKey))
                {
                    v.ParentKey = parentKey;
                    rootAdded = true;
                }
            }
            if (!rootAdded)
                res.Add(new TextVariable() { Key = objectName, Caption = objectName, ParentKey = parentKey, IsFolder = true });
            return res;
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
                    _typeBuffer = new Dictionary<Type, PropertyDescriptorCollection>();
                }
            }catch { }
        }

        #region Support
        private List<TextVariable> GetObjectVariables(object obj, Type currenType, string lastObjectKey, Tuple<string, string>[] filterVariables)
        {
            return GetObjectVariables(obj, currenType, lastObjectKey, filterVariables, false);
        }
        private List<TextVariable> GetObjectVariables(object obj, Type currenType, string lastObjectKey, Tuple<string, string>[] filterVariables, bool addGuidAndBitmap)
        {
            if (!_typeBuffer.ContainsKey(currenType))
            {
                _typeBuffer.Add(currenType, TypeDescriptor.GetProperties(currenType));
            }

            List<TextVariable> retVars = new List<TextVariable>();
            string currentObjectKey;

            PropertyDescriptorCollection properties = _typeBuffer[currenType];

            if (string.IsNullOrEmpty(lastObjectKey)) // add Root
            {
                currentObjectKey = currenType.Name;
                retVars.Add(new TextVariable() { Caption = currentObjectKey, Key = currentObjectKey, ParentKey = "", IsFolder = true });
            }
            else
            {
                currentObjectKey = lastObjectKey;
            }


            foreach (PropertyDescriptor currentProp in properties)
            {
                // current key
                string currentKey = currentObjectKey + "." + currentProp.Name;
                Tuple<string, string> variable = null;

                if (!currentProp.Name.Equals("SyncRoot", StringComparison.InvariantCultureIgnoreCase))
                {
                    // check if getFilterOnly
                    if (filterVariables != null)
                    {
#if NET_35
                        variable = (from x in filterVariables
                                    where x.Item1.Contains(currentProp.Name) 
                                    select x).FirstOrDefault();
#else
                        variable = filterVariables.FirstOrDefault(x => x.Item1.Contains(currentProp.Name));
#endif
                        if (variable == null)
                            continue;
                    }

                    TextVariable node = new TextVariable() { Key = currentKey, ParentKey = currentObjectKey, Caption = currentProp.Name };

                    switch (currentProp.PropertyType.Name)
                    {
                        case "List`1": break;
                        case "Type": break;
                        case "ObservableCollection`1": break;
                        case "Dictionary`2": break;
                        case "String":
                        case "Double":
                        case "Decimal":
                        case "Boolean":
                        case "Int16":
                        case "Int32":
                        case "Int64":
                        case "Float":
                        case "Single":
                        case "DateTime":
                        case "Date":
                            FillObjectVariables(obj, currentProp, currentObjectKey, retVars, variable, node);
                            break;
                        case "Guid":
                            if (addGuidAndBitmap)
                            {
                                FillObjectVariables(obj, currentProp, currentObjectKey, retVars, variable, node);
                            }
                            break;
                        case "Bitmap":
                            if (addGuidAndBitmap || AllowImages)
                            {
                                FillObjectVariables(obj, currentProp, currentObjectKey, retVars, variable, node);
                            }
                            break;
                        default:

                            PropertyInfo pi = currentProp.ComponentType.GetProperty(currentProp.Name, currentProp.PropertyType);

                            if (pi == null)
                            {
                                Log.Write("NULL PROP!");
                                break;
                            }

                            if (currenType != currentProp.PropertyType && !pi.GetIndexParameters().Any())
                            {
                                object extEnvObj = null;
                                try
                                {
                                    extEnvObj = currentProp.GetValue(obj);
                                    if (currentProp is CustomFieldPropertyDescriptor)
                                    {
                                        FillVariablesForCustomFields(obj, currentProp, currentObjectKey, retVars, variable);
                                    }

                                    if (currentProp.PropertyType.IsEnum)
                                    {
                                        if(obj != null)
                                            node.ExampleValue = currentProp.GetValue(obj);
                                        node.VariableType = currentProp.PropertyType;
                                        retVars.Add(node);
                                    }
                                    else
                                    {
                                        retVars.Add(node);

                                        node.IsFolder = true;
                                        if (deepLevel < 4)
                                        {
                                            deepLevel++;
                                            retVars.AddRange(GetObjectVariables(extEnvObj, currentProp.PropertyType, currentKey, filterVariables));
                                            deepLevel--;
                                        }
                                    }
                                }
                                catch { }
                            }

                            break; 
                    }
                }
            }

            return retVars.OrderByDescending(x => x.IsFolder).ThenBy(x => x.Caption).ToList();
        }

        private static void FillObjectVariables(object obj, PropertyDescriptor currentProp, string currentObjectKey, List<TextVariable> variables, Tuple<string, string> variable, TextVariable node)
        {
            if (currentProp is CustomFieldPropertyDescriptor && !currentProp.Name.StartsWith("AttributeId_")) // Don't apply to custom type fields
            {
                // Var creation
                FillVariablesForCustomFields(obj, currentProp, currentObjectKey, variables, variable);
                return;
            }

            node.VariableType = currentProp.PropertyType;
            FillExampleValue(obj, variable, node, currentProp);

            variables.Add(node);
        }

        private static void FillVariablesForCustomFields(object obj, PropertyDescriptor currentProp, string currentObjectKey, List<TextVariable> variables, Tuple<string, string> variable)
        {
            // Build folder nodes
            string folderKeysPath = PrepareTreeNodes(currentProp, currentObjectKey, variables, out string captionPart, out string actualKey);

            TextVariable node = new TextVariable() { Key = currentObjectKey + "." + currentProp.Name };
            if (actualKey == node.Key)
            {
                // Root node is a folder and not a leaf 
                return;
            }

            node.ParentKey = currentObjectKey + "." + folderKeysPath;
            node.Caption = captionPart;
            node.VariableType = currentProp.PropertyType;

            FillExampleValue(obj, variable, node, currentProp);

            // Add this node to the list
            variables.Add(node);
        }

        private static void FillExampleValue(object obj, Tuple<string, string> variable, TextVariable node, PropertyDescriptor currentProp)
        {
            if (obj == null)
            {
                return;
            }

            try
            {
                if (variable == null || string.IsNullOrWhiteSpace(variable.Item2))
                {
                    node.ExampleValue = currentProp?.GetValue(obj);
                }
                else if (currentProp?.PropertyType?.Name == "Guid")
                {
                    node.ExampleValue = Guid.Empty;
                }
                else if (currentProp != null)
                {
                    node.ExampleValue = string.Format("{0:" + variable.Item2 + "}", currentProp.GetValue(obj));
                }
            }
            catch
            {
            }
        }

        private static string PrepareTreeNodes(PropertyDescriptor currentProp, string currentObjectKey, List<TextVariable> variables, out string captionPart, out string actualKey)
        {
            // Caption part is always at the end of the name after last '.'
            int capParIndex = currentProp.Name.LastIndexOf('.');
            string folderKeysPath = currentProp.Name.Substring(0, capParIndex);
            captionPart = currentProp.Name.Substring(capParIndex + 1);

            actualKey = string.Empty; 

            string[] folderKeys = folderKeysPath.Split('.');

            string previousPath = currentObjectKey;
            string currentPath;

            foreach (var folderKey in folderKeys)
            {
                currentPath = previousPath + "." + folderKey;  

                if (variables.TrueForAll(x => x.Key != currentPath))
                {
                    TextVariable newFolderNode = new TextVariable()
                    {
                        Key = currentPath,
                        ParentKey = previousPath,
                        Caption = currentPath.Split('.').Last(),
                        IsFolder = true
                    };
                    actualKey = newFolderNode.Key;
                    variables.Add(newFolderNode);
                }
                previousPath = currentPath;
            }

            return folderKeysPath;
        }
        #endregion

        #region Lists
        private List<TextVariable> GetObjectListsVariables(object obj, Type currenType, string lastObjectKey, Tuple<string, string>[] filterVariables, bool onlyILists)
        {
            List<TextVariable> retVars = new List<TextVariable>();
            
            if (!_typeBuffer.ContainsKey(currenType))
            {
                _typeBuffer.Add(currenType, TypeDescriptor.GetProperties(currenType));
            }
            PropertyDescriptorCollection properties = _typeBuffer[currenType];

            string currentObjectKey;
            if (string.IsNullOrEmpty(lastObjectKey)) // add Root
            {
                currentObjectKey = currenType.Name;
                retVars.Add(new TextVariable() { Caption = currentObjectKey, Key = currentObjectKey, ParentKey = "", IsFolder = true });
            }
            else
            {
                currentObjectKey = lastObjectKey;
            }
            TextVariable node; 

            foreach (PropertyDescriptor currentProp in properties)
            {
                string currentKey = currentObjectKey + "." + currentProp.Name;
                Tuple<string, string> variable = null;

                if (!currentProp.Name.Equals("SyncRoot", StringComparison.InvariantCultureIgnoreCase))
                {
                    // check if getFilterOnly
                    if (filterVariables != null)
                    {
#if NET_35
                        variable = (from x in filterVariables
                                    where x.Item1.Contains(currentProp.Name)
                                    select x).FirstOrDefault();
#else
                        variable = filterVariables.FirstOrDefault(x => x.Item1.Contains(currentProp.Name));
#endif
                        if (variable == null)
                            continue;
                    }
                    node = new TextVariable();
                    node.Key = currentKey;
                    node.ParentKey = currentObjectKey;
                    node.Caption = currentProp.Name;

                    switch (currentProp.PropertyType.Name)
                    {
                        case "String":
                        case "Double":
                        case "Bitmap":
                        case "Decimal":
                        case "Boolean":
                        case "Int16":
                        case "Int32":
                        case "Int64":
                        case "Float":
                        case "DateTime":
                        case "Date":
                        case "Guid":
                        case "Type":

                        break;
                        case "List`1":
                        case "ObservableCollection`1":
                        if (obj != null && !typeof(ExtendableObject).Equals(currentProp.ComponentType))
                        {
                                try
                                {
                                    if (variable == null || string.IsNullOrWhiteSpace(variable.Item2))
                                    {
                                        if(currentProp.Attributes != null && currentProp.Attributes.Count > 0)
                                        {
                                            // Check if it should be hidden
                                            var attrs = currentProp.Attributes.OfType<BrowsableAttribute>();
                                            if(attrs != null && attrs.Count() > 0)
                                            {
                                                var browsableAttr = attrs.FirstOrDefault();
                                                if(browsableAttr != null && !browsableAttr.Browsable)
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                        node.ExampleValue = currentProp.GetValue(obj);

                                        if (node.ExampleValue != null)
                                        {
                                            var genType = EntityFiller.ListOfWhat(node.ExampleValue);

                                            if (typeof(Guid).Equals(genType)
                                            || typeof(System.Drawing.Bitmap).Equals(genType)
                                            || typeof(Type).Equals(genType))
                                            {
                                                break;
                                            }
                                            node.GenericType = genType;
                                        }
                                        else
                                        {
                                        var genType = currentProp.PropertyType.GetGenericArguments()[0];
                                        if(genType != null && typeof(Guid).Equals(genType)
                                            || typeof(System.Drawing.Bitmap).Equals(genType)
                                            || typeof(Type).Equals(genType))
                                        {
                                            break;
                                        }
                                            node.GenericType = genType;
                                        }


                                        node.VariableType = typeof(IList);

                                        retVars.Add(node); // Add list variable
                                    }
                                }
                                catch
                                {
                                }
                            }
                            break;
                        case "Dictionary`2":
                        if (obj != null && !onlyILists && !typeof(ExtendableObject).Equals(currentProp.ComponentType))
                        {
                            try
                            {
                                    if (variable == null || string.IsNullOrWhiteSpace(variable.Item2))
                                    {
                                        if(currentProp.Attributes != null && currentProp.Attributes.Count > 0)
                                        {
                                            // Check if it should be hidden
                                            var attrs = currentProp.Attributes.OfType<BrowsableAttribute>();
                                            if(attrs != null && attrs.Count() > 0)
                                            {
                                                var browsableAttr = attrs.FirstOrDefault();
                                                if(browsableAttr != null && !browsableAttr.Browsable)
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                        node.ExampleValue = currentProp.GetValue(obj);

                                        if(node.ExampleValue != null)
                                        {
                                            EntityFiller.DictionaryOfWhat(node.ExampleValue, out Type keyType, out Type valueType);
                                            if (typeof(Guid).Equals(keyType)
                                                || typeof(System.Drawing.Bitmap).Equals(keyType)
                                                || typeof(Type).Equals(keyType)
                                                || typeof(Guid).Equals(valueType)
                                                || typeof(System.Drawing.Bitmap).Equals(valueType)
                                                || typeof(Type).Equals(valueType))
                                            {
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            var genType = currentProp.PropertyType.GetGenericArguments()[0];
                                            if(genType != null && typeof(Guid).Equals(genType)
                                                || typeof(System.Drawing.Bitmap).Equals(genType)
                                                || typeof(Type).Equals(genType))
                                            {
                                                break;
                                            }
                                            node.GenericType = genType;
                                        }

                                        node.VariableType = typeof(IDictionary);
                                        retVars.Add(node); // Add list variable
                                    }
                            }
                            catch
                            {
                            }
                        }
                            break;

                        default:

                            PropertyInfo pi = currentProp.ComponentType.GetProperty(currentProp.Name, currentProp.PropertyType);

                            if (pi == null)
                            {
                                Log.Write("NULL PROP!");
                                break;
                            }

                            if (currenType != currentProp.PropertyType && !pi.GetIndexParameters().Any())
                            {
                                try
                                {
                                    object extEnvObj = currentProp.GetValue(obj);

                                    if (deepLevel < 4)
                                    {
                                        deepLevel++;
                                        var deepRes = GetObjectListsVariables(extEnvObj, currentProp.PropertyType, currentKey, filterVariables, onlyILists);
                                        deepLevel--;
                                        if (deepRes.Count > 0)
                                        {
                                            node.IsFolder = true;
                                            retVars.Add(node);
                                            retVars.AddRange(deepRes);
                                        }
                                    }
                                }
                                catch { }
                            }
                            break;
                    }
                }
            }

            return retVars.OrderByDescending(x => x.IsFolder).ThenBy(x => x.Caption).ToList();
        }


        #endregion Lists
    }
}
