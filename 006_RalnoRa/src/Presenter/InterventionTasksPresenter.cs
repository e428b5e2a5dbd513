/*
 * Keeps a cache of intervention tasks in front of a generic provider and logs any provider
 * exception, turning it into a false or empty result. The cache is seeded empty by the constructor
 * and is only filled by GetEntityList or GetAll. Save and Delete update the cache after the
 * provider reports success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using System.ComponentModel.Composition;
using RalnoRa.Utils;
using RalnoRa.Data;

namespace RalnoRa.Presenter
{
    public class InterventionTasksPresenter : PresenterBase<InterventionTask>
    {
        List<InterventionTask> _list;
        SimpleObjectProvider<InterventionTask> _provider;

        public InterventionTasksPresenter() :
            base()
        {
            _provider = new SimpleObjectProvider<InterventionTask>();
            // Because _list starts as an empty list rather than null, TaskList returns this empty
            // list until GetEntityList replaces it.
            _list = new List<InterventionTask>();
        }

        public List<InterventionTask> TaskList
        {
            get
            {
                if (_list == null)
                {
                    _list = _provider.GetAll();
                }
                return _list;
            }
        }

        #region *** Presenter Base Members ***
        /// <summary>
        /// Get One Task By Parameter
        /// </summary>
        /// <typeparam name="K">Parameter Type</typeparam>
        /// <param name="id">Parameter Value</param>
        /// <returns>Null / Task</returns>
        public override InterventionTask GetEntity<K>(K id)
        {
            InterventionTask result = null;

            // Only string keys are looked up. Any other key type returns null without touching the
            // provider.
            if (id.GetType() == typeof(string))
            {
                // The cache is searched first and the provider is only asked on a miss.
                // SingleOrDefault throws if two cached tasks share the same KeyId.
                result = TaskList.SingleOrDefault(x => x.KeyId == (id as string));
                if (result == null)
                {
                    result = _provider.Get(id);
                }
            }
            return result;
        }

        public override bool Delete(object value)
        {
            // The direct cast throws InvalidCastException for anything that is not an
            // InterventionTask, instead of returning false.
            return (Delete((InterventionTask)value));
        }

        public override bool Delete(InterventionTask value)
        {
            try
            {
                if (_provider.Delete(value))
                {
                    // The cached copy is dropped only after the provider confirms the delete, so a
                    // failed delete leaves the cache unchanged.
                    if (_list != null)
                    {
                        _list.Remove(value);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return (GetEntityList());
        }

        public override List<InterventionTask> GetEntityList(bool LoadFullData = false)
        {
            try
            {
                _list = _provider.GetAll();
                return _list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // On failure the caller gets a fresh empty list, and the previous _list is left as
                // it was.
                return new List<InterventionTask>();
            }
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((InterventionTask)value, isNew);
        }

        public override bool Save(InterventionTask value, bool isNew)
        {
            try
            {
                if (_provider.Save(value, isNew))
                {
                    // Only new tasks are appended. An update needs no change because the caller
                    // passes the object it already holds.
                    if (_list != null && isNew == true)
                    {
                        _list.Add(value);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }

        }
        #endregion

        public string GetNextFreeKeyId()
        {
            return (_provider.GetNextFreeKeyId());
        }
    }
}
