/*
 * Event data that asks for a clipboard import into one business account and carries the ledger
 * view model passed in at creation. The constructor sets only the account id, through its
 * property, and that view model. Clipboard text and column sort stay null, and column number stays
 * 0, until they are set.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public class RequestNewClipboardImportModelEventArgs : EventArgs
    {
        string _clipboardText;
        int _businessAccount;
        int[] _columnSort;
        int _columnNumber;

        /// <summary>
        /// Held by reference, so readers of MainViewModel get the same instance that was passed in.
        /// </summary>
        BusinessAccountLedgerViewModel _mainViewModel;

        public RequestNewClipboardImportModelEventArgs(int businessAccountId, BusinessAccountLedgerViewModel mainViewModel)
        {
            BusinessAccount = businessAccountId;
            _mainViewModel = mainViewModel;
        }

        public bool Handled { get; set; }

        public string ClipboardText
        {
            get { return _clipboardText; }
            set { _clipboardText = value; }
        }

        public int BusinessAccount
        {
            get { return _businessAccount; }
            set { _businessAccount = value; }
        }

        public int[] ColumnSort
        {
            get { return _columnSort; }
            set { _columnSort = value; }
        }

        public int ColumnNumber
        {
            get { return _columnNumber; }
            set { _columnNumber = value; }
        }

        public BusinessAccountLedgerViewModel MainViewModel
        {
            get { return _mainViewModel; }
            set { _mainViewModel = value; }
        }
    }
}
