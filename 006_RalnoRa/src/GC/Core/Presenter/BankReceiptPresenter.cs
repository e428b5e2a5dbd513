using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Presenter of the bank receipts (BankReceiptProvider) of a kind of document; the list it
    /// offers is the one last read (GetAllReceiptsToRemittance: the receipts not yet remitted).
    /// </summary>
    public class BankReceiptPresenter : PresenterBase<BankReceipt>
    {
        private readonly BankReceiptProvider _provider;
        private List<BankReceipt> _receipts = new List<BankReceipt>();

        public BankReceiptPresenter(EDocumentType docType)
        {
            _provider = new BankReceiptProvider(docType);
        }

        /// <summary>Reads the receipts that no remittance sends yet, of any due date.</summary>
        public List<BankReceipt> GetAllReceiptsToRemittance()
        {
            _receipts = _provider.GetAllReceiptsToRemittance(DateTime.MinValue, DateTime.MaxValue);
            return _receipts;
        }

        public override List<BankReceipt> GetEntityList(bool LoadFullData = false) => _receipts;

        public override IList GetAll(bool LoadFullData = false) => GetEntityList(LoadFullData);

        public override bool Save(BankReceipt value, bool isNew) => _provider.Save(value, isNew);

        public override bool Save(object value, bool isNew) => Save((BankReceipt)value, isNew);

        public override bool Delete(BankReceipt value) => _provider.Delete(value);

        public override bool Delete(object value) => Delete((BankReceipt)value);
    }
}
