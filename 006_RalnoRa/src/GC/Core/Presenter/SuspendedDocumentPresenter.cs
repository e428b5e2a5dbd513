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
    /// The suspended (parked) documents a document screen can load: those of the same document
    /// type group as the document being edited (sales, purchases or stock), newest first. The list
    /// entries carry only their header; the screen reads the chosen one whole (GetSuspended).
    /// </summary>
    public class SuspendedDocumentPresenter : PresenterBase<ItemTransactionDocument>
    {
        private readonly SalesDocumentProvider _provider;
        private readonly ItemTransactionDocument _currentDocument;

        public SuspendedDocumentPresenter(ItemTransactionDocument currentDocument) : this(currentDocument, Db.CurrentDatabase)
        {
        }

        public SuspendedDocumentPresenter(ItemTransactionDocument currentDocument, DbUniversal context)
        {
            _currentDocument = currentDocument;
            _provider = new SalesDocumentProvider(context);
        }

        public override List<ItemTransactionDocument> GetEntityList(bool LoadFullData = false)
        {
            var criteria = new DocumentSelectionCriteria();
            if (_currentDocument?.TypeEntity != null)
                criteria.DocumentType = (EDocumentType)_currentDocument.TypeEntity.DocumentType;

            List<ItemTransactionDocument> documents = _provider.GetSuspendedList(criteria) ?? new List<ItemTransactionDocument>();
            if (_currentDocument?.TypeEntity != null)
                documents = documents.Where(x => x.TypeEntity == null || x.TypeEntity.DocumentType == _currentDocument.TypeEntity.DocumentType).ToList();
            return documents.OrderByDescending(x => x.CreateDate).ToList();
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override ItemTransactionDocument GetEntity<K>(K id)
        {
            if (id is ItemTransactionDocument document)
                return document;
            return Guid.TryParse(Convert.ToString(id), out Guid guid) ? GetEntityList().FirstOrDefault(x => x.Guid == guid) : null;
        }

        /// <summary>Suspended documents are saved by the document screen (SaveSuspended).</summary>
        public override bool Save(ItemTransactionDocument value, bool isNew)
        {
            return _provider.SaveSuspended(value, isNew);
        }

        public override bool Save(object value, bool isNew)
        {
            return value is ItemTransactionDocument document && Save(document, isNew);
        }

        public override bool Delete(ItemTransactionDocument value)
        {
            if (value == null)
                return false;
            _provider.DeleteSuspendedTransaction(value.Guid);
            return true;
        }

        public override bool Delete(object value)
        {
            return value is ItemTransactionDocument document && Delete(document);
        }
    }
}
