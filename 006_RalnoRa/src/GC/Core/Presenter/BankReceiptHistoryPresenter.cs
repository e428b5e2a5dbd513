using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>The status history of a bank receipt (BankReceiptHistoryProvider), shown by 022 BankReceiptHistoryView.</summary>
    public class BankReceiptHistoryPresenter
    {
        /// <summary>The history rows of the receipt of the document given.</summary>
        public List<BankReceiptHistory> GetAllHistory(Guid documentGuid)
        {
            return new BankReceiptHistoryProvider().GetAllHistory(documentGuid);
        }
    }
}
