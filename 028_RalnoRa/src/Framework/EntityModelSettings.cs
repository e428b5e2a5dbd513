/*
 * Stores and loads a view's layout (a layout string, the names of saved panels and a panel count)
 * through ConfigHelper with SecondaryIdMode.User. The key is either a view id or one built from
 * the view model's model type, optionally extended by the model's current property value. The
 * synchronous Save, the background Save and Load each derive it with the same steps, so Load finds
 * a layout only when given the same useViewId, SettingViewId and property value as the Save that
 * wrote it. SaveDefaultSettings only builds an instance.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.DataAccess;
using RalnoRa.Entities;
using RalnoRa.Utils.Cryptography;
using System.Xml.Serialization;
using RalnoRa.Utils.Attributes;
using RalnoRa.Framework;

namespace RalnoRa.Framework
{
    public class EntityModelSettings
    {
        /// <summary>
        /// PanelsCount starts at zero; SavedPanels and LayoutManagerString stay null until set.
        /// </summary>
        private int _panelsCount = 0;
        private List<string> _savedPanels;
        private string _layoutManagerString;

        public EntityModelSettings()
        {
        }

        public int PanelsCount
        {
            get { return _panelsCount; }
            set { _panelsCount = value; }
        }

        public List<string> SavedPanels
        {
            get { return _savedPanels; }
            set { _savedPanels = value; }
        }

        public string LayoutManagerString
        {
            get { return _layoutManagerString; }
            set { _layoutManagerString = value; }
        }

        /// <summary>
        /// Only builds and returns a settings object from its arguments; nothing is written to
        /// storage, and savedPanels is held as the same list that was passed in.
        /// </summary>
        public static EntityModelSettings SaveDefaultSettings(string layoutManagerString, List<string> savedPanels, int panelsCount)
        {
            var defaultConfig = new EntityModelSettings()
            {
                PanelsCount = panelsCount,
                SavedPanels = savedPanels,
                LayoutManagerString = layoutManagerString
            };

            return defaultConfig;
        }

        /// <summary>
        /// Writes ems on the calling thread. With useViewId the key is SettingViewId when it is
        /// non-empty, else viewModel.ViewId. Otherwise the key starts as
        /// "&lt;ModelName&gt;.EntityModelSettings", e.g. "Order.EntityModelSettings".
        /// </summary>
        public static void Save(ViewModelBase viewModel, EntityModelSettings ems, bool useViewId = false, string SettingViewId = null)
        {
            if (useViewId)
            {
                string vId = viewModel.ViewId;
                if (!string.IsNullOrEmpty(SettingViewId) )
                {
                    vId = SettingViewId;
                }
                ConfigHelper.Save<EntityModelSettings>(vId, ems, RalnoRa.Entities.SecondaryIdMode.User);
            }
            else
            {
                string cId = viewModel.ModelType.Name + "." + typeof(EntityModelSettings).Name;
                // Only a view model implementing IEntityExtraFieldData with AllowPropertyFilter on
                // and a non-null CurrentPropertyValue gets a key that also carries that value, so
                // different property values keep different layouts.
                if (viewModel is IEntityExtraFieldData)
                {
                    var vm = viewModel as IEntityExtraFieldData;
                    if (vm.AllowPropertyFilter && vm.CurrentPropertyValue != null)
                    {
                        var t = vm.CurrentPropertyValue.GetType();
                        var ins = t.GetInterfaces();
                        if (ins.Count() > 0)
                        {
                            bool isProperty = false;
                            foreach (var i in ins)
                            {
                                // A value whose type implements IDictionary<,> contributes its
                                // keys, read through the non-generic IDictionary and each followed
                                // by an underscore. For example, model Order with keys A and B
                                // gives "Order_A_B_EntityModelSettings", with no dot before the
                                // type name.
                                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                                {
                                    var key = "";
                                    var value = vm.CurrentPropertyValue as IDictionary;
                                    foreach (var item in value.Keys)
                                    {
                                        key = key + item + "_";
                                    }
                                    cId = string.Format("{0}_{1}{2}", viewModel.ModelType.Name, key, typeof(EntityModelSettings).Name);
                                    isProperty = true;
                                }

                            }

                            // Any other value is written in through its ToString, e.g.
                            // CurrentPropertyValue 5 on model Order gives
                            // "Order_5.EntityModelSettings"; a type with no interfaces takes the
                            // else branch below with the same format.
                            if (!isProperty)
                            {
                                cId = string.Format("{0}_{1}.{2}", viewModel.ModelType.Name, vm.CurrentPropertyValue, typeof(EntityModelSettings).Name);
                            }
                        }
                        else
                        {
                            cId = string.Format("{0}_{1}.{2}", viewModel.ModelType.Name, vm.CurrentPropertyValue, typeof(EntityModelSettings).Name);
                        }
                    }
                }

                ConfigHelper.Save<EntityModelSettings>(cId, ems, RalnoRa.Entities.SecondaryIdMode.User);
            }
        }

        /// <summary>
        /// Uses the same key rules as the other Save, but builds and writes the settings object on
        /// a BackgroundWorker. The method therefore returns before the write is done, and an
        /// exception thrown in DoWork does not reach the caller. The lambda captures viewModel and
        /// savedPanels, so their state is read when the worker runs, not when Save is called.
        /// </summary>
        public static void Save(ViewModelBase viewModel, string layoutSettings, List<string> savedPanels, int panelsCount, bool useViewId = false, string SettingViewId = null)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                var ems = new EntityModelSettings()
                {
                    PanelsCount = panelsCount,
                    SavedPanels = savedPanels,
                    LayoutManagerString = layoutSettings
                };

                if (useViewId)
                {
                    string vId = viewModel.ViewId;
                    if (!string.IsNullOrEmpty(SettingViewId))
                    {
                        vId = SettingViewId;
                    }
                    ConfigHelper.Save<EntityModelSettings>(vId, ems, RalnoRa.Entities.SecondaryIdMode.User);
                }
                else
                {
                    string cId = viewModel.ModelType.Name + "." + typeof(EntityModelSettings).Name;
                    if (viewModel is IEntityExtraFieldData)
                    {
                        var vm = viewModel as IEntityExtraFieldData;
                        if (vm.AllowPropertyFilter && vm.CurrentPropertyValue != null)
                        {
                            var t = vm.CurrentPropertyValue.GetType();
                            var ins = t.GetInterfaces();
                            if (ins.Count() > 0)
                            {
                                bool isProperty = false;
                                foreach (var i in ins)
                                {
                                    if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                                    {
                                        var key = "";
                                        var value = vm.CurrentPropertyValue as IDictionary;
                                        foreach (var item in value.Keys)
                                        {
                                            key = key + item + "_";
                                        }
                                        cId = string.Format("{0}_{1}{2}", viewModel.ModelType.Name, key, typeof(EntityModelSettings).Name);
                                        isProperty = true;
                                    }

                                }

                                if (!isProperty)
                                {
                                    cId = string.Format("{0}_{1}.{2}", viewModel.ModelType.Name, vm.CurrentPropertyValue, typeof(EntityModelSettings).Name);
                                }
                            }
                            else
                            {
                                cId = string.Format("{0}_{1}.{2}", viewModel.ModelType.Name, vm.CurrentPropertyValue, typeof(EntityModelSettings).Name);
                            }
                        }
                    }
                    ConfigHelper.Save<EntityModelSettings>(cId, ems, RalnoRa.Entities.SecondaryIdMode.User);
                }
            };
            // Starts the work on a thread-pool thread; no RunWorkerCompleted handler is attached,
            // so completion and errors are not reported back.
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Derives the key exactly as both Save overloads do and reads it with
        /// SecondaryIdMode.User. Returns null when ConfigHelper.Load throws, since the empty catch
        /// blocks swallow the exception; otherwise it returns whatever ConfigHelper.Load gives
        /// back.
        /// </summary>
        public static EntityModelSettings Load(ViewModelBase viewModel, bool useViewId = false, string SettingViewId = null)
        {

            EntityModelSettings ems = null;
            if (useViewId)
            {
                string vId = viewModel.ViewId;
                if (!string.IsNullOrEmpty(SettingViewId) )
                {
                    vId = SettingViewId;
                }

                try
                {
                    ems = ConfigHelper.Load<EntityModelSettings>(vId, RalnoRa.Entities.SecondaryIdMode.User);
                }
                catch
                {
                }
            }
            else
            {
                // This key building must stay in step with both Save overloads; changing it here
                // alone would make layouts already stored unreachable.
                string cId = viewModel.ModelType.Name + "." + typeof(EntityModelSettings).Name;
                if (viewModel is IEntityExtraFieldData)
                {
                    var vm = viewModel as IEntityExtraFieldData;
                    if (vm.AllowPropertyFilter && vm.CurrentPropertyValue != null)
                    {
                        var t = vm.CurrentPropertyValue.GetType();
                        var ins = t.GetInterfaces();
                        if (ins.Count() > 0)
                        {
                            bool isProperty = false;
                            foreach (var i in ins)
                            {
                                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                                {
                                    var key = "";
                                    var value = vm.CurrentPropertyValue as IDictionary;
                                    foreach (var item in value.Keys)
                                    {
                                        key = key + item + "_";
                                    }
                                    cId = string.Format("{0}_{1}{2}", viewModel.ModelType.Name, key, typeof(EntityModelSettings).Name);
                                    isProperty = true;
                                }

                            }

                            if (!isProperty)
                            {
                                cId = string.Format("{0}_{1}.{2}", viewModel.ModelType.Name, vm.CurrentPropertyValue, typeof(EntityModelSettings).Name);
                            }
                        }
                        else
                        {
                            cId = string.Format("{0}_{1}.{2}", viewModel.ModelType.Name, vm.CurrentPropertyValue, typeof(EntityModelSettings).Name);
                        }
                    }
                }
                try
                {
                    ems = ConfigHelper.Load<EntityModelSettings>(cId, RalnoRa.Entities.SecondaryIdMode.User);
                }
                catch
                {
                }
            }

            return ems;
        }
    }
}
