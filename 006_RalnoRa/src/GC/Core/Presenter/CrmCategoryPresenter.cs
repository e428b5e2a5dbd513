/*
 * Maintains CRM task categories in the application-wide GlobalVars.GlobalCrmCategoryList, which
 * serves as the presenter's entity list. The public Save and Delete persist through
 * CrmUtilitiesProvider first and, only when it reports success, change the shared list and notify
 * DataOperationsManager; any exception gives false. The explicit InMemoryOperationProvider members
 * change the shared list alone, with no database call and no notification, swallowing any error,
 * and ReloadList refills it through GlobalVars.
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
    public class CrmCategoryPresenter : PresenterBase<CRM_TaskBE>, InMemoryOperationProvider
    {
        private CrmUtilitiesProvider _provider = new CrmUtilitiesProvider();

        public override List<CRM_TaskBE> GetEntityList(bool LoadFullData = false)
        {
            return GlobalVars.GlobalCrmCategoryList;
        }

        /// <summary>
        /// A new category is appended; an existing one replaces the list entry with the same Id.
        /// The list is touched only after the provider returns true, and that result is passed back
        /// unchanged.
        /// </summary>
        public override bool Save(CRM_TaskBE value, bool isNew)
        {
            try
            {
                var result = _provider.SaveTask(value, isNew);

                if (result)
                {
                    if (isNew)
                    {
                        GlobalVars.GlobalCrmCategoryList.Add(value);
                        DataOperationsManager.OnCreate(value);
                    }
                    else
                    {
                        var place = GlobalVars.GlobalCrmCategoryList.FindIndex(x => x.Id == value.Id);
                        GlobalVars.GlobalCrmCategoryList[place] = value;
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
        /// The entry with the same Id is removed and OnDelete raised only after the provider
        /// reports a successful delete.
        /// </summary>
        public override bool Delete(CRM_TaskBE value)
        {
            try
            {
                var result = _provider.DeleteTask(value);

                if (result)
                {
                    var place = GlobalVars.GlobalCrmCategoryList.FindIndex(x => x.Id == value.Id);
                    GlobalVars.GlobalCrmCategoryList.RemoveAt(place);
                    DataOperationsManager.OnDelete(value);
                }

                return result;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((CRM_TaskBE)value, isNew);
        }

        /// <summary>
        /// Reads the task from the provider, not from the shared list.
        /// </summary>
        public CRM_TaskBE Get(int Id)
        {
            return _provider.GetTask(Id);
        }

        void InMemoryOperationProvider.Save(object entity)
        {
            try
            {
                CRM_TaskBE entityTyped = (CRM_TaskBE)entity;
                // Appends without checking for an entry with the same Id.
                GlobalVars.GlobalCrmCategoryList.Add(entityTyped);
            }
            catch (Exception ex)
            {
            }
        }

        void InMemoryOperationProvider.Update(object entity)
        {
            try
            {
                var task = (CRM_TaskBE)entity;
                // An Id missing from the list gives -1 and the update is skipped.
                var place = GlobalVars.GlobalCrmCategoryList.FindIndex(x => x.Id == task.Id);
                if (place >= 0 && place <= GlobalVars.GlobalCrmCategoryList.Count - 1)
                {
                    GlobalVars.GlobalCrmCategoryList[place] = task;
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
                var task = (CRM_TaskBE)entity;
                // As in Update, a missing Id leaves the list unchanged.
                var place = GlobalVars.GlobalCrmCategoryList.FindIndex(x => x.Id == task.Id);
                if (place >= 0 && place <= GlobalVars.GlobalCrmCategoryList.Count - 1)
                {
                    GlobalVars.GlobalCrmCategoryList.RemoveAt(place);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The next free Id comes from the provider.
        /// </summary>
        public int GetNextFreeId()
        {
            return _provider.GetNextTaskFreeId();
        }

        IEnumerable InMemoryOperationProvider.GetList()
        {
            return GlobalVars.GlobalCrmCategoryList;
        }

        void InMemoryOperationProvider.ReloadList()
        {
            GlobalVars.LoadCrmCategories();
        }

        public override bool Delete(object value)
        {
            return Delete((CRM_TaskBE)value);
        }
    }
}
