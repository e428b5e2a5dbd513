using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>The document actions that ask the screen for the lines to take from other documents.</summary>
    public static class ViewCommandParameters
    {
        public const string Conversion = "Conversion";
        public const string ConvertTo = "ConvertTo";
        public const string Copy = "Copy";
        public const string Origin = "Origin";
        public const string ReturnGoods = "ReturnGoods";
    }

    /// <summary>Asks the screen for the reason of a status change (cancel, ...).</summary>
    public class DocumentStatusReasonRequestEventArgs : EventArgs
    {
        public int TextMaxLength { get; set; }
        public string StatusReason { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>A document was started (new) or loaded.</summary>
    public class DocumentInitializeEventArgs<T> : EventArgs
    {
        public DocumentInitializeEventArgs(bool isNew, T document)
        {
            IsNew = isNew;
            Document = document;
        }

        public bool IsNew { get; }
        public T Document { get; }
    }

    /// <summary>Asks the screen for the payments of the document (through the payments view model).</summary>
    public class DocumentPaymentDetailsRequestEventArgs : EventArgs
    {
        public PaymentDetailsViewModel ViewModel { get; set; }
        public List<InvoicePaymentDetailsBE> PaymentDetails { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Asks the screen for the lines taken from (or given to) other documents: the action is one of
    /// ViewCommandParameters; converting answers with the new document's type, series and lines.
    /// </summary>
    public class DocumentReferenceRequestEventArgs : EventArgs
    {
        public DocumentReferenceRequestEventArgs(string action, ItemTransactionDocument originDocument)
        {
            Action = action;
            OriginDocument = originDocument;
        }

        public string Action { get; }
        public ItemTransactionDocument OriginDocument { get; }
        public XConfigDocumentsSeriesBE NewDocumentSeries { get; set; }
        public XConfigDocumentsTypesBE NewDocumentType { get; set; }
        public ObservableCollection<SalesDocumentDetail> NewDetails { get; set; }
        public bool Handled { get; set; }
    }
}
