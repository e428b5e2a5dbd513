/*
 * Keeps a business entity with its transaction documents and a parallel list of B2BDocument
 * wrappers holding check, validation and processed state. Each change keeps both lists in step and
 * raises notifications for both.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    public class B2BBusinessDocuments : BindableBase
    {
        private List<ItemTransactionDocument> _documents = new List<ItemTransactionDocument>();
        private List<B2BDocument> _checkableDocuments = new List<B2BDocument>();

        public Entity Business
        {
            get;
            set;
        }

        public List<ItemTransactionDocument> Documents
        {
            get
            {
                return _documents;
            }

            set
            {
                // A null assignment becomes an empty list. The wrappers are rebuilt from scratch,
                // all checked, so any earlier check, validation or processed state is lost.
                _documents = value ?? new List<ItemTransactionDocument>();
                _checkableDocuments = new List<B2BDocument>(_documents.Select(x => new B2BDocument(x, true)));
                RaiseProperties();
            }
        }

        public ReadOnlyCollection<B2BDocument> CheckableDocuments
        {
            get
            {
                return _checkableDocuments.AsReadOnly();
            }
        }

        public void RemoveProcessedDocs()
        {
            _checkableDocuments.RemoveAll(x => x.Processed);
            // Documents is rebuilt from the wrappers that remain, so it keeps their order and
            // loses the processed ones too.
            _documents = _checkableDocuments.Select(x => x.Value).ToList();
            RaiseProperties();
        }

        private void RaiseProperties()
        {
            RaisePropertyChanged("Documents");
            RaisePropertyChanged("CheckableDocuments");
        }
    }
}
