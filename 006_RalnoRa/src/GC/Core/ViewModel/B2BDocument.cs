/*
 * Wraps one ItemTransactionDocument as a checkable item, checked unless told otherwise, and adds a
 * validation message and a processed flag. Each setter raises its own change notification, so
 * views bound to those properties update and B2BBusinessDocuments can prune processed items.
 */
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.ViewModel
{
    public class B2BDocument : Checkable<ItemTransactionDocument>
    {
        private string _validation;
        private bool _processed;

        public B2BDocument(ItemTransactionDocument doc, bool isChecked = true) : base(doc, isChecked) { }

        public string Validation
        {
            get
            {
                return _validation;
            }

            set
            {
                _validation = value;
                RaisePropertyChanged("Validation");
            }
        }

        public bool Processed
        {
            get
            {
                return _processed;
            }

            set
            {
                _processed = value;
                RaisePropertyChanged("Processed");
            }
        }
    }
}
