namespace RalnoRa.GC.Core.Presenter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Framework;

    /// <summary>
    /// One of the free tables (XDfree01 to XDfree03) over XDfreeProvider. The records are read in
    /// code order; the index navigation of the free table screen (first, previous, next, last)
    /// works on that order.
    /// </summary>
    public class XDfreePresenter : PresenterBase<XDfreeBE>
    {
        private readonly XDfreeProvider _provider;
        private readonly string _tableId;
        private List<XDfreeBE> _records;

        /// <summary>tableId is the table (and type) name: XDfree01, XDfree02 or XDfree03.</summary>
        public XDfreePresenter(string tableId) : this(tableId, Db.CurrentDatabase)
        {
        }

        public XDfreePresenter(string tableId, DbUniversal context)
        {
            _tableId = tableId;
            _provider = new XDfreeProvider(tableId, context);
            BaseType = XDfreeBE.CreateNew(tableId)?.GetType() ?? typeof(XDfreeBE);
        }

        public string TableId => _tableId;

        public XDfreeProvider Provider => _provider;

        private List<XDfreeBE> Records => _records ??= _provider.GetAll(false);

        /// <summary>The record with this Id (with its extra fields), or null.</summary>
        public XDfreeBE GetXDfreeById(int id)
        {
            return _provider.Select(id);
        }

        /// <summary>The record with this code (with its extra fields), or null.</summary>
        public XDfreeBE GetEntity(string keyId)
        {
            return string.IsNullOrEmpty(keyId) ? null : _provider.Select(keyId);
        }

        /// <summary>The record by Id (an int) or by code (anything else), or null.</summary>
        public XDfreeBE GetEntity(object id)
        {
            switch (id)
            {
                case null:
                    return null;
                case XDfreeBE record:
                    return record;
                case int number:
                    return GetXDfreeById(number);
                default:
                    return GetEntity(Convert.ToString(id));
            }
        }

        public override XDfreeBE GetEntity<K>(K id)
        {
            return GetEntity((object)id);
        }

        /// <summary>The position of the record in code order, or -1.</summary>
        public int GetXDfreeIndex(XDfreeBE record)
        {
            if (record == null)
                return -1;
            return Records.FindIndex(x => string.Equals(x.KeyId, record.KeyId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The index of the last record; -1 when the table is empty.</summary>
        public int LastXDfreeIndex => Records.Count - 1;

        /// <summary>The record at this position in code order (with its extra fields), or null.</summary>
        public XDfreeBE GetXDfreeByIndex(int index)
        {
            if (index < 0 || index >= Records.Count)
                return null;
            return _provider.Select(Records[index].KeyId);
        }

        /// <summary>
        /// Saves the record. With newKeyId set, the record stored under its current code is renamed
        /// to newKeyId first, and keeps that code.
        /// </summary>
        public bool Save(XDfreeBE value, bool isNew, string newKeyId)
        {
            if (!isNew && !string.IsNullOrEmpty(newKeyId) && !string.Equals(newKeyId, value.KeyId, StringComparison.Ordinal))
            {
                _provider.Rename(value.KeyId, newKeyId);
                value.KeyId = newKeyId;
            }
            return Save(value, isNew);
        }

        public override bool Save(XDfreeBE value, bool isNew)
        {
            bool saved = _provider.Save(value, isNew);
            _records = null;
            return saved;
        }

        public override bool Save(object value, bool isNew)
        {
            return value is XDfreeBE record && Save(record, isNew);
        }

        public override bool Delete(XDfreeBE value)
        {
            bool deleted = _provider.Delete(value);
            _records = null;
            return deleted;
        }

        public override bool Delete(object value)
        {
            return value is XDfreeBE record && Delete(record);
        }

        public override List<XDfreeBE> GetEntityList(bool LoadFullData = false)
        {
            return LoadFullData ? _provider.GetAll(true) : new List<XDfreeBE>(Records);
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }
    }
}
