using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Presenter of the bank remittance screen: remittances of a type (RBC) numbered by the type's
    /// counter in their series; a remittance sends the bank receipts checked on it (their status
    /// becomes Remitted and they point at it), a receipt taken off it, or a deleted remittance's,
    /// is Issued again and free for another.
    /// </summary>
    public class BankRemittancePresenter : PresenterBase<BankRemittance>
    {
        private readonly BankRemittanceProvider _provider = new BankRemittanceProvider();
        private readonly BankReceiptProvider _receipts = new BankReceiptProvider(EDocumentType.Invoice);

        public BankRemittance Get(int type, int serie, int number) => _provider.Get(type, serie, number);

        public override List<BankRemittance> GetEntityList(bool LoadFullData = false) => _provider.GetAll();

        public override IList GetAll(bool LoadFullData = false) => GetEntityList(LoadFullData);

        public override bool Save(BankRemittance value, bool isNew) => Save(value);

        public override bool Save(object value, bool isNew) => Save((BankRemittance)value);

        public override bool Delete(object value) => Delete((BankRemittance)value);

        /// <summary>The number the next remittance of the type and series takes, and its date.</summary>
        public int GetNextNumber(int type, int serie, out DateTime date) => new SalesDocumentProvider().GetNextNumber(serie, type, out date);

        /// <summary>The type with the terminal's default series and the next number.</summary>
        public CommonStructures.DocumentPrimaryKey GetDefaultDocumentKey(int type, out DateTime date)
        {
            int serie = GlobalVars.IsOffline ? IniFile.TerminalConfiguration.OfflineSerieId : IniFile.TerminalConfiguration.DefaultSerieId;
            var key = new CommonStructures.DocumentPrimaryKey { Type = type, Series = serie == 0 ? 1 : serie };
            key.Number = GetNextNumber(key.Type, key.Series, out date);
            return key;
        }

        /// <summary>Receipts of the company's bank account due between the dates, not yet remitted.</summary>
        public List<BankReceipt> GetAllReceiptsToRemittance(DateTime initialDate, DateTime finalDate, int bankId, LocalInstrumentCode instrumentCode)
            => _receipts.GetAllReceiptsToRemittance(initialDate, finalDate, bankId, instrumentCode);

        /// <summary>
        /// Stores the remittance with its checked receipts (its total is theirs); a new one takes the
        /// next number of its type and series.
        /// </summary>
        public bool Save(BankRemittance remittance)
        {
            try
            {
                List<BankReceipt> sent = remittance.Deleted ? new List<BankReceipt>() : remittance.ListBankReceipt.Where(x => x.IsChecked).ToList();
                remittance.Total = sent.Sum(x => x.Document.TotalAmount);
                remittance.TypeEntity = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == remittance.Type);
                bool isNew = remittance.IsNew;
                if (isNew)
                {
                    var counters = new DocumentCounterProvider();
                    XConfigDocumentsCountersBE counter = counters.GetDocumentCounter(remittance.Type, remittance.Serie, GlobalVars.GlobalXConfigBE);
                    remittance.Number = counter.Counter;
                    counters.Save(counter, false);
                    counters.UnlockCounter(remittance.Type, remittance.Serie);
                }
                _provider.Save(remittance, sent, isNew);
                remittance.IsNew = false;

                foreach (BankReceipt receipt in sent.Where(x => x.Remittance != remittance.Guid))
                    SetReceipt(receipt, remittance.Guid, BankReceiptStatus.Remitted);
                foreach (BankReceipt receipt in remittance.OriginalListBankReceipt.Where(x => !sent.Any(y => y.Document.Guid == x.Document.Guid)))
                    SetReceipt(receipt, Guid.Empty, BankReceiptStatus.Issued);
                remittance.OriginalListBankReceipt = sent;
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>Marks the remittance deleted; its receipts are free again.</summary>
        public override bool Delete(BankRemittance remittance)
        {
            remittance.Deleted = true;
            return Save(remittance);
        }

        private void SetReceipt(BankReceipt receipt, Guid remittance, BankReceiptStatus status)
        {
            receipt.Remittance = remittance;
            receipt.NewStatus = status;
            _receipts.Save(receipt, false);
            receipt.Status = status;
        }
    }
}
