/*
 * Wraps an ExtraFieldsRegistryProvider for one table and builds grid column definitions from that
 * table's described field names. The three-argument constructor also remembers an entity object
 * and its Type, which GetEntity hands back. GetColumns hides any column whose name equals a key of
 * the entity type it is given. Provider exceptions propagate, except in Get, which returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using Column = RalnoRa.Framework.Column;

namespace RalnoRa.Presenter
{
    public class ExtraFieldsRegistryPresenter : PresenterBase<ExtraFieldsRegistry>
    {
        private string _tableName;
        private ExtraFieldsRegistryProvider _provider;
        private object _entity;
        private Type _entityType;

        /// <summary>
        /// The chained constructor runs first and takes its key list from ExtraFieldsRegistry's own
        /// keys, not from entityType. Only after that are _entity and _entityType set.
        /// </summary>
        public ExtraFieldsRegistryPresenter(string tableName, object entity, Type entityType)
            : this(tableName, RalnoRa.Utils.Extensions.GetKeys(typeof(ExtraFieldsRegistry), true))
        {
            _entity = entity;
            _entityType = entityType;
        }

        public ExtraFieldsRegistryPresenter(string tableName, List<string> entityKeys)
        {
            _tableName = tableName;
            _provider = new ExtraFieldsRegistryProvider(tableName, entityKeys);
        }

        public override List<ExtraFieldsRegistry> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        /// <summary>
        /// Returns the provider's list directly. LoadFullData is ignored.
        /// </summary>
        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        public DataTable GetValues(string[] keys, object[] values)
        {
            return _provider.GetAll(keys, values);
        }

        /// <summary>
        /// Example: Describe yields [Id, Code, Notes] and the entity keys are [Id, Code]; three
        /// columns are built and only Notes is visible. Names are compared with string.Equals,
        /// which is ordinal and case-sensitive.
        /// </summary>
        public IEnumerable<Column> GetColumns(Type entityType)
        {
            var columns = new List<Column>();
            var fieldNames = new List<string>(_provider.Describe(_tableName));
            var entityKeys = RalnoRa.Utils.Extensions.GetKeys(entityType, true);
            
            foreach (var field in fieldNames)
            {
                var isVisible = true;
                // The loop does not stop at the first match, but the result is the same because
                // isVisible only ever turns false.
                foreach (var key in entityKeys)
                {
                    if (field.Equals(key))
                        isVisible = false;
                }

                // The constructor receives width 0, but the object initializer runs afterwards and
                // sets Width to 50, so every column ends up 50 wide.
                var column = new Column(field, field, true, null, width: 0, isEditable: true)
                {
                    Visible = isVisible, Width = 50
                };
                columns.Add(column);
            }

            return columns;
        }

        /// <summary>
        /// Returns true only when a Type was supplied. The two-argument constructor leaves both
        /// fields null, so it returns false with null outputs.
        /// </summary>
        public bool GetEntity(out object entity, out Type entityType)
        {
            entity = _entity;
            entityType = _entityType;
            return entityType != null;
        }

        public override bool Save(ExtraFieldsRegistry value, bool isNew)
        {
            return _provider.Save(value, isNew);
        }

        public override bool Delete(ExtraFieldsRegistry value)
        {
            return _provider.Delete(value);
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

        /// <summary>
        /// Any provider exception yields null, without logging.
        /// </summary>
        public ExtraFieldsRegistry Get(int id)
        {
            try
            {
                return _provider.Get(id);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
