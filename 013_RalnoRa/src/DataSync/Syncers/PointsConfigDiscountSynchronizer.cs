/*
 * Keeps the point-system discount configurations in the shared global settings in step with
 * incoming changes. Save, Update and Delete each swap in a cloned copy of the list, let
 * PointsConfigDiscountHelper apply the change, raise ConfigListChanged, and restore the previous
 * list if anything throws. GetList returns the list currently held by the global settings.
 * ReloadList reloads the configurations on a background worker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class PointsConfigDiscountSynchronizer : InMemoryOperationProvider
    {
        /// <summary>
        /// Captured once when the object is created. If GlobalVars.GlobalPointSystemSettings is
        /// later replaced, this field still refers to the earlier object, while GetList reads the
        /// current one.
        /// </summary>
        private PointSystemSettings _pointSystem = GlobalVars.GlobalPointSystemSettings;

        public void ReloadList()
        {
            // Runs the load on a thread-pool thread and returns at once, so callers cannot wait
            // for it to finish. Exceptions thrown in DoWork are captured by BackgroundWorker
            // instead of reaching the caller.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (a, b) =>
            {
                GlobalVars.LoadPointConfigs(DbContexts.NetworkSync);
            };
            worker.RunWorkerAsync();
        }

        public IEnumerable GetList()
        {
            return GlobalVars.GlobalPointSystemSettings.ConfigDiscountList;
        }

        void InMemoryOperationProvider.Save(object entity)
        {
            // Keeps the current list so the catch can put it back.
            List<PointsConfigDiscount> oldList = _pointSystem.ConfigDiscountList;
            try
            {
                // Both the list and its items are replaced with clones before the helper runs.
                // Edits made after this point reach the copies, not oldList, which is what makes
                // the rollback in the catch effective.
                _pointSystem.ConfigDiscountList = new List<PointsConfigDiscount>(_pointSystem.ConfigDiscountList.Select(x => x.Clone()));
                PointsConfigDiscountHelper.SaveToList((PointsConfigDiscount)entity, true);

                // Handlers run synchronously on this thread. If one throws, the catch restores
                // oldList, so the helper's change is discarded even though it succeeded.
                if (_pointSystem.ConfigListChanged != null)
                    _pointSystem.ConfigListChanged(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                _pointSystem.ConfigDiscountList = oldList;
            }
        }

        void InMemoryOperationProvider.Update(object entity)
        {
            List<PointsConfigDiscount> oldList = _pointSystem.ConfigDiscountList;
            try
            {
                // Uses the same clone-then-rollback pattern as Save, and the same SaveToList call.
                _pointSystem.ConfigDiscountList = new List<PointsConfigDiscount>(_pointSystem.ConfigDiscountList.Select(x => x.Clone()));
                PointsConfigDiscountHelper.SaveToList((PointsConfigDiscount)entity, true);

                if (_pointSystem.ConfigListChanged != null)
                    _pointSystem.ConfigListChanged(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                _pointSystem.ConfigDiscountList = oldList;
            }
        }

        void InMemoryOperationProvider.Delete(object entity)
        {
            List<PointsConfigDiscount> oldList = _pointSystem.ConfigDiscountList;
            try
            {
                _pointSystem.ConfigDiscountList = new List<PointsConfigDiscount>(_pointSystem.ConfigDiscountList.Select(x => x.Clone()));
                // On any exception here or in a ConfigListChanged handler, the removal is undone
                // by restoring oldList.
                PointsConfigDiscountHelper.DeleteFromList((PointsConfigDiscount)entity);

                if (_pointSystem.ConfigListChanged != null)
                    _pointSystem.ConfigListChanged(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                _pointSystem.ConfigDiscountList = oldList;
            }
        }
    }
}
