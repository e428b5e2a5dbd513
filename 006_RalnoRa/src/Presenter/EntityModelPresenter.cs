/*
 * Adapts an EntityModelProvider to the PresenterBase contract for EntityModel records. Provider
 * exceptions are logged and turned into fallback results: an empty list, null or false. Save runs
 * the default-model update and the record write inside one provider transaction, so a failure in
 * either step rolls back both. The object-typed overloads cast their argument and forward to the
 * typed methods.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Presenter
{
    public class EntityModelPresenter : PresenterBase<EntityModel>
    {
        private EntityModelProvider _entityModelProvider;

        public EntityModelPresenter()
        {
            this._entityModelProvider = new EntityModelProvider();
        }

        /// <summary>
        /// LoadFullData is ignored. On any provider exception the error is logged and an empty list
        /// is returned, so callers never receive null.
        /// </summary>
        public override List<EntityModel> GetEntityList(bool LoadFullData = false)
        {
            try
            {
                return this._entityModelProvider.GetAll();
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                return new List<EntityModel>();
            }
        }

        public override bool Save(EntityModel value, bool isNew)
        {
            try
            {
                // The transaction opens before the default-model step so that this step and the
                // Save below commit or roll back together.
                this._entityModelProvider.StartTransaction();

                // UpdateDefaultModel is called only when the saved model is flagged as default,
                // and always before the record itself is written.
                if (value.IsDefault)
                    this._entityModelProvider.UpdateDefaultModel(value.EntityType);

                this._entityModelProvider.Save(value, isNew);
                this._entityModelProvider.CommitTransaction();

                return true;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);

                // Rollback follows logging; any exception from either provider call lands here and
                // the method reports false.
                this._entityModelProvider.RollbackTransaction();

                return false;
            }
        }

        /// <summary>
        /// Unlike Save, deletion runs without a transaction.
        /// </summary>
        public override bool Delete(EntityModel value)
        {
            try
            {
                this._entityModelProvider.Delete(value);
                return true;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                return false;
            }
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return this.GetEntityList(false);
        }

        public override bool Save(object value, bool isNew)
        {
            // A value that is not an EntityModel throws InvalidCastException here, before the
            // typed overload's try block can catch it.
            return this.Save((EntityModel)value, isNew);
        }

        public override bool Delete(object value)
        {
            return this.Delete((EntityModel)value);
        }

        public EntityModel GetDefaultModel(Type EntityType)
        {
            try
            {
                return this._entityModelProvider.GetDefaultModel(EntityType);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                return null;
            }
        }


        public List<EntityModel> GetAllFromType(Type entityType)
        {
            try
            {
                return this._entityModelProvider.GetAllFromType(entityType);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                return new List<EntityModel>();
            }
        }

        /// <summary>
        /// There is no try/catch here, so provider exceptions propagate to the caller instead of
        /// being logged.
        /// </summary>
        public T ApplyEntityModel<T>(EntityModel entityModel, T defaultInstance)
        {
            return this._entityModelProvider.ApplyEntityModel<T>(entityModel, defaultInstance);
        }
    }
}
