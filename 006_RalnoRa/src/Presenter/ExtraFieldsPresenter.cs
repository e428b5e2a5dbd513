/*
 * Thin PresenterBase wrapper over an ExtraFieldsRegistryProvider that is bound at construction to
 * one table name and one list of key columns. Every method forwards to that provider without
 * catching exceptions, and the object overloads cast before forwarding.
 */
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Presenter
{
    public class ExtraFieldsPresenter : PresenterBase<ExtraFieldsRegistry>
    {
        private string _tableName;
        private List<string> _entityKeys;
        private ExtraFieldsRegistryProvider _provider;

        /// <summary>
        /// The table name and key list are stored, but within this class they are used only here,
        /// to build the provider once.
        /// </summary>
        public ExtraFieldsPresenter(string tableName, List<string> entityKeys)
        {
            _tableName = tableName;
_entityKeys = entityKeys;
            _provider = new ExtraFieldsRegistryProvider(_tableName, _entityKeys);
        }

        public List<ExtraFieldsRegistry> GetAll(string[] keyValues)
        {
            return _provider.GetAll(keyValues);
        }

        public override List<ExtraFieldsRegistry> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        public override bool Save(ExtraFieldsRegistry value, bool isNew)
        {
            return _provider.Save(value, isNew);
        }

        public override bool Delete(ExtraFieldsRegistry value)
        {
            return _provider.Delete(value);
        }

        /// <summary>
        /// Only entityType.Name reaches the provider, so a null entityType throws
        /// NullReferenceException here.
        /// </summary>
        public bool DeleteAll(System.Type entityType, string[] keyValues)
        {
            return _provider.DeleteAll(entityType.Name, keyValues);
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            // Passes true, but GetEntityList ignores the flag and returns the provider's full list
            // either way.
            return GetEntityList(true);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((ExtraFieldsRegistry)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((ExtraFieldsRegistry)value);
        }

        public int GetNextFreeId()
        {
            return _provider.GetNextFreeId();
        }

    }
}
