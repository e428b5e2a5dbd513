using System;
using System.Collections.Generic;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A request entry that holds a value the user sees and edits.
    /// </summary>
    public abstract class DataRequestItem : BaseRequestItem
    {
        private object _value;

        protected DataRequestItem(string caption, object value) : base(caption)
        {
            _value = value;
            AllowEdit = true;
        }

        public event EventHandler OnRefreshValueRequest;

        public event EventHandler OnResyncValueRequest;

        /// <summary>
        /// The value of the entry; the dialog writes the answer here when it is confirmed.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// The value currently shown by the editor, kept while the dialog is open.
        /// </summary>
        public object EditValue { get; set; }

        public abstract Type ValueType { get; }

        public ItemTemplate Template { get; set; }

        public bool AllowEdit { get; set; }

        /// <summary>
        /// The other side of AllowEdit.
        /// </summary>
        public bool IsReadOnly
        {
            get { return !AllowEdit; }
            set { AllowEdit = !value; }
        }

        /// <summary>
        /// Check of the edited value; the dialog runs it for required entries.
        /// </summary>
        public Func<object, bool> Validate { get; set; }

        /// <summary>
        /// Run by the entry's action button with the entry and the values of all entries by Id.
        /// </summary>
        public Action<BaseRequestItem, Dictionary<Guid, object>> Action { get; set; }

        /// <summary>
        /// Asks the open dialog to show Value in the entry's editor again.
        /// </summary>
        public void RefreshValuesToUI()
        {
            OnRefreshValueRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Asks the open dialog to copy the editor's value into EditValue.
        /// </summary>
        public void ResyncValuesFromUI()
        {
            OnResyncValueRequest?.Invoke(this, EventArgs.Empty);
        }
    }
}
