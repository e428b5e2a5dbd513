using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Class that enable dynamic binding making
    /// Used in conjunction with DynamicBinding MarkupExtension.
    /// ViewModels referenced in the binding will be stored here.
    /// </summary>
    public static class DynamicBindingProvider
    {
        #region private class DynamicBindRecord
        /// <summary>
        /// One link from a source property path to a target property path. With empty paths the
        /// record only pairs the two view models, and no property copy is matched through it.
        /// </summary>
        private class DynamicBindRecord
        {
            public ViewModelBase Source { get; set; }
            public string SourceBindingPath { get; set; }
            public ViewModelBase Target { get; set; }
            public string TargetBindingPath { get; set; }
            public bool IsInterface { get; set; }
            public Type InterfaceType { get; set; }
            public bool Permanent { get; set; }

            /// <summary>
            /// this method allows access to the root node of source binding path;
            /// we need this to be able to decide whether to update or not when the PropertyChanged event is raised
            /// at the root object of a deep binding path
            /// </summary>
            public string SourceBindingPathRoot
            {
                // Gives the first segment of the path, so "Customer.Address.City" yields
                // "Customer". Replacing the root object then re-copies the whole deep value. A
                // null or empty path is returned unchanged.
                get
                {
                    string bindingPath = SourceBindingPath;

                    if (!string.IsNullOrEmpty(bindingPath))
                    {
                        string[] ss = bindingPath.Split(new char[] { '.' });

                        bindingPath = ss[0];                        
                    }

                    return bindingPath;
                }
            }
        }
        #endregion

        /// <summary>
        /// All three are created together on the first CreateBinding call. _sources records which
        /// view models already carry the handler, so it is attached once per source.
        /// </summary>
        static List<DynamicBindRecord> _bindList;
        static HashSet<ViewModelBase> _sources;
        static HashSet<ViewModelBase> _targets;

        #region CreateBinding

        /// <summary>
        /// Create dynamic target binding
        /// </summary>
        /// <param name="source"> Source ViewModelBase instance </param>
        /// <param name="sourceBindingPath"> Source property path for binding </param>
        /// <param name="target"> Target ViewModelBase instance </param>
        /// <param name="targetBindingPath"> Target property path for binding </param>
        /// <param name="permanent"> Indicates wether the binding should be deteled after view resolution </param>
        public static void CreateBinding(ViewModelBase source, string sourceBindingPath, ViewModelBase target, string targetBindingPath, bool permanent = false)
        {
            // Do some init if empty
            if (_bindList == null)
            {
                _bindList = new List<DynamicBindRecord>();
                _sources = new HashSet<ViewModelBase>();
                _targets = new HashSet<ViewModelBase>();
            }

            DynamicBindRecord record = new DynamicBindRecord();
            record.Source = source;
            record.Target = target;
            record.Permanent = permanent;

            // If either path is null, both are stored empty.
            if (sourceBindingPath != null && targetBindingPath != null)
            {
                record.SourceBindingPath = sourceBindingPath;
                record.TargetBindingPath = targetBindingPath;
            }
            else
            {
                record.SourceBindingPath = string.Empty;
                record.TargetBindingPath = string.Empty;
            }

            // One handler per source is enough because it scans every record for that sender.
            if (!_sources.Contains(source))
            {
                source.PropertyChanged += new PropertyChangedEventHandler(source_PropertyChanged);
                _sources.Add(source);
            }

            if (!_targets.Contains(target))
            {
                _targets.Add(target);
            }

            _bindList.Add(record);
            target.Linked = true;

            // to also set the binding value we raise a PropertyChangedEvent on Source
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(sourceBindingPath);
            source_PropertyChanged(source, args);
        }

        /// <summary>
        /// Create dynamic target binding trough interface
        /// </summary>
        /// <param name="source"> Source ViewModelBase instance </param>
        /// <param name="sourceBindingPath"> Source property path for binding </param>
        /// <param name="target"> Target ViewModelBase instance </param>
        /// <param name="targetBindingPath"> Target property path for binding </param>
        /// <param name="interfaceType"> Type of interface trough which target view resolved </param>
        /// <param name="permanent"> Indicates wether the binding should be deteled after view resolution </param>
        public static void CreateBinding(ViewModelBase source, string sourceBindingPath, ViewModelBase target, string targetBindingPath, Type interfaceType, bool permanent = false)
        {
            // Do some init if empty
            if (_bindList == null)
            {
                _bindList = new List<DynamicBindRecord>();
                _sources = new HashSet<ViewModelBase>();
                _targets = new HashSet<ViewModelBase>();
            }

            DynamicBindRecord record = new DynamicBindRecord();
            record.Source = source;
            record.Target = target;
            record.IsInterface = true;
            record.InterfaceType = interfaceType;
            record.Permanent = permanent;

            if (sourceBindingPath != null && targetBindingPath != null)
            {
                record.SourceBindingPath = sourceBindingPath;
                record.TargetBindingPath = targetBindingPath;
            }
            else
            {
                record.SourceBindingPath = string.Empty;
                record.TargetBindingPath = string.Empty;
            }

            if (!_sources.Contains(source))
            {
                source.PropertyChanged += new PropertyChangedEventHandler(source_PropertyChanged);
                _sources.Add(source);
            }

            if (!_targets.Contains(target))
            {
                _targets.Add(target);
            }

            _bindList.Add(record);
            target.Linked = true;

            // to also set the binding value we raise a PropertyChangedEvent on Source
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(sourceBindingPath);
            source_PropertyChanged(source, args);
        }

        /// <summary>
        /// Create dynamic target binding without explicit binding paths
        /// </summary>
        /// <param name="source"> Source ViewModel instance </param>
        /// <param name="target"> Target ViewModel instance </param>
        /// <param name="permanent"> Indicates wether the binding should be deteled after view resolution </param>
        public static void CreateBinding(ViewModelBase source, ViewModelBase target, bool permanent = false)
        {
            // Do some init if empty
            if (_bindList == null)
            {
                _bindList = new List<DynamicBindRecord>();
                _sources = new HashSet<ViewModelBase>();
                _targets = new HashSet<ViewModelBase>();
            }

            DynamicBindRecord record = new DynamicBindRecord();
            record.Source = source;
            record.Target = target;
            record.SourceBindingPath = string.Empty;
            record.TargetBindingPath = string.Empty;
            record.Permanent = permanent;

            if (!_sources.Contains(source))
            {
                source.PropertyChanged += new PropertyChangedEventHandler(source_PropertyChanged);
                _sources.Add(source);
            }

            if (!_targets.Contains(target))
            {
                _targets.Add(target);
            }

            _bindList.Add(record);
            target.Linked = true;
        }
        #endregion

        #region RemoveBinding
        /// <summary>
        /// Remove the binding of this source. 
        /// Also dereferences all target bindings if source is target too.
        /// </summary>
        /// <param name="source"> Specified source </param>
        public static void RemoveBinding(ViewModelBase source)
        {
            if (_sources != null)
            {
                if (_sources.Contains(source))
                {
                    bool isPermanent = false;
                    _sources.Remove(source);
                    // The loop walks backwards so that RemoveAt does not shift the indexes not yet
                    // visited.
                    for (int i = _bindList.Count - 1; i >= 0; i--)
                    {
                        if (_bindList[i].Source == source || _bindList[i].Target == source)
                        {
                            if (_bindList[i].Permanent)
                            {
                                isPermanent = true;
                            }
                            else
                            {
                                _bindList.RemoveAt(i);
                            }
                        }
                    }
                    if (!isPermanent)
                    {
                        // A new delegate can unsubscribe the old one because delegates for the
                        // same static method compare equal.
                        source.PropertyChanged -= new PropertyChangedEventHandler(source_PropertyChanged);                        
                    }
                }
                if (_targets.Contains(source))
                {
                    _targets.Remove(source);
                    for (int i = _bindList.Count - 1; i >= 0; i--)
                    {
                        if (_bindList[i].Target == source)
                        {
                            _bindList.RemoveAt(i);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// For deatailed loading return the ViewModels that are dependent from this ViewModel
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        internal static List<ViewModelBase> GetDependentViews(ViewModelBase source)
        {
            List<ViewModelBase> targets = new List<ViewModelBase>();
            if (_sources != null)
            {
                for (int i = 0; i < _bindList.Count; i++)
                {
                    if (_bindList[i].Source == source && !targets.Contains(_bindList[i].Target) && !_bindList[i].Permanent)
                        targets.Add(_bindList[i].Target);
                }
            }
            return targets;
        }

        #region PropertyChanged Event Implementations

        #region Source_PropertyChanged
        /// <summary>
        /// Source propertychanged event. We simply want to find matching targets and
        /// assign different source property value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any exception, such as a missing target property or a failing setter, is swallowed.
            // It also ends the loop, so later records get no update for this event.
            try
        {
            foreach (DynamicBindRecord record in _bindList)
            {
                if (record.Source == sender) 
                {
                    // if sender source is in our binding record
                    if (record.SourceBindingPath.Equals(e.PropertyName) ||
                            record.SourceBindingPathRoot.Equals(e.PropertyName))
                    {
                        // if raised property change is on source for binding
                        if (record.IsInterface)
                        {
                            // if target is interface get source binded property

                            // now update interface property of target                            
                            object propVal = GetPropertyValue(record.Source, record.SourceBindingPath);
                            // The interface is matched by simple name on the target's runtime
                            // type. A target that does not implement it is skipped.
                            Type targetInterfaceType = record.Target.GetType().GetInterface(record.InterfaceType.Name);
                            if(targetInterfaceType!=null)
                            { 
                                // TargetBindingPath must be a single property declared on that
                                // interface; a dotted path is not resolved here.
                                PropertyInfo tiProp = targetInterfaceType.GetProperty(record.TargetBindingPath);
                                tiProp.SetValue(record.Target, propVal, null);
                            }
                        }
                        else
                        {
                            // if targent is not interface the binded properties are equal
                            // update target property
                            object propVal = GetPropertyValue(record.Source, record.SourceBindingPath);
                            // The target path is a single property name on the runtime type, while
                            // the source path may be dotted.
                            PropertyInfo tiProp = record.Target.GetType().GetProperty(record.TargetBindingPath);
                            tiProp.SetValue(record.Target, propVal, null);
                        }
                    }
                }
            }
        }
        catch {
        }
        }
        #endregion

        #region GetPropertyValue
        /// <summary>
        /// Used by property changed events to retrieve the correct value from deep winthin the properties chain
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="PropertyPath"></param>
        /// <returns></returns>
        static object GetPropertyValue(object obj,string PropertyPath) {
            // Walks a dotted path, so "Customer.Address.City" reads Customer, then Address, then
            // City. A missing property or a null step yields null, indistinguishable from a real
            // null value.
            object returnObj = obj;
            string[] PropertyPathSegments = PropertyPath.Split(new char []{'.'});
            for(int i = 0; i< PropertyPathSegments.Length;i++)
                try
                {
                    returnObj = returnObj.GetType().GetProperty(PropertyPathSegments[i]).GetValue(returnObj, null);
                }
                catch {
                    return null;
                }
            return returnObj;
        }
        #endregion

        #endregion
    }
}
