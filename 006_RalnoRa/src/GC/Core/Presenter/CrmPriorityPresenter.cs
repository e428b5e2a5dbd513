/*
 * Keeps CRM priorities in the shared GlobalVars.GlobalCrmPriorityList, which this presenter
 * returns as its entity list and through InMemoryOperationProvider.GetList. Public Save and Delete
 * write through CrmUtilitiesProvider and mirror a successful change into the shared list before
 * raising the matching DataOperationsManager event; exceptions turn into false. The interface
 * members apply a change to the list only, without persisting or raising events, and ignore
 * errors; ReloadList reloads it via GlobalVars.LoadCrmPriorities.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using System.Collections;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Presenter
{
    public class CrmPriorityPresenter : PresenterBase<CrmPriority>, InMemoryOperationProvider
    {
        private CrmUtilitiesProvider _provider = new CrmUtilitiesProvider();

        public override List<CrmPriority> GetEntityList(bool LoadFullData = false)
        {
            return GlobalVars.GlobalCrmPriorityList;
        }

        /// <summary>
        /// The provider result decides everything: false leaves the shared list and notifications
        /// untouched, true appends a new priority or replaces the entry with the same Id, followed
        /// by OnCreate or OnUpdate.
        /// </summary>
        public override bool Save(CrmPriority value, bool isNew)
        {
            try
            {
                var result = _provider.SavePriority(value, isNew);

                if (result)
                {
                    if (isNew)
                    {
                        GlobalVars.GlobalCrmPriorityList.Add(value);
                        DataOperationsManager.OnCreate(value);
                    }
                    else
                    {
                        var place = GlobalVars.GlobalCrmPriorityList.FindIndex(x => x.Id == value.Id);
                        GlobalVars.GlobalCrmPriorityList[place] = value;
                        DataOperationsManager.OnUpdate(value);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// On a successful provider delete, the entry with the same Id is removed from the shared
        /// list and OnDelete is raised.
        /// </summary>
        public override bool Delete(CrmPriority value)
        {
            try
            {
                var result = _provider.DeletePriority(value);

                if (result)
                {
                    var place = GlobalVars.GlobalCrmPriorityList.FindIndex(x => x.Id == value.Id);
                    GlobalVars.GlobalCrmPriorityList.RemoveAt(place);
                    DataOperationsManager.OnDelete(value);
                }

                return result;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the same shared list as GetEntityList.
        /// </summary>
        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((CrmPriority)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((CrmPriority)value);
        }

        /// <summary>
        /// Fetched from the provider by Id, bypassing the shared list.
        /// </summary>
        public CrmPriority Get(int Id)
        {
            return _provider.GetPriority(Id);
        }

        void InMemoryOperationProvider.Save(object entity)
        {
            try
            {
                CrmPriority entityTyped = (CrmPriority)entity;
                // Added as is; an entry with the same Id already in the list is not checked for.
                GlobalVars.GlobalCrmPriorityList.Add(entityTyped);
            }
            catch (Exception ex)
            {
            }
        }

        void InMemoryOperationProvider.Update(object entity)
        {
            try
            {
                var priority = (CrmPriority)entity;
                // FindIndex returns -1 when the Id is absent, and then nothing is replaced.
                var place = GlobalVars.GlobalCrmPriorityList.FindIndex(x => x.Id == priority.Id);
                if (place >= 0 && place <= GlobalVars.GlobalCrmPriorityList.Count - 1)
                {
                    GlobalVars.GlobalCrmPriorityList[place] = priority;
                }
            }
            catch (Exception ex)
            {
            }
        }

        void InMemoryOperationProvider.Delete(object entity)
        {
            try
            {
                var priority = (CrmPriority)entity;
                // Removal is skipped when the Id is not in the list.
                var place = GlobalVars.GlobalCrmPriorityList.FindIndex(x => x.Id == priority.Id);
                if (place >= 0 && place <= GlobalVars.GlobalCrmPriorityList.Count - 1)
                {
                    GlobalVars.GlobalCrmPriorityList.RemoveAt(place);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Next unused priority Id, as reported by the provider.
        /// </summary>
        public int GetNextFreeId()
        {
            return _provider.GetNextPriorityFreeId();
        }

        IEnumerable InMemoryOperationProvider.GetList()
        {
            return GlobalVars.GlobalCrmPriorityList;
        }

        void InMemoryOperationProvider.ReloadList()
        {
            GlobalVars.LoadCrmPriorities();
        }
    }
}
