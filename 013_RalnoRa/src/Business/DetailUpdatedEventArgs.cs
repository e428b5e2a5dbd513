/*
 * Event data naming the sales line that was updated, with a flag asking the view to focus its
 * first column; the one-argument constructor leaves that flag false.
 */
using System;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class DetailUpdatedEventArgs : EventArgs
    {
        private readonly SalesDocumentDetail _detail;

        public SalesDocumentDetail Detail
        {
            get
            {
                return this._detail;
            }
        }

        public bool FocusFirstCol { get; set; }

        public DetailUpdatedEventArgs(SalesDocumentDetail detail)
          : this(detail, false)
        {
        }

        public DetailUpdatedEventArgs(SalesDocumentDetail detail, bool focusFirstCol)
        {
            this._detail = detail;
            this.FocusFirstCol = focusFirstCol;
        }
    }
}
