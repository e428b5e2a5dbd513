/*
 * Holds small types for the retail screen: event args carrying a menu name or a sales presenter,
 * and ReceiptRetail, a process-wide flag that PosCommand.CanExecute reads to limit buttons to
 * cancel and save while a receipt is open.
 */
using System;
using RalnoRa.GC.Core.Presenter;

namespace RalnoRa.GC.Views.POS
{
    public class ShowMenuArgs : EventArgs
    {
        private string _menuName;

        public ShowMenuArgs(string menuName)
        {
            _menuName = menuName;
        }

        public string MenuName
        {
            get { return _menuName; }
        }
    }

    public static class ReceiptRetail
    {
        #region Fields

        private static bool _isOpen;

        #endregion

        #region Properties

        public static bool IsOpen
        {
            get { return _isOpen; }
            set { _isOpen = value; }
        }

        #endregion
    }

    public class DeleteWithTPAEventArgs : EventArgs
    {
        #region Members

        SalesDocumentPresenter _presenter;

        #endregion

        #region Constructors

        public DeleteWithTPAEventArgs(SalesDocumentPresenter presenter)
        {
            _presenter = presenter;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set by a handler to mark the deletion as dealt with; it starts false.
        /// </summary>
        public bool Handled { get; set; }

        public SalesDocumentPresenter SalesDocumentPresenter
        {
            get { return _presenter; }
        }

        #endregion
    }
}
